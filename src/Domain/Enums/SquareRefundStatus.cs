namespace Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

/// <summary>
/// The statuses the refunds route can put on a refund.
///
/// Read loosely rather than parsed strictly, so a status name Square adds later does not
/// raise an error. <c>Completed</c> is a settled refund and <c>Rejected</c> a refused one;
/// the rest are a refund that has not, or has not verifiably, happened.
/// </summary>
/// <remarks>
/// Values start at one, so the default of the type is none of them.
/// </remarks>
#pragma warning disable CA1008, CA1707
internal enum SquareRefundStatus
{
    /// <summary>A status this service does not know.</summary>
    Unknown = 1,

    /// <summary>The refund has not been made yet and nothing forbids it being.</summary>
    Pending = 2,

    /// <summary>The refund has been made.</summary>
    Completed = 3,

    /// <summary>The refund was refused.</summary>
    Rejected = 4,

    /// <summary>The refund failed.</summary>
    Failed = 5
}
