/*
 * Wire form of a Square location with its id, status, currency and an optional capabilities list,
 * which maps to the domain location.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Square.Domain;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareLocationWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("currency")] string Currency,
    [property: JsonPropertyName("capabilities")] IReadOnlyList<string>? Capabilities = null)
{
    /// <summary>
    /// A missing capabilities list becomes an empty array, so the domain location gets an empty
    /// list instead of null.
    /// </summary>
    public SquareLocation ToDomain()
        => new(Id, Status, Currency, Capabilities ?? Array.Empty<string>());
}
