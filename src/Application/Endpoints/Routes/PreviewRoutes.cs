using System.Net;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;

/// <summary>
/// The operator's preview of the site's live version (the prod deployment): a live link, or the same page
/// shown inside the panel. Neither is available when the site is suspended, and both need the deployment's
/// preview domain to have been configured first.
/// </summary>
internal sealed class PreviewRoutes
{
    private readonly ISitesApi _sites;
    private readonly SiteRoutes _siteRoutes;
    private readonly string? _frameOrigin;
    private readonly ILogger _logger;

    public PreviewRoutes(ISitesApi sites, SiteRoutes siteRoutes, string? frameOrigin, ILogger logger)
    {
        _sites = sites;
        _siteRoutes = siteRoutes;
        _frameOrigin = frameOrigin;
        _logger = logger;
    }

    /// <summary>A link to the live version, valid for a short time.</summary>
    public async Task<PluginReply> LinkAsync(RouteContext route, CancellationToken ct)
    {
        var (link, failure) = await IssueAsync(route, false, ct);
        return failure ?? RouteContext.Ok(link);
    }

    /// <summary>The same page, inside the panel.</summary>
    public async Task<PluginReply> FrameAsync(RouteContext route, CancellationToken ct)
    {
        var (link, failure) = await IssueAsync(route, true, ct);
        return failure ?? RouteContext.Ok(new PreviewFrameView(link?.Url));
    }

    private async Task<(PreviewLinkView?, PluginReply?)> IssueAsync(RouteContext route, bool framed,
        CancellationToken ct)
    {
        // Suspension is checked before the site is fetched, so a suspended service costs no
        // upstream request.
        if (!route.Services.ProdIsActive)
        {
            return (null, route.Problem(HttpStatusCode.Conflict, "site.suspended"));
        }

        var (site, failure) = await _siteRoutes.SiteAsync(route, ct);
        if (failure is not null || site is null)
        {
            // A lookup that fails without its own reply still answers as not found.
            return (null, failure ?? route.Problem(HttpStatusCode.NotFound, "site.notFound"));
        }

        // A missing prod deployment and a null or empty preview domain both count as not ready.
        var domain = site.Prod?.PreviewDomain;
        if (string.IsNullOrEmpty(domain))
        {
            return (null, route.Problem(HttpStatusCode.Conflict, "preview.notReady"));
        }

        // The frame origin is settled before a link is issued, so no link goes out for a page the
        // panel could not show. Plain links skip this step.
        if (framed && !await AllowFramingAsync(route, site, ct))
        {
            return (null, route.Problem(HttpStatusCode.BadGateway, "site.unavailable"));
        }

        PreviewLinkInfo info;
        try
        {
            info = await _sites.IssuePreviewLinkAsync(site.Id, ct);
        }
        catch (UpstreamException ex) when (ex.Code == UpstreamCodes.PreviewNotConfigured)
        {
            // Upstream reports its own not-configured state with the same reply as a missing
            // domain. Any other upstream error propagates.
            return (null, route.Problem(HttpStatusCode.Conflict, "preview.notReady"));
        }

        // The link leaves the panel, so it has to open the site's preview domain.
        if (!Opens(info.Url, domain))
        {
            // Only the service id is logged, not the rejected link.
            _logger.LogError("The site service issued a preview link for service {ServiceId} that does not open the site's preview domain.",
                route.ServiceId);
            return (null, route.Problem(HttpStatusCode.BadGateway, "site.unavailable"));
        }

        return (new PreviewLinkView(info.Url, info.ExpiresAt), null);
    }

    /// <summary>
    /// Once the origin matches, leave it alone: rewriting it on every page of an operator's session would
    /// only spend a request each time.
    /// </summary>
    private async Task<bool> AllowFramingAsync(RouteContext route, SiteInfo site, CancellationToken ct)
    {
        // Without a configured frame origin there is nothing to set, and framing is allowed. The
        // match is exact and case-sensitive.
        if (_frameOrigin is null || string.Equals(site.PreviewFrameOrigin, _frameOrigin, StringComparison.Ordinal))
        {
            return true;
        }

        try
        {
            await _sites.SetPreviewFrameOriginAsync(site.Id, _frameOrigin, ct);
            return true;
        }
        catch (UpstreamException ex)
        {
            _logger.LogWarning("The preview frame origin of service {ServiceId} could not be set: {Code} {Status} from {Origin}",
                route.ServiceId, ex.Code, ex.Status, ex.Origin);
            // A refused origin change becomes false, which the caller turns into a bad-gateway
            // reply.
            return false;
        }
    }

    /// <summary>
    /// A link off the preview domain, or one carrying user info, is not handed out: the panel would send the
    /// operator to it. Besides https, the scheme the preview domain calls for is accepted.
    /// </summary>
    private static bool Opens(string url, string previewDomain) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == SiteRoutes.SchemeOf(previewDomain))
        && string.IsNullOrEmpty(uri.UserInfo)
        && string.Equals(uri.IdnHost, previewDomain, StringComparison.OrdinalIgnoreCase);
}
