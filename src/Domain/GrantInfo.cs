namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// The read-back grant view re-exposed by this controller - a fixed projection that never
/// includes the per-site public origin or any secret.
/// </summary>
/// <param name="ExternalRef">The grant's idempotency key.</param>
/// <param name="Granted">The amount originally granted.</param>
/// <param name="Spent">The amount recorded as spent so far.</param>
/// <param name="Unspent">The amount still spendable.</param>
/// <param name="Refunded">The amount refunded back.</param>
/// <param name="IsRefunded">Whether the grant has been refunded in full.</param>
internal sealed record GrantInfo(
    string ExternalRef,
    decimal Granted,
    decimal Spent,
    decimal Unspent,
    decimal Refunded,
    bool IsRefunded);
