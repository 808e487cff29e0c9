namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The event names the builder's chat stream uses.</summary>
internal static class AiFrameNames
{
    /// <summary>The stream's first event, carrying the conversation's id.</summary>
    public const string ConversationStarted = "conversation.started";

    /// <summary>A fragment of the assistant's answer.</summary>
    public const string MessageDelta = "message.delta";

    /// <summary>The builder reached for a tool.</summary>
    public const string ToolCall = "tool.call";

    /// <summary>A tool finished, with what it reported.</summary>
    public const string ToolResult = "tool.result";

    /// <summary>What the turn cost, sent once the turn completed.</summary>
    public const string Usage = "usage";

    /// <summary>The turn could not complete, and works off no credits.</summary>
    public const string Error = "error";

    /// <summary>The stream's end, whether the turn ended in an error or not.</summary>
    public const string Done = "done";
}
