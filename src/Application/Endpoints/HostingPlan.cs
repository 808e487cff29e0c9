using Hostpanel.Sdk.Plugins.Host;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>What a create needs from a host that can take a site.</summary>
/// <param name="Host">The host account's hosting port.</param>
/// <param name="PhpVersion">The newest offered PHP version, as the host names it.</param>
internal sealed record HostingPlan(IPluginHostHostingApi Host, string PhpVersion);
