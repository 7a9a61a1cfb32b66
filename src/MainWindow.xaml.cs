/*
 * Runs the client's main window: it keeps the map of Windows printers and their share names, one
 * connection per saved server address, and the activity log view, and turns incoming jobs into
 * queued prints or hotfolder saves. The printer map is replaced whole on every refresh, so
 * connection callbacks and job handlers read one consistent snapshot. Jobs go through a shared
 * static set of per-queue-name queues, whose pending count the updater reads to wait for a quiet
 * moment. Connections are created from settings in the constructor but only connect after
 * StartAsync has run.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Net.Http;
using System.Printing;
using System.Windows.Media;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using CallaVia.BusinessLogic;
using CallaVia.BusinessLogic.BL;
using CallaVia.PrintClient.Installation;
using CallaVia.PrintClient.Printing;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient;

public partial class MainWindow : Window
{
    /// <summary>
    /// Static so that entries logged before the window exists, or by static helpers, are still
    /// listed when the constructor loads them.
    /// </summary>
    public static ActivityLog Log { get; } = new();
    /// <summary>
    /// The view's copy of Log, newest first, capped at 500 rows by ShowLogEntry.
    /// </summary>
    readonly ObservableCollection<LogEntry> logRows = [];

    public static void LogEvent(string message) => Log.Add(DateTime.Now, LogLevel.Info, message);
    public static void LogWarning(string message) => Log.Add(DateTime.Now, LogLevel.Warning, message);
    public static void LogError(string message) => Log.Add(DateTime.Now, LogLevel.Error, message);

    /// <summary>
    /// Entries can be added from job and update tasks, so the insert is posted to the window's
    /// dispatcher; rows beyond 500 are dropped from the oldest end.
    /// </summary>
    void ShowLogEntry(LogEntry entry) => Dispatcher.BeginInvoke(() =>
    {
        logRows.Insert(0, entry);
        while (logRows.Count > ActivityLog.MaxEntries) logRows.RemoveAt(logRows.Count - 1);
    });

    const string HotfolderName = "PDF Hotfolder";
    const string TestLabelUrl = "https://cdn.labels.example/downloads/test-label.pdf";

    /// <summary>
    /// Jobs are grouped per printer queue name through For; Pending is what the updater reads, and
    /// an exception escaping a job is only logged here.
    /// </summary>
    static readonly PrintJobQueues printJobs = new(ex => LogError("Print job failed: " + ex.Message));

    static PrintServiceSettings Settings => CallaVia.BusinessLogic.BL.SettingsSystem.PrintServiceSettings;
    static IReadOnlyList<string> Servers => Settings.servers;

    /// <summary>
    /// The map is reassigned as a whole and never edited in place, so other threads see either the
    /// old or the new map; volatile makes the new reference visible to them.
    /// </summary>
    volatile Dictionary<string, Printer> printers = new(StringComparer.OrdinalIgnoreCase);
    public IReadOnlyDictionary<string, Printer> Printers => printers;

    /// The printer shown in the detail panel, if any.
    public Printer? SelectedPrinter { get; private set; }

    readonly ObservableCollection<PrinterRow> printerRows = [];
    /// <summary>
    /// Rebuilt by ShowDetails with one card per server and read back by Save_Click.
    /// </summary>
    List<ShareRow> shareRows = [];
    readonly DispatcherTimer printerWatch = new() { Interval = TimeSpan.FromMinutes(1) };
    /// <summary>
    /// Kept in step with serverRows; RemoveServer takes an entry out of both.
    /// </summary>
    readonly List<ServerConnection> connections = [];
    readonly ObservableCollection<ServerRow> serverRows = [];
    /// <summary>
    /// Set by StartAsync, so a server added later connects at once instead of waiting for another
    /// start.
    /// </summary>
    bool started;

    public MainWindow()
    {
        InitializeComponent();
        var installedVersion = ClientInstallation.InstalledVersion;
        VersionText.Text = installedVersion ?? UiText.Current.NotInstalled;
        SettingsVersion.Text = installedVersion != null
            ? UiText.Current.Version(installedVersion) : UiText.Current.NotInstalledHelp;
        PresetButton.Content = UiText.Current.CommonSizes + "  ▾";

        Log.Added += ShowLogEntry;
        foreach (var entry in Log.NewestFirst()) logRows.Add(entry);
        LogList.ItemsSource = logRows;

        // On first run the hotfolder defaults to a folder under the data path; this happens before
        // the details panel shows it.
        if (string.IsNullOrEmpty(Settings.hotfolder_path))
            Settings.hotfolder_path = Path.Combine(CallaVia.BusinessLogic.SettingsSystem.DataPath, "PDF_HOTFOLDER");

        // Built from an empty map, so every printer gets a fresh object and a saved printer that
        // Windows does not list is shown as not connected; if Windows cannot be read only the saved
        // printers and the hotfolder are listed and the timer tries again.
        printers = PrinterInventory.Build(new Dictionary<string, Printer>(),
            FindPrinterNames() ?? [], Settings.printers, HotfolderName);
        foreach (var printer in InListOrder(printers.Values))
            printerRows.Add(new PrinterRow(printer, () => Servers));
        PrinterList.ItemsSource = printerRows;
        // Selecting a row raises SelectionChanged, which fills the details panel.
        if (printerRows.Count > 0) PrinterList.SelectedIndex = 0;

        ServerRowsList.ItemsSource = serverRows;
        // Saved addresses that no longer normalise get no connection but stay in settings.
        foreach (var server in Servers.Where(s => ServerAddress.TryNormalize(s, out _, out _)))
            AddConnection(server);
        ShowConnections();

        StartupCheckbox.IsChecked = ClientInstallation.StartsAtLogon();

        // Picks up printers added or removed in Windows while the client runs.
        printerWatch.Tick += (_, _) => RefreshPrinters();
        printerWatch.Start();

        // Installed copies keep themselves up to date — checked while the client is open too, since it never closes
        new ClientUpdater(() => printJobs.Pending, LastJobUtc, LogEvent).RunAsync();
    }

    /// <summary>
    /// Returns null when Windows cannot be read, so callers keep what they had. A failure is logged
    /// only when its message differs from the last one, so a lasting fault met every minute is
    /// reported once; a success clears the memory, so the same fault is reported again if it
    /// returns.
    /// </summary>
    static List<string>? FindPrinterNames()
    {
        try
        {
            using var server = new LocalPrintServer();
            using var queues = server.GetPrintQueues(
                    [EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections]);
            var names = queues
                .Select(queue => { using (queue) return queue.FullName; })
                .ToList();
            lastPrinterLookupFailure = null;
            return names;
        }
        catch (Exception ex)
        {
            if (ex.Message != lastPrinterLookupFailure)
                LogError("Could not read the printers in Windows: " + ex.Message);
            lastPrinterLookupFailure = ex.Message;
            return null;
        }
    }
    static string? lastPrinterLookupFailure;

    /// <summary>
    /// Shared on any current server first, then connected, then real printers before the hotfolder
    /// (false sorts before true), then by name ignoring case; for example an unplugged shared
    /// printer still comes before a connected unshared one.
    /// </summary>
    static IEnumerable<Printer> InListOrder(IEnumerable<Printer> printers) =>
        printers.OrderByDescending(p => Servers.Any(p.IsSharedOn))
                .ThenByDescending(p => p.IsConnected)
                .ThenBy(p => p.IsPDFHotfolder)
                .ThenBy(p => p.PrintQueName, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Rereads Windows, swaps in the new map, logs printers that appeared or went away, updates the
    /// rows, and re-registers with each server whose share names changed; does nothing if Windows
    /// cannot be read.
    /// </summary>
    public void RefreshPrinters()
    {
        if (FindPrinterNames() is not { } installed) return;

        // Both snapshots come from the old map before it is replaced, so they can be compared with
        // the new one.
        var before = printers;
        var connectedBefore = before.Values.Where(p => p.IsConnected).Select(p => p.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Joining the names gives one string per connection, so any change in a name or in their
        // order shows up as one string comparison.
        var hostedBefore = connections.ToDictionary(c => c,
            c => string.Join("\n", PrinterSharing.NamesToRegister(c.Address, before.Values)));
        var after = PrinterInventory.Build(before, installed, Settings.printers, HotfolderName);
        printers = after;

        foreach (var printer in after.Values.Where(p => p.IsConnected && !connectedBefore.Contains(p.Name)))
            LogEvent("Printer found in Windows: " + printer.Name);
        // A name still in the map but no longer connected keeps its saved setup, hence a warning;
        // a name missing altogether is only reported.
        foreach (var name in connectedBefore.Where(n => !after.TryGetValue(n, out var printer) || !printer.IsConnected))
        {
            if (after.ContainsKey(name)) LogWarning("Printer no longer in Windows: " + name + " – its setup is kept until it is back");
            else LogEvent("Printer removed from Windows: " + name);
        }

        SyncRows();

        foreach (var connection in connections)
        {
            var now = string.Join("\n", PrinterSharing.NamesToRegister(connection.Address, after.Values));
            // Only connections whose names changed register again, and the call is not awaited so
            // the timer tick is not held up.
            if (hostedBefore[connection] != now) _ = connection.RegisterPrintersAsync();
        }
    }

    // Printers keep their place; only the new and the removed change the list
    void SyncRows()
    {
        // Rows are matched by printer object, so a printer that Build replaced with a new object
        // loses its old row and gets a new one at the end.
        var current = printers.Values.ToHashSet();
        foreach (var row in printerRows.Where(r => !current.Contains(r.Printer)).ToList())
            printerRows.Remove(row);

        var listed = printerRows.Select(r => r.Printer).ToHashSet();
        // Only the new printers are ordered, among themselves, and they go after the rows already
        // shown.
        foreach (var printer in InListOrder(current.Where(p => !listed.Contains(p))))
            printerRows.Add(new PrinterRow(printer, () => Servers));
        // Every row recomputes its status, since sharing and connection may have changed.
        foreach (var row in printerRows) row.Refresh();

        // If the shown printer's object is gone, the selection moves to the first row or clears,
        // and the SelectionChanged handler refills the panel.
        if (SelectedPrinter != null && !current.Contains(SelectedPrinter))
            PrinterList.SelectedIndex = printerRows.Count > 0 ? 0 : -1;
        else if (SelectedPrinter != null)
            ShowConnectedState(SelectedPrinter);
    }

    /// Remembers sharing settings, even for printers not connected right now.
    public void SaveChanges()
    {
        // Merge folds the current printers into the saved list, keeping saved entries for printers
        // not in the map; rows refresh because sharing shows in their status.
        Settings.printers = SavedSetup.Merge(Settings.printers, printers.Values.Select(p => p.GetSaveData()));
        foreach (var row in printerRows) row.Refresh();
        LogEvent("Printer setup saved");
    }

    void PrinterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PrinterList.SelectedItem is PrinterRow row) ShowDetails(row.Printer);
    }

    /// <summary>
    /// Fills the details panel from a printer: one share card per server, the label size or the
    /// hotfolder path, and the connected notice. While it fills, showingDetails stops text and card
    /// change events from marking the panel unsaved, and finally resets it even if filling throws.
    /// </summary>
    void ShowDetails(Printer printer)
    {
        SelectedPrinter = printer;
        showingDetails = true;
        try
        {
            var text = UiText.Current;
            var servers = Servers;
            DetailName.Text = printer.PrintQueName;
            shareRows = servers.Select(server =>
            {
                var share = printer.ShareOn(server);
                var row = new ShareRow
                {
                    Server = server,
                    Title = servers.Count == 1 ? text.ShareWithCallaVia : text.ShareWith(ServerList.ShortName(server)),
                    Shared = share?.Shared ?? false,
                    ShareName = share?.ShareName ?? ""
                };
                // Any card edit marks the panel unsaved; the handler ignores its arguments.
                row.PropertyChanged += (_, _) => Detail_Changed(null!, null!);
                return row;
            }).ToList();
            ShareList.ItemsSource = shareRows;
            NoServerNotice.Visibility = servers.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            ShareHelp.Visibility = servers.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            ShowMedia(printer.Media);
            MediaSection.Visibility = printer.IsPDFHotfolder ? Visibility.Collapsed : Visibility.Visible;
            FolderSection.Visibility = printer.IsPDFHotfolder ? Visibility.Visible : Visibility.Collapsed;
            FolderPath.Text = Settings.hotfolder_path;
            ShowDetailError(null);
            DetailStatus.Text = "";
            ShowConnectedState(printer);
        }
        finally
        {
            showingDetails = false;
        }
    }

    void ShowConnectedState(Printer printer)
    {
        NotConnectedNotice.Visibility = printer.IsConnected ? Visibility.Collapsed : Visibility.Visible;
        TestButton.IsEnabled = printer.IsConnected;
    }

    /// <summary>
    /// True only while ShowDetails fills the fields.
    /// </summary>
    bool showingDetails;

    /// <summary>
    /// Runs for label size text changes and for share card edits.
    /// </summary>
    void Detail_Changed(object sender, RoutedEventArgs e)
    {
        if (showingDetails || SelectedPrinter == null) return;
        DetailStatus.Text = UiText.Current.Unsaved;
    }

    void ShowDetailError(string? message)
    {
        DetailError.Text = message ?? "";
        DetailError.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Checks everything before changing anything: the label size (skipped for the hotfolder), then
    /// every share card against the names other printers use on that server. The first problem is
    /// shown and nothing is applied; otherwise shares and size are set, saved, and every connection
    /// registers again.
    /// </summary>
    async void Save_Click(object sender, RoutedEventArgs e)
    {
        var printer = SelectedPrinter;
        if (printer == null) return;

        MediaSize? media = null;
        if (!printer.IsPDFHotfolder &&
            !MediaSetting.TryParse(MediaWidthTextBox.Text, MediaHeightTextBox.Text, out media, out var widthProblem))
        {
            ShowDetailError(UiText.Current.LabelSizeInvalid);
            return;
        }
        foreach (var row in shareRows)
        {
            // The trimmed name is used only for this check; SetShare below receives row.ShareName.
            var name = row.ShareName?.Trim();
            var problem = ShareNames.Check(name, row.Shared, PrinterSharing.OtherNamesOn(row.Server, printers.Values, printer));
            if (problem != ShareNameProblem.None)
            {
                var message = UiText.Current.Explain(problem);
                // The server's short name is added only when there are several cards, to say which
                // one failed.
                ShowDetailError(shareRows.Count > 1 ? ServerList.ShortName(row.Server) + ": " + message : message);
                return;
            }
        }
        foreach (var row in shareRows) printer.SetShare(row.Server, row.Shared, row.ShareName);
        if (!printer.IsPDFHotfolder) printer.Media = media;
        ShowDetailError(null);
        SaveChanges();
        DetailStatus.Text = "✓ " + UiText.Current.SavedAt(DateTime.Now.ToString("HH:mm"));
        // Awaited last, after the status already reads saved, so registration does not delay the
        // confirmation.
        await RegisterPrintersAsync();
    }

    /// Every connection tells its server the current share names.
    public Task RegisterPrintersAsync() => Task.WhenAll(connections.Select(c => c.RegisterPrintersAsync()).ToList());

    void RefreshPrinters_Click(object sender, RoutedEventArgs e) => RefreshPrinters();

    void PresetButton_Click(object sender, RoutedEventArgs e)
    {
        // A new menu is built on each click and placed under the button; a choice only fills the
        // two boxes, which marks the panel unsaved until Save.
        var menu = new ContextMenu { PlacementTarget = PresetButton, Placement = PlacementMode.Bottom };
        foreach (var preset in LabelPresets.All)
        {
            var item = new MenuItem { Header = preset.Name };
            item.Click += (_, _) => ShowMedia(preset.Size);
            menu.Items.Add(item);
        }
        menu.Items.Add(new Separator());
        var clear = new MenuItem { Header = UiText.Current.NoSize };
        clear.Click += (_, _) => ShowMedia(null);
        menu.Items.Add(clear);
        menu.IsOpen = true;
    }

    void ShowMedia(MediaSize? size)
    {
        // Format returns the width text first and the height text second; a null size is passed to
        // it as well.
        var text = MediaSetting.Format(size);
        MediaWidthTextBox.Text = text[0];
        MediaHeightTextBox.Text = text[1];
    }

    /// <summary>
    /// Creates the folder first so Explorer can open it before any label was saved; the path is
    /// quoted because it may contain spaces.
    /// </summary>
    void OpenFolder_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var path = CallaVia.BusinessLogic.BL.SettingsSystem.PrintServiceSettings.hotfolder_path;
            Directory.CreateDirectory(path);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", "\"" + path + "\"") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            LogError("Could not open the hotfolder: " + ex.Message);
        }
    }

    /// <summary>
    /// The test goes on the same queue as real jobs for that printer, so it waits behind them, and
    /// is fetched with the usual retries and printed once. target is captured because the selection
    /// can change during the await, and the status is only written if that printer is still shown.
    /// </summary>
    async void TestButton_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedPrinter == null) return;
        var target = SelectedPrinter;
        var label = "Test on " + target.PrintQueName;
        TestButton.IsEnabled = false;
        DetailStatus.Text = UiText.Current.TestPrinting;
        LogEvent("Printing the test label on " + target.PrintQueName);
        var ok = false;
        await printJobs.For(target.PrintQueName).EnqueueAsync(async () =>
        {
            ok = await PrintOrSaveAsync(target, label,
                () => CallaVia.BusinessLogic.ToolSystem.DownloadBytesAsync(TestLabelUrl), 1);
        });
        TestButton.IsEnabled = SelectedPrinter?.IsConnected == true;
        if (SelectedPrinter == target)
            DetailStatus.Text = !ok ? UiText.Current.TestFailed
                : target.IsPDFHotfolder ? UiText.Current.TestSaved : UiText.Current.TestPrinted;
    }

    public Task StartAsync()
    {
        started = true;
        // Connections added afterwards start on their own because started is set before this.
        return Task.WhenAll(connections.Select(c => c.StartAsync()).ToList());
    }

    public Task StopAsync()
    {
        started = false;
        return Task.WhenAll(connections.Select(c => c.StopAsync()).ToList());
    }

    /// <summary>
    /// The names callback reads printers when it is called, so registration always uses the current
    /// map; state changes are posted to the dispatcher to repaint. The start is not awaited.
    /// </summary>
    void AddConnection(string address)
    {
        var connection = new ServerConnection(address,
            server => PrinterSharing.NamesToRegister(server, printers.Values),
            Receive,
            _ => { Dispatcher.BeginInvoke(ShowConnections); });
        connections.Add(connection);
        serverRows.Add(new ServerRow(connection));
        ShowConnections();
        if (started) connection.StartAsync();
    }

    public void AddServer(string url)
    {
        // Checked again here, so an address that became a duplicate meanwhile, for example during
        // the probe in AddServer_Click, is ignored.
        if (!ServerList.CanAdd(Servers, url)) return;
        // A new list is assigned rather than the old one changed.
        Settings.servers = [.. Servers, url];
        LogEvent("CallaVia address added: " + url);
        AddConnection(url);
        ShowServersChanged();
    }

    /// <summary>
    /// Drops the connection and its row, forgets the address in settings, saved setup and live
    /// printers, refreshes the view, and only then awaits the connection's stop.
    /// </summary>
    public async Task RemoveServer(string url)
    {
        var connection = connections.FirstOrDefault(c => ServerList.Same(c.Address, url));
        if (connection != null)
        {
            connections.Remove(connection);
            foreach (var row in serverRows.Where(r => r.Connection == connection).ToList()) serverRows.Remove(row);
        }
        Settings.servers = Servers.Where(server => !ServerList.Same(server, url)).ToList();
        // With the address gone, anything still pointing at it is meaningless
        Settings.printers = SavedSetup.ForgetServer(Settings.printers, url);
        foreach (var printer in printers.Values) printer.RemoveShare(url);
        LogEvent("CallaVia address removed: " + url);
        ShowServersChanged();
        if (connection != null) await connection.StopAsync();
    }

    void ShowServersChanged()
    {
        RefreshPrinters(); // which printers are shared with CallaVia depends on the list
        // Rebuilt because the panel has one share card per server.
        if (SelectedPrinter != null) ShowDetails(SelectedPrinter);
        ShowConnections();
    }

    /// <summary>
    /// While reconnecting, the connection's Detail text is shown when it has one.
    /// </summary>
    static string StatusTextFor(ServerConnection connection)
    {
        var text = UiText.Current;
        return connection.State switch
        {
            ConnectionState.Connected => text.Connected,
            ConnectionState.Connecting => text.Connecting,
            ConnectionState.Reconnecting => connection.Detail ?? text.Reconnecting,
            _ => text.Disconnected
        };
    }

    /// <summary>
    /// A missing theme resource falls back to gray.
    /// </summary>
    Brush BrushFor(ConnectionState state)
    {
        var key = state switch
        {
            ConnectionState.Connected => "SystemFillColorSuccessBrush",
            ConnectionState.Connecting => "SystemFillColorCautionBrush",
            ConnectionState.Reconnecting => "SystemFillColorCriticalBrush",
            _ => "SystemFillColorNeutralBrush"
        };
        return TryFindResource(key) as Brush ?? Brushes.Gray;
    }

    /// <summary>
    /// Repaints each server row, then the overall dot and summary from ConnectionSummary, with a
    /// tooltip of one line per address, and tells ConnectedChanged whether all that is connected.
    /// </summary>
    void ShowConnections()
    {
        foreach (var row in serverRows) row.Show(StatusTextFor(row.Connection), BrushFor(row.Connection.State));

        var (state, summary) = ConnectionSummary.Describe(UiText.Current,
            connections.Select(c => (c.Address, c.State)).ToList());
        ConnectedChanged?.Invoke(state == ConnectionState.Connected);
        StatusDot.Fill = BrushFor(state);
        StatusText.Text = summary;
        StatusText.ToolTip = connections.Count == 0? null
            : string.Join("\n", connections.Select(c => c.Address + " – " + StatusTextFor(c)));

        NoServersText.Visibility = connections.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    void ShowAddServerMessage(string message, bool isError)
    {
        AddServerMessage.Text = message;
        AddServerMessage.SetResourceReference(TextBlock.ForegroundProperty,
            isError ? "SystemFillColorCriticalBrush" : "TextFillColorSecondaryBrush");
    }

    /// <summary>
    /// Normalises the typed address, refuses duplicates, then probes it before adding; the button
    /// stays off during the probe, which also keeps Enter from starting a second one.
    /// </summary>
    async void AddServer_Click(object sender, RoutedEventArgs e)
    {
        var text = UiText.Current;
        if (!ServerAddress.TryNormalize(AddServerTextBox.Text, out var url, out var problem))
        {
            ShowAddServerMessage(text.Explain(problem), true);
            return;
        }
        if (!ServerList.CanAdd(Servers, url))
        {
            ShowAddServerMessage(text.ServerAlreadyAdded, true);
            return;
        }
        AddServerTextBox.Text = url; // show the clean form even when checking fails
        ShowAddServerMessage(text.Checking, false);
        AddServerButton.IsEnabled = false;
        var failure = await ServerProbe.TryReachAsync(url); // a wrong address would only connect to nothing, silently
        AddServerButton.IsEnabled = true;
        if (failure != null)
        {
            // Classify turns the exception into a problem kind that Explain words for the user.
            ShowAddServerMessage(text.Explain(ConnectionFailures.Classify(failure), failure.Message), true);
            LogError("Could not reach " + url + ": " + failure.Message);
            return;
        }
        AddServerTextBox.Text = "";
        ShowAddServerMessage("", false);
        AddServer(url);
    }

    void AddServerTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter && AddServerButton.IsEnabled) AddServer_Click(sender, e);
    }

    async void RemoveServer_Click(object sender, RoutedEventArgs e)
    {
        // The row comes from the clicked button's data context; nothing happens unless the user
        // confirms with OK.
        if (sender is FrameworkElement { DataContext: ServerRow row } &&
            MessageBox.Show(this, UiText.Current.RemoveServerConfirm(row.Address), UiText.Current.AppTitle,
                MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.OK) == MessageBoxResult.OK)
            await RemoveServer(row.Address);
    }

    /// <summary>
    /// Finds the printer shared with that server under the share name; an unknown name or an
    /// unconnected printer is logged and the job dropped. Otherwise the job time is noted for the
    /// updater and the job is queued without waiting for it.
    /// </summary>
    void Receive(ServerConnection from, string shareName, int copies, string what, Func<Task<byte[]>> fetch)
    {
        var printer = PrinterSharing.Find(from.Address, shareName, printers.Values);
        if (printer is null)
        {
            LogError(from.Address + " sent a job to “" + shareName + "”, but no printer here is shared with it under that name");
            return;
        }
        // The server's short name joins the label only when more than one server is configured.
        var label = printer.PrintQueName + " (" + shareName + (Servers.Count > 1 ? " · " + ServerList.ShortName(from.Address) : "") + ")";

        if (printer.IsConnected)
        {
            NoteJobArrived();
            LogEvent(label + " " + what + CopiesText(copies));
            printJobs.For(printer.PrintQueName).EnqueueAsync(() => PrintOrSaveAsync(printer, label, fetch, copies));
            return;
        }
            
        LogError(label + " is not connected to this PC, so the label was not printed");
    }

    /// <summary>
    /// One copy or fewer adds nothing; three gives " (3 copies)".
    /// </summary>
    static string CopiesText(int copies) => copies <= 1 ? "" : " (" + copies + " copies)";

    /// A failed fetch is retried (a moment of network loss is common); a malformed PDF is not.
    static async Task<bool> PrintOrSaveAsync(Printer target, string label, Func<Task<byte[]>> fetch, int copies)
    {
        // Up to FetchAttempts tries, one right after another: the filter lets tries one to four
        // log a warning and loop, and the fifth failure logs an error and returns false. For
        // example fail, fail, success logs two warnings, then prints.
        byte[]? pdf = null;
        for (var attempt = 1; pdf == null; attempt++)
        {
            try { pdf = await fetch(); }
            catch (Exception ex) when (attempt < FetchAttempts)
            {
                LogWarning(label + " could not fetch the PDF, trying again: " + ex.Message);
            }
            catch (Exception ex) { LogError(label + " could not fetch the PDF: " + ex.Message); return false; }
        }

        try
        {
            // The hotfolder saves under a new GUID name, so saves never overwrite each other;
            // copies and label size play no part.
            if (target.IsPDFHotfolder)
            {
                CallaVia.BusinessLogic.BL.ToolSystem.SavePdfFromBytes(pdf, CallaVia.BusinessLogic.BL.SettingsSystem.PrintServiceSettings.hotfolder_path, Guid.NewGuid() + ".pdf");
                LogEvent(label + " saved to the hotfolder");
                return true;
            }
            // A print failure, such as a PDF the engine cannot read, is caught below, logged once
            // and returns false without fetching again.
            var pages = await PdfPrintEngine.PrintAsync(pdf, target.PrintQueName, target.Media, copies);
            // Each printed page may carry layout warnings, logged one by one.
            foreach (var page in pages)
            foreach (var warning in PrintLayout.Warnings(page))
                LogWarning(label + ": " + warning);
            LogEvent(label + " printed " + pages.Count + (pages.Count == 1 ? " page" : " pages"));
            return true;
        }
        catch (Exception ex) { LogError(label + " could not print: " + ex.Message); return false; }
    }

    const int FetchAttempts = 5;

    // Kept in an atomic ticks field so the update task can read it without touching the window.
    static long lastJobTicks;
    /// <summary>
    /// Read back by the updater through LastJobUtc.
    /// </summary>
    static void NoteJobArrived() => Interlocked.Exchange(ref lastJobTicks, DateTime.UtcNow.Ticks);
    static DateTime? LastJobUtc()
    {
        // Zero means no job has arrived since start, which is reported as null.
        var ticks = Interlocked.Read(in lastJobTicks);
        return ticks == 0 ? null : new DateTime(ticks, DateTimeKind.Utc);
    }

    /// <summary>
    /// Raised by ShowConnections with whether the client as a whole is connected.
    /// </summary>
    public event Action<bool>? ConnectedChanged;

    /// <summary>
    /// Raised whenever the window hides to the tray.
    /// </summary>
    public event Action? HiddenToTray;
    public bool AllowClose { get; set; }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Closing only hides the window unless AllowClose was set, so the client keeps receiving
        // jobs.
        if (!AllowClose)
        {
            e.Cancel = true;
            Hide();
            HiddenToTray?.Invoke();
        }
        base.OnClosing(e);
    }

    protected override void OnStateChanged(EventArgs e)
    {
        base.OnStateChanged(e);
        // Minimising also hides to the tray; the state goes back to Normal so the window reappears
        // unminimised.
        if (WindowState == WindowState.Minimized)
        {
            Hide();
            WindowState = WindowState.Normal;
            HiddenToTray?.Invoke();
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        // Unsubscribes from the static log, which would otherwise keep this window reachable and
        // keep posting entries to it.
        Log.Added -= ShowLogEntry;
        printerWatch.Stop();
        base.OnClosed(e);
    }

    public void ShowFromTray()
    {
        RefreshPrinters(); // printers may have changed while the window was hidden
        Show();
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
        // Switching Topmost on and off brings the window in front without keeping it there.
        Topmost = true;
        Topmost = false;
        Focus();
    }

    void SettingsButton_Click(object sender, RoutedEventArgs e) => Tabs.SelectedItem = SettingsTab;

    void StartupCheckbox_Click(object sender, RoutedEventArgs e) =>
        ClientInstallation.SetStartAtLogon(StartupCheckbox.IsChecked == true);

    void CopyLog_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Copies the whole log with the version and the server list; a clipboard failure is
            // logged instead of thrown.
            Clipboard.SetText(ActivityLog.SupportText(Log.NewestFirst(),
                ClientInstallation.VersionText, string.Join(", ", Servers)));
            CopyStatus.Text = UiText.Current.CopiedForSupport;
        }
        catch (Exception ex) { LogError("Could not copy the log: " + ex.Message); }
    }
}
