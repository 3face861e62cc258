/*
 * One Square error entry; only its code is read, and the code may be absent.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareErrorWire(
    [property: JsonPropertyName("code")] string? Code);
