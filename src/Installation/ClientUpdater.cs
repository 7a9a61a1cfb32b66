/*
 * Checks once for a newer release, downloads it, then waits until no job is queued and none
 * arrived in the last two minutes before applying it and restarting. Copies that are not installed
 * skip all of this, and any failure is logged once with no retry in this run.
 */
using Velopack;
using Velopack.Sources;

namespace CallaVia.PrintClient.Installation;

/// Keeps this installed client up to date, so no one has to fetch a new installer by hand.
/// Does nothing outside an installed copy (a Setup run, a quick build, a developer checkout).
public sealed class ClientUpdater(Func<int> pendingJobs, Func<DateTime?> lastJobUtc, Action<string> log)
{
    /// <summary>
    /// A job that arrived 90 seconds ago still blocks the restart; the loop checks again a minute
    /// later.
    /// </summary>
    static readonly TimeSpan QuietTime = TimeSpan.FromMinutes(2);

    /// <summary>Where releases are published; its releases page is the tray's "App updates".</summary>
    public const string Source = "https://github.com/example-owner/print-client";

    public Task RunAsync()
    {
        try
        {
            var updater = new UpdateManager(new GithubSource(Source, null, false));
            if (!updater.IsInstalled) return Task.CompletedTask; // a developer copy, not an update
            return CheckAsync(updater);
        }
        catch (Exception ex)
        {
            log("Could not update the client: " + ex.Message);
            return Task.CompletedTask; // an unavailable service just means no updates this start
        }
    }
    
    async Task CheckAsync(UpdateManager updater)
    {
        try
        {
            var found = await updater.CheckForUpdatesAsync();
            // Null means the installed release is current.
            if (found == null) return;

            await updater.DownloadUpdatesAsync(found);
            log("Update downloaded: " + found.TargetFullRelease.Version);

            // Apply only at a quiet moment — a restart would otherwise cut a print mid-page.
            while (pendingJobs() > 0 || lastJobUtc() is { } last && DateTime.UtcNow - last < QuietTime)
                await Task.Delay(TimeSpan.FromMinutes(1));

            updater.ApplyUpdatesAndRestart(found.TargetFullRelease);
        }
        catch (Exception ex)
        {
            log("Could not update the client: " + ex.Message);
        }
    }
}
