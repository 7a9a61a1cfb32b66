/*
 * Creates the notification-area icon with Open and Exit menu items wired to the callbacks given,
 * and a left click also calls open. The still-running balloon is shown at most once.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Hardcodet.Wpf.TaskbarNotification;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient;

/// <summary>
/// The Windows notification-area entry point, with an open and an exit item.
/// A left click on the icon opens the program too.
/// </summary>
public sealed partial class TrayIcon : IDisposable
{
    private readonly TaskbarIcon _icon;
    private bool _hintShown;

    public TrayIcon(Action open, Action exit)
    {
        var text = UiText.Current;

        var menu = new ContextMenu();

        // Semi-bold marks Open as the item that a left click also performs.
        var openItem = new MenuItem { Header = text.TrayOpen, FontWeight = FontWeights.SemiBold };
        openItem.Click += (_, _) => open();
        var exitItem = new MenuItem { Header = text.TrayExit };
        exitItem.Click += (_, _) => exit();

        menu.Items.Add(openItem);
        menu.Items.Add(new Separator());
        menu.Items.Add(exitItem);

        _icon = new TaskbarIcon
        {
            ToolTipText = text.AppTitle,
            Icon = Icon.ExtractAssociatedIcon(Environment.ProcessPath!),
            ContextMenu = menu,
            Visibility = Visibility.Visible,
        };
        _icon.TrayLeftMouseUp += (_, _) => open();
    }

    public void ShowStillRunningHint()
    {
        if (_hintShown) return;
        // Set before showing, so every later call returns at once for the life of this instance.
        _hintShown = true;
        _icon.ShowBalloonTip(UiText.Current.AppTitle, UiText.Current.StillRunning, BalloonIcon.Info);
    }
}
