// Stand-in for Square's API: an HttpMessageHandler that answers, with no network and no ports, the
// calls the Square plug-in makes to connect.squareupsandbox.com and connect.squareup.com. Each
// host is its own account (accounts.json); every answer is computed from the requests and what
// this stand-in stores. Beside the API it plays the shopper and the cardholder's bank, and queues
// the signed webhook notifications Square would post.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace SquareApiStandIn;

/// <summary>Answers Square API requests for the accounts in accounts.json.</summary>
public sealed class SquareStandInHandler : HttpMessageHandler
{
    /// <summary>How many disputes one page of the disputes list holds.</summary>
    private const int DisputePageSize = 2;

    private readonly Dictionary<string, Account> _accounts;
    private readonly List<SquareNotification> _notifications = [];
    private readonly Lock _gate = new();

    /// <summary>A stand-in holding the accounts of accounts.json, with nothing made yet.</summary>
    public SquareStandInHandler()
    {
        using Stream data = typeof(SquareStandInHandler).Assembly.GetManifestResourceStream("accounts.json")!;
        _accounts = JsonNode.Parse(data)!["accounts"]!.AsArray()
            .Select(a => new Account(a!.AsObject()))
            .ToDictionary(a => a.ApiHost, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The shopper pays an OPEN order at its link; answers the payment's id.</summary>
    public string Pay(string orderId)
    {
        lock (_gate)
        {
            Account account = Holding(a => a.Orders, orderId);
            JsonObject order = account.Orders[orderId];
            if ((string?)order["state"] != "OPEN")
            {
                throw new InvalidOperationException($"Order {orderId} is not open, so it cannot be paid.");
            }
            string paymentId = account.NewId("PAYMENT");
            JsonObject payment = new()
            {
                ["id"] = paymentId,
                ["status"] = "COMPLETED",
                ["order_id"] = orderId,
                ["location_id"] = order["location_id"]!.DeepClone(),
                ["amount_money"] = order["total_money"]!.DeepClone(),
                ["refund_ids"] = new JsonArray(),
                ["created_at"] = Now(),
            };
            account.Payments[paymentId] = payment;
            order["tenders"] = new JsonArray(new JsonObject
            {
                ["id"] = account.NewId("TENDER"),
                ["type"] = "CARD",
                ["payment_id"] = paymentId,
                ["amount_money"] = order["total_money"]!.DeepClone(),
            });
            order["state"] = "COMPLETED";
            order["version"] = (long)order["version"]! + 1;
            Notify(account, "payment.created", paymentId, "payment", payment);
            return paymentId;
        }
    }

    /// <summary>
    /// The cardholder's bank opens a dispute on a payment in the given state, or moves the
    /// payment's dispute to it; answers the dispute's id.
    /// </summary>
    public string Dispute(string paymentId, string state)
    {
        lock (_gate)
        {
            Account account = Holding(a => a.Payments, paymentId);
            JsonObject payment = account.Payments[paymentId];
            JsonObject? dispute = account.Disputes.Find(d => (string?)d["disputed_payment"]!["payment_id"] == paymentId);
            string type = "dispute.state.updated";
            if (dispute is null)
            {
                type = "dispute.created";
                dispute = new JsonObject
                {
                    ["id"] = account.NewId("DISPUTE"),
                    ["location_id"] = payment["location_id"]!.DeepClone(),
                    ["amount_money"] = payment["amount_money"]!.DeepClone(),
                    ["disputed_payment"] = new JsonObject { ["payment_id"] = paymentId },
                    ["created_at"] = Now(),
                };
                account.Disputes.Add(dispute);
            }
            dispute["state"] = state;
            Notify(account, type, (string)dispute["id"]!, "dispute", dispute);
            return (string)dispute["id"]!;
        }
    }

    /// <summary>Hands over the notifications queued so far, oldest first, and empties the queue.</summary>
    public IReadOnlyList<SquareNotification> TakeNotifications()
    {
        lock (_gate)
        {
            List<SquareNotification> taken = [.. _notifications];
            _notifications.Clear();
            return taken;
        }
    }

    /// <inheritdoc />
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // An unknown host is as unreachable as it would be on the network.
        Uri uri = request.RequestUri!;
        if (uri.Scheme != Uri.UriSchemeHttps || !_accounts.TryGetValue(uri.Host, out Account? account))
        {
            throw new HttpRequestException($"No route to {uri.Host}.");
        }
        JsonObject? body = request.Content is null
            ? null
            : JsonNode.Parse(await request.Content.ReadAsStringAsync(ct)) as JsonObject;
        HttpStatusCode status = HttpStatusCode.OK;
        JsonObject answer;
        lock (_gate)
        {
            try
            {
                answer = Answer(account, request, body);
            }
            catch (Refusal refusal)
            {
                status = refusal.Status;
                answer = new JsonObject
                {
                    ["errors"] = new JsonArray(new JsonObject
                    {
                        ["category"] = status == HttpStatusCode.Unauthorized ? "AUTHENTICATION_ERROR" : "INVALID_REQUEST_ERROR",
                        ["code"] = refusal.Code,
                        ["detail"] = refusal.Message,
                    }),
                };
            }
        }
        return new HttpResponseMessage(status)
        {
            RequestMessage = request,
            Content = new StringContent(answer.ToJsonString(), Encoding.UTF8, "application/json"),
        };
    }

    private JsonObject Answer(Account account, HttpRequestMessage request, JsonObject? body)
    {
        if (request.Headers.Authorization is not { Scheme: "Bearer" } auth || auth.Parameter != account.AccessToken)
        {
            throw new Refusal(HttpStatusCode.Unauthorized, "UNAUTHORIZED", "This request could not be authorized.");
        }
        string[] path = request.RequestUri!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(Uri.UnescapeDataString).ToArray();
        string method = request.Method.Method;
        return (method, path) switch
        {
            ("POST", ["v2", "online-checkout", "payment-links"]) => CreateLink(account, Required(body)),
            ("GET", ["v2", "locations", var id]) => Wrap("location", Find(account.Locations, id)),
            ("GET", ["v2", "orders", var id]) => Wrap("order", Find(account.Orders, id)),
            ("PUT", ["v2", "orders", var id]) => CancelOrder(account, Find(account.Orders, id), Required(body)),
            ("GET", ["v2", "payments", var id]) => Wrap("payment", Find(account.Payments, id)),
            ("POST", ["v2", "refunds"]) => Refund(account, Required(body)),
            ("GET", ["v2", "refunds", var id]) => Wrap("refund", Find(account.Refunds, id)),
            ("GET", ["v2", "disputes"]) => ListDisputes(account, HttpUtility.ParseQueryString(request.RequestUri.Query)),
            _ => throw new Refusal(HttpStatusCode.NotFound, "NOT_FOUND", $"No resource at {method} {request.RequestUri.AbsolutePath}."),
        };
    }

    private JsonObject CreateLink(Account account, JsonObject body)
    {
        string key = Text(body, "idempotency_key");
        // The same key again answers the first link and makes nothing new.
        if (account.LinksByKey.TryGetValue(key, out JsonObject? made))
        {
            return Wrap("payment_link", made);
        }
        JsonObject order = body["order"] as JsonObject ?? throw Invalid("order is required.");
        string locationId = Text(order, "location_id");
        JsonObject location = account.Locations.GetValueOrDefault(locationId)
            ?? throw Invalid($"Location {locationId} is not a location of this account.");
        string currency = (string)location["currency"]!;
        JsonArray lines = [];
        long total = 0;
        foreach (JsonNode? item in order["line_items"] as JsonArray ?? [])
        {
            if (!decimal.TryParse((string?)item?["quantity"], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal quantity)
                || quantity <= 0)
            {
                throw Invalid("Each line item needs a positive quantity.");
            }
            (long price, string lineCurrency) = Money(item!["base_price_money"]);
            if (price <= 0)
            {
                throw Invalid("Each line item needs a positive base price.");
            }
            if (lineCurrency != currency)
            {
                throw new Refusal(HttpStatusCode.BadRequest, "INVALID_CURRENCY", $"The location charges in {currency}.");
            }
            long lineTotal = (long)decimal.Round(quantity * price, MidpointRounding.AwayFromZero);
            total += lineTotal;
            lines.Add(new JsonObject
            {
                ["name"] = item["name"]?.DeepClone(),
                ["quantity"] = item["quantity"]!.DeepClone(),
                ["base_price_money"] = item["base_price_money"]!.DeepClone(),
                ["total_money"] = MoneyOf(lineTotal, currency),
            });
        }
        if (lines.Count == 0)
        {
            throw Invalid("An order needs at least one line item.");
        }
        string orderId = account.NewId("ORDER");
        account.Orders[orderId] = new JsonObject
        {
            ["id"] = orderId,
            ["location_id"] = locationId,
            ["reference_id"] = order["reference_id"]?.DeepClone(),
            ["state"] = "OPEN",
            ["version"] = 1L,
            ["line_items"] = lines,
            ["total_money"] = MoneyOf(total, currency),
            ["created_at"] = Now(),
        };
        string linkId = account.NewId("LINK");
        JsonObject link = new()
        {
            ["id"] = linkId,
            ["version"] = 1,
            ["order_id"] = orderId,
            ["url"] = $"https://{account.LinkHost}/u/{linkId}",
            ["payment_note"] = body["payment_note"]?.DeepClone(),
            ["checkout_options"] = body["checkout_options"]?.DeepClone(),
            ["pre_populated_data"] = body["pre_populated_data"]?.DeepClone(),
            ["created_at"] = Now(),
        };
        account.LinksByKey[key] = link;
        Notify(account, "order.created", orderId, "order_created",
            new JsonObject { ["order_id"] = orderId, ["state"] = "OPEN", ["version"] = 1, ["location_id"] = locationId });
        return Wrap("payment_link", link);
    }

    private static JsonObject CancelOrder(Account account, JsonObject order, JsonObject body)
    {
        JsonObject update = body["order"] as JsonObject ?? throw Invalid("order is required.");
        if ((long?)update["version"] != (long)order["version"]!)
        {
            throw new Refusal(HttpStatusCode.BadRequest, "VERSION_MISMATCH", "The order's version has moved on.");
        }
        if ((string?)update["location_id"] != (string?)order["location_id"] || (string?)update["state"] != "CANCELED")
        {
            throw Invalid("Only a cancel at the order's own location is served.");
        }
        if ((string?)order["state"] != "OPEN")
        {
            throw new Refusal(HttpStatusCode.BadRequest, "INVALID_STATE", "Only an OPEN order can be canceled.");
        }
        order["state"] = "CANCELED";
        order["version"] = (long)order["version"]! + 1;
        return Wrap("order", order);
    }

    private JsonObject Refund(Account account, JsonObject body)
    {
        string key = Text(body, "idempotency_key");
        // The same key again answers the first refund.
        if (account.RefundsByKey.TryGetValue(key, out JsonObject? made))
        {
            return Wrap("refund", made);
        }
        JsonObject payment = Find(account.Payments, Text(body, "payment_id"));
        if ((string?)payment["status"] != "COMPLETED")
        {
            throw new Refusal(HttpStatusCode.BadRequest, "PAYMENT_NOT_REFUNDABLE", "Only a COMPLETED payment can be refunded.");
        }
        (long paid, string currency) = Money(payment["amount_money"]);
        (long amount, string refundCurrency) = Money(body["amount_money"]);
        if (refundCurrency != currency)
        {
            throw new Refusal(HttpStatusCode.BadRequest, "INVALID_CURRENCY", $"The payment was made in {currency}.");
        }
        long refunded = payment["refunded_money"] is { } before ? Money(before).Amount : 0;
        if (amount <= 0 || amount > paid - refunded)
        {
            throw new Refusal(HttpStatusCode.BadRequest, "REFUND_AMOUNT_INVALID", "The amount is more than what is left to refund.");
        }
        string refundId = account.NewId("REFUND");
        JsonObject refund = new()
        {
            ["id"] = refundId,
            ["status"] = "COMPLETED",
            ["amount_money"] = MoneyOf(amount, currency),
            ["payment_id"] = payment["id"]!.DeepClone(),
            ["order_id"] = payment["order_id"]!.DeepClone(),
            ["location_id"] = payment["location_id"]!.DeepClone(),
            ["reason"] = body["reason"]?.DeepClone(),
            ["created_at"] = Now(),
        };
        account.Refunds[refundId] = refund;
        account.RefundsByKey[key] = refund;
        payment["refunded_money"] = MoneyOf(refunded + amount, currency);
        payment["refund_ids"]!.AsArray().Add(refundId);
        Notify(account, "payment.updated", (string)payment["id"]!, "payment", payment);
        return Wrap("refund", refund);
    }

    private static JsonObject ListDisputes(Account account, System.Collections.Specialized.NameValueCollection query)
    {
        string? locationId = query["location_id"];
        List<JsonObject> all = account.Disputes
            .Where(d => locationId is null || (string?)d["location_id"] == locationId).ToList();
        int start = 0;
        if (query["cursor"] is { } cursor && (!int.TryParse(cursor, CultureInfo.InvariantCulture, out start) || start < 0))
        {
            throw new Refusal(HttpStatusCode.BadRequest, "INVALID_CURSOR", "The cursor is not one this list gave.");
        }
        JsonObject page = [];
        if (start < all.Count)
        {
            page["disputes"] = new JsonArray(all.Skip(start).Take(DisputePageSize).Select(d => (JsonNode)d.DeepClone()).ToArray());
        }
        // The cursor names where the next page starts, while there is one.
        if (start + DisputePageSize < all.Count)
        {
            page["cursor"] = (start + DisputePageSize).ToString(CultureInfo.InvariantCulture);
        }
        return page;
    }

    /// <summary>Queues the notification Square posts to the account's webhook subscription, signed with its key.</summary>
    private void Notify(Account account, string type, string id, string objectName, JsonObject value)
    {
        JsonObject envelope = new()
        {
            ["merchant_id"] = account.MerchantId,
            ["type"] = type,
            ["event_id"] = Guid.NewGuid().ToString(),
            ["created_at"] = Now(),
            ["data"] = new JsonObject
            {
                ["type"] = objectName,
                ["id"] = id,
                ["object"] = new JsonObject { [objectName] = value.DeepClone() },
            },
        };
        byte[] body = Encoding.UTF8.GetBytes(envelope.ToJsonString());
        // Square signs the notification URL followed by the body.
        byte[] signed = [.. Encoding.UTF8.GetBytes(account.NotificationUrl), .. body];
        string signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(account.SignatureKey), signed));
        _notifications.Add(new SquareNotification(
            account.NotificationUrl,
            body,
            new Dictionary<string, IReadOnlyList<string>>
            {
                ["content-type"] = ["application/json"],
                ["x-square-hmacsha256-signature"] = [signature],
            }));
    }

    private Account Holding(Func<Account, Dictionary<string, JsonObject>> table, string id) =>
        _accounts.Values.FirstOrDefault(a => table(a).ContainsKey(id))
        ?? throw new KeyNotFoundException($"No account holds {id}.");

    private static JsonObject Find(Dictionary<string, JsonObject> table, string id) =>
        table.GetValueOrDefault(id) ?? throw new Refusal(HttpStatusCode.NotFound, "NOT_FOUND", $"{id} was not found.");

    private static JsonObject Required(JsonObject? body) => body ?? throw Invalid("The body must be a JSON object.");

    private static string Text(JsonObject node, string name) =>
        node[name] is JsonValue value && value.TryGetValue(out string? text) && text.Length > 0
            ? text
            : throw Invalid($"{name} is required.");

    private static (long Amount, string Currency) Money(JsonNode? money) =>
        money?["amount"] is JsonValue amount && amount.TryGetValue(out long minor)
        && money["currency"] is JsonValue currency && currency.TryGetValue(out string? code)
            ? (minor, code)
            : throw Invalid("A money value needs an amount and a currency.");

    private static JsonObject MoneyOf(long amount, string currency) => new() { ["amount"] = amount, ["currency"] = currency };

    private static JsonObject Wrap(string member, JsonObject value) => new() { [member] = value.DeepClone() };

    private static string Now() => DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

    private static Refusal Invalid(string detail) => new(HttpStatusCode.BadRequest, "INVALID_VALUE", detail);

    /// <summary>A request Square refuses, answered in its error-list shape.</summary>
    private sealed class Refusal(HttpStatusCode status, string code, string detail) : Exception(detail)
    {
        public HttpStatusCode Status { get; } = status;

        public string Code { get; } = code;
    }

    /// <summary>One account of accounts.json and everything made in it.</summary>
    private sealed class Account(JsonObject data)
    {
        private readonly Dictionary<string, int> _made = [];

        public string ApiHost { get; } = (string)data["api_host"]!;
        public string LinkHost { get; } = (string)data["link_host"]!;
        public string MerchantId { get; } = (string)data["merchant_id"]!;
        public string AccessToken { get; } = (string)data["access_token"]!;
        public string NotificationUrl { get; } = (string)data["webhook_subscription"]!["notification_url"]!;
        public string SignatureKey { get; } = (string)data["webhook_subscription"]!["signature_key"]!;
        public Dictionary<string, JsonObject> Locations { get; } =
            data["locations"]!.AsArray().ToDictionary(l => (string)l!["id"]!, l => l!.AsObject());
        public Dictionary<string, JsonObject> Orders { get; } = [];
        public Dictionary<string, JsonObject> Payments { get; } = [];
        public Dictionary<string, JsonObject> Refunds { get; } = [];
        public Dictionary<string, JsonObject> LinksByKey { get; } = [];
        public Dictionary<string, JsonObject> RefundsByKey { get; } = [];
        public List<JsonObject> Disputes { get; } = [];

        /// <summary>The next id of a kind, prefixed per account so the two accounts never share one.</summary>
        public string NewId(string kind) =>
            $"{(string)data["id_prefix"]!}-{kind}-{_made[kind] = _made.GetValueOrDefault(kind) + 1}";
    }
}

/// <summary>A webhook notification as Square posts it: where to, the exact body and its headers.</summary>
public sealed record SquareNotification(
    string NotificationUrl,
    byte[] Body,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Headers);
