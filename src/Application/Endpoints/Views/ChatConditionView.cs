/*
 * Generic record that pairs a route and a field name with a list of accepted values;
 * ChatResultActionView uses it with strings for Until and integers for VisibleWhen.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record ChatConditionView<TValue>(
    ChatRouteView Route,
    string Field,
    IReadOnlyList<TValue> EqualsAny);
