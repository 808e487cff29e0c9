namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The codes the build engine attaches to the refusals this module names in its own words.</summary>
internal static class UpstreamCodes
{
    /// <summary>Its slug-taken code, which the panel answers with a clear account of the conflict rather than its own text.</summary>
    public const string SiteSlugExists = "SITE_SLUG_EXISTS";

    /// <summary>Its code for a plan that already serves other sites, which is answered with the same clear account.</summary>
    public const string HostingTargetShared = "HOSTING_TARGET_SHARED_CONFLICT";

    /// <summary>Its code for an action on a site that is already doing one.</summary>
    public const string DeploymentInProgress = "DEPLOYMENT_IN_PROGRESS_CONFLICT";

    /// <summary>Its code for publishing a version whose files have not been checked under the production rule, so they need a redeploy first.</summary>
    public const string PublishRuleRequired = "PUBLISH_RULE_REQUIRED_CONFLICT";

    /// <summary>Its code for publishing a version whose domain has not actually received the files, so they are redeployed rather than promoted.</summary>
    public const string PublishStageNotVerified = "PUBLISH_STAGE_NOT_VERIFIED_CONFLICT";

    /// <summary>The code when an action names a version the site no longer has.</summary>
    public const string VersionNotFound = "VERSION_NOT_FOUND";

    /// <summary>The code when the version the account is told will remain live is no longer where it was.</summary>
    public const string RollbackVersionMoved = "ROLLBACK_VERSION_MOVED_CONFLICT";

    /// <summary>The code when a chat request names a conversation the builder does not have.</summary>
    public const string ConversationNotFound = "CONVERSATION_NOT_FOUND";

    /// <summary>The code when a chat turn is refused because the owner's AI budget is used up.</summary>
    public const string BudgetExceeded = "BUDGET_EXCEEDED";

    /// <summary>The code when a preview request is made before the upstream has one configured for the service.</summary>
    public const string PreviewNotConfigured = "PREVIEW_NOT_CONFIGURED_CONFLICT";
}
