// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Endpoints): only the members
// the Square plug-in calls.
using Hostpanel.Sdk.Plugins.Host;

namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A plug-in that answers requests posted to its endpoint.</summary>
public interface IPluginEndpoints
{
    /// <summary>Answers one request.</summary>
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}

/// <summary>One request to a plug-in's endpoint: the raw body, its headers and the host it runs in.</summary>
public sealed record PluginCall(
    ReadOnlyMemory<byte> Body,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Headers,
    IPluginHostApi Host);

/// <summary>A plug-in's answer, sent back as it is.</summary>
public sealed record PluginReply(int Status, byte[] Body, string ContentType)
{
    /// <summary>An answer with the given status, body and content type.</summary>
    public static PluginReply Raw(int status, byte[] body, string contentType) => new(status, body, contentType);
}
