// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Enums): only the values the
// Square plug-in uses.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>How far a payment has gone.</summary>
public enum GatewayPaymentState
{
    Pending,
    Paid,
    Failed,
    Disputed,
}

/// <summary>What a cancel found or did.</summary>
public enum PaymentCancelOutcome
{
    AlreadySettled,
    AlreadyCanceled,
    CanceledNow,
}

/// <summary>A plug-in's health.</summary>
public enum PluginHealth
{
    Ok,
    Degraded,
    Failed,
}

/// <summary>What an HTTP exchange made through <c>PluginHttp</c> failed on.</summary>
public enum PluginHttpFault
{
    TooLarge,
    ForeignAddress,
    Transport,
    Timeout,
}
