using System;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Square.Domain;
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Square.Application;

/// <summary>
/// Turns what the orders endpoint said about a payment into the gateway's own status. A gateway
/// that cannot confirm the payment is not one that has found a fault in it, so an answer that
/// settles nothing is reported "pending" and read again later rather than refused.
/// </summary>
internal static class SquarePaymentStatusMapper
{
    /// <param name="order">The order Square answered for.</param>
    /// <param name="settlement">The payment, when the order settled on one.</param>
    /// <param name="requestedId">The order the gateway was asked about.</param>
    /// <param name="logger">Where a pending records what it was made of.</param>
    public static GatewayPaymentStatus Map(
        SquareOrder order,
        SquareSettlement? settlement,
        string requestedId,
        ILogger logger)
    {
        // An answer for another order says nothing about the one asked for. Reporting it as paid
        // or failed could settle the wrong order, so it is left pending and read again.
        if (!order.IsFor(requestedId))
        {
            logger.LogWarning(
                "Square order {OrderId} was asked for but the answer is for another order, so it is reported as pending",
                requestedId);
            return Pending(order);
        }

        // Only Completed and Canceled decide the order. Unknown, Open and Draft leave it pending.
        switch (order.Kind)
        {
            case SquareOrderState.Completed:
                return MapCompleted(order, settlement, requestedId, logger);
            case SquareOrderState.Canceled:
                return new GatewayPaymentStatus(GatewayPaymentState.Failed, null, order.State);
            case SquareOrderState.Unknown:
            case SquareOrderState.Open:
            case SquareOrderState.Draft:
                return Pending(order);
            default:
                // A SquareOrderState value not listed here throws, so a new state fails loudly
                // until it is mapped.
                throw new ArgumentOutOfRangeException(
                    nameof(order),
                    order.Kind,
                    "Unknown Square order state.");
        }
    }

    private static GatewayPaymentStatus MapCompleted(
        SquareOrder order,
        SquareSettlement? settlement,
        string requestedId,
        ILogger logger)
    {
        // A completed order is only reported paid when it settled on a payment. Without one there
        // is no payment id or amount to record.
        if (settlement is null)
        {
            logger.LogWarning(
                "Square order {OrderId} reads completed but its payment does not check out, so it is reported as pending",
                requestedId);
            return Pending(order);
        }

        // The amount is in the currency's minor unit, and the currency goes by its numeric code.
        return new GatewayPaymentStatus(
            GatewayPaymentState.Paid,
            settlement.PaymentId,
            settlement.RawStatus,
            settlement.AmountMinor,
            settlement.Currency.Numeric);
    }

    // The order's own state word travels with it, so the host records what the order was.
    private static GatewayPaymentStatus Pending(SquareOrder order)
        => new(GatewayPaymentState.Pending, null, order.State);
}
