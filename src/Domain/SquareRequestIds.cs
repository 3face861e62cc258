using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// The plugin's deterministic idempotency keys.
/// <para>
/// A host reference alone — which is caller-supplied and reusable across retries with different
/// other fields — does not discriminate reuse. A key is therefore the hash of every
/// identity-bearing input an operation carries, in a fixed order and a fixed encoding:
/// 43 URL-safe characters with the padding trimmed.
/// </para>
/// </summary>
internal static class SquareRequestIds
{
    /// <summary>Separates fields without colliding with any value they can legitimately contain.</summary>
    private const char FieldSeparator = '\n';

    /// <summary>Separates order lines, each of which is itself several fields.</summary>
    private const char LineSeparator = '\u001E';

    /// <summary>Distinguishes a cancel key from any create key over the same reference.</summary>
    private const string CancelWord = "cancel";

    /// <summary>Hashes a create request's identity: its body, including every line, and every flag.</summary>
    public static string ForPaymentLink(
        string orderNumber,
        long amountMinor,
        string currencyAlpha,
        string locationId,
        string returnUrl,
        string description,
        string? buyerEmail = null,
        string? merchantSupportEmail = null,
        IReadOnlyList<SquareOrderLine>? lines = null,
        SquareAcceptedMethods? methods = null) =>
        Digest(string.Join(
            FieldSeparator,
            orderNumber,
            amountMinor.ToString(CultureInfo.InvariantCulture),
            currencyAlpha,
            locationId,
            returnUrl,
            description ?? string.Empty,
            buyerEmail ?? string.Empty,
            merchantSupportEmail ?? string.Empty,
            string.Join(
                LineSeparator,
                (lines ?? Array.Empty<SquareOrderLine>()).Select(
                    l => $"{l.Name}{FieldSeparator}{l.Quantity}{FieldSeparator}{l.UnitAmountMinor}")),
            MethodsText(methods)));

    /// <summary>Hashes a cancel's identity: the host's reference and the host's version verbatim.</summary>
    public static string ForCancel(string orderId, long version)
    {
        // A blank reference is rejected before hashing, so no cancel key is ever built over an
        // empty order id.
        ArgumentException.ThrowIfNullOrWhiteSpace(orderId);

        // The leading word keeps this key apart from a create key, whose first field is the order
        // number.
        return Digest(string.Join(
            FieldSeparator,
            CancelWord,
            orderId,
            version.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>Hashes a refund's identity: nothing but the host's refund reference.</summary>
    public static string ForRefund(string refundId)
    {
        // Every retry under the same host refund reference reuses this key, whatever else the
        // refund carries.
        ArgumentException.ThrowIfNullOrWhiteSpace(refundId);
        return Digest(refundId);
    }

    /// <summary>
    /// The flags as one fixed-width token, so two requests differing only in a flag never share
    /// a key. Empty when nothing was sent, matching a create that sends no options block at all.
    /// </summary>
    private static string MethodsText(SquareAcceptedMethods? methods)
    {
        // Unset flags hash the same as no flags, so sending an empty options block never changes
        // the key.
        if (methods is null || methods.IsUnset)
        {
            return string.Empty;
        }

        // Four positions in a fixed order: null is "-", true is "1", false is "0". Apple Pay on
        // and the rest unsent gives "1,-,-,-".
        return string.Join(
            ',',
            new bool?[] { methods.ApplePay, methods.GooglePay, methods.CashAppPay, methods.AfterpayClearpay }
                .Select(m => m is null ? "-" : m.Value ? "1" : "0"));
    }

    /// <summary>Hashes and encodes so the key is opaque, URL-safe, and 43 characters long.</summary>
    private static string Digest(string text) =>
        Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)))
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
}
