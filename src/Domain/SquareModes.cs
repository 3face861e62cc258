using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

using System;

/// <summary>
/// Per-mode policy. Square's sandbox and production are disjoint systems with separate tokens, devices, locations and hosts — never a mix.
/// </summary>
internal static class SquareModes
{
    private const string SandboxName = "sandbox";
    private const string ProductionName = "production";
    /// <summary>
    /// Select throws with this message, and Name and Other go through Select, so they throw too for
    /// an enum value outside the two defined ones.
    /// </summary>
    private const string UnknownModeMessage = "Unknown Square mode.";

    /// <summary>
    /// Selects the mode's alternative; an unknown mode throws.
    /// </summary>
    public static T Select<T>(SquareMode mode, T sandbox, T production) =>
        mode switch
        {
            SquareMode.Sandbox => sandbox,
            SquareMode.Production => production,
            _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, UnknownModeMessage)
        };

    /// <summary>
    /// The mode as given in a setting ('sandbox' / 'production').
    /// </summary>
    public static string Name(SquareMode mode) =>
        Select(mode, SandboxName, ProductionName);

    /// <summary>
    /// The other mode.
    /// </summary>
    public static SquareMode Other(SquareMode mode) =>
        Select(mode, SquareMode.Production, SquareMode.Sandbox);

    /// <summary>
    /// The mode from a persisted setting. An empty setting means sandbox; an unrecognised value yields null.
    /// </summary>
    public static SquareMode? FromSetting(string? setting)
    {
        // Surrounding whitespace is dropped and matching ignores case, so " Production " resolves
        // to production.
        var trimmed = setting?.Trim();

        // A null, empty or whitespace-only setting selects sandbox, so an unset setting never
        // resolves to production.
        if (string.IsNullOrEmpty(trimmed)
            || string.Equals(trimmed, SandboxName, StringComparison.OrdinalIgnoreCase))
        {
            return SquareMode.Sandbox;
        }

        // Any other value yields null rather than a default, so a typo such as "prod" is never
        // taken for either mode.
        return string.Equals(trimmed, ProductionName, StringComparison.OrdinalIgnoreCase)
            ? SquareMode.Production
            : null;
    }

    /// <summary>
    /// The two values, human-readable for diagnostics.
    /// </summary>
    public static string ExpectedValues() =>
        $"'{SandboxName}' or '{ProductionName}'";
}
