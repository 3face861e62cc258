using System.Net.Http;
using Renrelia.Hostpanel.Plugins.Square.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Square.Domain;
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Square.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Square.Infrastructure;
using Renrelia.Hostpanel.Plugins.Square.Infrastructure.Configuration;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Square.Application;

/// <summary>Takes payments through Square payment links.</summary>
public sealed class SquarePaymentGateway
    : PaymentGatewayBase, IPaymentCancelPlugin, IPaymentPlugin, IPluginStatus, IPluginEndpoints
{
    /// <summary>The stable identifier the host keys this gateway under.</summary>
    public const string PluginId = "square";

    /// <summary>
    /// Detail sent with a disputed status, which has no other code to carry.
    /// </summary>
    private const string DisputedStatus = "DISPUTED";

    private const int MaxDisputePages = 20;

    private const string DefaultCurrency = "USD";

    private readonly ILogger<SquarePaymentGateway> _logger;
    private readonly HttpClient _http;
    private readonly TimeProvider _time;

    /// <inheritdoc />
    public SquarePaymentGateway(
        IConfiguration configuration,
        ILogger<SquarePaymentGateway> logger,
        IHttpClientFactory httpClientFactory)
        : this(configuration, logger, httpClientFactory.CreateClient("square"), TimeProvider.System)
    {
    }

    /// <summary>Builds the gateway over a given HTTP client and clock.</summary>
    internal SquarePaymentGateway(
        IConfiguration configuration,
        ILogger<SquarePaymentGateway> logger,
        HttpClient httpClient,
        TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        _logger = logger;
        _http = httpClient;
        _time = time;
    }

    /// <inheritdoc />
    public string CurrencyCode => ConfiguredCurrency().Numeric;

    /// <inheritdoc />
    public async Task<PaymentSession> CreatePaymentAsync(
        PaymentInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.OrderNumber);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(instruction.AmountMinor);

        // Relative and http addresses are refused before any setting is read or any request is
        // sent.
        if (!Uri.TryCreate(instruction.ReturnUrl, UriKind.Absolute, out Uri? returnUrl)
            || returnUrl.Scheme != Uri.UriSchemeHttps)
        {
            throw new ArgumentException(
                "The return URL must be an absolute https address.", nameof(instruction));
        }

        // All settings are read and checked before the first request, so a bad setting costs no
        // call.
        SquareMode mode = ConfiguredMode();
        SquareCurrency currency = ConfiguredCurrency();
        string locationId = ConfiguredLocationId(mode);
        string? supportEmail = ConfiguredSupportEmail();
        SquareAcceptedMethods accepted = ConfiguredAcceptedMethods();

        // A payer email that does not normalize becomes null and the link is made without it.
        string? payerEmail = SquareBuyerEmails.Normalize(instruction.PayerEmail);
        var lineItems = SquareOrderLines.For(
            instruction.Lines,
            string.IsNullOrWhiteSpace(instruction.Description) ? instruction.OrderNumber : instruction.Description,
            instruction.AmountMinor);

        ISquareApi client = CreateClient(mode);
        // Every value that shapes the link goes into the key, not only the order number and
        // amount.
        string idempotencyKey = SquareRequestIds.ForPaymentLink(
            instruction.OrderNumber, instruction.AmountMinor, currency.Alpha, locationId,
            instruction.ReturnUrl, instruction.Description, payerEmail, supportEmail, lineItems, accepted);
        SquarePaymentLink link = await client.CreatePaymentLinkAsync(
            instruction, currency, locationId, lineItems, payerEmail, supportEmail, accepted,
            idempotencyKey, ct);
        // The order id keys the later status, cancel and refund calls, so a link without one is
        // unusable.
        if (string.IsNullOrEmpty(link.OrderId))
        {
            throw new SquareApiException(SquareOperations.CreatePaymentLink, SquareFailureKind.MissingOrderId);
        }
        // A missing address, or one that is not Square https for this mode, is refused before the
        // customer is sent there.
        if (link.Url is null || !SquareHosts.IsSquareHttpsUrl(link.Url, mode))
        {
            throw new SquareApiException(SquareOperations.CreatePaymentLink, SquareFailureKind.ForeignAddress);
        }
        return new PaymentSession(link.OrderId, link.Url);
    }

    /// <inheritdoc />
    public async Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        SquareMode mode = ConfiguredMode();
        ISquareApi client = CreateClient(mode);
        SquareOrder order;
        try
        {
            order = await client.GetOrderAsync(gatewayOrderId, ct);
        }
        catch (SquareApiException notFound) when (notFound.IsNotFound)
        {
            // This throws when the other mode holds the order, so a mode mismatch is not reported
            // as pending.
            await ThrowWhenInTheOtherModeAsync(mode, gatewayOrderId, ct);
            // Not yet found. The front end waits on this answer, so answer and
            // let it keep waiting.
            _logger.LogWarning("Square does not know the order in {Mode} mode, so the payment stays pending", mode);
            // The not-found code is kept as the status detail.
            return new GatewayPaymentStatus(GatewayPaymentState.Pending, null, notFound.Code);
        }

        SquareSettlement? settlement = await ReadSettlementAsync(client, order, gatewayOrderId, ct);
        GatewayPaymentStatus status = SquarePaymentStatusMapper.Map(order, settlement, gatewayOrderId, _logger);
        // The dispute lookup runs only for a paid order with a known settlement. A missing
        // location setting throws here.
        if (status.State == GatewayPaymentState.Paid
            && settlement is not null
            && await WasTakenBackAsync(
                client, ConfiguredLocationId(mode), settlement, ct))
        {
            return new GatewayPaymentStatus(GatewayPaymentState.Disputed, null, DisputedStatus);
        }
        return status;
    }

    /// <inheritdoc />
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(call);
        SquareMode mode = ConfiguredMode();
        // Both values are trimmed. Null when unset, and passed on as is.
        string? signature = GetConfig(SquareConfigKeys.WebhookSignatureKey(mode))?.Trim();
        string? notificationUrl = GetConfig(SquareConfigKeys.WebhookNotificationUrl(mode))?.Trim();
        // The client is built only when the endpoint asks for one, so a missing token fails there
        // and not before.
        return await new SquareWebhookEndpoint(
                new SquareWebhookReader(), signature, notificationUrl, () => CreateClient(mode), _logger)
            .HandleAsync(call, ct);
    }

    /// <inheritdoc />
    public async Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
    {
        // A missing or invalid setting throws here instead of producing a failed report.
        SquareMode mode = ConfiguredMode();
        SquareCurrency currency = ConfiguredCurrency();
        string locationId = ConfiguredLocationId(mode);
        ISquareApi client = CreateClient(mode);
        return ReportOf(await client.GetLocationAsync(locationId, ct), locationId, currency, mode);
    }

    /// <inheritdoc />
    public async Task<PaymentCancelResult> CancelPaymentAsync(
        string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        SquareMode mode = ConfiguredMode();
        string locationId = ConfiguredLocationId(mode);
        ISquareApi client = CreateClient(mode);
        SquareOrder order;
        try
        {
            order = await client.GetOrderAsync(gatewayOrderId, ct);
        }
        catch (SquareApiException notFound) when (notFound.IsNotFound)
        {
            await ThrowWhenInTheOtherModeAsync(mode, gatewayOrderId, ct);
            // Neither mode knows the order, so there is nothing left to cancel.
            return new PaymentCancelResult(PaymentCancelOutcome.AlreadySettled);
        }
        // An answer describing another order is not treated as this one.
        if (!order.IsFor(gatewayOrderId))
        {
            return new PaymentCancelResult(PaymentCancelOutcome.AlreadySettled);
        }
        if (order.Kind == SquareOrderState.Canceled)
        {
            // Canceling an already canceled order fails, so that state is
            // answered without a call.
            return new PaymentCancelResult(PaymentCancelOutcome.AlreadyCanceled, order.Id);
        }
        // Null means the order is in no state that can be canceled.
        long? version = order.CancellableVersion();
        if (version is null)
        {
            return new PaymentCancelResult(PaymentCancelOutcome.AlreadySettled, order.Id);
        }
        // The key depends only on the order id and the version read above, so a retry at the same
        // version reuses it.
        SquareOrder canceled = await client.CancelOrderAsync(gatewayOrderId, version.Value, locationId,
            SquareRequestIds.ForCancel(gatewayOrderId, version.Value), ct);
        // An answer that does not describe this order in the canceled state
        // is not taken as a cancel.
        if (!canceled.IsFor(gatewayOrderId) || canceled.Kind != SquareOrderState.Canceled)
        {
            throw new SquareRefusalException(SquareRefusalKind.CancelNotAccepted);
        }
        return new PaymentCancelResult(PaymentCancelOutcome.CanceledNow, order.Id);
    }

    /// <inheritdoc />
    public async Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.GatewayOrderId);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.RefundId);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(instruction.AmountMinor);
        // Zero is allowed, for a first refund.
        ArgumentOutOfRangeException.ThrowIfNegative(instruction.AlreadyRefundedMinor);

        ISquareApi client = CreateClient(ConfiguredMode());
        // No settling payments means nothing to refund.
        SquareSettlement settlement = await ReadRefundableSettlementAsync(client, instruction, ct)
            ?? throw new SquareRefusalException(SquareRefusalKind.OrderNotPaid);
        // The refund names one source. A settlement that split the charge has
        // no such source, and refunding only the first would leave the rest.
        if (!settlement.IsSinglePayment)
        {
            throw new SquareRefusalException(SquareRefusalKind.RefundNeedsOnePayment);
        }
        long? refundedMinor = settlement.RefundedMinor;
        // A missing total could hide earlier refunds, so it is not read as zero.
        if (refundedMinor is null)
        {
            // Unknown is not none.
            throw new SquareRefusalException(SquareRefusalKind.RefundedTotalUnreadable);
        }
        // A retry after the refund was accepted names the same refund id again.
        // When the refunded total already covers this amount, the earlier
        // refund is looked up and answered instead of refunding twice.
        if (refundedMinor.Value - instruction.AlreadyRefundedMinor >= instruction.AmountMinor)
        {
            // When no earlier refund carries this refund id, this throws rather than refunding
            // again, because the covered total means money already went back.
            string existing = await FindRefundAsync(client, settlement, instruction.RefundId, ct)
                ?? throw new SquareRefusalException(SquareRefusalKind.RefundNotFound);
            _logger.LogInformation(
                "Square refund {RefundId} of payment {PaymentId} skipped: {RefundedMinor} refunded covers {AlreadyRefundedMinor} before plus {AmountMinor}, answered refund {SquareRefundId}",
                instruction.RefundId, settlement.PaymentId, refundedMinor.Value, instruction.AlreadyRefundedMinor, instruction.AmountMinor, existing);
            return existing;
        }
        // The idempotency key comes only from the host refund id, so a retry of the same refund id
        // reuses the key of the first attempt.
        SquareRefund refund = await client.CreateRefundAsync(
            settlement.PaymentId, settlement.Currency, instruction.AmountMinor, instruction.RefundId,
            SquareRequestIds.ForRefund(instruction.RefundId), ct);
        // The status is carried in the exception for the host to show.
        if (!refund.IsAccepted())
        {
            _logger.LogWarning("Square refund of payment {PaymentId} ended with status {Status}",
                settlement.PaymentId, refund.Kind);
            throw new SquareRefusalException(
                SquareRefusalKind.RefundNotAccepted, settlement.PaymentId, refund.Kind.ToString());
        }
        if (string.IsNullOrEmpty(refund.Id))
        {
            // A result without the id leaves nothing to link the refund to.
            _logger.LogWarning("Square refund of payment {PaymentId} was accepted without a refund id",
                settlement.PaymentId);
            throw new SquareRefusalException(SquareRefusalKind.RefundWithoutId, settlement.PaymentId);
        }
        return refund.Id;
    }

    /// <summary>The report for a location of <paramref name="mode"/> read from Square.</summary>
    private static PluginStatusReport ReportOf(
        SquareLocation location, string locationId, SquareCurrency currency, SquareMode mode)
    {
        string modeName = SquareModes.Name(mode);
        // An answer for another location counts as not active.
        if (!location.IsFor(locationId) || location.Kind != SquareLocationStatus.Active)
        {
            return new PluginStatusReport(PluginHealth.Failed, $"The location of the {modeName} mode is not active.");
        }
        // A location priced in a currency this setting does not name would
        // charge in that one while the refunds and reports read this one.
        if (!location.Charges(currency))
        {
            return new PluginStatusReport(
                PluginHealth.Failed,
                $"The location of the {modeName} mode charges in {location.CurrencyCode}, "
                + $"but the currency setting is {currency.Alpha}.");
        }
        // The location can still be read and priced right, so this is degraded rather than failed.
        if (!location.TakesCards())
        {
            return new PluginStatusReport(PluginHealth.Degraded, $"The location of the {modeName} mode cannot take card payments.");
        }
        return new PluginStatusReport(PluginHealth.Ok, $"Square accepted the access token for the {modeName} mode.");
    }

    /// <summary>
    /// The settlement of the order, or <see langword="null"/> when the order
    /// names no payments that settle it.
    /// </summary>
    private static async Task<SquareSettlement?> ReadSettlementAsync(
        ISquareApi client, SquareOrder order, string requestedId, CancellationToken ct)
    {
        // Null ids give a null settlement without any payment read.
        IReadOnlyList<string>? ids = order.SettlingPaymentIds(requestedId);
        return ids is null ? null : await ReadPaymentsAsync(client, ids, requestedId, ct);
    }

    /// <summary>
    /// The payments behind one order, as one settlement, or
    /// <see langword="null"/> when they do not settle it once.
    /// </summary>
    private static async Task<SquareSettlement?> ReadPaymentsAsync(
        ISquareApi client, IReadOnlyList<string> paymentIds, string orderId, CancellationToken ct)
    {
        var payments = new List<SquarePayment>(paymentIds.Count);
        foreach (string id in paymentIds)
        {
            // Payments are read one at a time in id order. A failed read aborts the whole
            // settlement.
            payments.Add(await client.GetPaymentAsync(id, ct));
        }
        // Ids and payments go in side by side. The result is null when they do not settle the
        // order once.
        return SquareSettlement.TryCreateAll(paymentIds, payments, orderId);
    }

    /// <summary>Whether Square recorded a dispute that took back any of the payments.</summary>
    /// <remarks>
    /// An open dispute leaves the payment reading completed, so the disputes of
    /// the settlement's merchant are read page by page and matched against
    /// every payment behind the order.
    /// </remarks>
    private async Task<bool> WasTakenBackAsync(
        ISquareApi client, string locationId, SquareSettlement settlement, CancellationToken ct)
    {
        IReadOnlyList<string> paymentIds = settlement.PaymentIds;
        string? cursor = null;
        // Reads at most MaxDisputePages pages before giving up.
        for (int page = 0; page < MaxDisputePages; page++)
        {
            SquareDisputePage disputes = await client.ListDisputesAsync(
                locationId, cursor, ct);
            // A dispute counts when it took back any payment of the settlement, not only the
            // first.
            if (disputes.Disputes.Any(d => paymentIds.Any(d.TookBack)))
            {
                return true;
            }
            if (string.IsNullOrEmpty(disputes.Cursor))
            {
                return false;
            }
            cursor = disputes.Cursor;
        }
        // The cursor kept coming. Stopping there on paid could hand the
        // customer a service whose money was already taken back, so the
        // lookup is reported as one to retry.
        throw new HostRequestRetryableException(nameof(SquarePaymentGateway), "disputes_pages");
    }

    /// <summary>
    /// The settlement a refund has to name.
    /// </summary>
    /// <remarks>
    /// With a transaction id on hand, the payments it names are read directly;
    /// otherwise the order supplies them.
    /// </remarks>
    private static async Task<SquareSettlement?> ReadRefundableSettlementAsync(
        ISquareApi client, RefundInstruction instruction, CancellationToken ct) =>
        string.IsNullOrWhiteSpace(instruction.TransactionId)
            ? await ReadSettlementAsync(
                client, await client.GetOrderAsync(instruction.GatewayOrderId, ct),
                instruction.GatewayOrderId, ct)
            : await ReadPaymentsAsync(
                client, SquareSettlement.SplitPaymentIds(instruction.TransactionId),
                instruction.GatewayOrderId, ct);

    /// <summary>
    /// The id of a refund this plugin started earlier with
    /// <paramref name="hostRefundId"/>, or <see langword="null"/> when the
    /// settlement holds none.
    /// </summary>
    /// <remarks>
    /// Only the refunds the payment already names are read.
    /// </remarks>
    private static async Task<string?> FindRefundAsync(
        ISquareApi client, SquareSettlement settlement, string hostRefundId, CancellationToken ct)
    {
        foreach (string refundId in settlement.RefundIds)
        {
            // Empty ids are skipped rather than requested.
            if (string.IsNullOrEmpty(refundId))
            {
                continue;
            }
            SquareRefund found = await client.GetRefundAsync(refundId, ct);
            // A refund matches only when both its Square id and the host refund id agree.
            if (found.IsFor(refundId, hostRefundId))
            {
                return found.Id;
            }
        }
        return null;
    }

    /// <summary>
    /// Throws when Square knows the order in the other mode.
    /// </summary>
    /// <remarks>
    /// The two modes keep separate orders, so an order the configured mode does
    /// not know may be one the other mode holds. This read runs only when the
    /// order was not found.
    /// </remarks>
    private async Task ThrowWhenInTheOtherModeAsync(
        SquareMode mode, string orderId, CancellationToken ct)
    {
        SquareMode other = SquareModes.Other(mode);
        string? otherToken = ConfiguredAccessToken(other);
        // A missing or malformed token for the other mode skips the check instead of throwing, as
        // CreateClient would.
        if (otherToken is null || !SquareAccessTokens.IsWellFormed(otherToken))
        {
            return;
        }
        try
        {
            // A successful read means the other mode holds the order. Any failure other than not
            // found propagates.
            await CreateClient(other).GetOrderAsync(orderId, ct);
        }
        catch (SquareApiException found) when (found.IsNotFound)
        {
            return;
        }
        throw new SquareRefusalException(
            SquareRefusalKind.ModeMismatch, SquareModes.Name(other), SquareModes.Name(mode));
    }

    private ISquareApi CreateClient(SquareMode mode)
    {
        string tokenKey = SquareConfigKeys.AccessToken(mode);
        // A missing token reports the setting key. A malformed one reports the same key as
        // invalid.
        string token = ConfiguredAccessToken(mode)
            ?? throw new SquareRefusalException(
                SquareRefusalKind.SettingMissing, tokenKey);
        if (!SquareAccessTokens.IsWellFormed(token))
        {
            throw new SquareRefusalException(SquareRefusalKind.AccessTokenInvalid, tokenKey);
        }
        // A new client is made per call over the shared HTTP client.
        return new SquareApiClient(_http, mode, token, _logger, _time);
    }

    private string? ConfiguredAccessToken(SquareMode mode)
    {
        string? token = GetConfig(SquareConfigKeys.AccessToken(mode))?.Trim();
        // A blank or whitespace-only token counts as unset.
        return string.IsNullOrEmpty(token) ? null : token;
    }

    private string ConfiguredLocationId(SquareMode mode)
    {
        string key = SquareConfigKeys.LocationId(mode);
        string? id = GetConfig(key)?.Trim();
        // A blank location id throws with the setting key.
        return string.IsNullOrEmpty(id)
            ? throw new SquareRefusalException(SquareRefusalKind.SettingMissing, key)
            : id;
    }

    /// <summary>
    /// A mode setting that FromSetting cannot map throws.
    /// </summary>
    private SquareMode ConfiguredMode() =>
        SquareModes.FromSetting(GetConfig(SquareConfigKeys.Mode))
        ?? throw new SquareRefusalException(SquareRefusalKind.ModeSettingInvalid, SquareConfigKeys.Mode);

    private string? ConfiguredSupportEmail()
    {
        string? value = GetConfig(SquareConfigKeys.MerchantSupportEmail);
        // A blank setting means no support email. A non-blank one that does not normalize throws,
        // unlike the payer email.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }
        return SquareBuyerEmails.Normalize(value)
            ?? throw new SquareRefusalException(
                SquareRefusalKind.EmailSettingInvalid, SquareConfigKeys.MerchantSupportEmail);
    }

    private SquareAcceptedMethods ConfiguredAcceptedMethods()
    {
        return new SquareAcceptedMethods(
            ConfiguredFlag(SquareConfigKeys.AcceptApplePay),
            ConfiguredFlag(SquareConfigKeys.AcceptGooglePay),
            ConfiguredFlag(SquareConfigKeys.AcceptCashAppPay),
            ConfiguredFlag(SquareConfigKeys.AcceptAfterpayClearpay));
    }

    /// <summary>
    /// A flag may parse to null, which is passed on unchanged. Only text that fails to parse
    /// throws.
    /// </summary>
    private bool? ConfiguredFlag(string key) =>
        SquareAcceptedMethods.TryParseFlag(GetConfig(key), out bool? value)
            ? value
            : throw new SquareRefusalException(SquareRefusalKind.FlagSettingInvalid, key);

    /// <remarks>
    /// Defaults to US dollars when the setting is blank.
    /// </remarks>
    private SquareCurrency ConfiguredCurrency()
    {
        string? setting = GetConfig(SquareConfigKeys.Currency);
        // The setting is trimmed before lookup. An unknown currency throws with the text it was
        // given.
        string alpha = string.IsNullOrWhiteSpace(setting) ? DefaultCurrency : setting.Trim();
        return SquareCurrencies.FromAlpha(alpha)
            ?? throw new SquareRefusalException(SquareRefusalKind.UnsupportedCurrency, alpha);
    }
}
