/*
 * The client's settings file: the CallaVia addresses, the printers' saved setup and the hotfolder
 * path, kept as plain JSON in the data folder. Nothing calls a save, so every assignment writes
 * the file at once. A file from before several addresses were understood holds one endpoint and
 * flat printer entries instead; it is carried over by SavedSetup.Upgrade when read, and written
 * back in the new form. SettingsSystem holds the one instance the client uses, and ToolSystem
 * saves a PDF into a folder.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using CallaVia.PrintClient;

namespace CallaVia.BusinessLogic.BL;

public sealed class PrintServiceSettings
{
    readonly string file;
    List<string> _servers = [];
    List<SavedPrinter> _printers = [];
    string _hotfolderPath = "";

    PrintServiceSettings(string file) => this.file = file;

    public List<string> servers { get => _servers; set { _servers = value; Save(); } }
    public List<SavedPrinter> printers { get => _printers; set { _printers = value; Save(); } }
    public string hotfolder_path { get => _hotfolderPath; set { _hotfolderPath = value; Save(); } }

    /// <summary>The settings in <paramref name="path"/>; no file gives empty lists and an empty path.</summary>
    public static PrintServiceSettings Load(string path)
    {
        var settings = new PrintServiceSettings(path);
        if (!File.Exists(path)) return settings;

        var stored = JsonSerializer.Deserialize<Stored>(File.ReadAllText(path)) ?? new Stored();
        settings._servers = stored.servers ?? [];
        settings._printers = stored.printers ?? [];
        settings._hotfolderPath = stored.hotfolder_path ?? "";
        if (SavedSetup.Upgrade(settings._servers, settings._printers, stored.endpoint, stored.printer_settings) is (var servers, var printers))
        {
            settings._servers = servers;
            settings._printers = printers;
            settings.Save();
        }
        return settings;
    }

    void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
        File.WriteAllText(file, JsonSerializer.Serialize(
            new Stored { servers = _servers, printers = _printers, hotfolder_path = _hotfolderPath }, Indented));
    }

    static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    /// <summary>The file's form. endpoint and printer_settings are the old form's, read only to upgrade it.</summary>
    sealed class Stored
    {
        public List<string>? servers { get; set; }
        public List<SavedPrinter>? printers { get; set; }
        public string? hotfolder_path { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? endpoint { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<PrinterSaveData>? printer_settings { get; set; }
    }
}

/// <summary>The one settings instance the client works with, read on first use.</summary>
public static class SettingsSystem
{
    public static PrintServiceSettings PrintServiceSettings { get; } =
        PrintServiceSettings.Load(Path.Combine(CallaVia.BusinessLogic.SettingsSystem.DataPath, "settings.json"));
}

public static class ToolSystem
{
    /// <summary>Writes the PDF as <paramref name="fileName"/> in <paramref name="folder"/>, creating the folder when missing.</summary>
    public static void SavePdfFromBytes(byte[] pdf, string folder, string fileName)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, fileName), pdf);
    }
}
