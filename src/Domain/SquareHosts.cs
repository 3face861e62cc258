namespace Renrelia.Hostpanel.Plugins.Square.Domain;

using System.Linq;
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

/// <summary>
/// Accepts only Square hosts (sandbox.square.link, square.link, squareupsandbox.com, square.site, squareup.com and their subdomains) over HTTPS, per mode.
/// </summary>
internal static class SquareHosts
{
    private static readonly (string[] Links, string[] Domains) Sandbox = ([ "sandbox.square.link" ], [ "squareupsandbox.com" ]);
    private static readonly (string[] Links, string[] Domains) Production = ([ "square.link" ], [ "square.site", "squareup.com" ]);

    /// <summary>
    /// Accepts a URL on a recognised Square host over HTTPS; link hosts must match exactly, domains also allow subdomains; unknown modes throw.
    /// </summary>
    public static bool IsSquareHttpsUrl(string? url, SquareMode mode)
    {
        var (links, domains) = SquareModes.Select(mode, Sandbox, Production);

        // Null, relative and non-HTTPS URLs fail. Link hosts match only exactly, so in production
        // a URL on sandbox.square.link is rejected.
        return Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && uri.Scheme == Uri.UriSchemeHttps
            && (links.Any(host => uri.Host.Equals(host, StringComparison.OrdinalIgnoreCase))
                || domains.Any(domain => IsOnDomain(uri.Host, domain)));
    }

    /// <summary>
    /// The leading dot in the suffix stops a host such as "notsquareup.com" from counting as a
    /// subdomain of "squareup.com".
    /// </summary>
    private static bool IsOnDomain(string host, string domain) =>
        host.Equals(domain, StringComparison.OrdinalIgnoreCase)
        || host.EndsWith($".{domain}", StringComparison.OrdinalIgnoreCase);
}
