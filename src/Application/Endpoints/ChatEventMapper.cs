using System.Globalization;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>What one upstream event comes down to for the client's panel, before it is written out.</summary>
/// <param name="Event">The plugin event to forward, when the event means something to the client.</param>
/// <param name="ConversationId">Filled in only when this event is the one that starts a conversation.</param>
/// <param name="Reset">True when the conversation is spent and the client must start a new one before the next message.</param>
/// <param name="FinalText">The text of a message delta, when the event carries one.</param>
/// <param name="Done">True once the work in front of the client is over, successfully or not.</param>
/// <param name="ErrorText">The line shown above the composer when the conversation has failed.</param>
internal sealed record ChatStep(
    PluginEvent? Event,
    Guid? ConversationId,
    bool Reset,
    string? FinalText,
    bool Done,
    string? ErrorText);

/// <summary>
/// Turns one event of the AI service's conversation into what the client's panel needs to see:
/// which step of its work the service is on, how many credits are left, what went wrong,
/// and whether it is over. Tool names are not sent on — the client sees the step and the
/// remaining whole credits.
/// </summary>
internal static class ChatEventMapper
{
    /// <summary>The step the client sees while the service is reading the site, its catalogue or whether it is online.</summary>
    private const string StepReading = "reading";

    /// <summary>The step the client sees while the service is changing its own copy of the site.</summary>
    private const string StepWriting = "writing";

    /// <summary>The step the client sees while the service is saving a version.</summary>
    private const string StepSaving = "saving";

    /// <summary>The step the client sees while the service is looking at a version's files and blocks.</summary>
    public const string StepChecking = "checking";

    /// <summary>The step the client sees while a version is going out to the preview address.</summary>
    public const string StepDeploying = "deploying";

    /// <summary>The step a tool that is not one of the known ones stands for, so the client still sees something is happening.</summary>
    private const string StepWorking = "working";

    /// <summary>The step each known tool stands for.</summary>
    private static readonly Dictionary<string, string> ToolSteps = new(StringComparer.Ordinal)
    {
        ["get_site_definition"] = StepReading,
        ["read_file"] = StepReading,
        ["list_files"] = StepReading,
        ["list_blocks"] = StepReading,
        ["get_status"] = StepReading,
        ["write_file"] = StepWriting,
        ["set_site_field"] = StepWriting,
        ["delete_file"] = StepWriting,
        ["commit_version"] = StepSaving,
        ["check_version"] = StepChecking,
        ["deploy_stage"] = StepDeploying,
    };

    /// <summary>The small lines a client reads while a step is under way, and the ones said when one is over.</summary>
    private static readonly Dictionary<string, (string Running, string Done)> StepTexts = new(StringComparer.Ordinal)
    {
        [StepReading] = ("tool.reading", "tool.readingDone"),
        [StepWriting] = ("tool.writing", "tool.writingDone"),
        [StepSaving] = ("tool.saving", "tool.savingDone"),
        [StepChecking] = ("tool.checking", "tool.checkingDone"),
        [StepDeploying] = ("tool.deploying", "tool.deployingDone"),
        [StepWorking] = ("tool.working", "tool.workingDone"),
    };

    /// <summary>One event from the AI service, written for the client&apos;s panel.</summary>
    public static ChatStep Map(SseFrame frame, string language)
    {
        // Data can be any JSON kind; Str and the checks below treat anything that is not an object
        // as carrying nothing.
        var data = frame.Data;
        switch (frame.Event)
        {
            // Forwards nothing to the client; the id is kept only when it parses as a GUID,
            // otherwise it is null.
            case "conversation.started":
                return new ChatStep(
                    null,
                    Str(data, "conversationId") is { } opened && Guid.TryParse(opened, out var id) ? id : null,
                    false,
                    null,
                    false,
                    null);

            case "message.delta":
                // A delta without text still goes out, as an empty string, and the same text
                // becomes FinalText.
                var text = Str(data, "text") ?? string.Empty;
                return new ChatStep(Event("delta", text), null, false, text, false, null);

            case "tool.call":
                // A missing or unknown tool maps to "working". StepTexts must hold every step
                // ToolSteps can return, or the indexer throws KeyNotFoundException.
                var step = StepOf(Str(data, "tool"));
                return Step(step, Texts.Get(StepTexts[step].Running, language), "running");

            case "tool.result":
                // The loop code is checked before the tool's own result: the client is told to
                // start a new conversation, Reset is set, and the work is not marked done.
                if (Str(data, "code") == "AI_TOOL_LOOP")
                {
                    return new ChatStep(Event("status", Texts.Get("chat.newConversationNext", language)), null, true, null, false, null);
                }

                var finished = StepOf(Str(data, "tool"));
                // Anything but a literal ok: true counts as failed, including a missing or
                // non-boolean ok.
                return IsSuccessfulResult(frame)
                    ? Step(finished, Texts.Get(StepTexts[finished].Done, language), "done")
                    : Step(finished, Texts.Get("tool.failed", language), "failed");

            case "usage":
                // Only the whole remaining balance is shown; an event without a number says nothing.
                if (data.ValueKind != JsonValueKind.Object
                    || !data.TryGetProperty("remainingCredits", out var remainingProperty)
                    || remainingProperty.ValueKind != JsonValueKind.Number
                    || !remainingProperty.TryGetDecimal(out var remaining))
                {
                    // A usage event without a readable number yields a step that forwards nothing.
                    return new ChatStep(null, null, false, null, false, null);
                }

                // Negative balances show as zero and fractions are dropped: 12.7 shows "12", -3
                // shows "0".
                return Status(Texts.Get("chat.creditsLeft", language, Math.Floor(Math.Max(decimal.Zero, remaining)).ToString(CultureInfo.InvariantCulture)));

            case "error":
                // An error ends the work; the code picks the line shown above the composer.
                return new ChatStep(null, null, false, null, true, ErrorText(Str(data, "code"), language));

            // A normal end: done, with no error line.
            case "done":
                return new ChatStep(null, null, false, null, true, null);

            // Any other event name, such as a keep-alive, is dropped without ending the work.
            default:
                return new ChatStep(null, null, false, null, false, null);
        }
    }

    /// <summary>True when a tool result says <c>ok: true</c>.</summary>
    public static bool IsSuccessfulResult(SseFrame frame) =>
        frame.Event == "tool.result"
        && frame.Data.ValueKind == JsonValueKind.Object
        && frame.Data.TryGetProperty("ok", out var ok)
        && ok.ValueKind == JsonValueKind.True;

    /// <summary>The credits one <c>usage</c> event says were spent; null when the event carries no number.</summary>
    public static decimal? ChargedOf(SseFrame frame)
    {
        // Unlike the remaining balance, the charged amount is returned as sent, neither floored
        // nor clamped.
        return frame.Event == "usage"
               && frame.Data.ValueKind == JsonValueKind.Object
               && frame.Data.TryGetProperty("chargedCredits", out var charged)
               && charged.ValueKind == JsonValueKind.Number
               && charged.TryGetDecimal(out var decimalCharged)
            ? decimalCharged
            : null;
    }

    /// <summary>The client&apos;s understanding of why the work stopped, without admin&apos;s settings: a spent balance, a paused account, both limits, and <c>AI_TOOL_LOOP</c> as "start a new one".</summary>
    public static string ErrorText(string? code, string language) => code switch
    {
        "BUDGET_EXCEEDED" => Texts.Get("chat.noCredits", language),
        "SITES_OWNER_PAUSED" => Texts.Get("chat.paused", language),
        "AI_RATE_LIMITED" or "QUOTA_EXCEEDED" => Texts.Get("chat.rateLimited", language),
        "CONCURRENCY_LIMITED" => Texts.Get("chat.oneAtATime", language),
        "AI_UNAVAILABLE" => Texts.Get("chat.unavailable", language),
        "AI_TIMEOUT" => Texts.Get("chat.timeout", language),
        _ when IsAdminSide(code) => Texts.Get("chat.adminIssue", language),
        "AI_TOOL_LOOP" => Texts.Get("chat.newConversationNext", language),
        _ => Texts.Get("chat.failed", language),
    };

    /// <summary>True for an error code the hosting provider has to fix: only an administrator can, no second message will help.</summary>
    public static bool IsAdminSide(string? code) => code is
        "AI_PROVIDER_MISCONFIGURED"
        or "AI_TIER_NOT_ROUTABLE"
        or "AI_TIER_NOT_FOUND"
        or "AI_PRODUCT_NOT_FOUND"
        or "HTTP_401"
        or "HTTP_403";

    /// <summary>Builds one event for the plugin SDK to write out: its name, and the JSON it carries.</summary>
    public static PluginEvent Event(string type, string text) => PluginEvent.FromJson(new ChatTextView(text), type);

    /// <summary>The step a tool stands for; an unknown tool still reads as work going on, so the client is not left without a word.</summary>
    private static string StepOf(string? tool) => ToolSteps.GetValueOrDefault(tool ?? string.Empty, StepWorking);

    /// <summary>One tool-use step, packaged for the plugin SDK to write out.</summary>
    private static ChatStep Step(string id, string label, string state) =>
        new(PluginEvent.FromJson(new ChatStepView(id, label, state), "step"), null, false, null, false, null);

    /// <summary>A one-line status that is the whole of what the client needs to hear.</summary>
    private static ChatStep Status(string text) => new(Event("status", text), null, false, null, false, null);

    /// <summary>One string property of an event, or nothing when it is missing or not a string.</summary>
    private static string? Str(JsonElement data, string name) =>
        data.ValueKind == JsonValueKind.Object
        && data.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}
