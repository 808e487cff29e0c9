using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;

/// <summary>
/// Whether the panel binds the service to a hosting integration that accepts hosting access.
/// </summary>
internal static class SiteServiceBinding
{
    /// <summary>
    /// Reports only whether the host accepts the capabilities call for this service; the
    /// capabilities themselves are not used.
    /// </summary>
    public static async Task<bool> IsBoundAsync(IPluginHostApi host, int serviceId, CancellationToken ct)
    {
        // A host without the hosting API can never bind a service.
        if (host is not IPluginHostHostingApi hosting)
        {
            return false;
        }

        try
        {
            // Any answer at all, even an empty one, means the service is bound.
            await hosting.GetHostingCapabilitiesAsync(serviceId, ct);
            return true;
        }
        catch (PluginHostAccessException ex) when (ex.Failure is PluginHostAccessFailure.PlanNotFound or PluginHostAccessFailure.PlanMismatch)
        {
            // The panel runs no hosting integration for this service, or it belongs to another plan.
            return false;
        }
        catch (PluginHostAccessException)
        {
            // Any other refusal still means the service is bound.
            return true;
        }
    }
}
