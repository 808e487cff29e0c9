namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// The plugin's own UpstreamCallException codes (transport faults), named
/// ONLY here so thrower and catcher can never drift apart. These are
/// transport codes, a different namespace from upstream machine error codes.
/// </summary>
internal static class UpstreamErrorCodes
{
    public const string Timeout = "TIMEOUT";
    public const string Unreachable = "UNREACHABLE";
    public const string MalformedResponse = "MALFORMED_RESPONSE";
    public const string ResponseTooLarge = "RESPONSE_TOO_LARGE";
    public const string StreamIdle = "STREAM_IDLE_TIMEOUT";
    public const string StreamFrameTooLarge = "STREAM_FRAME_TOO_LARGE";
    /// <summary>
    /// This is a prefix rather than a whole code, unlike every other member of this class.
    /// </summary>
    public const string HttpStatusPrefix = "HTTP_";
}

/* Named byte/char ceilings the client enforces against upstream responses
 * (bounded streaming read, SSE framing). Defined ONLY here so a raised
 * ceiling is one review-visible constant. */
internal static class UpstreamLimits
{
    /// <summary>
    /// 1_048_576 bytes is 1 MiB, which is 128 reads of ReadChunkBytes (8192). The error-body cap of
    /// 4096 is half of one chunk. The stream line limit is in bytes (64 KiB), while the frame limit
    /// is in chars (256 Ki), so the two are not directly comparable.
    /// </summary>
    public const int MaxResponseBytes = 1_048_576;
    public const int MaxErrorBodyBytes = 4096;
    public const int MaxStreamLineBytes = 65_536;
    public const int MaxStreamFrameChars = 262_144;
    public const int ReadChunkBytes = 8192;
}
