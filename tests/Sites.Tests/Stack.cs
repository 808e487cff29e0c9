/*
 * Starts the services host in-process on a loopback port the OS picks, reads back the port it
 * bound, and builds configuration that points the plugin's sites and AI URLs at that port. It then
 * wraps the plugin in a PanelSession using the panel data file from the test output directory.
 * Helpers drive the plugin the way the panel does: routed calls through PanelSession.Call and
 * HandleAsync, invoice-paid events, and chat replies read to the end of their event streams. Sites
 * and Ai expose the host's state for assertions. StartAsync must run first, and DisposeAsync stops
 * and releases the host.
 */
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Fulfilment;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Stubs.Panel;
using Stubs.Services;

namespace Renrelia.Hostpanel.Plugins.Sites.Tests;

/// <summary>
/// The service stand-ins started in-process on a free loopback port, and SitesPlugin joined to them
/// as the panel stand-in joins it, with the panel's own settings and data files.
/// </summary>
internal sealed class Stack : IAsyncDisposable
{
    /// <summary>
    /// Client is both the client ref on paid invoices and the ref Owner is derived from. SiteRoute
    /// keeps its placeholder, which CallAsync fills from the serviceId route value.
    /// </summary>
    public const string Client = "client-1001";
    public const string SiteRoute = "/services/{serviceId}/site";

    /// <summary>
    /// Owned by this instance; DisposeAsync stops and disposes it.
    /// </summary>
    private readonly WebApplication _services;

    private Stack(WebApplication services, IConfiguration settings, PanelSession panel)
    {
        _services = services;
        Settings = settings;
        Panel = panel;
    }

    public IConfiguration Settings { get; }

    public PanelSession Panel { get; }

    /// <summary>
    /// Resolved from the running host's container, so reading it needs StartAsync to have completed
    /// and DisposeAsync not yet run.
    /// </summary>
    public SitesState Sites => _services.Services.GetRequiredService<SitesState>();

    public AiState Ai => _services.Services.GetRequiredService<AiState>();

    /// <summary>The owner the panel's client is known by upstream.</summary>
    public string Owner => Domain.OwnerRef.FromClientRef("panel", Client);

    public static async Task<Stack> StartAsync(
        IReadOnlyDictionary<string, string?>? settings = null, Func<PanelData, PanelHostApi>? host = null, TimeProvider? time = null, int stepDelayMs = 5)
    {
        // Port 0 makes the OS choose a free port. The chat step delay defaults to 5 ms and is
        // passed as a command-line setting.
        var services = ServicesHost.Build(["--urls", "http://127.0.0.1:0", "--ChatStepDelayMs", stepDelayMs.ToString()]);
        await services.StartAsync();
        var port = new Uri(services.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First()).Port;
        var configuration = Configuration(port, settings);
        // The optional host factory receives the same PanelData instance the session gets, so both
        // work on the same records.
        var data = PanelData.Read(Path.Combine(AppContext.BaseDirectory, "panel.data.json"));
        return new Stack(services, configuration, new PanelSession(configuration, data, NullLoggerFactory.Instance, host?.Invoke(data), time));
    }

    /// <summary>The panel's settings file, pointed at the stand-ins on this machine, with the test's own values over it.</summary>
    public static IConfiguration Configuration(int port, IReadOnlyDictionary<string, string?>? settings = null) =>
        new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "panel.settings.json"))
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["integration:renrelia-sites:sitesApiBaseUrl"] = $"http://localhost:{port}/sites",
                ["integration:renrelia-sites:aiApiBaseUrl"] = $"http://localhost:{port}/ai",
            })
            .AddInMemoryCollection(settings?.ToDictionary(pair => "integration:renrelia-sites:" + pair.Key, pair => pair.Value) ?? [])
            .Build();

    /// <summary>
    /// A null serviceId sends no route values at all, while the default of 1 sends
    /// {"serviceId":"1"}. Calls always pass CancellationToken.None.
    /// </summary>
    public Task<PluginReply> CallAsync(
        PluginArea area, PluginRouteMethod method, string route, int? serviceId = 1, string? body = null,
        Dictionary<string, IReadOnlyList<string>>? query = null, string? language = null) =>
        Panel.Plugin.HandleAsync(Panel.Call(area, method, route,
            serviceId is { } id ? new Dictionary<string, string> { ["serviceId"] = id.ToString() } : null,
            query, body, language), CancellationToken.None);

    public Task<PluginReply> GetAsync(string route, int? serviceId = 1, string? language = null) =>
        CallAsync(PluginArea.Client, PluginRouteMethod.Get, route, serviceId, language: language);

    /// <summary>
    /// The default body is an empty JSON object; passing null sends the call with no body.
    /// </summary>
    public Task<PluginReply> PostAsync(string route, string? body = "{}", int? serviceId = 1) =>
        CallAsync(PluginArea.Client, PluginRouteMethod.Post, route, serviceId, body);

    /// <summary>A site made through the plugin on a service, all the way to Ready.</summary>
    public async Task CreateSiteAsync(int serviceId = 1, string slug = "my-shop")
    {
        // The $$ raw string keeps single braces literal, so only {{slug}} is interpolated.
        var reply = await PostAsync(SiteRoute, $$"""{"name":"My Shop","slug":"{{slug}}"}""", serviceId);
        Assert.Equal(200, reply.Status);
    }

    /// <summary>The upstream id of the owner's newest site.</summary>
    public Guid SiteId() => ((List<Stubs.Services.SiteView>)Sites.List(Owner))[^1].Id;

    /// <summary>An invoice of the credits product paid through the plugin.</summary>
    public Task PayAsync(int invoiceId, int credits, int quantity = 1) =>
        Panel.Plugin.OnInvoicePaidAsync(new InvoicePaidContext(invoiceId, Client, [CreditLine(credits, quantity)]), CancellationToken.None);

    /// <summary>
    /// Builds a line for product 50, sku "isites.credits", at 10 per unit by default. For example,
    /// CreditLine(500) carries the JSON {"credits":500}.
    /// </summary>
    public static FulfilmentLine CreditLine(int credits, int quantity = 1, decimal amount = 10m) =>
        new(50, "isites.credits", quantity, amount, $$"""{"credits":{{credits}}}""");

    /// <summary>One chat turn through the plugin, read to its end.</summary>
    public async Task<List<PluginEvent>> ChatAsync(string message, int serviceId = 1, string? selection = null)
    {
        // The selection text is spliced in as raw JSON: the closing brace of the serialized
        // message is cut and the selection appended. For example, message "hi" with selection
        // {"id":1} becomes {"message":"hi","selection":{"id":1}}, so selection must already be
        // valid JSON.
        var body = JsonSerializer.Serialize(new { message }) is var plain && selection is not null
            ? plain[..^1] + $$""","selection":{{selection}}}"""
            : plain;
        // Posts to "/services/{serviceId}/site/chat".
        var reply = await PostAsync(SiteRoute + "/chat", body, serviceId);
        return await EventsAsync(reply);
    }

    public static async Task<List<PluginEvent>> EventsAsync(PluginReply reply)
    {
        // A reply that is not a stream has no Events, and this assertion fails the test before it
        // can be enumerated.
        Assert.NotNull(reply.Events);
        var events = new List<PluginEvent>();
        // The loop only ends when the plugin completes the stream, so the list holds every event
        // in the order it was sent.
        await foreach (var item in reply.Events)
        {
            events.Add(item);
        }

        return events;
    }

    /// <summary>A JSON reply's value as the panel writes it.</summary>
    public static JsonElement Json(PluginReply reply)
    {
        // A problem reply carries a Code, so this asserts the reply is a success before
        // serializing it. PanelSession.Json options make names and shapes match what the panel
        // writes.
        Assert.Null(reply.Code);
        return JsonSerializer.SerializeToElement(reply.Value, PanelSession.Json);
    }

    public static JsonElement Json(object value) => JsonSerializer.SerializeToElement(value, PanelSession.Json);

    public static void Problem(PluginReply reply, int status, string code)
    {
        // Comparing as one tuple reports the status and the code together in a single failure.
        Assert.Equal((status, code), (reply.Status, reply.Code));
        // A problem must also carry a message, not only its code.
        Assert.False(string.IsNullOrEmpty(reply.Text));
    }

    public async ValueTask DisposeAsync()
    {
        // Stopping before disposing lets the server finish shutting down before its services are
        // released.
        await _services.StopAsync();
        await _services.DisposeAsync();
    }
}
