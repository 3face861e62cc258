/*
 * Checks a Square webhook signature header by recomputing an HMAC-SHA256 over the notification URL
 * and the raw body.
 */
using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

internal static class SquareWebhookSignature
{
    public const string HeaderName = "x-square-hmacsha256-signature";

    public static bool Matches(
        string notificationUrl,
        ReadOnlySpan<byte> body,
        string? signature,
        string signatureKey)
    {
        if (string.IsNullOrWhiteSpace(signature))
        {
            return false;
        }

        var url = Encoding.UTF8.GetBytes(notificationUrl);
        // The signed bytes are the UTF-8 URL followed directly by the body, with no separator.
        var signed = new byte[url.Length + body.Length];
        url.CopyTo(signed, 0);
        body.CopyTo(signed.AsSpan(url.Length));

        var expected = Convert.ToBase64String(
            HMACSHA256.HashData(Encoding.UTF8.GetBytes(signatureKey), signed));

        // Compares the Base64 digest with the trimmed header in fixed time; a length difference
        // returns false.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(expected),
            Encoding.UTF8.GetBytes(signature.Trim()));
    }
}
