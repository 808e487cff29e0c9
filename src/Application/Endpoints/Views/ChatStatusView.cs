/*
 * Record carrying one boolean, Running, as its only value.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record ChatStatusView(bool Running);
