using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// What finishing a turn leaves for the client to render: the card itself, and the corrected form
/// of the work feed step the turn just appended.
/// </summary>
/// <param name="Card">The client's card for the turn.</param>
/// <param name="CorrectedStep">The finished step's corrected form, or <see langword="null"/> when there is none.</param>
internal sealed record TurnOutcome(ChatResultView Card, ChatStepView? CorrectedStep);
