namespace Renrelia.Hostpanel.Plugins.Square.Domain;

using System.Collections.Generic;
using global::Hostpanel.Sdk.Plugins.Payment;
using System;
using System.Globalization;

/// <summary>
/// One line of a payment order summary: a name, a quantity string and a unit amount in minor units. The lines sum exactly to the charged total, because Square's payment rejects any mismatch.
/// </summary>
internal sealed record SquareOrderLine(string Name, string Quantity, long UnitAmountMinor);

/// <summary>
/// The order summary lines for a charge. They must sum exactly to the charged total or Square rejects the payment, so any invoice that cannot be reproduced to the minor unit is not attempted at all: the order then carries a single line for the invoice true to its exact total. A line never carries a zero amount — Square rejects those as well.
/// </summary>
internal static class SquareOrderLines
{
    // Both limits come from Square: the description allows 512 characters and a
    // payment-page order at most 500 lines.
    private const int NameMaxLength = 512;
    /// <summary>
    /// An invoice with more lines falls back to the single line rather than being truncated.
    /// </summary>
    private const int MaxLines = 500;
    private const int MaxQuantityDecimals = 5;
    /// <summary>
    /// Five optional places match MaxQuantityDecimals, so a supported quantity prints without loss
    /// or trailing zeros, e.g. 2.50 prints as "2.5".
    /// </summary>
    private const string QuantityFormat = "0.#####";

    /// <summary>
    /// The order summary for a charge — the invoice's own lines when they can stand for it exactly, otherwise a single line for the invoice itself. Never empty.
    /// </summary>
    public static IReadOnlyList<SquareOrderLine> For(
        IReadOnlyList<PaymentInvoiceLine>? invoiceLines,
        string fallbackName,
        long amountMinor)
    {
        // The fallback carries the whole amount at quantity "1", so it matches the total by
        // construction.
        return FromInvoice(invoiceLines, amountMinor) ?? new List<SquareOrderLine>(1)
        {
            new(SquareText.Limit(fallbackName, NameMaxLength), "1", amountMinor)
        };
    }

    /// <summary>
    /// The invoice's own lines when they reproduce the amount exactly. Any line with a non-positive amount, an unsupported quantity or an empty description disqualifies the whole set, and the lines must sum exactly to the amount.
    /// </summary>
    private static List<SquareOrderLine>? FromInvoice(
        IReadOnlyList<PaymentInvoiceLine>? invoiceLines,
        long amountMinor)
    {
        if (invoiceLines is null or { Count: 0 or > MaxLines })
        {
            return null;
        }

        var lines = new List<SquareOrderLine>(invoiceLines.Count);
        // The sum is decimal because a fractional quantity can give a non-whole total. For
        // example, 0.5 × 3 = 1.5 never equals a whole amount, so that invoice falls back.
        var lineSum = 0m;

        foreach (var line in invoiceLines)
        {
            // One unusable line rejects the whole invoice, because dropping it would break the
            // exact sum.
            if (line is null || string.IsNullOrWhiteSpace(line.Description)
                || line.UnitAmountMinor <= 0
                || !HasSupportedQuantity(line.Quantity))
            {
                return null;
            }

            lineSum += line.Quantity * line.UnitAmountMinor;
            lines.Add(new SquareOrderLine(
                SquareText.Limit(line.Description.Trim(), NameMaxLength),
                line.Quantity.ToString(QuantityFormat, CultureInfo.InvariantCulture),
                line.UnitAmountMinor));
        }

        return lineSum == amountMinor ? lines : null;
    }

    // Whole units are the common case; fractional quantities are allowed with up
    // to five decimal places.
    private static bool HasSupportedQuantity(decimal quantity) =>
        quantity > 0m && decimal.Round(quantity, MaxQuantityDecimals) == quantity;
}
