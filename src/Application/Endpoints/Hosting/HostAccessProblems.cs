using System.Net;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.Sites.Application;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;

/// <summary>
///     The single mapping from a <see cref="PluginHostAccessFailure"/> to the problem that names it — used wherever a host
///     is chosen, so the picker and a create refusing the same host present the same problem.
/// </summary>
internal static class HostAccessProblems
{
    /// <summary>
    ///     The problem that names <paramref name="failure"/>.
    /// </summary>
    public static PluginReply Reply(RouteContext route, PluginHostAccessFailure failure)
    {
        // Only ServerOffline answers 503; NotFound answers 404 and every other failure 409. Any
        // failure not listed, including values added to the enum later, falls to create.noHosting,
        // the same problem HostingChecks gives for a service with no hosting.
        return failure switch
        {
            PluginHostAccessFailure.NotAllowed    => route.Problem(HttpStatusCode.Conflict , problem: "create.hostNotAllowed"),
            PluginHostAccessFailure.NotFound      => route.Problem(HttpStatusCode.NotFound , problem: "create.hostNotFound"),
            PluginHostAccessFailure.Unavailable   => route.Problem(HttpStatusCode.Conflict , problem: "create.hostUnavailable"),
            PluginHostAccessFailure.LimitReached  => route.Problem(HttpStatusCode.Conflict , problem: "create.hostLimitReached"),
            PluginHostAccessFailure.ServerOffline => route.Problem(HttpStatusCode.ServiceUnavailable, problem: "create.hostServerUnavailable"),
            PluginHostAccessFailure.Inactive      => route.Problem(HttpStatusCode.Conflict , problem: "create.hostInvalid"),
            PluginHostAccessFailure.ActionBlocked => route.Problem(HttpStatusCode.Conflict , problem: "create.hostConflict"),
            _                                     => route.Problem(HttpStatusCode.Conflict , problem: "create.noHosting"),
        };
    }
}
