// Stands in for the sites service: the paths, methods and bodies the plugin's SitesApi sends.
namespace Stubs.Services;

public static class SitesEndpoints
{
    public sealed record NewSiteBody(string Slug, string DisplayName, string OwnerRef);

    public sealed record FrameOriginBody(string Origin);

    public sealed record EditScopeBody(int BaseVersion, IReadOnlyList<string> Paths);

    public sealed record RollbackBody(int ExpectedVersion);

    public static void Map(RouteGroupBuilder v1)
    {
        v1.MapGet("/whoami", () => Results.Json(new { service = "sites" }));
        v1.MapPost("/sites", (NewSiteBody body, SitesState sites) =>
            Refusal.Answer(() => sites.Create(body.Slug, body.DisplayName, body.OwnerRef)));
        v1.MapGet("/sites", (string? ownerRef, SitesState sites) => Refusal.Answer(() => sites.List(ownerRef)));

        var site = v1.MapGroup("/sites/{id:guid}");
        site.MapGet("/", (Guid id, SitesState sites) => Refusal.Answer(() => sites.Get(id)));
        site.MapPut("/targets/prod", (Guid id, TargetBody body, SitesState sites) => Refusal.Answer(() => sites.SetTarget(id, body)));
        site.MapPost("/environments/{environment}/prepare", (Guid id, string environment, PrepareBody body, SitesState sites) =>
            Refusal.Answer(() => sites.Prepare(id, environment, body)));
        site.MapPost("/environments/{environment}/rollback", (Guid id, string environment, RollbackBody body, SitesState sites) =>
            Refusal.Answer(() => sites.Rollback(id, environment, body.ExpectedVersion)));
        site.MapGet("/environments/{environment}/deployments/latest", (Guid id, string environment, SitesState sites) =>
            Refusal.Answer(() => sites.LatestDeployment(id, environment)));
        site.MapPost("/preview-links", (Guid id, SitesState sites) => Refusal.Answer(() => sites.IssuePreviewLink(id)));
        site.MapPut("/preview-frame-origin", (Guid id, FrameOriginBody body, SitesState sites) =>
            Refusal.Answer(() => sites.SetFrameOrigin(id, body.Origin)));
        site.MapGet("/versions", (Guid id, int? page, int? pageSize, SitesState sites) =>
            Refusal.Answer(() => sites.Versions(id, Math.Max(1, page ?? 1), Math.Clamp(pageSize ?? 20, 1, 100))));
        site.MapGet("/versions/by-release/{releaseId}", (Guid id, string releaseId, SitesState sites) =>
            Refusal.Answer(() => sites.ByRelease(id, releaseId)));
        site.MapGet("/versions/{number:int}/elements", (Guid id, int number, SitesState sites) =>
            Refusal.Answer(() => sites.Elements(id, number)));
        site.MapPost("/versions/{number:int}/deploy-preview", (Guid id, int number, SitesState sites) =>
            Refusal.Answer(() => sites.DeployPreview(id, number)));
        site.MapPost("/versions/{number:int}/publish", (Guid id, int number, SitesState sites) =>
            Refusal.Answer(() => sites.Publish(id, number)));
        site.MapDelete("/versions/{number:int}", (Guid id, int number, SitesState sites) =>
            Refusal.Answer(() => sites.Remove(id, number)));
        site.MapPut("/edit-scope", (Guid id, EditScopeBody body, SitesState sites) =>
            Refusal.Answer(() => sites.SetScope(id, body.BaseVersion, body.Paths)));
        site.MapDelete("/edit-scope", (Guid id, SitesState sites) => Refusal.Answer(() => sites.ClearScope(id)));
    }
}
