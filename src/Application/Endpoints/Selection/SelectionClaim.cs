namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Selection;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;

/// <summary>
/// The selection one chat message is sent about, as the widget wrote it: the element ids
/// and the token of the release they were taken in. The token says which release the
/// sender read, so an id may repeat across versions without being mistaken for another one.
/// </summary>
internal sealed partial class SelectionClaim
{
    /// <summary>Longest element id the widget sends.</summary>
    public const int MaxIdLength = 128;

    /// <summary>Most ids one selection may hold.</summary>
    public const int MaxIds = 20;

    /// <summary>Longest token the widget sends.</summary>
    public const int MaxReleaseLength = 128;

    /// <summary>The name of the member the token travels in.</summary>
    private const string ReleaseMember = "releaseId";

    /// <summary>The name of the member the element ids travel in.</summary>
    private const string IdsMember = "ids";

    private SelectionClaim(string releaseId, IReadOnlyList<string> ids)
    {
        ReleaseId = releaseId;
        Ids = ids;
    }

    /// <summary>The token of the release the ids were taken in.</summary>
    public string ReleaseId { get; }

    /// <summary>The element ids, in the order the widget sent them.</summary>
    public IReadOnlyList<string> Ids { get; }

    /// <summary>True when the text is an element id of a site's preview, e.g. "hero.ctaId".</summary>
    public static bool IsElementId(string? id) => id is { Length: > 0 and <= MaxIdLength } && ElementIdPattern().IsMatch(id);

    /// <summary>True when the text is the token of a release.</summary>
    public static bool IsReleaseId(string? releaseId) => releaseId is { Length: > 0 and <= MaxReleaseLength } && ReleaseIdPattern().IsMatch(releaseId);

    /// <summary>
    /// Reads the member the widget adds to a chat request: the token of the release the
    /// sender read, then the element ids it selected, each unique. It fails on any other
    /// member, on a repeated one, and on an empty or too long list of ids.
    /// </summary>
    public static bool TryParse(JsonElement value, out SelectionClaim? claim)
    {
        // Every false return leaves claim null.
        claim = null;

        if (value.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        string? releaseId = null;
        JsonElement? elements = null;

        foreach (var property in value.EnumerateObject())
        {
            switch (property.Name)
            {
                // The null guard makes a second token member fall to default and fail, as does a
                // token that is not a string.
                case ReleaseMember when releaseId is null && property.Value.ValueKind == JsonValueKind.String:
                    releaseId = property.Value.GetString();

                    break;
                // Likewise a second ids member, or one that is not an array, fails.
                case IdsMember when elements is null && property.Value.ValueKind == JsonValueKind.Array:
                    elements = property.Value;

                    break;
                // Any other member name fails the whole claim rather than being ignored.
                default:
                    return false;
            }
        }

        // A missing token stays null and fails IsReleaseId; a missing ids member fails here too.
        if (!IsReleaseId(releaseId) || elements is not { } array)
        {
            return false;
        }

        var length = array.GetArrayLength();

        // Checked before any id is read: 21 ids fail at once, and so does an empty list.
        if (length > MaxIds || length == 0)
        {
            return false;
        }

        var seen = new HashSet<string>(StringComparer.Ordinal);
        var ids = new List<string>(length);

        foreach (var element in array.EnumerateArray())
        {
            // Numbers, nulls or objects in the list become null and fail IsElementId.
            var id = element.ValueKind is JsonValueKind.String ? element.GetString() : null;

            // A repeated id fails the claim instead of being dropped; the comparison is ordinal,
            // so "hero.cta" and "hero.Cta" count as two.
            if (!IsElementId(id) || !seen.Add(id!))
            {
                return false;
            }

            ids.Add(id!);
        }

        claim = new SelectionClaim(releaseId!, ids);

        return true;
    }

    /// <summary>One element id: a name starting with a lowercase letter, then up to fifteen segments joined by dots.</summary>
    [GeneratedRegex(@"\A[a-z][A-Za-z0-9]*(?:\.[A-Za-z0-9]+){0,15}\z", RegexOptions.CultureInvariant, 100)]
    private static partial Regex ElementIdPattern();

    /// <summary>The token of a release: letters, digits, dots, underscores and hyphens.</summary>
    [GeneratedRegex(@"\A[A-Za-z0-9._-]+\z", RegexOptions.CultureInvariant, 100)]
    private static partial Regex ReleaseIdPattern();
}
