/*
 * Tests PrintServiceSettings against a settings.json in a temporary folder that each test gets and
 * Dispose deletes. They check that every property assignment writes the file at once, that a file
 * in the older form with one endpoint and printer_settings becomes a server list with per-printer
 * shares and is saved back in the new form, and that SavePdfFromBytes creates missing folders
 * before writing.
 */
using CallaVia.BusinessLogic.BL;

namespace CallaVia.PrintClient.Tests;

public sealed class SettingsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so no two tests share a folder.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("callavia-tests-").FullName;
    string File => Path.Combine(folder, "settings.json");

    public void Dispose() => Directory.Delete(folder, recursive: true);

    [Fact]
    public void Settings_are_written_on_every_assignment_and_read_back()
    {
        // With no file yet, Load gives empty lists and an empty hotfolder path.
        var settings = PrintServiceSettings.Load(File);
        Assert.Empty(settings.servers);
        Assert.Empty(settings.printers);
        Assert.Equal("", settings.hotfolder_path);

        settings.hotfolder_path = Path.Combine(folder, "PDF");
        // Reloading straight after the assignment, with no save call, proves the assignment itself
        // wrote the file.
        Assert.Equal(Path.Combine(folder, "PDF"), PrintServiceSettings.Load(File).hotfolder_path);
        settings.servers = ["https://a.example"];
        Assert.Equal(["https://a.example"], PrintServiceSettings.Load(File).servers);
        settings.printers = [new SavedPrinter { Name = "Zebra", MediaWidthMm = 100, MediaHeightMm = 150,
            Shares = [new() { Server = "https://a.example", ShareName = "Lbl", Shared = true }] }];

        var read = PrintServiceSettings.Load(File);
        var printer = Assert.Single(read.printers);
        Assert.Equal((100.0, 150.0), (printer.MediaWidthMm, printer.MediaHeightMm));
        Assert.Equal("Lbl", Assert.Single(printer.Shares).ShareName);
        Assert.Equal(["https://a.example"], read.servers);
    }

    [Fact]
    public void A_file_in_the_old_single_address_form_is_upgraded_and_written_back_new()
    {
        System.IO.File.WriteAllText(File, """
            { "endpoint": "print.example/printerhub", "hotfolder_path": "C:\\PDF",
              "printer_settings": [ { "Name": "Zebra", "ShareName": " Lbl ", "Shared": true },
                                    { "Name": "Brother", "MediaWidthMm": 62, "MediaHeightMm": 29 } ] }
            """);

        var settings = PrintServiceSettings.Load(File);

        // The endpoint gains an https scheme and loses its path, becoming the only server; the
        // share name is trimmed and bound to that server.
        Assert.Equal(["https://print.example"], settings.servers);
        Assert.Equal(["Zebra", "Brother"], settings.printers.Select(p => p.Name));
        var share = Assert.Single(settings.printers[0].Shares);
        Assert.Equal(("https://print.example", "Lbl", true), (share.Server, share.ShareName, share.Shared));
        Assert.Equal("C:\\PDF", settings.hotfolder_path);
        // The rewritten file no longer holds the old key and loads back to the same servers.
        var written = System.IO.File.ReadAllText(File);
        Assert.DoesNotContain("endpoint", written);
        Assert.Equal(settings.servers, PrintServiceSettings.Load(File).servers);
    }

    [Fact]
    public void A_hotfolder_save_creates_the_folder_and_writes_the_pdf_under_the_name_given()
    {
        // Neither nested folder exists beforehand.
        var target = Path.Combine(folder, "new", "hotfolder");
        ToolSystem.SavePdfFromBytes("%PDF-1.4"u8.ToArray(), target, "label.pdf");
        Assert.Equal("%PDF-1.4"u8.ToArray(), System.IO.File.ReadAllBytes(Path.Combine(target, "label.pdf")));
    }
}
