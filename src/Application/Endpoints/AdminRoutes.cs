using System.Reflection;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Extensions;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// Answers the admin half of the plugin: the home dashboard for one client, the configuration
/// report on the plugin&apos;s own page, and the details the host asks for next to a service. None of
/// them changes anything.
/// </summary>
internal sealed class AdminRoutes(
    PluginSettings settings,
    ISitesApi sites,
    IAiSitesApi ai,
    SiteRoutes siteRoutes,
    ILogger logger)
{
    /// <summary>The page of versions the service view reads.</summary>
    private const int VersionsPage = 1;

    /// <summary>
    /// Page size for the service view; with page 1 it shows the five versions the sites API lists
    /// first, and older ones are not reachable from here.
    /// </summary>
    private const int VersionsShown = 5;

    /// <summary>
    /// Joins the configured product ids into the one products line of the overview.
    /// </summary>
    private const string ProductSeparator = ", ";

    /// <summary>The whole credits of one client, and how many of its sites are ready.</summary>
    public async Task<PluginReply> DashboardAsync(PluginCall call, CancellationToken ct)
    {
        // The dashboard is per client, so a call without a client cannot be answered at all.
        var userId = call.Caller.ClientRef ?? throw new InvalidOperationException(
            "The host sent a client area call without a client, which its contract forbids.");
        // Unlike the builder page, a failure to read credits is not caught here, so the whole
        // dashboard call fails with it.
        var credits = await ai.GetCreditsAsync(OwnerRef.FromClientRef(settings.OwnerPrefix, userId), ct);

        var links = new SiteLinks(call.Store, logger);
        var sitesNumber = 0;
        var services = await call.Host.ListServicesAsync(ct);
        // Only services of the production products can hold a site; services of the credits
        // products are never counted.
        foreach (var service in services.Where(it => settings.ProdProductIds.Contains(it.ProductId)))
        {
            // One lookup per matching service, one after another.
            var site = await links.SiteAsync(service.Id, ct);
            // A service with no linked site, or a site in any state other than Ready, is left out
            // of the count.
            if (site?.State == SiteState.Ready)
            {
                sitesNumber++;
            }
        }

        return RouteContext.Ok(new DashboardView(credits.WholeAvailable(), sitesNumber));
    }

    /// <summary>What an administrator checks once, before letting anyone in: the URLs in use, and whether the keys are set.</summary>
    public PluginReply Overview(PluginCall call, global::Hostpanel.Sdk.Plugins.Lifecycle.PluginStatusReport status)
    {
        // Falls back to a translated "unknown" line when the assembly carries no informational
        // version.
        var version = typeof(AdminRoutes).Assembly
                          .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                      ?? Texts.Get("admin.versionUnknown", call.Language);
        return RouteContext.Ok(new AdminOverviewView(
            status.Detail,
            settings.SitesApi.BaseUrl.ToString(),
            settings.AiApi.BaseUrl.ToString(),
            Texts.Get("admin.keysConfigured", call.Language),
            Texts.Get(
                "admin.products",
                call.Language,
                string.Join(ProductSeparator, settings.ProdProductIds),
                string.Join(ProductSeparator, settings.CreditsProductIds),
                settings.CreditsSku),
            version));
    }

    /// <summary>The host asks this for a service the plugin has never heard of, to show the plugin&apos;s row next to it.</summary>
    public PluginReply UnboundService(PluginCall call) => RouteContext.Ok(new AdminServiceView(
        "unbound",
        null,
        Texts.Get("admin.serviceUnbound", call.Language),
        []));

    /// <summary>The site next to a service of the client, seen from the plugin&apos;s page for that client, with its first page of versions.</summary>
    public async Task<PluginReply> ServiceAsync(RouteContext route, CancellationToken ct)
    {
        (var site, var notReady) = await siteRoutes.SiteAsync(route, ct);
        // A not-ready reply from the shared lookup is passed through unchanged; only when there is
        // neither that nor a site does the view say "none", with no versions.
        if (notReady is not null || site is null)
        {
            return notReady ?? RouteContext.Ok(new AdminServiceView("none", null, null, null));
        }

        // Versions are read only after a site is found, and only the first page.
        var page = await sites.ListVersionsAsync(site.Id, VersionsPage, VersionsShown, ct);
        return RouteContext.Ok(new AdminServiceView(
            site.Status,
            site.Prod?.Domain,
            null,
            page.Items.Select(version =>
                version.ToAdminView(SiteRoutes.VersionStatusText(version.Status, route.Language))).ToList()));
    }
}
