/*
 * Immutable connection details for a target host, optionally with a preview domain.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

internal sealed record TargetInfo(
    string Host,
    int Port,
    string User,
    string Domain,
    bool HasKey,
    string? PreviewDomain = null);
