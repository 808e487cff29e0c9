using System.Net;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Domain;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// Resolves a preview selection (the browser posts ids) to the labelled elements
/// shown on the revision form. Labels are the kind, followed by the element's text
/// in the customer's language, else its first text, else its value (not for
/// images): never the raw id, which is for the file, not the customer.
/// </summary>
internal sealed class SelectionRoutes
{
    private const int MaxLabelLength = 60;
    private const string LabelSeparator = " — ";
    private const string ImageKind = "Image";
    public const string SelectionMember = "selection";

    private readonly ISitesApi _sites;
    private readonly SiteRoutes _siteRoutes;

    public SelectionRoutes(ISitesApi sites, SiteRoutes siteRoutes)
    {
        _sites = sites;
        _siteRoutes = siteRoutes;
    }

    public async Task<PluginReply> ResolveAsync(RouteContext route, CancellationToken ct)
    {
        var (site, failure) = await _siteRoutes.SiteAsync(route, ct);
        if (failure is not null || site is null)
        {
            return failure ?? route.Problem(HttpStatusCode.NotFound, "site.notFound");
        }

        // A missing or malformed body answers 400 before any upstream call.
        if (route.Body() is not { } raw || PreviewSelection.Parse(raw) is not { } selection)
        {
            return route.Problem(HttpStatusCode.BadRequest, "selection.invalid");
        }

        var (version, elements) = await ElementsOnPreviewAsync(site, selection.ReleaseId, ct);
        if (version is null)
        {
            // 409 means the selection was made on a preview that is no longer the live stage
            // release.
            return route.Problem(HttpStatusCode.Conflict, "selection.stale");
        }

        // Element ids must be unique within a version: ToDictionary throws on a duplicate.
        var byId = elements.ToDictionary(element => element.Id, StringComparer.Ordinal);
        // Ids absent from this version are dropped silently, keeping posted order. A selection
        // with no known ids returns an empty list, not an error.
        var items = selection.Ids
            .Where(byId.ContainsKey)
            .Select(id => new SelectionItemView(id, Label(byId[id], route.Language)))
            .ToList();
        return RouteContext.Ok(new SelectionView(selection.ReleaseId, items));
    }

    /// <summary>
    /// The elements of the version whose preview the selection was made on, found by
    /// its release. <c>version</c> is null unless the release is the site's live stage
    /// release and a version was built under it.
    /// </summary>
    public async Task<(int? Version, IReadOnlyList<SelectableElementInfo> Elements)> ElementsOnPreviewAsync(
        SiteInfo site, string releaseId, CancellationToken ct)
    {
        // The release is compared first, so a non-live release costs no upstream lookup.
        if (site.LiveStageRelease != releaseId
            || await _sites.FindVersionByReleaseAsync(site.Id, releaseId, ct) is not { } onPreview)
        {
            return (null, []);
        }

        var version = onPreview.Number;
        var elements = await _sites.GetVersionElementsAsync(site.Id, version, ct);
        return (version, elements);
    }

    private static string Label(SelectableElementInfo element, string language)
    {
        var kind = Texts.Get(element.Kind == ImageKind ? "selection.image" : "selection.text", language);
        var texts = element.Texts ?? new Dictionary<string, string>();
        // An image without texts gets no detail, so its label is the kind alone and its value
        // never shows.
        var detail = texts.TryGetValue(language, out var own)
            ? own
            : texts.Values.FirstOrDefault() ?? (element.Kind == ImageKind ? null : element.Value);
        if (string.IsNullOrEmpty(detail))
        {
            return kind;
        }

        // A 75-character text shows its first 60 characters plus "…". A 60-character text shows
        // whole.
        return kind + LabelSeparator
            + (detail.Length <= MaxLabelLength ? detail : TextBounds.Cut(detail, MaxLabelLength) + "…");
    }
}
