using System.Text.Json.Serialization;
using Dom = Renrelia.Hostpanel.Plugins.Square.Domain.SquareMoney;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Wire shape for Square's <c>Money</c> primitive — JSON-aware counterpart
/// to the <see cref="Dom"/> domain type.
/// </summary>
internal sealed record SquareMoneyWire(
    [property: JsonPropertyName("amount")] long? Amount,
    [property: JsonPropertyName("currency")] string Currency)
{
    /// <summary>
    /// Project this wire DTO into the pure domain value object.
    /// </summary>
    public Dom ToDomain() => new(Amount, Currency);
}
