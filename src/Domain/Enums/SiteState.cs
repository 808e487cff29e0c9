namespace Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;

/// <summary>
/// A site's lifecycle state as the backend reports it.
/// </summary>
internal enum SiteState
{
    /// <summary>
    /// The numbers come from the backend and are not contiguous. There is no 0 and no 3, so a
    /// member must never be renumbered.
    /// </summary>
    Creating = 1,
    Ready = 2,
    Targeted = 4,
    WebsitesReady = 5,
    LivePrepared = 6,
}
