/*
 * Turns a refusal to let a host take a site into a problem reply, pairing each failure with an
 * HTTP status and a message key under "create.".
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Endpoints;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The one wording for a host that cannot take a site.</summary>
internal static class HostAccessProblems
{
    /// <summary>The problem reply that refusal earns.</summary>
    public static PluginReply Reply(RouteContext route, PluginHostAccessFailure failure)
    {
        // NotFound earns 404 and ServerUnavailable 503, and every other named failure earns 409
        // with its own key. Any value not listed falls back to 409 with "create.noHosting", the
        // same key HostingChecks returns for a host without hosting.
        return failure switch
        {
            PluginHostAccessFailure.NotAllowed => route.Problem(HttpStatusCode.Conflict, "create.hostNotAllowed"),
            PluginHostAccessFailure.NotFound => route.Problem(HttpStatusCode.NotFound, "create.hostNotFound"),
            PluginHostAccessFailure.Unavailable => route.Problem(HttpStatusCode.Conflict, "create.hostUnavailable"),
            PluginHostAccessFailure.LimitReached => route.Problem(HttpStatusCode.Conflict, "create.hostLimitReached"),
            PluginHostAccessFailure.ServerUnavailable => route.Problem(HttpStatusCode.ServiceUnavailable, "create.hostServerUnavailable"),
            PluginHostAccessFailure.Invalid => route.Problem(HttpStatusCode.Conflict, "create.hostInvalid"),
            PluginHostAccessFailure.Conflict => route.Problem(HttpStatusCode.Conflict, "create.hostConflict"),
            _ => route.Problem(HttpStatusCode.Conflict, "create.noHosting"),
        };
    }
}
