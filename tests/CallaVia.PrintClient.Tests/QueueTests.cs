/*
 * Checks that PrintJobQueues hands out one queue per name and reuses it, runs that queue's jobs
 * one at a time in the order given, and passes each failure, thrown at once or after awaiting, to
 * the callback from the constructor without stopping later jobs.
 */
namespace CallaVia.PrintClient.Tests;

public class QueueTests
{
    [Fact]
    public async Task Jobs_run_one_at_a_time_in_order_and_a_failure_does_not_hold_up_the_next()
    {
        var failures = new List<Exception>();
        var queues = new PrintJobQueues(failures.Add);
        var queue = queues.For("Zebra");
        Assert.Same(queue, queues.For("Zebra"));

        var ran = new List<int>();
        // The first job waits on this gate, so all four jobs are still pending before any can
        // finish.
        var release = new TaskCompletionSource();
        var first = queue.EnqueueAsync(async () => { await release.Task; ran.Add(1); });
        queue.Enqueue(() => throw new InvalidOperationException("paper jam"));
        _ = queue.EnqueueAsync(async () => { await Task.Yield(); throw new InvalidOperationException("no paper"); });
        var last = queue.EnqueueAsync(() => { ran.Add(3); return Task.CompletedTask; });

        Assert.Equal(4, queues.Pending);
        Assert.Empty(ran);
        release.SetResult();
        await last.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal([1, 3], ran);
        // Failures arrive in job order through failures.Add.
        Assert.Equal(["paper jam", "no paper"], failures.Select(failure => failure.Message));
        Assert.Equal(0, queues.Pending);
        Assert.True(first.IsCompleted);
    }
}
