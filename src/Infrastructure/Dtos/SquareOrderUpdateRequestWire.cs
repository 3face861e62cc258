using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Wire body for an order update: <c>{ idempotency_key, order: { location_id, version, state } }</c>.
/// The inner <see cref="Order"/> carries the location scope,
/// optimistic-concurrency version, and the new state.
/// </summary>
internal sealed record SquareOrderUpdateRequestWire(
    [property: JsonPropertyName("idempotency_key")] string IdempotencyKey,
    [property: JsonPropertyName("order")] SquareOrderUpdateWire Order);

/// <summary>
/// The order subset sent on update: the location it belongs to, the
/// version being updated, and the new state.
/// </summary>
internal sealed record SquareOrderUpdateWire(
    [property: JsonPropertyName("location_id")] string LocationId,
    [property: JsonPropertyName("version")] long Version,
    [property: JsonPropertyName("state")] string State);
