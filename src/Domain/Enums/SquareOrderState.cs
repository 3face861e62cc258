namespace Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

/// <summary>
/// How far an order has gone, read loosely: a state this does not know of is read as
/// <see cref="Unknown"/> rather than as anything that decides the order.
/// </summary>
internal enum SquareOrderState
{
    /// <summary>Anything Square said other than the states below, or that it said nothing of.</summary>
    Unknown = 1,

    /// <summary>Paid in full.</summary>
    Completed = 2,

    /// <summary>Still open for payment, which is what the order is while its link is unclaimed.</summary>
    Open = 3,

    /// <summary>Cancelled.</summary>
    Canceled = 4,

    /// <summary>Saved and not yet opened for payment.</summary>
    Draft = 5
}
