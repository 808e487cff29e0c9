/*
 * Validates a JSON selection and turns it into a release id plus a list of element ids, or returns
 * null. Parse checks the object's shape and the release first, then each id in order. One bad id
 * rejects the whole selection. Accepted ids are de-duplicated ordinally, keeping the first
 * occurrence of each.
 */
using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// The customer's selection of elements on the preview, as posted by the browser.
/// </summary>
internal sealed partial record PreviewSelection(string ReleaseId, IReadOnlyList<string> Ids)
{
    public const int MaxIds = 20;
    private const int MaxIdLength = 128;
    private const int MaxReleaseLength = 64;
    private const string ReleaseMember = "releaseId";
    private const string IdsMember = "ids";

    /// <summary>
    /// Returns <c>null</c> unless the value is exactly <c>{"releaseId":…,"ids":[…]}</c>
    /// with well-formed members and at least one id.
    /// </summary>
    public static PreviewSelection? Parse(JsonElement value)
    {
        // The object must have exactly two members, and both are looked up by name, so an unknown
        // or repeated member fails. An empty ids array or one with more than 20 items fails too.
        if (value.ValueKind is not JsonValueKind.Object
            || value.EnumerateObject().Count() is not 2
            || !value.TryGetProperty(ReleaseMember, out var release)
            || release.ValueKind is not JsonValueKind.String
            || release.GetString() is not { Length: > 0 } releaseText
            || releaseText.Length > MaxReleaseLength
            || !ReleasePattern().IsMatch(releaseText)
            || !value.TryGetProperty(IdsMember, out var items)
            || items.ValueKind is not JsonValueKind.Array
            || items.GetArrayLength() is > MaxIds or 0)
        {
            return null;
        }

        var parsed = new List<string>();
        foreach (var item in items.EnumerateArray())
        {
            if (item.ValueKind is not JsonValueKind.String
                || item.GetString() is not { Length: > 0 } idText
                || idText.Length > MaxIdLength
                || !IdPattern().IsMatch(idText))
            {
                return null;
            }

            parsed.Add(idText);
        }

        // Distinct runs after the MaxIds check, so 20 ids that include five copies of one id yield
        // 16 items.
        return new PreviewSelection(releaseText, parsed.Distinct(StringComparer.Ordinal).ToList());
    }

    [System.Text.RegularExpressions.GeneratedRegex(@"\A[A-Za-z0-9][A-Za-z0-9._-]*\z", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex ReleasePattern();

    /// <summary>
    /// An id must start with a lowercase letter and may have at most 15 dot-separated segments
    /// after the first; "hero.title.0" matches.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\A[a-z][A-Za-z0-9]*(?:\.[A-Za-z0-9]+){0,15}\z", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex IdPattern();
}
