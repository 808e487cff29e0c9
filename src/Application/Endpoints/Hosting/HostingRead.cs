using Hostpanel.Sdk.Plugins.Endpoints;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;

/// <summary>
///     A service's hosting, or the reason it cannot receive a site: the refusal an create would make for it.
/// </summary>
internal sealed record HostingRead(HostingPlan? Plan, PluginReply? Problem)
{
    /// <summary>
    ///     Hosting that receives a site.
    /// </summary>
    public static HostingRead Offered(HostingPlan plan) => new(plan, null);

    /// <summary>
    ///     The reason a site cannot be received — the problem an create would refuse with.
    /// </summary>
    public static HostingRead Refused(PluginReply problem) => new(null, problem);
}
