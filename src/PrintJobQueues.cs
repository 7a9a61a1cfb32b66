/*
 * Hands out one PrintJobQueue per printer name, creating it on first use and hooking the shared
 * failure callback to it. Pending sums every queue's count as it stands when read.
 */
using System.Collections.Concurrent;

namespace CallaVia.PrintClient;

/// <summary>
/// A print queue for every printer this program runs, created the first time anything is printed
/// on it. Several servers can push at the same local printer, so the queue does not belong to one
/// connection.
/// </summary>
public sealed class PrintJobQueues
{
    private readonly ConcurrentDictionary<string, PrintJobQueue> _queues = new();
    private readonly Action<Exception>? _onJobFailed;

    public PrintJobQueues(Action<Exception>? onJobFailed = null) => _onJobFailed = onJobFailed;

    /// <summary>Jobs queued or printing across every printer.</summary>
    public int Pending => _queues.Values.Sum(queue => queue.Pending);

    /// <summary>
    /// A null name maps to the empty key, so null and "" share one queue. If two threads race,
    /// GetOrAdd may build a spare queue that is thrown away.
    /// </summary>
    public PrintJobQueue For(string printerName)
        => _queues.GetOrAdd(printerName ?? "", _ => Create());

    private PrintJobQueue Create()
    {
        var queue = new PrintJobQueue();
        if (_onJobFailed is not null) queue.JobFailed += _onJobFailed;
        return queue;
    }
}
