// Stands in for the panel's plugin SDK (Hostpanel.Sdk.Plugins.Host), which no registry serves:
// only the types and members the plugin uses, holding values and nothing more.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Host;

/// <summary>The panel's API for the signed-in client's services.</summary>
public interface IPluginHostApi
{
    Task<IReadOnlyList<PluginClientService>> ListServicesAsync(CancellationToken ct);

    Task<PluginSshAccess> IssueSshAccessAsync(int serviceId, string label, CancellationToken ct);

    Task RevokeSshAccessAsync(int serviceId, Guid keyId, CancellationToken ct);
}

/// <summary>The panel's hosting actions on a service.</summary>
public interface IPluginHostHostingApi
{
    Task<PluginHostingCapabilities> GetHostingCapabilitiesAsync(int serviceId, CancellationToken ct);

    Task<PluginWebsite> EnsureWebsiteAsync(int serviceId, PluginWebsiteSpec spec, CancellationToken ct);

    Task<PluginDatabase> EnsureDatabaseAsync(int serviceId, string label, CancellationToken ct);

    Task RemoveDatabaseAsync(int serviceId, string databaseId, CancellationToken ct);
}

/// <summary>The panel's product catalog.</summary>
public interface IPluginHostCatalogApi
{
    Task<IReadOnlyList<PluginProduct>> GetProductsAsync(IReadOnlyCollection<int> ids, CancellationToken ct);
}

public sealed record PluginClientService(int Id, int ProductId, PluginServiceStatus Status, string? Domain);

public sealed record PluginProduct(int Id, string Name);

public sealed record PluginSshAccess(Guid KeyId, string Host, int Port, string Username, string PrivateKey);

public sealed record PluginHostingCapabilities(bool Ssh, bool Websites, bool Databases, IReadOnlyList<string> PhpVersions);

public sealed record PluginWebsiteSpec(string Domain, string DocumentRoot, string PhpVersion, bool Https);

public sealed record PluginWebsite(string Domain, string PhpCliPath);

/// <summary>A database; its password is given only when it is created.</summary>
public sealed record PluginDatabase(string Id, string Host, int Port, string Name, string Username, string? Password);

/// <summary>The panel refused a hosting action.</summary>
public sealed class PluginHostAccessException(PluginHostAccessFailure failure)
    : Exception($"The host refused the access: {failure}.")
{
    public PluginHostAccessFailure Failure { get; } = failure;
}
