    using System;
    using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;

    namespace Renrelia.Hostpanel.Plugins.Sites.Domain
    {
        /// <summary>
        /// The plugin's own per-site row beyond what the domain keeps: which `host_key` holds which
        /// target's private key, whether the site is still being assembled or already live, and when
        /// it was created. Rows are created when a site is created and updated when its state changes;
        /// a hard archive deletes the row.
        /// </summary>
        /// <param name="SiteId">The site this record belongs to.</param>
        /// <param name="ProdKeyId">The prod target's `host_key` identifier, or null until prod is connected.</param>
        /// <param name="State">Whether the site is being assembled or live; reconciled against prod's pointers.</param>
        /// <param name="CreatedAt">UTC creation timestamp.</param>
        /// <param name="LivePhpCli">The prod host's `php` binary for running a version migration over SSH, or null to use `php`.</param>
        /// <param name="PreviewPhpCli">The preview host's `php` binary for running a version migration over SSH, or null to use `php`.</param>
        internal sealed record SiteRecord(Guid SiteId, Guid? ProdKeyId, SiteState State, DateTimeOffset CreatedAt, string? LivePhpCli = null, string? PreviewPhpCli = null);
    }
