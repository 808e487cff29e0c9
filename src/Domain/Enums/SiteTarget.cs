/*
 * Names the two site targets, stage and prod, each mapped to an upstream path segment.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;

internal enum SiteTarget
{
    Stage = 1,
    Prod = 2
}
