using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Domain;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The version's check report read down to what a site's page reports: the summary line, and the
/// reason key each failed check maps onto.</summary>
internal static class VersionChecks
{
    /// <summary>The property the report's checks sit under.</summary>
    private const string ChecksMember = "checks";

    /// <summary>The property a check reports with.</summary>
    private const string OkMember = "ok";

    /// <summary>The property a check names itself by.</summary>
    private const string NameMember = "name";

    /// <summary>Every check the report names mapped onto the reason key it reports under.</summary>
    private static readonly Dictionary<string, string> CheckReasons = new(System.StringComparer.Ordinal)
    {
        ["site-json"] = "result.reason.siteData",
        ["php-lint"] = "result.reason.code",
        ["phpstan"] = "result.reason.code",
        ["tests"] = "result.reason.tests",
        ["path-allowlist"] = "result.reason.policy",
        ["composer-unchanged"] = "result.reason.policy",
        ["forbidden-calls"] = "result.reason.policy",
        ["migration-lint"] = "result.reason.policy",
        ["scoped-edit"] = "result.reason.scope",
    };

    /// <summary>The version's check summary — "10 of 10 checks passed".</summary>
    /// <param name="version">The version whose report to summarize.</param>
    /// <param name="language">The language the summary is localized for.</param>
    /// <returns>The summary line, null when the report counts no checks.</returns>
    public static string? Summary(VersionInfo version, string? language)
    {
        // Checks keeps only object entries, so both counts ignore anything else in the array. A
        // check with no ok member, or one that isn't true, counts as failed.
        var checks = Checks(version);
        // For 10 checks with 9 passed, the text gets 9 and 10. With no checks it returns null
        // rather than "0 of 0".
        return checks.Count is 0
            ? null
            : Texts.Get("checks.summary", language, checks.Count(IsPassed), checks.Count);
    }

    /// <summary>Why a failed version didn't pass, each reason at most once, in the order the report names them.
    /// Unknown names are skipped, and when no reason is left the other-checks reason is reported.</summary>
    /// <param name="version">The version whose report to summarize.</param>
    /// <returns>The reason keys, in the order the report named their checks.</returns>
    public static IReadOnlyList<string> FailedReasons(VersionInfo version)
    {
        // Failed checks whose name isn't listed in CheckReasons are dropped. Distinct keeps the
        // first occurrence, so failing php-lint and phpstan together yields "result.reason.code"
        // once, at php-lint's place.
        var reasons = Checks(version)
            .Where(check => !IsPassed(check))
            .Select(check => check.TryGetProperty(NameMember, out var name) ? name.GetString() : null)
            .Select(name => name is not null && CheckReasons.TryGetValue(name, out var reason) ? reason : null)
            .OfType<string>()
            .Distinct(System.StringComparer.Ordinal)
            .ToList();
        // The other-checks reason also comes back when nothing failed or the report carries no
        // checks, since the list is empty then too.
        return reasons.Count > 0 ? reasons : ["result.reason.other"];
    }

    /// <summary>The checks a version's report counts, empty while the report doesn't carry readable checks.</summary>
    /// <param name="version">The version whose report to read.</param>
    private static List<JsonElement> Checks(VersionInfo version) =>
        version.CheckReport is { ValueKind: JsonValueKind.Object } report
        && report.TryGetProperty(ChecksMember, out var checks)
        && checks.ValueKind is JsonValueKind.Array
            ? [.. checks.EnumerateArray().Where(check => check.ValueKind is JsonValueKind.Object)]
            : [];

    /// <summary>Whether a check passed — its report reports with a true value.</summary>
    /// <param name="check">The check report object to judge.</param>
    private static bool IsPassed(JsonElement check) => check.TryGetProperty(OkMember, out var ok) && ok.ValueKind is JsonValueKind.True;
}
