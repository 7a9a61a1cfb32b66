/*
 * The print hub's conversation with a client, by method name: the client asks Ping and
 * RegisterPrinters, and the server sends the four print calls. ServerConnection uses these names
 * as the hub's method names, so the two sides cannot drift apart.
 */
namespace CallaVia.BusinessLogic;

public interface IPrintFromServer
{
    /// <summary>Answers true while the server is alive.</summary>
    Task<bool> Ping();

    /// <summary>The share names this client prints for; each call replaces the last.</summary>
    Task RegisterPrinters(IReadOnlyList<string> printerNames);

    Task PrintPdfBytes(string printer, byte[] pdf);
    Task PrintPdfUrl(string printer, string url);
    Task PrintPdfBytesWithCopies(string printer, byte[] pdf, int copies);
    Task PrintPdfUrlWithCopies(string printer, string url, int copies);
}
