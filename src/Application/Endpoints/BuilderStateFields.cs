namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The keys the client binds to when the builder's result action calls the state routes back.</summary>
internal static class BuilderStateFields
{
    /// <summary>Whether anything has been saved for the site yet.</summary>
    public const string CanPreview = "canPreview";

    /// <summary>Where the last publish got to, through <see cref="SiteStatuses"/>.Publish.</summary>
    public const string PublishState = "publishState";

    /// <summary>Where the last undo got to, through <see cref="SiteStatuses"/>.Publish.</summary>
    public const string PreviewState = "previewState";

    /// <summary>The version that publish was started for.</summary>
    public const string PublishVersion = "publishVersion";

    /// <summary>The version that undo was started for.</summary>
    public const string PreviewVersion = "previewVersion";
}
