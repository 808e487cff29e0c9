/*
 * Immutable record pairing a decimal Available amount with a Paused flag; equality compares both
 * values.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record CreditsView(decimal Available, bool Paused);
