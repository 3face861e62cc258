using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// One page of disputes plus the cursor to reach the next page.
/// </summary>
internal sealed record SquareDisputePage(IReadOnlyList<SquareDispute> Disputes, string? Cursor);
