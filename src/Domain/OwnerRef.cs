using System.Buffers;
using System.Security.Cryptography;

namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// Normalisation and validation of sites-app <c>owner_ref</c> values.
/// <c>owner_ref</c> is a CROSS-SYSTEM OPAQUE KEY, not a local application user id:
/// a shared application grants and reconciles by <c>(owner_ref, client_ref)</c>, so a
/// non-canonical value could split one client into two read identities.
/// Canonical form is trimmed and ASCII lower-cased; a valid value is 1 to 64 characters of
/// <c>[a-z0-9:_-]</c>. <see cref="FromClientRef"/> builds the deterministic owner for a
/// client reference: 40 hex characters of SHA-256 over the reference's UTF-8 bytes, behind
/// a caller-chosen 1 to 16 character prefix.
/// </summary>
internal static class OwnerRef
{
    /// <summary>
    /// Matches the sites-app <c>owner_ref</c> contract's 64-character bound; the
    /// caller-prefixed client-ref derivation fits inside it by construction (16 plus the 40
    /// hex tail behind one separator).
    /// </summary>
    public const int MaxLength = 64;

    /// <summary>The longest caller prefix <see cref="FromClientRef"/> accepts.</summary>
    public const int MaxPrefixLength = 16;

    /// <summary>SHA-256 tail length behind the prefix - 40 hex characters (160 bits).</summary>
    private const int HashLength = 40;

    /// <summary>
    /// The canonical form of <paramref name="value"/>: whitespace-trimmed, with ASCII
    /// capitals lower-cased and every other character kept. Null yields an empty string.
    /// The result has the trimmed value's length and is filled in one allocation.
    /// </summary>
    public static string Normalize(string? value)
    {
        var trimmed = (value ?? string.Empty).Trim();

        // Lower-case ASCII-only (A-Z folded, all other chars verbatim) rather than
        // string.ToLowerInvariant(), so the fold is length-preserving and fills the
        // allocation below exactly. Any non-ASCII letter fails IsValid's allow-list.
        return string.Create(trimmed.Length, trimmed, static (span, source) =>
        {
            for (var i = 0; i < source.Length; i++)
            {
                var c = source[i];
                // Folding adds 32 only inside A-Z: 'Q' becomes 'q', while 'É' is kept and then
                // fails the allow-list.
                span[i] = c is >= 'A' and <= 'Z' ? (char)(c + ('a' - 'A')) : c;
            }
        });
    }

    /// <summary>
    /// Validity is judged on the canonical form, so " AbC " passes; callers must store Normalize's
    /// result, not the raw value.
    /// </summary>
    public static bool IsValid(string? value)
    {
        var normalized = Normalize(value);
        var length = normalized.Length;
        // Null or whitespace-only input normalises to empty and fails here.
        return length > 0
            && length <= MaxLength
            && normalized.All(static c =>
                c is >= 'a' and <= 'z' or >= '0' and <= '9' or ':' or '_' or '-');
    }

    /// <summary>
    /// Whether <paramref name="prefix"/> is a usable caller prefix for
    /// <see cref="FromClientRef"/>: 1 to 16 lower-case ASCII letters or digits.
    /// </summary>
    public static bool IsValidPrefix(string? prefix) =>
        prefix is { Length: > 0 and <= MaxPrefixLength }
        && prefix.All(static c => c is >= 'a' and <= 'z' or >= '0' and <= '9');

    /// <summary>
    /// The deterministic owner for one client reference: <c>prefix:</c> plus the first 40
    /// lower-case hex characters of SHA-256 over the reference's UTF-8 bytes. Throws
    /// <see cref="ArgumentException"/> for an invalid prefix or a blank client reference: a
    /// blank reference would make every client one owner.
    /// </summary>
    public static string FromClientRef(string prefix, string clientRef)
    {
        if (!IsValidPrefix(prefix))
        {
            throw new ArgumentException(
                "The owner prefix must be 1 to 16 lowercase letters or digits.", nameof(prefix));
        }

        // The reference is hashed as given, untrimmed and case-sensitive, so "A1" and "a1" become
        // different owners.
        if (string.IsNullOrWhiteSpace(clientRef))
        {
            throw new ArgumentException(
                "The client reference must not be blank: every client would share one owner.",
                nameof(clientRef));
        }

        // Deterministic for the (prefix, reference) pair; the result always fits MaxLength.
        var digest = Convert.ToHexStringLower(
            SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(clientRef)));
        // With prefix "acme" the result is 4 + 1 + 40 = 45 characters; the longest, 16 + 1 + 40 =
        // 57, stays within 64.
        return prefix + ":" + digest[..HashLength];
    }
}
