namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// An element of the built site the customer could select. <paramref name="Kind"/>
/// is the builder's element family (<c>Heading</c>, <c>Image</c>, ...).
/// </summary>
internal sealed record SelectableElementInfo(
    string Id,
    string Kind,
    string? Value,
    IReadOnlyDictionary<string, string> Texts);
