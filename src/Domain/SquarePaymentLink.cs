namespace Renrelia.Hostpanel.Plugins.Square.Domain;

/// <summary>
/// The <c>payment_link</c> object from a create response: the host reference Square recorded,
/// and the hosted page.
/// </summary>
/// <param name="OrderId">The host order reference Square recorded on the link.</param>
/// <param name="Url">The hosted page, when Square returned one.</param>
internal sealed record SquarePaymentLink(string OrderId, string? Url);
