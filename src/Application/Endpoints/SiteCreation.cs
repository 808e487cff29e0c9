using System.Net;
using System.Text.Json;
using global::Hostpanel.Sdk.Plugins.Endpoints;
using global::Hostpanel.Sdk.Plugins.Enums;
using global::Hostpanel.Sdk.Plugins.Host;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Microsoft.Extensions.Logging;
using System.Runtime.ExceptionServices;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// The "Create the site" action: look the hosting's accounts up, create the site, give the API
/// an SSH key to deploy with, create a website each for the live site and the preview, cut a
/// database for each of the two environments, and hand the site back. Each stage is a step, and
/// the remembered state moves on only once the step finished, so a create cut off part way
/// carries on from the last remembered step instead of starting over.
/// </summary>
internal sealed partial class SiteCreation(ISitesApi sites, SiteRoutes siteRoutes, ILogger logger, TimeProvider time)
{
    public const int MaxNameLength = 60;

    /// <summary>A take-back after a failed step is given this long to finish.</summary>
    public static readonly TimeSpan UndoTimeout = TimeSpan.FromSeconds(15);

    private readonly ISitesApi sites = sites;
    private readonly SiteRoutes siteRoutes = siteRoutes;
    private readonly ILogger logger = logger;
    private readonly TimeProvider time = time;

    public async Task<PluginReply> CreateAsync(RouteContext route, CancellationToken ct)
    {
        var existing = await route.Links.SiteAsync(route.ServiceId, ct);
        // A Ready record means the site was fully created, so this is a conflict. Any other
        // recorded state resumes from where it stopped.
        if (existing is { State: SiteState.Ready })
        {
            return route.Problem(HttpStatusCode.Conflict, "create.exists");
        }

        // Checked before the domain and hosting plan, so a suspended service gets its own refusal
        // even if it also has no domain.
        if (!route.Services.ProdIsActive)
        {
            return route.Problem(HttpStatusCode.Conflict, "site.suspended");
        }

        var domain = route.Services.Prod?.Domain?.Trim();
        if (domain is not { Length: > 0 })
        {
            return route.Problem(HttpStatusCode.Conflict, "create.noDomain");
        }

        try
        {
            var (plan, missing) = await HostingChecks.ReadAsync(route, ct);
            if (plan is null)
            {
                return missing!;
            }

            // From the step the memory proves the panel reached, to the ready state.
            SiteRecord record;
            // A record past Creating already has its site and deploy target, so targeting is
            // skipped and the request body is not read again.
            if (existing is { State: not SiteState.Creating })
            {
                record = existing;
            }
            else
            {
                // Runs when there is no record yet, or when an earlier attempt stopped while still
                // Creating.
                var (restarted, stop) = await TargetAsync(route, existing, domain, ct);
                if (restarted is null)
                {
                    return stop!;
                }

                record = restarted;
            }

            // Each stage runs only from the state its predecessor saved, so the order is Targeted,
            // WebsitesReady, LivePrepared, Ready. A resumed attempt starts at the first stage not
            // yet saved.
            if (record.State == SiteState.Targeted)
            {
                await EnsureWebsitesAsync(route, plan, domain, ct);
                record = await AdvanceAsync(route, record, SiteState.WebsitesReady, ct);
            }

            if (record.State == SiteState.WebsitesReady)
            {
                await PrepareEnvironmentAsync(route, plan, record.SiteId, SiteEnvironment.Prod, "AI site live", ct);
                record = await AdvanceAsync(route, record, SiteState.LivePrepared, ct);
            }

            if (record.State == SiteState.LivePrepared)
            {
                await PrepareEnvironmentAsync(route, plan, record.SiteId, SiteEnvironment.Stage, "AI site preview", ct);
                await AdvanceAsync(route, record, SiteState.Ready, ct);
            }

            logger.LogInformation("The site of service {ServiceId} is ready.", route.ServiceId);
            // Ready has been saved by now, so this read finds the site through the API rather than
            // the setting-up view.
            return await siteRoutes.ReadAsync(route, ct, Texts.Get("create.done", route.Language));
        }
        catch (UpstreamException failure)
        {
            logger.LogWarning("Creating the site of service {ServiceId} stopped upstream: {Code} {Status}", route.ServiceId, failure.Code, failure.Status);
            // Only these two codes are the customer's to resolve. Every other upstream code is
            // reported as the API being unavailable.
            return failure.Code switch
            {
                "SITE_SLUG_EXISTS" => route.Problem(HttpStatusCode.Conflict, "create.slugTaken"),
                "HOSTING_TARGET_SHARED_CONFLICT" => route.Problem(HttpStatusCode.Conflict, "create.targetShared"),
                _ => route.Problem(HttpStatusCode.BadGateway, "site.unavailable")
            };
        }
        catch (PluginHostAccessException failure)
        {
            logger.LogWarning(
                "The host refused hosting access for service {ServiceId}: {Failure}",
                route.ServiceId,
                failure.Failure);
            return HostAccessProblems.Reply(route, failure.Failure);
        }
    }

    private async Task<(SiteRecord? Record, PluginReply? Stop)> TargetAsync(RouteContext route, SiteRecord? record, string domain, CancellationToken ct)
    {
        if (route.Body() is not { } body)
        {
            return (null, route.Problem(HttpStatusCode.BadRequest, "create.badBody"));
        }

        var name = Text(body, "name")?.Trim();
        var slug = Text(body, "slug")?.Trim();
        if (string.IsNullOrEmpty(name) || name.Length > MaxNameLength)
        {
            return (null, route.Problem(HttpStatusCode.BadRequest, "create.badName", MaxNameLength));
        }

        // The slug is 3 to 30 characters of lowercase letters, digits and hyphens, with no hyphen
        // at either end. "my-site" matches; "ab" and "-site" do not.
        if (slug is null || !SlugPattern().IsMatch(slug))
        {
            return (null, route.Problem(HttpStatusCode.BadRequest, "create.badSlug"));
        }

        // What was tried before is kept: a site the panel already made is reused.
        var current = record ?? new SiteRecord(Guid.Empty, null, SiteState.Creating, time.GetUtcNow());
        // Saved as Creating before any upstream call, so an interrupted attempt leaves a record
        // the next attempt resumes from.
        await route.Links.SaveSiteAsync(route.ServiceId, current, ct);
        if (current.SiteId == Guid.Empty)
        {
            // A site with this slug that the owner already has is reused. A retry after the site
            // was made, but before its id was saved, then does not fail on the slug being taken.
            var site = (await sites.ListSitesAsync(route.Owner, ct)).FirstOrDefault(site => site.Slug == slug)
                ?? await sites.CreateSiteAsync(slug, name, route.Owner, ct);
            current = current with { SiteId = site.Id };
            // The id is saved at once so a later attempt never creates the site a second time.
            await route.Links.SaveSiteAsync(route.ServiceId, current, ct);
        }

        return (await BindAsync(route, current, domain, ct), null);
    }

    private async Task<SiteRecord> BindAsync(RouteContext route, SiteRecord record, string domain, CancellationToken ct)
    {
        var host = route.Call.Host;
        // The earlier attempt's key is taken back before the panel is asked to trust a new one, so
        // that key is not left on the account for good. A revoke that finds it already gone passes.
        if (record.ProdKeyId is { } earlier)
        {
            try
            {
                await host.RevokeSshAccessAsync(route.ServiceId, earlier, ct);
            }
            catch (PluginHostAccessException failure) when (failure.Failure == PluginHostAccessFailure.NotFound)
            {
            }
        }

        var access = await host.IssueSshAccessAsync(route.ServiceId, "AI site deploy", ct);
        // The key id is saved before the target is set. If the attempt stops after this, the next
        // attempt revokes this key above.
        var current = record with { ProdKeyId = access.KeyId };
        try
        {
            await route.Links.SaveSiteAsync(route.ServiceId, current, ct);
            await sites.SetTargetAsync(current.SiteId, new TargetBody(access.Host, access.Port, access.Username, domain, access.PrivateKey, HostingLayout.PreviewDomain(domain)), ct);
        }
        catch (Exception failure)
        {
            // The take-back gets its own timeout instead of the request token, so it still runs
            // after the request was cancelled.
            await UndoAfterFailureAsync(token => host.RevokeSshAccessAsync(route.ServiceId, access.KeyId, token), "SSH key", route.ServiceId);
            // Rethrows the original failure with its stack trace once the take-back has run.
            ExceptionDispatchInfo.Capture(failure).Throw();
            throw;
        }

        return await AdvanceAsync(route, current, SiteState.Targeted, ct);
    }

    private static async Task EnsureWebsitesAsync(RouteContext route, HostingPlan plan, string domain, CancellationToken ct)
    {
        await plan.Host.EnsureWebsiteAsync(route.ServiceId, new PluginWebsiteSpec(domain, "sites/live/current/public", plan.PhpVersion, true), ct);
        await plan.Host.EnsureWebsiteAsync(route.ServiceId, new PluginWebsiteSpec(HostingLayout.PreviewDomain(domain), "sites/preview/current/public", plan.PhpVersion, true), ct);
    }

    private async Task PrepareEnvironmentAsync(RouteContext route, HostingPlan plan, Guid siteId, SiteEnvironment environment, string label, CancellationToken ct)
    {
        var host = plan.Host;
        // A database that answers without its password is removed and another is cut for it.
        var database = await host.EnsureDatabaseAsync(route.ServiceId, label, ct);
        // Only one retry is made. If the second database also comes back without a password, it is
        // removed below and the step fails.
        if (database.Password is null)
        {
            await host.RemoveDatabaseAsync(route.ServiceId, database.Id, ct);
            database = await host.EnsureDatabaseAsync(route.ServiceId, label, ct);
        }

        if (database.Password is not { } password)
        {
            await UndoAfterFailureAsync(token => host.RemoveDatabaseAsync(route.ServiceId, database.Id, token), "database", route.ServiceId);
            throw new PluginHostAccessException(PluginHostAccessFailure.UpstreamUnavailable);
        }

        try
        {
            await sites.PrepareAsync(siteId, environment, new PrepareBody(database.Host, database.Port, database.Name, database.Username, password), ct);
        }
        catch (Exception failure)
        {
            await UndoAfterFailureAsync(token => host.RemoveDatabaseAsync(route.ServiceId, database.Id, token), "database", route.ServiceId);
            ExceptionDispatchInfo.Capture(failure).Throw();
            throw;
        }
    }

    private static async Task<SiteRecord> AdvanceAsync(RouteContext route, SiteRecord record, SiteState state, CancellationToken ct)
    {
        var advanced = record with { State = state };
        await route.Links.SaveSiteAsync(route.ServiceId, advanced, ct);
        return advanced;
    }

    /// <summary>
    /// Runs a take-back the failure made necessary, waiting for it at most <see cref="UndoTimeout"/>.
    /// A take-back that fails is logged rather than thrown, so the original failure is the one reported.
    /// </summary>
    private async Task UndoAfterFailureAsync(Func<CancellationToken, Task> undo, string step, int serviceId)
    {
        // The timeout runs on the injected TimeProvider, so the 15 seconds follow the same clock
        // as the rest of the class.
        using var limit = new CancellationTokenSource(UndoTimeout, time);
        try
        {
            await undo(limit.Token);
        }
        catch (Exception failure) when (failure is PluginHostAccessException or OperationCanceledException or HttpRequestException)
        {
            logger.LogError("Undoing the {Step} of service {ServiceId} after a failed creation failed: {Exception}", step, serviceId, failure.GetType().Name);
        }
    }

    private static string? Text(JsonElement body, string name) =>
        body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary>
    /// 1 + 1..28 + 1 gives the 3 to 30 character length.
    /// </summary>
    [GeneratedRegex("^[a-z0-9][a-z0-9-]{1,28}[a-z0-9]$", RegexOptions.CultureInvariant)]
    private static partial Regex SlugPattern();
}
