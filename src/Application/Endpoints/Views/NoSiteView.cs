/*
 * Immutable record combining a HasSite flag, nullable Status and StatusText, a NameserverView list
 * and a SetupPending flag.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record NoSiteView(
    bool HasSite,
    string? Status,
    string? StatusText,
    IReadOnlyList<NameserverView> Nameservers,
    bool SetupPending);
