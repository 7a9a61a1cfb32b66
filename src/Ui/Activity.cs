/*
 * Keeps a capped in-memory history shared between threads and formats it for the activity view and
 * for support text. Add appends and trims under a lock, then raises Added outside it; NewestFirst
 * copies the entries under the same lock. SupportText is static and formats whatever entries it is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient.Ui;

/// <summary>One thing this app did or noticed, as it appears in the activity view and in a support bundle.</summary>
public sealed record LogEntry(DateTime Time, LogLevel Level, string Text)
{
    /// <summary>
    /// Twenty-four-hour time in the invariant culture, so the view does not change with regional
    /// settings.
    /// </summary>
    public string TimeText => Time.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
}

/// <summary>
/// The short history this app keeps of itself for the activity view. Capped at
/// <see cref="MaxEntries"/>; the oldest entries go first.
/// </summary>
public sealed class ActivityLog
{
    /// <summary>
    /// On the 501st Add the oldest entry is dropped.
    /// </summary>
    public const int MaxEntries = 500;

    readonly LinkedList<LogEntry> _entries = new();
    readonly object _lock = new();

    /// <summary>Raised whenever something is added.</summary>
    public event Action<LogEntry> Added;

    public LogEntry Add(DateTime time, LogLevel level, string text)
    {
        // Null text is stored as empty.
        LogEntry entry = new(time, level, text ?? "");
        lock (_lock)
        {
            _entries.AddLast(entry);
            while (_entries.Count > MaxEntries)
                _entries.RemoveFirst();
        }
        // Raised after the lock is released, on the thread that called Add, so a handler that
        // calls NewestFirst does not run while holding the lock.
        Added?.Invoke(entry);
        return entry;
    }

    /// <summary>Everything kept, newest first, as the view lists it.</summary>
    public IReadOnlyList<LogEntry> NewestFirst()
    {
        // Returns a copy, so the caller can enumerate while other threads keep adding.
        lock (_lock)
            return _entries.Reverse().ToList();
    }

    /// <summary>The text a support bundle carries, oldest first.</summary>
    public static string SupportText(IEnumerable<LogEntry> entries, string version, string server)
    {
        StringBuilder text = new();
        // Every line ends with CRLF.
        text.Append("CallaVia Print Client ").Append(version).Append("\r\n");
        text.Append("Server: ").Append(server).Append("\r\n");
        text.Append("\r\n");
        // Sorted by time whatever order the entries come in; the sort is stable, so entries with
        // the same time keep their given order. The level is padded to five characters so INFO and
        // WARN line up with ERROR.
        foreach (LogEntry entry in entries.OrderBy(e => e.Time))
            text.Append(entry.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).Append("  ")
                .Append(LevelText(entry.Level).PadRight(5)).Append("  ").Append(entry.Text).Append("\r\n");
        return text.ToString();
    }

    /// <summary>
    /// Any other level is shown as INFO.
    /// </summary>
    static string LevelText(LogLevel level) => level switch
    {
        LogLevel.Warning => "WARN",
        LogLevel.Error => "ERROR",
        _ => "INFO"
    };
}
