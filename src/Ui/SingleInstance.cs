/*
 * Claims a per-user named mutex at start. A launch that finds the mutex already held signals the
 * named event and gets null, while the holder's thread-pool wait calls onActivated each time the
 * event is set.
 */
using System.Threading;

namespace CallaVia.PrintClient.Ui;

/// <summary>
/// Keeps one print client per user. A second client would share the printers and print every label twice.
///
/// The mutex is what decides whether there is already a client; the event is how a second launch tells the running
/// one that somebody wants it, and hands over instead of starting again.
///
/// Global\ is deliberately not used: two users on one PC are each their own print client.
/// </summary>
public sealed class SingleInstance : IDisposable
{
    private readonly Mutex _running;
    private readonly EventWaitHandle _activate;
    private readonly RegisteredWaitHandle _listener;

    private SingleInstance(Mutex running, EventWaitHandle activate, Action onActivated)
    {
        _running = running;
        _activate = activate;
        // executeOnlyOnce is false, so the wait stays registered and onActivated runs on a
        // thread-pool thread once per Set, not on the UI thread.
        _listener = ThreadPool.RegisterWaitForSingleObject(activate, (_, _) => onActivated(), null, Timeout.Infinite, false);
    }

    /// <returns>A token for the running client, or null when there already is one: hand-over happened.</returns>
    public static SingleInstance TryStart(string name, Action onActivated)
    {
        // The event is opened before the mutex is checked, so a second launch always has a handle
        // to signal. AutoReset means one Set wakes one callback.
        var activate = new EventWaitHandle(false, EventResetMode.AutoReset, $@"Local\{name}.Activate");
        var running = new Mutex(true, @"Local\" + name, out var first);
        if (!first)
        {
            // With first false the mutex was never owned here, so it is only disposed and not
            // released.
            running.Dispose();
            activate.Set();
            activate.Dispose();
            return null;
        }

        return new SingleInstance(running, activate, onActivated);
    }

    public void Dispose()
    {
        // Unregistered first, so no callback can fire on an event that is about to be disposed.
        // ReleaseMutex has to run on the thread that took the mutex in TryStart.
        _listener.Unregister(null);
        _running.ReleaseMutex();
        _running.Dispose();
        _activate.Dispose();
    }
}
