/*
 * One printer's sharing choice and share name for one server address.
 */
namespace CallaVia.PrintClient;

/// <summary>Whether and under which name a printer is shared with one server.</summary>
public sealed class PrinterShare
{
    public string Server { get; set; }
    public string ShareName { get; set; }
    public bool Shared { get; set; }
}
