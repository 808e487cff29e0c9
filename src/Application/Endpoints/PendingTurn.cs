namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The version count a turn opened against.</summary>
/// <param name="LastVersionNumber">The count when the click opened the feed.</param>
internal sealed record PendingTurn(int LastVersionNumber);
