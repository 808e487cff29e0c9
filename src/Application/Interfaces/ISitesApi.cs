using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;

/// <summary>The static-sites service contract the plugin uses.</summary>
internal interface ISitesApi
{
    Task WhoAmIAsync(CancellationToken ct);
    Task<SiteInfo> CreateSiteAsync(
        string slug, string? displayName, string? ownerRef,
        CancellationToken ct);
    Task<IReadOnlyList<SiteInfo>> ListSitesAsync(
        string? ownerRef, CancellationToken ct);
    Task<SiteInfo> GetSiteAsync(Guid siteId, CancellationToken ct);
    Task SetTargetAsync(Guid siteId, TargetBody body, CancellationToken ct);
    /// <summary>
    /// Preparation is per environment, so preview and prod are each prepared by their own call.
    /// </summary>
    Task PrepareAsync(
        Guid siteId, SiteEnvironment environment, PrepareBody body,
        CancellationToken ct);
    Task<PreviewLinkInfo> IssuePreviewLinkAsync(Guid siteId, CancellationToken ct);
    /* Sets the origin allowed to embed the preview plane's iframe. */
    Task SetPreviewFrameOriginAsync(
        Guid siteId, string origin, CancellationToken ct);
    Task<Page<VersionInfo>> ListVersionsAsync(
        Guid siteId, int pageNumber, int pageSize, CancellationToken ct);
    /// <summary>
    /// A null result means no version carries that release id, not that an error occurred.
    /// </summary>
    Task<VersionInfo?> FindVersionByReleaseAsync(
        Guid siteId, string releaseId, CancellationToken ct);
    Task<IReadOnlyList<ElementInfo>> ListElementsAsync(
        Guid siteId, int number, CancellationToken ct);
    /// <summary>
    /// baseVersion is the preview number the paths were chosen against. If preview has moved since,
    /// the result is EDIT_SCOPE_BASE_MOVED_CONFLICT. Bad paths return EDIT_SCOPE_VALIDATION_FAILED.
    /// </summary>
    Task SetEditScopeAsync(
        Guid siteId, int baseVersion, IReadOnlyList<string> paths,
        CancellationToken ct);
    Task ClearEditScopeAsync(Guid siteId, CancellationToken ct);
    /// <summary>
    /// expectedVersion is an optimistic check. If history moved first, the call fails with
    /// ROLLBACK_VERSION_MOVED_CONFLICT instead of rolling back a different version.
    /// </summary>
    Task<DeploymentInfo> RollbackPreviewAsync(
        Guid siteId, int expectedVersion, CancellationToken ct);
    /* Deploy a specific (restored) version onto preview. */
    Task<DeploymentInfo> DeployPreviewAsync(
        Guid siteId, int number, CancellationToken ct);
    Task<DeploymentInfo> RollbackProdAsync(
        Guid siteId, int expectedVersion, CancellationToken ct);
    /* The most recent deployment of one site+environment (null = none). */
    Task<DeploymentInfo?> LatestDeploymentAsync(
        Guid siteId, SiteEnvironment environment, CancellationToken ct);
    /* Promote a production-eligible version onto prod. */
    Task<DeploymentInfo> PublishAsync(
        Guid siteId, int number, CancellationToken ct);
    /* Remove a version ONLY if no preview/prod history row still
     * references it (the factory is authoritative). */
    Task RemoveVersionAsync(Guid siteId, int number, CancellationToken ct);
}
