using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream.Extensions;

namespace Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream;

/// <summary>The binding to the AI platform service this plugin rides on. <para>It covers the
/// owner's credits, credit grants and revokes, pausing and resuming an owner, chat turns and
/// conversation reads. A missing grant or conversation reads as null.</para></summary>
internal sealed class AiSitesApi(
    IHttpClientFactory clients,
    UpstreamEndpoint endpoint,
    TimeProvider time) : UpstreamClient(clients, endpoint), IAiSitesApi
{
    public const string ClientName = "renrelia-ai";

    private const string ServiceKeyHeader = "X-Service-Key";
    private const string CreditsRoute = "internal/sites/credits";
    private const string GrantRoute = "internal/sites/credits/grant";
    private const string RevokeRoute = "internal/sites/credits/revoke";
    private const string PauseRoute = "internal/sites/owners/pause";
    private const string ResumeRoute = "internal/sites/owners/resume";
    private const string ChatRoute = "internal/sites/chat";
    private const string ConversationsRoute = "internal/sites/conversations";

    // Key mode — addressed by a consumer-minted AI key. Chat and conversations move under the
    // v1/key namespace; the credits, grant and revoke routes have no key twins.
    private const string AiKeyHeader = "X-AI-Key";
    /// <summary>
    /// Authenticate matches this prefix by ordinal comparison. A key route must start with it to
    /// carry the AI key.
    /// </summary>
    private const string KeyRoutes = "v1/key/sites/";
    private const string KeyChatRoute = "v1/key/sites/chat";
    private const string KeyConversationsRoute = "v1/key/sites/conversations";

    private const string EventStreamMediaType = "text/event-stream";

    /// <summary>Owner refs carry a colon; .NET escapes it to %3A. Unescaped here, so the route
    /// keeps the colon as made.</summary>
    private const string EscapedColon = "%3A";

    private const string Colon = ":";

    /// <summary>
    /// These are used only by CheckAccessAsync. The grant read is expected to come back missing.
    /// </summary>
    private const string ProbeOwner = "status-check:probe";
    private const string ProbePurchase = "status-check";
    private readonly TimeProvider _time = time;

    protected override string Name => ClientName;

    protected override string KeyHeader => ServiceKeyHeader;

    private bool KeyMode => Endpoint.AiKey is not null;

    // A path under the v1/key namespace rides the consumer-minted AI key under its own header;
    // every other path stays on the service key the client was minted with.
    /// <inheritdoc/>
    protected override void Authenticate(HttpRequestMessage request, string path)
    {
        if (Endpoint.AiKey is { } ai && path.StartsWith(KeyRoutes, StringComparison.Ordinal))
        {
            request.Headers.Add(AiKeyHeader, ai);
            return;
        }
        base.Authenticate(request, path);
    }

    /// <summary>Probes access with a grant read for a placeholder owner; a missing grant is
    /// fine, any other refusal throws.</summary>
    public async Task CheckAccessAsync(CancellationToken ct) =>
        await GetGrantAsync(ProbeOwner, ProbePurchase, ct);

    /// <inheritdoc/>
    public Task<CreditsInfo?> GetCreditsAsync(string ownerRef, CancellationToken ct) =>
        SendForAsync<CreditsInfo?>(HttpMethod.Get, OwnerCreditsPath(ownerRef), null, ct);

    /// <inheritdoc/>
    public async Task<GrantInfo?> GetGrantAsync(string ownerRef, string externalRef, CancellationToken ct)
    {
        // Only the external ref is fully escaped. The owner segment keeps its colon.
        var path = string.Create(
            CultureInfo.InvariantCulture,
            $"{OwnerCreditsPath(ownerRef)}/grants/{Uri.EscapeDataString(externalRef)}");
        try
        {
            return await SendForAsync<GrantInfo>(HttpMethod.Get, path, null, ct);
        }
        catch (UpstreamException ex) when (ex.Status == 404)
        {
            return null;
        }
    }

    /// <inheritdoc/>
    public Task<GrantInfo> GrantAsync(
        string ownerRef,
        decimal credits,
        string externalRef,
        string packageCode,
        CancellationToken ct) =>
        SendForAsync<GrantInfo>(
            HttpMethod.Post,
            GrantRoute,
            new GrantBody(OwnerRef.Normalize(ownerRef), credits, externalRef, packageCode),
            ct);

    /// <inheritdoc/>
    public Task<GrantInfo> RevokeAsync(
        string ownerRef,
        string externalRef,
        decimal refundedCredits,
        CancellationToken ct) =>
        SendForAsync<GrantInfo>(
            HttpMethod.Post,
            RevokeRoute,
            new RevokeBody(OwnerRef.Normalize(ownerRef), externalRef, refundedCredits),
            ct);

    /// <inheritdoc/>
    public Task PauseAsync(string ownerRef, string externalRef, CancellationToken ct) =>
        SendAsync<object>(HttpMethod.Post, PauseRoute,
            new OwnerInvoiceBody(OwnerRef.Normalize(ownerRef), externalRef), ct);

    /// <inheritdoc/>
    public Task ResumeAsync(string ownerRef, string externalRef, CancellationToken ct) =>
        SendAsync<object>(HttpMethod.Post, ResumeRoute,
            new OwnerInvoiceBody(OwnerRef.Normalize(ownerRef), externalRef), ct);

    /// <summary>GET ?ownerRef&amp;siteId over the conversation's own path. A 404 or 405 answer
    /// reads as null; any other refusal throws.</summary>
    public async Task<ConversationInfo?> GetConversationAsync(
        string ownerRef,
        Guid siteId,
        Guid conversationId,
        CancellationToken ct)
    {
        // Here the owner ref sits in the query and keeps its colon escaped, unlike the credits
        // path. The route follows the key mode, and authentication follows the route.
        var path = string.Create(
            CultureInfo.InvariantCulture,
            $"{(KeyMode ? KeyConversationsRoute : ConversationsRoute)}/{conversationId}"
            + $"?ownerRef={Uri.EscapeDataString(OwnerRef.Normalize(ownerRef))}&siteId={siteId}");
        try
        {
            return await SendForAsync<ConversationInfo>(HttpMethod.Get, path, null, ct);
        }
        catch (UpstreamException ex) when (ex.Status is 404 or 405)
        {
            return null;
        }
    }

    /// <summary>The owner's credits path, with the owner ref escaped and its colon kept.</summary>
    private static string OwnerCreditsPath(string ownerRef) =>
        string.Create(
            CultureInfo.InvariantCulture,
            $"{CreditsRoute}/{Owner(ownerRef)}");

    /// <inheritdoc/>
    public async Task<ChatTurn> StartChatAsync(ChatInstruction request, CancellationToken ct)
    {
        // This timer covers the send, the headers, and the read of an error code. It runs on the
        // injected time provider, not the wall clock.
        using var timeout = new CancellationTokenSource(Endpoint.Timeout, _time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeout.Token);
        HttpResponseMessage? response = null;
        try
        {
            response = await SendRawAsync(
                HttpMethod.Post,
                KeyMode ? KeyChatRoute : ChatRoute,
                request.ToBody(),
                HttpCompletionOption.ResponseHeadersRead,
                linked.Token);
            // A success must also be typed text/event-stream. Otherwise it falls through and is
            // reported as MALFORMED_RESPONSE.
            if (response.IsSuccessStatusCode
                && response.Content.Headers.ContentType?.MediaType == EventStreamMediaType)
            {
                // The caller's token goes to the reader, not the linked one, because the timeout
                // source is disposed when this method returns. The reader sets its own bound from
                // the endpoint timeout.
                var frames = ReadFramesAsync(response, ct);
                // Ownership of the response passes to the frame reader here. Clearing the local
                // keeps the finally block from disposing a stream the caller is still reading.
                response = null;
                return new ChatTurn(frames, null);
            }

            // A refusal carries the platform's error code; a success that is not an event
            // stream is malformed.
            var code = response.IsSuccessStatusCode ? UpstreamErrorCodes.MalformedResponse : await CodeOfAsync(response, linked.Token);
            // With code MALFORMED_RESPONSE this reads "renrelia-ai refused the turn:
            // MALFORMED_RESPONSE."
            var message = string.Create(CultureInfo.InvariantCulture,
                $"{Name} refused the turn: {code}.");
            return new ChatTurn(
                null,
                new ChatFailure(code, (int)response.StatusCode, message));
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new UpstreamException(
                Name,
                UpstreamErrorCodes.Timeout,
                0,
                true,
                null);
        }
        catch (HttpRequestException ex)
        {
            throw Unreachable(ex);
        }
        finally
        {
            // This disposes the response on every path except the hand-off to the reader.
            response?.Dispose();
        }
    }

    /// <summary>The frame reader, owning the response until the reader ends. The read is
    /// bounded by the endpoint's timeout on the client's time provider.</summary>
    private async IAsyncEnumerable<SseFrame> ReadFramesAsync(
        HttpResponseMessage response,
        [EnumeratorCancellation] CancellationToken ct)
    {
        // The response lives until the enumeration ends or the enumerator is disposed.
        using (response)
        {
            await using var body = await response.Content.ReadAsStreamAsync(ct);
            await using var frames = SseReader.ReadAsync(body, Endpoint.Timeout, _time, ct)
                .GetAsyncEnumerator();
            while (await frames.MoveNextAsync())
            {
                yield return frames.Current;
            }
        }
    }

    /// <summary>
    /// For a normalized ref a:b c this yields a:b%20c. Every other character stays escaped, and
    /// only %3A goes back to a colon.
    /// </summary>
    private static string Owner(string ownerRef) =>
        Uri.EscapeDataString(OwnerRef.Normalize(ownerRef)).Replace(EscapedColon, Colon, StringComparison.Ordinal);
}
