/*
 * Where the client keeps its own files: a folder under the current user's local application data,
 * which holds the settings file and, unless the user picks another, the PDF hotfolder.
 */
using System.IO;

namespace CallaVia.BusinessLogic;

public static class SettingsSystem
{
    public static string DataPath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CallaVia", "PrintClient");
}
