namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>Error codes returned when the AI gateway refuses to serve a request.</summary>
internal static class AiErrorCodes
{
    /// <summary>AI budget for the owner is exhausted.</summary>
    public const string BudgetExceeded = "BUDGET_EXCEEDED";

    /// <summary>AI sites are paused on the owner's side.</summary>
    public const string SitesOwnerPaused = "SITES_OWNER_PAUSED";

    /// <summary>The gateway is limiting the rate of calls.</summary>
    public const string AiRateLimited = "AI_RATE_LIMITED";

    /// <summary>The per-instance AI call quota has been reached.</summary>
    public const string QuotaExceeded = "QUOTA_EXCEEDED";

    /// <summary>The site has reached its concurrent builder budget.</summary>
    public const string ConcurrencyLimited = "CONCURRENCY_LIMITED";

    /// <summary>Provider is unavailable from the gateway.</summary>
    public const string AiUnavailable = "AI_UNAVAILABLE";

    /// <summary>The gateway timed out before completing the call.</summary>
    public const string AiTimeout = "AI_TIMEOUT";

    /// <summary>Builder loop exceeded its internal retry limit.</summary>
    public const string AiToolLoop = "AI_TOOL_LOOP";

    /// <summary>Provider account or configuration is invalid.</summary>
    public const string AiProviderMisconfigured = "AI_PROVIDER_MISCONFIGURED";

    /// <summary>Resource mode has no concrete backing model yet.</summary>
    public const string AiTierNotRoutable = "AI_TIER_NOT_ROUTABLE";

    /// <summary>The selected service does not map to an AI tier.</summary>
    public const string AiTierNotFound = "AI_TIER_NOT_FOUND";

    /// <summary>The product has no configured AI product.</summary>
    public const string AiProductNotFound = "AI_PRODUCT_NOT_FOUND";

    /// <summary>The credential was rejected outright, as opposed to limited.</summary>
    public const string Http401 = "HTTP_401";

    /// <summary>The gateway refused the credential, as opposed to limiting it.</summary>
    public const string Http403 = "HTTP_403";
}
