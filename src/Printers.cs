/*
 * Keeps each printer's paper size and its per-server shares, and works out from them what a server
 * must carry and which printer a job is for. PrinterInventory.Build combines Windows queue names,
 * saved entries and the Printer objects already held into one case-insensitive dictionary, and
 * calls Printer.Load only for objects it creates; GetSaveData turns a printer back into a saved
 * entry. SavedSetup filters, merges and upgrades lists of SavedPrinter before they reach Build.
 * Server addresses are always compared through ServerList.Same, so case and surrounding spaces
 * never make one server into two shares. Shares lists are replaced and never edited in place, so a
 * list a caller already holds does not change under it.
 */
using System.Collections.Generic;
using System.Linq;
using CallaVia.PrintClient.Printing;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient;

/// <summary>
/// A printer this app knows about: a Windows print queue, a saved setup, or the
/// PDF hotfolder.
/// </summary>
public class Printer
{
    /// <summary>
    /// The name is fixed for the object's life; PrinterInventory keys its dictionary on it
    /// case-insensitively.
    /// </summary>
    public Printer(string name) => Name = name;

    /// <summary>The printer's name, exactly how Windows named it.</summary>
    public string Name { get; }

    /// <summary>The print queue name. Always equals <see cref="Name"/>.</summary>
    public string PrintQueName => Name;

    /// <summary>The media size this printer prints at, if it has been configured.</summary>
    public MediaSize? Media { get; set; }

    /// <summary>True for the print queue that feeds the PDF hotfolder.</summary>
    public bool IsPDFHotfolder { get; init; }

    /// <summary>
    /// True while it is installed in Windows. False when a saved printer with
    /// settings has no matching print queue.
    /// </summary>
    public bool IsConnected { get; set; } = true;

    /// <summary>
    /// Each server this printer is shared on, with the name it is shared under
    /// there. One printer may be sharing on more than one server at a time;
    /// each entry is independent of the others. Replaced wholesale rather than
    /// mutated.
    /// </summary>
    public IReadOnlyList<PrinterShare> Shares { get; private set; } = [];

    /// <summary>The share for <paramref name="server"/>, or null if this printer is not sharing on it.</summary>
    public PrinterShare ShareOn(string server) =>
        Shares.FirstOrDefault(share => ServerList.Same(share.Server, server));

    /// <summary>Whether this printer is being shared on <paramref name="server"/>.</summary>
    public bool IsSharedOn(string server)
    {
        // An entry that exists but is switched off, or is switched on with a blank name, does not
        // count: after SetShare(server, true, "  ") the entry is kept, yet this still returns
        // false.
        PrinterShare share = ShareOn(server);
        return share != null && share.Shared && !string.IsNullOrWhiteSpace(share.ShareName);
    }

    /// <summary>
    /// Sets this printer's share on one server, leaving its share on any other
    /// server untouched. A share that is neither shared nor named is dropped.
    /// </summary>
    public void SetShare(string server, bool shared, string shareName)
    {
        // A null name becomes empty and surrounding spaces go, so "  Lbl  " is stored as "Lbl".
        string name = shareName?.Trim() ?? "";
        // Drops the existing entry for this server however its address was spelt, so at most one
        // entry per server survives.
        IEnumerable<PrinterShare> remaining = Shares.Where(share => !ServerList.Same(share.Server, server));

        // Switching sharing off keeps the entry while it still has a name, so the name returns
        // when sharing is switched back on; off with an empty name removes the entry.
        if (shared || name.Length > 0)
            Shares = remaining.Append(new PrinterShare { Server = server, ShareName = name, Shared = shared })
                              .ToList();
        else
            Shares = remaining.ToList();
    }

    /// <summary>
    /// One line per server, in the order given, for the printer's status: line i names by short
    /// name, joined with ", ", the servers among the first i + 1 that this printer is shared on.
    /// </summary>
    public IReadOnlyList<string> SharedOnLines(IReadOnlyList<string> servers) =>
        servers.Select((_, i) => string.Join(", ", servers.Take(i + 1).Where(IsSharedOn).Select(ServerList.ShortName)))
               .ToList();

    /// <summary>Stops sharing this printer on a server and forgets its share name there.</summary>
    public void RemoveShare(string server) =>
        Shares = Shares.Where(share => !ServerList.Same(share.Server, server)).ToList();

    /// <summary>Adopts the saved setup of a printer of the same name.</summary>
    public void Load(SavedPrinter data)
    {
        // A paper size is taken only when both width and height were saved; one without the other
        // leaves Media null.
        Media = data.MediaWidthMm is { } width && data.MediaHeightMm is { } height
            ? new MediaSize(width, height)
            : null;
        // Null entries and entries without a server are skipped, and names are trimmed the same
        // way SetShare trims them. New PrinterShare objects are built rather than reusing the
        // saved ones.
        Shares = (data.Shares ?? [])
            .Where(share => share != null && !string.IsNullOrEmpty(share.Server))
            .Select(share => new PrinterShare { Server = share.Server, ShareName = share.ShareName?.Trim() ?? "", Shared = share.Shared })
            .ToList();
    }

    /// <summary>
    /// Each share is copied into a new object, so later edits to the returned data do not reach
    /// this printer's list.
    /// </summary>
    public SavedPrinter GetSaveData() => new()
    {
        Name = Name,
        MediaWidthMm = Media?.WidthMm,
        MediaHeightMm = Media?.HeightMm,
        Shares = Shares.Select(share => new PrinterShare
        {
            Server = share.Server, ShareName = share.ShareName, Shared = share.Shared
        }).ToList()
    };
}

/// <summary>
/// What the printers' shares mean for one server: which names it must carry
/// and which printer a name stands for.
/// </summary>
public static class PrinterSharing
{
    /// <summary>
    /// The names <paramref name="server"/> must carry: one per connected printer
    /// sharing on that server, without duplicates.
    /// </summary>
    public static IReadOnlyList<string> NamesToRegister(string server, IEnumerable<Printer> printers) =>
        printers.Where(printer => printer.IsConnected && printer.IsSharedOn(server))
                .Select(printer => printer.ShareOn(server).ShareName.Trim())
                .Distinct(System.StringComparer.OrdinalIgnoreCase)
                .ToList();

    /// <summary>
    /// The printer a job addressed to <paramref name="shareName"/> on
    /// <paramref name="server"/> is for, preferring a connected one. A printer
    /// not sharing on that server is no match.
    /// </summary>
    public static Printer Find(string server, string shareName, IEnumerable<Printer> printers)
    {
        // A null or blank name matches nothing, not even a share stored with an empty name,
        // because IsSharedOn already rejects blank names.
        string name = shareName?.Trim();
        if (string.IsNullOrEmpty(name))
            return null;

        // When an installed printer and a saved, disconnected one share the same name on a server,
        // true sorts above false, so the job goes to the installed queue; the ordering is stable,
        // so among equals the first in the input wins.
        return printers.Where(printer => printer.IsSharedOn(server)
                   && string.Equals(printer.ShareOn(server).ShareName.Trim(), name,
                       System.StringComparison.OrdinalIgnoreCase))
                       .OrderByDescending(printer => printer.IsConnected)
                       .FirstOrDefault();
    }

    /// <summary>
    /// The share names every printer other than <paramref name="except"/> uses
    /// on <paramref name="server"/>.
    /// </summary>
    public static IEnumerable<string> OtherNamesOn(string server, IEnumerable<Printer> printers, Printer except) =>
        printers.Where(printer => printer != except && printer.IsSharedOn(server))
                .Select(printer => printer.ShareOn(server).ShareName);
}

/// <summary>
/// Turns the printers Windows sees, the saved printers and the printers the app
/// already holds into one list keyed by name, case-insensitively. A printer
/// already held keeps its object; a saved printer with no Windows queue is
/// listed as not connected; the hotfolder is always listed.
/// </summary>
public static class PrinterInventory
{
    /// <summary>
    /// Windows queues are added first, then saved printers that have no queue, then the hotfolder,
    /// which is added last and replaces any entry of its name.
    /// </summary>
    public static Dictionary<string, Printer> Build(
        IReadOnlyDictionary<string, Printer> existing, IEnumerable<string> windowsNames,
        IEnumerable<SavedPrinter> saved, string hotfolderName)
    {
        // Only saved entries with a full paper size or a share that is on or named are used; with
        // a repeated name the later entry wins.
        Dictionary<string, SavedPrinter> savedByName = new(System.StringComparer.OrdinalIgnoreCase);
        foreach (SavedPrinter printer in saved.Where(p => !string.IsNullOrEmpty(p?.Name) && SavedSetup.HasSetup(p)))
            savedByName[printer.Name] = printer;

        Dictionary<string, Printer> list = new(System.StringComparer.OrdinalIgnoreCase);

        // A repeated Windows name, even one differing only in case, keeps its first spelling. The
        // hotfolder's name is skipped here so it is described once, as the hotfolder.
        foreach (string name in windowsNames.Where(n =>
                     !string.IsNullOrEmpty(n) && !string.Equals(n, hotfolderName, System.StringComparison.OrdinalIgnoreCase)))
            if (!list.ContainsKey(name))
            {
                Printer printer = Describe(name, isHotfolder: false);
                // Set even on a reused object, so a printer that was disconnected becomes
                // connected again when its queue reappears.
                printer.IsConnected = true;
                list[name] = printer;
            }

        // A saved setup with no Windows queue is still listed, so its settings are kept and shown.
        foreach (string name in savedByName.Keys.Where(n =>
                     !list.ContainsKey(n) && !string.Equals(n, hotfolderName, System.StringComparison.OrdinalIgnoreCase)))
        {
            Printer printer = Describe(name, isHotfolder: false);
            // A reused object whose queue has disappeared is marked disconnected here.
            printer.IsConnected = false;
            list[name] = printer;
        }

        // The hotfolder is always listed and connected, whether or not Windows or the saved data
        // name it.
        Printer hotfolder = Describe(hotfolderName, isHotfolder: true);
        hotfolder.IsConnected = true;
        list[hotfolderName] = hotfolder;

        return list;

        // Keeps the object a printer already has, so whatever is holding it stays
        // valid; otherwise it takes whatever the disk says, or nothing.
        Printer Describe(string name, bool isHotfolder)
        {
            // No match yields the default pair, whose Value is null, so a new printer is made.
            Printer reused = existing.FirstOrDefault(pair =>
                                 string.Equals(pair.Key, name, System.StringComparison.OrdinalIgnoreCase)).Value;
            if (reused != null)
                return reused;

            Printer printer = new(name) { IsPDFHotfolder = isHotfolder };
            // Load runs only for new objects, so a reused printer keeps its in-memory size and
            // shares rather than the saved ones.
            if (savedByName.TryGetValue(name, out SavedPrinter data))
                printer.Load(data);
            return printer;
        }
    }
}

/// <summary>Which saved printers are worth keeping, and how saved lists are combined and upgraded.</summary>
public static class SavedSetup
{
    /// <summary>
    /// Whether a saved entry holds anything: a full paper size, or a share that
    /// is switched on or named.
    /// </summary>
    public static bool HasSetup(SavedPrinter printer) =>
        printer != null && ((printer.MediaWidthMm != null && printer.MediaHeightMm != null)
            || (printer.Shares ?? new List<PrinterShare>()).Any(share => share != null
                && (share.Shared || !string.IsNullOrWhiteSpace(share.ShareName))));

    /// <summary>
    /// One entry per name from the saved and the listed printers, the listed one
    /// where both have it. Saved entries keep their order; listed entries not
    /// saved follow. Entries without setup are dropped.
    /// </summary>
    public static List<SavedPrinter> Merge(IEnumerable<SavedPrinter> saved, IEnumerable<SavedPrinter> listed)
    {
        List<SavedPrinter> merged = [];

        // Listed entries with the same name, compared case-insensitively, collapse to the last
        // one.
        Dictionary<string, SavedPrinter> byName = listed.Where(p => !string.IsNullOrEmpty(p?.Name))
            .GroupBy(p => p.Name, System.StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.Last(), System.StringComparer.OrdinalIgnoreCase);

        HashSet<string> seen = new(System.StringComparer.OrdinalIgnoreCase);
        // Saved order is kept, and a saved name repeated after its first entry is dropped.
        foreach (SavedPrinter printer in saved.Where(p => !string.IsNullOrEmpty(p?.Name)))
        {
            if (!seen.Add(printer.Name))
                continue;
            // A listed entry replaces the saved one wholesale, shares included.
            merged.Add(byName.TryGetValue(printer.Name, out SavedPrinter latest) ? latest : printer);
        }
        foreach (SavedPrinter printer in byName.Values)
            if (seen.Add(printer.Name))
                merged.Add(printer);

        // Filtering comes after merging, so a listed entry with no setup removes the saved one
        // rather than falling back to it.
        return merged.Where(HasSetup).ToList();
    }

    /// <summary>The saved printers with every share on <paramref name="server"/> dropped.</summary>
    public static List<SavedPrinter> ForgetServer(IEnumerable<SavedPrinter> saved, string server) =>
        saved.Where(p => p != null)
             .Select(p => new SavedPrinter
             {
                 Name = p.Name, MediaWidthMm = p.MediaWidthMm, MediaHeightMm = p.MediaHeightMm,
                 Shares = (p.Shares ?? new List<PrinterShare>())
                     .Where(share => share != null && !ServerList.Same(share.Server, server)).ToList()
             })
             .Where(HasSetup)
             .ToList();

    /// <summary>
    /// A settings file written before several servers were understood: the one
    /// connection it knew about, reduced to a server list and a printer list.
    /// Null when there is nothing there to carry over.
    /// </summary>
    public static (List<string> Servers, List<SavedPrinter> Printers)? Upgrade(
        IReadOnlyList<string> servers, IReadOnlyList<SavedPrinter> printers,
        string oldEndpoint, IEnumerable<PrinterSaveData> oldPrinters)
    {
        // Any current server or printer means the settings are already in the newer form, so
        // nothing is upgraded.
        if (servers.Count > 0 || printers.Count > 0)
            return null;

        // The old endpoint goes through the same normalizing as a typed address, so https is added
        // and a trailing /printerhub is removed.
        bool hasAddress = ServerAddress.TryNormalize(oldEndpoint, out string url, out _);
        // Old printers without a name are dropped before counting whether anything is left to
        // carry over.
        List<PrinterSaveData> old = (oldPrinters ?? Enumerable.Empty<PrinterSaveData>())
            .Where(p => !string.IsNullOrEmpty(p?.Name)).ToList();
        if (!hasAddress && old.Count == 0)
            return null;

        // A share is built only when there is an address to attach it to; without one an old
        // printer keeps just its paper size, and is dropped if it had none.
        List<SavedPrinter> entries = old.Select(p => new SavedPrinter
            {
                Name = p.Name, MediaWidthMm = p.MediaWidthMm, MediaHeightMm = p.MediaHeightMm,
                Shares = hasAddress && (p.Shared || !string.IsNullOrWhiteSpace(p.ShareName))
                    ? [new PrinterShare { Server = url, ShareName = p.ShareName?.Trim() ?? "", Shared = p.Shared }]
                    : []
            }).Where(HasSetup).ToList();

        return (hasAddress ? [url] : [], entries);
    }
}
