/*
 * Deserializes a webhook's data object, whose order reference may sit under order_created,
 * order_updated or payment, alongside an optional dispute.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareWebhookObjectWire(
    [property: JsonPropertyName("order_created")] SquareWebhookOrderWire OrderCreated,
    [property: JsonPropertyName("order_updated")] SquareWebhookOrderWire OrderUpdated,
    [property: JsonPropertyName("payment")] SquareWebhookOrderWire Payment,
    [property: JsonPropertyName("dispute")] SquareDisputeWire Dispute = null)
{
    /// <summary>
    /// Returns the first order id found, checking created, then updated, then payment; otherwise
    /// null.
    /// </summary>
    public string OrderId() => OrderCreated?.OrderId ?? OrderUpdated?.OrderId ?? Payment?.OrderId;
}
