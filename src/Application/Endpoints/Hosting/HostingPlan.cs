using Hostpanel.Sdk.Plugins.Host;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;

/// <summary>
///     A service able to receive a site: its hosting actions and the highest PHP version the host offers at the floor.
/// </summary>
internal sealed record HostingPlan(IPluginHostHostingApi Host, string PhpVersion);
