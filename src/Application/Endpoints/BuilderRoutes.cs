using System.Globalization;
using System.Net;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Extensions;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// The builder page next to a service: what belongs to it, how its current version is doing
/// compared with the last publish, and the one action that puts the preview back a version.
/// </summary>
internal sealed class BuilderRoutes(
    PluginSettings settings,
    ISitesApi sites,
    IAiSitesApi ai,
    SiteRoutes siteRoutes,
    ILogger logger)
{
    /// <summary>The client area path of the builder for one service.</summary>
    private const string BuilderPathFormat = "/client/apps/renrelia-sites/services/{0}/builder";

    /// <summary>
    /// Joins the parts of the one-line summary; see Join for how empty parts are dropped.
    /// </summary>
    private const string Separator = " · ";

    /// <summary>What the sites API calls a deployment that is still going.</summary>
    private const string DeploymentRunning = "Running";

    /// <summary>What the sites API calls one that finished and went out.</summary>
    private const string DeploymentSucceeded = "Succeeded";

    /// <summary>The key of the note about the version that is live.</summary>
    private const string PreviewSourceLive = "live";

    /// <summary>Everything the builder page is made of, in one reply.</summary>
    public async Task<PluginReply> StateAsync(RouteContext route, CancellationToken ct)
    {
        // Invariant culture keeps the path the same whatever the server culture is.
        var path = string.Format(CultureInfo.InvariantCulture, BuilderPathFormat, route.ServiceId);
        // Null when no order URL is configured; the view then carries no order link.
        var order = settings.OrderUrl?.ToString();
        (var site, var notReady) = await siteRoutes.SiteAsync(route, ct);
        // Returns before credits are read, so a not-ready site costs no call to the AI service.
        if (notReady is not null)
        {
            return notReady;
        }

        // Null when credits could not be read; Join then drops it from the summary, and the view
        // carries null.
        var credits = await CreditsTextAsync(route, ct);
        // With no site there is nothing to publish or preview, the deployment states are "none"
        // and the live notes are empty.
        if (site is null)
        {
            return RouteContext.Ok(new BuilderStateView(
                Join(Texts.Get("state.none", route.Language), credits),
                false,
                false,
                "none",
                path,
                order,
                null,
                null,
                Texts.Get("state.none", route.Language),
                credits,
                null,
                new Dictionary<string, string>(StringComparer.Ordinal),
                "none",
                null,
                null));
        }

        // Null when nothing has been published yet or the release is no longer in the catalogue.
        var live = await VersionOfAsync(site.Id, site.LiveProdRelease, ct);
        // When preview and production point at the same release, the live version is reused
        // instead of being looked up twice.
        var onPreview = site.LiveStageRelease == site.LiveProdRelease
            ? live
            : await VersionOfAsync(site.Id, site.LiveStageRelease, ct);
        // Publishing is offered only when the preview holds a different release than production.
        // For example, preview version 7 over live version 6 offers "publish 7"; both on 6 offers
        // nothing.
        var canPublish = onPreview is not null && onPreview.ReleaseId != site.LiveProdRelease;
        // A preview link needs both a version on preview and a preview domain on the production
        // environment.
        var canPreview = onPreview is not null && !string.IsNullOrEmpty(site.Prod?.PreviewDomain);
        // The publish state comes from the production environment; the stage deployment is read
        // separately for its own field further down.
        var latest = await sites.LatestDeploymentAsync(site.Id, SiteEnvironment.Prod, ct);
        var liveText = live is null
            ? Texts.Get("state.noLive", route.Language)
            : Texts.Get("state.live", route.Language, live.Number);
        // Each onPreview! is reached only when canPublish is true, and canPublish requires
        // onPreview to be non-null.
        return RouteContext.Ok(new BuilderStateView(
            Join(site.DisplayName, site.Prod?.Domain, liveText, canPublish ? Texts.Get("state.ready", route.Language, onPreview!.Number) : null, credits),
            canPublish,
            canPreview,
            PublishState(latest),
            path,
            order,
            site.DisplayName,
            site.Prod?.Domain,
            liveText,
            credits,
            canPublish ? Texts.Get("state.publish", route.Language, onPreview!.Number) : null,
            LiveNotes(live, route.Language),
            PublishState(await sites.LatestDeploymentAsync(site.Id, SiteEnvironment.Stage, ct)),
            canPublish ? onPreview!.Number : null,
            onPreview?.Number));
    }

    /// <summary>Puts the preview back one version, as long as the version the client last saw is still the current one.</summary>
    public async Task<PluginReply> UndoAsync(RouteContext route, CancellationToken ct)
    {
        // A suspended production service is refused before any upstream lookup.
        if (!route.Services.ProdIsActive)
        {
            return route.Problem(HttpStatusCode.Conflict, "site.suspended");
        }

        (var site, var notReady) = await siteRoutes.SiteAsync(route, ct);
        if (notReady is not null || site is null)
        {
            return notReady ?? route.Problem(HttpStatusCode.NotFound, "site.notFound");
        }

        // Without the version the client last saw, the rollback is refused as stale rather than
        // sent without a guard.
        var on = route.ExpectedVersion();
        if (on is not { } expectedVersion)
        {
            return route.Problem(HttpStatusCode.Conflict, "undo.stale");
        }

        try
        {
            // The expected version lets the sites API refuse when the preview has moved since the
            // client looked.
            await sites.RollbackStageAsync(site.Id, expectedVersion, ct);
        }
        catch (UpstreamException error) when (error.Status == 409)
        {
            // Only 409 answers are translated; any other upstream error propagates. An
            // unrecognised conflict code is reported as nothing to undo.
            return error.Code switch
            {
                "DEPLOYMENT_IN_PROGRESS_CONFLICT" => route.Problem(HttpStatusCode.Conflict, "publish.inProgress"),
                "ROLLBACK_VERSION_MOVED_CONFLICT" => route.Problem(HttpStatusCode.Conflict, "undo.stale"),
                _ => route.Problem(HttpStatusCode.Conflict, "undo.nothing"),
            };
        }

        logger.LogInformation("The preview of the site of service {ServiceId} is going back a version.", route.ServiceId);
        return RouteContext.Ok(new MessageView(Texts.Get("undo.started", route.Language)));
    }

    /// <summary>The note about the version that is live; empty when there is none.</summary>
    private static Dictionary<string, string> LiveNotes(VersionInfo? live, string language)
    {
        // Ordinal keys, so the "live" key matches exactly.
        var notes = new Dictionary<string, string>(StringComparer.Ordinal);
        if (live is not null)
        {
            notes[PreviewSourceLive] = Texts.Get("note.live", language, live.Number);
        }

        return notes;
    }

    /// <summary>How the last deployment ended; "none" when there was none.</summary>
    private static string PublishState(DeploymentInfo? latest) => latest?.Status switch
    {
        DeploymentRunning => "running",
        DeploymentSucceeded => "done",
        null => "none",
        _ => "failed",
    };

    /// <summary>One version of a site, or nothing when it has left the catalogue or was never written.</summary>
    private async Task<VersionInfo?> VersionOfAsync(Guid siteId, string? releaseId, CancellationToken ct) =>
        releaseId is null ? null : await sites.FindVersionByReleaseAsync(siteId, releaseId, ct);

    /// <summary>Whole credits in front of the client. A line that cannot be read is left out rather than turned into a zero the client would believe.</summary>
    private async Task<string?> CreditsTextAsync(RouteContext route, CancellationToken ct)
    {
        try
        {
            var credits = await ai.GetCreditsAsync(route.Owner, ct);
            return Texts.Get(
                "state.credits",
                route.Language,
                credits.WholeAvailable().ToString("0", CultureInfo.InvariantCulture));
        }
        catch (UpstreamException error)
        {
            // Logs only the upstream code and status, and the page is still returned without the
            // credits line.
            logger.LogWarning(
                "The credits of service {ServiceId} could not be read: {Code} {Status}",
                route.ServiceId,
                error.Code,
                error.Status);
            return null;
        }
    }

    /// <summary>
    /// Null and empty parts are skipped, so no separator is doubled: ("A", null, "", "B") gives "A
    /// · B".
    /// </summary>
    private static string Join(params string?[] parts) => string.Join(Separator, parts.Where(part => !string.IsNullOrEmpty(part)));
}
