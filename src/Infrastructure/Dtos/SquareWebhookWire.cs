/*
 * Deserializes a webhook's type and data, then flattens them into a domain event.
 */
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Square.Domain;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareWebhookWire(
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("data")] SquareWebhookDataWire Data)
{
    /// <summary>
    /// A missing data, object or dispute level leaves that field null instead of throwing.
    /// </summary>
    public SquareWebhookEvent ToDomain() => new(
        Type,
        Data?.Object?.OrderId(),
        Data?.Object?.Dispute?.DisputedPayment?.PaymentId);
}
