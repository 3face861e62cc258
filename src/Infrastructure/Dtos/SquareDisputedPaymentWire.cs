/*
 * Holds the payment id nested inside a dispute's disputed_payment JSON object.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareDisputedPaymentWire(
    [property: JsonPropertyName("payment_id")] string PaymentId);
