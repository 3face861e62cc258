/*
 * Maps Square's status strings onto closed enums. Each public method pairs one ordinal,
 * case-sensitive word table with its own fallback and hands both to the generic Parse, so a null,
 * a differently cased word or an unlisted word all read as the fallback.
 */
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// Decodes Square's wire enums. Unknown or absent values stay distinguishable from known ones,
/// so an upstream enum this build does not know is never read as either success or failure.
/// </summary>
internal static class SquareWire
{
    internal static readonly IReadOnlyDictionary<string, SquareOrderState> OrderStateWords =
        new Dictionary<string, SquareOrderState>(StringComparer.Ordinal)
        {
            ["COMPLETED"] = SquareOrderState.Completed,
            ["OPEN"] = SquareOrderState.Open,
            ["CANCELED"] = SquareOrderState.Canceled,
            ["DRAFT"] = SquareOrderState.Draft,
        };

    /// <summary>
    /// Only ACTIVE is listed, so every other location status reads as Unknown.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, SquareLocationStatus> LocationStatusWords =
        new Dictionary<string, SquareLocationStatus>(StringComparer.Ordinal)
        {
            ["ACTIVE"] = SquareLocationStatus.Active,
        };

    /// <summary>
    /// Only COMPLETED is listed, so PENDING, CANCELED and FAILED all read as Unknown;
    /// SquareSettlement.TryCreate therefore accepts COMPLETED payments alone as money.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, SquarePaymentStatus> PaymentStatusWords =
        new Dictionary<string, SquarePaymentStatus>(StringComparer.Ordinal)
        {
            ["COMPLETED"] = SquarePaymentStatus.Completed,
        };

    /// <summary>
    /// Rejected and Failed are listed so they stay distinct from Unknown; SquareRefund.IsAccepted
    /// counts only Pending and Completed as taken.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, SquareRefundStatus> RefundStatusWords =
        new Dictionary<string, SquareRefundStatus>(StringComparer.Ordinal)
        {
            ["PENDING"] = SquareRefundStatus.Pending,
            ["COMPLETED"] = SquareRefundStatus.Completed,
            ["REJECTED"] = SquareRefundStatus.Rejected,
            ["FAILED"] = SquareRefundStatus.Failed,
        };

    internal static readonly IReadOnlyDictionary<string, SquareDisputeState> DisputeStateWords =
        new Dictionary<string, SquareDisputeState>(StringComparer.Ordinal)
        {
            ["LOST"] = SquareDisputeState.Lost,
            ["ACCEPTED"] = SquareDisputeState.Accepted,
        };

    public static SquareOrderState OrderState(string? raw) =>
        Parse(raw, OrderStateWords, SquareOrderState.Unknown);

    public static SquarePaymentStatus PaymentStatus(string? raw) =>
        Parse(raw, PaymentStatusWords, SquarePaymentStatus.Unknown);

    public static SquareLocationStatus LocationStatus(string? raw) =>
        Parse(raw, LocationStatusWords, SquareLocationStatus.Unknown);

    public static SquareRefundStatus RefundStatus(string? raw) =>
        Parse(raw, RefundStatusWords, SquareRefundStatus.Unknown);

    /// <summary>
    /// Disputes fall back to Other rather than Unknown, so a null state or any word but LOST or
    /// ACCEPTED reads as Other.
    /// </summary>
    public static SquareDisputeState DisputeState(string? raw) =>
        Parse(raw, DisputeStateWords, SquareDisputeState.Other);

    /// <summary>
    /// The null check runs first because a Dictionary lookup throws on a null key.
    /// </summary>
    private static TEnum Parse<TEnum>(
        string? raw,
        IReadOnlyDictionary<string, TEnum> words,
        TEnum unknown)
        where TEnum : struct, Enum =>
        raw is not null && words.TryGetValue(raw, out var value) ? value : unknown;
}
