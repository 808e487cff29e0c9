namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// One page of re-exposed deployment history. <paramref name="PageNumber"/> is 1-based and
/// <paramref name="TotalCount"/> is the full count across all pages, so a client can page
/// through without a second count call.
/// </summary>
internal sealed record Page<T>(
    IReadOnlyList<T> Items,
    int PageNumber,
    int PageSize,
    int TotalCount);
