using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// Square's money as one settlement — the payment on an order, or every payment the host's id
/// is comprised of — or <see langword="null"/> when that settlement is unusable or is not yet money.
/// </summary>
internal sealed partial record SquareSettlement(
    string PaymentId,
    string? RawStatus,
    SquareCurrency Currency,
    long AmountMinor,
    long? RefundedMinor,
    IReadOnlyList<string> RefundIds)
{
    /// <summary>The separator the host records between the ids of a multi-method cart.</summary>
    public const char PaymentIdSeparator = '+';

    /// <summary>The payment ids the host's single id comprises, in the order it records them.</summary>
    /// <returns>Each non-empty entry, trimmed.</returns>
    public static IReadOnlyList<string> SplitPaymentIds(string transactionId) =>
        transactionId.Split(PaymentIdSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>Reads every payment the host's id is comprised of as one settlement.</summary>
    /// <param name="paymentIds">The split ids, in order.</param>
    /// <param name="payments">One read per id, in order.</param>
    /// <param name="orderId">The host's order number, required on every payment.</param>
    /// <returns>
    /// The shared result for one id; the aggregate for several — the summed money and the
    /// summed refunded total when every part reports one — when all are usable,
    /// single-currency, and completed; otherwise <c>null</c>.
    /// </returns>
    public static SquareSettlement? TryCreateAll(
        IReadOnlyList<string> paymentIds,
        IReadOnlyList<SquarePayment> payments,
        string orderId)
    {
        // Ids and payments are paired by position, so an empty list or a count mismatch cannot be
        // matched.
        if (paymentIds.Count == 0 || paymentIds.Count != payments.Count)
        {
            return null;
        }

        var parts = new List<SquareSettlement>(paymentIds.Count);
        for (var i = 0; i < paymentIds.Count; i++)
        {
            // One unusable part rejects the whole cart rather than settling a partial sum.
            var part = TryCreate(paymentIds[i], payments[i], orderId);
            if (part is null)
            {
                return null;
            }

            parts.Add(part);
        }

        // A single id returns its own settlement unchanged, including a null refunded total.
        if (parts.Count == 1)
        {
            return parts[0];
        }

        // Payments in different currencies cannot be summed into one amount.
        if (parts.Any(p => p.Currency.Alpha != parts[0].Currency.Alpha))
        {
            return null;
        }

        var amounts = 0L;
        long? refunded = 0;
        foreach (var part in parts)
        {
            // Checked before adding, so the sum rejects the cart instead of wrapping past
            // long.MaxValue.
            if (part.AmountMinor > long.MaxValue - amounts)
            {
                return null;
            }

            amounts += part.AmountMinor;
            // Once a part lacks a refunded total, or the sum would overflow, the total stays null
            // for good. For example, refunds 0 and 100 give 100, but 0 and null give null.
            refunded = refunded is { } total && part.RefundedMinor is { } partRefunded && partRefunded <= long.MaxValue - total
                ? total + partRefunded
                : null;
        }

        // Ids are rejoined from trimmed parts, so " a + b " becomes "a+b". Status and currency are
        // taken from the first part, since the checks above require every part to be completed and
        // in one currency.
        return new SquareSettlement(
            string.Join(PaymentIdSeparator, parts.Select(p => p.PaymentId)),
            parts[0].RawStatus,
            parts[0].Currency,
            amounts,
            refunded,
            parts.SelectMany(p => p.RefundIds).ToList());
    }

    /// <summary>Folds one completed, correlated payment into settlement money.</summary>
    /// <param name="settlingPaymentId">The host's settling id, present and equal to the payment id.</param>
    /// <param name="payment">The payment Square reported under that id.</param>
    /// <param name="orderId">The host's order number, required and equal to the payment's.</param>
    /// <returns>The settlement, or <c>null</c> when the read is not usable money.</returns>
    public static SquareSettlement? TryCreate(
        string? settlingPaymentId,
        SquarePayment? payment,
        string? orderId)
    {
        // Both the payment id and the order number must match ordinally. The right payment on
        // another order is rejected.
        if (settlingPaymentId is null
            || payment is null
            || !payment.Settles(settlingPaymentId, orderId))
        {
            return null;
        }

        // Pending, canceled, failed and unrecognised statuses are not yet money.
        if (payment.Kind != SquarePaymentStatus.Completed)
        {
            return null;
        }

        var currency = SquareCurrencies.FromAlpha(payment.Amount?.CurrencyCode);
        var amount = payment.Amount?.AmountMinor;
        // The currency must be one the plugin accepts, and the amount must be strictly positive.
        if (currency is null || amount is null or <= 0)
        {
            return null;
        }

        return new SquareSettlement(
            settlingPaymentId,
            payment.Status,
            currency,
            amount.Value,
            payment.RefundedMinor(),
            payment.RefundIds);
    }
}
