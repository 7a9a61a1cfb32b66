/*
 * A row the printer step binds to: its check box and text box edit Shared and ShareName, which
 * SavePrintersAndContinue then writes through Printer.
 */
namespace CallaVia.PrintClient;

/// <summary>
/// One printer as the setup guide lets it be shared. The choices are written to the printer
/// when the printer step is confirmed.
/// </summary>
public sealed class SetupPrinterRow
{
    /// <summary>The live printer object the choices are written to.</summary>
    public Printer Printer { get; init; }

    /// <summary>The Windows name of the printer.</summary>
    public string PrinterName => Printer.PrintQueName;
    public bool Shared { get; set; }
    public string ShareName { get; set; }
}
