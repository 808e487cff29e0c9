namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The statuses the build engine reports, the same spelling everywhere one is read or written.</summary>
internal static class SiteStatuses
{
    /// <summary>The unique status the upstream uses for a running site.</summary>
    public const string Active = "Active";

    /// <summary>No status, as the upstream reports one when nothing has been saved.</summary>
    public const string None = "none";

    /// <summary>The site is still being set up.</summary>
    public const string SettingUp = "settingUp";

    /// <summary>The service is not bound to a site.</summary>
    public const string Unbound = "unbound";

    /// <summary>Nothing has happened toward the publish that was asked for.</summary>
    public const string PublishNone = "none";

    /// <summary>A publish was asked for and the upstream has not answered.</summary>
    public const string PublishRunning = "running";

    /// <summary>The publish asked for went through.</summary>
    public const string PublishDone = "done";

    /// <summary>The publish asked for did not go through, and the site stays where it was.</summary>
    public const string PublishFailed = "failed";
}
