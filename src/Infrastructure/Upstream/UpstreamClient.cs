using System.Net.Http.Json;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Sites.Domain;

namespace Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream;

/// <summary>
/// What both upstream bindings share: the named HttpClient, the key header, the per-call timeout,
/// JSON with web defaults, reads bounded by <see cref="UpstreamLimits"/>, and every failure as an
/// <see cref="UpstreamException"/> whose origin is the client's name.
/// </summary>
internal abstract class UpstreamClient(IHttpClientFactory clients, UpstreamEndpoint endpoint)
{
    /// <summary>Web defaults: camel-case names written, names read without regard to case.</summary>
    protected static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    protected UpstreamEndpoint Endpoint { get; } = endpoint;

    /// <summary>The named HttpClient, and the origin every failure reports.</summary>
    protected abstract string Name { get; }

    /// <summary>The header the service key travels in.</summary>
    protected abstract string KeyHeader { get; }

    /// <summary>Puts the service key on a request.</summary>
    protected virtual void Authenticate(HttpRequestMessage request, string path)
        => request.Headers.Add(KeyHeader, Endpoint.Key);

    /// <summary>Sends a call and reads its answer as <typeparamref name="T"/>; an empty answer reads as default.</summary>
    protected async Task<T> SendForAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        var (bytes, status) = await CallAsync(method, path, body, ct);
        if (bytes.Length == 0)
        {
            return default!;
        }

        try
        {
            return JsonSerializer.Deserialize<T>(bytes, Json)!;
        }
        catch (JsonException ex)
        {
            throw new UpstreamException(Name, UpstreamErrorCodes.MalformedResponse, status, false, ex);
        }
    }

    /// <summary>Sends a call whose answer carries nothing the caller reads.</summary>
    protected async Task SendAsync<TBody>(HttpMethod method, string path, TBody? body, CancellationToken ct)
        => await CallAsync(method, path, body, ct);

    /// <summary>
    /// Sends one authenticated request and hands back the response as it came, whatever its
    /// status; the caller owns it, its timeout and its failures.
    /// </summary>
    protected async Task<HttpResponseMessage> SendRawAsync(
        HttpMethod method, string path, object? body, HttpCompletionOption completion, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, Endpoint.Resolve(path));
        if (body is not null)
        {
            request.Content = JsonContent.Create(body, body.GetType(), options: Json);
        }

        Authenticate(request, path);
        return await clients.CreateClient(Name).SendAsync(request, completion, ct);
    }

    /// <summary>
    /// The code a refusal names in its body's <c>code</c>, else <c>HTTP_</c> and its status. An
    /// error body past <see cref="UpstreamLimits.MaxErrorBodyBytes"/> is not read as a document.
    /// </summary>
    protected static async Task<string> CodeOfAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var bytes = await ReadBoundedAsync(response, UpstreamLimits.MaxErrorBodyBytes, ct);
        try
        {
            if (bytes is { Length: > 0 })
            {
                using var document = JsonDocument.Parse(bytes);
                if (document.RootElement.ValueKind == JsonValueKind.Object
                    && document.RootElement.TryGetProperty("code", out var code)
                    && code.ValueKind == JsonValueKind.String
                    && code.GetString() is { Length: > 0 } named)
                {
                    return named;
                }
            }
        }
        catch (JsonException)
        {
            // A body that is not JSON names no code.
        }

        return UpstreamErrorCodes.HttpStatusPrefix + ((int)response.StatusCode).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A request that never reached the service.</summary>
    protected UpstreamException Unreachable(HttpRequestException failure)
        => new(Name, UpstreamErrorCodes.Unreachable, 0, false, failure);

    /// <summary>One call under the endpoint's timeout: the answer's bytes and status, or the failure.</summary>
    private async Task<(byte[] Bytes, int Status)> CallAsync(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        using var timeout = new CancellationTokenSource(Endpoint.Timeout);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeout.Token);
        try
        {
            using var response = await SendRawAsync(method, path, body, HttpCompletionOption.ResponseHeadersRead, linked.Token);
            var status = (int)response.StatusCode;
            if (!response.IsSuccessStatusCode)
            {
                throw new UpstreamException(Name, await CodeOfAsync(response, linked.Token), status, false, null);
            }

            var bytes = await ReadBoundedAsync(response, UpstreamLimits.MaxResponseBytes, linked.Token)
                        ?? throw new UpstreamException(Name, UpstreamErrorCodes.ResponseTooLarge, status, false, null);
            return (bytes, status);
        }
        catch (OperationCanceledException ex) when (!ct.IsCancellationRequested)
        {
            throw new UpstreamException(Name, UpstreamErrorCodes.Timeout, 0, true, ex);
        }
        catch (HttpRequestException ex)
        {
            throw Unreachable(ex);
        }
    }

    /// <summary>The body in chunks of <see cref="UpstreamLimits.ReadChunkBytes"/>, or null once it passes the limit.</summary>
    private static async Task<byte[]?> ReadBoundedAsync(HttpResponseMessage response, int limit, CancellationToken ct)
    {
        if (response.Content.Headers.ContentLength > limit)
        {
            return null;
        }

        await using var stream = await response.Content.ReadAsStreamAsync(ct);
        using var kept = new MemoryStream();
        var chunk = new byte[UpstreamLimits.ReadChunkBytes];
        int read;
        while ((read = await stream.ReadAsync(chunk, ct)) > 0)
        {
            if (kept.Length + read > limit)
            {
                return null;
            }

            kept.Write(chunk, 0, read);
        }

        return kept.ToArray();
    }
}
