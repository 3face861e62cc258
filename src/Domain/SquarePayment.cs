using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// A payment as Square reported it: the gateway's payment id, its status, the host's order
/// number, the money, the refunded total (<see langword="null"/> when Square omits it), and
/// the known refund ids.
/// </summary>
/// <param name="Id">The gateway's payment identifier. Never <c>null</c> here.</param>
/// <param name="Status">The payment status as the gateway reported it; nullability is deliberate.</param>
/// <param name="OrderId">The host's order number. Never <c>null</c> here.</param>
/// <param name="Amount">The payment amount.</param>
/// <param name="Refunded">The refunded total; <c>null</c> when not supplied.</param>
/// <param name="RefundIds">The known refund ids. Never <c>null</c> here.</param>
internal sealed record SquarePayment(
    string Id,
    string? Status,
    string OrderId,
    SquareMoney? Amount,
    SquareMoney? Refunded,
    IReadOnlyList<string> RefundIds)
{
    /// <summary>The closed status, or <see cref="SquarePaymentStatus.Unknown"/> when unrecognised.</summary>
    public SquarePaymentStatus Kind => SquareWire.PaymentStatus(Status);

    /// <summary>Whether this is the payment a host reference settles, by both ids together.</summary>
    public bool Settles(string paymentId, string orderId) =>
        string.Equals(Id, paymentId, StringComparison.Ordinal)
        && string.Equals(OrderId, orderId, StringComparison.Ordinal);

    /// <summary>The refunded total in minor units, checked against the payment amount's currency.</summary>
    /// <returns>
    /// <see cref="Refunded"/> in minor units; zero when no refunded total was supplied; or
    /// <c>null</c> when the amount is mismatched or invalid.
    /// </returns>
    public long? RefundedMinor()
    {
        // An omitted refunded total reads as nothing refunded. Only a total that is present but
        // unusable becomes null.
        if (Refunded is null)
        {
            return 0;
        }

        // With no payment amount there is no currency to check against, so any supplied refunded
        // total yields null.
        var currency = Amount?.CurrencyCode;
        // The currency codes are compared ignoring case. A negative refunded amount is rejected
        // like a currency mismatch.
        return currency is not null
            && string.Equals(Refunded.CurrencyCode, currency, StringComparison.OrdinalIgnoreCase)
            && Refunded.AmountMinor is { } minor && minor >= 0
                ? Refunded.AmountMinor
                : null;
    }
}
