/*
 * Puts the client in the notification area: a left click brings the main window back, the
 * right-click menu is prepared before each opening, and SetConnected switches icon and tooltip
 * with the connection state. Whenever the window hides to the tray the tooltip changes and the
 * still-running hint is shown (once).
 */
using Hardcodet.Wpf.TaskbarNotification;

namespace CallaVia.PrintClient;

/// The notification-area icon — the only UI the client has besides its window.
public sealed partial class TrayIcon
{
    readonly TaskbarIcon taskbar = new();
    readonly Icons icons = new();
    readonly MainWindow window;
    readonly TrayMenu menu;

    public TrayIcon(MainWindow window, Action openUpdates, Action closeApp)
    {
        this.window = window;
        _icon = taskbar;
        menu = new TrayMenu(openUpdates, closeApp);

        taskbar.ToolTipText = "CallaVia Print Client";
        taskbar.IconSource = icons.Connected;
        taskbar.ContextMenu = menu;
        taskbar.TrayLeftMouseDown += (_, _) => window.ShowFromTray();
        taskbar.ContextMenuOpening += (_, _) => menu.PrepareToOpen();
        window.HiddenToTray += () => taskbar.ToolTipText = "CallaVia Print Client is running.";
        window.HiddenToTray += ShowStillRunningHint;
    }

    public void SetConnected(bool connected)
    {
        taskbar.IconSource = connected ? icons.Connected : icons.Disconnected;
        taskbar.ToolTipText = connected ? "Connected to CallaVia" : "Not connected — CallaVia Print Client";
    }

    /// Lets the client be closed from the tray even with no visible windows.
    public void ShowMenu()
    {
        menu.PrepareToOpen();
        menu.IsOpen = true;
    }

    /// <summary>
    /// Removes the icon from the notification area.
    /// </summary>
    public void Dispose() => taskbar.Dispose();
}
