/*
 * Reports why a shared printer's name cannot be used: it is blank, or another shared printer
 * already uses it. An unshared printer never has a problem.
 */
namespace CallaVia.PrintClient.Ui;

/// <summary>
/// A printer is shared under a printer name, and that name is what CallaVia looks for. Two printers under one
/// name cannot both be CallaVia's answer, so that is the mistake to catch here.
/// </summary>
public static class ShareNames
{
    public static ShareNameProblem Check(string shareName, bool shared, IEnumerable<string> otherSharedNames)
    {
        if (!shared)
            return ShareNameProblem.None;

        var name = shareName?.Trim();
        if (string.IsNullOrEmpty(name))
            return ShareNameProblem.Missing;

        // Both sides are trimmed and compared ignoring case, so " Zebra " collides with "zebra".
        // The caller has to leave this printer's own name out of the list, because any match
        // counts as taken.
        var taken = otherSharedNames.Any(other => string.Equals(other?.Trim(), name, StringComparison.OrdinalIgnoreCase));
        return taken ? ShareNameProblem.InUse : ShareNameProblem.None;
    }
}
