/*
 * Record of three strings: an identifier, a label and a state.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record ChatStepView(string Id, string Label, string State);
