namespace Renrelia.Hostpanel.Plugins.Sites.Application.Settings;

using Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// The plugin’s operator-facing configuration: the two hosted upstreams, the customer-number
/// prefix, the order-portal credits product, and the namespace’s nameservers.
/// </summary>
internal sealed record PluginSettings(
    UpstreamEndpoint SitesApi,
    UpstreamEndpoint AiApi,
    string OwnerPrefix,
    IReadOnlySet<int> CreditsProductIds,
    string CreditsSku,
    Uri OrderUrl,
    IReadOnlyList<string> Nameservers,
    IReadOnlyDictionary<int, long> StartCredits,
    int? PreviewPort = null,
    Uri? ClientPortalUrl = null)
{
    /// <summary>Canonical plugin id matching the plugin manifest and the hub’s settings target.</summary>
    public const string PluginId = "renrelia-sites";

    /// <summary>Project SKU the hub expects when recording a credits order line.</summary>
    public const string DefaultCreditsSku = "isites.credits";

    /// <summary>Default per-upstream HTTP timeout, in seconds.</summary>
    public const int DefaultTimeoutSeconds = 20;

    /// <summary>Upper bound on any configurable timeout, in seconds.</summary>
    public const int MaxTimeoutSeconds = 120;

    /// <summary>Maximum length of the forwarded customer AI key; validated at the plugin boundary.</summary>
    public const int MaxAiKeyLength = 512;

    /// <inheritdoc />
    public override string ToString() => $"sites {SitesApi}, ai {AiApi}, prefix {OwnerPrefix}";
}
