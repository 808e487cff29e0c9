// Stands in for the hosting panel: creates SitesPlugin as the panel would and turns typed lines into
// its route calls, its status check and its invoice hooks, printing each answer.
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Fulfilment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.Sites.Application;

namespace Stubs.Panel;

public sealed class PanelSession
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    private const string JsonMediaType = "application/json";

    public PanelSession(IConfiguration settings, PanelData data, ILoggerFactory logs, PanelHostApi? host = null, TimeProvider? time = null)
    {
        Data = data;
        Host = host ?? new PanelHostApi(data);
        var clients = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        Plugin = new SitesPlugin(settings, clients, logs.CreateLogger<SitesPlugin>(), time ?? TimeProvider.System);
    }

    public SitesPlugin Plugin { get; }

    public PanelData Data { get; }

    public PanelHostApi Host { get; }

    public MemoryStore Store { get; } = new();

    /// <summary>A route call as the panel hands it over: the signed-in client's language and reference unless given.</summary>
    public PluginCall Call(
        PluginArea area, PluginRouteMethod method, string route, IReadOnlyDictionary<string, string>? routeValues = null,
        IReadOnlyDictionary<string, IReadOnlyList<string>>? query = null, string? body = null, string? language = null,
        string? clientRef = null) =>
        new(area, method, route, language ?? Data.Language, new PluginCaller(clientRef ?? Data.ClientRef), Host, Store,
            query ?? new Dictionary<string, IReadOnlyList<string>>(), routeValues ?? new Dictionary<string, string>(),
            body is null ? ReadOnlyMemory<byte>.Empty : Encoding.UTF8.GetBytes(body), body is null ? null : JsonMediaType);

    /// <summary>
    /// Runs one typed line: <c>status</c>; <c>paid|advise|refunded|lapsed {context}</c>; or
    /// <c>client|admin get|post ROUTE [name=value]... [?name=value]... [lang=xx] [client=ref] [{body}]</c>.
    /// </summary>
    public async Task RunAsync(string line, TextWriter output, CancellationToken ct)
    {
        var body = line.IndexOf(" {", StringComparison.Ordinal) is var at and >= 0 ? line[(at + 1)..] : null;
        var words = (body is null ? line : line[..line.IndexOf(" {", StringComparison.Ordinal)])
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words)
            {
                case ["status"]:
                    var report = await Plugin.GetStatusAsync(ct);
                    await output.WriteLineAsync($"{report.Health}: {report.Detail}");
                    break;
                case ["paid"]:
                    await Plugin.OnInvoicePaidAsync(Context<InvoicePaidContext>(body), ct);
                    await output.WriteLineAsync("ok");
                    break;
                case ["advise"]:
                    await output.WriteLineAsync(JsonSerializer.Serialize(await Plugin.AdviseRefundAsync(Context<RefundAdviceContext>(body), ct), Json));
                    break;
                case ["refunded"]:
                    await Plugin.OnInvoiceRefundedAsync(Context<InvoiceRefundedContext>(body), ct);
                    await output.WriteLineAsync("ok");
                    break;
                case ["lapsed"]:
                    await Plugin.OnSubscriptionLapsedAsync(Context<SubscriptionLapsedContext>(body), ct);
                    await output.WriteLineAsync("ok");
                    break;
                case [var area, var method, var route, .. var rest]
                    when Enum.TryParse<PluginArea>(area, true, out var parsedArea)
                         && Enum.TryParse<PluginRouteMethod>(method, true, out var parsedMethod):
                    await PrintAsync(await Plugin.HandleAsync(RouteCall(parsedArea, parsedMethod, route, rest, body), ct), output, ct);
                    break;
                default:
                    await output.WriteLineAsync("error: type status, paid|advise|refunded|lapsed {context}, or client|admin get|post ROUTE [name=value] [?name=value] [lang=xx] [client=ref] [{body}]");
                    break;
            }
        }
        catch (Exception failure) when (failure is JsonException or FormatException)
        {
            await output.WriteLineAsync($"error: {failure.Message}");
        }
        catch (Exception failure)
        {
            await output.WriteLineAsync($"failed: {failure.GetType().Name}: {failure.Message}");
        }
    }

    private PluginCall RouteCall(PluginArea area, PluginRouteMethod method, string route, IEnumerable<string> words, string? body)
    {
        var routeValues = new Dictionary<string, string>();
        var query = new Dictionary<string, List<string>>();
        string? language = null;
        string? clientRef = null;
        foreach (var word in words)
        {
            var equals = word.IndexOf('=');
            if (equals < 1)
            {
                throw new FormatException($"'{word}' is not name=value.");
            }

            var (name, value) = (word[..equals], word[(equals + 1)..]);
            switch (name)
            {
                case "lang":
                    language = value;
                    break;
                case "client":
                    clientRef = value;
                    break;
                case ['?', ..]:
                    (query.TryGetValue(name[1..], out var values) ? values : query[name[1..]] = []).Add(value);
                    break;
                default:
                    routeValues[name] = value;
                    break;
            }
        }

        if (body is not null)
        {
            using var _ = JsonDocument.Parse(body);
        }

        return Call(area, method, route, routeValues,
            query.ToDictionary(pair => pair.Key, pair => (IReadOnlyList<string>)pair.Value), body, language, clientRef);
    }

    private static T Context<T>(string? body) =>
        JsonSerializer.Deserialize<T>(body ?? throw new FormatException("The hook needs its context as JSON."), Json)
        ?? throw new FormatException("The hook needs its context as JSON.");

    /// <summary>A JSON reply prints its status and body; a problem its status, code and text; a stream each event as it comes.</summary>
    private static async Task PrintAsync(PluginReply reply, TextWriter output, CancellationToken ct)
    {
        if (reply.Events is { } events)
        {
            await output.WriteLineAsync($"{reply.Status} stream");
            await foreach (var item in events.WithCancellation(ct))
            {
                await output.WriteLineAsync($"  {item.Type} {JsonSerializer.Serialize(item.Value, Json)}");
            }

            return;
        }

        await output.WriteLineAsync(reply.Code is { } code
            ? $"{reply.Status} {code}: {reply.Text}"
            : $"{reply.Status} {JsonSerializer.Serialize(reply.Value, Json)}");
    }
}
