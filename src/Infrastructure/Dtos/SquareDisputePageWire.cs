/*
 * Turns one page of a Square disputes list response into the domain page type and copes with
 * fields missing from the JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Square.Domain;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Dtos;

internal sealed record SquareDisputePageWire(
    [property: JsonPropertyName("disputes")] IReadOnlyList<SquareDisputeWire>? Disputes,
    [property: JsonPropertyName("cursor")] string? Cursor)
{
    /// <summary>
    /// A missing disputes array becomes an empty list, and OfType drops null entries before each
    /// dispute is mapped; an empty or missing cursor both become null.
    /// </summary>
    public SquareDisputePage ToDomain()
        => new(
            (Disputes ?? Array.Empty<SquareDisputeWire>()).OfType<SquareDisputeWire>().Select(d => d.ToDomain()).ToList(),
            string.IsNullOrEmpty(Cursor) ? null : Cursor);
}
