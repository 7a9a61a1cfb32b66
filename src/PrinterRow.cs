/*
 * Holds a printer for the list and works out its two status lines from the server list, read
 * through a function so Refresh always sees the current addresses.
 */
using CallaVia.PrintClient.Ui;
using CallaVia.PrintClient.Users;

namespace CallaVia.PrintClient;

/// Lines printers up with the view.
/// The row holds the printer, so selecting a row has one to hand on.
public sealed class PrinterRow : ObservableObject
{
    readonly Func<IReadOnlyList<string>> servers;
    IReadOnlyList<StatusParagraph> status = [];

    public Printer Printer { get; }
    public Func<IReadOnlyList<string>> Servers => servers;
    public IReadOnlyList<StatusParagraph> Status { get => status; private set => Set(ref status, value); }

    public PrinterRow(Printer printer, Func<IReadOnlyList<string>> servers)
    {
        Printer = printer;
        this.servers = servers;
        Refresh();
    }
    
    public void Refresh() => Update(Printer, servers());

    public void Update(Printer printer, IReadOnlyList<string> servers)
    {
        var text = UiText.Current;
        var lines = Printer.SharedOnLines(servers);
        var sharedCount = servers.Count(printer.IsSharedOn);
        // First line: the shared count, or not connected. Second: saved as PDF for the hotfolder,
        // else the last entry of SharedOnLines when shared anywhere, else hidden.
        Status =
        [
            printer.IsConnected ? new StatusParagraph(text.CountShared(sharedCount)) : new StatusParagraph(text.NotConnected),
            printer.IsPDFHotfolder ? new StatusParagraph(text.SavedAsPdf) : new StatusParagraph(sharedCount > 0 ? text.SharedWith(lines[^1]) : text.HiddenFromCallaVia)
        ];
    }
}
