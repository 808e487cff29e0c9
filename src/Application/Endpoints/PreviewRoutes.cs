/*
 * Hands a client a preview link for a site. The production service must be active, the site is
 * loaded through SiteRoutes and must have a preview domain, and the sites API issues the link. The
 * link is checked against that domain before its URL and expiry are returned.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The route that hands over a site's preview address.</summary>
internal sealed class PreviewRoutes
{
    private readonly ISitesApi _sites;

    private readonly SiteRoutes _siteRoutes;

    private readonly ILogger _logger;

    public PreviewRoutes(ISitesApi sites, SiteRoutes siteRoutes, ILogger logger)
    {
        this._sites = sites;
        this._siteRoutes = siteRoutes;
        this._logger = logger;
    }

    public async Task<PluginReply> LinkAsync(RouteContext route, CancellationToken ct)
    {
        if (!route.Services.ProdIsActive)
        {
            return route.Problem(HttpStatusCode.Conflict, "site.suspended");
        }

        var (site, failure) = await this._siteRoutes.SiteAsync(route, ct);
        // A failure reply from SiteRoutes is passed on as is, and a null site with no failure
        // becomes 404.
        if (failure is not null || site is null)
        {
            return failure ?? route.Problem(HttpStatusCode.NotFound, "site.notFound");
        }

        if (string.IsNullOrEmpty(site.Prod?.PreviewDomain))
        {
            return route.Problem(HttpStatusCode.Conflict, "preview.notReady");
        }

        PreviewLinkInfo link;
        try
        {
            // Only the upstream code PREVIEW_NOT_CONFIGURED_CONFLICT maps to "preview.notReady",
            // so any other exception propagates.
            link = await this._sites.IssuePreviewLinkAsync(site.Id, ct);
        }
        catch (UpstreamException ex) when (ex.Code == "PREVIEW_NOT_CONFIGURED_CONFLICT")
        {
            return route.Problem(HttpStatusCode.Conflict, "preview.notReady");
        }

        // The null-forgiving operators rest on the preview-domain check above. A link that points
        // elsewhere is logged and answered with 502 instead of being handed out.
        if (!Opens(link.Url, site.Prod!.PreviewDomain!))
        {
            this._logger.LogError(
                "renrelia-sites issued a preview link for service {ServiceId} that does not open the site's preview domain.",
                route.ServiceId);
            return route.Problem(HttpStatusCode.BadGateway, "site.unavailable");
        }

        return RouteContext.Ok(new PreviewLinkView(link.Url, link.ExpiresAt));
    }

    /// <returns>Whether a link opens the site's preview domain, over an allowed scheme and without user info.</returns>
    private static bool Opens(string url, string previewDomain)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == SiteRoutes.SchemeOf(previewDomain))
            && string.IsNullOrEmpty(uri.UserInfo)
            && string.Equals(uri.IdnHost, previewDomain, StringComparison.OrdinalIgnoreCase);
    }
}
