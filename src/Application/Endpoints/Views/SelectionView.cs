/*
 * Immutable record holding a read-only list of SelectionItemView entries; equality compares the
 * list reference.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record SelectionView(IReadOnlyList<SelectionItemView> Items);
