/*
 * Holds the fields read from a Square webhook and decides what follow-up each one asks for: an
 * order to reread, or a disputed payment to look up.
 */
using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

internal sealed record SquareWebhookEvent(
    string? Type,
    string? OrderId,
    string? DisputedPaymentId = null)
{
    private static readonly string[] DisputeTypes =
    [
        "dispute.created",
        "dispute.state.updated",
    ];

    private static readonly string[] OrderTypes =
    [
        "order.created",
        "order.updated",
    ];

    private static readonly string[] PaymentTypes =
    [
        "payment.created",
        "payment.updated",
    ];

    /// <summary>
    /// Order and payment events both point at an order; event types match case-sensitively, and a
    /// blank id yields null.
    /// </summary>
    public string? OrderToRead =>
        Type is not null &&
        (OrderTypes.Contains(Type, StringComparer.Ordinal) ||
            PaymentTypes.Contains(Type, StringComparer.Ordinal)) &&
        !string.IsNullOrWhiteSpace(OrderId)
            ? OrderId.Trim()
            : null;

    /// <summary>
    /// Only the two dispute event types return the trimmed payment id.
    /// </summary>
    public string? PaymentToResolve =>
        Type is not null &&
            DisputeTypes.Contains(Type, StringComparer.Ordinal) &&
            !string.IsNullOrWhiteSpace(DisputedPaymentId)
                ? DisputedPaymentId.Trim()
                : null;
}
