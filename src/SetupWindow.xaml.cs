/*
 * Runs a three-step guide whose current step is held in _step and decides which panel ShowStep
 * shows. Step one normalizes and probes the address, adds it through MainWindow and builds the
 * printer rows. Step two validates share names and writes every row's choice for that server. Step
 * three sets start at logon and closes. _server and _serverAddedByGuide remember what step one
 * added, so a later change of address can undo it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CallaVia.BusinessLogic;
using CallaVia.PrintClient.Installation;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient;

/// <summary>
/// Three questions for a person who has just run the installer: where the print server is,
/// which printers to share, and whether to start at logon.
///
/// The server is added as soon as the address answers the check and <c>Next</c> is pressed.
/// The printer choices are written when the printer step is confirmed; starting at logon is
/// set on the last step.
/// </summary>
public partial class SetupWindow : Window
{
    private readonly MainWindow _main;
    private string _server;
    private bool _serverAddedByGuide;
    private List<SetupPrinterRow> _rows = new();
    private int _step = 1;

    public SetupWindow(MainWindow main)
    {
        InitializeComponent();
        _main = main;
        AddressBox.Text = BL.SettingsSystem.PrintServiceSettings.servers.FirstOrDefault(s => ServerAddress.TryNormalize(s, out _, out _)) ?? "";
        StartAtLogonBox.IsChecked = true;
        ShowStep(1);
        Loaded += (_, _) => AddressBox.Focus();
    }

    private void ShowStep(int step)
    {
        _step = step;
        ServerStep.Visibility = step == 1 ? Visibility.Visible : Visibility.Collapsed;
        PrintersStep.Visibility = step == 2 ? Visibility.Visible : Visibility.Collapsed;
        FinishStep.Visibility = step == 3 ? Visibility.Visible : Visibility.Collapsed;
        BackButton.Visibility = step > 1 ? Visibility.Visible : Visibility.Collapsed;
        NextButton.Content = step == 3 ? UiText.Current.Finish : UiText.Current.Next;
        StepServerLabel.FontWeight = step == 1 ? FontWeights.SemiBold : FontWeights.Normal;
        StepPrintersLabel.FontWeight = step == 2 ? FontWeights.SemiBold : FontWeights.Normal;
        StepFinishLabel.FontWeight = step == 3 ? FontWeights.SemiBold : FontWeights.Normal;
        // With no rows at all, All is true, so the warning also shows when no printer exists.
        NoPrinterWarning.Visibility = step == 3 && _rows.All(r => !r.Shared) ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void Next_Click(object sender, RoutedEventArgs e)
    {
        switch (_step)
        {
            case 1: await CheckAddressAndContinue(); break;
            case 2: SavePrintersAndContinue(); break;
            // Only step three reaches here. The logon setting is applied only on Finish, so
            // leaving through Skip leaves it unchanged.
            default:
                ClientInstallation.SetStartAtLogon(StartAtLogonBox.IsChecked == true);
                MainWindow.LogEvent("Setup guide finished");
                Close();
                break;
        }
    }

    /// <summary>
    /// Adds the server once the address is shown to be a running print server, then moves on to
    /// the printer step.
    /// </summary>
    private async Task CheckAddressAndContinue()
    {
        var text = UiText.Current;
        if (!ServerAddress.TryNormalize(AddressBox.Text, out var url, out var problem))
        {
            ShowServerMessage(text.Explain(problem), isError: true);
            return;
        }

        AddressBox.Text = url;
        ShowServerMessage(text.Checking);
        NextButton.IsEnabled = false;
        var failure = await ServerProbe.TryReachAsync(url);
        NextButton.IsEnabled = true;

        if (failure is not null)
        {
            ShowServerMessage(text.Explain(ConnectionFailures.Classify(failure), failure.Message), isError: true);
            MainWindow.LogError($"Setup guide could not reach {url}: {failure.Message}");
            return;
        }

        // Going back and forth must not leave a trail of half-added servers behind. The previous
        // address is only removed when it really was added here - a server signed up before
        // the guide ever ran is not the guide's to take away.
        if (_serverAddedByGuide && !ServerList.Same(_server, url))
        {
            await _main.RemoveServer(_server);
        }

        if (!ServerList.Same(_server, url))
        {
            // Read before AddServer, so it is true only when the address was not yet saved.
            // Entering a new A sets it, so switching to B later removes A. An A saved before the
            // guide ran gives false and stays.
            _serverAddedByGuide = ServerList.CanAdd(BL.SettingsSystem.PrintServiceSettings.servers, url);
            _main.AddServer(url);
            _server = url;
        }

        // Rows are rebuilt on every pass through step one, so edits on step two that were never
        // confirmed are dropped.
        ShowPrinters();
        ShowServerMessage("");
        ShowStep(2);
    }

    private void ShowPrinters()
    {
        // Non-hotfolder printers come first, since false sorts before true, then connected before
        // disconnected, then by queue name. Each row starts from the printer's existing share for
        // _server, or unshared with no name.
        _rows = _main.Printers.Values
            .OrderBy(p => p.IsPDFHotfolder)
            .ThenByDescending(p => p.IsConnected)
            .ThenBy(p => p.PrintQueName)
            .Select(p => new SetupPrinterRow
            {
                Printer = p,
                Shared = p.ShareOn(_server)?.Shared ?? false,
                ShareName = p.ShareOn(_server)?.ShareName,
            })
            .ToList();
        PrinterRows.ItemsSource = _rows;
    }

    private void ShowServerMessage(string message, bool isError = false)
    {
        ServerMessage.Text = message;
        ServerMessage.SetResourceReference(TextBlock.ForegroundProperty,
            isError ? "SystemFillColorCriticalBrush" : "TextFillColorSecondaryBrush");
    }

    private void SavePrintersAndContinue()
    {
        var shared = _rows.Where(r => r.Shared).ToList();
        for (var i = 0; i < shared.Count; i++)
        {
            // Every shared row is checked against the names of all other shared rows.
            var others = shared.Where((_, other) => other != i).Select(r => r.ShareName);
            // Each shared row's name is checked against every other shared row's name, skipping
            // its own index: with X, Y and Z shared, Y is checked against the names of X and Z.
            var problem = ShareNames.Check(shared[i].ShareName, shared: true, others);
            if (problem != ShareNameProblem.None)
            {
                PrintersMessage.Text = $"{shared[i].PrinterName}: {UiText.Current.Explain(problem)}";
                return;
            }
        }

        foreach (var row in _rows)
        {
            // Unshared rows are written too, so unticking a printer clears its share on this
            // server.
            row.Printer.SetShare(_server, row.Shared, row.ShareName);
        }
        _main.SaveChanges();
        _ = _main.RegisterPrintersAsync();
        PrintersMessage.Text = "";
        ShowStep(3);
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        if (_step > 1) ShowStep(_step - 1);
    }

    /// <summary>
    /// Closes without undoing anything, so a server added on step one and printer choices confirmed
    /// on step two stay.
    /// </summary>
    private void Skip_Click(object sender, RoutedEventArgs e) => Close();

    private void AddressBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter is handled here because the Next button is not a default button. The IsEnabled
        // check stops Enter from starting a second probe while one runs.
        if (e.Key == Key.Enter && NextButton.IsEnabled) Next_Click(sender, e);
    }
}
