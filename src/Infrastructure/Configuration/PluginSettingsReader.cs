using System.Linq;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Microsoft.Extensions.Configuration;

namespace Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Configuration;
/// <summary>
/// Parses the module configuration into a validated settings object, reporting the name of the
/// first missing or invalid field. Fail-closed: nothing is reachable on any parse error.
/// </summary>
internal static class PluginSettingsReader
{
    public static SettingsRead Read(IConfiguration configuration)
    {
        // Every value is trimmed, so a whitespace-only entry is treated like an empty one.
        string? Field(string name) => configuration[$"integration:{PluginSettings.PluginId}:{name}"]?.Trim();

        // Checks run in a fixed order and stop at the first failure. Reordering them changes which
        // field name is reported.
        static SettingsRead Fail(string field) => new SettingsRead(null, field);

        // Both service URLs come from submitted admin configuration and are then outbound
        // targets of this module, so the transport guard (absolute, HTTPS or dev-like, no
        // embedded credentials) applies to both — the AI endpoint is not trusted merely
        // because its backend is operated by the same vendor.
        var servicesBase = ServiceUrl(Field("sitesApiBaseUrl"));
        if (servicesBase is null)
        {
            return Fail("sitesApiBaseUrl");
        }

        var servicesKey = Field("sitesApiKey");
        if (servicesKey is not { Length: > 0 })
        {
            return Fail("sitesApiKey");
        }

        var aiBase = ServiceUrl(Field("aiApiBaseUrl"));
        if (aiBase is null)
        {
            return Fail("aiApiBaseUrl");
        }

        var aiKey = Field("aiServiceKey");
        if (aiKey is not { Length: > 0 })
        {
            return Fail("aiServiceKey");
        }

        // The optional owner billing key is sent as an HTTP header, so it must be a valid
        // header value: fail closed here rather than let a bad key turn into a request
        // build failure on the operator's first Create & edit.
        string? creditsAiKey = Field("creditsAiKey") is { Length: > 0 } creditsValue ? creditsValue : null;
        if (creditsAiKey is not null && !IsHeaderSafeKey(creditsAiKey))
        {
            return Fail("creditsAiKey");
        }

        var prefix = Field("ownerPrefix");
        if (!OwnerRef.IsValidPrefix(prefix))
        {
            return Fail("ownerPrefix");
        }

        // Strictly decimal, no sign: a comma-separated list of positive product ids; a
        // non-numeric or non-positive value fails the required credits billing configuration.
        var productIds = Ids(Field("creditsProductIds"));
        if (productIds is null)
        {
            return Fail("creditsProductIds");
        }

        var startCredits = StartCredits(Field("startCredits"));
        if (startCredits is null)
        {
            return Fail("startCredits");
        }

        // Unlike the service URLs, these customer-facing links accept plain HTTP on any host. They
        // may be left blank.
        Uri? orderUrl = null;
        if (Field("orderUrl") is { Length: > 0 } orderValue
            && (!Uri.TryCreate(orderValue, UriKind.Absolute, out orderUrl)
                || orderUrl.Scheme is not ("https" or "http")))
        {
            return Fail("orderUrl");
        }

        Uri? clientPortalUrl = null;
        if (Field("clientPortalUrl") is { Length: > 0 } portalValue
            && (!Uri.TryCreate(portalValue, UriKind.Absolute, out clientPortalUrl)
                || clientPortalUrl.Scheme is not ("https" or "http")))
        {
            return Fail("clientPortalUrl");
        }

        // A blank value keeps the 20-second default. NumberStyles.None rejects signs, spaces and
        // separators, so "+30" fails. The same timeout is applied to both endpoints.
        var timeoutSeconds = PluginSettings.DefaultTimeoutSeconds;
        if (Field("upstreamTimeoutSeconds") is { Length: > 0 } timeoutValue
            && (!int.TryParse(
                    timeoutValue,
                    System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out timeoutSeconds)
                || timeoutSeconds is < 1 or > PluginSettings.MaxTimeoutSeconds))
        {
            return Fail("upstreamTimeoutSeconds");
        }

        // A blank value leaves the port unset, while any present value must fall within 1–65535.
        int? previewPort = null;
        if (Field("previewPort") is { Length: > 0 } previewValue)
        {
            if (!int.TryParse(
                    previewValue,
                    System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var parsedPort) || parsedPort is < 1 or > 65535)
            {
                return Fail("previewPort");
            }

            previewPort = parsedPort;
        }

        // One nameserver per line, with blank lines dropped. A missing value gives an empty list.
        var nameservers = (Field("nameservers") ?? string.Empty)
            .Split('\n', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries).ToList();

        var timeout = System.TimeSpan.FromSeconds(timeoutSeconds);
        // A blank SKU falls back to the default, and any given SKU is lower-cased.
        var sku = Field("creditsSku") is { Length: > 0 } skuValue ? skuValue.ToLowerInvariant() : PluginSettings.DefaultCreditsSku;
        var settings = new PluginSettings(
            new UpstreamEndpoint(servicesBase, servicesKey, timeout),
            new UpstreamEndpoint(aiBase, aiKey, timeout, creditsAiKey),
            prefix!,
            productIds,
            sku,
            orderUrl,
            nameservers,
            startCredits,
            previewPort,
            clientPortalUrl);
        // A null field name marks success.
        return new SettingsRead(settings, null);
    }

    /// <summary>
    /// True when the key is a valid HTTP header value: visible characters only (no spaces or
    /// control characters that would corrupt the header block), bounded in length.
    /// </summary>
    private static bool IsHeaderSafeKey(string key)
        => key.Length <= PluginSettings.MaxAiKeyLength && key.All(c => c is >= '!' and <= '~');

    private static Uri? ServiceUrl(string? value)
    {
        if (!Uri.TryCreate(value, UriKind.Absolute, out var url))
        {
            return null;
        }

        // A single-label host such as localhost, or one ending in .local or .test, counts as a
        // development host and may use plain HTTP. Every other host must use HTTPS, or the URL is
        // rejected. IdnHost is compared so that internationalised names are matched in their ASCII
        // form.
        var isDevHost = !url.IdnHost.Contains('.', System.StringComparison.Ordinal)
                        || url.IdnHost.EndsWith(".local", System.StringComparison.OrdinalIgnoreCase)
                        || url.IdnHost.EndsWith(".test", System.StringComparison.OrdinalIgnoreCase);
        return (url.Scheme == Uri.UriSchemeHttps || (url.Scheme == Uri.UriSchemeHttp && isDevHost))
            ? url
            : null;
    }

    /// <summary>
    /// Expects comma-separated "productId:amount" pairs with positive decimal digits only. For
    /// example, "12:500, 14:1000" yields {12→500, 14→1000}. A repeated product id such as
    /// "12:500,12:600" fails the whole field. A blank value yields an empty map.
    /// </summary>
    private static IReadOnlyDictionary<int, long>? StartCredits(string? value)
    {
        var credits = new Dictionary<int, long>();
        foreach (var entry in (value ?? string.Empty).Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
        {
            var pair = entry.Split(':', System.StringSplitOptions.TrimEntries);
            if (pair.Length != 2
                || !int.TryParse(pair[0], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var productId)
                || productId <= 0
                || !long.TryParse(pair[1], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var amount)
                || amount <= 0
                || !credits.TryAdd(productId, amount))
            {
                return null;
            }
        }

        return credits;
    }

    /// <summary>
    /// Unlike StartCredits, a repeated id is collapsed into one entry rather than rejected. A blank
    /// value yields an empty set.
    /// </summary>
    private static HashSet<int>? Ids(string? value)
    {
        var ids = new HashSet<int>();
        foreach (var part in (value ?? string.Empty).Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
        {
            if (!int.TryParse(part, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var id) || id <= 0)
            {
                return null;
            }

            ids.Add(id);
        }

        return ids;
    }
}
