/*
 * Describes the checkout options JSON object: redirect_url is always written, while the support
 * email and accepted payment methods are left out of the payload whenever they are null.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareCheckoutOptionsWire(
    [property: JsonPropertyName("redirect_url")] string RedirectUrl,
    [property: JsonPropertyName("merchant_support_email"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? MerchantSupportEmail = null,
    [property: JsonPropertyName("accepted_payment_methods"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    SquareAcceptedMethodsWire? AcceptedPaymentMethods = null);
