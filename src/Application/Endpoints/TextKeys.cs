namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The translation keys a message can name.</summary>
internal static class TextKeys
{
    /// <summary>The admin's wording for the build has docker keys while hosting has the runtime token.</summary>
    public const string AdminKeysConfigured = "admin.keysConfigured";

    /// <summary>An admin's wording for the upstream's configured plan over the AI the service uses.</summary>
    public const string AdminProducts = "admin.products";

    /// <summary>An admin's wording for a build engine that did not provide the version it was asked for.</summary>
    public const string AdminVersionUnknown = "admin.versionUnknown";

    /// <summary>An admin's wording for a service placed directly on the system module and attached later.</summary>
    public const string AdminServiceUnbound = "admin.serviceUnbound";

    /// <summary>What the panel says when a chat request's body is not one of its shapes.</summary>
    public const string ChatBadMessage = "chat.badMessage";

    /// <summary>What a suspended site's account is shown until they resume.</summary>
    public const string SiteSuspended = "site.suspended";

    /// <summary>What an account is shown when the service cannot produce a site right now.</summary>
    public const string SiteUnavailable = "site.unavailable";

    /// <summary>The wording for a slug already bound to another site.</summary>
    public const string CreateExists = "create.exists";

    /// <summary>The wording for a create request missing a valid body or top-level shape.</summary>
    public const string CreateBadBody = "create.badBody";

    /// <summary>The wording for a create request with a blank or overly long name.</summary>
    public const string CreateBadName = "create.badName";

    /// <summary>The wording for a create request whose explicit slug is not a valid DNS label.</summary>
    public const string CreateBadSlug = "create.badSlug";

    /// <summary>The wording for a create request whose requested slug is already taken.</summary>
    public const string CreateSlugTaken = "create.slugTaken";

    /// <summary>The wording for a create request whose hosting plan is shared between sites.</summary>
    public const string CreateTargetShared = "create.targetShared";

    /// <summary>The wording for a site created and already deploying.</summary>
    public const string CreateDone = "create.done";

    /// <summary>The wording for a create request with no primary domain attached to the hosting plan.</summary>
    public const string CreateNoDomain = "create.noDomain";

    /// <summary>The wording for a create request with no hosting plan to deploy onto.</summary>
    public const string CreateNoHosting = "create.noHosting";

    /// <summary>The wording for a hosting plan whose domain cannot serve PHP.</summary>
    public const string CreateNoPhp = "create.noPhp";

    /// <summary>The wording for an explicit host name, or a prefix derived from the site name and the owner's id, the plan does not permit.</summary>
    public const string CreateHostNotAllowed = "create.hostNotAllowed";

    /// <summary>The wording for a host that could not be found under the plan.</summary>
    public const string CreateHostNotFound = "create.hostNotFound";

    /// <summary>The wording for no preview name currently being available under the plan.</summary>
    public const string CreateHostUnavailable = "create.hostUnavailable";

    /// <summary>The wording for a create request once the owner's host allowance is used up.</summary>
    public const string CreateHostLimitReached = "create.hostLimitReached";

    /// <summary>The wording for a host that answered but whose nginx would not apply its generated passthrough.</summary>
    public const string CreateHostServerUnavailable = "create.hostServerUnavailable";

    /// <summary>The wording for a preview name the build engine will not accept as a host.</summary>
    public const string CreateHostInvalid = "create.hostInvalid";

    /// <summary>The wording for a host name the site already has or another site already holds.</summary>
    public const string CreateHostConflict = "create.hostConflict";

    /// <summary>The wording for a preview request made before anything has been saved for the site.</summary>
    public const string PreviewNotReady = "preview.notReady";

    /// <summary>The wording for a chat request made before any site has been asked for.</summary>
    public const string ChatNoSite = "chat.noSite";

    /// <summary>What the credits summary shows when the account has never placed a credits order.</summary>
    public const string ChatOrderCredits = "chat.orderCredits";

    /// <summary>What the builder says after a chat has been reset.</summary>
    public const string ChatReset = "chat.reset";

    /// <summary>What the builder says when a request is made while it is working on something else.</summary>
    public const string ChatStillWorking = "chat.stillWorking";

    /// <summary>The in-progress step's label while the builder reads the site's files.</summary>
    public const string ToolReading = "tool.reading";

    /// <summary>The in-progress step's label while the builder writes a file.</summary>
    public const string ToolWriting = "tool.writing";

    /// <summary>The in-progress step's label while the save that follows the writes is described.</summary>
    public const string ToolSaving = "tool.saving";

    /// <summary>The in-progress step's label while the builder runs the checks.</summary>
    public const string ToolChecking = "tool.checking";

    /// <summary>The in-progress step's label while the builder puts a version on preview.</summary>
    public const string ToolDeploying = "tool.deploying";
    /// <summary>What the builder calls work that is not one of the steps given a label of its own.</summary>
    public const string ToolWorking = "tool.working";

    /// <summary>The label a step shows once it has failed.</summary>
    public const string ToolFailed = "tool.failed";

    /// <summary>What the credits summary adds once the account has used some, so the next thing to do is in reach.</summary>
    public const string ChatNewConversationNext = "chat.newConversationNext";

    /// <summary>What the panel says when a chat's turn works off what is left of the account's credits.</summary>
    public const string ChatCreditsLeft = "chat.creditsLeft";

    /// <summary>What the panel says when a chat is refused because the account has nothing left to work off.</summary>
    public const string ChatNoCredits = "chat.noCredits";

    /// <summary>What the panel says when a chat or a preview is refused because the upstream has them paused.</summary>
    public const string ChatPaused = "chat.paused";

    /// <summary>What the panel says when a chat or a preview is held back by rate limiting.</summary>
    public const string ChatRateLimited = "chat.rateLimited";

    /// <summary>What the panel says when a second chat is asked for while this module already has one underway.</summary>
    public const string ChatOneAtATime = "chat.oneAtATime";

    /// <summary>What the panel says when a chat turn could not complete and no credits were charged.</summary>
    public const string ChatUnavailable = "chat.unavailable";

    /// <summary>What the panel says when a chat turn ran for too long.</summary>
    public const string ChatTimeout = "chat.timeout";

    /// <summary>What an admin's overview and an account's credits are shown when the upstream AI is misconfigured.</summary>
    public const string ChatAdminIssue = "chat.adminIssue";

    /// <summary>What the panel says when the AI is not the reason a chat failed.</summary>
    public const string ChatFailed = "chat.failed";

    /// <summary>The in-progress step's label when no action has been started for the site yet.</summary>
    public const string StateNone = "state.none";

    /// <summary>The in-progress step's label while the site's own domain is still being set up.</summary>
    public const string StateLive = "state.live";

    /// <summary>The in-progress step's label while nothing saved for the site is being looked at.</summary>
    public const string StateNoLive = "state.noLive";

    /// <summary>The token displayed for the next action once a version has been saved and preview is enabled.</summary>
    public const string StateReady = "state.ready";

    /// <summary>The token displayed for the entry that sends the account to the section where credits are paid for.</summary>
    public const string StateCredits = "state.credits";

    /// <summary>The label of the builder's action that publishes the version it was given.</summary>
    public const string StatePublish = "state.publish";

    /// <summary>The explanation attached under a draft when the site's set to go live as soon as it deploys.</summary>
    public const string NoteLive = "note.live";

    /// <summary>What the account is told a turn was charged.</summary>
    public const string ResultCharged = "result.charged";

    /// <summary>The button the account is offered when a version failed.</summary>
    public const string ResultRetry = "result.retry";

    /// <summary>What the account is told about the checks applied to a version once the stream's own summary could not be read.</summary>
    public const string ChecksSummary = "checks.summary";

    /// <summary>What undo shows when there is no earlier version to put back onto preview.</summary>
    public const string UndoNothing = "undo.nothing";

    /// <summary>What undo shows when the version it was told to restore no longer appears in the site's versions.</summary>
    public const string UndoStale = "undo.stale";

    /// <summary>What undo shows right after it has asked for a redeploy and the upstream has not answered.</summary>
    public const string UndoStarted = "undo.started";

    /// <summary>What the result card tells the account a failed version's build could not read the site from.</summary>
    public const string ReasonSiteData = "result.reason.siteData";

    /// <summary>What the result card tells the account a failed version's build could not turn into a page.</summary>
    public const string ReasonCode = "result.reason.code";

    /// <summary>What the result card tells the account a failed version's build checks had a test fail in.</summary>
    public const string ReasonTests = "result.reason.tests";

    /// <summary>What the result card tells the account a failed version's build checks refused for reasons of its own.</summary>
    public const string ReasonPolicy = "result.reason.policy";

    /// <summary>What the result card tells the account a failed version's build checks refused without saying why.</summary>
    public const string ReasonOther = "result.reason.other";

    /// <summary>What the result card adds when a failed version left the site unchanged.</summary>
    public const string ResultUnchanged = "result.unchanged";

    /// <summary>The result card's title once the build engine has told the module its last version failed.</summary>
    public const string ResultFailedTitle = "result.failedTitle";

    /// <summary>The result card's title once a version is saved but not on the address yet.</summary>
    public const string ResultPendingTitle = "result.pendingTitle";

    /// <summary>What the result card says under the title above, so saved is not left to mean preview.</summary>
    public const string ResultPendingText = "result.pendingText";

    /// <summary>The result card's closing line when no version is live yet.</summary>
    public const string ResultNoLive = "result.noLive";

    /// <summary>The result card's closing line once an earlier version of the same service still stands behind the live domain. Names the version.</summary>
    public const string ResultStillLive = "result.stillLive";

    /// <summary>The result card's title once a version is saved and on preview.</summary>
    public const string ResultReadyTitle = "result.readyTitle";

    /// <summary>The result card's title when a turn ended without ever saying whether a version came out of it.</summary>
    public const string ResultUnknownTitle = "result.unknownTitle";

    /// <summary>What the account reads under that title, once it was checked.</summary>
    public const string ResultUnknownText = "result.unknownText";

    /// <summary>What the account is asked before publish puts a version's files on the live domain for everyone.</summary>
    public const string ResultPublishConfirm = "result.publishConfirm";

    /// <summary>The button under a successful result that puts the version before the last change back onto preview.</summary>
    public const string ResultUndo = "result.undo";

    /// <summary>What the account is asked before undo throws away what the last change saved.</summary>
    public const string ResultUndoConfirm = "result.undoConfirm";

    /// <summary>The in-progress step's label once the build engine has refused a version the builder just saved.</summary>
    public const string ToolChecksFailed = "tool.checksFailed";

    /// <summary>The in-progress step's label once the builder's save is done but the version is not on preview yet.</summary>
    public const string ToolDeployFailed = "tool.deployFailed";

    /// <summary>The reading step's label once the files have been read.</summary>
    public const string ToolReadingDone = "tool.readingDone";

    /// <summary>The writing step's label once the builder has written files.</summary>
    public const string ToolWritingDone = "tool.writingDone";

    /// <summary>The saving step's label once the save the builder asked for is done.</summary>
    public const string ToolSavingDone = "tool.savingDone";

    /// <summary>The checking step's label once the checks have passed.</summary>
    public const string ToolCheckingDone = "tool.checkingDone";

    /// <summary>The deploying step's label once the version has been put on preview.</summary>
    public const string ToolDeployingDone = "tool.deployingDone";

    /// <summary>What the builder calls a step that is not one of the ones given a label of its own, once it has finished.</summary>
    public const string ToolWorkingDone = "tool.workingDone";
}
