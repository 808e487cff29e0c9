namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>Every route template this module mounts, the one place its path is written down.</summary>
internal static class RouteTemplates
{
    /// <summary>The site on the account's service, bare.</summary>
    public const string Site = "/services/{serviceId}/site";

    /// <summary>The versions the service has saved.</summary>
    public const string SiteVersions = "/services/{serviceId}/site/versions";

    /// <summary>The preview-link action on the site.</summary>
    public const string SitePreviewLink = "/services/{serviceId}/site/preview-link";

    /// <summary>The publish action on the site.</summary>
    public const string SitePublish = "/services/{serviceId}/site/publish";

    /// <summary>The credits the site's builder has left.</summary>
    public const string SiteCredits = "/services/{serviceId}/site/credits";

    /// <summary>The chat the service's builder stands behind.</summary>
    public const string Chat = "/services/{serviceId}/site/chat";

    /// <summary>The chat's reset.</summary>
    public const string ChatReset = "/services/{serviceId}/site/chat/reset";

    /// <summary>The state the chat's builder works on.</summary>
    public const string ChatStatus = "/services/{serviceId}/site/chat/status";

    /// <summary>The state the builder's result action starts an action and then checks, and starts over from.</summary>
    public const string SiteState = "/services/{serviceId}/site/state";

    /// <summary>The builder's result-card action that puts the version before the one change back onto preview.</summary>
    public const string SiteUndo = "/services/{serviceId}/site/undo";

    /// <summary>The credits under the account's new-service section.</summary>
    public const string DashboardCredits = "/credits";

    /// <summary>The admin's overview of the panel-wide state.</summary>
    public const string AdminOverview = "/overview";

    /// <summary>The admin's read of one service.</summary>
    public const string AdminService = "/services/{serviceId}";
}
