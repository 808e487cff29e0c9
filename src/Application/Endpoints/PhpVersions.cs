using System.Globalization;
using System.Text.RegularExpressions;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>How PHP version names read and which of them a site can stand on.</summary>
internal static partial class PhpVersions
{
    /// <summary>The lowest version a site can stand on, as the panel writes a version.</summary>
    public const string MinimumText = "8.3";

    /// <summary>The newest name in a set at or above the minimum; null when none is.</summary>
    /// <param name="offered">The names a host advertises.</param>
    /// <returns>The newest allowed name, verbatim; null when none is allowed.</returns>
    public static string? Highest(IEnumerable<string> offered)
    {
        string? best = null;
        Version? bestVersion = null;
        foreach (var name in offered)
        {
            var version = Parse(name);
            // Strictly greater, so when two names read as the same version the first one offered
            // wins.
            if (version is not null && version >= Minimum
                && (bestVersion is null || version > bestVersion))
            {
                best = name;
                bestVersion = version;
            }
        }

        return best;
    }

    /// <returns>The numeric major and minor, or null when the name does not carry them.</returns>
    private static Version? Parse(string name)
    {
        var match = VersionPattern().Match(name);
        // A digit run too long for int fails TryParse, and the name is skipped.
        return match.Success
            && int.TryParse(match.Groups["major"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var major)
            && int.TryParse(match.Groups["minor"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var minor)
            ? new(major, minor)
            : null;
    }

    /// <summary>
    /// The first branch takes the first dotted pair anywhere, so "8.3.12" and "php8.3" read as 8.3.
    /// Otherwise a name with exactly two digits in all, like "php83", reads as 8.3.
    /// </summary>
    [GeneratedRegex("(?<major>\\d+)\\.(?<minor>\\d+)|^\\D*(?<major>\\d)(?<minor>\\d)\\D*$", RegexOptions.CultureInvariant)]
    private static partial Regex VersionPattern();

    private static readonly Version Minimum = new(8, 3);
}
