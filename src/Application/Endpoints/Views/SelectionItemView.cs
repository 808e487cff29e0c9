/*
 * Immutable record pairing an Id string with a Label string; SelectionView lists these items.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record SelectionItemView(string Id, string Label);
