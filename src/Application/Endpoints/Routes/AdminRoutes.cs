using System.Globalization;
using System.Reflection;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Extensions;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;

/// <summary>
/// The administration area views.
/// </summary>
internal sealed class AdminRoutes
{
    private const int VersionsPage = 1;
    /// <summary>
    /// The service tab reads one page of versions, the first, holding at most this many.
    /// </summary>
    private const int VersionsShown = 5;
    private const int BatchSize = 50;
    private readonly PluginSettings _settings;
    private readonly ISitesApi _sites;
    private readonly IAiSitesApi _ai;
    private readonly SiteRoutes _siteRoutes;
    private readonly ILogger _logger;

    public AdminRoutes(PluginSettings settings, ISitesApi sites, IAiSitesApi ai, SiteRoutes siteRoutes, ILogger logger)
    {
        _settings = settings;
        _sites = sites;
        _ai = ai;
        _siteRoutes = siteRoutes;
        _logger = logger;
    }

    /// <summary>
    /// The dashboard of the signed-in client: the whole credits available to the client as
    /// owner, and how many of the client's services hold a site that is ready.
    /// </summary>
    /// <param name="call">The client area call.</param>
    /// <param name="ct">A token asking for the call to be cancelled.</param>
    /// <returns>The reply.</returns>
    public async Task<PluginReply> DashboardAsync(PluginCall call, CancellationToken ct)
    {
        // A client area call always carries a client. One without it breaks the host's contract
        // and is not answered with a reply.
        var clientRef = call.Caller.ClientRef
            ?? throw new InvalidOperationException("The host sent a client area call without a client, which its contract forbids.");
        var credits = await _ai.GetCreditsAsync(OwnerRef.FromClientRef(_settings.OwnerPrefix, clientRef), ct);
        var links = new SiteLinks(call.Store, _logger);
        var sites = 0;
        foreach (var service in await call.Host.ListServicesAsync(ct))
        {
            var site = await links.SiteAsync(service.Id, ct);
            // Only a linked site in the Ready state counts. A service without a site, or with one
            // in any other state, does not. Each service costs one store read.
            if (site is { State: SiteState.Ready })
                sites++;
        }
        return RouteContext.Ok(new DashboardView(credits.WholeAvailable(), sites));
    }

    /// <summary>
    /// The OVERVIEW tab of the plugin administration: the connection, the extension's own
    /// version and the credit packages.
    /// </summary>
    /// <param name="call">The call.</param>
    /// <param name="status">The host's last reading of the connection.</param>
    /// <param name="ct">A token asking for the call to be cancelled.</param>
    /// <returns>The reply.</returns>
    public async Task<PluginReply> OverviewAsync(PluginCall call, PluginStatusReport status, CancellationToken ct)
    {
        // Any health other than Connected is shown as not connected. The host's detail is passed on
        // only then, and is empty where the host gives none.
        var connected = status.Health == PluginHealth.Connected;
        var language = call.Language;
        var none = Texts.Get("admin.startCreditsNone", language);
        // One read for the names of all the packages. A host that does not talk to the catalog
        // has no names, and the view falls back to the plain id then.
        var productNames = await ProductNamesAsync(call.Host, _settings.CreditsProductIds, ct);
        var products = Rows(_settings.CreditsProductIds, "admin.purposeCredits", language, none, productNames).ToList();
        return RouteContext.Ok(new AdminOverviewView(
            Status: Texts.Get(connected ? "admin.statusConnected" : "admin.statusNotConnected", language),
            Connected: connected,
            Problem: connected ? string.Empty : status.Detail ?? string.Empty,
            Version: SemanticVersion(
                typeof(AdminRoutes).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                    ?.InformationalVersion,
                Texts.Get("admin.versionUnknown", language)),
            CreditsPacks: _settings.CreditsProductIds.Count,
            Products: products));
    }

    /// <summary>
    /// The SEMANTIC VERSION of this extension, to be shown as it is — without the source
    /// revision a build may stamp the informational version with behind a <c>+</c>, and with
    /// the given text where the build names no version at all.
    /// </summary>
    /// <param name="informational">The informational version the assembly carries, or nothing.</param>
    /// <param name="unknown">What to say when the build names no version.</param>
    /// <returns>The version to show.</returns>
    internal static string SemanticVersion(string? informational, string unknown)
    {
        // Anything after the first + is dropped and the rest trimmed, so "2.3.1+9f8e7d" becomes
        // "2.3.1". Null, blank, or a value starting with + gives the unknown text.
        var core = informational?.Split('+')[0].Trim();
        return string.IsNullOrEmpty(core) ? unknown : core;
    }

    /// <summary>
    /// The names of the catalog packages whose ids are held, read from the host in batches.
    /// Nothing where the host has no catalog: the view shows the plain id in that case.
    /// </summary>
    /// <param name="host">The host API.</param>
    /// <param name="ids">The package ids wanted.</param>
    /// <param name="ct">A token asking for the call to be cancelled.</param>
    /// <returns>The name of each package the host could offer a name for.</returns>
    private static async Task<Dictionary<int, string>> ProductNamesAsync(
        IPluginHostApi host, IEnumerable<int> ids, CancellationToken ct)
    {
        var names = new Dictionary<int, string>();
        // A host without the catalog interface gets an empty map, so every row falls back to its
        // plain id.
        if (host is not IPluginHostCatalogApi catalog)
            return names;
        // Ids are deduplicated and sorted before chunking, so each id is asked for once. 120
        // distinct ids make three catalog calls, of 50, 50 and 20.
        foreach (var batch in ids.Distinct().Order().Chunk(BatchSize))
            foreach (var product in await catalog.GetProductsAsync(batch, ct))
                if (!string.IsNullOrWhiteSpace(product.Name))
                    names[product.Id] = product.Name;
        return names;
    }

    /// <summary>The rows of a product list, in id order.</summary>
    /// <param name="ids">The package ids.</param>
    /// <param name="purposeKey">The label of what they give.</param>
    /// <param name="language">The language.</param>
    /// <param name="none">What to say where a package has no start credits.</param>
    /// <param name="names">The names of the packages the host could offer one for.</param>
    /// <returns>One row per package.</returns>
    private IEnumerable<AdminProductView> Rows(
        IEnumerable<int> ids, string purposeKey, string language, string none, IReadOnlyDictionary<int, string> names) =>
        ids.Order().Select(id => new AdminProductView(
            names.TryGetValue(id, out var name) ? name : string.Create(CultureInfo.InvariantCulture, $"#{id}"),
            Texts.Get(purposeKey, language),
            _settings.StartCredits.TryGetValue(id, out var credits)
                ? Texts.Get("admin.startCreditsValue", language, credits.ToString(CultureInfo.InvariantCulture))
                : none));

    /// <summary>The administration tab of a service whose product the plugin administers.</summary>
    /// <param name="route">The request.</param>
    /// <param name="ct">A token asking for the call to be cancelled.</param>
    /// <returns>The reply.</returns>
    public async Task<PluginReply> ServiceAsync(RouteContext route, CancellationToken ct)
    {
        var (site, failure) = await _siteRoutes.SiteAsync(route, ct);
        // No site and no failure is a normal state: the tab shows "none" with no domain and no
        // versions.
        if (failure is not null || site is null)
            return failure ?? RouteContext.Ok(new AdminServiceView(SiteStatuses.None, null, null));
        var versions = await _sites.ListVersionsAsync(site.Id, VersionsPage, VersionsShown, ct);
        return RouteContext.Ok(new AdminServiceView(
            site.Status, site.Prod?.Domain,
            versions.Items.Select(version => version.ToAdminView(
                SiteRoutes.VersionStatusText(version.Status, route.Language))).ToList()));
    }

    /// <summary>
    /// Puts the live site back to the version that was live before the most recent publish
    /// (PROD), refusing when there is nothing to go back to. A 409 names its reason: a
    /// deployment in progress (<c>DEPLOYMENT_IN_PROGRESS_CONFLICT</c>) or a version that moved
    /// on (<c>ROLLBACK_VERSION_MOVED_CONFLICT</c>); the rest is treated as "nothing to go back
    /// to".
    /// </summary>
    /// <param name="route">The request.</param>
    /// <param name="ct">A token asking for the call to be cancelled.</param>
    /// <returns>The reply.</returns>
    public async Task<PluginReply> RollbackAsync(RouteContext route, CancellationToken ct)
    {
        var (site, failure) = await _siteRoutes.SiteAsync(route, ct);
        if (failure is not null || site is null)
            return failure ?? route.Problem(System.Net.HttpStatusCode.NotFound, "site.notFound");

        // Only the version at the current live release is looked up, and its number is what the
        // rollback is given. No live release, or no version found for it, ends in the same 409 as
        // an upstream refusal with an unknown code.
        var previous = site.LiveProdRelease is { } liveReleaseId
            ? await _sites.FindVersionByReleaseAsync(site.Id, liveReleaseId, ct)
            : null;
        if (previous is null)
            return route.Problem(System.Net.HttpStatusCode.Conflict, "admin.rollbackNothing");

        try
        {
            await _sites.RollbackProdAsync(site.Id, previous.Number, ct);
        }
        catch (UpstreamException ex) when (ex.Status == 409)
        {
            // Unknown 409 codes are read as nothing to go back to, the same reply as no previous
            // version.
            return ex.Code switch
            {
                UpstreamCodes.DeploymentInProgress => route.Problem(System.Net.HttpStatusCode.Conflict, "publish.inProgress"),
                UpstreamCodes.RollbackVersionMoved => route.Problem(System.Net.HttpStatusCode.Conflict, "admin.rollbackStale"),
                _ => route.Problem(System.Net.HttpStatusCode.Conflict, "admin.rollbackNothing"),
            };
        }

        // This is logged only once the upstream has taken the call. The reply says the rollback
        // has started, not that it is done.
        _logger.LogInformation(
            "The live site of service {ServiceId} is going back a version by an administrator's call.",
            route.ServiceId);
        return RouteContext.Ok(new MessageView(Texts.Get("admin.rollbackStarted", route.Language)));
    }
}
