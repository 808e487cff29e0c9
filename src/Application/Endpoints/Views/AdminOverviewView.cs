/*
 * Immutable record holding overview status, connection flag, problem and version text, a pack
 * count and product rows.
 */
using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record AdminOverviewView(
    string Status,
    bool Connected,
    string Problem,
    string Version,
    int CreditsPacks,
    IReadOnlyList<AdminProductView> Products
);
