using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Square.Application;
using SquareApiStandIn;

namespace Renrelia.Hostpanel.Plugins.Square.Tests;

/// <summary>
/// Joins the gateway the way the host does, over a fresh stand-in for Square, and records the
/// orders the webhook endpoint asks it to read.
/// </summary>
internal sealed class SquareTestHost : IPluginHostPaymentApi
{
    public const string SandboxToken = "EAAAsandbox-access-token-0001";
    public const string ReturnUrl = "https://panel.example.test/invoices/1";

    private readonly Dictionary<string, string?> _settings = new()
    {
        ["square:mode"] = "sandbox",
        ["square:sandbox_access_token"] = SandboxToken,
        ["square:sandbox_location_id"] = "LSBXMAIN",
        ["square:sandbox_webhook_signature_key"] = "sandbox-signature-key-0001",
        ["square:sandbox_webhook_notification_url"] = "https://panel.example.test/plugins/square/webhook",
        ["square:production_access_token"] = "EAAAproduction-access-token-0001",
        ["square:production_location_id"] = "LPRDMAIN",
    };

    public SquareTestHost(params (string Key, string? Value)[] settings)
    {
        Gateway = With(settings);
    }

    public SquareStandInHandler Square { get; } = new();

    public SquarePaymentGateway Gateway { get; }

    public List<string> OrdersRead { get; } = [];

    /// <summary>Another gateway over the same Square, with these settings changed.</summary>
    public SquarePaymentGateway With(params (string Key, string? Value)[] settings)
    {
        var changed = new Dictionary<string, string?>(_settings);
        foreach ((string key, string? value) in settings)
        {
            changed[$"square:{key}"] = value;
        }
        return new SquarePaymentGateway(
            new ConfigurationBuilder().AddInMemoryCollection(changed).Build(),
            NullLogger<SquarePaymentGateway>.Instance,
            new HttpClient(Square, disposeHandler: false),
            TimeProvider.System);
    }

    public Task RequestOrderReadAsync(string orderId, CancellationToken ct)
    {
        OrdersRead.Add(orderId);
        return Task.CompletedTask;
    }

    /// <summary>Creates a link for <paramref name="amountMinor"/> and answers its order id.</summary>
    public async Task<string> CreateAsync(long amountMinor = 2500, string orderNumber = "INV-1") =>
        (await Gateway.CreatePaymentAsync(new PaymentInstruction(orderNumber, amountMinor, ReturnUrl), default))
        .GatewayOrderId;

    /// <summary>Creates a link and has the shopper pay it; answers the order and payment ids.</summary>
    public async Task<(string OrderId, string PaymentId)> CreatePaidAsync(string orderNumber = "INV-1")
    {
        string orderId = await CreateAsync(orderNumber: orderNumber);
        return (orderId, Square.Pay(orderId));
    }

    /// <summary>Posts a body to the gateway's webhook endpoint as Square would.</summary>
    public Task<PluginReply> PostAsync(SquareNotification notification) =>
        Gateway.HandleAsync(new PluginCall(notification.Body, notification.Headers, this), default);

    /// <summary>Reads a sandbox resource straight from Square, as the merchant's dashboard would.</summary>
    public async Task<JsonNode> ReadSquareAsync(string path)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "https://connect.squareupsandbox.com" + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", SandboxToken);
        using HttpResponseMessage response = await new HttpClient(Square, disposeHandler: false).SendAsync(request);
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }
}
