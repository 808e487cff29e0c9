/*
 * Immutable record of three text fields describing one product row.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record AdminProductView(
    string Product,
    string Purpose,
    string StartCredits
);
