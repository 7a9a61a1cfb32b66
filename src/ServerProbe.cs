/*
 * Tests an address by starting a one-off hub connection on the same path ServerConnection uses,
 * then disposing it. Any failure comes back as a value, so the caller can classify it.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace CallaVia.PrintClient;

/// <summary>
/// Asks a server for its Hub once and reports whether it answered.
///
/// Built for the setup guide, where the question is "can this machine reach a print server at
/// <c>address</c>": a throwaway connection is started and disposed again right away.
/// </summary>
public static class ServerProbe
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Null when the address is usable; otherwise the exception saying why not.
    /// </summary>
    public static async Task<Exception?> TryReachAsync(string serverUrl)
    {
        var probe = new HubConnectionBuilder().WithUrl(serverUrl + "/printerhub").Build();
        try
        {
            // The token cancels StartAsync after 15 seconds; that cancellation exception is
            // returned like any other failure.
            using var timeout = new CancellationTokenSource(Timeout);
            try { await probe.StartAsync(timeout.Token); return null; }
            catch (Exception ex) { return ex; }
        }
        finally
        {
            if (probe is not null) await probe.DisposeAsync();
        }
    }
}
