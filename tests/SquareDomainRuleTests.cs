/*
 * Checks the Square plugin's pure domain helpers against fixed inputs: parsing the mode setting,
 * normalizing a buyer email, turning invoice lines into order lines, merging several Square
 * payments into one settlement, and verifying a webhook signature. Each test calls one static
 * helper and compares its result with an expected value. The Payment helper at the bottom builds
 * completed payments on order "o1", so the settlement tests vary only the id, currency, amounts
 * and status.
 */
using System.Security.Cryptography;
using System.Text;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Square.Domain;

namespace Renrelia.Hostpanel.Plugins.Square.Tests;

/// <summary>The domain rules a fault in which would mischarge, misread or misroute a payment.</summary>
public sealed class SquareDomainRuleTests
{
    [Theory]
    [InlineData(null, "Sandbox")]
    [InlineData(" Production ", "Production")]
    [InlineData("prod", null)]
    public void ModeSettingMapsOnlyTheTwoNamesAndBlankToSandbox(string? setting, string? mode)
    {
        // The ?.ToString() turns an unrecognized setting into null, so the "prod" row asserts that
        // no mode is chosen rather than a fallback.
        Assert.Equal(mode, SquareModes.FromSetting(setting)?.ToString());
    }

    [Theory]
    [InlineData(" Payer@Example.com ", "Payer@Example.com")]
    [InlineData("a b@example.com", null)]
    [InlineData("a@b@example.com", null)]
    [InlineData("@example.com", null)]
    [InlineData("payer@", null)]
    public void BuyerEmailIsTrimmedOrDroppedWhenItIsNoAddress(string email, string? expected)
    {
        // Surrounding spaces are trimmed but letter case is kept. An inner space, a second @, or
        // an empty local or domain part each yield null.
        Assert.Equal(expected, SquareBuyerEmails.Normalize(email));
    }

    [Fact]
    public void OrderLinesKeepAFractionalQuantityThatSumsExactly()
    {
        // 2.5 × 200 = 500 matches the amount exactly, so the line is kept, with its quantity
        // written as the string "2.5".
        var lines = SquareOrderLines.For([new PaymentInvoiceLine("Storage", 2.5m, 200)], "INV-1", 500);

        Assert.Equal([new SquareOrderLine("Storage", "2.5", 200)], lines);
    }

    /// <summary>
    /// In the first row, 0.5 × 3 = 1.5 is not a whole number of minor units. The second row holds a
    /// zero-priced line, the third reaches 1 only through a six-decimal quantity, and the fourth
    /// has 501 lines.
    /// </summary>
    public static TheoryData<PaymentInvoiceLine[], long> UnusableInvoices => new()
    {
        { [new PaymentInvoiceLine("Storage", 0.5m, 3)], 2 },
        { [new PaymentInvoiceLine("Hosting", 1, 500), new PaymentInvoiceLine("Credit", 1, 0)], 500 },
        { [new PaymentInvoiceLine("Hosting", 0.000001m, 1_000_000)], 1 },
        { Enumerable.Repeat(new PaymentInvoiceLine("Hosting", 1, 1), 501).ToArray(), 501 },
    };

    [Theory]
    [MemberData(nameof(UnusableInvoices))]
    public void OrderLinesFallBackToOneLineForAnInvoiceTheyCannotReproduce(PaymentInvoiceLine[] invoice, long amount)
    {
        var lines = SquareOrderLines.For(invoice, "INV-1", amount);

        // The fallback is one line named after the order number, with quantity "1" and priced at
        // the whole amount.
        Assert.Equal([new SquareOrderLine("INV-1", "1", amount)], lines);
    }

    [Fact]
    public void SettlementOfSeveralPaymentsSumsTheirMoneyAndRefunds()
    {
        var settlement = SquareSettlement.TryCreateAll(
            ["p1", "p2"], [Payment("p1", "USD", 1000, 100), Payment("p2", "USD", 500, 0)], "o1");

        Assert.NotNull(settlement);
        // The ids are joined with "+". The amounts sum to 1000 + 500 = 1500 and the refunds to 100
        // + 0 = 100.
        Assert.Equal(("p1+p2", 1500L, 100L), (settlement.PaymentId, settlement.AmountMinor, settlement.RefundedMinor));
        Assert.Equal(["p1", "p2"], settlement.PaymentIds);
    }

    [Fact]
    public void SettlementRefusesAMixOfCurrenciesOrAPartNotCompleted()
    {
        Assert.Null(SquareSettlement.TryCreateAll(
            ["p1", "p2"], [Payment("p1", "USD", 1000, 0), Payment("p2", "EUR", 500, 0)], "o1"));
        // The with-copy changes only Status, so the pending part is the sole difference from the
        // accepted case.
        Assert.Null(SquareSettlement.TryCreateAll(
            ["p1", "p2"], [Payment("p1", "USD", 1000, 0), Payment("p2", "USD", 500, 0) with { Status = "PENDING" }], "o1"));
    }

    [Theory]
    [InlineData("https://panel.example.test/hook", true)]
    [InlineData("https://panel.example.test/hook/", false)]
    [InlineData(null, false)]
    public void WebhookSignatureMatchesOnlyOverTheRegisteredUrlAndBody(string? signedUrl, bool matches)
    {
        byte[] body = Encoding.UTF8.GetBytes("{\"type\":\"payment.created\"}");
        // The Base64 HMAC-SHA256 is keyed with "key" over the signed URL followed by the body
        // text. The null row sends no signature at all.
        string? signature = signedUrl is null ? null : Convert.ToBase64String(HMACSHA256.HashData(
            Encoding.UTF8.GetBytes("key"), Encoding.UTF8.GetBytes(signedUrl + Encoding.UTF8.GetString(body))));

        // The trailing-slash row signs a different string than the registered URL, so its MAC
        // differs and must be rejected.
        Assert.Equal(matches, SquareWebhookSignature.Matches("https://panel.example.test/hook", body, signature, "key"));
    }

    private static SquarePayment Payment(string id, string currency, long amount, long refunded) =>
        new(id, "COMPLETED", "o1", new SquareMoney(amount, currency), new SquareMoney(refunded, currency), [$"r-{id}"]);
}
