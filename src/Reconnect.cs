/*
 * Gives the wait before each reconnect attempt, doubling from five seconds and capped at one
 * minute.
 */
namespace CallaVia.PrintClient;

public static class Reconnect
{
    private static readonly TimeSpan FirstDelay = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan LongestDelay = TimeSpan.FromSeconds(60);

    /// <summary>5s, 10s, 20s, 40s and then one minute: quick enough that a hotel's wifi coming back is barely noticed.</summary>
    public static TimeSpan DelayFor(int attempt)
    {
        // Attempts below 1 count as 1. Attempt 5 would be 80 s, so it and every later attempt get
        // 60 s.
        var exponent = Math.Clamp(attempt, 1, 30) - 1;
        var seconds = FirstDelay.TotalSeconds * Math.Pow(2, exponent);
        return seconds >= LongestDelay.TotalSeconds ? LongestDelay : TimeSpan.FromSeconds(seconds);
    }
}
