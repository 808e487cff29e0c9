// Stands in for the hosting panel's parts a plugin is handed: its store, and its host API over the
// signed-in client's services listed in a data file, in memory for the life of the process.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Store;

namespace Stubs.Panel;

/// <summary>The data file: the signed-in client, their services and the catalog's product names.</summary>
public sealed record PanelData(string ClientRef, string Language, IReadOnlyList<PanelService> Services, IReadOnlyList<PluginProduct> Products)
{
    public static PanelData Read(string path) =>
        JsonSerializer.Deserialize<PanelData>(File.ReadAllText(path), PanelSession.Json)
        ?? throw new InvalidDataException($"{path} holds no panel data.");
}

/// <summary>One service of the client, with its hosting capabilities, or none where it has no hosting.</summary>
public sealed record PanelService(int Id, int ProductId, PluginServiceStatus Status, string? Domain, PluginHostingCapabilities? Hosting);

public sealed class MemoryStore : IPluginStore
{
    private readonly ConcurrentDictionary<string, string> _values = new();

    public Task<string?> GetAsync(string key, CancellationToken ct) => Task.FromResult(_values.GetValueOrDefault(key));

    public Task SetAsync(string key, string json, CancellationToken ct)
    {
        _values[key] = json;
        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key, CancellationToken ct)
    {
        _values.TryRemove(key, out _);
        return Task.CompletedTask;
    }
}

/// <summary>
/// The host API: SSH access issues a real generated key pair and revokes it; websites and databases
/// are made and removed per service, a database's password given only when it is made.
/// </summary>
public class PanelHostApi(PanelData data) : IPluginHostApi, IPluginHostHostingApi, IPluginHostCatalogApi
{
    private const int SshPort = 22;
    private const int DatabasePort = 3306;

    private readonly ConcurrentDictionary<Guid, int> _keys = new();
    private readonly ConcurrentDictionary<(int Service, string Domain), PluginWebsite> _websites = new();
    private readonly ConcurrentDictionary<(int Service, string Id), PluginDatabase> _databases = new();

    /// <summary>The SSH keys issued and not revoked, by key id.</summary>
    public IReadOnlyCollection<Guid> Keys => _keys.Keys.ToList();

    /// <summary>The databases that stand, by service and id.</summary>
    public IReadOnlyCollection<(int Service, string Id)> Databases => _databases.Keys.ToList();

    public Task<IReadOnlyList<PluginClientService>> ListServicesAsync(CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<PluginClientService>>(
            data.Services.Select(service => new PluginClientService(service.Id, service.ProductId, service.Status, service.Domain)).ToList());

    public virtual Task<PluginSshAccess> IssueSshAccessAsync(int serviceId, string label, CancellationToken ct)
    {
        var service = Hosted(serviceId);
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var id = Guid.NewGuid();
        _keys[id] = serviceId;
        return Task.FromResult(new PluginSshAccess(id, "ssh." + service.Domain, SshPort, User(serviceId), key.ExportPkcs8PrivateKeyPem()));
    }

    /// <summary>Revoking a key already gone changes nothing.</summary>
    public Task RevokeSshAccessAsync(int serviceId, Guid keyId, CancellationToken ct)
    {
        Hosted(serviceId);
        _keys.TryRemove(keyId, out _);
        return Task.CompletedTask;
    }

    public Task<PluginHostingCapabilities> GetHostingCapabilitiesAsync(int serviceId, CancellationToken ct) =>
        Task.FromResult(Hosted(serviceId).Hosting!);

    public Task<PluginWebsite> EnsureWebsiteAsync(int serviceId, PluginWebsiteSpec spec, CancellationToken ct)
    {
        Hosted(serviceId);
        return Task.FromResult(_websites.GetOrAdd((serviceId, spec.Domain),
            _ => new PluginWebsite(spec.Domain, $"/opt/cpanel/{spec.PhpVersion}/root/usr/bin/php")));
    }

    public virtual Task<PluginDatabase> EnsureDatabaseAsync(int serviceId, string label, CancellationToken ct)
    {
        Hosted(serviceId);
        var id = $"{User(serviceId)}_{label}";
        var made = false;
        var database = _databases.GetOrAdd((serviceId, id), _ =>
        {
            made = true;
            return new PluginDatabase(id, "localhost", DatabasePort, id, id, null);
        });
        return Task.FromResult(made ? database with { Password = Convert.ToBase64String(RandomNumberGenerator.GetBytes(18)) } : database);
    }

    public Task RemoveDatabaseAsync(int serviceId, string databaseId, CancellationToken ct)
    {
        Hosted(serviceId);
        _databases.TryRemove((serviceId, databaseId), out _);
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<PluginProduct>> GetProductsAsync(IReadOnlyCollection<int> ids, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<PluginProduct>>(data.Products.Where(product => ids.Contains(product.Id)).ToList());

    /// <summary>A service of the client that has hosting; another client's is not found, one without hosting has no plan.</summary>
    private PanelService Hosted(int serviceId)
    {
        var service = data.Services.FirstOrDefault(service => service.Id == serviceId)
                      ?? throw new PluginHostAccessException(PluginHostAccessFailure.NotFound);
        return service.Hosting is null ? throw new PluginHostAccessException(PluginHostAccessFailure.PlanNotFound) : service;
    }

    private static string User(int serviceId) => $"site{serviceId}";
}
