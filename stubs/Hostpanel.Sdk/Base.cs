// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Base): only the members the Square
// plug-in calls, written from its callers.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The base of a payment gateway plug-in: its id and its own settings.</summary>
public abstract class PaymentGatewayBase
{
    private readonly string _pluginId;
    private readonly IConfiguration _configuration;

    protected PaymentGatewayBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        _pluginId = pluginId;
        _configuration = configuration;
    }

    /// <summary>The plug-in's setting, kept under the section named by its id, or null when unset.</summary>
    protected string? GetConfig(string key) => _configuration[$"{_pluginId}:{key}"];
}

/// <summary>A request the host should make again later, because its answer is not known yet.</summary>
public sealed class HostRequestRetryableException(string source, string reason)
    : Exception($"{source} asks for a retry: {reason}.");
