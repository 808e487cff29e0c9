using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;
using Renrelia.Hostpanel.Plugins.Sites.Domain;

namespace Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream;

/// <summary>
/// Reads a <c>text/event-stream</c> body into frames: <c>event:</c> names the frame, <c>data:</c>
/// lines join with a newline into its JSON, and a blank line ends it. Comments and other fields are
/// skipped. A stream quiet for longer than the idle bound, a line past
/// <see cref="UpstreamLimits.MaxStreamLineBytes"/> or a frame past
/// <see cref="UpstreamLimits.MaxStreamFrameChars"/> fails with its <see cref="UpstreamErrorCodes"/> code.
/// </summary>
internal static class SseReader
{
    /// <summary>The origin the reader's failures report.</summary>
    private const string Origin = "event-stream";

    /// <summary>The SSE name of a frame that names none.</summary>
    private const string DefaultEvent = "message";

    public static async IAsyncEnumerable<SseFrame> ReadAsync(
        Stream body, TimeSpan idle, TimeProvider time, [EnumeratorCancellation] CancellationToken ct)
    {
        var lines = new LineReader(body, idle, time);
        string? name = null;
        var data = new StringBuilder();
        var hasData = false;
        while (await lines.NextAsync(ct) is { } line)
        {
            if (line.Length == 0)
            {
                if (name is not null || hasData)
                {
                    yield return new SseFrame(name ?? DefaultEvent, hasData ? Parse(data.ToString()) : default);
                }

                name = null;
                data.Clear();
                hasData = false;
                continue;
            }

            // A line opening with a colon is a comment, which servers send to keep the stream open.
            if (line[0] == ':')
            {
                continue;
            }

            var colon = line.IndexOf(':');
            var field = colon < 0 ? line : line[..colon];
            var value = colon < 0 ? string.Empty : line[(colon + 1)..];
            value = value.StartsWith(' ') ? value[1..] : value;
            if (field == "event")
            {
                name = value;
            }
            else if (field == "data")
            {
                data.Append(hasData ? "\n" : string.Empty).Append(value);
                hasData = true;
                if (data.Length > UpstreamLimits.MaxStreamFrameChars)
                {
                    throw TooLarge();
                }
            }
        }

        // A frame the stream ends on before its blank line is incomplete, and is dropped.
    }

    private static JsonElement Parse(string data)
    {
        try
        {
            using var document = JsonDocument.Parse(data);
            return document.RootElement.Clone();
        }
        catch (JsonException ex)
        {
            throw new UpstreamException(Origin, UpstreamErrorCodes.MalformedResponse, 0, false, ex);
        }
    }

    private static UpstreamException TooLarge() => new(Origin, UpstreamErrorCodes.StreamFrameTooLarge, 0, false, null);

    /// <summary>Splits the body into UTF-8 lines, each bounded in bytes, each read bounded by the idle time.</summary>
    private sealed class LineReader(Stream body, TimeSpan idle, TimeProvider time)
    {
        private readonly byte[] _buffer = new byte[UpstreamLimits.ReadChunkBytes];
        private readonly MemoryStream _line = new();
        private int _start;
        private int _end;

        /// <summary>The next line without its line break, or null where the body ends.</summary>
        public async Task<string?> NextAsync(CancellationToken ct)
        {
            _line.SetLength(0);
            while (true)
            {
                if (_start == _end)
                {
                    _start = 0;
                    _end = await FillAsync(ct);
                    if (_end == 0)
                    {
                        return _line.Length > 0 ? Text() : null;
                    }
                }

                var newline = Array.IndexOf(_buffer, (byte)'\n', _start, _end - _start);
                var stop = newline < 0 ? _end : newline;
                if (_line.Length + (stop - _start) > UpstreamLimits.MaxStreamLineBytes)
                {
                    throw TooLarge();
                }

                _line.Write(_buffer, _start, stop - _start);
                if (newline < 0)
                {
                    _start = _end;
                    continue;
                }

                _start = newline + 1;
                return Text();
            }
        }

        private string Text()
        {
            var text = Encoding.UTF8.GetString(_line.GetBuffer(), 0, (int)_line.Length);
            return text.EndsWith('\r') ? text[..^1] : text;
        }

        private async Task<int> FillAsync(CancellationToken ct)
        {
            using var quiet = new CancellationTokenSource(idle, time);
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, quiet.Token);
            try
            {
                return await body.ReadAsync(_buffer, linked.Token);
            }
            catch (OperationCanceledException) when (quiet.IsCancellationRequested && !ct.IsCancellationRequested)
            {
                throw new UpstreamException(Origin, UpstreamErrorCodes.StreamIdle, 0, true, null);
            }
        }
    }
}
