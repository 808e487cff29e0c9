using Hostpanel.Sdk.Plugins.Endpoints;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>What a route yields after the scope resolves: a verified context to run the route on, or a
/// terminal reply — the scope's own refusal, or the one `RouteContext.ReadAsync` gives a service outside the plugin.</summary>
internal sealed record RouteRead(RouteContext? Context, PluginReply? Reply)
{
    /// <summary>True when the reply is the one `RouteContext.ReadAsync` gives a service outside the
    /// plugin rather than the scope's own.</summary>
    public bool OutsideSites { get; private init; }

    /// <summary>A verified scope, ready to run the route against.</summary>
    public static RouteRead Verified(RouteContext context) => new(context, null);

    /// <summary>The reply that ends the request, so the caller has to return the reply as-is rather than
    /// running the route's work on nothing.</summary>
    public static RouteRead Ended(PluginReply reply) => new(null, reply);

    /// <summary>The reply `RouteContext.ReadAsync` gives a service outside the plugin.</summary>
    public static RouteRead Outside(PluginReply reply) => new(null, reply) { OutsideSites = true };
}
