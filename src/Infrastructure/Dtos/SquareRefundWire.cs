using System.Text.Json.Serialization;
using Dom = Renrelia.Hostpanel.Plugins.Square.Domain.SquareRefund;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Wire shape for a Square refund: its id, status and the reason it was asked with.
/// </summary>
internal sealed record SquareRefundWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("reason")] string? Reason = null)
{
    /// <summary>
    /// Project this wire DTO into the pure domain value object.
    /// </summary>
    public Dom ToDomain() => new(Id, Status, Reason);
}
