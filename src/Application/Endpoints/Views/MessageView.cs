/*
 * Immutable record wrapping one Message string; two instances are equal when their strings match.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record MessageView(string Message);
