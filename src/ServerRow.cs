/*
 * The Settings list's row for one server connection, repainted through Show, and the shape of the
 * handler a connection hands each print job to.
 */
using System.Windows.Media;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient;

/// <summary>
/// A job from <paramref name="from"/> for the printer shared as <paramref name="printer"/>;
/// <paramref name="fetch"/> yields the PDF bytes and <paramref name="what"/> says for the log what came.
/// </summary>
public delegate void PrintJobHandler(ServerConnection from, string printer, int copies, string what, Func<Task<byte[]>> fetch);

/// <summary>One CallaVia address in the Settings list, with its state in words and colour.</summary>
public sealed class ServerRow(ServerConnection connection) : ObservableObject
{
    public ServerConnection Connection { get; } = connection;
    public string Address => Connection.Address;

    string statusText = "";
    public string StatusText { get => statusText; private set => Set(ref statusText, value); }

    Brush? statusBrush;
    public Brush? StatusBrush { get => statusBrush; private set => Set(ref statusBrush, value); }

    public void Show(string text, Brush brush)
    {
        StatusText = text;
        StatusBrush = brush;
    }
}
