/*
 * Saved form of a printer that keeps a separate PrinterShare per server, plus an optional media
 * width and height.
 */
namespace CallaVia.PrintClient;

/// <summary>One saved printer - its name, media size and per-server sharing.</summary>
public sealed class SavedPrinter
{
    public string Name { get; set; }

    /// <summary>Per-server sharing.</summary>
    public List<PrinterShare> Shares { get; set; } = new();

    /// <summary>Media size in millimetres, if set.</summary>
    public double? MediaWidthMm { get; set; }
    public double? MediaHeightMm { get; set; }
}
