using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Square.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Square.Domain;
using Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure;

/// <summary>
/// Square's webhook body reader.
/// </summary>
/// <remarks>
/// Reads the fixed <c>{ merchant_id, type, event_id, created_at, data: { type, id, object: { ... } } }</c>
/// envelope, the only webhook shape Square posts, and maps it to a <see cref="SquareWebhookEvent"/>. A body
/// that is not readable JSON yields null.
/// </remarks>
internal sealed class SquareWebhookReader : ISquareWebhookReader
{
    /// <summary>
    /// A single shared options instance, so serializer metadata is built once rather than per
    /// delivery.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new();

    /// <inheritdoc />
    public SquareWebhookEvent? Read(ReadOnlySpan<byte> body)
    {
        try
        {
            // Deserialized straight from the UTF-8 bytes, with no intermediate string.
            SquareWebhookWire? wire = JsonSerializer.Deserialize<SquareWebhookWire>(body, JsonOptions);
            // A literal JSON null body yields null rather than an event.
            return wire?.ToDomain();
        }
        catch (JsonException)
        {
            // Malformed JSON, or a mismatched member type, returns null instead of throwing to the
            // caller.
            return null;
        }
    }
}
