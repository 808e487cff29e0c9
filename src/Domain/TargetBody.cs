    using System.Globalization;

    namespace Renrelia.Hostpanel.Plugins.Sites.Domain
    {
        /// <summary>
        /// The connection parameters a remote target is stored under. The prod target is the
        /// plugin-wide singleton; preview targets are keyed per owner.
        /// </summary>
        /// <param name="Host">The remote host's address.</param>
        /// <param name="Port">The remote SSH port.</param>
        /// <param name="User">The remote user.</param>
        /// <param name="Domain">The public website hostname on the host, the root of its target path.</param>
        /// <param name="PrivateKey">The PEM private key the plugin authenticates to the host with.</param>
        /// <param name="PreviewDomain">The host's sandbox hostname — the origin the preview frame is
        /// served under. Required for a preview target; unset a preview is served from prod's own
        /// origin, outside the isolation guarantee, and the lifecycle refuses it.</param>
        internal sealed record TargetBody(string Host, int Port, string User, string Domain, string PrivateKey, string? PreviewDomain)
        {
            /// <summary>
            /// Describes the target by its remote host and user — never its private-key material.
            /// </summary>
            /// <returns>A terse description of the target.</returns>
            public override string ToString()
            {
                // Replaces the record's generated ToString, which would print PrivateKey.
                // PreviewDomain is left out too. A target on port 2222 reads as "user@host:2222
                // (domain)".
                return string.Create(CultureInfo.InvariantCulture, $"{this.User}@{this.Host}:{this.Port} ({this.Domain})");
            }
        }
    }
