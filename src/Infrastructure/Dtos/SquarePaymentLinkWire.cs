using System.Text.Json.Serialization;
using Dom = Renrelia.Hostpanel.Plugins.Square.Domain.SquarePaymentLink;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Wire shape for a Square payment link: the order id and the checkout URL,
/// projected into the <see cref="Dom"/> domain type.
/// </summary>
internal sealed record SquarePaymentLinkWire(
    [property: JsonPropertyName("order_id")] string OrderId,
    [property: JsonPropertyName("url")] string Url)
{
    /// <summary>
    /// Project this wire DTO into the pure domain value object.
    /// </summary>
    public Dom ToDomain() => new(OrderId, Url);
}
