namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// Square's amount shape: a minor-unit count plus a three-letter currency. A missing component is kept as null.
/// </summary>
internal sealed record SquareMoney(long? AmountMinor, string? CurrencyCode);
