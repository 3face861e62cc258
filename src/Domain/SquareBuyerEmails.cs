using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

// A buyer email we carry into a Square request body. Anything that fails these bounds is
// returned as null, exactly like an absent value.
internal static class SquareBuyerEmails
{
    private const int MaxLength = 254;

    private const char At = '@';

    public static string Normalize(string email)
    {
        var value = email?.Trim();

        if (string.IsNullOrEmpty(value) || value.Length > MaxLength)
        {
            return null;
        }

        // Checked after trimming, so only inner spaces or control characters reject, e.g. "a b@c".
        if (value.Any(c => char.IsWhiteSpace(c) || char.IsControl(c)))
        {
            return null;
        }

        var at = value.IndexOf(At);
        // Exactly one @ with text on both sides: "@x", "x@" and "a@b@c" all give null.
        if (at <= 0 || at >= value.Length - 1 || value.IndexOf(At, at + 1) >= 0)
        {
            return null;
        }

        // Returned trimmed but otherwise unchanged, case included.
        return value;
    }
}
