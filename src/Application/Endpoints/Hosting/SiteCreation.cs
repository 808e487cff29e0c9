using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;

/// <summary>
/// Creates the single site attached to a service: the upstream site bound to the product domain, the two websites
/// (live and the preview subdomain of the product domain) and a database per environment. Every step is saved as
/// it finishes, so a request that stops on the budget resumes from the saved state. A site already `Ready` is
/// not created again.
/// </summary>
internal sealed partial class SiteCreation(
    ISitesApi sites,
    SiteRoutes siteRoutes,
    ILogger logger,
    TimeProvider time)
{
    /// <summary>Upper bound on undoing new plan-side state after a failed step, beyond our own request deadline.</summary>
    public static readonly TimeSpan UndoTimeout = TimeSpan.FromSeconds(15);

    /// <summary>The longest site name accepted, matching the upstream. </summary>
    public const int MaxNameLength = 60;


    /// <summary>The time one request spends on steps before it returns for the next request to resume.</summary>
    public static readonly TimeSpan StepBudget = TimeSpan.FromSeconds(10);


    /// <summary>Creates or advances the site; a request therefore resumes from the last finished step.</summary>
    public async Task<PluginReply> CreateAsync(RouteContext route, CancellationToken ct)
    {
        // The budget is measured from here, so the record read and the hosting checks count
        // against the ten seconds as well.
        DateTimeOffset started = time.GetUtcNow();
        SiteRecord? record = await route.Links.SiteAsync(route.ServiceId, ct);
        // Only `Ready` is refused; every other saved state falls through and resumes.
        if (record is { State: SiteState.Ready })
        {
            return route.Problem(HttpStatusCode.Conflict, "create.exists");
        }

        if (!route.Services.ProdIsActive)
        {
            return route.Problem(HttpStatusCode.Conflict, "site.suspended");
        }

        string? domain = route.Services.Prod?.Domain?.Trim();
        if (string.IsNullOrEmpty(domain))
        {
            return route.Problem(HttpStatusCode.Conflict, "create.noDomain");
        }

        try
        {
            (HostingPlan? plan, PluginReply reply) = await HostingChecks.ReadAsync(route, ct);
            if (plan is null)
            {
                return reply;
            }

            SiteRecord current;
            // A missing record or one still `Creating` has not been bound yet. Any later state
            // skips binding and resumes at its own step.
            if (record is { State: not SiteState.Creating })
            {
                current = record;
            }
            else
            {
                (SiteRecord? bound, PluginReply? bindReply) = await TargetAsync(route, record, domain, started, ct);
                if (bound is null)
                {
                    // A null record always comes with a reply here, because only the body and name
                    // checks in MakeSiteAsync return one.
                    return bindReply!;
                }

                current = bound;
                // BindAsync can return early, still `Creating`, after retiring a stale key. This
                // check then hands the key issue to the next request.
                if (OutOfTime(started))
                {
                    return await siteRoutes.GetAsync(route, ct);
                }
            }

            // The state checks run in order and each falls through to the next. One request can
            // therefore finish several steps while the budget lasts.
            if (current.State == SiteState.Targeted)
            {
                (string LivePhpCli, string PreviewPhpCli) = await EnsureWebsitesAsync(route, plan, domain, ct);
                // The PHP CLI paths are saved together with `WebsitesReady`. Both database steps
                // read them from the record, possibly in a later request.
                current = await AdvanceAsync(route, current with { LivePhpCli = LivePhpCli, PreviewPhpCli = PreviewPhpCli }, SiteState.WebsitesReady, ct);
                if (OutOfTime(started))
                {
                    return await siteRoutes.GetAsync(route, ct);
                }
            }

            if (current.State == SiteState.WebsitesReady)
            {
                await PrepareEnvironmentAsync(route, plan, current.SiteId, SiteEnvironment.Prod, HostingLayout.LiveDatabaseLabel, current.LivePhpCli, ct);
                current = await AdvanceAsync(route, current, SiteState.LivePrepared, ct);
                if (OutOfTime(started))
                {
                    return await siteRoutes.GetAsync(route, ct);
                }
            }

            if (current.State == SiteState.LivePrepared)
            {
                await PrepareEnvironmentAsync(route, plan, current.SiteId, SiteEnvironment.Preview, HostingLayout.PreviewDatabaseLabel, current.PreviewPhpCli, ct);
                await AdvanceAsync(route, current, SiteState.Ready, ct);
            }

            // Every earlier branch that stops returns, so reaching here means the record was just
            // saved as `Ready`.
            logger.LogInformation("The site of service {ServiceId} is ready.", route.ServiceId);
            return await siteRoutes.ReadAsync(route, ct, Texts.Get("create.done", route.Language));
        }
        catch (UpstreamException ex)
        {
            logger.LogWarning("Creating the site of service {ServiceId} stopped upstream: {Code} {Status} from {Origin}", route.ServiceId, ex.Code, ex.Status, ex.Origin);
            // Only these two upstream codes get their own message; every other upstream failure
            // reads as unavailable.
            return ex.Code switch
            {
                UpstreamCodes.SiteSlugExists => route.Problem(HttpStatusCode.Conflict, "create.slugTaken"),
                UpstreamCodes.HostingTargetShared => route.Problem(HttpStatusCode.Conflict, "create.targetShared"),
                _ => route.Problem(HttpStatusCode.BadGateway, "site.unavailable"),
            };
        }
        catch (PluginHostAccessException ex)
        {
            logger.LogWarning("The host refused hosting access for service {ServiceId}: {Failure}", route.ServiceId, ex.Failure);
            return HostAccessProblems.Reply(route, ex.Failure);
        }
    }

    /// <summary>
    /// Exactly ten seconds already counts as out of time.
    /// </summary>
    private bool OutOfTime(DateTimeOffset started) => time.GetUtcNow() - started >= StepBudget;


    /// <summary>Creates the upstream site when none exists, then binds it to the product domain.</summary>
    private async Task<(SiteRecord? Record, PluginReply? Reply)> TargetAsync(
        RouteContext route, SiteRecord? record, string domain, DateTimeOffset started, CancellationToken ct)
    {
        // An empty id marks a record whose upstream site does not exist yet.
        SiteRecord current = record ?? new SiteRecord(Guid.Empty, null, SiteState.Creating, time.GetUtcNow(), null, null);
        if (current.SiteId == Guid.Empty)
        {
            (SiteRecord? created, PluginReply? reply) = await MakeSiteAsync(route, current, ct);
            if (created is null)
            {
                return (null, reply);
            }

            current = created;
        }

        return (await BindAsync(route, current, domain, started, ct), null);

    }


    /// <summary>
    /// Validates the name and slug from the request body, then creates the upstream site or reuses the owner's
    /// site with the same slug, and saves its id.
    /// </summary>
    private async Task<(SiteRecord? Record, PluginReply? Reply)> MakeSiteAsync(RouteContext route, SiteRecord record, CancellationToken ct)
    {
        if (route.Body() is not { } body)
        {
            return (null, route.Problem(HttpStatusCode.BadRequest, "create.badBody"));
        }

        string? name = BodyText(body, "name")?.Trim();
        string? slug = BodyText(body, "slug")?.Trim();
        // The length is checked after trimming, so a name of only spaces is rejected as empty.
        if (string.IsNullOrEmpty(name) || name.Length > MaxNameLength)
        {
            return (null, route.Problem(HttpStatusCode.BadRequest, "create.badName", MaxNameLength));
        }

        // The slug is trimmed but not lowercased, so "My-Site" fails. "ab" and "-abc" fail too,
        // while "my-site" passes.
        if (slug is null || !SlugPattern().IsMatch(slug))
        {
            return (null, route.Problem(HttpStatusCode.BadRequest, "create.badSlug"));
        }

        // The record is stored before the upstream create, so a request cut off afterwards still
        // leaves a record to resume from.
        await route.Links.SaveSiteAsync(route.ServiceId, record, ct);
        // A site with the same slug is reused. A retry after a create whose id was never saved
        // therefore picks up that site instead of creating it again.
        SiteInfo? existing = (await sites.ListSitesAsync(route.Owner, ct)).FirstOrDefault(site => site.Slug == slug);
        SiteInfo created = existing ?? await sites.CreateSiteAsync(slug, name, route.Owner, ct);
        SiteRecord advanced = record with { SiteId = created.Id };
        await route.Links.SaveSiteAsync(route.ServiceId, advanced, ct);
        return (advanced, null);
    }


    /// <summary>
    /// Retires any secure key left by an earlier attempt, issues a fresh one and binds the site to the product
    /// domain with it; the fresh key is revoked again when the binding fails.
    /// </summary>
    private async Task<SiteRecord> BindAsync(
        RouteContext route, SiteRecord record, string domain, DateTimeOffset started, CancellationToken ct)
    {
        IPluginHostApi host = route.Call.Host;
        // A key id still on the record belongs to an attempt that stopped before the site reached
        // `Targeted`.
        if (record.ProdKeyId is { } stale)
        {
            try
            {
                await host.RevokeSshAccessAsync(route.ServiceId, stale, ct);
            }
            catch (PluginHostAccessException ex) when (ex.Failure == PluginHostAccessFailure.PlanNotFound)
            {
                // There is no key left to retire.
            }

            // The record stops naming the old key before a new one is issued, so it never points
            // at a revoked key.
            record = record with { ProdKeyId = null };
            await route.Links.SaveSiteAsync(route.ServiceId, record, ct);
            if (OutOfTime(started))
            {
                return record;
            }
        }

        PluginSshAccess access = await host.IssueSshAccessAsync(route.ServiceId, HostingLayout.KeyLabel, ct);
        SiteRecord keyed = record with { ProdKeyId = access.KeyId };
        try
        {
            // The key id is stored before the target is set. A request cut off after this retires
            // the key on its next attempt.
            await route.Links.SaveSiteAsync(route.ServiceId, keyed, ct);
            await sites.SetTargetAsync(keyed.SiteId, new TargetBody(
                access.Host, access.Port, access.Username, domain, access.PrivateKey, HostingLayout.PreviewDomain(domain)), ct);
        }
        catch (Exception failure)
        {
            // The revoke runs under its own deadline because the request token may already be
            // cancelled.
            await UndoAfterFailureAsync(
                agreed => host.RevokeSshAccessAsync(route.ServiceId, access.KeyId, agreed), "SSH key", route.ServiceId);
            // The original failure is rethrown; the undo only logs its own failure.
            throw;
        }

        return await AdvanceAsync(route, keyed, SiteState.Targeted, ct);
    }


    private static PluginWebsiteSpec LiveWebsite(HostingPlan plan, string domain) =>
        new(domain, HostingLayout.LiveRoot, plan.PhpVersion, true);


    private static PluginWebsiteSpec PreviewWebsite(HostingPlan plan, string domain) =>
        new(HostingLayout.PreviewDomain(domain), HostingLayout.PreviewRoot, plan.PhpVersion, true);


    private async Task PrepareEnvironmentAsync(
        RouteContext route, HostingPlan plan, Guid siteId, SiteEnvironment environment, string label, string phpCliPath, CancellationToken ct)
    {
        IPluginHostHostingApi host = plan.Host;
        // The label picks the environment's database, "live" or "preview".
        PluginDatabase database = await host.EnsureDatabaseAsync(route.ServiceId, label, ct);
        if (database.Password is null)
        {
            // The host no longer has the password; retire the old database and mint a fresh one so the site is able to connect.
            await host.RemoveDatabaseAsync(route.ServiceId, database.Id, ct);
            database = await host.EnsureDatabaseAsync(route.ServiceId, label, ct);
        }

        // A second database without a password is removed again, and the step reports the host as
        // unavailable.
        if (database.Password is not { } password)
        {
            await UndoAfterFailureAsync(
                token => host.RemoveDatabaseAsync(route.ServiceId, database.Id, token), "database", route.ServiceId);
            throw new PluginHostAccessException(PluginHostAccessFailure.Unavailable);
        }

        try
        {
            // Until this succeeds the state is not advanced, so the next request prepares the same
            // environment again.
            await sites.PrepareAsync(siteId, environment, new PrepareBody(
                database.Host, database.Port, database.Name, database.Username, password, phpCliPath), ct);
        }
        catch (Exception failure)
        {
            // A database the upstream never prepared is removed again.
            await UndoAfterFailureAsync(
                token => host.RemoveDatabaseAsync(route.ServiceId, database.Id, token), "database", route.ServiceId);
            throw;
        }
    }


    /// <summary>
    /// Ensures both websites and returns the PHP CLI paths the host chose for them.
    /// </summary>
    private static async Task<(string LivePhpCli, string PreviewPhpCli)> EnsureWebsitesAsync(
        RouteContext route, HostingPlan plan, string domain, CancellationToken ct)
    {
        // The live website is ensured before the preview one. If the preview one fails, the state
        // stays `Targeted` and both are ensured again later.
        var host = plan.Host;
        PluginWebsite live = await host.EnsureWebsiteAsync(route.ServiceId, LiveWebsite(plan, domain), ct);
        PluginWebsite preview = await host.EnsureWebsiteAsync(route.ServiceId, PreviewWebsite(plan, domain), ct);
        return (live.PhpCliPath, preview.PhpCliPath);
    }


    /// <summary>
    /// The record is saved before it is returned, so callers continue from the persisted copy.
    /// </summary>
    private static async Task<SiteRecord> AdvanceAsync(RouteContext route, SiteRecord record, SiteState state, CancellationToken ct)
    {
        SiteRecord advanced = record with { State = state };
        await route.Links.SaveSiteAsync(route.ServiceId, advanced, ct);
        return advanced;
    }


    /// <summary>
    /// Undoes new plan-side state after a failed creation step under its own deadline, because the request token
    /// may already be cancelled. A failure here is logged instead of thrown, so the original failure stays the one
    /// reported.
    /// </summary>
    private async Task UndoAfterFailureAsync(Func<CancellationToken, Task> undo, string step, int serviceId)
    {
        // The deadline runs on the injected clock, fifteen seconds from now.
        using var limit = new CancellationTokenSource(UndoTimeout, time);
        try
        {
            await undo(limit.Token);
        }
        catch (Exception exception) when (exception is PluginHostAccessException or OperationCanceledException or HttpRequestException)
        {
            logger.LogError("Undoing the {Step} of service {ServiceId} after a failed creation failed: {Exception}", step, serviceId, exception.GetType().Name);
        }
    }

    /// <summary>
    /// A missing or non-string property yields null, which the callers reject.
    /// </summary>
    private static string? BodyText(JsonElement body, string name) =>
        body.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;


    /// <summary>Lowercase slug the upstream accepts: letters, digits and interior hyphens, between three and 30 characters.</summary>
    [GeneratedRegex(@"^[a-z0-9][a-z0-9-]{1,28}[a-z0-9]$", RegexOptions.CultureInvariant)]
    private static partial Regex SlugPattern();
}
