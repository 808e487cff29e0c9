// Stands in for the panel's plugin SDK (Hostpanel.Sdk.Plugins.Store), which no registry serves.
namespace Hostpanel.Sdk.Plugins.Store;

/// <summary>The panel's key-value store of a plugin's JSON texts.</summary>
public interface IPluginStore
{
    Task<string?> GetAsync(string key, CancellationToken ct);

    Task SetAsync(string key, string json, CancellationToken ct);

    Task RemoveAsync(string key, CancellationToken ct);
}
