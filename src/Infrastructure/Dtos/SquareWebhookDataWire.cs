using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

/// <summary>
/// The <c>data</c> member of a notification; only its <c>object</c> is read.
/// </summary>
internal sealed record SquareWebhookDataWire(
    [property: JsonPropertyName("object")] SquareWebhookObjectWire? Object);
