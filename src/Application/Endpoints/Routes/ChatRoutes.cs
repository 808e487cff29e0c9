using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Chat;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Selection;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;

/// <summary>The AI chat of one account service: resolve the site, start the turn upstream and
///     stream its events back. A send persists its outcome as the account's answer before the
///     reply settles, so the next load shows it.</summary>
internal sealed class ChatRoutes(
    PluginSettings settings,
    IAiSitesApi ai,
    ISitesApi sitesApi,
    SiteRoutes siteRoutes,
    SelectionResolver selection,
    TurnResults results,
    ILogger logger)
{
    /// <summary>The longest message a turn accepts.</summary>
    public const int MaxMessageLength = 8000;

    private const string MessageProperty = "message";
    private const string SelectionProperty = "selection";
    private const string StartRefusedFormat = "The AI service refused the turn: {0}.";
    private const string PartSeparator = "\n\n";
    private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(10);

    /// <summary>Streams one turn. The message and an optional selection are checked first, then the
    ///     service state, the site and the credits. A turn without a selection ends any earlier edit
    ///     scope; a turn against a selection binds it to the upstream edit scope before it opens.</summary>
    public async Task<PluginReply> SendAsync(RouteContext route, CancellationToken ct)
    {
        var body = route.Body();

        // A missing body, a missing property or a non-string value all become the empty message
        // and are refused below. GetString cannot return null once the kind is String. Trimming
        // means whitespace-only text counts as empty.
        var message = body is { } b
                      && b.TryGetProperty(MessageProperty, out var messageProp)
                      && messageProp.ValueKind == JsonValueKind.String
                          ? messageProp.GetString()!.Trim() : string.Empty;

        // The length is checked after trimming. Both 0 and anything over 8000 characters are
        // refused.
        if (message.Length is 0 or > MaxMessageLength)
        {
            return route.Problem(HttpStatusCode.BadRequest, "chat.badMessage", MaxMessageLength);
        }

        SelectionClaim? claim = null;

        // An absent or JSON-null selection means the turn has no claim. Only a present value that
        // fails to parse is refused.
        if (body is { } carrying
            && carrying.TryGetProperty(SelectionProperty, out var selectionProp)
            && selectionProp.ValueKind != JsonValueKind.Null
            && !SelectionClaim.TryParse(selectionProp, out claim))
        {
            return route.Problem(HttpStatusCode.BadRequest, "selection.bad", SelectionClaim.MaxIds);
        }

        // Checks run in this order: service state, then site, then credits. A suspended service
        // never triggers a site lookup.
        if (!route.Services.ProdIsActive)
        {
            return One(Texts.Get("site.suspended", route.Language));
        }

        var (site, failure) = await siteRoutes.SiteAsync(route, ct);

        if (failure is not null || site is null)
        {
            // A reply the site lookup produced is passed on unchanged, ahead of the no-site text.
            return failure ?? One(Texts.Get("chat.noSite", route.Language));
        }

        if (!route.Services.HasActiveCredits)
        {
            return One(Texts.Get("chat.orderCredits", route.Language, settings.OrderUrl?.ToString() ?? string.Empty));
        }

        if (claim is null)
        {
            // The scope is cleared before the stream starts, so the turn cannot answer against an
            // earlier selection.
            await EndScopeAsync(site.Id, ct);

            // The turn gets no request token, so only a token given when the stream is enumerated
            // can cancel it. The history shows the plain message, while upstream receives the
            // prompt.
            return PluginReply.Stream(TurnAsync(route, site, message, message, CancellationToken.None));
        }

        return await ScopedAsync(route, site, message, claim, ct);
    }

    /// <summary>Binds the asserted selection to the upstream edit scope before the turn opens: a stale,
    ///     unknown or unavailable selection, or an upstream rejection of the scope, becomes the layer's
    ///     own problem.</summary>
    private async Task<PluginReply> ScopedAsync(
        RouteContext route, SiteInfo site, string message, SelectionClaim claim, CancellationToken ct)
    {
        var selected = await selection.ResolveAsync(site, claim, ct);

        switch (selected.Check)
        {
            case SelectionCheck.Stale:
                return route.Problem(HttpStatusCode.Conflict, "selection.stale");

            case SelectionCheck.Unknown:
                return route.Problem(HttpStatusCode.BadRequest, "selection.unknown");

            case SelectionCheck.Unavailable:
                return route.Problem(HttpStatusCode.ServiceUnavailable, "selection.unavailable");

            default:
                // The default case expects Version to be set. A null would make this cast throw.
                var version = (int)selected.Version!;

                try
                {
                    await sitesApi.SetEditScopeAsync(site.Id, version, claim.Ids, ct);
                }
                catch (UpstreamException ex) when (ex.Code == UpstreamCodes.EditScopeBaseMoved)
                {
                    return route.Problem(HttpStatusCode.Conflict, "selection.baseMoved");
                }
                catch (UpstreamException ex) when (ex.Code is UpstreamCodes.EditScopeInvalid or UpstreamCodes.VersionNotFound)
                {
                    return route.Problem(HttpStatusCode.BadRequest, "selection.unknown");
                }
                catch (UpstreamException ex)
                {
                    logger.LogWarning(
                        "The edit scope of site {SiteId} could not be set: {Code} {Status} from {Origin}",
                        site.Id, ex.Code, ex.Status, ex.Origin);

                    return route.Problem(HttpStatusCode.ServiceUnavailable, "selection.unavailable");
                }

                // Upstream receives the composed prompt, but the history records only the
                // account's own message.
                return PluginReply.Stream(
                    TurnAsync(route, site, message,
                        SelectionPrompt.Compose(message, version, selected.Known), CancellationToken.None));
        }
    }

    /// <summary>Ends the edit scope before a turn that claims no selection, so it does not answer
    ///     against one left from an earlier turn. Best effort: a failure is logged and the turn
    ///     carries on.</summary>
    private async Task EndScopeAsync(Guid siteId, CancellationToken ct)
    {
        try
        {
            await sitesApi.ClearEditScopeAsync(siteId, ct);
        }
        catch (UpstreamException ex)
        {
            logger.LogWarning(
                "The edit scope of site {SiteId} could not be ended: {Code} {Status} from {Origin}",
                siteId, ex.Code, ex.Status, ex.Origin);
        }
    }

    /// <summary>The stored conversation of the site, with a still-working note appended while a
    ///     turn is still running upstream.</summary>
    public async Task<PluginReply> HistoryAsync(RouteContext route, CancellationToken ct)
    {
        var (messages, running) = await SettleAsync(route, ct);

        return RouteContext.Ok(running
            ? [.. messages, new ChatEntry(ChatRoles.Assistant, Texts.Get("chat.stillWorking", route.Language))]
            : messages);
    }

    /// <summary>Whether a turn is still running upstream.</summary>
    public async Task<PluginReply> StatusAsync(RouteContext route, CancellationToken ct)
    {
        var (_, running) = await SettleAsync(route, ct);

        return RouteContext.Ok(new ChatStatusView(running));
    }

    /// <summary>Reconciles the account's chat with the product's conversation while a turn is
    ///     pending. A turn still running upstream reports as running; once it has ended, the
    ///     product's last assistant message is written up as the answer when the saved thread still
    ///     ends on the account's words, and the pending marker is let go. An unreadable conversation
    ///     reads as not running.</summary>
    private async Task<(IReadOnlyList<ChatEntry> Messages, bool TurnRunning)> SettleAsync(
        RouteContext route, CancellationToken ct)
    {
        var saved = await route.Links.ChatAsync(route.ServiceId, ct);
        var pending = await route.Links.PendingTurnAsync(route.ServiceId, ct);

        // With no pending marker there is no turn to reconcile.
        if (pending is null)
        {
            return (saved, false);
        }

        if (await route.Links.ConversationAsync(route.ServiceId, ct) is not { } conversation)
        {
            return (saved, false);
        }

        var (site, _) = await siteRoutes.SiteAsync(route, ct);

        if (site is null)
        {
            return (saved, false);
        }

        ConversationInfo? upstream;

        try
        {
            upstream = await ai.GetConversationAsync(route.Owner, site.Id, conversation, ct);
        }
        catch (UpstreamException ex)
        {
            logger.LogWarning(
                "The conversation of service {ServiceId} could not be read: {Code} {Status} from {Origin}",
                route.ServiceId, ex.Code, ex.Status, ex.Origin);

            return (saved, false);
        }

        // While the turn is still running, the marker is kept, so a later load checks again.
        if (upstream is { Running: true })
        {
            return (saved, true);
        }

        var last = upstream?.Messages.LastOrDefault();

        // The answer is written only when the saved thread still ends on the account's words. If
        // the stream already stored an answer, it is not written twice.
        if (last is not null && last.Role == ChatRoles.Assistant && saved.Count > 0 && saved[^1].Role == ChatRoles.User)
        {
            var settled = await AnswerAsync(
                route, site with { LastVersionNumber = pending.LastVersionNumber }, last, ct);

            // The saved thread is reloaded only if the append took effect.
            if (settled.Length > 0 && await route.Links.AppendAnswerAsync(route.ServiceId, settled, ct))
            {
                saved = await route.Links.ChatAsync(route.ServiceId, ct);
            }
        }

        // The turn has ended upstream, so its marker leaves the stored thread and later loads stop
        // showing the service busy.
        await route.Links.ForgetPendingTurnAsync(route.ServiceId, ct);

        return (saved, false);
    }

    /// <summary>The account's answer from the product's finished last message: the assistant's text,
    ///     a failure note when the message is partial, and the result card appended.</summary>
    private async Task<string> AnswerAsync(
        RouteContext route, SiteInfo before, ConversationMessageInfo message, CancellationToken ct)
    {
        var answer = new StringBuilder(message.Content?.Trim() ?? string.Empty);

        if (message.Partial)
        {
            var failed = Texts.Get("chat.failed", route.Language);

            // The separator goes only between two non-empty parts. With no content, the result is
            // just the failure note.
            answer.Append(answer.Length == 0 ? failed : PartSeparator + failed);
        }

        // No charge is known outside the live stream, so none is passed.
        var card = (await results.ReadAsync(before, route.Language, null, ct)).Card;

        if (card is not null)
        {
            // With text "Done" and a card, the answer reads "Done\n\nTitle\n\nText". With no text,
            // it starts at the title.
            answer.Append(answer.Length == 0 ? string.Empty : PartSeparator)
                .Append(card.Title).Append(PartSeparator).Append(card.Text);
        }

        return answer.ToString();
    }

    /// <summary>Clears the account's stored conversation.</summary>
    public async Task<PluginReply> ResetAsync(RouteContext route, CancellationToken ct)
    {
        await route.Links.ResetChatAsync(route.ServiceId, ct);

        return RouteContext.Ok(new MessageView(Texts.Get("chat.reset", route.Language)));
    }

    /// <summary>Opens the turn upstream; a refusal becomes the failure the caller turns into one line.</summary>
    private async Task<ChatTurn> StartAsync(ChatInstruction request, CancellationToken ct)
    {
        try
        {
            return await ai.StartChatAsync(request, ct);
        }
        catch (UpstreamException ex)
        {
            // The turn carries no frames, only the failure. The sentence is formatted invariantly,
            // so it reads the same in every language.
            return new ChatTurn(
                null,
                new ChatFailure(ex.Code, ex.Status, string.Format(CultureInfo.InvariantCulture, StartRefusedFormat, ex.Code)));
        }
    }

    /// <summary>The refusal as the layer's sentence, with the order link appended when the account's
    ///     budget is exceeded. Configuration refusals are logged as errors, because a mistake in the
    ///     product's setup would otherwise reach end users as a one-line refusal with nothing in the
    ///     administration area explaining it.</summary>
    private string RefusalText(RouteContext route, ChatFailure failure)
    {
        if (ChatEventMapper.IsAdminSide(failure.Code))
        {
            logger.LogError(
                "The AI refused a turn of service {ServiceId} because of a configuration problem: {Code}",
                route.ServiceId, failure.Code);
        }
        else
        {
            logger.LogInformation(
                "The AI refused a turn of service {ServiceId}: {Code}",
                route.ServiceId, failure.Code);
        }

        var text = ChatEventMapper.ErrorText(failure.Code, route.Language);

        // The order link is added only for an exceeded budget, and only when an order URL is
        // configured.
        return failure.Code == AiErrorCodes.BudgetExceeded && settings.OrderUrl is { } order
            ? text + " " + order : text;
    }

    private static async IAsyncEnumerable<PluginEvent> OneAsync(string text)
    {
        // This await gives the async iterator something to await; the single event is yielded
        // synchronously.
        await Task.CompletedTask;

        yield return ChatEventMapper.Event(ChatEventNames.Message, text);
    }

    /// <summary>Adapter: a streamed reply carrying just this text.</summary>
    private static PluginReply One(string text) => PluginReply.Stream(OneAsync(text));

    /// <summary>One account turn: start it upstream (afresh when the stored conversation is gone),
    ///     record the account's words and the pending marker, then pass the turn's events through.
    ///     Once the turn is done, its result is read, the answer persisted and the marker let go.</summary>
    private async IAsyncEnumerable<PluginEvent> TurnAsync(
        RouteContext route, SiteInfo site, string message, string prompt, [EnumeratorCancellation] CancellationToken ct)
    {
        var conversation = await route.Links.ConversationAsync(route.ServiceId, ct);
        var request = new ChatInstruction(route.Owner, site.Id, conversation, prompt, route.Language);
        var turn = await StartAsync(request, ct);

        // The fresh start is tried once, and only when a conversation was stored. A fresh request
        // that fails the same way is not retried.
        if (turn.Failure is { } startFailure && startFailure.Code == UpstreamCodes.ConversationNotFound
            && conversation is not null)
        {
            // The product no longer knows the stored conversation: forget it and send the turn fresh.
            await route.Links.ForgetConversationAsync(route.ServiceId, ct);

            request = new ChatInstruction(route.Owner, site.Id, null, prompt, route.Language);
            turn = await StartAsync(request, ct);
        }

        if (turn.Failure is { } failure)
        {
            yield return ChatEventMapper.Event(ChatEventNames.Message, RefusalText(route, failure));

            yield break;
        }

        // The account's words and the marker are recorded only after upstream accepted the turn. A
        // refusal leaves the history untouched.
        await route.Links.AppendChatAsync(route.ServiceId, ChatRoles.User, message, ct);

        // The marker holds the version before the turn, which SettleAsync uses if the stream ends
        // without finishing.
        await route.Links.SavePendingTurnAsync(route.ServiceId, new PendingTurn(site.LastVersionNumber), ct);

        var answer = new StringBuilder();
        decimal? charged = null;

        // Wrapped so keep-alives reach the account during a gap in the upstream events too.
        await foreach (var frame in WithKeepAliveAsync(turn.Frames, KeepAliveInterval, ct).WithCancellation(ct))
        {
            // A null frame is a keep-alive. It adds nothing to the answer and leaves the charge as
            // it was.
            if (frame is null)
            {
                yield return ChatEventMapper.Event(ChatEventNames.KeepAlive, string.Empty);

                continue;
            }

            // What the turn has been charged so far, passed on to the result read.
            charged = ChatEventMapper.ChargedOf(frame) ?? charged;

            var step = ChatEventMapper.Map(frame, route.Language);

            if (step.ConversationId is { } id)
            {
                await route.Links.SaveConversationAsync(route.ServiceId, id, ct);
            }

            if (step.ForgetConversation)
            {
                // A conversation the product cleared or never had: the next turn opens fresh.
                await route.Links.ForgetConversationAsync(route.ServiceId, ct);
            }

            answer.Append(step.Text);

            if (step.Event is { } stepEvent)
            {
                yield return stepEvent;
            }

            // Only the done frame finishes the turn. If the stream ends without one, the marker
            // stays and SettleAsync finishes it later.
            if (!step.IsDone)
            {
                continue;
            }

            if (step.Failure is { } note)
            {
                answer.Append(answer.Length == 0 ? note : PartSeparator + note);
                yield return ChatEventMapper.Event("issue", note);
            }

            var turnOutcome = await results.ReadAsync(site, route.Language, charged, ct);

            if (turnOutcome.CorrectedStep is { } correction)
            {
                yield return PluginEvent.FromJson(correction, "step");
            }

            if (turnOutcome.Card is { } card)
            {
                answer.Append(answer.Length == 0 ? string.Empty : PartSeparator)
                    .Append(card.Title).Append(PartSeparator).Append(card.Text);

                yield return PluginEvent.FromJson(card, "result");
            }

            // An empty answer is not stored, but the marker is still let go.
            if (answer.Length > 0)
            {
                await route.Links.AppendAnswerAsync(route.ServiceId, answer.ToString(), ct);
            }

            await route.Links.ForgetPendingTurnAsync(route.ServiceId, ct);

            yield break;
        }
    }

    /// <summary>Passes the frames through and yields a null frame whenever none arrived within the
    ///     interval, so the stream stays alive during gaps.</summary>
    internal static async IAsyncEnumerable<SseFrame?> WithKeepAliveAsync(
        IAsyncEnumerable<SseFrame> frames, TimeSpan interval, [EnumeratorCancellation] CancellationToken ct)
    {
        // Disposal also runs when the consumer stops early or cancels.
        await using var enumerator = frames.GetAsyncEnumerator(ct);

        // One pending move is kept across timeouts. Starting another move before it completes
        // would run two MoveNextAsync calls at once.
        var next = enumerator.MoveNextAsync().AsTask();

        while (true)
        {
            // A timeout leaves the move running; the same task is awaited again on the next pass.
            if (await Task.WhenAny(next, Task.Delay(interval)) != next)
            {
                yield return null;

                continue;
            }

            // Awaiting the finished move rethrows any upstream failure to the consumer.
            if (!await next)
            {
                yield break;
            }

            yield return enumerator.Current;

            // The next move starts only after Current has been yielded, so Current is read before
            // it changes.
            next = enumerator.MoveNextAsync().AsTask();
        }
    }
}
