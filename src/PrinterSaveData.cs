/*
 * Flat saved form of a printer with a single ShareName and Shared pair, unlike SavedPrinter, which
 * keeps one share per server.
 */
namespace CallaVia.PrintClient;

/// <summary>
/// One printer's settings as they are saved.
/// </summary>
public class PrinterSaveData
{
    public string Name { get; set; }
    /// <summary>The share name for this printer on the current server.</summary>
    public string ShareName { get; set; }
    public bool Shared { get; set; }
    public double? MediaWidthMm { get; set; }
    public double? MediaHeightMm { get; set; }
}
