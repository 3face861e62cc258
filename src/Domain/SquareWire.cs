using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// Decodes Square's wire enums. Unknown or absent values stay distinguishable from known ones,
/// so an upstream enum this build does not know is never read as either success or failure.
/// </summary>
internal static class SquareWire
{
    /// <summary>Reads Square's payment status; anything unrecognised is <see cref="SquarePaymentStatus.Unknown"/>.</summary>
    public static SquarePaymentStatus PaymentStatus(string? wire) => wire switch
    {
        "PENDING" => SquarePaymentStatus.Pending,
        "COMPLETED" => SquarePaymentStatus.Completed,
        "CANCELED" => SquarePaymentStatus.Canceled,
        "FAILED" => SquarePaymentStatus.Failed,
        _ => SquarePaymentStatus.Unknown,
    };

    /// <summary>Reads Square's refund status; anything unrecognised is <see cref="SquareRefundStatus.Unknown"/>.</summary>
    public static SquareRefundStatus RefundStatus(string? wire) => wire switch
    {
        "PENDING" => SquareRefundStatus.Pending,
        "RECEIVED" => SquareRefundStatus.Received,
        "COMPLETED" => SquareRefundStatus.Completed,
        "FAILED" => SquareRefundStatus.Failed,
        _ => SquareRefundStatus.Unknown,
    };
}
