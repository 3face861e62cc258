using System.Text.Json.Serialization;
using Dom = Renrelia.Hostpanel.Plugins.Square.Domain.SquareOrder;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// Wire shape for a Square order: id, state, tenders and version.
/// </summary>
internal sealed record SquareOrderWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("state")] string State,
    [property: JsonPropertyName("tenders")] IReadOnlyList<SquareTenderWire>? Tenders = null,
    [property: JsonPropertyName("version")] long? Version = null)
{
    /// <summary>
    /// Project this wire order into its pure domain representation.
    /// </summary>
    public Dom ToDomain()
    {
        // A missing tenders array becomes an empty list, so the domain order never gets null
        // payment ids; tender order is kept.
        var paymentIds = Tenders?.Select(t => t.PaymentId).ToList() ?? new List<string>();

        // Version stays null when the response omits it.
        return new Dom(Id, State, paymentIds, Version);
    }
}
