/*
 * Reads only the order_id field from a webhook order or payment entry.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareWebhookOrderWire([property: JsonPropertyName("order_id")] string OrderId);
