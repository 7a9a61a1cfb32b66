using CallaVia.PrintClient;
using CallaVia.PrintClient.Printing;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient.Tests;

public class PrintersTests
{
    const string A = "https://a.example";
    const string B = "https://b.example";

    static Printer Shared(string name, string server, string shareName, bool connected = true)
    {
        var printer = new Printer(name) { IsConnected = connected };
        printer.SetShare(server, true, shareName);
        return printer;
    }

    [Fact]
    public void Row_status_lines_follow_sharing_and_connection_and_tell_the_list()
    {
        var text = UiText.Current;
        var printer = new Printer("Zebra");
        var row = new PrinterRow(printer, () => [A]);
        Assert.Equal([text.CountShared(0), text.HiddenFromCallaVia], row.Status.Select(s => s.Text));

        var changed = new List<string?>();
        row.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        printer.SetShare(A, true, "Zebra");
        printer.IsConnected = false;
        row.Refresh();

        Assert.Equal(["Status"], changed);
        Assert.Equal([text.NotConnected, text.SharedWith(ServerList.ShortName(A))], row.Status.Select(s => s.Text));

        string[] shops = ["https://shopa.example/printerhub", "https://shopb.example/printerhub"];
        var two = new Printer("Brother");
        two.SetShare(shops[0], true, "Brother");
        var both = new PrinterRow(two, () => shops);
        Assert.Equal(text.SharedWith("shopa"), both.Status[1].Text);
        two.SetShare(shops[1], true, "Brother");
        both.Refresh();
        Assert.Equal(text.SharedWith("shopa, shopb"), both.Status[1].Text);
    }

    [Fact]
    public void Build_lists_windows_queues_saved_printers_and_the_hotfolder_keeping_held_objects()
    {
        var held = new Printer("Zebra") { IsConnected = false };
        var saved = new[]
        {
            new SavedPrinter { Name = "Unplugged", MediaWidthMm = 100, MediaHeightMm = 150 },
            new SavedPrinter { Name = "Nothing saved" },
        };

        var list = PrinterInventory.Build(new Dictionary<string, Printer> { ["Zebra"] = held },
            ["zebra", "Brother", "PDF Hotfolder"], saved, "PDF Hotfolder");

        Assert.Same(held, list["Zebra"]);
        Assert.True(held.IsConnected);
        Assert.True(list["Brother"].IsConnected);
        Assert.False(list["Unplugged"].IsConnected);
        Assert.Equal(new MediaSize(100, 150), list["Unplugged"].Media);
        Assert.False(list.ContainsKey("Nothing saved"));
        Assert.True(list["PDF Hotfolder"].IsPDFHotfolder);
        Assert.Equal(4, list.Count);

        var gone = PrinterInventory.Build(list, [], [], "PDF Hotfolder");
        Assert.Equal(["PDF Hotfolder"], gone.Keys);
    }

    [Fact]
    public void SetShare_keeps_one_trimmed_share_per_server_and_IsSharedOn_needs_it_on_and_named()
    {
        var printer = new Printer("Zebra");
        printer.SetShare(A, true, "  Lbl  ");
        printer.SetShare(" HTTPS://A.EXAMPLE ", true, "Label");
        printer.SetShare(B, true, "  ");

        Assert.Equal("Label", printer.ShareOn(A).ShareName);
        Assert.Equal(2, printer.Shares.Count);
        Assert.True(printer.IsSharedOn(A));
        Assert.False(printer.IsSharedOn(B));

        printer.SetShare(A, false, "Label");
        Assert.False(printer.IsSharedOn(A));
        Assert.Equal("Label", printer.ShareOn(A).ShareName);
        printer.SetShare(B, false, "");
        Assert.Null(printer.ShareOn(B));
    }

    [Fact]
    public void GetSaveData_copies_size_and_shares_and_Load_reads_them_back()
    {
        var printer = Shared("Zebra", A, "Lbl");
        printer.Media = new MediaSize(100, 150);

        var data = printer.GetSaveData();
        data.Shares[0].ShareName = "Changed";
        Assert.Equal("Lbl", printer.ShareOn(A).ShareName);

        var loaded = new Printer("Zebra");
        loaded.Load(new SavedPrinter { Name = "Zebra", MediaWidthMm = 100, Shares = [new() { Server = A, ShareName = " X ", Shared = true }, null!] });
        Assert.Null(loaded.Media);
        Assert.Equal("X", Assert.Single(loaded.Shares).ShareName);
    }

    [Fact]
    public void Merge_keeps_saved_order_takes_listed_entries_and_drops_entries_without_setup()
    {
        var sized = new SavedPrinter { Name = "A", MediaWidthMm = 100, MediaHeightMm = 150 };
        var saved = new[]
        {
            sized,
            new SavedPrinter { Name = "B", Shares = [new() { Server = A, ShareName = "B", Shared = true }] },
            new SavedPrinter { Name = "a", MediaWidthMm = 50, MediaHeightMm = 50 },
        };
        var listed = new[]
        {
            new SavedPrinter { Name = "b" },
            new SavedPrinter { Name = "C", Shares = [new() { Server = A, ShareName = "C" }] },
        };

        var merged = SavedSetup.Merge(saved, listed);

        Assert.Equal(["A", "C"], merged.Select(p => p.Name));
        Assert.Same(sized, merged[0]);
    }

    [Fact]
    public void ForgetServer_drops_that_servers_shares_and_printers_left_with_nothing()
    {
        var saved = new[]
        {
            new SavedPrinter { Name = "Both", Shares = [new() { Server = A, ShareName = "X", Shared = true }, new() { Server = B, ShareName = "Y", Shared = true }] },
            new SavedPrinter { Name = "OnlyA", Shares = [new() { Server = "HTTPS://A.EXAMPLE", ShareName = "Z", Shared = true }] },
        };

        var left = SavedSetup.ForgetServer(saved, A);

        var both = Assert.Single(left);
        Assert.Equal(B, Assert.Single(both.Shares).Server);
        Assert.Equal(2, saved[0].Shares.Count);
    }

    [Fact]
    public void RemoveShare_forgets_the_name_on_that_server_only()
    {
        var printer = Shared("Zebra", A, "Lbl");
        printer.SetShare(B, true, "Other");
        printer.RemoveShare(A);
        Assert.Null(printer.ShareOn(A));
        Assert.True(printer.IsSharedOn(B));
    }

    [Fact]
    public void NamesToRegister_lists_each_connected_shared_name_once()
    {
        var printers = new[]
        {
            Shared("Zebra", A, " Lbl "),
            Shared("Zebra 2", A, "LBL"),
            Shared("Unplugged", A, "Gone", connected: false),
            Shared("Elsewhere", B, "Other"),
            new Printer("Unshared"),
        };

        Assert.Equal(["Lbl"], PrinterSharing.NamesToRegister(A, printers));
        Assert.Empty(PrinterSharing.NamesToRegister("https://c.example", printers));
    }

    [Fact]
    public void Find_prefers_the_connected_printer_shared_under_that_name_on_that_server()
    {
        var unplugged = Shared("Old", A, "Zebra", connected: false);
        var connected = Shared("New", A, "Zebra");
        var elsewhere = Shared("Other", B, "Label");
        Printer[] printers = [unplugged, connected, elsewhere];

        Assert.Same(connected, PrinterSharing.Find(A, " ZEBRA ", printers));
        Assert.Same(unplugged, PrinterSharing.Find(A, "zebra", [unplugged, elsewhere]));
        Assert.Null(PrinterSharing.Find(A, "Label", printers));
        Assert.Null(PrinterSharing.Find(A, "  ", printers));
    }

    [Fact]
    public void OtherNamesOn_leaves_out_the_printer_being_saved()
    {
        var own = Shared("Zebra", A, "Lbl");
        var other = Shared("Brother", A, "Box");
        Assert.Equal(["Box"], PrinterSharing.OtherNamesOn(A, [own, other, Shared("Far", B, "Far")], own));
    }
}
