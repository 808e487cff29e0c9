using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// The AI chat behind the site's "Chat" toolbar button. Each turn the browser
/// sends is handed to renrelia-ai and its progress is streamed back while it
/// runs. A turn the browser stopped following is completed later from the
/// upstream conversation when the history or the status is read.
/// </summary>
internal sealed class ChatRoutes(PluginSettings settings, IAiSitesApi ai, SiteRoutes siteRoutes,
    TurnResults results, ILogger logger)
{
    private const string MessageProperty = "message";
    private const string StartRefusedFormat = "renrelia-ai refused the turn: {0}.";
    private const string PartSeparator = "\n\n";

    /// <summary>The longest instruction accepted.</summary>
    public const int MaxMessageLength = 8_000;

    private readonly PluginSettings _settings = settings;
    private readonly IAiSitesApi _ai = ai;
    private readonly SiteRoutes _siteRoutes = siteRoutes;
    private readonly TurnResults _results = results;
    private readonly ILogger _logger = logger;

    /// <summary>
    /// Checks the visitor's message, the service and its credits, then streams
    /// the turn to the browser.
    /// </summary>
    public async Task<PluginReply> SendAsync(RouteContext route, CancellationToken ct)
    {
        var body = route.Body();
        // A missing body, a missing property or a non-string value all become empty and are
        // rejected below; whitespace alone is also rejected because the length is checked after
        // trimming.
        var message = body is { } json && json.TryGetProperty(MessageProperty, out var element)
            && element.ValueKind == JsonValueKind.String ? element.GetString()!.Trim() : string.Empty;
        if (message.Length > MaxMessageLength || message.Length == 0)
        {
            return route.Problem(HttpStatusCode.BadRequest, "chat.badMessage", MaxMessageLength);
        }

        // Suspension is checked before the site lookup and credits after it, so a suspended
        // service gets no site call and a missing site is reported before missing credits.
        if (!route.Services.ProdIsActive)
        {
            return One(Texts.Get("site.suspended", route.Language));
        }

        var (site, early) = await _siteRoutes.SiteAsync(route, ct);
        if (early is not null || site is null)
        {
            return early ?? One(Texts.Get("chat.noSite", route.Language));
        }

        if (!route.Services.HasActiveCredits)
        {
            return One(Texts.Get("chat.orderCredits", route.Language, _settings.OrderUrl?.ToString() ?? string.Empty));
        }

        // The turn is not bound to the request's token, so the browser may stop
        // reading at any moment without abandoning the turn half done.
        return PluginReply.Stream(TurnAsync(route, site, message, CancellationToken.None));
    }

    /// <summary>
    /// Replays the stored chat after settling a pending turn, with a note
    /// appended while a turn is still running.
    /// </summary>
    public async Task<PluginReply> HistoryAsync(RouteContext route, CancellationToken ct)
    {
        var (entries, running) = await SettleAsync(route, ct);
        // The still-working note is added to the reply only and never stored.
        return RouteContext.Ok(running
            ? [.. entries, new ChatEntry("assistant", Texts.Get("chat.stillWorking", route.Language))]
            : entries);
    }

    /// <summary>
    /// Tells the panel whether a turn is in flight on the server. A finished
    /// turn is settled first, so the panel re-reads the history when the flag
    /// changes under it.
    /// </summary>
    public async Task<PluginReply> StatusAsync(RouteContext route, CancellationToken ct)
    {
        var (_, running) = await SettleAsync(route, ct);
        return RouteContext.Ok(new ChatStatusView(running));
    }

    /// <summary>
    /// Completes a turn the browser stopped following: when the upstream
    /// conversation has finished with an answer that is not stored yet, the
    /// answer is stored and the pending turn is forgotten.
    /// </summary>
    private async Task<(IReadOnlyList<ChatEntry> Entries, bool Running)> SettleAsync(RouteContext route,
        CancellationToken ct)
    {
        var entries = await route.Links.ChatAsync(route.ServiceId, ct);
        var pending = await route.Links.PendingTurnAsync(route.ServiceId, ct);
        if (pending is null || await route.Links.ConversationAsync(route.ServiceId, ct) is not { } conversationId)
        {
            return (entries, false);
        }

        var (site, _) = await _siteRoutes.SiteAsync(route, ct);
        if (site is null)
        {
            // Without a site the pending turn is kept as well.
            return (entries, false);
        }

        ConversationInfo? conversation;
        try
        {
            conversation = await _ai.GetConversationAsync(route.Owner, site.Id, conversationId, ct);
        }
        catch (UpstreamException unread)
        {
            _logger.LogWarning("The conversation of service {ServiceId} could not be read: {Code} {Status}",
                route.ServiceId, unread.Code, unread.Status);
            // The pending turn is kept, so a later history or status read tries again.
            return (entries, false);
        }

        if (conversation is not null && conversation.Running)
        {
            return (entries, true);
        }

        var last = conversation is not null ? conversation.Messages.LastOrDefault() : null;
        // The answer is stored only when upstream ended on an assistant message and the stored
        // chat still ends on the visitor's message, so an answer already stored by the stream is
        // not added twice.
        if (last is not null && last.Role == "assistant" && entries.Count > 0
            && entries[entries.Count - 1].Role == "user")
        {
            // The card is computed against the version recorded when the turn started, not the
            // current one, so it describes what this turn changed.
            var answer = await AnswerAsync(route, site with { LastVersionNumber = pending.LastVersionNumber }, last, ct);
            if (answer.Length > 0 && await route.Links.AppendAnswerAsync(route.ServiceId, answer, ct))
            {
                entries = await route.Links.ChatAsync(route.ServiceId, ct);
            }
        }

        // Reached whenever upstream is not running, including when the conversation is gone or no
        // answer could be stored, so a stale pending turn never keeps the flag up.
        await route.Links.ForgetPendingTurnAsync(route.ServiceId, ct);
        return (entries, false);
    }

    /// <summary>
    /// Builds the stored text of a turn finished upstream: the model's answer,
    /// a failure note when the answer is partial, and the result card.
    /// </summary>
    private async Task<string> AnswerAsync(RouteContext route, SiteInfo before, ConversationMessageInfo message,
        CancellationToken ct)
    {
        var answer = new StringBuilder(message.Content?.Trim() ?? string.Empty);
        if (message.Partial)
        {
            var failed = Texts.Get("chat.failed", route.Language);
            // The separator goes in only between parts, never at the start.
            answer.Append(answer.Length == 0 ? failed : PartSeparator + failed);
        }

        // No charge is passed because a settled turn has no frames to take it from.
        var card = (await _results.ReadAsync(before, route.Language, null, ct)).Card;
        if (card is not null)
        {
            answer.Append(answer.Length == 0 ? string.Empty : PartSeparator)
                .Append(card.Title).Append(PartSeparator).Append(card.Text);
        }

        return answer.ToString();
    }

    /// <summary>
    /// Clears the stored chat so the panel shows its greeting again.
    /// </summary>
    public async Task<PluginReply> ResetAsync(RouteContext route, CancellationToken ct)
    {
        await route.Links.ResetChatAsync(route.ServiceId, ct);
        return RouteContext.Ok(new MessageView(Texts.Get("chat.reset", route.Language)));
    }

    /// <summary>
    /// Starts the turn at renrelia-ai and turns a refusal into a turn without
    /// frames that carries the failure.
    /// </summary>
    private async Task<ChatTurn> StartAsync(ChatInstruction request, CancellationToken ct)
    {
        try
        {
            return await _ai.StartChatAsync(request, ct);
        }
        catch (UpstreamException refused)
        {
            // Frames stay null on refusal; callers must check Failure before reading Frames.
            return new ChatTurn(null, new ChatFailure(refused.Code, refused.Status,
                string.Format(System.Globalization.CultureInfo.InvariantCulture, StartRefusedFormat, refused.Code)));
        }
    }

    /// <summary>
    /// Turns renrelia-ai's refusal into the text shown to the visitor, logging
    /// the admin-side ones as errors — those mean the owner's configuration is
    /// wrong, not that the visitor did something.
    /// </summary>
    private string RefusalText(RouteContext route, ChatFailure failure)
    {
        if (ChatEventMapper.IsAdminSide(failure.Code))
        {
            _logger.LogError(
                "The AI refused a turn of service {ServiceId} because of a configuration problem: {Code}",
                route.ServiceId, failure.Code);
        }
        else
        {
            _logger.LogInformation("The AI refused a turn of service {ServiceId}: {Code}", route.ServiceId, failure.Code);
        }

        var text = ChatEventMapper.ErrorText(failure.Code, route.Language);
        // Only a budget refusal gets the order link, and only when one is configured.
        return failure.Code == "BUDGET_EXCEEDED" && _settings.OrderUrl is { } orderUrl
            ? $"{text} {orderUrl}"
            : text;
    }

    /// <summary>Wraps a single message in a one-step event stream.</summary>
    private static PluginReply One(string text) => PluginReply.Stream(OneAsync(text));

    /// <summary>
    /// The quiet spell after which a keep-alive event is sent, so that buffers
    /// on the way — the panel's reverse proxy above all — do not close a
    /// connection that stays idle while the AI is still working.
    /// </summary>
    private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(10);

    private static async IAsyncEnumerable<PluginEvent> OneAsync(string text)
    {
        // Gives the async iterator an await so it compiles without a warning; the single event is
        // yielded right away.
        await Task.CompletedTask;
        yield return ChatEventMapper.Event(MessageProperty, text);
    }

    /// <summary>
    /// Runs one turn through renrelia-ai, relaying its visible progress to the
    /// browser, storing the visitor's message and the answer, and keeping the
    /// pending turn recorded until the answer is stored.
    /// </summary>
    private async IAsyncEnumerable<PluginEvent> TurnAsync(RouteContext route, SiteInfo site, string message,
        [EnumeratorCancellation] CancellationToken ct)
    {
        var previousId = await route.Links.ConversationAsync(route.ServiceId, ct);
        var turn = await StartAsync(
            new ChatInstruction(route.Owner, site.Id, previousId, message, route.Language), ct);

        // A stored conversation that renrelia-ai no longer knows is forgotten
        // and the turn is started again in a new conversation.
        if (turn.Failure is { } refusal && refusal.Code == "CONVERSATION_NOT_FOUND" && previousId.HasValue)
        {
            await route.Links.ForgetConversationAsync(route.ServiceId, ct);
            turn = await StartAsync(
                new ChatInstruction(route.Owner, site.Id, null, message, route.Language), ct);
        }

        // A refused turn never starts; the message that explains the refusal
        // then is the whole answer, and nothing is saved for a poll to find.
        if (turn.Failure is { } then)
        {
            yield return ChatEventMapper.Event(MessageProperty, RefusalText(route, then));
            yield break;
        }

        // The visitor's message is stored before the pending turn is saved, because SettleAsync
        // treats a chat ending on a user entry as still awaiting its answer.
        await route.Links.AppendChatAsync(route.ServiceId, "user", message, ct);
        await route.Links.SavePendingTurnAsync(route.ServiceId,
            new PendingTurn(site.LastVersionNumber), ct);

        // If the stream ends without a done step, nothing is stored and the pending turn stays, so
        // SettleAsync completes the turn later from the upstream conversation.
        var builder = new StringBuilder();
        decimal? charged = null;

        // A quiet spell of the upstream stream shows up as a null frame and is
        // relayed as a keep-alive event.
        await foreach (var frame in WithKeepAliveAsync(turn.Frames!, KeepAliveInterval, ct).WithCancellation(ct))
        {
            if (frame is null)
            {
                yield return ChatEventMapper.Event("keepalive", string.Empty);
                continue;
            }

            // The last reported charge wins; frames without one keep the earlier value.
            charged = ChatEventMapper.ChargedOf(frame) ?? charged;
            var step = ChatEventMapper.Map(frame, route.Language);
            if (step.ConversationId is { } reopened)
            {
                await route.Links.SaveConversationAsync(route.ServiceId, reopened, ct);
            }
            if (step.ForgetConversation)
            {
                await route.Links.ForgetConversationAsync(route.ServiceId, ct);
            }
            builder.Append(step.Text);
            if (step.Event is { } live)
            {
                yield return live;
            }
            // Steps before the last only relay and accumulate text; storing and the result card
            // wait for the done step.
            if (!step.IsDone)
            {
                continue;
            }

            if (step.Failure is { } problem)
            {
                builder.Append(builder.Length == 0 ? problem : PartSeparator + problem);
                yield return ChatEventMapper.Event("issue", problem);
            }

            // The settled site determines the card; the charge rides along so
            // the figure the card shows is this account's balance.
            var outcome = await _results.ReadAsync(site, route.Language, charged, ct);
            if (outcome.CorrectedStep is { } corrected)
            {
                // What the settled state actually holds — the panel replaces
                // the step in place rather than gaining a second one.
                yield return PluginEvent.FromJson(corrected, "step");
            }
            if (outcome.Card is { } card)
            {
                builder.Append(builder.Length == 0 ? string.Empty : PartSeparator)
                    .Append(card.Title).Append(PartSeparator).Append(card.Text);
                yield return PluginEvent.FromJson(card, "result");
            }

            // An empty answer is not stored, but the pending turn is still forgotten below.
            if (builder.Length > 0)
            {
                await route.Links.AppendAnswerAsync(route.ServiceId, builder.ToString(), ct);
            }

            await route.Links.ForgetPendingTurnAsync(route.ServiceId, ct);
            yield break;
        }
    }

    /// <summary>
    /// Passes the frames through and yields null wherever the source stays
    /// quiet for longer than <paramref name="interval"/>. The pending MoveNext
    /// is kept across the waits, so no frame is lost or seen twice.
    /// </summary>
    internal static async IAsyncEnumerable<Application.Upstream.SseFrame> WithKeepAliveAsync(
        IAsyncEnumerable<Application.Upstream.SseFrame> frames, TimeSpan interval,
        [EnumeratorCancellation] CancellationToken ct)
    {
        await using var enumerator = frames.GetAsyncEnumerator(ct);
        // AsTask because a ValueTask may be awaited only once, while this one is raced in WhenAny
        // and then awaited again below.
        var next = enumerator.MoveNextAsync().AsTask();
        while (true)
        {
            // Each wait starts a fresh delay but keeps the same pending MoveNext, so a slow frame
            // can yield several nulls in a row and is still delivered exactly once when it
            // arrives.
            while (await Task.WhenAny(next, Task.Delay(interval)) != next)
            {
                yield return null!;
            }

            // False means the source ended; a fault or cancellation from the source surfaces here.
            if (!await next)
            {
                yield break;
            }

            yield return enumerator.Current;
            // The next MoveNext starts only after the consumer has resumed past Current, so
            // Current is never overwritten while it is still being read.
            next = enumerator.MoveNextAsync().AsTask();
        }
    }
}
