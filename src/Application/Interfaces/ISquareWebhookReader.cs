using Renrelia.Hostpanel.Plugins.Square.Domain;

namespace Renrelia.Hostpanel.Plugins.Square.Application.Interfaces;

/// <summary>
/// Reads the JSON body of a Square webhook delivery.
/// </summary>
/// <remarks>
/// <para>
/// Square posts a fixed event envelope <c>{ merchant_id, type, event_id, created_at, data: { type, id,
/// object: { ... } } }</c>, and that is the only webhook shape the adapter accepts. The host has already
/// verified the signature before this reader sees the body.
/// </para>
/// <para>
/// Pure: reading a body needs no clock and no network, so the infrastructure reader is testable on a string.
/// </para>
/// </remarks>
internal interface ISquareWebhookReader
{
    /// <summary>
    /// Reads a webhook event envelope, or returns null when the body carries no readable envelope.
    /// </summary>
    /// <param name="body">The verified request body.</param>
    SquareWebhookEvent? Read(ReadOnlySpan<byte> body);
}
