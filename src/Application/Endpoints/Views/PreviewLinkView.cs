/*
 * Immutable record pairing a Url string with a DateTimeOffset ExpiresAt, so the offset is kept.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record PreviewLinkView(string Url, DateTimeOffset ExpiresAt);
