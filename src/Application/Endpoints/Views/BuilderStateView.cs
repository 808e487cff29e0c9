/*
 * Immutable record of builder display state: flags, labels, text and a notes map.
 */
using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

/// <summary>
/// PreviewVersion and PreviewRelease default to null and may be omitted; PublishVersion must always
/// be passed, even as null.
/// </summary>
internal sealed record BuilderStateView(
    string Headline,
    bool CanPublish,
    bool CanPreview,
    string PublishState,
    string BuilderPath,
    string OrderUrl,
    string Name,
    string Domain,
    string LiveText,
    string CreditsText,
    string PublishLabel,
    IReadOnlyDictionary<string, string> PreviewNotes,
    string PreviewState,
    int? PublishVersion,
    int? PreviewVersion = null,
    string? PreviewRelease = null
);
