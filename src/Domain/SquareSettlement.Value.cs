using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// The value-carrying part of <see cref="SquareSettlement"/>: the money, and the answer it
/// gives to each question a host would otherwise ask Square about it.
/// </summary>
internal sealed partial record SquareSettlement
{
    /// <summary>Whether this is one payment rather than several summed.</summary>
    public bool IsSinglePayment => !PaymentId.Contains(PaymentIdSeparator);

    /// <summary>The ids of the payments this settlement comprises.</summary>
    public IReadOnlyList<string> PaymentIds => SplitPaymentIds(PaymentId);

    /// <summary>
    /// The host's settling payment id, carried through unchanged.
    /// </summary>
    public string PaymentId { get; init; } = PaymentId;

    /// <summary>
    /// The gateway's payment status, verbatim.
    /// </summary>
    /// <remarks>
    /// Known names: <c>PENDING</c>, <c>COMPLETED</c>, <c>CANCELED</c>,
    /// <c>FAILED</c>. Read through <see cref="SquareWire.PaymentStatus"/>.
    /// </remarks>
    public string? RawStatus { get; init; } = RawStatus;

    /// <summary>
    /// The amount's currency, within the set the plugin accepts.
    /// </summary>
    public SquareCurrency Currency { get; init; } = Currency;

    /// <summary>
    /// The settled amount, in minor units of <see cref="Currency" />: strictly positive.
    /// </summary>
    public long AmountMinor { get; init; } = AmountMinor;

    /// <summary>
    /// The refunded total in that same currency.
    /// </summary>
    /// <remarks>
    /// <see langword="null"/> when it cannot be trusted — never read as none.
    /// </remarks>
    public long? RefundedMinor { get; init; } = RefundedMinor;

    /// <summary>
    /// The refunds named on the payment.
    /// </summary>
    public IReadOnlyList<string> RefundIds { get; init; } = RefundIds;
}
