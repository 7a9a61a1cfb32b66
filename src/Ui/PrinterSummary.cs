/*
 * Builds the second line of a printer's list entry from the configured servers, the printer's
 * shares and its label size. The line is prefixed when the printer is not connected.
 */
using CallaVia.PrintClient.Printing;

namespace CallaVia.PrintClient.Ui;

/// <summary>
/// The printer list's second line: where the printer is shared, under which names, and with which label size.
/// </summary>
public static class PrinterSummary
{
    public static string Describe(UiText text, Printer printer, IReadOnlyList<string> servers)
    {
        var shared = servers.Where(printer.IsSharedOn).ToList();

        // This tests the number of configured servers, not shared ones: with two servers and one
        // share, the line still names the server.
        var line = shared.Count switch
        {
            0 => text.NotShared,
            // One server: the name is that server's, and a second field saying so too would be a field about nothing.
            _ when servers.Count == 1 => text.SharedAs(printer.ShareOn(shared[0]).ShareName),
            // More than one: each server gets its own name, so say which is whose.
            _ => text.SharedAsOn(shared.Select(server => (printer.ShareOn(server).ShareName, ServerList.ShortName(server)))),
        };

        // The label size belongs to the printer, not to a server, so it is said once.
        if (shared.Count > 0 && !printer.IsPDFHotfolder)
            line += " · " + (printer.Media?.ToString() ?? text.OwnSize);

        return printer.IsConnected ? line : text.PrinterNotConnected + " · " + line;
    }
}
