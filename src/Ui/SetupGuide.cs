/*
 * Shows the guide on the first run, or when no saved address passes ServerAddress.TryNormalize; a
 * null or empty list counts as having none.
 */
namespace CallaVia.PrintClient.Ui;

/// <summary>
/// Whether the first-run guide is still owed to somebody: on the first run, or while no saved address can be used.
/// Whether the server can actually be reached is not asked here.
/// </summary>
public static class SetupGuide
{
    public static bool IsNeeded(bool firstRun, IEnumerable<string> servers)
    {
        return firstRun || servers == null || !servers.Any(server => ServerAddress.TryNormalize(server, out _, out _));
    }
}
