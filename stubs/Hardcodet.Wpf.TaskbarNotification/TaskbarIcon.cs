/*
 * Stand-in for the Hardcodet.NotifyIcon.Wpf package, which no registry reachable here serves. It
 * keeps the names the client was written against and hands the work on to H.NotifyIcon.Wpf: the
 * icon is created as soon as it is constructed, as Hardcodet's is, and a balloon tip is shown
 * through ShowNotification.
 */
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification;

/// <summary>The balloon symbols the client uses.</summary>
public enum BalloonIcon
{
    Info = NotificationIcon.Info,
}

/// <summary>A notification-area icon that appears once made, without being placed in a window.</summary>
public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
{
    // A TaskbarIcon made in code only appears once it is created; efficiency mode stays off,
    // since the client's window is shown too.
    public TaskbarIcon() => ForceCreate(false);

    public void ShowBalloonTip(string title, string message, BalloonIcon symbol) =>
        ShowNotification(title, message, (NotificationIcon)symbol);
}
