/*
 * Creates the WPF application, loads its XAML, makes it follow the system light or dark theme,
 * then runs it.
 */
using System.Windows;

namespace CallaVia.PrintClient;

static class Program
{
    [STAThread]
    static void Main()
    {
        var app = new App();
        app.InitializeComponent();
        // Follow the operating system's light/dark setting.
#pragma warning disable WPF0001
        app.ThemeMode = ThemeMode.System;
#pragma warning restore WPF0001
        app.Run();
    }
}
