/*
 * The tray icon's two pictures, loaded from the icon files built into the program. Both are plain
 * placeholders until the real art is drawn: a green square while connected, a grey one otherwise.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CallaVia.PrintClient;

public sealed class Icons
{
    public ImageSource Connected { get; } = Load("Connected.ico");
    public ImageSource Disconnected { get; } = Load("Disconnected.ico");

    static ImageSource Load(string file) => new BitmapImage(new Uri("pack://application:,,,/Resources/" + file));
}
