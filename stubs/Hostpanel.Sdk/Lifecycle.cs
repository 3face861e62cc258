// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Lifecycle): only the members
// the Square plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Lifecycle;

/// <summary>A plug-in that reports its own health.</summary>
public interface IPluginStatus
{
    /// <summary>Checks the plug-in's setup and answers its health.</summary>
    Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
}

/// <summary>A plug-in's health, with a sentence for the operator.</summary>
public sealed record PluginStatusReport(PluginHealth Health, string Message);
