namespace Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;

/// <summary>Why a chat turn failed upstream: its code, status and message.</summary>
internal sealed record ChatFailure(string Code, int Status, string Message);

/// <summary>One instruction relayed into a site's chat.</summary>
internal sealed record ChatInstruction(string OwnerRef, Guid SiteId, Guid? ConversationId, string Message, string Locale);
