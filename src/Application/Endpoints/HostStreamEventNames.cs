namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The named events the web could send that a client reads as something else: the end of a relayed chat stream, and an abnormal end of a relayed report.</summary>
internal static class HostStreamEventNames
{
    /// <summary>A stream's abnormal end.</summary>
    public const string Error = "error";

    /// <summary>The end of a stream, normal or not.</summary>
    public const string Done = "done";

    /// <summary>The names a relayed turn's events must not carry.</summary>
    public static readonly IReadOnlySet<string> Reserved = new HashSet<string>(
        [
            Error,
            Done,
        ],
        StringComparer.OrdinalIgnoreCase);
}
