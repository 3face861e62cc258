using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Payload for creating a Square payment link. The optional
/// <c>pre_populated_data</c> is left out of the JSON when null.
/// </summary>
internal sealed record SquarePaymentLinkRequestWire(
    [property: JsonPropertyName("idempotency_key")] string IdempotencyKey,
    [property: JsonPropertyName("order")] SquareOrderRequestWire Order,
    [property: JsonPropertyName("checkout_options")] SquareCheckoutOptionsWire CheckoutOptions,
    [property: JsonPropertyName("payment_note")] string PaymentNote,
    [property: JsonPropertyName("pre_populated_data"),
        JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    SquarePrePopulatedDataWire? PrePopulatedData = null);
