/*
 * Starts the client: one per user (a second launch only brings the running window forward), the
 * main window and its tray icon, the setup guide when it is owed, then the connections. Closing
 * the window only hides it, so the program ends only through the tray's Close Print Client.
 */
using System.Diagnostics;
using System.Windows;
using CallaVia.PrintClient.Installation;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient;

public partial class App : Application
{
    /// <summary>Set by Velopack's first-run hook in Program.Main, before the app runs.</summary>
    public static bool FirstRun { get; set; }

    SingleInstance? instance;
    TrayIcon? tray;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        MainWindow? window = null;
        // The hand-over arrives on a thread-pool thread, so the window is brought forward on the UI thread.
        instance = SingleInstance.TryStart("CallaVia.PrintClient." + Environment.UserName,
            () => Dispatcher.BeginInvoke(() => window?.ShowFromTray()));
        if (instance == null)
        {
            Shutdown();
            return;
        }

        window = new MainWindow();
        tray = new TrayIcon(window, OpenUpdates, () => CloseApp(window));
        window.ConnectedChanged += tray.SetConnected;
        tray.SetConnected(false); // nothing is connected before StartAsync
        window.Show();
        if (SetupGuide.IsNeeded(FirstRun, BL.SettingsSystem.PrintServiceSettings.servers))
            new SetupWindow(window) { Owner = window }.Show();
        await window.StartAsync();
    }

    static void OpenUpdates() =>
        Process.Start(new ProcessStartInfo(ClientUpdater.Source + "/releases") { UseShellExecute = true });

    async void CloseApp(MainWindow window)
    {
        if (MessageBox.Show(UiText.Current.ExitConfirm, UiText.Current.AppTitle,
                MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            return;
        window.AllowClose = true;
        await window.StopAsync();
        window.Close();
        tray?.Dispose();
        instance?.Dispose();
        Shutdown();
    }
}
