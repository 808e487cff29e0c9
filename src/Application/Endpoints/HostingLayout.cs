namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>Where a site's copies live in the shared account.</summary>
internal static class HostingLayout
{
    /// <summary>The copy visitors reach, relative to the account root.</summary>
    public const string LiveRoot = "sites/live/current/public";

    /// <summary>The copy a preview link reaches, relative to the account root.</summary>
    public const string PreviewRoot = "sites/preview/current/public";

    /// <summary>The live database's label.</summary>
    public const string LiveDatabaseLabel = "AI site live";

    /// <summary>The preview database's label, beside the live one's.</summary>
    public const string PreviewDatabaseLabel = "AI site preview";

    /// <summary>The deploy key's label.</summary>
    public const string KeyLabel = "AI site deploy";

    /// <summary>What a site's preview address answers to beside its own domain.</summary>
    private const string PreviewPrefix = "preview.";

    /// <summary>The address a site's preview link opens.</summary>
    public static string PreviewDomain(string domain) => PreviewPrefix + domain;
}
