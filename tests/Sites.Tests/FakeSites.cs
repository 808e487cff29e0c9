/*
 * Stands in for the sites service in rule tests. Every site lookup returns the one Site property,
 * and every release lookup returns a built version numbered 3 that carries the requested release.
 * Every other call throws NotSupportedException. The calls a test may need to fail are virtual, so
 * a subclass such as the refusing one in the site tests overrides only those and keeps the canned
 * reads.
 */
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Sites.Tests;

/// <summary>A sites service for rule tests: one site owned by the given owner, and nothing else until a test overrides it.</summary>
internal class FakeSites(string owner) : ISitesApi
{
    /// <summary>
    /// A fresh Guid is drawn for each instance, so two fakes never share a site id; the property
    /// has a setter so a test can swap in another site before it calls.
    /// </summary>
    public SiteInfo Site { get; set; } = new(Guid.NewGuid(), "shop", "Shop", owner, "Active",
        new TargetInfo("ssh.shop.test", 22, "site1", "shop.test", true, "preview.shop.test"), 3, "r2", "r1");

    /// <summary>
    /// siteId is ignored, so any id yields the same Site and a test never has to match ids.
    /// </summary>
    public virtual Task<SiteInfo> GetSiteAsync(Guid siteId, CancellationToken ct) => Task.FromResult(Site);

    /// <summary>
    /// The requested releaseId is echoed into the version, stamped with the current UTC time, and
    /// the number is always 3 whatever release is asked for.
    /// </summary>
    public virtual Task<VersionInfo?> FindVersionByReleaseAsync(Guid siteId, string releaseId, CancellationToken ct) =>
        Task.FromResult<VersionInfo?>(new VersionInfo(3, "Change", "Built", releaseId, DateTimeOffset.UtcNow));

    /// <summary>
    /// These change calls throw unless overridden; being virtual, they are the points a subclass
    /// replaces to inject an upstream failure.
    /// </summary>
    public virtual Task<DeploymentInfo> PublishAsync(Guid siteId, int number, CancellationToken ct) => throw new NotSupportedException();
    public virtual Task<DeploymentInfo> DeployPreviewAsync(Guid siteId, int number, CancellationToken ct) => throw new NotSupportedException();
    public virtual Task RemoveVersionAsync(Guid siteId, int number, CancellationToken ct) => throw new NotSupportedException();
    public virtual Task<DeploymentInfo> RollbackPreviewAsync(Guid siteId, int expectedVersion, CancellationToken ct) => throw new NotSupportedException();
    public virtual Task<DeploymentInfo> RollbackProdAsync(Guid siteId, int expectedVersion, CancellationToken ct) => throw new NotSupportedException();
    public virtual Task<PreviewLinkInfo> IssuePreviewLinkAsync(Guid siteId, CancellationToken ct) => throw new NotSupportedException();
    public virtual Task<Page<VersionInfo>> ListVersionsAsync(Guid siteId, int pageNumber, int pageSize, CancellationToken ct) => throw new NotSupportedException();
    public virtual Task<IReadOnlyList<ElementInfo>> ListElementsAsync(Guid siteId, int number, CancellationToken ct) => throw new NotSupportedException();
    /// <summary>
    /// From here on the members are not virtual, so no subclass can change them and any call to one
    /// fails the test with NotSupportedException.
    /// </summary>
    public Task WhoAmIAsync(CancellationToken ct) => throw new NotSupportedException();
    public Task<SiteInfo> CreateSiteAsync(string slug, string? displayName, string? ownerRef, CancellationToken ct) => throw new NotSupportedException();
    public Task<IReadOnlyList<SiteInfo>> ListSitesAsync(string? ownerRef, CancellationToken ct) => throw new NotSupportedException();
    public Task SetTargetAsync(Guid siteId, TargetBody body, CancellationToken ct) => throw new NotSupportedException();
    public Task PrepareAsync(Guid siteId, SiteEnvironment environment, PrepareBody body, CancellationToken ct) => throw new NotSupportedException();
    public Task SetPreviewFrameOriginAsync(Guid siteId, string origin, CancellationToken ct) => throw new NotSupportedException();
    public Task SetEditScopeAsync(Guid siteId, int baseVersion, IReadOnlyList<string> paths, CancellationToken ct) => throw new NotSupportedException();
    public Task ClearEditScopeAsync(Guid siteId, CancellationToken ct) => throw new NotSupportedException();
    public Task<DeploymentInfo?> LatestDeploymentAsync(Guid siteId, SiteEnvironment environment, CancellationToken ct) => throw new NotSupportedException();
}
