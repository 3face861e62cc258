using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Wire body for a refund: the payment, the amount, and the host's refund id as the reason.
/// </summary>
internal sealed record SquareRefundRequestWire(
    [property: JsonPropertyName("idempotency_key")] string IdempotencyKey,
    [property: JsonPropertyName("payment_id")] string PaymentId,
    [property: JsonPropertyName("amount_money")] SquareMoneyWire AmountMoney,
    [property: JsonPropertyName("reason")] string Reason);
