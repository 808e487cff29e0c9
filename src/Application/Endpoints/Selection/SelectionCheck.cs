namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Selection;

/// <summary>
/// The small closed taxonomy a selection check can land on.
/// </summary>
internal enum SelectionCheck
{
    /// <summary>
    /// Members are implicitly numbered 0–3, so default(SelectionCheck) is Valid.
    /// </summary>
    Valid,
    Stale,
    Unknown,
    Unavailable,
}
