using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// Derives the Content-Security-Policy <c>frame-ancestors</c> source for a bound site's
/// iframe embed: the HTTPS origin of one absolute <c>https</c> URL. Returns null for a
/// missing, relative or non-https URL, one carrying user info or a wildcard, and one whose
/// host is neither a DNS name nor an IPv4 address.
/// </summary>
internal static class FrameOrigin
{
    public static string? Of(Uri? address)
    {
        if (address is null
            || !address.IsAbsoluteUri
            || address.Scheme != Uri.UriSchemeHttps
            || !string.IsNullOrEmpty(address.UserInfo)
            || address.HostNameType is not (UriHostNameType.Dns or UriHostNameType.IPv4)
            || address.IdnHost.Contains('*', StringComparison.Ordinal))
        {
            return null;
        }

        // IdnHost gives the ASCII (punycode) form of an internationalised name, so the source
        // stays ASCII, and lower-casing gives each host one spelling.
        var host = address.IdnHost.ToLowerInvariant();
        return address.IsDefaultPort
            ? "https://" + host
            : string.Create(
                CultureInfo.InvariantCulture, $"https://{host}:{address.Port}");
    }
}
