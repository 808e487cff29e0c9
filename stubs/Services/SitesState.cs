// Stands in for the sites service: its sites, targets, environments, versions, deployments, release
// pointers, edit scopes and preview links, held in memory for the life of the process.
using System.Security.Cryptography;
using System.Text.Json;

namespace Stubs.Services;

public sealed record TargetBody(string Host, int Port, string User, string Domain, string PrivateKey, string? PreviewDomain);

public sealed record TargetView(string Host, int Port, string User, string Domain, bool HasKey, string? PreviewDomain);

public sealed record SiteView(
    Guid Id, string Slug, string DisplayName, string OwnerRef, string Status, TargetView? Prod,
    int LastVersionNumber, string? LiveStageRelease, string? LiveProdRelease, string? PreviewFrameOrigin);

public sealed record ElementView(string Id, string Kind, string? Value, IReadOnlyDictionary<string, string> Texts);

public sealed record VersionView(int Number, string Message, string Status, string? ReleaseId, DateTimeOffset CreatedAt, JsonElement? CheckReport);

public sealed record DeploymentView(Guid Id, int VersionNumber, string Status);

public sealed record PageView<T>(IReadOnlyList<T> Items, int PageNumber, int PageSize, int TotalCount);

public sealed record PreviewLinkView(string Url, DateTimeOffset ExpiresAt);

public sealed record PrepareBody(string DatabaseHost, int DatabasePort, string DatabaseName, string DatabaseUser, string DatabasePassword, string PhpCliPath);

public sealed class SitesState(TimeProvider time)
{
    public const string Preview = "preview";
    public const string Prod = "prod";

    /// <summary>How long a preview link stays good.</summary>
    private static readonly TimeSpan LinkLife = TimeSpan.FromMinutes(2);

    private readonly object _gate = new();
    private readonly Dictionary<Guid, Site> _sites = [];

    public object Create(string slug, string displayName, string ownerRef) => Locked(() =>
    {
        if (_sites.Values.Any(site => site.Slug == slug))
        {
            throw new Refusal(409, "SITE_SLUG_EXISTS");
        }

        var site = new Site(Guid.NewGuid(), slug, displayName, ownerRef);
        _sites[site.Id] = site;
        return View(site);
    });

    public object List(string? ownerRef) => Locked(() =>
        _sites.Values.Where(site => ownerRef is null || site.OwnerRef == ownerRef).Select(View).ToList());

    public object Get(Guid id) => Locked(() => View(Find(id)));

    /// <summary>The owner of a site, or null where there is no such site.</summary>
    public string? OwnerOf(Guid id) => Locked(() => _sites.GetValueOrDefault(id)?.OwnerRef);

    public object? SetTarget(Guid id, TargetBody target) => Locked<object?>(() =>
    {
        var site = Find(id);
        if (_sites.Values.Any(other => other != site && other.Target?.Domain == target.Domain))
        {
            throw new Refusal(409, "HOSTING_TARGET_SHARED_CONFLICT");
        }

        site.Target = target;
        return null;
    });

    public object? Prepare(Guid id, string environment, PrepareBody body) => Locked<object?>(() =>
    {
        var site = Find(id);
        if (site.Target is null)
        {
            throw new Refusal(409, "TARGET_NOT_SET_CONFLICT");
        }

        if (string.IsNullOrEmpty(body.DatabaseName) || string.IsNullOrEmpty(body.DatabasePassword))
        {
            throw new Refusal(422, "PREPARE_VALIDATION_FAILED");
        }

        Environment(site, environment).Prepared = true;
        return null;
    });

    public object IssuePreviewLink(Guid id) => Locked(() =>
    {
        var site = Find(id);
        if (site.Target?.PreviewDomain is not { Length: > 0 } domain)
        {
            throw new Refusal(409, "PREVIEW_NOT_CONFIGURED_CONFLICT");
        }

        var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        return new PreviewLinkView($"https://{domain}/#token={token}", time.GetUtcNow() + LinkLife);
    });

    public object? SetFrameOrigin(Guid id, string origin) => Locked<object?>(() =>
    {
        Find(id).FrameOrigin = origin;
        return null;
    });

    public object Versions(Guid id, int page, int pageSize) => Locked(() =>
    {
        var versions = Find(id).Versions;
        var items = versions.AsEnumerable().Reverse().Skip((page - 1) * pageSize).Take(pageSize).Select(View).ToList();
        return new PageView<VersionView>(items, page, pageSize, versions.Count);
    });

    public object ByRelease(Guid id, string releaseId) => Locked(() =>
        View(Find(id).Versions.FirstOrDefault(version => version.ReleaseId == releaseId)
             ?? throw new Refusal(404, "VERSION_NOT_FOUND")));

    public object Elements(Guid id, int number) => Locked(() =>
        Version(Find(id), number).Elements.Values.ToList());

    public object? SetScope(Guid id, int baseVersion, IReadOnlyList<string> paths) => Locked<object?>(() =>
    {
        var site = Find(id);
        if (site.Versions.Count == 0 || baseVersion != site.Versions[^1].Number)
        {
            throw new Refusal(409, "EDIT_SCOPE_BASE_MOVED_CONFLICT");
        }

        if (paths.Count == 0 || !paths.All(site.Versions[^1].Elements.ContainsKey))
        {
            throw new Refusal(422, "EDIT_SCOPE_VALIDATION_FAILED");
        }

        site.Scope = [.. paths];
        return null;
    });

    public object? ClearScope(Guid id) => Locked<object?>(() =>
    {
        Find(id).Scope = null;
        return null;
    });

    /// <summary>
    /// A new version of the site: the newest version's elements, with those the edit scope names
    /// (all, without a scope) set from the request. It is a draft until it is checked.
    /// </summary>
    public int Commit(Guid id, string message, string locale) => Locked(() =>
    {
        var site = Find(id);
        var elements = site.Versions.Count > 0
            ? new Dictionary<string, ElementView>(site.Versions[^1].Elements)
            : new Dictionary<string, ElementView>
            {
                ["page.title"] = new("page.title", "Heading", null, new Dictionary<string, string>()),
                ["page.text"] = new("page.text", "Text", null, new Dictionary<string, string>()),
                ["page.image"] = new("page.image", "Image", "/media/page.jpg", new Dictionary<string, string>()),
            };
        foreach (var element in elements.Values.Where(element => site.Scope?.Contains(element.Id) ?? true).ToList())
        {
            var texts = new Dictionary<string, string>(element.Texts) { [locale] = message };
            elements[element.Id] = element with { Value = element.Kind == "Image" ? element.Value : message, Texts = texts };
        }

        var version = new SavedVersion(site.Versions.Count == 0 ? 1 : site.Versions[^1].Number + 1, message, time.GetUtcNow(), elements,
            site.Versions.Count > 0 ? site.Versions[^1].Elements : null, site.Scope);
        site.Versions.Add(version);
        return version.Number;
    });

    /// <summary>
    /// Runs a version's checks: its text is present and bounded, it calls nothing forbidden, and under
    /// an edit scope nothing outside the scope changed.
    /// </summary>
    public bool Check(Guid id, int number) => Locked(() =>
    {
        var version = Version(Find(id), number);
        var texts = version.Elements.Values.Where(element => element.Kind != "Image").Select(element => element.Value ?? string.Empty).ToList();
        var checks = new List<(string Name, bool Ok)>
        {
            ("site-json", texts.All(text => text.Length is > 0 and <= 2000)),
            ("forbidden-calls", !texts.Any(text => text.Contains("<script", StringComparison.OrdinalIgnoreCase))),
        };
        if (version.Scope is { } scope && version.Base is { } before)
        {
            checks.Add(("scoped-edit", version.Elements.All(pair => scope.Contains(pair.Key) || before.GetValueOrDefault(pair.Key) == pair.Value)));
        }

        var passed = checks.All(check => check.Ok);
        version.Status = passed ? "Checked" : "Failed";
        version.CheckReport = JsonSerializer.SerializeToElement(
            new { checks = checks.Select(check => new { name = check.Name, ok = check.Ok }) }, JsonSerializerOptions.Web);
        return passed;
    });

    public object DeployPreview(Guid id, int number) => Locked(() =>
    {
        var site = Find(id);
        var version = Version(site, number);
        if (version.Status is not ("Checked" or "Built"))
        {
            throw new Refusal(409, "VERSION_NOT_READY_CONFLICT");
        }

        return Deploy(site, Preview, version);
    });

    public object Publish(Guid id, int number) => Locked(() =>
    {
        var site = Find(id);
        var version = Version(site, number);
        if (Environment(site, Preview).History.LastOrDefault() != number)
        {
            throw new Refusal(409, "PUBLISH_PREVIEW_NOT_VERIFIED_CONFLICT");
        }

        return Deploy(site, Prod, version);
    });

    /// <summary>Puts an environment back on the version it held before the one expected to be there.</summary>
    public object Rollback(Guid id, string environment, int expectedVersion) => Locked(() =>
    {
        var site = Find(id);
        var history = Environment(site, environment).History;
        if (history.LastOrDefault() != expectedVersion)
        {
            throw new Refusal(409, "ROLLBACK_VERSION_MOVED_CONFLICT");
        }

        if (history.Count < 2)
        {
            throw new Refusal(409, "ROLLBACK_NO_PREVIOUS_CONFLICT");
        }

        history.RemoveAt(history.Count - 1);
        var deployment = new DeploymentView(Guid.NewGuid(), history[^1], "Succeeded");
        Environment(site, environment).Deployments.Add(deployment);
        return deployment;
    });

    public object LatestDeployment(Guid id, string environment) => Locked(() =>
        Environment(Find(id), environment).Deployments.LastOrDefault() ?? throw new Refusal(404, "DEPLOYMENT_NOT_FOUND"));

    public object? Remove(Guid id, int number) => Locked<object?>(() =>
    {
        var site = Find(id);
        var version = Version(site, number);
        // The newest version is what the next one builds on, and a version an environment held may be rolled back to.
        if (version == site.Versions[^1] || site.Environments.Values.Any(environment => environment.History.Contains(number)))
        {
            throw new Refusal(409, "VERSION_IN_USE_CONFLICT");
        }

        site.Versions.Remove(version);
        return null;
    });

    private static DeploymentView Deploy(Site site, string environment, SavedVersion version)
    {
        var target = Environment(site, environment);
        if (!target.Prepared)
        {
            throw new Refusal(409, "PREVIEW_NOT_CONFIGURED_CONFLICT");
        }

        version.ReleaseId ??= $"rel-{version.Number}-{Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4))}";
        version.Status = "Built";
        target.History.Add(version.Number);
        var deployment = new DeploymentView(Guid.NewGuid(), version.Number, "Succeeded");
        target.Deployments.Add(deployment);
        return deployment;
    }

    private T Locked<T>(Func<T> action)
    {
        lock (_gate)
        {
            return action();
        }
    }

    private Site Find(Guid id) => _sites.GetValueOrDefault(id) ?? throw new Refusal(404, "SITE_NOT_FOUND");

    private static SavedVersion Version(Site site, int number) =>
        site.Versions.FirstOrDefault(version => version.Number == number) ?? throw new Refusal(404, "VERSION_NOT_FOUND");

    private static Env Environment(Site site, string name) =>
        name is Preview or Prod ? site.Environments[name] : throw new Refusal(404, "ENVIRONMENT_NOT_FOUND");

    private static string? Release(Site site, string environment) =>
        site.Environments[environment].History is [.., var number]
            ? site.Versions.FirstOrDefault(version => version.Number == number)?.ReleaseId
            : null;

    private static SiteView View(Site site) => new(
        site.Id, site.Slug, site.DisplayName, site.OwnerRef, "Active",
        site.Target is { } target ? new TargetView(target.Host, target.Port, target.User, target.Domain, target.PrivateKey.Length > 0, target.PreviewDomain) : null,
        site.Versions.Count > 0 ? site.Versions[^1].Number : 0, Release(site, Preview), Release(site, Prod), site.FrameOrigin);

    private static VersionView View(SavedVersion version) =>
        new(version.Number, version.Message, version.Status, version.ReleaseId, version.CreatedAt, version.CheckReport);

    private sealed class Site(Guid id, string slug, string displayName, string ownerRef)
    {
        public Guid Id { get; } = id;
        public string Slug { get; } = slug;
        public string DisplayName { get; } = displayName;
        public string OwnerRef { get; } = ownerRef;
        public TargetBody? Target { get; set; }
        public string? FrameOrigin { get; set; }
        public HashSet<string>? Scope { get; set; }
        public List<SavedVersion> Versions { get; } = [];
        public Dictionary<string, Env> Environments { get; } = new() { [Preview] = new(), [Prod] = new() };
    }

    /// <summary>One environment: whether it is prepared, the versions it held in turn, its deployments.</summary>
    private sealed class Env
    {
        public bool Prepared { get; set; }
        public List<int> History { get; } = [];
        public List<DeploymentView> Deployments { get; } = [];
    }

    private sealed class SavedVersion(
        int number, string message, DateTimeOffset createdAt, Dictionary<string, ElementView> elements,
        IReadOnlyDictionary<string, ElementView>? @base, IReadOnlySet<string>? scope)
    {
        public int Number { get; } = number;
        public string Message { get; } = message;
        public DateTimeOffset CreatedAt { get; } = createdAt;
        public Dictionary<string, ElementView> Elements { get; } = elements;
        public IReadOnlyDictionary<string, ElementView>? Base { get; } = @base;
        public IReadOnlySet<string>? Scope { get; } = scope is null ? null : new HashSet<string>(scope);
        public string Status { get; set; } = "Draft";
        public string? ReleaseId { get; set; }
        public JsonElement? CheckReport { get; set; }
    }
}
