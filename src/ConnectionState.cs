/*
 * Where one server connection stands, as ServerConnection reports it and ConnectionSummary sums it
 * up.
 */
namespace CallaVia.PrintClient;

public enum ConnectionState { Disconnected, Connecting, Connected, Reconnecting }
