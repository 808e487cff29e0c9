namespace Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;

using System.Text.Json;

/// <summary>An in-flight chat turn: the upstream frame stream plus its eventual outcome.</summary>
internal sealed record ChatTurn(IAsyncEnumerable<SseFrame> Frames, ChatFailure Failure);

/// <summary>One framed <c>event</c>/<c>data</c> entry from the upstream SSE stream.</summary>
internal sealed record SseFrame(string Event, JsonElement Data);
