namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The field names inside a requested stream's frames.</summary>
internal static class AiFrameFields
{
    /// <summary>The conversation the stream is about.</summary>
    public const string ConversationId = "conversationId";

    /// <summary>A fragment of the answer, or the whole of it in the last frame.</summary>
    public const string Text = "text";

    /// <summary>The tool a frame is about.</summary>
    public const string Tool = "tool";

    /// <summary>An error's code.</summary>
    public const string Code = "code";

    /// <summary>Whether a check ended without a failure.</summary>
    public const string Ok = "ok";

    /// <summary>Credits left once the turn was charged.</summary>
    public const string RemainingCredits = "remainingCredits";

    /// <summary>Credits the turn cost.</summary>
    public const string ChargedCredits = "chargedCredits";
}
