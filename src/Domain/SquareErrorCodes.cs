namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// Screens provider-supplied error codes before they are written into an operator-visible message.
/// </summary>
internal static class SquareErrorCodes
{
    private const int MaxLength = 64;

    public static string? Normalize(string? code)
    {
        if (string.IsNullOrEmpty(code) || code.Length > MaxLength)
        {
            return null;
        }

        foreach (var c in code)
        {
            // Only uppercase ASCII letters, digits and underscores pass; one other character
            // rejects the whole code rather than being stripped.
            if (!char.IsAsciiLetterUpper(c) && !char.IsAsciiDigit(c) && c != '_')
            {
                return null;
            }
        }

        return code;
    }
}
