using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// A refund as Square reported it in a refund response.
/// </summary>
/// <param name="Id">The gateway refund identifier. Never <c>null</c> here.</param>
/// <param name="Status">The refund status, nullability deliberate.</param>
/// <param name="Reason">The host refund reference that was asked for. Echoed, never invented.</param>
internal sealed record SquareRefund(string Id, string? Status, string? Reason)
{
    /// <summary>The closed status, or <see cref="SquareRefundStatus.Unknown"/> when unrecognised.</summary>
    public SquareRefundStatus Kind => SquareWire.RefundStatus(Status);

    /// <summary>Whether Square took the refund: a definite status, not merely a success body.</summary>
    public bool IsAccepted() => Kind is SquareRefundStatus.Pending or SquareRefundStatus.Completed;

    /// <summary>Whether this is the refund body for the requested id and host reference.</summary>
    public bool IsFor(string? requestedId, string hostRefundId) =>
        IsAccepted()
        && string.Equals(Id, requestedId, StringComparison.Ordinal)
        && string.Equals(Reason, hostRefundId, StringComparison.Ordinal);
}
