using System.Text.Json.Serialization;
using Dom = Renrelia.Hostpanel.Plugins.Square.Domain.SquarePayment;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Wire shape for a Square payment: its status, order, money and refunds.
/// </summary>
internal sealed record SquarePaymentWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("order_id")] string OrderId,
    [property: JsonPropertyName("amount_money")] SquareMoneyWire? AmountMoney = null,
    [property: JsonPropertyName("refunded_money")] SquareMoneyWire? RefundedMoney = null,
    [property: JsonPropertyName("refund_ids")] IReadOnlyList<string>? RefundIds = null)
{
    /// <summary>
    /// A missing refunded_money stays null, which the domain reads as nothing refunded; a missing
    /// refund_ids becomes an empty list.
    /// </summary>
    public Dom ToDomain() =>
        new(Id, Status, OrderId, AmountMoney?.ToDomain(), RefundedMoney?.ToDomain(), RefundIds ?? []);
}
