// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Payment): only the members the
// Square plug-in calls, written from its callers.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>A gateway that takes an invoice's payment.</summary>
public interface IPaymentPlugin
{
    /// <summary>The numeric ISO 4217 code of the currency the gateway charges in.</summary>
    string CurrencyCode { get; }

    /// <summary>Starts a payment and answers where the payer is sent.</summary>
    Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct);

    /// <summary>Reads how far a payment has gone.</summary>
    Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct);

    /// <summary>Refunds part or all of a payment and answers the gateway's refund id.</summary>
    Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct);
}

/// <summary>A gateway that can withdraw an unpaid payment.</summary>
public interface IPaymentCancelPlugin
{
    /// <summary>Cancels an unpaid payment.</summary>
    Task<PaymentCancelResult> CancelPaymentAsync(string gatewayOrderId, CancellationToken ct);
}

/// <summary>What the host asks a gateway to charge.</summary>
public sealed record PaymentInstruction(
    string OrderNumber,
    long AmountMinor,
    string ReturnUrl,
    string? Description = null,
    string? PayerEmail = null,
    IReadOnlyList<PaymentInvoiceLine>? Lines = null);

/// <summary>One line of the invoice being paid.</summary>
public sealed record PaymentInvoiceLine(string Description, decimal Quantity, long UnitAmountMinor);

/// <summary>A started payment: the gateway's order id and the page the payer is sent to.</summary>
public sealed record PaymentSession(string GatewayOrderId, string Url);

/// <summary>How far a payment has gone, with its amount and currency once it is paid.</summary>
public sealed record GatewayPaymentStatus(
    GatewayPaymentState State,
    string? PaymentId,
    string? Detail,
    long? AmountMinor = null,
    string? CurrencyNumeric = null);

/// <summary>What the host asks a gateway to refund.</summary>
public sealed record RefundInstruction(
    string GatewayOrderId,
    string RefundId,
    long AmountMinor,
    long AlreadyRefundedMinor,
    string? TransactionId = null);

/// <summary>What a cancel did.</summary>
public sealed record PaymentCancelResult(PaymentCancelOutcome Outcome, string? GatewayOrderId = null);
