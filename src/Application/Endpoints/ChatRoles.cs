namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The two roles a panel transcript and a builder request speak, so neither is spelled twice.</summary>
internal static class ChatRoles
{
    /// <summary>The account's side of the transcript.</summary>
    public const string User = "user";

    /// <summary>The builder's side of the transcript.</summary>
    public const string Assistant = "assistant";
}
