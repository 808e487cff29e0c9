/*
 * Declares the AI service calls the plugin makes: an access check, a credit balance, a grant
 * lifecycle (grant, revoke, read, pause, resume), starting a chat turn and reading a conversation.
 */
using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;
using Renrelia.Hostpanel.Plugins.Sites.Domain;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;

/// <summary>The AI service contract, ownerRef-scoped.</summary>
internal interface IAiSitesApi
{
    /// <summary>
    /// This member and StartChatAsync take no ownerRef parameter; every other member does.
    /// </summary>
    Task CheckAccessAsync(CancellationToken ct);
    Task<CreditsInfo> GetCreditsAsync(string ownerRef, CancellationToken ct);
    /// <summary>
    /// A grant is addressed by ownerRef plus externalRef, and RevokeAsync, GetGrantAsync,
    /// PauseAsync and ResumeAsync take that same pair.
    /// </summary>
    Task<GrantInfo> GrantAsync(
        string ownerRef, decimal credits, string externalRef,
        string packageCode, CancellationToken ct);
    Task<GrantInfo> RevokeAsync(
        string ownerRef, string externalRef, decimal refundedCredits,
        CancellationToken ct);
    Task<GrantInfo> GetGrantAsync(
        string ownerRef, string externalRef, CancellationToken ct);
    Task PauseAsync(string ownerRef, string externalRef, CancellationToken ct);
    Task ResumeAsync(string ownerRef, string externalRef, CancellationToken ct);
    Task<ChatTurn> StartChatAsync(
        ChatInstruction request, CancellationToken ct);
    /// <summary>
    /// A conversation is addressed by ownerRef, siteId and conversationId together.
    /// </summary>
    Task<ConversationInfo> GetConversationAsync(
        string ownerRef, Guid siteId, Guid conversationId,
        CancellationToken ct);
}
