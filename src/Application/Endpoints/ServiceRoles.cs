using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>What `ServiceRoles.ReadAsync` found on the client's services: the service's snapshot,
/// and whether the client has an active one on the configured credits plan.</summary>
/// <param name="Prod">The reporting service's record, null when the client's list doesn't hold it.</param>
/// <param name="HasActiveCredits">Whether the client has an active service on the configured credits plan.</param>
internal sealed record ServiceSnapshot(PluginClientService? Prod, bool HasActiveCredits)
{
    /// <summary>Whether the service read for the reporting service reported it active.</summary>
    public bool ProdIsActive => Prod?.Status is PluginServiceStatus.Active;

    /// <summary>Neither the reporting service on record nor an active credits plan.</summary>
    public static ServiceSnapshot Unlisted { get; } = new(null, false);
}

/// <summary>Reads a scoped service's roles on its client's services — the reporting service on record,
/// and whether the client has an active service on the configured credits plan.</summary>
internal sealed class ServiceRoles(PluginSettings settings)
{
    /// <summary>Reads the client's services through the host API the scoped request holds.</summary>
    /// <param name="host">The host API the scoped request holds.</param>
    /// <param name="serviceId">The service id the reporting service reported.</param>
    /// <param name="ct">Cancels the read.</param>
    public async Task<ServiceSnapshot> ReadAsync(IPluginHostApi host, int serviceId, CancellationToken ct)
    {
        // Lists every service the client holds, because the credits plan can sit on a different
        // service than the scoped one.
        var services = await host.ListServicesAsync(ct);
        // A null Prod means the client's list doesn't hold this id; with duplicate ids the first
        // listed wins.
        var prod = services.FirstOrDefault(service => service.Id == serviceId);
        // A credits product on any status other than Active doesn't count.
        var hasActiveCredits = services.Any(service =>
            settings.CreditsProductIds.Contains(service.ProductId) && service.Status is PluginServiceStatus.Active);
        return new ServiceSnapshot(prod, hasActiveCredits);
    }
}
