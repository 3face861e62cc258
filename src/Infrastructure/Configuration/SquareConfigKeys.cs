using Renrelia.Hostpanel.Plugins.Square.Domain;
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Configuration;

/// <summary>
/// Stored setting names. Changing a value stops settings already saved under the old name from
/// being found.
/// </summary>
internal static class SquareConfigKeys
{
    /// <summary>
    /// The active mode picks which of each sandbox/production key pair the helpers below return.
    /// </summary>
    public const string Mode = "mode";

    public const string Currency = "currency";

    /// <summary>
    /// Access token and location id are each kept twice, once per mode, so switching mode needs no
    /// re-entry.
    /// </summary>
    public const string SandboxAccessToken = "sandbox_access_token";

    public const string ProductionAccessToken = "production_access_token";

    public const string SandboxLocationId = "sandbox_location_id";

    public const string ProductionLocationId = "production_location_id";

    public const string MerchantSupportEmail = "merchant_support_email";

    public const string AcceptApplePay = "accept_apple_pay";

    public const string AcceptGooglePay = "accept_google_pay";

    public const string AcceptCashAppPay = "accept_cash_app_pay";

    public const string AcceptAfterpayClearpay = "accept_afterpay_clearpay";

    /// <summary>
    /// The signature key is per mode as well; a Sandbox key cannot check Production deliveries once
    /// modes are kept apart.
    /// </summary>
    public const string SandboxWebhookSignatureKey = "sandbox_webhook_signature_key";

    public const string ProductionWebhookSignatureKey = "production_webhook_signature_key";

    // The full webhook URL registered with Square, which Square signs over. Per-mode, so the
    // configuration can hold both a Sandbox and a Production (notification URL, signature key)
    // pair.
    public const string SandboxWebhookNotificationUrl = "sandbox_webhook_notification_url";

    public const string ProductionWebhookNotificationUrl = "production_webhook_notification_url";

    // Maps the plugin-wide Mode to the per-mode credential key.
    public static string AccessToken(SquareMode mode) => SquareModes.Select(mode, SandboxAccessToken, ProductionAccessToken);

    // Maps the plugin-wide Mode to the per-mode credential key.
    public static string LocationId(SquareMode mode) => SquareModes.Select(mode, SandboxLocationId, ProductionLocationId);

    // Maps the plugin-wide Mode to the per-mode credential key.
    public static string WebhookSignatureKey(SquareMode mode) => SquareModes.Select(mode, SandboxWebhookSignatureKey, ProductionWebhookSignatureKey);

    // Maps the plugin-wide Mode to the per-mode credential key. Selecting on the active mode
    // keeps the signed URL in step with the signature key the same mode configures.
    public static string WebhookNotificationUrl(SquareMode mode) => SquareModes.Select(mode, SandboxWebhookNotificationUrl, ProductionWebhookNotificationUrl);
}
