/*
 * Drives SquarePaymentGateway through each job the host asks of it: creating a payment link,
 * reading status, handling a signed webhook, reporting health, cancelling, refunding, and exposing
 * its currency code. SquareTestHost feeds the gateway sandbox settings and routes its HTTP calls
 * to a Square handler. Tests check results through the gateway or by reading Square resources
 * directly, and some move an order on through host.Square between calls. Each test builds a new
 * host, so no orders or notifications carry over.
 */
using System.Text;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Square.Tests;

/// <summary>One test a job the host asks of the gateway, end to end over the stand-in.</summary>
public sealed class SquareGatewayJobTests
{
    [Fact]
    public async Task CreatePaymentMakesALinkWhoseOrderCarriesTheInvoiceLines()
    {
        var host = new SquareTestHost();

        PaymentSession session = await host.Gateway.CreatePaymentAsync(
            new PaymentInstruction("INV-1", 2500, SquareTestHost.ReturnUrl, "Invoice 1", "payer@example.com",
                [new PaymentInvoiceLine("Hosting plan", 2, 1000), new PaymentInvoiceLine("Setup fee", 1, 500)]),
            default);

        // The host's settings choose sandbox mode, so the link must come from the sandbox domain.
        Assert.StartsWith("https://sandbox.square.link/", session.Url);
        var order = (await host.ReadSquareAsync($"/v2/orders/{session.GatewayOrderId}"))["order"]!;
        Assert.Equal("INV-1", (string?)order["reference_id"]);
        // 2 × 1000 + 1 × 500 = 2500 matches the instruction amount, so the invoice lines are
        // expected on the order rather than a single fallback line.
        Assert.Equal(2500, (long)order["total_money"]!["amount"]!);
        Assert.Equal(
            ["Hosting plan x2", "Setup fee x1"],
            order["line_items"]!.AsArray().Select(l => $"{l!["name"]} x{l["quantity"]}"));
    }

    [Fact]
    public async Task StatusIsPendingWhileOpenAndPaidOncePaid()
    {
        var host = new SquareTestHost();
        string orderId = await host.CreateAsync(2500);

        Assert.Equal(GatewayPaymentState.Pending, (await host.Gateway.GetStatusAsync(orderId, default)).State);
        // Pay completes the order at Square and returns the new payment id.
        string paymentId = host.Square.Pay(orderId);

        // "840" is the numeric code of the default currency, as the empty-setting row of the last
        // test shows.
        Assert.Equal(
            new GatewayPaymentStatus(GatewayPaymentState.Paid, paymentId, "COMPLETED", 2500, "840"),
            await host.Gateway.GetStatusAsync(orderId, default));
    }

    [Fact]
    public async Task ASignedPaymentNotificationAsksTheHostToReadItsOrder()
    {
        var host = new SquareTestHost();
        (string orderId, _) = await host.CreatePaidAsync();
        // Paying raises several notifications; only the payment.created one is posted.
        var payment = host.Square.TakeNotifications()
            .Single(n => Encoding.UTF8.GetString(n.Body).Contains("\"payment.created\""));

        var reply = await host.PostAsync(payment);

        Assert.Equal(200, reply.Status);
        // The handler does not settle the payment itself. It asks the host to read the order,
        // which SquareTestHost records in OrdersRead.
        Assert.Equal([orderId], host.OrdersRead);
    }

    [Fact]
    public async Task HealthIsOkForTheActiveConfiguredLocation()
    {
        var report = await new SquareTestHost().Gateway.GetStatusAsync(default);

        Assert.Equal(PluginHealth.Ok, report.Health);
    }

    [Fact]
    public async Task CancelWithdrawsAnUnpaidLinkAndTheOrderThenReadsFailed()
    {
        var host = new SquareTestHost();
        string orderId = await host.CreateAsync();

        var result = await host.Gateway.CancelPaymentAsync(orderId, default);

        Assert.Equal(new PaymentCancelResult(PaymentCancelOutcome.CanceledNow, orderId), result);
        Assert.Equal(GatewayPaymentState.Failed, (await host.Gateway.GetStatusAsync(orderId, default)).State);
    }

    [Fact]
    public async Task RefundReturnsSquaresRefundIdAndGrowsTheRefundedTotal()
    {
        var host = new SquareTestHost();
        (string orderId, string paymentId) = await host.CreatePaidAsync();

        // A partial refund of 600 out of 2500, so the refunded total shows exactly this refund.
        string refundId = await host.Gateway.RefundAsync(new RefundInstruction(orderId, "R-1", 600, 0), default);

        var payment = (await host.ReadSquareAsync($"/v2/payments/{paymentId}"))["payment"]!;
        Assert.Equal([refundId], payment["refund_ids"]!.AsArray().Select(id => (string?)id));
        Assert.Equal(600, (long)payment["refunded_money"]!["amount"]!);
    }

    [Theory]
    [InlineData("", "840")]
    [InlineData("eur", "978")]
    public void CurrencyCodeIsTheConfiguredCurrencysNumericCode(string currency, string numeric)
    {
        // An empty setting falls back to 840, and lower-case "eur" still resolves to its ISO 4217
        // numeric code 978.
        Assert.Equal(numeric, new SquareTestHost(("currency", currency)).Gateway.CurrencyCode);
    }
}
