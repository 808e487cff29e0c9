namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// One rendered field the client writes. The public origin and the token
/// signing secret are deliberately absent - the client never receives either.
/// </summary>
/// <param name="Id">The element's stable id - its orchestrator cell reference.</param>
/// <param name="Kind">The manifest element kind: <c>content</c>, <c>plugin</c> or <c>generator</c>.</param>
/// <param name="Value">The stored value; null for generators until the first activation mints one.</param>
/// <param name="Texts">Localised strings keyed by ISO language code.</param>
internal sealed record ElementInfo(
    string Id,
    string Kind,
    string? Value,
    IReadOnlyDictionary<string, string> Texts);
