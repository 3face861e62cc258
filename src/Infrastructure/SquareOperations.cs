namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure;

/// <summary>
/// The names of the calls to Square, kept in one place so every use spells them the same way.
/// </summary>
internal static class SquareOperations
{
    /// <summary>
    /// Each call's name is spelled only here, so every use changes together when one is renamed.
    /// </summary>
    public const string CreatePaymentLink = "create payment link";
    public const string GetOrder = "get order";
    public const string GetLocation = "get location";
    public const string CancelOrder = "cancel order";
    public const string GetPayment = "get payment";
    public const string ListDisputes = "list disputes";
    public const string GetRefund = "get refund";
    public const string CreateRefund = "create refund";
}
