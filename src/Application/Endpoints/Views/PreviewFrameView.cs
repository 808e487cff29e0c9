/*
 * Immutable record carrying a single Url string; equality compares that string alone.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record PreviewFrameView(string Url);
