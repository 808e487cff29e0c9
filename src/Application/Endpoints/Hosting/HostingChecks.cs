using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Host;
using Renrelia.Hostpanel.Plugins.Sites.Application;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;

/// <summary>
///     Reads a service's hosting and refuses what the rest of an create depends on, once, in one place.
/// </summary>
internal static class HostingChecks
{
    /// <summary>
    ///     The service's hosting, or the reason its deploy is refused: no hosting (the port is absent or the service's plan
    ///     carries no hosting), or no PHP at the floor. Every Sites operation reads the service's hosting through here, so
    ///     the refusals are one set wherever the deploy begins.
    /// </summary>
    public static async Task<HostingRead> ReadAsync(RouteContext route, CancellationToken ct)
    {
        // A host that does not implement the hosting API is refused the same way as a plan without
        // hosting, so callers see one problem for both.
        var host = route.Call.Host as IPluginHostHostingApi;
        if (host == null)
        {
            return HostingRead.Refused(route.Problem(HttpStatusCode.Conflict, problem: "create.noHosting"));
        }

        var capabilities = await host.GetHostingCapabilitiesAsync(route.ServiceId, ct);
        // All three are required. A missing one is still reported as noHosting rather than as its
        // own problem.
        if (!capabilities.Ssh || !capabilities.Websites || !capabilities.Databases)
        {
            return HostingRead.Refused(route.Problem(HttpStatusCode.Conflict, problem: "create.noHosting"));
        }

        // PHP is checked last, so noPhp is only returned for hosting that otherwise qualifies. The
        // floor text goes out as the problem's argument.
        var php = PhpVersions.Highest(capabilities.PhpVersions);
        return php != null
            ? HostingRead.Offered(new HostingPlan(host, php))
            : HostingRead.Refused(route.Problem(HttpStatusCode.Conflict, problem: "create.noPhp", args: PhpVersions.MinimumText));
    }
}
