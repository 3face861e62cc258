/*
 * Drives the Square payment gateway through SquareTestHost and checks its rules and failure paths.
 * Each test starts a host, optionally overriding single settings as key/value pairs, where a null
 * value leaves that setting unset. It acts through host.Gateway, and sometimes moves the Square
 * side directly with Square.Dispute. It then checks results, refusal kinds, HTTP replies, the
 * orders the gateway read, or the notifications Square queued. Every test builds its own host, so
 * no state carries from one test to the next.
 */
using System.Security.Cryptography;
using System.Text;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Square.Domain.Exceptions;
using SquareApiStandIn;

namespace Renrelia.Hostpanel.Plugins.Square.Tests;

/// <summary>The rules and error paths the gateway's jobs rest on.</summary>
public sealed class SquareGatewayRuleTests
{
    /// <summary>
    /// A relative path and a plain http URL must both be refused for lacking https before the
    /// gateway talks to Square.
    /// </summary>
    [Theory]
    [InlineData("/invoices/1")]
    [InlineData("http://panel.example.test/invoices/1")]
    public async Task CreateRefusesANonHttpsReturnUrlBeforeAnyRequest(string returnUrl)
    {
        // Without a token any request would fail, so only the early refusal can answer.
        var host = new SquareTestHost(("sandbox_access_token", null));

        await Assert.ThrowsAsync<ArgumentException>(
            () => host.Gateway.CreatePaymentAsync(new PaymentInstruction("INV-1", 100, returnUrl), default));
        // No notification was queued, which shows the refusal came before any order was made.
        Assert.Empty(host.Square.TakeNotifications());
    }

    /// <summary>
    /// Each case breaks one setting, and the refusal message must quote the offending name in
    /// single quotes. For currency that name is the bad value XYZ, not the key.
    /// </summary>
    [Theory]
    [InlineData("currency", "XYZ", nameof(SquareRefusalKind.UnsupportedCurrency), "XYZ")]
    [InlineData("mode", "prod", nameof(SquareRefusalKind.ModeSettingInvalid), "mode")]
    [InlineData("sandbox_location_id", " ", nameof(SquareRefusalKind.SettingMissing), "sandbox_location_id")]
    [InlineData("sandbox_access_token", "", nameof(SquareRefusalKind.SettingMissing), "sandbox_access_token")]
    [InlineData("accept_apple_pay", "yes", nameof(SquareRefusalKind.FlagSettingInvalid), "accept_apple_pay")]
    [InlineData("merchant_support_email", "support", nameof(SquareRefusalKind.EmailSettingInvalid), "merchant_support_email")]
    public async Task CreateRefusesABadSettingNamingIt(string key, string value, string kind, string named)
    {
        var host = new SquareTestHost((key, value));

        var refusal = await Assert.ThrowsAsync<SquareRefusalException>(() => host.CreateAsync());

        Assert.Equal(kind, refusal.Kind.ToString());
        Assert.Contains($"'{named}'", refusal.Message);
        // A bad setting is caught up front, so Square never queues a notification.
        Assert.Empty(host.Square.TakeNotifications());
    }

    /// <summary>
    /// The lines sum to 2 × 1000 + 1 × 500 = 2500, which differs from the 2600 amount. The gateway
    /// therefore drops them and sends one line named after the description, with quantity 1 at
    /// 2600.
    /// </summary>
    [Fact]
    public async Task CreateFallsBackToOneLineWhenTheInvoiceLinesMissTheAmount()
    {
        var host = new SquareTestHost();

        PaymentSession session = await host.Gateway.CreatePaymentAsync(
            new PaymentInstruction("INV-1", 2600, SquareTestHost.ReturnUrl, "Invoice 1", null,
                [new PaymentInvoiceLine("Hosting plan", 2, 1000), new PaymentInvoiceLine("Setup fee", 1, 500)]),
            default);

        // ReadSquareAsync returns the JSON Square holds for the path, so the test checks what was
        // really sent rather than what the gateway reports.
        var lines = (await host.ReadSquareAsync($"/v2/orders/{session.GatewayOrderId}"))["order"]!["line_items"]!.AsArray();
        var line = Assert.Single(lines)!;
        Assert.Equal(("Invoice 1", "1", 2600L),
            ((string?)line["name"], (string?)line["quantity"], (long)line["base_price_money"]!["amount"]!));
    }

    [Fact]
    public async Task CreatingTheSameInstructionTwiceYieldsTheSameOrder()
    {
        var host = new SquareTestHost();

        // A repeated identical instruction must return the same order id, while a different order
        // number must produce a new one.
        Assert.Equal(await host.CreateAsync(), await host.CreateAsync());
        Assert.NotEqual(await host.CreateAsync(), await host.CreateAsync(orderNumber: "INV-2"));
    }

    [Fact]
    public async Task StatusOfAnOrderNeitherModeKnowsStaysPending()
    {
        // An id unknown in both modes is not an error: the state stays Pending and the detail
        // carries NOT_FOUND.
        var status = await new SquareTestHost().Gateway.GetStatusAsync("SBX-ORDER-404", default);

        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.Pending, null, "NOT_FOUND"), status);
    }

    [Fact]
    public async Task StatusOfAnOrderTheOtherModeHoldsIsAModeMismatch()
    {
        var host = new SquareTestHost();
        string orderId = await host.CreateAsync();

        // The order was made in the default mode, so asking a production-mode gateway about it
        // must be refused as a mode mismatch rather than reported as not found.
        var refusal = await Assert.ThrowsAsync<SquareRefusalException>(
            () => host.With(("mode", "production")).GetStatusAsync(orderId, default));

        Assert.Equal(SquareRefusalKind.ModeMismatch, refusal.Kind);
    }

    /// <summary>
    /// Every case opens a dispute with EVIDENCE_REQUIRED and then moves it to the given state. Only
    /// LOST or ACCEPTED turn Paid into Disputed; a dispute still awaiting evidence leaves the
    /// payment Paid.
    /// </summary>
    [Theory]
    [InlineData("LOST", GatewayPaymentState.Disputed)]
    [InlineData("ACCEPTED", GatewayPaymentState.Disputed)]
    [InlineData("EVIDENCE_REQUIRED", GatewayPaymentState.Paid)]
    public async Task StatusIsDisputedOnlyOnceADisputeTookThePaymentBack(string state, GatewayPaymentState expected)
    {
        var host = new SquareTestHost();
        (string orderId, string paymentId) = await host.CreatePaidAsync();

        host.Square.Dispute(paymentId, "EVIDENCE_REQUIRED");
        host.Square.Dispute(paymentId, state);

        Assert.Equal(expected, (await host.Gateway.GetStatusAsync(orderId, default)).State);
    }

    [Fact]
    public async Task StatusFindsALostDisputeBeyondTheFirstPage()
    {
        var host = new SquareTestHost();
        // Three earlier lost disputes come before the one that matters. The status lookup must
        // follow the dispute listing past its first page to find it.
        for (int i = 0; i < 3; i++)
        {
            host.Square.Dispute((await host.CreatePaidAsync($"INV-{i}")).PaymentId, "LOST");
        }
        (string orderId, string paymentId) = await host.CreatePaidAsync("INV-LAST");
        host.Square.Dispute(paymentId, "LOST");

        Assert.Equal(GatewayPaymentState.Disputed, (await host.Gateway.GetStatusAsync(orderId, default)).State);
    }

    [Theory]
    [InlineData("sandbox_webhook_signature_key")]
    [InlineData("sandbox_webhook_notification_url")]
    public async Task WebhookWithoutKeyOrUrlAnswers503(string unset)
    {
        // With the signature key or notification URL unset, the webhook answers 503 instead of
        // trying to verify.
        var host = new SquareTestHost((unset, null));
        await host.CreateAsync();

        var reply = await host.PostAsync(host.Square.TakeNotifications()[0]);

        Assert.Equal(503, reply.Status);
    }

    [Fact]
    public async Task WebhookWithAWrongSignatureAnswers403AndReadsNothing()
    {
        var host = new SquareTestHost(("sandbox_webhook_signature_key", "other"));
        await host.CreateAsync();

        var reply = await host.PostAsync(host.Square.TakeNotifications()[0]);

        Assert.Equal(403, reply.Status);
        // A 403 must come before any order lookup, so OrdersRead stays empty.
        Assert.Empty(host.OrdersRead);
    }

    [Fact]
    public async Task WebhookWithASignedBodyThatIsNoNotificationAnswers400()
    {
        const string url = "https://panel.example.test/plugins/square/webhook";
        const string body = "not a notification";
        // The signature is Base64 of HMAC-SHA256 over the URL followed by the body. It is signed
        // with the key and URL the host expects, so verification passes and only parsing the body
        // can fail.
        string signature = Convert.ToBase64String(HMACSHA256.HashData(
            Encoding.UTF8.GetBytes("sandbox-signature-key-0001"), Encoding.UTF8.GetBytes(url + body)));

        var reply = await new SquareTestHost().PostAsync(new SquareNotification(
            url, Encoding.UTF8.GetBytes(body), new Dictionary<string, IReadOnlyList<string>> { ["X-Square-HmacSha256-Signature"] = [signature] }));

        Assert.Equal(400, reply.Status);
    }

    [Fact]
    public async Task WebhookForADisputeLooksThePaymentUpAndAsksForItsOrder()
    {
        var host = new SquareTestHost();
        (string orderId, string paymentId) = await host.CreatePaidAsync();
        // This drains the notifications left by creating and paying, so Single below sees only the
        // dispute notification.
        host.Square.TakeNotifications();
        host.Square.Dispute(paymentId, "EVIDENCE_REQUIRED");

        var reply = await host.PostAsync(host.Square.TakeNotifications().Single());

        Assert.Equal(200, reply.Status);
        // A dispute notification names a payment, not an order. The gateway must look up the
        // payment and then read exactly its order.
        Assert.Equal([orderId], host.OrdersRead);
    }

    [Fact]
    public async Task CancelOfACanceledOrderAnswersAlreadyCanceled()
    {
        var host = new SquareTestHost();
        string orderId = await host.CreateAsync();
        await host.Gateway.CancelPaymentAsync(orderId, default);

        // A second cancel must not fail; it reports AlreadyCanceled and echoes the order id.
        var again = await host.Gateway.CancelPaymentAsync(orderId, default);

        Assert.Equal(new PaymentCancelResult(PaymentCancelOutcome.AlreadyCanceled, orderId), again);
    }

    [Fact]
    public async Task CancelOfAPaidOrderAnswersAlreadySettled()
    {
        var host = new SquareTestHost();
        (string orderId, _) = await host.CreatePaidAsync();

        var result = await host.Gateway.CancelPaymentAsync(orderId, default);

        Assert.Equal(PaymentCancelOutcome.AlreadySettled, result.Outcome);
        // Cancelling a paid order reports AlreadySettled and leaves the payment Paid.
        Assert.Equal(GatewayPaymentState.Paid, (await host.Gateway.GetStatusAsync(orderId, default)).State);
    }

    [Fact]
    public async Task RefundRetriedAfterItWasMadeAnswersTheEarlierRefund()
    {
        var host = new SquareTestHost();
        (string orderId, string paymentId) = await host.CreatePaidAsync();
        var instruction = new RefundInstruction(orderId, "R-1", 600, 0);
        string first = await host.Gateway.RefundAsync(instruction, default);

        // The retry reuses refund key R-1 and changes only TransactionId to the payment id. It
        // must return the first refund and not add a second one.
        string retried = await host.Gateway.RefundAsync(instruction with { TransactionId = paymentId }, default);

        Assert.Equal(first, retried);
        var payment = (await host.ReadSquareAsync($"/v2/payments/{paymentId}"))["payment"]!;
        Assert.Single(payment["refund_ids"]!.AsArray());
    }

    [Fact]
    public async Task RefundOfAnUnpaidOrderIsRefused()
    {
        var host = new SquareTestHost();
        string orderId = await host.CreateAsync();

        var refusal = await Assert.ThrowsAsync<SquareRefusalException>(
            () => host.Gateway.RefundAsync(new RefundInstruction(orderId, "R-1", 100, 0), default));

        Assert.Equal(SquareRefusalKind.OrderNotPaid, refusal.Kind);
    }

    [Fact]
    public async Task RefundSquareRefusesSurfacesWithSquaresCode()
    {
        var host = new SquareTestHost();
        (string orderId, _) = await host.CreatePaidAsync();

        // Square's own refusal surfaces as SquareApiException with Square's error code and kind
        // Refused, not as a SquareRefusalException.
        var failure = await Assert.ThrowsAsync<SquareApiException>(
            () => host.Gateway.RefundAsync(new RefundInstruction(orderId, "R-1", 2501, 0), default));

        Assert.Equal(("REFUND_AMOUNT_INVALID", SquareFailureKind.Refused), (failure.Code, failure.Kind));
    }

    /// <summary>
    /// The two location ids must yield different health levels, Failed and Degraded.
    /// </summary>
    [Theory]
    [InlineData("LSBXEURO", PluginHealth.Failed)]
    [InlineData("LSBXNOCARD", PluginHealth.Degraded)]
    public async Task HealthReportsALocationThatCannotTakeThePayment(string locationId, PluginHealth expected)
    {
        var report = await new SquareTestHost(("sandbox_location_id", locationId)).Gateway.GetStatusAsync(default);

        Assert.Equal(expected, report.Health);
    }

    [Fact]
    public async Task HealthRefusesAMalformedToken()
    {
        // The token holds a space and a CR/LF pair, so it is refused as AccessTokenInvalid instead
        // of being sent in a header.
        var host = new SquareTestHost(("sandbox_access_token", "EAAA token\r\n"));

        var refusal = await Assert.ThrowsAsync<SquareRefusalException>(() => host.Gateway.GetStatusAsync(default));

        Assert.Equal(SquareRefusalKind.AccessTokenInvalid, refusal.Kind);
    }
}
