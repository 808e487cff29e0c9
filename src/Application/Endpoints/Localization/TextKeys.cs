/*
 * Names every key the plugin's endpoints use to look up user-visible text, with one const string
 * per phrase, so callers refer to a constant instead of a literal key. Each value is a dotted key
 * whose first segment groups it by area: admin, refund, status, restore, chat, site, create,
 * preview, tool, aiKey, state, note, result, checks, undo and selection. A constant's name is not
 * always its key in PascalCase, so search by value as well as by name. Changing a value changes
 * the key that gets looked up, not just the identifier.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;

/// <summary>Every user-visible string a plugin endpoint returns, keyed once,
/// so a phrase never changes in two places by accident.</summary>
internal static class TextKeys
{
    /// <summary>
    /// Admin-area keys: connection status as a Connected/NotConnected pair, and starting credits as
    /// a Value/None pair.
    /// </summary>
    public const string AdminStatusConnected = "admin.statusConnected";
    public const string AdminStatusNotConnected = "admin.statusNotConnected";
    public const string AdminPurposeCredits = "admin.purposeCredits";
    public const string AdminStartCreditsValue = "admin.startCreditsValue";
    public const string AdminStartCreditsNone = "admin.startCreditsNone";
    /// <summary>
    /// Declared among the admin keys but uses the refund prefix, which no other constant shares.
    /// </summary>
    public const string RefundCreditsUsed = "refund.creditsUsed";

    /// <summary>
    /// The status.* keys: four outcome keys (connected, refused, unreachable, failed), one for
    /// settings, and two that name the services, sites and AI.
    /// </summary>
    public const string StatusConnected = "status.connected";
    public const string StatusSettings = "status.settings";
    public const string StatusRefused = "status.refused";
    public const string StatusUnreachable = "status.unreachable";
    public const string StatusFailed = "status.failed";
    public const string StatusServiceSites = "status.serviceSites";
    public const string StatusServiceAi = "status.serviceAi";

    /// <summary>
    /// Admin rollback keys follow a nothing/stale/started split, and the undo.* keys further down
    /// repeat that split under their own prefix.
    /// </summary>
    public const string AdminVersionUnknown = "admin.versionUnknown";
    public const string AdminRollbackNothing = "admin.rollbackNothing";
    public const string AdminRollbackStale = "admin.rollbackStale";
    public const string AdminRollbackStarted = "admin.rollbackStarted";

    /// <summary>
    /// Restore keys. ChatBadMessage below sits here only by position; its value is under the chat
    /// prefix.
    /// </summary>
    public const string RestoreNumber = "restore.number";
    public const string RestoreStarted = "restore.started";
    public const string RestoreNotReady = "restore.notReady";
    public const string ChatBadMessage = "chat.badMessage";

    /// <summary>
    /// Site availability keys come first, then the create.* keys for site creation: bad body, name
    /// or slug, slug taken, done, and no domain, hosting or PHP.
    /// </summary>
    public const string SiteSuspended = "site.suspended";
    public const string SiteUnavailable = "site.unavailable";
    public const string CreateExists = "create.exists";
    public const string CreateBadBody = "create.badBody";
    public const string CreateBadName = "create.badName";
    public const string CreateBadSlug = "create.badSlug";
    public const string CreateSlugTaken = "create.slugTaken";
    /* create.targetShared: the factory's
     * HOSTING_TARGET_SHARED_CONFLICT — hosting another site already uses
     * (a site owns its own cPanel account; sharing one destroys sites). */
    public const string CreateTargetShared = "create.targetShared";
    public const string CreateDone = "create.done";
    public const string CreateNoDomain = "create.noDomain";
    public const string CreateNoHosting = "create.noHosting";
    public const string CreateNoPhp = "create.noPhp";
    /* create.host* — the client-chosen-host code map. The plugin is a
     * transport: it MAPS the factory's closed machine codes, NEVER authors
     * one (a new upstream code falls through to the generic copy). */
    public const string CreateHostNotAllowed = "create.hostNotAllowed";
    public const string CreateHostNotFound = "create.hostNotFound";
    public const string CreateHostUnavailable = "create.hostUnavailable";
    public const string CreateHostLimitReached = "create.hostLimitReached";
    public const string CreateHostServerUnavailable = "create.hostServerUnavailable";
    public const string CreateHostInvalid = "create.hostInvalid";
    /// <summary>
    /// CreateHostConflict closes the create.host* set, which has seven keys in all.
    /// </summary>
    public const string CreateHostConflict = "create.hostConflict";
    /// <summary>
    /// The only key under the preview prefix.
    /// </summary>
    public const string PreviewNotReady = "preview.notReady";
    public const string ChatNoSite = "chat.noSite";
    public const string ChatOrderCredits = "chat.orderCredits";
    public const string ChatReset = "chat.reset";
    public const string ChatStillWorking = "chat.stillWorking";
    /// <summary>
    /// Six in-progress tool keys (reading, writing, saving, checking, deploying, working), each
    /// paired with a matching …Done key further down, so adding a tool step means adding both keys.
    /// </summary>
    public const string ToolReading = "tool.reading";
    public const string ToolWriting = "tool.writing";
    public const string ToolSaving = "tool.saving";
    public const string ToolChecking = "tool.checking";
    public const string ToolDeploying = "tool.deploying";
    public const string ToolWorking = "tool.working";
    /// <summary>
    /// The generic tool failure key; ToolChecksFailed and ToolDeployFailed below are the
    /// step-specific ones.
    /// </summary>
    public const string ToolFailed = "tool.failed";
    public const string ChatNewConversationNext = "chat.newConversationNext";
    public const string ChatCreditsLeft = "chat.creditsLeft";
    public const string ChatNoCredits = "chat.noCredits";
    /// <summary>
    /// aiKey.* keys for four key states: missing, invalid, revoked and expired.
    /// </summary>
    public const string AiKeyMissing = "aiKey.missing";
    public const string AiKeyInvalid = "aiKey.invalid";
    public const string AiKeyRevoked = "aiKey.revoked";
    public const string AiKeyExpired = "aiKey.expired";
    /// <summary>
    /// Chat stop and failure keys, running from paused and rate-limited through timeout to the
    /// generic ChatFailed.
    /// </summary>
    public const string ChatPaused = "chat.paused";
    public const string ChatRateLimited = "chat.rateLimited";
    public const string ChatOneAtATime = "chat.oneAtATime";
    public const string ChatUnavailable = "chat.unavailable";
    public const string ChatTimeout = "chat.timeout";
    public const string ChatAdminIssue = "chat.adminIssue";
    public const string ChatFailed = "chat.failed";

    /// <summary>
    /// The state.* keys, with SiteElsewhere declared between them even though its value uses the
    /// site prefix.
    /// </summary>
    public const string StateNone = "state.none";
    public const string SiteElsewhere = "site.elsewhere";
    public const string StateLive = "state.live";
    public const string StateNoLive = "state.noLive";
    public const string StateReady = "state.ready";
    public const string StateCredits = "state.credits";
    public const string StatePublish = "state.publish";
    public const string NoteLive = "note.live";
    /// <summary>
    /// Outcome keys under the result prefix, followed by checks.summary and the undo trio.
    /// </summary>
    public const string ResultCharged = "result.charged";
    public const string ResultRetry = "result.retry";
    public const string ChecksSummary = "checks.summary";
    public const string UndoNothing = "undo.nothing";
    public const string UndoStale = "undo.stale";
    public const string UndoStarted = "undo.started";
    /* result.reason* is the single source of truth for the fail-closed
     * publish reason TEXTS the panel renders. */
    public const string ReasonSiteData = "result.reason.siteData";
    /// <summary>
    /// The Reason* constants drop the Result segment from their names, while their values keep the
    /// result.reason prefix.
    /// </summary>
    public const string ReasonCode = "result.reason.code";
    public const string ReasonTests = "result.reason.tests";
    public const string ReasonPolicy = "result.reason.policy";
    public const string ReasonOther = "result.reason.other";
    public const string ResultUnchanged = "result.unchanged";
    public const string ResultFailedTitle = "result.failedTitle";
    public const string ResultPendingTitle = "result.pendingTitle";
    public const string ResultPendingText = "result.pendingText";
    public const string ResultNoLive = "result.noLive";
    public const string ResultStillLive = "result.stillLive";
    public const string ResultReadyTitle = "result.readyTitle";
    public const string ResultUnknownTitle = "result.unknownTitle";
    public const string ResultUnknownText = "result.unknownText";
    public const string ResultPublishConfirm = "result.publishConfirm";
    public const string ResultUndo = "result.undo";
    public const string ResultUndoConfirm = "result.undoConfirm";
    public const string ToolChecksFailed = "tool.checksFailed";
    public const string ToolDeployFailed = "tool.deployFailed";
    public const string ToolReadingDone = "tool.readingDone";
    public const string ToolWritingDone = "tool.writingDone";
    public const string ToolSavingDone = "tool.savingDone";
    public const string ToolCheckingDone = "tool.checkingDone";
    public const string ToolDeployingDone = "tool.deployingDone";
    public const string ToolWorkingDone = "tool.workingDone";

    /// <summary>
    /// The selection.* keys. Stale, Unknown and Unavailable share names with SelectionCheck
    /// members, but SelectionCheck.Valid has no key here and SelectionBad has no enum member there.
    /// </summary>
    public const string SelectionBad = "selection.bad";
    public const string SelectionStale = "selection.stale";
    public const string SelectionUnknown = "selection.unknown";
    public const string SelectionUnavailable = "selection.unavailable";
    public const string SelectionBaseMoved = "selection.baseMoved";
    /* The shared prefix for a text SELECTION: renderers compose text +
     * instruction into a copy they never persist. */
    public const string SelectionText = "selection.text";
    /* The same shared-prefix shape for an IMAGE selection. */
    public const string SelectionImage = "selection.image";

    /// <summary>
    /// Shares the result.reason prefix with ReasonSiteData and the other reason keys, but is
    /// declared apart from them at the end of the class.
    /// </summary>
    public const string ReasonScope = "result.reason.scope";
}
