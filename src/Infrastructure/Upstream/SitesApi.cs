/*
 * Maps each operation of ISitesApi onto one HTTP call to the sites service. Each method builds a
 * relative route from the constant segments and a site id, version number or environment, then
 * passes the method, route and optional body to the base client's SendAsync or SendForAsync. The
 * base client gets its client name and key header name through the two overrides. Every route
 * hangs under v1/sites/{id}, built by the private helpers at the end. Two lookups turn one
 * specific not-found code into null, and every other failure propagates to the caller.
 */
using System.Globalization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream.Extensions;

namespace Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream;

/// <summary>The binding to the sites service: sites, their targets and environments, versions,
/// deployments, the edit scope and preview links. A missing version or deployment reads as null
/// where the contract says so.</summary>
internal sealed class SitesApi(IHttpClientFactory clients, UpstreamEndpoint endpoint)
    : UpstreamClient(clients, endpoint), ISitesApi
{
    /// <summary>
    /// This is public so other code can use the same name that the Name override hands to the base
    /// client.
    /// </summary>
    public const string ClientName = "renrelia-sites";

    private const string ServiceKeyHeader = "X-Api-Key";
    /// <summary>
    /// Routes are relative strings with no leading slash. The segments below are appended after a
    /// site's, version's or environment's route.
    /// </summary>
    private const string WhoAmIRoute = "v1/whoami";
    private const string SitesRoute = "v1/sites";
    private const string TargetsPath = "targets";
    private const string EnvironmentsPath = "environments";
    private const string PreparePath = "prepare";
    private const string RollbackPath = "rollback";
    /// <summary>
    /// This one spans two segments and is appended after an environment's route.
    /// </summary>
    private const string LatestDeploymentPath = "deployments/latest";
    private const string PreviewLinksPath = "preview-links";
    private const string PreviewFrameOriginPath = "preview-frame-origin";
    private const string VersionsPath = "versions";
    /// <summary>
    /// This is appended after the site's route, not after a version number.
    /// </summary>
    private const string ByReleasePath = "versions/by-release";
    private const string ElementsPath = "elements";
    private const string DeployPreviewPath = "deploy-preview";
    private const string PublishPath = "publish";
    private const string EditScopePath = "edit-scope";

    /// <summary>The codes of a 404 that means the thing asked for is absent, not the site.</summary>
    private const string VersionNotFound = "VERSION_NOT_FOUND";
    /// <summary>
    /// Only LatestDeploymentAsync matches this code. Only FindVersionByReleaseAsync matches
    /// VersionNotFound.
    /// </summary>
    private const string DeploymentNotFound = "DEPLOYMENT_NOT_FOUND";

    protected override string Name => ClientName;

    protected override string KeyHeader => ServiceKeyHeader;

    /// <summary>
    /// The type argument is written out because a null body gives the compiler nothing to infer it
    /// from. The same holds for the other calls that pass null to SendAsync.
    /// </summary>
    public Task WhoAmIAsync(CancellationToken ct) =>
        SendAsync<object>(HttpMethod.Get, WhoAmIRoute, null, ct);

    /// <summary>
    /// The ! operators only silence the nullable warnings, so a null display name or owner
    /// reference still goes into NewSiteBody as null.
    /// </summary>
    public async Task<SiteInfo> CreateSiteAsync(string slug, string? displayName, string? ownerRef, CancellationToken ct) =>
        (await SendForAsync<SiteBody>(HttpMethod.Post, SitesRoute, new NewSiteBody(slug, displayName!, ownerRef!), ct)).ToInfo();

    public async Task<IReadOnlyList<SiteInfo>> ListSitesAsync(string? ownerRef, CancellationToken ct)
    {
        // With no owner, the whole list is asked for. An owner is escaped so spaces or ampersands
        // cannot break the query: "a b&c" becomes "a%20b%26c".
        var path = ownerRef is null ? SitesRoute : $"{SitesRoute}?ownerRef={Uri.EscapeDataString(ownerRef)}";
        // Each SiteBody is converted to SiteInfo and collected into a list, so the caller gets a
        // finished IReadOnlyList rather than a lazy sequence.
        return (await SendForAsync<List<SiteBody>>(HttpMethod.Get, path, null, ct)).Select(site => site.ToInfo()).ToList();
    }

    public async Task<SiteInfo> GetSiteAsync(Guid siteId, CancellationToken ct) =>
        (await SendForAsync<SiteBody>(HttpMethod.Get, Site(siteId), null, ct)).ToInfo();

    /// <summary>
    /// Only the prod target is ever written here. Its last segment is whatever ToPathSegment gives
    /// for SiteTarget.Prod.
    /// </summary>
    public Task SetTargetAsync(Guid siteId, TargetBody body, CancellationToken ct) =>
        SendAsync(HttpMethod.Put, $"{Site(siteId)}/{TargetsPath}/{SiteTarget.Prod.ToPathSegment()}", body, ct);

    /// <summary>
    /// For the preview environment the route is v1/sites/{id}/environments/preview/prepare.
    /// </summary>
    public Task PrepareAsync(Guid siteId, SiteEnvironment environment, PrepareBody body, CancellationToken ct) =>
        SendAsync(HttpMethod.Post, $"{Environment(siteId, environment)}/{PreparePath}", body, ct);

    public Task<PreviewLinkInfo> IssuePreviewLinkAsync(Guid siteId, CancellationToken ct) =>
        SendForAsync<PreviewLinkInfo>(HttpMethod.Post, $"{Site(siteId)}/{PreviewLinksPath}", null, ct);

    public Task SetPreviewFrameOriginAsync(Guid siteId, string origin, CancellationToken ct) =>
        SendAsync(HttpMethod.Put, $"{Site(siteId)}/{PreviewFrameOriginPath}", new PreviewFrameOriginBody(origin), ct);

    /// <summary>
    /// Invariant formatting keeps the numbers free of culture-specific digits. Page 2 of size 20
    /// gives v1/sites/{id}/versions?page=2&amp;pageSize=20. Neither value is checked here.
    /// </summary>
    public Task<Page<VersionInfo>> ListVersionsAsync(Guid siteId, int pageNumber, int pageSize, CancellationToken ct) =>
        SendForAsync<Page<VersionInfo>>(HttpMethod.Get,
            string.Create(CultureInfo.InvariantCulture, $"{Site(siteId)}/{VersionsPath}?page={pageNumber}&pageSize={pageSize}"), null, ct);

    public async Task<VersionInfo?> FindVersionByReleaseAsync(Guid siteId, string releaseId, CancellationToken ct)
    {
        try
        {
            // The release id is escaped so that a slash stays inside one segment: "a/b" is sent as
            // "a%2Fb".
            return await SendForAsync<VersionInfo>(HttpMethod.Get,
                $"{Site(siteId)}/{ByReleasePath}/{Uri.EscapeDataString(releaseId)}", null, ct);
        }
        catch (UpstreamException ex) when (ex.Code == VersionNotFound)
        {
            return null;
        }
    }

    /// <summary>
    /// The await is needed because Task&lt;List&lt;ElementInfo&gt;&gt; does not convert to
    /// Task&lt;IReadOnlyList&lt;ElementInfo&gt;&gt;. The list it yields does convert.
    /// </summary>
    public async Task<IReadOnlyList<ElementInfo>> ListElementsAsync(Guid siteId, int number, CancellationToken ct) =>
        await SendForAsync<List<ElementInfo>>(HttpMethod.Get, $"{Version(siteId, number)}/{ElementsPath}", null, ct);

    public Task SetEditScopeAsync(Guid siteId, int baseVersion, IReadOnlyList<string> paths, CancellationToken ct) =>
        SendAsync(HttpMethod.Put, $"{Site(siteId)}/{EditScopePath}", new EditScopeBody(baseVersion, paths), ct);

    public Task ClearEditScopeAsync(Guid siteId, CancellationToken ct) =>
        SendAsync<object>(HttpMethod.Delete, $"{Site(siteId)}/{EditScopePath}", null, ct);

    /// <summary>
    /// This method and RollbackProdAsync differ only in the environment. Both send the expected
    /// current version in the body.
    /// </summary>
    public Task<DeploymentInfo> RollbackPreviewAsync(Guid siteId, int expectedVersion, CancellationToken ct) =>
        SendForAsync<DeploymentInfo>(HttpMethod.Post,
            $"{Environment(siteId, SiteEnvironment.Preview)}/{RollbackPath}", new RollbackBody(expectedVersion), ct);

    /// <summary>
    /// Deploying and publishing are addressed through the version's route, while rollbacks go
    /// through the environment's route.
    /// </summary>
    public Task<DeploymentInfo> DeployPreviewAsync(Guid siteId, int number, CancellationToken ct) =>
        SendForAsync<DeploymentInfo>(HttpMethod.Post, $"{Version(siteId, number)}/{DeployPreviewPath}", null, ct);

    public Task<DeploymentInfo> RollbackProdAsync(Guid siteId, int expectedVersion, CancellationToken ct) =>
        SendForAsync<DeploymentInfo>(HttpMethod.Post,
            $"{Environment(siteId, SiteEnvironment.Prod)}/{RollbackPath}", new RollbackBody(expectedVersion), ct);

    public async Task<DeploymentInfo?> LatestDeploymentAsync(Guid siteId, SiteEnvironment environment, CancellationToken ct)
    {
        try
        {
            return await SendForAsync<DeploymentInfo>(HttpMethod.Get,
                $"{Environment(siteId, environment)}/{LatestDeploymentPath}", null, ct);
        }
        catch (UpstreamException ex) when (ex.Code == DeploymentNotFound)
        {
            return null;
        }
    }

    public Task<DeploymentInfo> PublishAsync(Guid siteId, int number, CancellationToken ct) =>
        SendForAsync<DeploymentInfo>(HttpMethod.Post, $"{Version(siteId, number)}/{PublishPath}", null, ct);

    /// <summary>
    /// The DELETE targets the version's own route, with no trailing segment.
    /// </summary>
    public Task RemoveVersionAsync(Guid siteId, int number, CancellationToken ct) =>
        SendAsync<object>(HttpMethod.Delete, Version(siteId, number), null, ct);

    /// <summary>
    /// The Guid is formatted in its default form: 32 hex digits with four hyphens.
    /// </summary>
    private static string Site(Guid siteId) => $"{SitesRoute}/{siteId}";

    /// <summary>
    /// For version 3 this gives v1/sites/{id}/versions/3, formatted the same under any culture.
    /// </summary>
    private static string Version(Guid siteId, int number) =>
        string.Create(CultureInfo.InvariantCulture, $"{Site(siteId)}/{VersionsPath}/{number}");

    /// <summary>An environment's path segment is its name in lower case: preview or prod.</summary>
    private static string Environment(Guid siteId, SiteEnvironment environment) =>
        $"{Site(siteId)}/{EnvironmentsPath}/{environment.ToString().ToLowerInvariant()}";
}
