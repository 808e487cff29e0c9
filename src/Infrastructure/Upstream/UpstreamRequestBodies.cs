/*
 * Immutable records that carry the fields of the upstream hosting mutation requests; they hold
 * data only, compare by value and do no validation of their own.
 */
using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream;

/// <summary>
/// Strongly-typed bodies for the upstream hosting mutation calls.
/// </summary>
internal sealed record NewSiteBody(string Slug, string DisplayName, string OwnerRef);

/// <summary>
/// Credits is decimal, so fractional amounts keep exact base-ten values.
/// </summary>
internal sealed record GrantBody(
    string OwnerRef,
    decimal Credits,
    string ExternalRef,
    string PackageCode);

/// <summary>
/// ConversationId is nullable, so a chat body may name no conversation.
/// </summary>
internal sealed record ChatBody(
    string OwnerRef,
    System.Guid SiteId,
    System.Guid? ConversationId,
    string Message,
    string Locale);

internal sealed record EditScopeBody(int BaseVersion, IReadOnlyList<string> Paths);

internal sealed record RollbackBody(int ExpectedVersion);

internal sealed record PreviewFrameOriginBody(string Origin);

internal sealed record OwnerInvoiceBody(string OwnerRef, string ExternalRef);

internal sealed record RevokeBody(string OwnerRef, string ExternalRef, decimal RefundedCredits);
