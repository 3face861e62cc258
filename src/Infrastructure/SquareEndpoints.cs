using Renrelia.Hostpanel.Plugins.Square.Domain;
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure;

/// <summary>
/// The Square API endpoints.
/// </summary>
internal static class SquareEndpoints
{
    /// <summary>
    /// The pinned API version, sent on every request.
    /// </summary>
    public const string ApiVersion = "2026-11-18";

    /// <summary>
    /// The payment links endpoint.
    /// </summary>
    public const string PaymentLinks = "/v2/online-checkout/payment-links";

    /// <summary>
    /// The refunds endpoint.
    /// </summary>
    public const string Refunds = "/v2/refunds";

    /// <summary>
    /// Per-resource paths stay private and are reached only through builders that escape the
    /// identifier. For example, an id "a/b" becomes "a%2Fb", so it cannot change the path.
    /// </summary>
    private const string Orders = "/v2/orders";
    private const string Payments = "/v2/payments";
    private const string Disputes = "/v2/disputes";
    private const string Locations = "/v2/locations";

    /// <summary>
    /// The only two origins a request URI is built on, and so the origin the final-host check
    /// compares against.
    /// </summary>
    private const string SandboxHost = "https://connect.squareupsandbox.com";
    private const string ProductionHost = "https://connect.squareup.com";

    /// <summary>
    /// Gets the API base address for an environment.
    /// </summary>
    /// <param name="mode">The selected mode.</param>
    public static string BaseAddress(SquareMode mode) => SquareModes.Select(mode, SandboxHost, ProductionHost);

    /// <summary>
    /// The order endpoint for one order.
    /// </summary>
    public static string Order(string orderId) => Orders + "/" + Uri.EscapeDataString(orderId);

    /// <summary>
    /// The location endpoint for one location.
    /// </summary>
    public static string Location(string locationId) => Locations + "/" + Uri.EscapeDataString(locationId);

    /// <summary>
    /// The payment endpoint for one payment.
    /// </summary>
    public static string Payment(string paymentId) => Payments + "/" + Uri.EscapeDataString(paymentId);

    /// <summary>
    /// The refund endpoint for one refund.
    /// </summary>
    public static string Refund(string refundId) => Refunds + "/" + Uri.EscapeDataString(refundId);

    /// <summary>
    /// The disputes endpoint for a location, with an optional continuation cursor.
    /// </summary>
    /// <remarks>
    /// The cursor is escaped like every other segment: Square's cursors are opaque and may carry characters
    /// that must not travel in a request line unescaped.
    /// </remarks>
    public static string DisputesOf(string locationId, string? cursor)
    {
        // The location id is escaped as a query value, so "a&b" becomes "a%26b" and cannot add a
        // second parameter.
        string path = Disputes + "?location_id=" + Uri.EscapeDataString(locationId);
        // Only null omits the cursor parameter. Any other value is appended, escaped.
        return cursor is null ? path : path + "&cursor=" + Uri.EscapeDataString(cursor);
    }
}
