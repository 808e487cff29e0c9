/*
 * Serves the panel's site pages. Each route first goes through SiteAsync, which uses the stored
 * link only once it is Ready, fetches the site from the API, and answers not found unless the
 * site's owner matches the caller. ReadAsync turns the result into a site view, or into a "none"
 * or "settingUp" view; the creation flow calls it with its own message once a site is ready.
 * Versions are paged and labelled live, on preview or by status. Publishing forwards the version
 * the page showed, and Url builds the site's address with the optional preview port and release
 * pin.
 */
using System.Globalization;
using System.Net;
using global::Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Extensions;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Application.Versions;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// The read endpoints: the service's site live from the API, the versions of its source, its
/// credit balance, and the production switch.
/// </summary>
internal sealed class SiteRoutes(
    PluginSettings settings,
    ISitesApi sites,
    IAiSitesApi ai,
    ILogger logger)
{
    /// <summary>
    /// The query naming the release a page is pinned to.
    /// </summary>
    public const string ReleaseQuery = "release";

    private readonly PluginSettings settings = settings;
    private readonly ISitesApi sites = sites;
    private readonly IAiSitesApi ai = ai;
    private readonly ILogger logger = logger;

    // A site still being set up is shown in that state rather than as no site.
    private NoSiteView Pending(RouteContext route) => new(false, "settingUp",
        Texts.Get("site.state.settingUp", route.Language),
        settings.Nameservers.ToViews(), true);

    public Task<PluginReply> GetAsync(RouteContext route, CancellationToken ct) =>
        ReadAsync(route, ct, message: null);

    /// <summary>
    /// message is passed into the view unchanged: GetAsync sends none, while a finished creation
    /// passes its done text.
    /// </summary>
    internal async Task<PluginReply> ReadAsync(RouteContext route, CancellationToken ct, string? message)
    {
        var nameservers = settings.Nameservers.ToViews();
        var (site, problem) = await SiteAsync(route, ct);
        if (problem is not null)
        {
            return problem;
        }

        // SiteAsync gives neither a site nor a problem both when there is no link and when the
        // link is not Ready, so the link is read again here to tell the cases apart. A link still
        // in Creating shows as "none".
        if (site is null)
        {
            // A site past its targeting but not yet ready is being set up, not missing.
            return await route.Links.SiteAsync(route.ServiceId, ct) is { State: SiteState.Targeted or SiteState.WebsitesReady or SiteState.LivePrepared }
                ? RouteContext.Ok(Pending(route))
                : RouteContext.Ok(new NoSiteView(false, "none",
                    Texts.Get("site.state.none", route.Language),
                    nameservers, false));
        }

        var status = StatusText(site.Status, route.Language);
        // The address is pinned to the release running live, for example "?release=abc" when
        // LiveProdRelease is "abc", and has no query when nothing is live.
        var url = Url(site.Prod, site.LiveProdRelease);
        return RouteContext.Ok(site.ToView(status, url, nameservers, message));
    }

    /// <summary>
    /// Only "Active" is translated; any other status from the API is shown exactly as sent.
    /// </summary>
    private static string StatusText(string status, string language) =>
        status == "Active" ? Texts.Get("site.state.active", language) : status;

    // The site's versions, a page at a time.
    public async Task<PluginReply> VersionsAsync(RouteContext route, CancellationToken ct)
    {
        var (site, problem) = await SiteAsync(route, ct);
        // Having no site yet is answered with an empty list rather than an error.
        if (problem is not null || site is null)
        {
            return problem ?? RouteContext.Ok(Array.Empty<VersionView>());
        }

        // The page asked for, from 1 to 9999; anything else is the first page. 20 versions a page.
        var page = route.Call.Query.TryGetValue("page", out var raw) && raw.Count == 1
            && int.TryParse(raw[0], out var pageNumber) && pageNumber > 0 && pageNumber < 10000
                ? pageNumber
                : 1;
        var versions = await sites.ListVersionsAsync(site.Id, page, 20, ct);
        return RouteContext.Ok(versions.Items.Select(
            version => version.ToView(Placement(site, version, route.Language),
                VersionChecks.Summary(version, route.Language)))
            .ToList());
    }

    // Where a version stands: running live, on the preview, or otherwise its own status.
    private static string Placement(SiteInfo site, VersionInfo version, string language)
    {
        // A version without a release was never deployed, so only its own status can describe it.
        if (version.ReleaseId is null)
        {
            return VersionStatusText(version.Status, language);
        }

        // The live check comes first, so a release that is both live and on the preview reads as
        // live.
        if (version.ReleaseId == site.LiveProdRelease)
        {
            return Texts.Get("versions.live", language);
        }

        return version.ReleaseId == site.LiveStageRelease
            ? Texts.Get("versions.onPreview", language)
            : VersionStatusText(version.Status, language);
    }

    // The API's version statuses and their text keys; an unknown status is shown as it arrived.
    private static readonly Dictionary<string, string> VersionStatusKeys = new(StringComparer.Ordinal)
    {
        ["Draft"] = "versions.state.draft",
        ["Checking"] = "versions.state.checking",
        ["Checked"] = "versions.state.checked",
        ["Failed"] = "versions.state.failed",
        ["Building"] = "versions.state.building",
        ["Built"] = "versions.state.built",
    };

    internal static string VersionStatusText(string status, string language) =>
        VersionStatusKeys.TryGetValue(status, out var key) ? Texts.Get(key, language) : status;

    public async Task<PluginReply> PublishAsync(RouteContext route, CancellationToken ct)
    {
        // The checks run in order (service active, site found, version named, something on the
        // preview) before the API is asked to publish anything.
        if (!route.Services.ProdIsActive)
        {
            return route.Problem(HttpStatusCode.Conflict, "site.suspended");
        }

        var (site, problem) = await SiteAsync(route, ct);
        if (problem is not null || site is null)
        {
            return problem ?? route.Problem(HttpStatusCode.NotFound, "site.notFound");
        }

        // The version the page showed must be named; without it the page is taken as stale.
        if (route.ExpectedVersion() is not { } expected)
        {
            return route.Problem(HttpStatusCode.Conflict, "publish.stale");
        }

        if (site.LiveStageRelease is null)
        {
            return route.Problem(HttpStatusCode.Conflict, "publish.nothingOnPreview");
        }

        try
        {
            // Only a 409 or a VERSION_NOT_FOUND code is turned into a reply below; any other
            // upstream failure is thrown on to the caller.
            await sites.PublishAsync(site.Id, expected, ct);
        }
        catch (UpstreamException failure) when (failure.Status == 409 || failure.Code == "VERSION_NOT_FOUND")
        {
            // Each refusal gets its own text.
            return route.Problem(
                HttpStatusCode.Conflict,
                failure.Code switch
                {
                    "DEPLOYMENT_IN_PROGRESS_CONFLICT" => "publish.inProgress",
                    "PUBLISH_RULE_REQUIRED_CONFLICT" => "publish.needsApproval",
                    "PUBLISH_STAGE_NOT_VERIFIED_CONFLICT" or "VERSION_NOT_FOUND" => "publish.stale",
                    _ => "publish.notReady"
                });
        }

        logger.LogInformation("Version {Number} of the site of service {ServiceId} is being published.", expected, route.ServiceId);
        // The reply says publishing has started; it does not wait for the deployment to finish.
        return RouteContext.Ok(new MessageView(Texts.Get("publish.started", route.Language, expected)));
    }

    public async Task<PluginReply> CreditsAsync(RouteContext route, CancellationToken ct)
    {
        // Credits are looked up by owner, not by site, so this route answers even when the service
        // has no site.
        var credits = await ai.GetCreditsAsync(route.Owner, ct);
        return RouteContext.Ok(credits.ToView());
    }

    internal async Task<SiteLookup> SiteAsync(RouteContext route, CancellationToken ct)
    {
        var link = await route.Links.SiteAsync(route.ServiceId, ct);
        // Any state short of Ready counts as no site, so a half-made site never reaches the API
        // calls below.
        if (link is null || link.State != SiteState.Ready)
        {
            return SiteLookup.None;
        }

        SiteInfo? site;
        try
        {
            // Only a 404 becomes a reply; other upstream failures are thrown on to the caller.
            site = await sites.GetSiteAsync(link.SiteId, ct);
        }
        catch (UpstreamException failure) when (failure.Status == 404)
        {
            return SiteLookup.Refused(route.Problem(HttpStatusCode.NotFound, "site.notFound"));
        }

        // A site owned by someone else gets the same not-found reply as a missing one, so the
        // caller cannot tell the two apart.
        return site.OwnerRef == route.Owner ? SiteLookup.Found(site) : SiteLookup.Refused(route.Problem(HttpStatusCode.NotFound, "site.notFound"));
    }

    internal string? Url(TargetInfo? target, string? release)
    {
        // With no target there is no address, and the view gets null.
        if (target is null)
        {
            return null;
        }

        var port = settings.PreviewPort is { } previewPort ? ":" + previewPort.ToString(CultureInfo.InvariantCulture) : string.Empty;
        // The release is escaped, so characters such as "&" or spaces in it cannot break the
        // query.
        var pin = string.IsNullOrEmpty(release) ? string.Empty : "?" + ReleaseQuery + "=" + Uri.EscapeDataString(release);
        // Local development names are served over plain HTTP; every other name over HTTPS.
        var scheme = SchemeOf(target.Domain);
        return $"{scheme}://{target.Domain}{port}/{pin}";
    }

    /// <summary>
    /// The suffix match ignores case and needs the dot, so "shop.TEST" uses HTTP while "mytest"
    /// stays on HTTPS.
    /// </summary>
    internal static string SchemeOf(string domain) => domain.EndsWith(".test", StringComparison.OrdinalIgnoreCase)
        || domain.EndsWith(".local", StringComparison.OrdinalIgnoreCase)
        || domain.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase)
            ? Uri.UriSchemeHttp
            : Uri.UriSchemeHttps;
}
