namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Chat;

/// <summary>
/// A chat turn that has not finished yet.
/// </summary>
internal sealed record PendingTurn(int LastVersionNumber);
