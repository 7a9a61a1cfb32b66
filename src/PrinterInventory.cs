/*
 * Merges the queues Windows lists with the printers saved in settings into one map keyed by name,
 * ignoring case. An earlier Printer object is reused when its connected state still matches, so
 * its row and selection stay attached; otherwise a new object is made with its saved share names.
 */
namespace CallaVia.PrintClient;

// Turns the printers Windows reports into what the client knows about them: the ones we already
// describe keep their setup even when Windows is briefly unreachable, and the hotfolder is never
// mistaken for a printer of the same name.
public static class PrinterInventory
{
    /// Equality is reference on purpose: a printer that came back has a new object.
    /// <param name="installed">Names as Windows reports them, for the local computer.</param>
    public static Dictionary<string, Printer> Build(
        IReadOnlyDictionary<string, Printer> before, IReadOnlyList<string> installed,
        IList<SavedPrinter> saved, string hotfolderName)
    {
        // Saved share names grouped per printer, ignoring case, for new Printer objects.
        var shareNames = SavedSetup.ShareNamesByPrinter(saved)
            .GroupBy(n => n.Name, n => n.ShareName, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => (IList<string>)g.ToList());

        var hotfolderPath = SavedSetup.HotfolderFor(saved, hotfolderName);

        var found = new Dictionary<string, Printer>(StringComparer.OrdinalIgnoreCase);
        foreach (var name in printersAndSaved(installed, saved, hotfolderName))
        {
            // Installed names come first, so a name both installed and saved is handled once, as
            // installed.
            if (found.ContainsKey(name)) continue;

            if (before.TryGetValue(name, out var previous) && previous.IsConnected == installed.Contains(name))
            {
                found[name] = previous;
                continue;
            }
            // Not installed now: an earlier object is kept as it is, and a saved name with no
            // earlier object is left out.
            if (!installed.Contains(name))
            {
                if (before.TryGetValue(name, out var gone)) found[name] = gone; // already gone, shown that way
                continue;
            }

            // Reached only for installed names; the hotfolder flag is set when the name equals
            // hotfolderName exactly.
            found[name] = new Printer(name, shareNames.GetValueOrDefault(name), name == hotfolderName, hotfolderPath);
        }
        return found;
    }
    
    ///  Printers saved in printers.json are appended here as usual; the ones that are the hotfolder are not real printers so we exclude those.
    static IEnumerable<string> printersAndSaved(IReadOnlyList<string> installed,
        IList<SavedPrinter> saved, string hotfolderName) =>
        installed.Concat(saved.Select(p => p.PrintQueName).Where(n => n != hotfolderName));
}
