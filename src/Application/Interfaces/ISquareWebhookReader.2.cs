namespace Renrelia.Hostpanel.Plugins.Square.Application.Interfaces;

/// <summary>
/// Reads what a notification from Square means for the host.
/// </summary>
internal interface ISquareWebhookReader
{
    /// <summary>Reads what a notification asks of the host.</summary>
    /// <param name="body">The notification, as it was posted, exactly as the signature reads it.</param>
    /// <returns>
    /// What to do, or <c>null</c> when the body is not a notification: the endpoint answers such
    /// a body with a refusal rather than acknowledging it.
    /// </returns>
    SquareWebhookEvent? Read(System.ReadOnlySpan<byte> body);
}
