using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Order body sent to Square: the location it belongs to, a caller-chosen
/// reference id, and its line items.
/// </summary>
internal sealed record SquareOrderRequestWire(
    [property: JsonPropertyName("location_id")] string LocationId,
    [property: JsonPropertyName("reference_id")] string ReferenceId,
    [property: JsonPropertyName("line_items")] IReadOnlyList<SquareLineItemWire> LineItems);
