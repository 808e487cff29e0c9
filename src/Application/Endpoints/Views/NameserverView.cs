/*
 * Immutable record carrying one Name string; NoSiteView holds a read-only list of these entries.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record NameserverView(string Name);
