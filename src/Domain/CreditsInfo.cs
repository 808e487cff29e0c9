namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>Cached customer credit balance as returned by the sites Credits service.</summary>
internal sealed record CreditsInfo(decimal Balance, decimal Held, decimal Available, bool Paused);
