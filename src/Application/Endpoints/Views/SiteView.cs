namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>What the site page and the widget show: the site, its state, the wording of it.</summary>
internal sealed record SiteView(
    bool HasSite,
    string Status,
    string StatusText,
    string Name,
    string ProdUrl,
    string Domain,
    IReadOnlyList<NameserverView> Nameservers,
    int LastVersion,
    bool LivePreview,
    bool LiveProd,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Message);
