namespace Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

/// <summary>
/// Whether Square will take a payment for a location. A location that does not read as active
/// must not be asserted active.
/// </summary>
internal enum SquareLocationStatus
{
    /// <summary>Anything Square said other than active, or that it said nothing of.</summary>
    Unknown = 1,

    /// <summary>Active: Square will take a payment for it.</summary>
    Active = 2
}
