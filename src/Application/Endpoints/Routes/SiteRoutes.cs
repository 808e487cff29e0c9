using System.Globalization;
using System.Net;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Extensions;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;

/// <summary>The customer site handlers, each a view of our own records and AI-Sites': the
/// version list, its removal, deploying one to the preview and the publish that follows, a
/// site's state and the owner's balance. They run as the client; each resolves its site through
/// the link and asks AI-Sites as the owner, so none answers for another customer.</summary>
internal sealed class SiteRoutes(PluginSettings settings, ISitesApi sites, IAiSitesApi ai, ILogger logger)
{
    /// <summary>The query parameter that names the release a link opens.</summary>
    public const string ReleaseQuery = "release";

    private readonly PluginSettings _settings = settings;
    private readonly ISitesApi _sites = sites;
    private readonly IAiSitesApi _ai = ai;
    private readonly ILogger _logger = logger;

    private NoSiteView Pending(RouteContext route) => new(
        false,
        SiteStatuses.SettingUp,
        Texts.Get("site.state.settingUp", route.Language),
        _settings.Nameservers.ToViews(),
        true);

    /// <summary>The site's state as the customer reads it.</summary>
    public Task<PluginReply> GetAsync(RouteContext route, CancellationToken ct) =>
        ReadAsync(route, ct, null);

    /// <summary>The answer for a service that is not ours: the site route reports that the site
    /// lives elsewhere, the credits route shows the caller's balance when the caller is a client,
    /// and everything else gets the given reply.</summary>
    public async Task<PluginReply> OutsideAsync(PluginCall call, PluginReply otherwise, CancellationToken ct) => call.Route switch
    {
        RouteTemplates.Site => RouteContext.Ok(new NoSiteView(
            false,
            "elsewhere",
            Texts.Get("site.elsewhere", call.Language),
            _settings.Nameservers.ToViews(),
            false)),
        RouteTemplates.SiteCredits when call.Caller.ClientRef is { Length: > 0 } clientRef =>
            RouteContext.Ok((await _ai.GetCreditsAsync(OwnerRef.FromClientRef(_settings.OwnerPrefix, clientRef), ct)).ToView()),
        _ => otherwise
    };

    /// <summary>A site's state, or a report that there is none (an entry still being set up, or
    /// no entry at all): called again after each change.</summary>
    internal async Task<PluginReply> ReadAsync(RouteContext route, CancellationToken ct, string? message)
    {
        var nameservers = _settings.Nameservers.ToViews();
        (var site, var stop) = await SiteAsync(route, ct);
        // A stop means the site was refused (not found, or another owner's), so it is returned
        // before the no-site branch can report "none" instead.
        if (stop is not null) return stop;
        if (site is null)
        {
            var row = await route.Links.SiteAsync(route.ServiceId, ct);
            // "Setting up" needs an existing row that is not Ready and already carries a site id;
            // a missing row or an empty id reads as no site.
            return row is not null && row.State != SiteState.Ready && row.SiteId != Guid.Empty
                ? RouteContext.Ok(Pending(route))
                : RouteContext.Ok(new NoSiteView(false, SiteStatuses.None, Texts.Get("site.state.none", route.Language), nameservers, false));
        }

        return RouteContext.Ok(site.ToView(
            StatusText(site.Status, route.Language), Url(site.Prod, site.LiveProdRelease), nameservers, message));
    }

    /// <summary>Status as the customer reads it: Active is translated, and anything else states
    /// itself.</summary>
    private static string StatusText(string status, string language) => status switch
    {
        SiteStatuses.Active => Texts.Get("site.state.active", language),
        _ => status
    };

    public async Task<PluginReply> VersionsAsync(RouteContext route, CancellationToken ct)
    {
        (var site, var stop) = await SiteAsync(route, ct);
        // With no site the list is empty rather than an error.
        if (stop is not null || site is null) return stop ?? RouteContext.Ok(Array.Empty<VersionView>());
        // The page must be a single value between 1 and 9999; anything else, such as "?page=0" or
        // a repeated page, falls back to page 1.
        var page = route.Call.Query.TryGetValue("page", out var wish) && wish is [var value]
                   && int.TryParse(value, out var number) && number is > 0 and < 10_000 ? number : 1;
        // Pages hold 20 versions each.
        var versions = await _sites.ListVersionsAsync(site.Id, page, 20, ct);
        return RouteContext.Ok(versions.Items
            .Select(version => version.ToView(
                Placement(site, version, route.Language),
                VersionChecks.Summary(version, route.Language)))
            .ToList());
    }

    /// <summary>Which place a version holds, the customer reading it: live on prod or on preview,
    /// otherwise its status.</summary>
    private static string Placement(SiteInfo site, VersionInfo version, string language) => version.ReleaseId switch
    {
        null => VersionStatusText(version.Status, language),
        var release when release == site.LiveProdRelease => Texts.Get("versions.live", language),
        var release when release == site.LivePreviewRelease => Texts.Get("versions.onPreview", language),
        _ => VersionStatusText(version.Status, language)
    };

    /// <summary>The building state a customer reads: one of ours for the states we know, the
    /// upstream words themselves for one we do not.</summary>
    internal static string VersionStatusText(string status, string language) =>
        VersionStatusKeys.TryGetValue(status, out var key) ? Texts.Get(key, language) : status;

    /// <summary>
    /// Keys are matched ordinally and case-sensitively, so "built" falls through to the raw text.
    /// </summary>
    private static readonly Dictionary<string, string> VersionStatusKeys = new(StringComparer.Ordinal)
    {
        ["Draft"] = "versions.state.draft",
        ["Checking"] = "versions.state.checking",
        ["Checked"] = "versions.state.checked",
        ["Failed"] = "versions.state.failed",
        ["Building"] = "versions.state.building",
        ["Built"] = "versions.state.built"
    };

    public async Task<PluginReply> RemoveVersionAsync(RouteContext route, CancellationToken ct)
    {
        (var site, var stop) = await SiteAsync(route, ct);
        // With no site the removal answers 404.
        if (stop is not null || site is null) return stop ?? route.Problem(HttpStatusCode.NotFound, "site.notFound");
        var number = route.VersionNumber();
        // A missing or unreadable version number is the caller's error, answered with 400.
        if (number is not { } remove) return route.Problem(HttpStatusCode.BadRequest, "versions.removeNumber");
        try
        {
            await _sites.RemoveVersionAsync(site.Id, remove, ct);
        }
        catch (UpstreamException failure) when (failure.Code is UpstreamCodes.VersionInUse
                                                or UpstreamCodes.VersionNotFound || failure.Status == 409)
        {
            // The filter admits the two codes and any 409, so every admitted failure other than
            // VERSION_NOT_FOUND reads as "in use"; other failures propagate.
            return failure.Code == UpstreamCodes.VersionNotFound
                ? route.Problem(HttpStatusCode.NotFound, "versions.removeNotFound")
                : route.Problem(HttpStatusCode.Conflict, "versions.removeInUse");
        }

        return RouteContext.Ok(new { message = Texts.Get("versions.removed", route.Language) });
    }

    public async Task<PluginReply> RestoreVersionAsync(RouteContext route, CancellationToken ct)
    {
        // A suspended service is refused before any upstream call.
        if (!route.Services.ProdIsActive) return route.Problem(HttpStatusCode.Conflict, "site.suspended");
        (var site, var stop) = await SiteAsync(route, ct);
        if (stop is not null || site is null) return stop ?? route.Problem(HttpStatusCode.NotFound, "site.notFound");
        if (route.VersionNumber() is not { } number) return route.Problem(HttpStatusCode.BadRequest, "restore.number");
        try
        {
            await _sites.DeployPreviewAsync(site.Id, number, ct);
        }
        catch (UpstreamException failure) when (failure.Status is 404 or 409)
        {
            // The arms are tried in order: VERSION_NOT_FOUND or any 404 is a not-found whatever
            // else it says, and a 409 with an unknown code falls through to restore.notReady.
            return failure switch
            {
                { Code: UpstreamCodes.VersionNotFound } or { Status: 404 }
                    => route.Problem(HttpStatusCode.NotFound, "versions.removeNotFound"),
                { Code: UpstreamCodes.DeploymentInProgress }
                    => route.Problem(HttpStatusCode.Conflict, "publish.inProgress"),
                { Code: UpstreamCodes.PreviewNotConfigured }
                    => route.Problem(HttpStatusCode.Conflict, "preview.notReady"),
                _ => route.Problem(HttpStatusCode.Conflict, "restore.notReady")
            };
        }

        // Logged only once AI-Sites has accepted the deploy.
        _logger.LogInformation(
            "Version {Number} of the site of service {ServiceId} is going back on the preview.", number, route.ServiceId);
        return RouteContext.Ok(new MessageView(Texts.Get("restore.started", route.Language, number)));
    }

    public async Task<PluginReply> PublishAsync(RouteContext route, CancellationToken ct)
    {
        // A suspended service is refused before any upstream call.
        if (!route.Services.ProdIsActive) return route.Problem(HttpStatusCode.Conflict, "site.suspended");
        (var site, var stop) = await SiteAsync(route, ct);
        if (stop is not null || site is null) return stop ?? route.Problem(HttpStatusCode.NotFound, "site.notFound");
        // The publish is tied to the version the caller expects; without one the request is
        // answered as stale, with 409 rather than 400.
        if (route.ExpectedVersion() is not { } expected) return route.Problem(HttpStatusCode.Conflict, "publish.stale");
        // With nothing live on the preview there is nothing to publish, so AI-Sites is not asked.
        if (site.LivePreviewRelease is null) return route.Problem(HttpStatusCode.Conflict, "publish.nothingOnPreview");
        try
        {
            await _sites.PublishAsync(site.Id, expected, ct);
        }
        catch (UpstreamException failure) when (failure.Status == 409 || failure.Code == UpstreamCodes.VersionNotFound)
        {
            // VERSION_NOT_FOUND is admitted at any status and, like an unverified preview, reads
            // as stale; any other 409 code reads as not ready.
            return failure.Code switch
            {
                UpstreamCodes.DeploymentInProgress => route.Problem(HttpStatusCode.Conflict, "publish.inProgress"),
                UpstreamCodes.PublishRuleRequired => route.Problem(HttpStatusCode.Conflict, "publish.needsApproval"),
                UpstreamCodes.PublishPreviewNotVerified or UpstreamCodes.VersionNotFound
                    => route.Problem(HttpStatusCode.Conflict, "publish.stale"),
                _ => route.Problem(HttpStatusCode.Conflict, "publish.notReady")
            };
        }

        // Logged only once AI-Sites has accepted the publish.
        _logger.LogInformation(
            "Version {Number} of the site of service {ServiceId} is being published.", expected, route.ServiceId);
        return RouteContext.Ok(new MessageView(Texts.Get("publish.started", route.Language, expected)));
    }

    /// <summary>
    /// Credits are asked for as the route's owner, so only the caller's own balance is shown.
    /// </summary>
    public async Task<PluginReply> CreditsAsync(RouteContext route, CancellationToken ct) =>
        RouteContext.Ok((await _ai.GetCreditsAsync(route.Owner, ct)).ToView());

    /// <summary>The site of the service, found at AI-Sites as the owner; one that is not ready
    /// comes back as nothing, read by the state line instead.</summary>
    internal async Task<SiteLookup> SiteAsync(RouteContext route, CancellationToken ct)
    {
        var link = await route.Links.SiteAsync(route.ServiceId, ct);
        // A missing link or one not yet Ready yields no site and no stop; ReadAsync then tells
        // "setting up" from "none" itself.
        if (link is null || link.State != SiteState.Ready) return SiteLookup.None;
        SiteInfo? site;
        try
        {
            // Only a 404 is turned into a reply here; any other upstream failure propagates to the
            // caller.
            site = await _sites.GetSiteAsync(link.SiteId, ct);
        }
        catch (UpstreamException failure) when (failure.Status == 404)
        {
            return SiteLookup.Refused(route.Problem(HttpStatusCode.NotFound, "site.notFound"));
        }

        // A site that belongs to another owner gets the same 404 as one AI-Sites does not have, so
        // a caller cannot tell another customer's site exists.
        return site.OwnerRef == route.Owner ? SiteLookup.Found(site) : SiteLookup.Refused(route.Problem(HttpStatusCode.NotFound, "site.notFound"));
    }

    /// <summary>The link a target opens: the preview port when one is configured, and the
    /// release a chosen version names (?release= opening it).</summary>
    internal string? Url(TargetInfo? target, string? release) =>
        target is null ? null :
        $"{SchemeOf(target.Domain)}://{target.Domain}{(_settings.PreviewPort is { } port ? ":" + port.ToString(CultureInfo.InvariantCulture) : string.Empty)}/" +
        (string.IsNullOrEmpty(release) ? string.Empty : "?release=" + Uri.EscapeDataString(release));

    /// <summary>Plain HTTP for .test, .local and .localhost domains, their subdomains included;
    /// every other domain is reached over HTTPS.</summary>
    internal static string SchemeOf(string domain) =>
        domain.EndsWith(".test", StringComparison.OrdinalIgnoreCase) ||
        domain.EndsWith(".local", StringComparison.OrdinalIgnoreCase) ||
        domain.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase)
            ? Uri.UriSchemeHttp
            : Uri.UriSchemeHttps;
}
