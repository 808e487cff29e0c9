// Stands in for the panel's plugin SDK (Hostpanel.Sdk.Plugins.Enums), which no registry serves:
// only the members the plugin names.
namespace Hostpanel.Sdk.Plugins.Enums;

public enum PluginArea
{
    Client,
    Admin,
}

public enum PluginRouteMethod
{
    Get,
    Post,
}

public enum PluginHealth
{
    Connected,
    Unconfigured,
    Error,
}

public enum PluginServiceStatus
{
    Active,
    Suspended,
}

public enum PluginHostAccessFailure
{
    NotAllowed,
    NotFound,
    Unavailable,
    LimitReached,
    ServerOffline,
    Inactive,
    ActionBlocked,
    PlanNotFound,
    PlanMismatch,
}
