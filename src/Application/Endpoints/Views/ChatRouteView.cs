/*
 * Record pairing a method string with a path; ChatResultActionView and ChatConditionView both use
 * it as their route.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record ChatRouteView(string Method, string Path);
