namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>A chat turn recorded on a website's assistant conversation.</summary>
internal sealed record ConversationMessageInfo(Guid Id, string Role, string Content, bool Partial, DateTimeOffset CreatedAt);

/// <summary>Transient ledger status of a website's assistant conversation.</summary>
internal sealed record ConversationInfo(Guid Id, bool Running, DateTimeOffset? TurnStartedAt, IReadOnlyList<ConversationMessageInfo> Messages);
