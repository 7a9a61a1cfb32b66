/*
 * Turns the state of every server connection into one tray status and one state for the dot. No
 * connections reads as disconnected, and a single connection reports its own state and names its
 * server. Several connections report a count, and when not all are up, the dot's state comes from
 * Worst, so one failing server colours the whole icon.
 */
namespace CallaVia.PrintClient.Ui;

/// <summary>
/// One line for the tray icon, and the colour of the dot behind it: what the client is doing as a whole.
/// </summary>
public static class ConnectionSummary
{
    public static (ConnectionState State, string Text) Describe(UiText text, IReadOnlyList<(string Server, ConnectionState State)> connections)
    {
        // Null and empty are treated alike, since there is nothing to be connected to.
        if (connections == null || connections.Count == 0)
            return (ConnectionState.Disconnected, text.Disconnected);

        if (connections.Count == 1)
        {
            var (server, state) = connections[0];
            return (state, state switch
            {
                ConnectionState.Connected => text.ConnectedTo(server),
                ConnectionState.Connecting => text.Connecting,
                ConnectionState.Reconnecting => text.Reconnecting,
                _ => text.Disconnected,
            });
        }

        // For example, three connections that are all Connected give (Connected, "Connected to 3
        // CallaVia addresses").
        var connected = connections.Count(c => c.State == ConnectionState.Connected);
        if (connected == connections.Count)
            return (ConnectionState.Connected, text.ConnectedToMany(connections.Count));

        // Partly: show the worst of them, so a server that is down cannot hide behind one that is up.
        return (Worst(connections.Select(c => c.State)), text.PartlyConnected(connected, connections.Count));
    }

    /// <summary>
    /// Ranks Reconnecting above Disconnected above Connecting. Describe calls it only when at least
    /// one state is not Connected, so the last return is never reached from there. For example,
    /// [Connected, Connecting, Disconnected] gives Disconnected with "1 of 3 connected".
    /// </summary>
    private static ConnectionState Worst(IEnumerable<ConnectionState> states)
    {
        var all = states.ToList();
        if (all.Contains(ConnectionState.Reconnecting)) return ConnectionState.Reconnecting;
        if (all.Contains(ConnectionState.Disconnected)) return ConnectionState.Disconnected;
        if (all.Contains(ConnectionState.Connecting)) return ConnectionState.Connecting;
        return ConnectionState.Connected;
    }
}
