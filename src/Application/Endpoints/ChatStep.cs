using Hostpanel.Sdk.Plugins.Endpoints;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>One step of a relayed chat turn.</summary>
/// <param name="Event">The event to send on.</param>
/// <param name="ConversationId">The conversation the step belongs to; null when it names none.</param>
/// <param name="ForgetConversation">Whether the conversation should be forgotten.</param>
/// <param name="Text">The step's text.</param>
/// <param name="IsDone">Whether the step ends the turn.</param>
/// <param name="Failure">Why the turn failed; null when it did not.</param>
internal sealed record ChatStep(
    PluginEvent Event,
    Guid? ConversationId,
    bool ForgetConversation,
    string Text,
    bool IsDone,
    string? Failure = null);
