namespace Renrelia.Hostpanel.Plugins.Sites.Domain;
/// <summary>
/// Idempotency keys for the Credits service: the module-owner key and the purchase key of a
/// website entitlement.
/// </summary>
internal sealed record CreditKeys(string Owner, string Purchase);
