/*
 * Reports a Square action that the plugin declines or cannot complete, from bad settings to
 * unconfirmed refunds and cancels, as one exception tagged with a SquareRefusalKind. Because it
 * derives from InvalidOperationException, handlers that catch that type also catch it. The message
 * comes only from the kind plus up to two free-text slots.
 */
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain.Exceptions;

internal sealed class SquareRefusalException : InvalidOperationException
{
    /// <summary>
    /// Subject and detail fill the message slots; a kind that uses no slot ignores them, and a null
    /// slot prints as empty text in the interpolation.
    /// </summary>
    public SquareRefusalException(
        SquareRefusalKind kind,
        string? subject = null,
        string? detail = null)
        : base(BuildMessage(kind, subject, detail))
    {
        Kind = kind;
    }

    /// <summary>
    /// Lets callers branch on the reason without parsing the message text.
    /// </summary>
    public SquareRefusalKind Kind { get; }

    /// <summary>
    /// Most kinds that use a slot put a setting name, currency or payment id in subject.
    /// ModeMismatch puts the order's mode in subject and the configured mode in detail, and
    /// RefundNotAccepted puts Square's reported status in detail. A kind with no case here throws
    /// ArgumentOutOfRangeException while the message is being built.
    /// </summary>
    private static string BuildMessage(SquareRefusalKind kind, string? subject, string? detail) =>
        kind switch
        {
            SquareRefusalKind.SettingMissing =>
                $"Square: '{subject}' setting is required.",
            SquareRefusalKind.ModeSettingInvalid =>
                $"Square: the '{subject}' setting must be {SquareModes.ExpectedValues()}.",
            SquareRefusalKind.AccessTokenInvalid =>
                $"Square: the '{subject}' setting is not a valid access token.",
            SquareRefusalKind.UnsupportedCurrency =>
                $"Square: '{subject}' is not a currency this plugin charges in.",
            SquareRefusalKind.ModeMismatch =>
                $"Square: the order exists in {subject} mode, but the plugin is set to {detail} mode. " +
                "Set the 'mode' setting to match the order.",
            SquareRefusalKind.OrderNotPaid =>
                "Square: the order is not proven paid, so it cannot be refunded.",
            SquareRefusalKind.RefundedTotalUnreadable =>
                "Square: the refunded total of the payment cannot be read, so the refund is not sent.",
            SquareRefusalKind.RefundNotFound =>
                "Square: the refund was made already but its id cannot be found, so nothing is sent.",
            SquareRefusalKind.RefundNotAccepted =>
                $"Square: the refund of payment {subject} was not made, Square reports it as {detail}.",
            SquareRefusalKind.RefundWithoutId =>
                $"Square: the refund of payment {subject} came back without a refund id, so it cannot be confirmed.",
            SquareRefusalKind.CancelNotAccepted =>
                "Square: Square did not cancel the order.",
            SquareRefusalKind.EmailSettingInvalid =>
                $"Square: the '{subject}' setting is not an e-mail address.",
            SquareRefusalKind.FlagSettingInvalid =>
                $"Square: the '{subject}' setting must be true or false.",
            SquareRefusalKind.RefundNeedsOnePayment =>
                "Square: the order was paid with several payments, so it cannot be refunded here. Refund each payment in the Square dashboard.",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Not a refusal kind."),
        };
}
