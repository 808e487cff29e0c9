using Hostpanel.Sdk.Plugins.Endpoints;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The outcome of reading a host: a plan, or the reply that ends the request.</summary>
/// <param name="Plan">The plan; null when the host cannot take a site.</param>
/// <param name="Problem">The reply to send; null on success.</param>
internal sealed record HostingRead(HostingPlan? Plan, PluginReply? Problem)
{
    /// <summary>Builds a read from a plan.</summary>
    /// <param name="plan">The plan.</param>
    /// <returns>The read.</returns>
    public static HostingRead Offered(HostingPlan plan) => new(plan, null);

    /// <summary>Builds a refusal that ends the request with its problem.</summary>
    /// <param name="problem">The reply to send.</param>
    /// <returns>The read.</returns>
    public static HostingRead Refused(PluginReply problem) => new(null, problem);
}
