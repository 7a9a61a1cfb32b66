/*
 * Holds one share card's state for the details panel; every property but Server goes through Set,
 * so bound controls and the window's unsaved marker see edits.
 */
using System.Runtime.CompilerServices;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient;

/// Cards for the details panel: one per CallaVia address. Each one is its own sharing.
/// The template cannot read a printer's private list, and plain strings in nested list items do not notify.
public sealed class ShareRow : ObservableObject
{
    public string Server { get; set; } = ""; // set once, never changes

    string title = "";
    public string Title { get => title; set => Set(ref title, value); }

    bool shared;
    public bool Shared { get => shared; set => Set(ref shared, value); }

    string shareName = "";
    public string ShareName { get => shareName; set => Set(ref shareName, value); }
}
