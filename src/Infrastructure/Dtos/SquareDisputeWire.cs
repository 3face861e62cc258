/*
 * Wire form of a single Square dispute, which maps to the domain dispute.
 */
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Square.Domain;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareDisputeWire(
    [property: JsonPropertyName("state")] string? State,
    [property: JsonPropertyName("disputed_payment")] SquareDisputedPaymentWire? DisputedPayment)
{
    /// <summary>
    /// A missing disputed_payment object gives a null payment id instead of throwing; State passes
    /// through unchanged.
    /// </summary>
    public SquareDispute ToDomain()
        => new(DisputedPayment?.PaymentId, State);
}
