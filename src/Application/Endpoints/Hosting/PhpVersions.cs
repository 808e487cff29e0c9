using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;

/// <summary>
///     Reads a PHP version the host reports as a number and compares it, so the highest of them can be chosen.
/// </summary>
internal static partial class PhpVersions
{
    /// <summary>
    ///     The floor a site's PHP version has to clear, as an operator would write it.
    /// </summary>
    public const string MinimumText = "8.3";

    /// <summary>
    ///     The lowest PHP version that still receives security fixes, so the lowest a site would be created with.
    /// </summary>
    private static readonly Version Minimum = new(8, 3);

    /// <summary>
    ///     The highest of <paramref name="offered"/> that clears the floor — <c>8.3</c> at the lowest — or <c>null</c>
    ///     where none does. What the host reports is read in its own spelling, <c>ea-php83</c> or <c>lsphp-8.3</c>:
    ///     a dotted number is read as it stands, and two bare digits as the major and the minor.
    /// </summary>
    public static string? Highest(IEnumerable<string> offered)
    {
        // If nothing is offered, or nothing clears 8.3, the result stays null.
        string? highest = null;
        Version? best = null;
        foreach (var name in offered)
        {
            var version = Parse(name);
            // The comparison is strict, so on a tie the first name offered wins. Offered
            // "ea-php83" then "lsphp-8.3", both read as 8.3, and "ea-php83" is kept. Version
            // compares numerically, so 8.10 beats 8.9.
            if (version == null || version < Minimum || (best != null && version <= best))
            {
                continue;
            }

            // The host's own spelling is kept, not the parsed number.
            highest = name;
            best = version;
        }

        return highest;
    }

    /// <summary>
    ///     The number a host's name for a PHP version carries, or <c>null</c> where the name carries none.
    /// </summary>
    private static Version? Parse(string name)
    {
        // At each position the dotted form is tried first, and the bare form only applies to the
        // whole name. "ea-php83" reads as 8.3, while "php8" and "php831" match nothing.
        // NumberStyles.None accepts digits only, and a run too long for int fails TryParse, which
        // gives null.
        var match = VersionPattern().Match(name);
        return match.Success
               && int.TryParse(match.Groups["major"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var major)
               && int.TryParse(match.Groups["minor"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var minor)
            ? new Version(major, minor)
            : null;
    }

    /// <summary>
    ///     A host's name for a PHP version: its dotted number, or, where it carries no dot, the only two digits in it.
    ///     A bare run of any other length is ambiguous, and is refused rather than read as a version.
    /// </summary>
    [GeneratedRegex(@"(?<major>\d+)\.(?<minor>\d+)|^\D*(?<major>\d)(?<minor>\d)\D*$", RegexOptions.CultureInvariant)]
    private static partial Regex VersionPattern();
}
