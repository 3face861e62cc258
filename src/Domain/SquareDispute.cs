using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// Payment ids must match exactly (ordinal, case-sensitive). A null id here matches only a null
/// argument.
/// </summary>
internal sealed record SquareDispute(string PaymentId, string State)
{
    public SquareDisputeState Kind => SquareWire.DisputeState(State);

    // True only when this dispute is against the named payment AND is in one of the states that
    // take the charge back, so a paid order must be pulled back to unpaid.
    public bool TookBack(string paymentId) =>
        string.Equals(PaymentId, paymentId, StringComparison.Ordinal)
        && Kind is SquareDisputeState.Lost or SquareDisputeState.Accepted;
}
