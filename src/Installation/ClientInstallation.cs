/*
 * What the client knows of its own installation: the version Velopack installed (none for a copy
 * run straight from a folder), and the current user's Run entry in the registry that starts it at
 * logon.
 */
using Microsoft.Win32;
using CallaVia.PrintClient.Ui;
using Velopack;
using Velopack.Sources;

namespace CallaVia.PrintClient.Installation;

public static class ClientInstallation
{
    const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    const string RunValue = "CallaVia Print Client";

    /// <summary>The installed version, or null for a copy that is not installed.</summary>
    public static string? InstalledVersion { get; } = FindInstalledVersion();

    /// <summary>The version for the support text, or "not installed".</summary>
    public static string VersionText => InstalledVersion ?? UiText.Current.NotInstalled;

    static string? FindInstalledVersion()
    {
        try
        {
            var manager = new UpdateManager(new GithubSource(ClientUpdater.Source, null, false));
            return manager.IsInstalled ? manager.CurrentVersion?.ToString() : null;
        }
        catch (Exception)
        {
            return null; // no Velopack installation to ask
        }
    }

    public static bool StartsAtLogon()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKey);
        return key?.GetValue(RunValue) is string;
    }

    /// <summary>Writes or removes the Run entry that points at this program's exe.</summary>
    public static void SetStartAtLogon(bool start)
    {
        using var key = Registry.CurrentUser.CreateSubKey(RunKey);
        if (start) key.SetValue(RunValue, "\"" + Environment.ProcessPath + "\"");
        else key.DeleteValue(RunValue, throwOnMissingValue: false);
    }
}
