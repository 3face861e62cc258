using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Square.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Square.Domain;
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Square.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure;

/// <summary>
/// Square API calls.
/// </summary>
/// <remarks>
/// <para>
/// The single network edge of the Square plugin. Each method builds a JSON body, sends it over the
/// host-injected <see cref="HttpClient"/>, reads a bounded response, and translates it into a provider
/// neutral domain type. Nothing else in the adapter issues an HTTP request.
/// </para>
/// <para>
/// The transport exchange itself runs through the SDK's shared <see cref="PluginHttp"/>: the request timeout,
/// the post-redirect host guard, the bounded buffered read and its typed fault mapping. This adapter keeps
/// the response shape and the sanitized failure tag, which are Square's own. The final host is re-checked
/// against the sanctioned origin before a response is buffered or read.
/// </para>
/// <para>
/// The failure tag is <see cref="SquareErrorCodes.Normalize"/> of Square's first error code, present only
/// when the response body is Square's error list shape. An unparseable body never yields a tag.
/// </para>
/// </remarks>
internal sealed class SquareApiClient : ISquareApi
{
    /// <summary>
    /// The per request timeout. Infinite would let a stalled Square connection hold a host worker.
    /// </summary>
    internal static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    private const string BearerScheme = "Bearer";
    private const string VersionHeader = "Square-Version";
    private const string JsonMediaType = "application/json";

    /// <summary>
    /// Envelope member names that Read looks for. Each matches the resource Square wraps its result
    /// in.
    /// </summary>
    private const string PaymentLinkMember = "payment_link";
    private const string LocationMember = "location";
    private const string OrderMember = "order";
    private const string PaymentMember = "payment";
    private const string RefundMember = "refund";

    /// <summary>
    /// Cap on the buffered response body (1,048,576 bytes). The same bound applies to every call,
    /// including dispute pages.
    /// </summary>
    private const int MaxResponseBytes = 1048576;

    private readonly HttpClient _http;
    private readonly string _baseAddress;
    private readonly string _accessToken;
    private readonly ILogger _logger;
    private readonly PluginHttp _plugin;

    /// <summary>
    /// Initializes a new instance of the <see cref="SquareApiClient"/> class.
    /// </summary>
    /// <param name="http">The host-injected HTTP client.</param>
    /// <param name="mode">The selected environment, which determines the host.</param>
    /// <param name="accessToken">The access token, already trimmed by the settings.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="time">The host time source, which the transport's cancellation timeout reads.</param>
    public SquareApiClient(HttpClient http, SquareMode mode, string accessToken, ILogger logger, TimeProvider time)
    {
        // Fails at construction, so a blank token never becomes an empty Bearer header on every
        // later request.
        ArgumentException.ThrowIfNullOrWhiteSpace(accessToken);

        _http = http;
        // The host is resolved once from the mode, so an instance stays bound to one environment
        // for its lifetime.
        _baseAddress = SquareEndpoints.BaseAddress(mode);
        _accessToken = accessToken;
        _logger = logger;
        // The transport helper gets the host's time source, so its request timeout follows host
        // time rather than the wall clock.
        _plugin = new PluginHttp(time);
    }

    /// <inheritdoc />
    public async Task<SquarePaymentLink> CreatePaymentLinkAsync(
        PaymentInstruction instruction,
        SquareCurrency currency,
        string locationId,
        IReadOnlyList<SquareOrderLine> lines,
        string? buyerEmail,
        string? merchantSupportEmail,
        SquareAcceptedMethods methods,
        string idempotencyKey,
        CancellationToken ct)
    {
        string body = SquareRequests.CreatePaymentLink(
            instruction, currency, locationId, lines, buyerEmail, merchantSupportEmail, methods, idempotencyKey);
        string json = await SendAsync(HttpMethod.Post, SquareEndpoints.PaymentLinks, SquareOperations.CreatePaymentLink, body, ct)
            .ConfigureAwait(false);
        // Read unwraps the payment_link member. A success body without it fails as Unreadable.
        return Read<SquarePaymentLinkWire>(json, PaymentLinkMember, SquareOperations.CreatePaymentLink).ToDomain();
    }

    /// <inheritdoc />
    public async Task<SquareLocation> GetLocationAsync(string locationId, CancellationToken ct)
    {
        string json = await SendAsync(
            HttpMethod.Get, SquareEndpoints.Location(locationId), SquareOperations.GetLocation, null, ct).ConfigureAwait(false);
        return Read<SquareLocationWire>(json, LocationMember, SquareOperations.GetLocation).ToDomain();
    }

    /// <inheritdoc />
    public async Task<SquareOrder> CancelOrderAsync(string orderId, long version, string locationId, string idempotencyKey, CancellationToken ct)
    {
        string body = SquareRequests.CancelOrder(locationId, version, idempotencyKey);
        string json = await SendAsync(HttpMethod.Put, SquareEndpoints.Order(orderId), SquareOperations.CancelOrder, body, ct)
            .ConfigureAwait(false);

        // The order returned is the state after the cancel update, not the state before it.
        return Read<SquareOrderWire>(json, OrderMember, SquareOperations.CancelOrder).ToDomain();
    }

    /// <inheritdoc />
    public async Task<SquareOrder> GetOrderAsync(string orderId, CancellationToken ct)
    {
        string json = await SendAsync(
            HttpMethod.Get, SquareEndpoints.Order(orderId), SquareOperations.GetOrder, null, ct).ConfigureAwait(false);
        return Read<SquareOrderWire>(json, OrderMember, SquareOperations.GetOrder).ToDomain();
    }

    /// <inheritdoc />
    public async Task<SquarePayment> GetPaymentAsync(string paymentId, CancellationToken ct)
    {
        string json = await SendAsync(
            HttpMethod.Get, SquareEndpoints.Payment(paymentId), SquareOperations.GetPayment, null, ct).ConfigureAwait(false);
        return Read<SquarePaymentWire>(json, PaymentMember, SquareOperations.GetPayment).ToDomain();
    }

    /// <inheritdoc />
    public async Task<SquareDisputePage> ListDisputesAsync(string locationId, string? cursor, CancellationToken ct)
    {
        string json = await SendAsync(
            HttpMethod.Get, SquareEndpoints.DisputesOf(locationId, cursor), SquareOperations.ListDisputes, null, ct).ConfigureAwait(false);

        try
        {
            // A dispute page is read from the root rather than through a named member like the
            // other resources.
            SquareDisputePageWire? page = JsonSerializer.Deserialize<SquareDisputePageWire>(json);
            // A literal JSON null deserializes to null and is reported as Unreadable, the same as
            // a parse error.
            return page?.ToDomain() ?? throw Fail(SquareOperations.ListDisputes, SquareFailureKind.Unreadable);
        }
        catch (JsonException)
        {
            throw Fail(SquareOperations.ListDisputes, SquareFailureKind.Unreadable);
        }
    }

    /// <inheritdoc />
    public async Task<SquareRefund> GetRefundAsync(string refundId, CancellationToken ct)
    {
        string json = await SendAsync(
            HttpMethod.Get, SquareEndpoints.Refund(refundId), SquareOperations.GetRefund, null, ct).ConfigureAwait(false);
        return Read<SquareRefundWire>(json, RefundMember, SquareOperations.GetRefund).ToDomain();
    }

    /// <inheritdoc />
    public async Task<SquareRefund> CreateRefundAsync(
        string paymentId, SquareCurrency currency, long amountMinor, string hostRefundId, string idempotencyKey, CancellationToken ct)
    {
        string body = SquareRequests.Refund(paymentId, currency, amountMinor, hostRefundId, idempotencyKey);
        string json = await SendAsync(HttpMethod.Post, SquareEndpoints.Refunds, SquareOperations.CreateRefund, body, ct)
            .ConfigureAwait(false);
        return Read<SquareRefundWire>(json, RefundMember, SquareOperations.CreateRefund).ToDomain();
    }

    /// <summary>
    /// Reads a member of the envelope, splitting an unreadable answer from a well-formed one that lacks it.
    /// </summary>
    /// <remarks>
    /// Square wraps every result in a member of the same name as the resource: a success without it is a
    /// host error document, and a body that is not JSON at all belongs to neither. Both turn into the same
    /// sanitized failure a network fault would, rather than a half read value or an unhandled parse
    /// exception escaping the adapter.
    /// </remarks>
    /// <typeparam name="T">The wire mirror of the member.</typeparam>
    /// <param name="text">The raw response body.</param>
    /// <param name="member">The envelope member to read.</param>
    /// <param name="operation">The out-of-process name for a sanitized failure.</param>
    private T Read<T>(string text, string member, string operation)
        where T : class
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(text);
            // The object check must come first: TryGetProperty throws InvalidOperationException on
            // a non-object root such as an array. The pattern also rejects a member whose value is
            // null.
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty(member, out JsonElement value)
                && JsonSerializer.Deserialize<T>(value) is { } read)
            {
                return read;
            }
        }
        catch (JsonException)
        {
            throw Fail(operation, SquareFailureKind.Unreadable);
        }

        // Reached when the JSON parses but the root is not an object, the member is absent or
        // null. It carries the same kind as a parse failure.
        throw Fail(operation, SquareFailureKind.Unreadable);
    }

    /// <summary>
    /// Sends one request: build, attach auth, timeout, page exchange, read.
    /// </summary>
    /// <remarks>
    /// The exchange itself — the timeout, the post-redirect host guard, the bounded read and its typed
    /// fault mapping — is the SDK's shared <see cref="PluginHttp"/>. A final host that leaves the
    /// sanctioned origin never reaches the buffer.
    /// </remarks>
    private async Task<string> SendAsync(HttpMethod method, string path, string operation, string? jsonBody, CancellationToken ct)
    {
        using HttpRequestMessage request = new(method, new Uri(_baseAddress + path));
        // Every call sends the same three headers: JSON accept, the bearer token and the pinned
        // API version.
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));
        request.Headers.Authorization = new AuthenticationHeaderValue(BearerScheme, _accessToken);
        // The version header is added without format validation. Pinning it keeps response shapes
        // in line with the wire records.
        request.Headers.TryAddWithoutValidation(VersionHeader, SquareEndpoints.ApiVersion);

        // GET calls pass null, so they carry no content and no Content-Type.
        if (jsonBody is not null)
        {
            request.Content = new StringContent(jsonBody, Encoding.UTF8, JsonMediaType);
        }

        try
        {
            using HttpResponseMessage response = await _plugin.SendAsync(_http, request, RequestTimeout, ct)
                .ConfigureAwait(false);
            // Checked before anything is buffered, so a redirect to another host never has its
            // body read.
            PluginHttp.EnsureFinalHost(response, request.RequestUri);

            // The read uses the same timeout and the byte cap, so a slow or oversized body fails
            // as a transport fault.
            byte[] body = await _plugin.ReadBoundedAsync(response, MaxResponseBytes, RequestTimeout, ct)
                .ConfigureAwait(false);
            string text = Encoding.UTF8.GetString(body);

            // A success body is returned unparsed. A non-JSON success only fails later in Read, as
            // Unreadable.
            if (response.IsSuccessStatusCode)
            {
                return text;
            }

            // Only the error code is extracted; the body text itself never reaches the log.
            throw Failure(operation, response.StatusCode, text);
        }
        catch (PluginHttpException fault)
        {
            // Transport faults carry no status and no tag. A fault value outside the four mapped
            // ones throws ArgumentOutOfRangeException here instead of a SquareApiException.
            throw Fail(operation, KindOf(fault.Fault));
        }
    }

    /// <summary>
    /// Logs and builds a failure that carries no response body, so none of it can reach a caller or a log.
    /// </summary>
    /// <param name="operation">The out-of-process name of what was asked.</param>
    /// <param name="kind">The failure kind.</param>
    private SquareApiException Fail(string operation, SquareFailureKind kind)
    {
        // Only the operation name and kind are logged, never identifiers or body text.
        _logger.LogWarning("Square {Operation} failed: {Kind}", operation, kind);
        return new SquareApiException(operation, kind);
    }

    /// <summary>
    /// Logs and builds the failure for a refusal, extracting only Square's own error code.
    /// </summary>
    /// <remarks>
    /// The code is passed through <see cref="SquareErrorCodes.Normalize"/> before it is carried or logged,
    /// so the rest of the error body never reaches a caller or a log.
    /// </remarks>
    private SquareApiException Failure(string operation, HttpStatusCode status, string text)
    {
        // Stays null when the body is not the error list, the list is empty or the first code is
        // null.
        string? tag = null;
        try
        {
            // Only the first error's code is kept. Any further errors in the list are dropped.
            tag = SquareErrorCodes.Normalize(JsonSerializer.Deserialize<SquareErrorListWire>(text)?.Errors?.FirstOrDefault()?.Code);
        }
        catch (JsonException)
        {
            // A body that is not Square's error shape yields no tag.
        }

        // The tag may be null here, and the log then shows an empty code.
        _logger.LogWarning("Square {Operation} answered HTTP {Status} {Code}", operation, (int)status, tag);
        // 429 maps to RateLimited and 500 or above to ServerError. Every other non-success status,
        // including 4xx and unfollowed 3xx, maps to Refused.
        return new SquareApiException(operation, KindOf(status), status, tag);
    }

    /// <summary>
    /// Classifies an HTTP status into the coarse Square failure kinds.
    /// </summary>
    private static SquareFailureKind KindOf(HttpStatusCode status) => status switch
    {
        HttpStatusCode.TooManyRequests => SquareFailureKind.RateLimited,
        >= HttpStatusCode.InternalServerError => SquareFailureKind.ServerError,
        _ => SquareFailureKind.Refused,
    };

    /// <summary>
    /// Classifies an SDK transport fault into the coarse Square failure kinds.
    /// </summary>
    private static SquareFailureKind KindOf(PluginHttpFault fault) => fault switch
    {
        PluginHttpFault.TooLarge => SquareFailureKind.TooLarge,
        PluginHttpFault.ForeignAddress => SquareFailureKind.ForeignAddress,
        PluginHttpFault.Transport => SquareFailureKind.Transport,
        PluginHttpFault.Timeout => SquareFailureKind.Timeout,
        _ => throw new ArgumentOutOfRangeException(nameof(fault), fault, "Unknown HTTP fault."),
    };
}
