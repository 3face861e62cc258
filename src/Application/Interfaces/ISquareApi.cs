using Renrelia.Hostpanel.Plugins.Square.Domain;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Square.Application.Interfaces;

/// <summary>
/// The Square API.
/// </summary>
/// <remarks>
/// The payment instruction is the provider neutral request: its order number becomes the order
/// <c>reference_id</c> and its return URL the post-pay destination.
/// </remarks>
internal interface ISquareApi
{
    /// <summary>
    /// Creates the hosted pay link for an order, returning the URL the customer is sent to.
    /// </summary>
    /// <param name="instruction">The provider neutral request.</param>
    /// <param name="currency">The order currency, which determines the money shape.</param>
    /// <param name="locationId">The location the order is created against.</param>
    /// <param name="lines">The order's line items.</param>
    /// <param name="buyerEmail">The customer email, or null to show an empty field.</param>
    /// <param name="merchantSupportEmail">The support address to display, or null to fall back to the default.</param>
    /// <param name="methods">The explicitly accepted wallet methods, or unset to omit the block.</param>
    /// <param name="idempotencyKey">A key scoped to the invoice and amount.</param>
    /// <param name="ct">Cancellation.</param>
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

    /// <summary>
    /// Reads a location, for identifying the merchant and currency.
    /// </summary>
    /// <param name="locationId">The location identifier.</param>
    /// <param name="ct">Cancellation.</param>
    Task<SquareLocation> GetLocationAsync(string locationId, CancellationToken ct);

    /// <summary>
    /// Cancels an order, retiring its pay link, so a link we created is not left payable once we
    /// have given the customer up as paid.
    /// </summary>
    /// <param name="orderId">The Square order identifier.</param>
    /// <param name="version">The order's version, from the create response.</param>
    /// <param name="locationId">The location the order belongs to.</param>
    /// <param name="idempotencyKey">A key scoped to the order.</param>
    /// <param name="ct">Cancellation.</param>
    Task<SquareOrder> CancelOrderAsync(string orderId, long version, string locationId, string idempotencyKey, CancellationToken ct);

    /// <summary>
    /// Reads an order, for its state and its tender list.
    /// </summary>
    /// <param name="orderId">The Square order identifier.</param>
    /// <param name="ct">Cancellation.</param>
    Task<SquareOrder> GetOrderAsync(string orderId, CancellationToken ct);

    /// <summary>
    /// Reads a payment, for its state and its amounts.
    /// </summary>
    /// <param name="paymentId">The Square payment identifier.</param>
    /// <param name="ct">Cancellation.</param>
    Task<SquarePayment> GetPaymentAsync(string paymentId, CancellationToken ct);

    /// <summary>
    /// Reads a page of disputes for a location.
    /// </summary>
    /// <param name="locationId">The location to read.</param>
    /// <param name="cursor">A continuation cursor from a prior page, or null for the first.</param>
    /// <param name="ct">Cancellation.</param>
    Task<SquareDisputePage> ListDisputesAsync(string locationId, string? cursor, CancellationToken ct);

    /// <summary>
    /// Reads a refund.
    /// </summary>
    /// <param name="refundId">The Square refund identifier.</param>
    /// <param name="ct">Cancellation.</param>
    Task<SquareRefund> GetRefundAsync(string refundId, CancellationToken ct);

    /// <summary>
    /// Requests a refund against a payment.
    /// </summary>
    /// <param name="paymentId">The Square payment to refund.</param>
    /// <param name="currency">The payment's currency.</param>
    /// <param name="amountMinor">The amount to return, in minor units.</param>
    /// <param name="hostRefundId">The host refund identifier, kept as the Square reference.</param>
    /// <param name="idempotencyKey">A key scoped to the refund request.</param>
    /// <param name="ct">Cancellation.</param>
    Task<SquareRefund> CreateRefundAsync(
        string paymentId, SquareCurrency currency, long amountMinor, string hostRefundId, string idempotencyKey, CancellationToken ct);
}
