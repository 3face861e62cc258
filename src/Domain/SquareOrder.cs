using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An order and its settlement tenders. Tenders are listed exactly as received: identifier conditions set by the caller are applied by the typed queries.
/// </summary>
internal sealed record SquareOrder(
    string Id,
    string State,
    IReadOnlyList<string?> TenderPaymentIds,
    long? Version = null)
{
    /// <summary>The most tenders a single order may carry.
    /// </summary>
    public const int MaxTenders = 10;
    /// <summary>
    /// The lifecycle state typed.
    /// </summary>
    public SquareOrderState Kind =>
        SquareWire.OrderState(State);

    /// <summary>
    /// Whether this is the order requested.
    /// </summary>
    public bool IsFor(string requestedId) =>
        string.Equals(Id, requestedId, StringComparison.Ordinal);

    /// <summary>
    /// Every tender identifier, and only for a completed order whose tenders are all present and distinct.
    /// </summary>
    public IReadOnlyList<string>? SettlingPaymentIds(string requestedId)
    {
        // The count is taken on the raw list, so eleven entries fail even if some are null.
        if (!IsFor(requestedId) || Kind != SquareOrderState.Completed
            || TenderPaymentIds.Count is > MaxTenders or 0)
        {
            return null;
        }

        // Null and empty ids are dropped here. The count comparison below then rejects the order
        // instead of settling with fewer ids.
        var ids = TenderPaymentIds
            .OfType<string>()
            .Where(id => !string.IsNullOrEmpty(id))
            .ToList();

        // Duplicates also yield null, e.g. ["p1", "p1"] holds two entries but only one distinct
        // id.
        return ids.Count != TenderPaymentIds.Count
            || ids.Distinct(StringComparer.Ordinal).Count() != ids.Count
            ? null
            : ids;
    }

    // The version the cancellation must be accepted against. Present only on an open or draft order without tenders.
    public long? CancellableVersion()
    {
        // A missing Version also comes back as null, the same as an order that cannot be
        // cancelled.
        return Kind is SquareOrderState.Open or SquareOrderState.Draft && TenderPaymentIds.Count == 0
            ? Version
            : null;
    }

}
