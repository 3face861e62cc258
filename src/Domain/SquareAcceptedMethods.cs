namespace Renrelia.Hostpanel.Plugins.Square.Domain;

// The wallet methods the merchant has opted into, layered over the always-accepted card.
// Each method is a three-state Boolean: null means the stored setting left no opinion, so the
// plugin default applies; true turns the method on; false keeps it off.
internal sealed record SquareAcceptedMethods(bool? ApplePay, bool? GooglePay, bool? CashAppPay, bool? AfterpayClearpay)
{
    /// <summary>
    /// All four null, so IsUnset is true and the plugin default applies.
    /// </summary>
    public static SquareAcceptedMethods Unset { get; } = new(ApplePay: null, GooglePay: null, CashAppPay: null, AfterpayClearpay: null);

    // True only when every method is left null — no opinion at all, so the default applies.
    public bool IsUnset => ApplePay is null && GooglePay is null && CashAppPay is null && AfterpayClearpay is null;

    // Parses one stored yes/no flag: blank leaves the method unset (null), true/false turn it on
    // or off, and anything else is rejected — a typo in a config field must not silently
    // read as off.
    public static bool TryParseFlag(string raw, out bool? value)
    {
        // Null on both the blank path and the rejected path, so only the return value tells them
        // apart.
        value = null;
        if (string.IsNullOrWhiteSpace(raw))
        {
            return true;
        }

        // bool.TryParse ignores case, so "TRUE" turns a method on, while "yes" or "1" are
        // rejected.
        if (bool.TryParse(raw.Trim(), out var flag))
        {
            value = flag;
            return true;
        }

        return false;
    }
}
