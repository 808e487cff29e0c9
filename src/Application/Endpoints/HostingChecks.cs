/*
 * Decides whether the route's host can take a site, and returns either a plan with the host's
 * hosting port and PHP version or the refusal reply. The checks run in order: the port must exist,
 * then the capabilities, then an allowed PHP version.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>Reading the host a create or an adoption depends on.</summary>
internal static class HostingChecks
{
    /// <summary>The host's capabilities, or the reply a host without them earns.</summary>
    public static async Task<HostingRead> ReadAsync(
        RouteContext route,
        CancellationToken ct)
    {
        if (route.Call.Host is not IPluginHostHostingApi host)
        {
            return HostingRead.Refused(route.Problem(HttpStatusCode.Conflict, "create.noHosting"));
        }

        var ability = await host.GetHostingCapabilitiesAsync(route.ServiceId, ct);
        // SSH, websites and databases are all required, and lacking any one earns the same reply
        // as a missing port.
        if (!ability.Ssh || !ability.Websites || !ability.Databases)
        {
            return HostingRead.Refused(route.Problem(HttpStatusCode.Conflict, "create.noHosting"));
        }

        // For example, offered "8.2", "8.3" and "8.4" yield "8.4", while only "8.1" yields null
        // and "create.noPhp" with the minimum as its argument.
        var php = PhpVersions.Highest(ability.PhpVersions);
        return php is not null
            ? HostingRead.Offered(new(host, php))
            : HostingRead.Refused(route.Problem(HttpStatusCode.Conflict, "create.noPhp", PhpVersions.MinimumText));
    }
}
