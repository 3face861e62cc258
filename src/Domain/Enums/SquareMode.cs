namespace Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

/// <summary>
/// Which Square a checkout speaks to, named on what the setting holds rather than on a
/// boolean.
/// </summary>
#pragma warning disable CA1008, CA1707
internal enum SquareMode
{
    /// <summary>The merchant's test account, for trying payments out.</summary>
    Sandbox = 1,

    /// <summary>The merchant's live account, where payments are taken.</summary>
    Production = 2
}
