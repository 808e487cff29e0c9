/*
 * Models an upstream endpoint that builds absolute URIs, an exception describing an upstream
 * failure, and a version record with an optional check report.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

using System.Globalization;
using System.Text.Json;

internal sealed record UpstreamEndpoint(Uri BaseUrl, string Key, TimeSpan Timeout, string? AiKey = null)
{
    public override string ToString()
        => string.Create(CultureInfo.InvariantCulture, $"{BaseUrl} ({Timeout.TotalSeconds:0}s)");

    public Uri Resolve(string relative)
        => new(string.Create(CultureInfo.InvariantCulture, $"{BaseUrl.ToString().TrimEnd('/')}/{relative.TrimStart('/')}"));
}

internal sealed class UpstreamException : Exception
{
    /// <summary>
    /// The message is built with invariant culture from the origin, code and status, and the inner
    /// exception is passed to the base exception.
    /// </summary>
    public UpstreamException(string origin, string code, int status, bool isTimeout, Exception? inner)
        : base(string.Create(CultureInfo.InvariantCulture, $"{origin} failed: {code} ({status})."), inner)
    {
        Origin = origin;
        Code = code;
        Status = status;
        IsTimeout = isTimeout;
    }

    public string Code { get; }
    public int Status { get; }
    public bool IsTimeout { get; }
    public string Origin { get; }
}

internal sealed record VersionInfo(
    int Number,
    string Message,
    string Status,
    string ReleaseId,
    DateTimeOffset CreatedAt,
    JsonElement? CheckReport = null);
