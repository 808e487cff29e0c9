// Stands in for the AI service: the paths, methods and bodies the plugin's AiSitesApi sends, and the
// chat turn's event stream. A turn saves, checks and deploys a version on the sites stand-in.
using System.Text.Json;
using System.Threading.Channels;

namespace Stubs.Services;

public static class AiEndpoints
{
    /// <summary>Where the plugin's selection prompt puts the customer's own words.</summary>
    private const string RequestMarker = "The customer's request:\n";

    public sealed record GrantBody(string OwnerRef, decimal Credits, string ExternalRef, string PackageCode);

    public sealed record RevokeBody(string OwnerRef, string ExternalRef, decimal RefundedCredits);

    public sealed record OwnerInvoiceBody(string OwnerRef, string ExternalRef);

    public sealed record ChatBody(string OwnerRef, Guid SiteId, Guid? ConversationId, string Message, string Locale);

    public static void Map(RouteGroupBuilder ai, int stepDelayMs)
    {
        ai.MapGet("/internal/sites/credits/{owner}", (string owner, AiState state) => Refusal.Answer(() => state.Credits(owner)));
        ai.MapGet("/internal/sites/credits/{owner}/grants/{externalRef}", (string owner, string externalRef, AiState state) =>
            Refusal.Answer(() => state.GetGrant(owner, externalRef)));
        ai.MapPost("/internal/sites/credits/grant", (GrantBody body, AiState state) =>
            Refusal.Answer(() => state.Give(body.OwnerRef, body.Credits, body.ExternalRef, body.PackageCode)));
        ai.MapPost("/internal/sites/credits/revoke", (RevokeBody body, AiState state) =>
            Refusal.Answer(() => state.Revoke(body.OwnerRef, body.ExternalRef, body.RefundedCredits)));
        ai.MapPost("/internal/sites/owners/pause", (OwnerInvoiceBody body, AiState state) => Refusal.Answer(() => state.Pause(body.OwnerRef, true)));
        ai.MapPost("/internal/sites/owners/resume", (OwnerInvoiceBody body, AiState state) => Refusal.Answer(() => state.Pause(body.OwnerRef, false)));
        foreach (var prefix in new[] { "/internal/sites", "/v1/key/sites" })
        {
            ai.MapPost(prefix + "/chat", (HttpContext context, ChatBody body, AiState state, SitesState sites) =>
                ChatAsync(context, body, state, sites, stepDelayMs));
            ai.MapGet(prefix + "/conversations/{id:guid}", (Guid id, string ownerRef, Guid siteId, AiState state) =>
                Refusal.Answer(() => state.Conversation(ownerRef, siteId, id)));
        }
    }

    /// <summary>Opens a turn, or refuses it before any stream, then streams its frames while the caller stays.</summary>
    private static async Task ChatAsync(HttpContext context, ChatBody body, AiState state, SitesState sites, int stepDelayMs)
    {
        Turn turn;
        try
        {
            turn = sites.OwnerOf(body.SiteId) == body.OwnerRef
                ? state.Start(body.OwnerRef, body.SiteId, body.ConversationId, body.Message)
                : throw new Refusal(404, "SITE_NOT_FOUND");
        }
        catch (Refusal refusal)
        {
            await Refusal.Answer(() => throw refusal).ExecuteAsync(context);
            return;
        }

        var frames = Channel.CreateUnbounded<string>();
        // The turn runs to its end whether or not the caller stays to read it, as the service's would.
        _ = Task.Run(() => RunAsync(turn, body, state, sites, frames.Writer, stepDelayMs));
        context.Response.ContentType = "text/event-stream";
        try
        {
            await foreach (var frame in frames.Reader.ReadAllAsync(context.RequestAborted))
            {
                await context.Response.WriteAsync(frame, context.RequestAborted);
                await context.Response.Body.FlushAsync(context.RequestAborted);
            }
        }
        catch (OperationCanceledException)
        {
            // The caller left; the turn goes on.
        }
    }

    /// <summary>One turn: save a version from the request, check it, put it on the preview, charge for it.</summary>
    private static async Task RunAsync(Turn turn, ChatBody body, AiState state, SitesState sites, ChannelWriter<string> frames, int stepDelayMs)
    {
        var answer = new System.Text.StringBuilder();
        async Task Send(string name, object data)
        {
            await Task.Delay(stepDelayMs);
            frames.TryWrite($"event: {name}\ndata: {JsonSerializer.Serialize(data, JsonSerializerOptions.Web)}\n\n");
        }

        async Task Say(string text)
        {
            answer.Append(text);
            await Send("message.delta", new { text });
        }

        var marker = body.Message.LastIndexOf(RequestMarker, StringComparison.Ordinal);
        var request = marker < 0 ? body.Message.Trim() : body.Message[(marker + RequestMarker.Length)..].Trim();
        var partial = false;
        try
        {
            await Send("conversation.started", new { conversationId = turn.ConversationId });
            await Say($"I will save a version of your site with: {request}");
            await Send("tool.call", new { tool = "commit_version" });
            var number = sites.Commit(body.SiteId, request, body.Locale);
            await Send("tool.result", new { tool = "commit_version", ok = true });
            await Send("tool.call", new { tool = "check_version" });
            var passed = sites.Check(body.SiteId, number);
            await Send("tool.result", new { tool = "check_version", ok = passed });
            var deployed = false;
            if (passed)
            {
                await Send("tool.call", new { tool = "deploy_preview" });
                try
                {
                    sites.DeployPreview(body.SiteId, number);
                    deployed = true;
                }
                catch (Refusal refusal)
                {
                    await Send("tool.result", new { tool = "deploy_preview", ok = false, code = refusal.Code });
                }

                if (deployed)
                {
                    await Send("tool.result", new { tool = "deploy_preview", ok = true });
                }
            }

            await Say(deployed ? $" Version {number} is on your preview." : $" Version {number} is saved but not on your preview.");
        }
        catch (Refusal refusal)
        {
            partial = true;
            await Send("error", new { code = "AI_UNAVAILABLE", message = refusal.Code });
        }

        var left = state.Finish(turn, answer.ToString(), partial);
        await Send("usage", new { chargedCredits = turn.Charge, remainingCredits = left });
        await Send("done", new { });
        frames.Complete();
    }
}
