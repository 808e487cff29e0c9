    using System;

    namespace Renrelia.Hostpanel.Plugins.Sites.Domain
    {
        /// <summary>
        /// The caller-facing slice of a site aggregate: enough to mint a preview link, to aim a time
        /// view at the right release, and to put a change in front of its owner to be signed.
        /// </summary>
        /// <param name="Id">The site paper's identifier.</param>
        /// <param name="OwnerRef">Whose site this is — the account a change asks to be signed for.</param>
        /// <param name="Status">Where the site stands, as its domain owns the code (`live` or `archived`).</param>
        /// <param name="Prod">Where the live version is served; <c>null</c> until the site goes live.</param>
        /// <param name="LastVersionNumber">The newest version's number; `0` before the first publish.</param>
        /// <param name="LivePreviewRelease">The preview version's live release, if one is up.</param>
        /// <param name="LiveProdRelease">The live version's served release, if one is up.</param>
        /// <param name="PreviewFrameOrigin">
        /// The sandbox origin the preview frame is served on — the preview target's preview domain
        /// under a credentialed mint; <c>null</c> under a file mint. Isolating the frame off the app
        /// origin is the isolation guarantee, so a credentialed view renders only when this is set.
        /// </param>
        internal sealed record SiteInfo(Guid Id, string Slug, string DisplayName, string OwnerRef, string Status, TargetInfo? Prod, int LastVersionNumber, string? LivePreviewRelease, string? LiveProdRelease, string? PreviewFrameOrigin = null)
        {
        }
    }
