using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;

/// <summary>
/// SSE <c>event:</c> names the chat endpoint sends to the browser.
/// </summary>
internal static class ChatEventNames
{
    public const string Delta = "delta";
    public const string Message = "message";
    public const string Status = "status";
    public const string KeepAlive = "keepalive";

    /// <summary>
    /// Every event name the browser may receive. "step", "result" and "issue" are spelled out here
    /// without constants.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        Delta,
        Message,
        Status,
        KeepAlive,
        "step",
        "result",
        "issue"
    ];
}
