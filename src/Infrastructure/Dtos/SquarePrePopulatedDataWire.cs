using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// The <c>pre_populated_data</c> block: the buyer's address, filled in on the payment page.
/// </summary>
internal sealed record SquarePrePopulatedDataWire(
    [property: JsonPropertyName("buyer_email")] string BuyerEmail);
