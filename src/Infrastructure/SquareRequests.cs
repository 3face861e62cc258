using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Square.Domain;
using Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure;

/// <summary>
/// Builds Square request bodies from provider neutral input.
/// </summary>
internal static class SquareRequests
{
    // Bounds for the order reference and the note.
    private const int ReferenceMaxLength = 40;
    /// <summary>
    /// Bounds for the reference and note. The reference is limited to 40 characters and the note to
    /// 500.
    /// </summary>
    private const int NoteMaxLength = 500;

    /// <summary>
    /// The state value written into the order update. Sending it is what cancels the order.
    /// </summary>
    private const string CanceledState = "CANCELED";

    /// <summary>
    /// Builds the payment-link request.
    /// </summary>
    /// <remarks>
    /// The idempotency key travels in the body. The order reference and the note are bounded before they
    /// are sent.
    /// </remarks>
    public static string CreatePaymentLink(
        PaymentInstruction instruction,
        SquareCurrency currency,
        string locationId,
        IReadOnlyList<SquareOrderLine> lines,
        string? buyerEmail,
        string? merchantSupportEmail,
        SquareAcceptedMethods methods,
        string idempotencyKey)
    {
        // All line items take the single order currency's code, so one order never mixes
        // currencies.
        SquareOrderRequestWire order = new(
            LocationId: locationId,
            ReferenceId: SquareText.Limit(instruction.OrderNumber, ReferenceMaxLength),
            LineItems: lines
                .Select(l => new SquareLineItemWire(l.Name, l.Quantity, new SquareMoneyWire(l.UnitAmountMinor, currency.Alpha)))
                .ToList());

        // The wallet block is omitted entirely when the host has not named a method.
        SquareCheckoutOptionsWire options = new(
            RedirectUrl: instruction.ReturnUrl,
            MerchantSupportEmail: merchantSupportEmail,
            AcceptedPaymentMethods: methods.IsUnset
                ? null
                : new SquareAcceptedMethodsWire(methods.ApplePay, methods.GooglePay, methods.CashAppPay, methods.AfterpayClearpay));

        // With no buyer email the prepopulated block is null, so no buyer address is prefilled.
        SquarePaymentLinkRequestWire request = new(
            IdempotencyKey: idempotencyKey,
            Order: order,
            CheckoutOptions: options,
            PaymentNote: SquareText.Limit(instruction.OrderNumber, NoteMaxLength),
            PrePopulatedData: buyerEmail is null ? null : new SquarePrePopulatedDataWire(buyerEmail));

        // Serialized with default options, so member names come from the wire records' attributes.
        return JsonSerializer.Serialize(request);
    }

    /// <summary>
    /// Builds the refund request.
    /// </summary>
    public static string Refund(string paymentId, SquareCurrency currency, long amountMinor, string hostRefundId, string idempotencyKey) =>
        JsonSerializer.Serialize(new SquareRefundRequestWire(
            IdempotencyKey: idempotencyKey,
            PaymentId: paymentId,
            AmountMoney: new SquareMoneyWire(amountMinor, currency.Alpha),
            Reason: hostRefundId));

    /// <summary>
    /// Builds the order update that cancels — the order version is required.
    /// </summary>
    public static string CancelOrder(string locationId, long version, string idempotencyKey) =>
        JsonSerializer.Serialize(new SquareOrderUpdateRequestWire(
            IdempotencyKey: idempotencyKey,
            Order: new SquareOrderUpdateWire(locationId, version, CanceledState)));
}
