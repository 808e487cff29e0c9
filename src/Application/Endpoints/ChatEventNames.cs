namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// The names of the events the client's panel gets from a chat.
/// </summary>
internal static class ChatEventNames
{
    /// <summary>A piece of the reply, as it arrives.</summary>
    public const string Delta = "delta";

    /// <summary>A whole message.</summary>
    public const string Message = "message";

    /// <summary>Status the client should see but that is no one's message.</summary>
    public const string Status = "status";

    /// <summary>An event that carries nothing for the client.</summary>
    public const string KeepAlive = "keepalive";

    /// <summary>Every event name the panel can get.</summary>
    public static readonly IReadOnlyList<string> All = ["delta", "message", "status", "keepalive", "step", "result", "issue"];
}
