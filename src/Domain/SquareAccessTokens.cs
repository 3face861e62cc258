using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

// Access-token shape for Square tokens: a non-empty run of ASCII alphanumerics and the
// punctuation set (`- . _ ~ + / =`). Whitespace, quotes, CR/LF, braces, commas and other
// metacharacters are rejected.
internal static class SquareAccessTokens
{
    private const string AllowedPunctuation = "-._~+/=";

    /// <summary>
    /// All() is true on an empty string, so the Length check rejects empty; null throws.
    /// </summary>
    public static bool IsWellFormed(string token) => token.Length > 0 &&
                        token.All(c => char.IsAsciiLetterOrDigit(c) || AllowedPunctuation.Contains(c));
}
