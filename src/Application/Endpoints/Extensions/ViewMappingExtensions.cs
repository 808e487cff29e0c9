/*
 * Converts domain records for sites, versions, credits and nameservers into the view records sent
 * by the browser-facing endpoints, as stateless extension methods; the credits view takes its
 * balance from WholeAvailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Domain;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Extensions;

/// <summary>
/// Domain → wire-view conversions for the browser-facing endpoints.
/// </summary>
internal static class ViewMappingExtensions
{
    public static SiteView ToView(this SiteInfo site, string statusText, string prodUrl, IReadOnlyList<NameserverView> nameservers, string message)
    {
        // The two live flags are true when a preview or production release exists, and the domain
        // is null when the site has no production entry.
        return new SiteView(
            true, site.Status, statusText, site.DisplayName, prodUrl, site.Prod?.Domain,
            nameservers, site.LastVersionNumber, site.LivePreviewRelease is not null,
            site.LiveProdRelease is not null, message);
    }

    public static VersionView ToView(this VersionInfo version, string status, string checks)
    {
        return new VersionView(version.Number, version.Message, status, version.CreatedAt, checks);
    }

    public static AdminVersionView ToAdminView(this VersionInfo version, string status)
    {
        return new AdminVersionView(version.Number, status, version.CreatedAt);
    }

    public static CreditsView ToView(this CreditsInfo credits)
    {
        return new CreditsView(credits.WholeAvailable(), credits.Paused);
    }

    /// <summary>
    /// The balance in whole credits, floored. Floored at zero.
    /// </summary>
    public static decimal WholeAvailable(this CreditsInfo credits)
    {
        // Flooring comes before clamping: 12.7 gives 12, and -3.2 floors to -4, then is raised to
        // 0.
        return Math.Max(0m, Math.Floor(credits.Available));
    }

    public static IReadOnlyList<NameserverView> ToViews(this IEnumerable<string> nameservers)
    {
        // ToList builds the list at once, so the nameserver sequence is enumerated a single time.
        return nameservers.Select(server => new NameserverView(server)).ToList();
    }
}
