// Stands in for the panel's plugin SDK (Hostpanel.Sdk.Plugins.Lifecycle), which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Lifecycle;

/// <summary>A plugin the panel asks for its status.</summary>
public interface IPluginStatus
{
    Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
}

public sealed record PluginStatusReport(PluginHealth Health, string? Detail);
