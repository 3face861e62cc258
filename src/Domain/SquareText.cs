namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>Limits caller text without ever splitting a surrogate pair.</summary>
internal static class SquareText
{
    /// <summary>Returns at most <paramref name="maxLength"/> characters, never ending mid-pair.</summary>
    public static string Limit(string text, int maxLength)
    {
        // A zero or negative limit throws.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxLength);

        if (text.Length <= maxLength)
        {
            return text;
        }

        // If the last kept char is a high surrogate, it is dropped. With a limit of 5 and a pair
        // at indexes 4–5, the result is 4 chars.
        var cut = char.IsHighSurrogate(text[maxLength - 1]) ? maxLength - 1 : maxLength;
        return text[..cut];
    }
}
