using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Renrelia.Hostpanel.Plugins.Square.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Square.Domain;
using Renrelia.Hostpanel.Plugins.Square.Domain.Exceptions;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Square.Application;

/// <summary>
/// Receives Square's event notifications and turns one that names an order into the host being
/// asked to read that order again.
///
/// A notification is not trusted for what it says, only for who it comes from: an unsigned
/// notification would let anyone mark this site's orders paid. So the signature is checked over
/// the body exactly as it was posted before anything in it is read.
///
/// What is asked for is the order id the event carries; when the event names only a payment, the
/// payment is looked up at Square and its order is asked for instead. The host then reads the
/// order from Square itself rather than from the notification.
///
/// A missing setup or an unreadable payment is answered with a status Square retries; a bad
/// signature or a body that is not a notification is refused; everything else is acknowledged.
/// </summary>
internal sealed class SquareWebhookEndpoint
{
    private const string TextContentType = "text/plain; charset=utf-8";
    private const int InvalidSignatureStatus = 403;
    private const int UnavailableStatus = 503;
    private const int BadRequestStatus = 400;
    private const int AcceptedStatus = 200;

    private readonly ISquareWebhookReader _reader;
    private readonly string _signatureKey;
    private readonly string _notificationUrl;
    private readonly Func<ISquareApi> _clientFactory;
    private readonly ILogger _logger;

    public SquareWebhookEndpoint(
        ISquareWebhookReader reader,
        string signatureKey,
        string notificationUrl,
        Func<ISquareApi> clientFactory,
        ILogger logger)
    {
        _reader = reader;
        _signatureKey = signatureKey;
        _notificationUrl = notificationUrl;
        _clientFactory = clientFactory;
        _logger = logger;
    }

    /// <summary>Handles one delivery.</summary>
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        // Without the key and URL no signature can be checked. Answering 503 makes Square retry,
        // so the notification is not lost while setup is unfinished.
        if (string.IsNullOrEmpty(_signatureKey) || string.IsNullOrEmpty(_notificationUrl))
        {
            _logger.LogWarning(
                "A Square webhook arrived but no signature key or notification URL is set for the configured mode");
            return Answer(UnavailableStatus, "The webhook is not set up.");
        }

        // The check runs over the raw posted bytes and the configured URL before the reader parses
        // anything. Parsing first would act on content not yet proven to come from Square.
        if (!SquareWebhookSignature.Matches(_notificationUrl, call.Body.Span, SignatureOf(call), _signatureKey))
        {
            _logger.LogWarning("A Square webhook arrived with a signature that does not match, so it was refused");
            return Answer(InvalidSignatureStatus, "The signature does not match.");
        }

        var webhook = _reader.Read(call.Body.Span);
        if (webhook is null)
        {
            return Answer(BadRequestStatus, "The body is not a webhook notification.");
        }

        var orderId = webhook.OrderToRead;
        // The payment is looked up only when the event names no order. An event that carries an
        // order id uses it directly.
        if (orderId is null && webhook.PaymentToResolve is { } paymentId)
        {
            try
            {
                // A client is made from the factory for each lookup.
                orderId = (await _clientFactory().GetPaymentAsync(paymentId, ct)).OrderId;
            }
            catch (Exception caught) when (caught is SquareApiException or SquareRefusalException)
            {
                _logger.LogWarning(
                    "The order of a disputed payment could not be read: {Reason}", caught.GetType().Name);
                return Answer(UnavailableStatus, "The disputed payment could not be read.");
            }
        }

        // A notification with no order to ask for is still acknowledged.
        if (!string.IsNullOrWhiteSpace(orderId))
        {
            // A blank or whitespace id counts as none. The id is trimmed so padding does not reach
            // the host's read.
            await RequestReadAsync(call.Host, orderId.Trim(), ct);
        }

        return Answer(AcceptedStatus, "Accepted.");
    }

    private async Task RequestReadAsync(IPluginHostApi host, string orderId, CancellationToken ct)
    {
        // The reply is still 200 here, so Square does not resend. The read is dropped and only
        // logged.
        if (host is not IPluginHostPaymentApi settlements)
        {
            _logger.LogWarning(
                "The host cannot be asked to read an order, so the order read was skipped");
            return;
        }

        await settlements.RequestOrderReadAsync(orderId, ct);
    }

    /// <summary>
    /// The signature header, compared the way the name in a header is compared.
    /// </summary>
    private static string? SignatureOf(PluginCall call)
    {
        // A missing header yields the default pair, whose value is null, so the signature check
        // receives null. Only the header's first value is used.
        var value = call.Headers.FirstOrDefault(
            h => string.Equals(h.Key, SquareWebhookSignature.HeaderName, StringComparison.OrdinalIgnoreCase)).Value;
        return value?.FirstOrDefault();
    }

    private static PluginReply Answer(int status, string sentence)
        => PluginReply.Raw(status, Encoding.UTF8.GetBytes(sentence), TextContentType);
}
