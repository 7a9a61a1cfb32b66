/*
 * Lets Velopack answer its install and update hooks, then creates the WPF application, loads its
 * XAML, makes it follow the system light or dark theme, then runs it.
 */
using System.Windows;
using Velopack;

namespace CallaVia.PrintClient;

static class Program
{
    [STAThread]
    static void Main()
    {
        // First, so that an installed copy answers Velopack's install and update hooks.
        VelopackApp.Build().OnFirstRun(_ => App.FirstRun = true).Run();
        var app = new App();
        app.InitializeComponent();
        // Follow the operating system's light/dark setting.
#pragma warning disable WPF0001
        app.ThemeMode = ThemeMode.System;
#pragma warning restore WPF0001
        app.Run();
    }
}
