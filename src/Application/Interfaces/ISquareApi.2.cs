using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Square.Domain;

namespace Renrelia.Hostpanel.Plugins.Square.Application.Interfaces;

/// <summary>
/// The calls to Square, under the operations the gateway uses.
/// </summary>
internal interface ISquareApi
{
    /// <summary>Creates the order a shopper is sent to, with the page it then takes payment on.</summary>
    /// <param name="instruction">The payment to settle.</param>
    /// <param name="currency">Its currency.</param>
    /// <param name="locationId">The Square location the payment is taken for.</param>
    /// <param name="lines">The invoice's lines, with the discount as a line of its own.</param>
    /// <param name="buyerEmail">The buyer's address, where there is one.</param>
    /// <param name="merchantSupportEmail">Where a shopper reaches an actual person.</param>
    /// <param name="methods">The payment methods this gateway is set to accept.</param>
    /// <param name="idempotencyKey">Makes a retried creation ask for the same order.</param>
    /// <param name="ct">Cancels the request.</param>
    Task<SquarePaymentLink> CreatePaymentLinkAsync(
        PaymentInstruction instruction,
        SquareCurrency currency,
        string locationId,
        IReadOnlyList<SquareOrderLine> lines,
        string? buyerEmail,
        string? merchantSupportEmail,
        SquareAcceptedMethods methods,
        string idempotencyKey,
        CancellationToken ct);

    /// <summary>Reads the location a payment would be taken for.</summary>
    Task<SquareLocation> GetLocationAsync(string locationId, CancellationToken ct);

    /// <summary>Cancels the order behind an unpaid payment link, so the link stops taking payment.</summary>
    Task<SquareOrder> CancelOrderAsync(
        string orderId, long version, string locationId, string idempotencyKey, CancellationToken ct);

    /// <summary>Reads an order, which carries its state and any payment made against it.</summary>
    Task<SquareOrder> GetOrderAsync(string orderId, CancellationToken ct);

    /// <summary>Reads a payment, which carries its refunded totals.</summary>
    Task<SquarePayment> GetPaymentAsync(string paymentId, CancellationToken ct);

    /// <summary>Reads a refund.</summary>
    Task<SquareRefund> GetRefundAsync(string refundId, CancellationToken ct);

    /// <summary>Launches a refund of one payment.</summary>
    /// <param name="paymentId">The payment to be refunded.</param>
    /// <param name="currency">The currency the amount is drawn in.</param>
    /// <param name="amountMinor">The amount owed, in the currency's minor unit.</param>
    /// <param name="hostRefundId">The host's id for the refund.</param>
    /// <param name="idempotencyKey">Makes a retried launch ask for the same refund.</param>
    /// <param name="ct">Cancels the request.</param>
    Task<SquareRefund> CreateRefundAsync(
        string paymentId,
        SquareCurrency currency,
        long amountMinor,
        string hostRefundId,
        string idempotencyKey,
        CancellationToken ct);

    /// <summary>Reads one page of the disputes a location has.</summary>
    Task<SquareDisputePage> ListDisputesAsync(string locationId, string? cursor, CancellationToken ct);
}
