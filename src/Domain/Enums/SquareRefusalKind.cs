namespace Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

/// <summary>
/// What this plugin refuses a request for, as distinct from a call to Square that failed,
/// which is a <see cref="SquareFailureKind"/>. A wrong credential or a setting that is not
/// accepted does not clear itself later, so the host must be able to tell the two apart.
/// </summary>
#pragma warning disable CA1008
internal enum SquareRefusalKind
{
    /// <summary>The access token setting is empty or was never set.</summary>
    SettingMissing = 1,

    /// <summary>The mode setting holds neither Sandbox nor Production.</summary>
    ModeSettingInvalid = 2,

    /// <summary>Square refused the access token the setting holds.</summary>
    AccessTokenInvalid = 3,

    /// <summary>The invoice is in a currency Square's payment links do not take.</summary>
    UnsupportedCurrency = 4,

    /// <summary>The access token belongs to the other of Square's two accounts, so the link would be created where the payment could never be taken.</summary>
    ModeMismatch = 5,

    /// <summary>The order is not paid, so no refund can be read from it.</summary>
    OrderNotPaid = 6,

    /// <summary>The payment's refunded total could not be read, so what remains cannot be known.</summary>
    RefundedTotalUnreadable = 7,

    /// <summary>The refund the host asked for was not found.</summary>
    RefundNotFound = 8,

    /// <summary>The refund did not come back as the one the launch asked for.</summary>
    RefundNotAccepted = 9,

    /// <summary>The refund came back successful but named nothing to read it back by.</summary>
    RefundWithoutId = 10,

    /// <summary>The order would not take the cancellation, which leaves the link able to take payment.</summary>
    CancelNotAccepted = 11,

    /// <summary>The merchant support email setting holds something that is not an address.</summary>
    EmailSettingInvalid = 12,

    /// <summary>A setting that turns a method off holds a value that is neither on nor off.</summary>
    FlagSettingInvalid = 13,

    /// <summary>The order carries more than one payment, so the refund cannot be worked out without knowing which one to read it against.</summary>
    RefundNeedsOnePayment = 14
}
#pragma warning restore CA1008
