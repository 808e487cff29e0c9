// Stands in for the panel's plugin SDK (Hostpanel.Sdk.Plugins.Fulfilment), which no registry serves:
// only the types and members the plugin uses, holding values and nothing more.
namespace Hostpanel.Sdk.Plugins.Fulfilment;

/// <summary>A plugin the panel calls on invoice events.</summary>
public interface IFulfilmentPlugin
{
    Task OnInvoicePaidAsync(InvoicePaidContext context, CancellationToken ct);

    Task<RefundAdvice> AdviseRefundAsync(RefundAdviceContext context, CancellationToken ct);

    Task OnInvoiceRefundedAsync(InvoiceRefundedContext context, CancellationToken ct);

    Task OnSubscriptionLapsedAsync(SubscriptionLapsedContext context, CancellationToken ct);
}

public sealed record FulfilmentLine(int ProductId, string? Sku, int Quantity, decimal Amount, string? Metadata);

public sealed record InvoicePaidContext(int InvoiceId, string? ClientRef, IReadOnlyList<FulfilmentLine> Lines);

public sealed record RefundAdviceContext(int InvoiceId, string? ClientRef, IReadOnlyList<FulfilmentLine> Lines, decimal RequestedAmount);

public sealed record InvoiceRefundedContext(int InvoiceId, string? ClientRef, IReadOnlyList<FulfilmentLine> Lines, decimal RefundedAmount);

public sealed record SubscriptionLapsedContext(int InvoiceId, string? ClientRef, IReadOnlyList<FulfilmentLine> Lines);

public sealed record RefundAdvice(decimal Amount, string? Message);
