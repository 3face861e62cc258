using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// One tender of an order; only the payment it names is mapped.
/// </summary>
internal sealed record SquareTenderWire(
    [property: JsonPropertyName("payment_id")] string? PaymentId);
