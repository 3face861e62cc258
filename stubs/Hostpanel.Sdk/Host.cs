// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Host): only the members the
// Square plug-in calls.
namespace Hostpanel.Sdk.Plugins.Host;

/// <summary>The host a plug-in runs in; what it offers is in the interfaces that extend this one.</summary>
public interface IPluginHostApi;

/// <summary>The host's payment side.</summary>
public interface IPluginHostPaymentApi : IPluginHostApi
{
    /// <summary>Asks the host to read a gateway order again, through the gateway.</summary>
    Task RequestOrderReadAsync(string orderId, CancellationToken ct);
}
