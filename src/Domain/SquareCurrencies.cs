/*
 * Looks up one of six supported currencies by its alphabetic code; an unknown or null code yields
 * null rather than throwing.
 */
using System;
using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

internal static class SquareCurrencies
{
    private static readonly SquareCurrency[] Supported =
    [
        new("AUD", "036"),
        new("CAD", "124"),
        new("EUR", "978"),
        new("GBP", "826"),
        new("JPY", "392"),
        new("USD", "840"),
    ];

    /// <summary>
    /// Matching ignores case, so "usd" finds the USD entry.
    /// </summary>
    public static SquareCurrency FromAlpha(string alpha) =>
        Supported.FirstOrDefault(c => string.Equals(c.Alpha, alpha, StringComparison.OrdinalIgnoreCase));
}
