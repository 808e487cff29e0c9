    using System;
    using System.Globalization;

    namespace Renrelia.Hostpanel.Plugins.Sites.Domain
    {
        /// <summary>
        /// A short-lived, single-use mint for the preview frame. The URL carries the one-time
        /// token in its fragment so the token never lands on the origin server, nor in any referrer
        /// or access log. It expires sooner than an ordinary view's delivery link: the grant behind
        /// it is one-time and the sandbox renews it for each view.
        /// </summary>
        /// <param name="Url">The preview page's address, token in the fragment.</param>
        /// <param name="ExpiresAt">When the page and its grant give up.</param>
        internal sealed record PreviewLinkInfo(string Url, DateTimeOffset ExpiresAt)
        {
            /// <summary>
            /// Replaces the record's generated ToString, which would print Url and with it the
            /// one-time token in its fragment; only the expiry is shown, as a round-trip ISO 8601
            /// stamp.
            /// </summary>
            public override string ToString()
            {
                return string.Create(CultureInfo.InvariantCulture, $"preview link (expires {this.ExpiresAt:O})");
            }
        }
    }
