// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Http): the shared HTTP
// exchange the Square plug-in calls, doing the real work over System.Net.Http.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>Sends a plug-in's requests with a timeout counted on the host's clock, and reads bounded answers.</summary>
public sealed class PluginHttp(TimeProvider time)
{
    /// <summary>Sends the request; the body is left unread.</summary>
    /// <exception cref="PluginHttpException">Timeout when the time runs out, Transport when the connection fails.</exception>
    public Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage request, TimeSpan timeout, CancellationToken ct) =>
        WithTimeoutAsync(
            token => client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token), timeout, ct);

    /// <summary>Refuses an answer whose final address left the requested scheme, host or port.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri? requested)
    {
        Uri? final = response.RequestMessage?.RequestUri;
        if (final is null || requested is null
            || Uri.Compare(final, requested, UriComponents.SchemeAndServer, UriFormat.UriEscaped,
                StringComparison.OrdinalIgnoreCase) != 0)
        {
            throw new PluginHttpException(PluginHttpFault.ForeignAddress);
        }
    }

    /// <summary>Reads the body, at most <paramref name="maxBytes"/> of it.</summary>
    /// <exception cref="PluginHttpException">TooLarge past the cap, Timeout or Transport as for sending.</exception>
    public Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, int maxBytes, TimeSpan timeout, CancellationToken ct) =>
        WithTimeoutAsync(async token =>
        {
            if (response.Content.Headers.ContentLength > maxBytes)
            {
                throw new PluginHttpException(PluginHttpFault.TooLarge);
            }
            await using Stream stream = await response.Content.ReadAsStreamAsync(token);
            using var buffer = new MemoryStream();
            byte[] chunk = new byte[8192];
            int read;
            while ((read = await stream.ReadAsync(chunk, token)) > 0)
            {
                // Stops as soon as the cap is passed, so an endless body is never held whole.
                if (buffer.Length + read > maxBytes)
                {
                    throw new PluginHttpException(PluginHttpFault.TooLarge);
                }
                buffer.Write(chunk, 0, read);
            }
            return buffer.ToArray();
        }, timeout, ct);

    private async Task<T> WithTimeoutAsync<T>(
        Func<CancellationToken, Task<T>> work, TimeSpan timeout, CancellationToken ct)
    {
        using var timer = new CancellationTokenSource(timeout, time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timer.Token);
        try
        {
            return await work(linked.Token);
        }
        // The caller's own cancellation stays an OperationCanceledException.
        catch (OperationCanceledException) when (!ct.IsCancellationRequested && timer.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.Timeout);
        }
        catch (Exception failed) when (failed is HttpRequestException or IOException)
        {
            throw new PluginHttpException(PluginHttpFault.Transport);
        }
    }
}

/// <summary>An HTTP exchange that failed, and what it failed on.</summary>
public sealed class PluginHttpException(PluginHttpFault fault) : Exception($"The HTTP exchange failed: {fault}.")
{
    /// <summary>What failed.</summary>
    public PluginHttpFault Fault { get; } = fault;
}
