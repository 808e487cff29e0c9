/*
 * Record wrapping a single string, Text, as its only member.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record ChatTextView(string Text);
