/*
 * Holds a site as it arrives in a runtime response and turns it into the domain SiteInfo, passing
 * each field across in declaration order.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Sites.Domain;

namespace Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream;

/// <summary>
/// Wire contract for runtime site responses.
/// </summary>
internal sealed record SiteBody(
    Guid Id,
    string Slug,
    string DisplayName,
    string OwnerRef,
    string Status,
    TargetInfo Prod,
    int LastVersionNumber,
    string LiveStageRelease,
    string LiveProdRelease,
    string? PreviewFrameOrigin = null)
{
    /// <summary>
    /// Arguments are positional, so their order must match SiteInfo's constructor;
    /// PreviewFrameOrigin is null unless a value was supplied.
    /// </summary>
    public SiteInfo ToInfo() => new(
        Id, Slug, DisplayName, OwnerRef, Status, Prod,
        LastVersionNumber, LiveStageRelease, LiveProdRelease,
        PreviewFrameOrigin);
}
