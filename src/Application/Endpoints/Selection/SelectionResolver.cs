namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Selection;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Microsoft.Extensions.Logging;

/// <summary>
/// Turns a selection into a check and the rows the builder is given: the token must be the
/// release the preview shows, the version of that release is looked up, its elements are
/// listed, and the ids are matched against them.
/// </summary>
internal sealed class SelectionResolver(ISitesApi sites, ILogger logger)
{
    /// <summary>Reads the version, lists its elements and matches the ids against them.</summary>
    public async Task<SelectionResult> ResolveAsync(SiteInfo site, SelectionClaim claim, CancellationToken ct)
    {
        // Compared before any call: with no live preview or another token, the selection is Stale.
        if (site.LivePreviewRelease is not { } shown || !string.Equals(shown, claim.ReleaseId, StringComparison.Ordinal))
        {
            return new SelectionResult(SelectionCheck.Stale, null, Array.Empty<ElementInfo>());
        }

        int number;
        IReadOnlyList<ElementInfo>? elements;

        // Only UpstreamException becomes Unavailable; any other exception reaches the caller.
        try
        {
            // The version comes from the token, so the ids are matched against the release the
            // preview shows.
            var version = await sites.FindVersionByReleaseAsync(site.Id, shown, ct);

            if (version is null)
            {
                return new SelectionResult(SelectionCheck.Stale, null, Array.Empty<ElementInfo>());
            }

            number = version.Number;
            elements = await sites.ListElementsAsync(site.Id, number, ct);
        }
        catch (UpstreamException ex)
        {
            logger.LogWarning("The elements on the preview of site {SiteId} could not be read: {Code} {Status} from {Origin}", site.Id, ex.Code, ex.Status, ex.Origin);

            return new SelectionResult(SelectionCheck.Unavailable, null, Array.Empty<ElementInfo>());
        }

        // A null list counts as Stale, like a token with no version.
        if (elements is null)
        {
            return new SelectionResult(SelectionCheck.Stale, null, Array.Empty<ElementInfo>());
        }

        var byId = new Dictionary<string, ElementInfo>(StringComparer.Ordinal);

        // Rows whose id breaks the claim's own rule can never match; for a repeated id the first
        // row is kept.
        foreach (var element in elements.Where(element => SelectionClaim.IsElementId(element.Id)))
        {
            byId.TryAdd(element.Id, element);
        }

        var known = claim.Ids.Where(byId.ContainsKey).Select(id => byId[id]).ToList();

        // Unknown still carries the version and the matched rows in the claim's order: 3 ids with
        // 2 found give Unknown and 2 rows.
        return new SelectionResult(known.Count == claim.Ids.Count ? SelectionCheck.Valid : SelectionCheck.Unknown, number, known);
    }
}

/// <summary>The outcome of reading one selection: whether it matches the preview, its version, and the rows it named.</summary>
internal sealed record SelectionResult(SelectionCheck Check, int? Version, IReadOnlyList<ElementInfo> Known);
