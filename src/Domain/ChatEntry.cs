namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>One chat turn, mirrored back to the visitor without its section marker — the
/// visitor reads a drawer transcript, not Markdown source.</summary>
internal sealed record ChatEntry(string Role, string Text);
