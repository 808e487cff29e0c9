using System;
using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;

/// <summary>
/// Terminal event names of the host stream.
/// </summary>
internal static class HostStreamEventNames
{
    /// <summary>
    /// Reserved matches these ignoring case, so "ERROR" or "Done" count as terminal names too.
    /// </summary>
    public const string Error = "error";
    public const string Done = "done";

    /// <summary>
    /// The terminal event names, compared case-insensitively.
    /// </summary>
    public static readonly IReadOnlySet<string> Reserved =
        new HashSet<string>(
            [Error, Done],
            StringComparer.OrdinalIgnoreCase);
}
