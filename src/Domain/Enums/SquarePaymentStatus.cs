namespace Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

/// <summary>
/// How far a payment has gone, read loosely: a status this does not know of is not an error to
/// raise. Only the status the rules here act on is named; every other word Square has for a
/// payment is read as unknown.
/// </summary>
internal enum SquarePaymentStatus
{
    /// <summary>A status this does not know of, or one Square did not report at all.</summary>
    Unknown = 1,

    /// <summary>The payment went through.</summary>
    Completed = 2
}
