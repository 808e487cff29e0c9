/*
 * Immutable record pairing a decimal Available amount with an integer Sites count, compared by
 * value.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record DashboardView(decimal Available, int Sites);
