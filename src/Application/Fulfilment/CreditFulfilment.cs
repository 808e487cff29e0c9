using System.Globalization;
using Hostpanel.Sdk.Plugins.Fulfilment;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Fulfilment;

/// <summary>Grants, pauses and takes back the AI credits an invoice pays for.</summary>
/// <remarks>
/// The credits of an invoice are granted to the owner derived from its client, under a
/// purchase keyed by the invoice id. Start credits are granted once per client and
/// product, under a purchase keyed by the owner and the product.
/// </remarks>
internal sealed class CreditFulfilment(PluginSettings settings, IAiSitesApi ai, ILogger logger)
{
    /// <summary>
    /// The package code the start credits are granted under.
    /// </summary>
    public const string StartCreditsPackage = "isites.start-credits";

    /// <summary>The credit lines of an invoice enter the credits balance.</summary>
    public async Task PaidAsync(InvoicePaidContext context, CancellationToken ct)
    {
        // Throws when a credit line lacks positive whole credits in its metadata, so nothing below
        // runs for such an invoice.
        CreditLines lines = CreditLines.From(context.InvoiceId, context.Lines, settings);
        if (!lines.IsEmpty)
        {
            (string owner, string purchase) = Keys(context.InvoiceId, context.ClientRef);
            // Credits go under the invoice's own purchase key, which the refund advice, refund and
            // lapse calls rebuild from the same invoice id to find this grant.
            await ai.GrantAsync(owner, lines.Credits, purchase, lines.PackageCode, ct);

            // Resuming also lifts a pause left behind by a lapsed renewal.
            await ai.ResumeAsync(owner, purchase, ct);

            logger.LogInformation(
                "AI credits of invoice {InvoiceId} granted: {Credits}.",
                context.InvoiceId, lines.Credits);
        }

        // Runs even when the invoice has no credit lines, since start credits depend only on the
        // products the lines name.
        await StartCreditsAsync(context, ct);
    }

    /// <summary>
    /// How much of an invoice may be refunded, given the credits already used.
    /// </summary>
    public async Task<RefundAdvice> AdviseAsync(RefundAdviceContext context, CancellationToken ct)
    {
        // The default answer lets the whole requested amount through with no message.
        RefundAdvice allowed = new(context.RequestedAmount, null);
        CreditLines lines = CreditLines.From(context.InvoiceId, context.Lines, settings);
        if (lines.IsEmpty)
        {
            return allowed;
        }

        (string owner, string purchase) = Keys(context.InvoiceId, context.ClientRef);
        GrantInfo? grant = await ai.GetGrantAsync(owner, purchase, ct);

        // Besides a missing grant, this keeps the share below from dividing by zero.
        if (grant is null || grant.Granted <= 0)
        {
            return allowed;
        }

        // The share of the credit lines the grant still holds unspent, plus every other
        // line, rounded down to the cent.
        decimal takenBack = lines.CreditAmount * grant.Unspent / grant.Granted;
        decimal allowedAmount = Math.Floor((lines.OtherAmount + takenBack) * 100) / 100;
        // When the unspent share covers the request, the request is returned unchanged.
        if (allowedAmount >= context.RequestedAmount)
        {
            return allowed;
        }

        // Credits already taken back by a refund are not counted as used.
        decimal used = grant.Granted - grant.Unspent - grant.Refunded;
        return new RefundAdvice(
            allowedAmount,
            Texts.Get("refund.creditsUsed", Texts.DefaultLanguage, used, grant.Granted));
    }

    /// <summary>
    /// Takes back the part of the grant that matches the refunded amount.
    /// </summary>
    public async Task RefundedAsync(InvoiceRefundedContext context, CancellationToken ct)
    {
        CreditLines lines = CreditLines.From(context.InvoiceId, context.Lines, settings);
        // The positive credit amount also keeps the ratio below from dividing by zero or by a
        // negative sum.
        if (lines.IsEmpty || lines.CreditAmount <= 0)
        {
            return;
        }

        (string owner, string purchase) = Keys(context.InvoiceId, context.ClientRef);
        GrantInfo? grant = await ai.GetGrantAsync(owner, purchase, ct);

        if (grant is null)
        {
            // Nothing was granted for this invoice, so there is nothing to take back.
            logger.LogInformation(
                "Invoice {InvoiceId} was refunded but its AI credits were never granted; nothing to take back.",
                context.InvoiceId);
            return;
        }

        // What comes off the grant is proportional to the refunded share of the credit
        // lines, capped at the whole grant. The other lines are refunded first, as the
        // advice lets them through in full.
        decimal ratio = Math.Min(1, Math.Max(0, context.RefundedAmount - lines.OtherAmount) / lines.CreditAmount);
        // E.g. 25.00 refunded of 50.00 in credit lines, grant 1000: ratio 0.5, target 500; any
        // fraction of a credit is dropped.
        decimal target = Math.Floor(grant.Granted * ratio);
        await ai.RevokeAsync(owner, purchase, target, ct);

        logger.LogInformation(
            "AI credits of invoice {InvoiceId} taken back to {Target}.",
            context.InvoiceId, target);
    }

    /// <summary>
    /// Pauses the renewal credits of a subscription whose last invoice went unpaid.
    /// </summary>
    public async Task LapsedAsync(SubscriptionLapsedContext context, CancellationToken ct)
    {
        if (CreditLines.From(context.InvoiceId, context.Lines, settings).IsEmpty)
        {
            return;
        }

        (string owner, string purchase) = Keys(context.InvoiceId, context.ClientRef);
        // The pause goes under the lapsed invoice's purchase key.
        await ai.PauseAsync(owner, purchase, ct);

        logger.LogInformation(
            "AI credits renewal of invoice {InvoiceId} lapsed; the owner is paused.",
            context.InvoiceId);
    }

    /// <summary>
    /// Grants the start credits of every product on an invoice that carries them, once per
    /// client and product.
    /// </summary>
    private async Task StartCreditsAsync(InvoicePaidContext context, CancellationToken ct)
    {
        (string owner, _) = Keys(context.InvoiceId, context.ClientRef);
        // Distinct makes a product on several lines count once per invoice.
        foreach (int productId in context.Lines.Select(line => line.ProductId).Distinct())
        {
            // Products without configured start credits get none, whether or not their line is a
            // credits line.
            if (!settings.StartCredits.TryGetValue(productId, out long credits))
            {
                continue;
            }

            // One purchase per client and product, whichever invoice carries it.
            string purchase = string.Create(CultureInfo.InvariantCulture, $"{owner}-start-p{productId}");
            // The key holds no invoice id, so every paid invoice with this product sends the same
            // purchase key.
            await ai.GrantAsync(owner, credits, purchase, StartCreditsPackage, ct);

            logger.LogInformation(
                "AI start credits of product {ProductId} granted on invoice {InvoiceId}: {Credits} (once per client).",
                productId, context.InvoiceId, credits);
        }
    }

    /// <summary>
    /// The credits owner of an invoice's client and the purchase key of the invoice.
    /// </summary>
    private CreditKeys Keys(int invoiceId, string? clientRef)
    {
        // A whitespace-only reference is refused as well; no owner can be derived from it.
        if (string.IsNullOrWhiteSpace(clientRef))
        {
            // Every fulfilment call of the host names its client.
            throw new InvalidOperationException(
                $"Invoice {invoiceId} came without a client reference; the host sends one with every fulfilment call.");
        }

        string clientOwner = OwnerRef.FromClientRef(settings.OwnerPrefix, clientRef);
        // The purchase key depends only on the prefix and the invoice id, not on the client.
        return new CreditKeys(clientOwner, string.Create(CultureInfo.InvariantCulture, $"{settings.OwnerPrefix}-inv-{invoiceId}"));
    }
}

/// <summary>
/// The part of the lines of an invoice that are AI credits, and how many there are.
/// </summary>
/// <remarks>
/// A line counts as credits when its SKU is the credits SKU or its product is one of the
/// credits products. The package code is the SKU of the first credit line that has one,
/// otherwise the configured credits SKU.
/// </remarks>
internal sealed record CreditLines(long Credits, decimal CreditAmount, decimal OtherAmount, string PackageCode)
{
    /// <summary>Whether the invoice carries nothing for AI credits.</summary>
    public bool IsEmpty => Credits == 0;

    /// <summary>
    /// Sums up the credit lines of an invoice, the rest kept apart.
    /// </summary>
    public static CreditLines From(int invoiceId, IReadOnlyList<FulfilmentLine> lines, PluginSettings settings)
    {
        long credits = 0;
        decimal creditAmount = 0;
        decimal otherAmount = 0;
        string? packageCode = null;

        foreach (FulfilmentLine line in lines)
        {
            // The SKU is trimmed and compared without case; either match makes the line a credits
            // line.
            bool credit = string.Equals(line.Sku?.Trim(), settings.CreditsSku, StringComparison.OrdinalIgnoreCase)
                || settings.CreditsProductIds.Contains(line.ProductId);
            if (!credit)
            {
                // Every line that is not a credits line.
                otherAmount += line.Amount;
                continue;
            }

            // Quantity multiplies the per-unit credits, so a line of quantity 0 adds none.
            credits += PerUnit(invoiceId, line) * line.Quantity;
            creditAmount += line.Amount;
            // Only the first credit line with a SKU sets the package code.
            packageCode ??= line.Sku?.Trim().ToLowerInvariant();
        }

        return new CreditLines(credits, creditAmount, otherAmount, packageCode ?? settings.CreditsSku);
    }

    /// <summary>
    /// The amount of credits a single unit of a line carries, from its own metadata.
    /// </summary>
    private static long PerUnit(int invoiceId, FulfilmentLine line)
    {
        try
        {
            using System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.Parse(line.Metadata ?? string.Empty);
            if (document.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object
                && document.RootElement.TryGetProperty("credits", out System.Text.Json.JsonElement credits)
                && credits.ValueKind == System.Text.Json.JsonValueKind.Number
                && credits.TryGetInt64(out long count)
                && count > 0)
            {
                return count;
            }
        }
        catch (System.Text.Json.JsonException)
        {
            // Malformed metadata is reported the same way as missing credits.
        }

        // Reached for malformed JSON, a non-object root, and a missing, non-numeric, fractional,
        // too large or non-positive "credits".
        throw new InvalidOperationException(
            $"The AI credits line of invoice {invoiceId}, product {line.ProductId}, has no positive whole \"credits\" in its metadata.");
    }
}
