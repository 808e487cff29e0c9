using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream.Extensions;

/// <summary>
/// Maps <see cref="SiteTarget"/> to the path segment the Site Manager uses.
/// </summary>
internal static class SiteTargetExtensions
{
    private const string StageSegment = "stage";
    private const string ProdSegment = "prod";

    /// <summary>
    /// Any other value, including the unnamed default 0, throws rather than producing an unknown
    /// path segment.
    /// </summary>
    public static string ToPathSegment(this SiteTarget target)
        => target switch
        {
            SiteTarget.Stage => StageSegment,
            SiteTarget.Prod => ProdSegment,
            _ => throw new ArgumentOutOfRangeException(nameof(target), target, "Not a site target."),
        };
}
