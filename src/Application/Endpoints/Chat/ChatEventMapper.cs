using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Chat;

/// <summary>
/// One upstream SSE frame, turned (or not) into the <c>/chat</c> event it
/// is forwarded as. <see cref="Event"/> is null for a frame the browser must not
/// see, and the stream proxy drops it. <see cref="ConversationId"/> carries what
/// <see cref="ChatEventMapper"/> learns while mapping.
/// </summary>
/// <param name="Failure">Text for an upstream <c>error</c> frame.</param>
internal sealed record ChatStep(
    PluginEvent? Event,
    Guid? ConversationId,
    bool ForgetConversation,
    string? Text,
    bool IsDone = false,
    string? Failure = null);

/// <summary>
/// Maps upstream chat SSE frames to the events forwarded to the browser.
/// </summary>
internal static class ChatEventMapper
{
    public const string StepChecking = "checking";
    public const string StepDeploying = "deploying";

    private const string StepWorking = "working";
    private const string StepReading = "reading";
    private const string StepWriting = "writing";
    private const string StepSaving = "saving";

    /// <summary>
    /// Step per tool; any other tool falls back to <see cref="StepWorking"/>.
    /// </summary>
    private static readonly Dictionary<string, string> ToolSteps = new(StringComparer.Ordinal)
    {
        [AiToolNames.GetSiteDefinition] = StepReading,
        [AiToolNames.ReadFile] = StepReading,
        [AiToolNames.ListFiles] = StepReading,
        [AiToolNames.ListBlocks] = StepReading,
        [AiToolNames.GetStatus] = StepReading,
        [AiToolNames.WriteFile] = StepWriting,
        [AiToolNames.SetSiteField] = StepWriting,
        [AiToolNames.DeleteFile] = StepWriting,
        [AiToolNames.CommitVersion] = StepSaving,
        [AiToolNames.CheckVersion] = StepChecking,
        ["deploy_preview"] = StepDeploying
    };

    /// <summary>
    /// Text keys per step as a pair <c>(running, done)</c>, keyed by the steps of
    /// <see cref="ToolSteps"/>.
    /// </summary>
    private static readonly Dictionary<string, (string Running, string Done)> StepTexts = new(StringComparer.Ordinal)
    {
        [StepReading] = ("tool.reading", "tool.readingDone"),
        [StepWriting] = ("tool.writing", "tool.writingDone"),
        [StepSaving] = ("tool.saving", "tool.savingDone"),
        [StepChecking] = ("tool.checking", "tool.checkingDone"),
        [StepDeploying] = ("tool.deploying", "tool.deployingDone"),
        [StepWorking] = ("tool.working", "tool.workingDone")
    };

    /// <param name="language">Language of the texts sent to the browser.</param>
    public static ChatStep Map(SseFrame frame, string language)
    {
        var data = frame.Data;
        switch (frame.Event)
        {
            case AiFrameNames.ConversationStarted:
                // A missing or unparsable id yields a null ConversationId rather than failing the
                // frame.
                return new ChatStep(null, Guid.TryParse(Str(data, AiFrameFields.ConversationId), out var conversation) ? conversation : null, false, null);

            case AiFrameNames.MessageDelta:
                // A delta without text still goes out as an empty string, and the same text is
                // also returned in Text.
                var text = Str(data, AiFrameFields.Text) ?? string.Empty;
                return new ChatStep(Event(ChatEventNames.Delta, text), null, false, text);

            case AiFrameNames.ToolCall:
                var running = StepOf(Str(data, AiFrameFields.Tool));
                // StepTexts has an entry for every step StepOf can return, so this lookup cannot
                // miss. A new step in ToolSteps needs an entry there too.
                return Step(running, Texts.Get(StepTexts[running].Running, language), "running");

            case AiFrameNames.ToolResult:
                // This is checked before ok, so a loop result forgets the conversation and shows a
                // status instead of a failed step.
                if (Str(data, AiFrameFields.Code) == AiErrorCodes.AiToolLoop)
                {
                    return new ChatStep(Event(ChatEventNames.Status, Texts.Get("chat.newConversationNext", language)), null, true, null);
                }

                var tool = StepOf(Str(data, AiFrameFields.Tool));
                // Anything but ok true counts as failed, including missing ok or non-object data.
                if (!IsSuccessfulResult(frame))
                {
                    return Step(tool, Texts.Get("tool.failed", language), "failed");
                }

                return Step(tool, Texts.Get(StepTexts[tool].Done, language), "done");

            case AiFrameNames.Usage:
                // A usage frame without a remaining balance is dropped.
                if (data.ValueKind != JsonValueKind.Object
                    || !data.TryGetProperty(AiFrameFields.RemainingCredits, out var remaining)
                    || remaining.ValueKind != JsonValueKind.Number
                    || !remaining.TryGetDecimal(out var left))
                {
                    return new ChatStep(null, null, false, null);
                }

                // Negative balances show as 0 and fractions are cut, so 12.7 shows as "12".
                // Invariant culture keeps the number free of locale formatting.
                return Status(Texts.Get("chat.creditsLeft", language, Math.Floor(Math.Max(0, left)).ToString(CultureInfo.InvariantCulture)));

            case AiFrameNames.Error:
                // Ends the stream with localized text only. The upstream message is not passed on,
                // and no browser event is made here.
                return new ChatStep(null, null, false, null, true, ErrorText(Str(data, AiFrameFields.Code), language));

            case AiFrameNames.Done:
                return new ChatStep(null, null, false, null, true);

            default:
                // Names match case-sensitively, so an unknown or differently cased frame name
                // lands here and is dropped.
                return new ChatStep(null, null, false, null);
        }
    }

    /// <summary>
    /// True only for a <c>tool.result</c> frame whose <c>data.ok</c> is
    /// <c>true</c>; anything else counts as a failure.
    /// </summary>
    public static bool IsSuccessfulResult(SseFrame frame)
    {
        // Only the JSON literal true counts, so "true" as a string or 1 is a failure.
        return frame.Event == AiFrameNames.ToolResult
               && frame.Data.ValueKind == JsonValueKind.Object
               && frame.Data.TryGetProperty(AiFrameFields.Ok, out var ok)
               && ok.ValueKind == JsonValueKind.True;
    }

    /// <summary>
    /// The <c>chargedCredits</c> of a <c>usage</c> frame, or <c>null</c> when the
    /// frame carries none.
    /// </summary>
    public static decimal? ChargedOf(SseFrame frame)
    {
        // Returns null for any other frame, for non-object data, or for a non-numeric or
        // out-of-range value. Zero is returned as zero.
        return frame.Event == AiFrameNames.Usage
            && frame.Data.ValueKind == JsonValueKind.Object
            && frame.Data.TryGetProperty(AiFrameFields.ChargedCredits, out var charged)
            && charged.ValueKind == JsonValueKind.Number
            && charged.TryGetDecimal(out var credits)
                ? credits
                : null;
    }

    /// <summary>
    /// Upstream <c>error.code</c> to the localized error text. The upstream
    /// message itself is never shown.
    /// </summary>
    public static string ErrorText(string? code, string language) => code switch
    {
        AiErrorCodes.BudgetExceeded => Texts.Get("chat.noCredits", language),
        "AI_KEY_MISSING" => Texts.Get("aiKey.missing", language),
        "AI_KEY_INVALID" => Texts.Get("aiKey.invalid", language),
        "AI_KEY_REVOKED" => Texts.Get("aiKey.revoked", language),
        "AI_KEY_EXPIRED" => Texts.Get("aiKey.expired", language),
        AiErrorCodes.SitesOwnerPaused => Texts.Get("chat.paused", language),
        AiErrorCodes.AiRateLimited or AiErrorCodes.QuotaExceeded => Texts.Get("chat.rateLimited", language),
        AiErrorCodes.ConcurrencyLimited => Texts.Get("chat.oneAtATime", language),
        AiErrorCodes.AiUnavailable => Texts.Get("chat.unavailable", language),
        AiErrorCodes.AiTimeout => Texts.Get("chat.timeout", language),
        _ when IsAdminSide(code) => Texts.Get("chat.adminIssue", language),
        AiErrorCodes.AiToolLoop => Texts.Get("chat.newConversationNext", language),
        _ => Texts.Get("chat.failed", language)
    };

    /// <summary>
    /// Upstream codes that are an administrative fault, never the operator's.
    /// </summary>
    public static bool IsAdminSide(string? code) => code
        is AiErrorCodes.AiProviderMisconfigured or AiErrorCodes.AiTierNotRoutable or AiErrorCodes.AiProductNotFound
        or AiErrorCodes.AiTierNotFound or AiErrorCodes.Http401 or AiErrorCodes.Http403 or "AI_KEY_MISSING"
        or "AI_KEY_INVALID" or "AI_KEY_REVOKED" or "AI_KEY_EXPIRED";

    public static PluginEvent Event(string type, string text)
    {
        return PluginEvent.FromJson(new ChatTextView(text), type);
    }

    private static string StepOf(string? tool)
    {
        // A null tool is looked up as the empty string, which has no entry, so it maps to working.
        return ToolSteps.GetValueOrDefault(tool ?? string.Empty, StepWorking);
    }

    private static ChatStep Step(string id, string label, string state)
    {
        // Step ids are the step names, so a running and a done step for the same tool share an id.
        return new ChatStep(PluginEvent.FromJson(new ChatStepView(id, label, state), "step"), null, false, null);
    }

    private static ChatStep Status(string text)
    {
        return new ChatStep(Event(ChatEventNames.Status, text), null, false, null);
    }

    private static string? Str(JsonElement data, string name)
    {
        // Non-string values such as numbers count as absent, so a numeric code or id reads as
        // null.
        return data.ValueKind == JsonValueKind.Object
               && data.TryGetProperty(name, out var value)
               && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
    }
}
