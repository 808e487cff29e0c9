// Stands in for the panel's plugin SDK (Hostpanel.Sdk.Plugins.Endpoints), which no registry serves:
// only the types and members the plugin uses, holding values and nothing more.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Store;

namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A plugin that serves routes.</summary>
public interface IPluginEndpoints
{
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}

/// <summary>Who made a call: the signed-in client, where there is one.</summary>
public sealed record PluginCaller(string? ClientRef);

/// <summary>One route call the panel hands a plugin, with the panel's parts for that caller.</summary>
public sealed record PluginCall(
    PluginArea Area,
    PluginRouteMethod Method,
    string Route,
    string Language,
    PluginCaller Caller,
    IPluginHostApi Host,
    IPluginStore Store,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Query,
    IReadOnlyDictionary<string, string> RouteValues,
    ReadOnlyMemory<byte> Body,
    string? ContentType);

/// <summary>What a plugin answers: a problem, a JSON value, or a stream of events.</summary>
public sealed record PluginReply(int Status, string? Code, string? Text, object? Value, IAsyncEnumerable<PluginEvent>? Events)
{
    public static PluginReply Problem(int status, string code, string text) => new(status, code, text, null, null);

    public static PluginReply Json(object value, int status) => new(status, null, null, value, null);

    public static PluginReply Stream(IAsyncEnumerable<PluginEvent> events) => new(200, null, null, null, events);
}

/// <summary>One event of a streamed reply: its type and its JSON value.</summary>
public sealed record PluginEvent(string Type, object Value)
{
    public static PluginEvent FromJson(object value, string type) => new(type, value);
}
