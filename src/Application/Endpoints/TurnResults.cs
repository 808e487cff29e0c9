namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

using System.Globalization;

using Chat;

using Interfaces;

using Localization;

using Microsoft.Extensions.Logging;

using Views;

/// <summary>
/// Uses the version records this module already reads to describe a turn that ended without a final answer. The outcome
/// is a failed version, a version still on its way, a version ready on preview, or nothing at all.
/// </summary>
internal sealed class TurnResults(ISitesApi sites, ILogger logger)
{
    /// <summary>Enough from the end of the list to find one version.</summary>
    private const int VersionsRead = 100;

    /// <summary>The build engine's own label for the version it stopped on.</summary>
    private const string VersionFailed = "Failed";

    /// <summary>
    /// Every condition these buttons poll shares this route.
    /// </summary>
    private static readonly ChatRouteView StateRoute = new("get", RouteTemplates.SiteState);

    private readonly ISitesApi _sites = sites;

    private readonly ILogger _logger = logger;

    /// <summary>What happened to a turn whose stream ended without a final answer, from the versions this module already reads.</summary>
    public async Task<TurnOutcome> ReadAsync(
        Domain.SiteInfo before, string language, decimal? charged, CancellationToken ct)
    {
        try
        {
            var read = await _sites.GetSiteAsync(before.Id, ct);
            // An unchanged last version number means the turn saved nothing, so there is neither a
            // card nor a step to show.
            if (read.LastVersionNumber == before.LastVersionNumber)
            {
                return new TurnOutcome(null, null);
            }

            // Only the first page of up to 100 versions is read, so a newest version not among
            // them ends as the unknown outcome.
            var versions = (await _sites.ListVersionsAsync(before.Id, pageNumber: 1, VersionsRead, ct)).Items;
            var newest = versions.FirstOrDefault(version => version.Number == read.LastVersionNumber);
            return newest is null ? Unknown(language) : Describe(read, newest, versions, language, charged);
        }
        catch (Domain.UpstreamException exception)
        {
            // Only upstream failures are turned into the unknown outcome; cancellation and any
            // other exception still reach the caller.
            _logger.LogWarning(
                "The result of a turn on site {SiteId} could not be read: {Code} {Status}",
                before.Id, exception.Code, exception.Status);
            return Unknown(language);
        }
    }

    private static TurnOutcome Describe(
        Domain.SiteInfo site, Domain.VersionInfo newest, IReadOnlyList<Domain.VersionInfo> versions,
        string language, decimal? charged)
    {
        // This is an exact, case-sensitive match on the engine's label.
        if (newest.Status == VersionFailed)
        {
            // Taking the first reason requires FailedReasons to give at least one entry for a
            // failed version.
            var reasons = VersionChecks.FailedReasons(newest);
            // Sentences drops blank parts, so no charge sentence appears when charged is null or
            // not above zero.
            var failed = Sentences(
                Texts.Get(reasons[0], language), Texts.Get(TextKeys.ResultUnchanged, language), Charged(charged, language));
            return new TurnOutcome(
                new ChatResultView(
                    "danger",
                    Texts.Get(TextKeys.ResultFailedTitle, language, newest.Number),
                    failed,
                    [new ChatResultActionView(Texts.Get(TextKeys.ResultRetry, language), null, null, true, null, null, null)],
                    Details(newest, reasons, language)),
                new ChatStepView(ChatEventMapper.StepChecking, Texts.Get(TextKeys.ToolChecksFailed, language), "failed"));
        }

        // A version with no release id counts as not on preview even when the stage release is
        // also null. Comparing the ids alone would treat two nulls as equal.
        if (newest.ReleaseId is null || newest.ReleaseId != site.LivePreviewRelease)
        {
            return new TurnOutcome(
                new ChatResultView(
                    "warning",
                    Texts.Get(TextKeys.ResultPendingTitle, language, newest.Number),
                    Sentences(Texts.Get(TextKeys.ResultPendingText, language), Charged(charged, language)),
                    [],
                    []),
                new ChatStepView(ChatEventMapper.StepDeploying, Texts.Get(TextKeys.ToolDeployFailed, language), "failed"));
        }

        // The live version is searched for only among the versions read, so one beyond them is
        // shown as no live version. Null ids are excluded so that a missing production release
        // matches nothing.
        var previous = versions.FirstOrDefault(version => version.ReleaseId != null && version.ReleaseId == site.LiveProdRelease);
        var now = previous is null ? Texts.Get(TextKeys.ResultNoLive, language) : Texts.Get(TextKeys.ResultStillLive, language, previous.Number);

        var success = new ChatResultView(
            "success",
            Texts.Get(TextKeys.ResultReadyTitle, language, newest.Number),
            Sentences(newest.Message, now, Charged(charged, language)),
            [
                new ChatResultActionView(
                    Texts.Get(TextKeys.StatePublish, language, newest.Number),
                    new ChatRouteView("post", RouteTemplates.SitePublish),
                    Texts.Get(TextKeys.ResultPublishConfirm, language), null,
                    Ended(BuilderStateFields.PublishState), new ChatActionBodyView(newest.Number), Current(BuilderStateFields.PublishVersion, newest.Number)),
                new ChatResultActionView(
                    Texts.Get(TextKeys.ResultUndo, language),
                    new ChatRouteView("post", RouteTemplates.SiteUndo),
                    Texts.Get(TextKeys.ResultUndoConfirm, language), null,
                    Ended(BuilderStateFields.PreviewState), new ChatActionBodyView(newest.Number), Current(BuilderStateFields.PreviewVersion, newest.Number)),
            ],
            Details(newest, [], language));
        // A ready version reports no step, since nothing failed.
        return new TurnOutcome(success, null);
    }

    private static TurnOutcome Unknown(string language) => new(
        new ChatResultView("warning", Texts.Get(TextKeys.ResultUnknownTitle, language), Texts.Get(TextKeys.ResultUnknownText, language), [], []),
        null);

    /// <summary>The condition under which the state a button started is over, so it can be offered again.</summary>
    private static ChatConditionView<string> Ended(string field) => new(StateRoute, field, [SiteStatuses.PublishDone, SiteStatuses.PublishFailed]);

    /// <summary>
    /// This holds while the state route still reports this version for the field, which ties the
    /// button to the version it was offered for.
    /// </summary>
    private static ChatConditionView<int> Current(string field, int version) => new(StateRoute, field, [version]);

    /// <summary>A sentence on what the turn was charged, or nothing when it was charged nothing.</summary>
    private static string? Charged(decimal? charged, string language) =>
        charged is > 0
            ? Texts.Get(TextKeys.ResultCharged, language, charged.Value.ToString("0.##", CultureInfo.InvariantCulture))
            : null;

    /// <summary>Whichever sentences are present, separated by a space; an empty entry takes no more separator with it than that.</summary>
    private static string Sentences(params string?[] sentences) => string.Join(' ', sentences.Where(sentence => !string.IsNullOrWhiteSpace(sentence)));

    /// <summary>What a version says about itself: the summary from the engine, followed by the translated report lines.</summary>
    private static IReadOnlyList<string> Details(Domain.VersionInfo version, IReadOnlyList<string> reasons, string language) =>
        new string?[] { VersionChecks.Summary(version, language) }
            .Concat(reasons.Select(reason => Texts.Get(reason, language)))
            .OfType<string>()
            .ToList();
}
