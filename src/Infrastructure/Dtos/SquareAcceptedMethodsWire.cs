using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// The <c>accepted_payment_methods</c> block.
/// </summary>
/// <remarks>
/// Every flag is omitted when unknown: writing an unchosen wallet as <c>false</c> asks
/// Square to refuse it explicitly.
/// </remarks>
internal sealed record SquareAcceptedMethodsWire(
    [property: JsonPropertyName("apple_pay"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? ApplePay,
    [property: JsonPropertyName("google_pay"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? GooglePay,
    [property: JsonPropertyName("cash_app_pay"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? CashAppPay,
    [property: JsonPropertyName("afterpay_clearpay"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? AfterpayClearpay);
