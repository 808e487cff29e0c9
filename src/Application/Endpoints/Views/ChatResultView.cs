/*
 * Record grouping a tone, a title, text, a list of ChatResultActionView actions and detail
 * strings.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record ChatResultView(
    string Tone,
    string Title,
    string Text,
    IReadOnlyList<ChatResultActionView> Actions,
    IReadOnlyList<string> Details);
