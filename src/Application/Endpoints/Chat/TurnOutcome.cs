using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Chat;

/// <summary>
/// The turn as <see cref="ChatResultView"/>, with the corrected progress step
/// shown alongside it.
/// </summary>
internal sealed record TurnOutcome(ChatResultView Card, ChatStepView CorrectedStep);
