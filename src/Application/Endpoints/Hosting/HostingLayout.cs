namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;

/// <summary>
///     Where a deploy lands on the host and what names its database and its key — one place, so the worker and the agent
///     that carries out what it decides cannot drift on a single path.
/// </summary>
internal static class HostingLayout
{
    /// <summary>
    ///     The root a site's directory is provisioned onto — the web server's document root — relative to the cPanel home,
    ///     which is what the Fileman endpoint takes.
    /// </summary>
    public const string LiveRoot = "sites/live/current/public";

    /// <summary>
    ///     The root a preview's directory is provisioned onto, relative to the cPanel home.
    /// </summary>
    public const string PreviewRoot = "sites/preview/current/public";

    /// <summary>
    ///     Matches a database kind as the Sites API names one: a single short word that opens with a letter, so it fits the
    ///     cPanel account prefix in front of it within MySQL's sixty-four characters.
    /// </summary>
    public const string DatabaseLabelPattern = @"^[a-z][a-z0-9]{0,14}$";

    /// <summary>
    ///     The database kind a live site's database carries.
    /// </summary>
    public const string LiveDatabaseLabel = "live";

    /// <summary>
    ///     The database kind a preview carries.
    /// </summary>
    public const string PreviewDatabaseLabel = "preview";

    /// <summary>
    ///     The label the deploy key is registered under, and the suffix its preview userkey takes — one word both sides
    ///     recognise.
    /// </summary>
    public const string KeyLabel = "AI site deploy";

    /// <summary>
    ///     The host every preview is carved under. A preview is a separate domain, so its files, its key and its database
    ///     are separate from the live site's. Created once when it is first wanted, then enabled and disabled.
    /// </summary>
    public static string PreviewDomain(string domain) => PreviewPrefix + domain;

    /// <summary>
    /// The trailing dot makes the preview a subdomain: "shop.test" becomes "preview.shop.test". The
    /// domain is used as given, with no trimming or case change. A domain that already carries the
    /// prefix gets it twice, as in "preview.preview.shop.test".
    /// </summary>
    private const string PreviewPrefix = "preview.";
}
