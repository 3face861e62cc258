namespace Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

/// <summary>
/// A dispute's standing.
/// </summary>
internal enum SquareDisputeState
{
    /// <summary>Any other state.</summary>
    Other = 1,

    /// <summary>Lost, which leaves the charge with the cardholder.</summary>
    Lost = 2,

    /// <summary>Accepted by the merchant, which recovers nothing of the charge.</summary>
    Accepted = 3
}
