/*
 * Envelope for Square's errors array; Errors is null when the response has no errors field.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareErrorListWire(
    [property: JsonPropertyName("errors")] IReadOnlyList<SquareErrorWire>? Errors);
