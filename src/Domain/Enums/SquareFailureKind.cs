namespace Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

/// <summary>
/// What a call to Square failed on, so a caller can tell the reasons apart without reading the
/// exception's message.
/// </summary>
internal enum SquareFailureKind
{
    /// <summary>Square refused the call and named the reason.</summary>
    Refused = 1,

    /// <summary>The call did not complete in time.</summary>
    Timeout = 2,

    /// <summary>The connection to Square could not be made or did not finish.</summary>
    Transport = 3,

    /// <summary>Square, or Square's answer, could not be read.</summary>
    Unreadable = 4,

    /// <summary>The answer was larger than it is worth reading.</summary>
    TooLarge = 5,

    /// <summary>An address the answer led to that Square does not serve.</summary>
    ForeignAddress = 6,

    /// <summary>The answer did not say what the call needed.</summary>
    MissingOrderId = 7,

    /// <summary>The call was asked too fast.</summary>
    RateLimited = 8,

    /// <summary>Square failed to answer at all.</summary>
    ServerError = 9
}
