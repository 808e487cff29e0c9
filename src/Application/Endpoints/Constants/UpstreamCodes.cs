namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Constants;

/* The upstream machine error codes the plugin's endpoints branch on.
 * Endpoints branch on EXACTLY these strings — never on upstream wording,
 * which the plugin drops because it would be user-visible. */
internal static class UpstreamCodes
{
    /// <summary>
    /// Each value must match the upstream code exactly, because endpoints compare these strings
    /// verbatim. Renaming a constant is harmless, but editing a value silently stops that branch
    /// from ever matching.
    /// </summary>
    public const string SiteSlugExists = "SITE_SLUG_EXISTS";

    /// <summary>
    /// The factory code that create.targetShared renders, per that key's comment. It is a distinct
    /// conflict from a taken slug, so it gets its own copy.
    /// </summary>
    public const string HostingTargetShared = "HOSTING_TARGET_SHARED_CONFLICT";

    /// <summary>
    /// This is one of several 409-style codes ending in _CONFLICT. Not every code here carries that
    /// suffix, so never derive a code from the constant's name.
    /// </summary>
    public const string DeploymentInProgress = "DEPLOYMENT_IN_PROGRESS_CONFLICT";

    /// <summary>
    /// The two publish refusals are kept as separate codes so each one can be mapped to its own
    /// text.
    /// </summary>
    public const string PublishRuleRequired = "PUBLISH_RULE_REQUIRED_CONFLICT";

    public const string PublishPreviewNotVerified =
        "PUBLISH_PREVIEW_NOT_VERIFIED_CONFLICT";

    /* The site/version `not_found.*`: 404 site_not_found/deployment_not_found
     * mean the SITE is gone, but version_not_found (incl. via rollback
     * ?number=) means the VERSION is gone while the site is alive — two
     * different truths that share the 404 status. */
    public const string VersionNotFound = "VERSION_NOT_FOUND";

    /* `conflicts.versionInUse`: a version a preview/production history row
     * still references — the catalog's restore-producing 409. */
    public const string VersionInUse = "VERSION_IN_USE_CONFLICT";

    /* `conflicts.rollbackVersionMoved`: the history moved under a rollback's
     * expected_version — never catchable from local UI state. */
    public const string RollbackVersionMoved =
        "ROLLBACK_VERSION_MOVED_CONFLICT";

    /* `conflicts.editScopeBaseMoved`: the live preview moved under the
     * scope's base_number — a draft check that must re-read, not toast. */
    public const string EditScopeBaseMoved = "EDIT_SCOPE_BASE_MOVED_CONFLICT";

    /* `validation.editScope` (422): an edit-scope path failed validation
     * (path/chars/empty/directories/limits) — surfaces as an inline panel
     * message in this closed shape, never the raw validator output. */
    public const string EditScopeInvalid =
        "EDIT_SCOPE_VALIDATION_FAILED";

    /* 404 conversation_not_found: a well-formed but wrong conversation id
     * (site-scoped upstream). */
    public const string ConversationNotFound = "CONVERSATION_NOT_FOUND";

    /* 422 budget_exceeded: the fixed per-message safety budget stopped an
     * OTHERWISE VALID request before any provider call — a retry loop
     * needs a distinct, actionable copy, never the generic invalid one. */
    public const string BudgetExceeded = "BUDGET_EXCEEDED";

    /* 422 preview_not_configured: the site's preview plane is not wired in
     * this deployment. */
    public const string PreviewNotConfigured =
        "PREVIEW_NOT_CONFIGURED_CONFLICT";
}
