using System.Globalization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Extensions;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Hostpanel.Sdk.Plugins.Endpoints;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;

/// <summary>
/// The views the site builder runs on.
/// </summary>
internal sealed class BuilderRoutes
{
    /// <summary>A service's builder, by its service id.</summary>
    private const string BuilderPathFormat = "/client/apps/renrelia-sites/services/{0}/builder";
    private const string Separator = " · ";

    /// <summary>The upstream words for the status of a deployment.</summary>
    private const string DeploymentRunning = "Running";
    private const string DeploymentSucceeded = "Succeeded";
    private const string PreviewSourceLive = "live";
    private readonly PluginSettings _settings;
    private readonly ISitesApi _sites;
    private readonly IAiSitesApi _ai;
    private readonly SiteRoutes _siteRoutes;
    private readonly ILogger _logger;

    public BuilderRoutes(PluginSettings settings, ISitesApi sites, IAiSitesApi ai, SiteRoutes siteRoutes, ILogger logger)
    {
        _settings = settings;
        _sites = sites;
        _ai = ai;
        _siteRoutes = siteRoutes;
        _logger = logger;
    }

    /// <summary>Everything the site builder shows and decides on, for one webspace.</summary>
    /// <param name="route">The request.</param>
    /// <param name="ct">A token asking for the call to be cancelled.</param>
    /// <returns>The reply.</returns>
    public async Task<PluginReply> StateAsync(RouteContext route, CancellationToken ct)
    {
        // Service 42 gives "/client/apps/renrelia-sites/services/42/builder", with invariant
        // digits.
        var builderPath = string.Format(CultureInfo.InvariantCulture, BuilderPathFormat, route.ServiceId);
        var orderUrl = _settings.OrderUrl?.ToString();
        var (site, failure) = await _siteRoutes.SiteAsync(route, ct);
        // A failure is returned before the credits read, so no credits call is made then.
        if (failure is not null)
            return failure;
        // Credits are read before the no-site branch so that screen shows them too. Null here
        // means they could not be read, and the part is left out.
        var creditsText = await CreditsTextAsync(route, ct);
        // With no site yet, nothing can be published or previewed, both states are "none", and
        // only the credits line is added.
        if (site is null)
            // No site yet is a state the builder shows, not a failure.
            return RouteContext.Ok(new BuilderStateView(
                Join(Texts.Get("state.none", route.Language), creditsText),
                false,
                false,
                SiteStatuses.PublishNone,
                builderPath,
                orderUrl,
                null,
                null,
                Texts.Get("state.none", route.Language),
                creditsText,
                null,
                LiveNotes(null, route.Language),
                SiteStatuses.PublishNone,
                null,
                null,
                null));

        var live = await VersionOfAsync(site.Id, site.LiveProdRelease, ct);
        // Where preview and production are on the same release, including where both have none,
        // the live version is reused and not read again.
        var onPreview = site.LivePreviewRelease == site.LiveProdRelease
            ? live
            : await VersionOfAsync(site.Id, site.LivePreviewRelease, ct);
        // Publishing is offered only where the preview has a version on another release than
        // production's. A preview on the release of version 7 while production serves version 6
        // offers version 7.
        var canPublish = onPreview is not null && onPreview.ReleaseId != site.LiveProdRelease;
        // Preview needs both a preview version and a preview domain on production.
        var canPreview = onPreview is not null && !string.IsNullOrEmpty(site.Prod?.PreviewDomain);

        // The publish button goes by the newest production deployment. The preview deployment is
        // read separately for its own state.
        var latest = await _sites.LatestDeploymentAsync(site.Id, SiteEnvironment.Prod, ct);
        var liveLine = live is null
            ? Texts.Get("state.noLive", route.Language)
            : Texts.Get("state.live", route.Language, live.Number);
        return RouteContext.Ok(new BuilderStateView(
            Join(
                site.DisplayName,
                site.Prod?.Domain,
                liveLine,
                canPublish ? Texts.Get("state.ready", route.Language, onPreview!.Number) : null,
                creditsText),
            canPublish,
            canPreview,
            PublishState(latest),
            builderPath,
            orderUrl,
            site.DisplayName,
            site.Prod?.Domain,
            liveLine,
            creditsText,
            canPublish ? Texts.Get("state.publish", route.Language, onPreview!.Number) : null,
            LiveNotes(live, route.Language),
            PublishState(await _sites.LatestDeploymentAsync(site.Id, SiteEnvironment.Preview, ct)),
            canPublish ? onPreview!.Number : null,
            onPreview?.Number,
            onPreview is null ? null : site.LivePreviewRelease));
    }

    /// <summary>
    /// Undo — takes the preview one version back. Refused while the service is not active,
    /// where there is no site, or where the request names no expected version.
    /// A 409 from the upstream names its state: a deployment in progress
    /// (<c>DEPLOYMENT_IN_PROGRESS_CONFLICT</c>) or a version that moved on
    /// (<c>ROLLBACK_VERSION_MOVED_CONFLICT</c>); anything else is read as nothing to go back to.
    /// </summary>
    /// <param name="route">The request.</param>
    /// <param name="ct">A token asking for the call to be cancelled.</param>
    /// <returns>The reply.</returns>
    public async Task<PluginReply> UndoAsync(RouteContext route, CancellationToken ct)
    {
        // An inactive service is refused before anything is read upstream.
        if (!route.Services.ProdIsActive)
            return route.Problem(System.Net.HttpStatusCode.Conflict, "site.suspended");
        var (site, failure) = await _siteRoutes.SiteAsync(route, ct);
        if (failure is not null || site is null)
            return failure ?? route.Problem(System.Net.HttpStatusCode.NotFound, "site.notFound");
        if (route.ExpectedVersion() is not { } expected)
            return route.Problem(System.Net.HttpStatusCode.Conflict, "undo.stale");

        try
        {
            // The expected version goes with the call. One that has moved on comes back as
            // ROLLBACK_VERSION_MOVED_CONFLICT and gets the same undo.stale reply as a missing one.
            await _sites.RollbackPreviewAsync(site.Id, expected, ct);
        }
        catch (UpstreamException ex) when (ex.Status == 409)
        {
            return ex.Code switch
            {
                UpstreamCodes.DeploymentInProgress => route.Problem(System.Net.HttpStatusCode.Conflict, "publish.inProgress"),
                UpstreamCodes.RollbackVersionMoved => route.Problem(System.Net.HttpStatusCode.Conflict, "undo.stale"),
                _ => route.Problem(System.Net.HttpStatusCode.Conflict, "undo.nothing"),
            };
        }

        _logger.LogInformation(
            "The preview of the site of service {ServiceId} is going back a version.", route.ServiceId);
        return RouteContext.Ok(new MessageView(Texts.Get("undo.started", route.Language)));
    }

    /// <summary>The one note the LIVE preview source has, empty where there is no live site.</summary>
    /// <param name="live">The live version, or nothing.</param>
    /// <param name="language">The language.</param>
    /// <returns>The notes by preview source the result payload needs.</returns>
    private static Dictionary<string, string> LiveNotes(VersionInfo? live, string language)
    {
        // Keys compare ordinally, so only the exact word "live" matches.
        var notes = new Dictionary<string, string>(StringComparer.Ordinal);
        if (live is not null)
            notes[PreviewSourceLive] = Texts.Get("note.live", language, live.Number);
        return notes;
    }

    /// <summary>
    /// The machine word the page decides the publish button on, from the newest deployment
    /// of the requested environment — nothing is <c>&quot;none&quot;</c>, a
    /// <c>&quot;Running&quot;</c> one is <c>&quot;running&quot;</c>, a <c>&quot;Succeeded&quot;</c>
    /// one is <c>&quot;done&quot;</c>, and ANYTHING ELSE is <c>&quot;failed&quot;</c>.
    /// </summary>
    /// <param name="latest">The newest deployment, or nothing.</param>
    /// <returns>The page's word for the state.</returns>
    private static string PublishState(DeploymentInfo? latest) => latest?.Status switch
    {
        null => SiteStatuses.PublishNone,
        DeploymentRunning => SiteStatuses.PublishRunning,
        DeploymentSucceeded => SiteStatuses.PublishDone,
        _ => SiteStatuses.PublishFailed,
    };

    /// <summary>The version at <paramref name="releaseId"/>, or nothing where there is no such release.</summary>
    /// <param name="siteId">The full site id.</param>
    /// <param name="releaseId">The release, or nothing.</param>
    /// <param name="ct">A token asking for the call to be cancelled.</param>
    /// <returns>The version, where there is one.</returns>
    private async Task<VersionInfo?> VersionOfAsync(Guid siteId, string? releaseId, CancellationToken ct) =>
        releaseId is null ? null : await _sites.FindVersionByReleaseAsync(siteId, releaseId, ct);

    /// <summary>
    /// What the AI product has left for the opening screen — nothing, when the balance cannot be
    /// read at that moment, so the screen opens without it rather than not at all.
    /// </summary>
    /// <param name="route">The request.</param>
    /// <param name="ct">A token asking for the call to be cancelled.</param>
    /// <returns>The line to show, or nothing.</returns>
    private async Task<string?> CreditsTextAsync(RouteContext route, CancellationToken ct)
    {
        // Only upstream failures become a missing line; any other exception still fails the whole
        // state call.
        try
        {
            var credits = await _ai.GetCreditsAsync(route.Owner, ct);
            // The "0" format writes the balance with no decimals and no group separators in any
            // language.
            return Texts.Get("state.credits", route.Language, credits.WholeAvailable().ToString("0", CultureInfo.InvariantCulture));
        }
        catch (UpstreamException ex)
        {
            // Code, status and origin are logged, not the exception itself.
            _logger.LogWarning(
                "The credits of service {ServiceId} could not be read: {Code} {Status} from {Origin}",
                route.ServiceId, ex.Code, ex.Status, ex.Origin);
            return null;
        }
    }

    /// <summary>Joins the parts that are there, in order, with the separator (a line, not a list).</summary>
    /// <param name="parts">The parts.</param>
    /// <returns>The line.</returns>
    private static string Join(params string?[] parts) =>
        string.Join(Separator, parts.Where(part => !string.IsNullOrEmpty(part)));
}
