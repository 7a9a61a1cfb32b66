/*
 * Builds a two-item menu whose items only call the actions passed in. PrepareToOpen runs before
 * each opening, from the tray's opening event and from ShowMenu, and makes the close item visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace CallaVia.PrintClient;

/// The notification-area menu: stopping the client and opening app updates.
///
/// It is part of the client's normal interface, not a hidden maintenance menu, so that
/// operators can close a misbehaving client without signing out.
public sealed class TrayMenu : ContextMenu
{
    readonly MenuItem updates;
    readonly MenuItem quit;

    /// Creates the menu. <paramref name="openUpdates"/> opens the updates page, and
    /// <paramref name="closeApp"/> shuts the client down.
    public TrayMenu(Action openUpdates, Action closeApp)
    {
        updates = new MenuItem { Header = "App updates" };
        // The actions are held in closures, so the menu itself knows nothing of windows or update
        // code.
        updates.Click += (_, _) => openUpdates();
        quit = new MenuItem { Header = "Close Print Client" };
        quit.Click += (_, _) => closeApp();
        Items.Add(updates);
        Items.Add(quit);
    }

    /// Shows the actions that are useful right now.
    public void PrepareToOpen() => quit.Visibility = Visibility.Visible;
}
