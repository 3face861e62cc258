using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A merchant location: its id, lifecycle status, card-charging currency and capabilities.
/// </summary>
internal sealed record SquareLocation(string Id, string Status, string CurrencyCode, IReadOnlyList<string> Capabilities)
{
    /// <summary>The capability under which Square exposes its payments API.
    /// </summary>
    public const string CardProcessing = "CREDIT_CARD_PROCESSING";
    /// <summary>
    /// The lifecycle status typed.
    /// </summary>
    public SquareLocationStatus Kind =>
        SquareWire.LocationStatus(Status);

    /// <summary>
    /// Whether this location is the one requested.
    /// </summary>
    public bool IsFor(string requestedId) =>
        string.Equals(Id, requestedId, StringComparison.Ordinal);
    /// <summary>
    /// Whether this location charges in the requested currency. The check is exact.
    /// </summary>
    public bool Charges(SquareCurrency currency) =>
        string.Equals(CurrencyCode, currency.Alpha, StringComparison.Ordinal);

    /// <summary>
    /// Whether the location takes cards.
    /// </summary>
    public bool TakesCards() =>
        Capabilities.Contains(CardProcessing, StringComparer.Ordinal);
}
