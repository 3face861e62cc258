/*
 * JSON shape of an order line item; quantity is serialized as a string, and the price is carried
 * as a nested money object.
 */
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Square.Domain;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareLineItemWire(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("quantity")] string Quantity,
    [property: JsonPropertyName("base_price_money")] SquareMoneyWire BasePriceMoney);
