using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;

namespace Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream.Extensions;

/// <summary>
/// Maps a chat instruction onto the AI service's chat body.
/// </summary>
internal static class ChatInstructionExtensions
{
    public static ChatBody ToBody(this ChatInstruction instruction)
        => new(instruction.OwnerRef, instruction.SiteId, instruction.ConversationId, instruction.Message, instruction.Locale);
}
