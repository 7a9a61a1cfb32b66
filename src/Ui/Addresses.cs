/*
 * Turns typed server addresses into one canonical form, and compares, de-duplicates and shortens
 * them for display. SavedSetup.Upgrade runs old saved endpoints through the same TryNormalize.
 * ServerList compares trimmed text case-insensitively, so two addresses count as one only when
 * they are spelt alike.
 */
using System;
using System.Linq;

namespace CallaVia.PrintClient.Ui;

/// <summary>
/// Reads what a person typed into the connect window as a server address. A
/// host name with a dot, a raw IP address or a full address are accepted; the
/// protocol https is added when there is none, and a trailing hub path
/// <c>/printerhub</c> is put down. The result is the scheme, host and port,
/// followed by any remaining path.
/// </summary>
public static class ServerAddress
{
    const string HubPath = "/printerhub";

    /// <returns>Whether <paramref name="typed"/> is an address; <paramref name="problem"/> says why not.</returns>
    public static bool TryNormalize(string typed, out string url, out AddressProblem problem)
    {
        // url stays null on every failure path.
        url = null;

        if (string.IsNullOrWhiteSpace(typed))
        {
            problem = AddressProblem.Empty;
            return false;
        }

        string text = typed.Trim();
        // https is added only when there is no scheme marker; an http address is kept as typed,
        // and a non-web scheme fails below.
        if (!text.Contains("://"))
            text = "https://" + text;

        // Unparsable text, a scheme other than http or https, or a host that IsServerName rejects
        // all give NotAWebAddress.
        if (!Uri.TryCreate(text, UriKind.Absolute, out Uri uri)
            || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
            || !IsServerName(uri))
        {
            problem = AddressProblem.NotAWebAddress;
            return false;
        }

        // Trailing slashes go before the hub check, so "/api/printerhub/" becomes
        // "/api/printerhub" and then "/api".
        string path = uri.AbsolutePath.TrimEnd('/');
        if (path.EndsWith(HubPath, StringComparison.OrdinalIgnoreCase))
            path = path[..^HubPath.Length].TrimEnd('/');
        // GetLeftPart keeps the scheme, host and any non-default port; the query and fragment are
        // dropped.
        url = uri.GetLeftPart(UriPartial.Authority) + path;
        problem = AddressProblem.None;
        return true;
    }

    /// <summary>
    /// A bare word parses as a host too, so a DNS name must contain a dot that
    /// is neither first, last nor doubled. Loopback and IP addresses always pass.
    /// </summary>
    static bool IsServerName(Uri uri) =>
        uri.IsLoopback
        || uri.HostNameType == UriHostNameType.IPv4
        || uri.HostNameType == UriHostNameType.IPv6
        || (uri.HostNameType == UriHostNameType.Dns
            && uri.Host.Contains('.') && !uri.Host.StartsWith('.') && !uri.Host.EndsWith('.')
            && !uri.Host.Contains(".."));
}

/// <summary>
/// Compares the stored server addresses and gives each one a short name for display.
/// </summary>
public static class ServerList
{
    /// <summary>
    /// Two spellings of one address name the same server: surrounding spaces
    /// and case do not matter.
    /// </summary>
    public static bool Same(string first, string second) =>
        string.Equals(first?.Trim(), second?.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether <paramref name="url"/> is not on the list yet, however it was spelt.</summary>
    public static bool CanAdd(System.Collections.Generic.IEnumerable<string> servers, string url)
    {
        // An empty list always allows the add.
        foreach (string server in servers)
            if (Same(server, url))
                return false;
        return true;
    }

    /// <summary>The host of an address up to its first dot; the host itself for an IP address.</summary>
    public static string ShortName(string url)
    {
        // Text that does not parse is returned unchanged.
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            return url;

        string host = uri.Host;
        // IP addresses and dotless names such as localhost are returned whole.
        if (uri.HostNameType != UriHostNameType.Dns || !host.Contains('.'))
            return host;

        // Only the first label is kept, so host "print.shop" gives "print".
        return host.Substring(0, host.IndexOf('.'));
    }
}
