/*
 * Holds a name, a money amount and a location id, bound to snake_case JSON keys for
 * System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Only Name is declared nullable; price_money nests a SquareMoneyWire object.
/// </summary>
internal sealed record SquareQuickPayWire(
    [property: JsonPropertyName("name")] string? Name,
    [property: JsonPropertyName("price_money")] SquareMoneyWire PriceMoney,
    [property: JsonPropertyName("location_id")] string LocationId);
