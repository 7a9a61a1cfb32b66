/*
 * Serializes jobs by chaining each new one as a continuation of the last, so a job starts only
 * after the one before it finishes. Both enqueue methods swap the shared tail under the lock and
 * count the job as pending. Run and RunAsync then execute it on the thread pool, report any
 * exception through JobFailed and uncount it.
 */
namespace CallaVia.PrintClient;

/// <summary>
/// Prints one printer's jobs in the order they arrived, one at a time.
///
/// Chained on Task rather than backed by its own pump thread - idle queues hold no thread.
/// </summary>
public sealed class PrintJobQueue
{
    private readonly object _lock = new();
    private Task _tail = Task.CompletedTask;
    private int _pending;

    /// <summary>Jobs not yet finished, queued or in flight.</summary>
    public int Pending => Volatile.Read(ref _pending);

    /// <summary>A job ended with an exception.</summary>
    public event Action<Exception>? JobFailed;

    public Task Enqueue(Action job)
    {
        if (job is null) throw new ArgumentNullException(nameof(job));
        lock (_lock)
        {
            Interlocked.Increment(ref _pending);
            // Options None runs the continuation however the previous job ended. Run catches every
            // exception, so the chain never faults and one failed job never holds up later ones.
            _tail = _tail.ContinueWith(_ => Run(job), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            return _tail;
        }
    }

    /// <summary>
    /// Queues a job that does its own waiting. The next job on this printer waits until this one has finished.
    /// </summary>
    public Task EnqueueAsync(Func<Task> job)
    {
        if (job is null) throw new ArgumentNullException(nameof(job));
        lock (_lock)
        {
            Interlocked.Increment(ref _pending);
            // Unwrap makes the tail wait for the whole async job; without it the next job would
            // start at this job's first await.
            _tail = _tail.ContinueWith(_ => RunAsync(job), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
            return _tail;
        }
    }

    private async Task RunAsync(Func<Task> job)
    {
        try { await job(); }
        catch (Exception ex) { JobFailed?.Invoke(ex); }
        finally { Interlocked.Decrement(ref _pending); }
    }

    private void Run(Action job)
    {
        try { job(); }
        catch (Exception ex) { JobFailed?.Invoke(ex); }
        finally { Interlocked.Decrement(ref _pending); }
    }
}
