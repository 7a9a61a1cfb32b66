/*
 * Holds one SignalR hub connection to one server address and keeps it connected while it is
 * wanted. StartAsync throws away any old hub and builds a new one with its print-job handlers and
 * Closed hook, then connects. A failed connect, or a later Closed event, runs a retry loop. A
 * generation counter, bumped by every Start and Stop, lets loops left over from an old connection
 * see that they are outdated. Each successful connect registers the shared printers and starts a
 * keep-alive loop.
 */
using Microsoft.AspNetCore.SignalR.Client;
using CallaVia.BusinessLogic;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient;

/// <summary>
/// One conversation with one print server address.
///
/// Keeps reconnecting for as long as the connection is wanted - a server is a computer on the
/// network, and computers get rebooted without asking.
///
/// <see cref="HubConnection.Closed"/> fires when the link drops and starts the reconnect loop.
/// While connected, the Hub is asked "Ping" at a fixed interval; a failed answer is logged.
/// </summary>
public sealed class ServerConnection
{
    /// <summary>How often the Hub is asked.</summary>
    private static readonly TimeSpan AliveInterval = TimeSpan.FromSeconds(5);

    private readonly Func<string, IReadOnlyList<string>> _namesToRegister;
    private readonly PrintJobHandler _onJob;
    private readonly Action<ServerConnection> _onStateChanged;

    private HubConnection? _hub;
    /// <summary>
    /// Set only while Connect runs, so a retry loop and OnClosed overlapping on one hub cannot
    /// start it twice; a second caller just gets false.
    /// </summary>
    private bool _connecting;
    /// <summary>True while this server should be kept connected.</summary>
    private bool _wanted;
    /// <summary>Bumped by Start and Stop, so reconnect loops left behind by an old connection know to stop.</summary>
    private int _generation;
    /// <summary>The hub whose keep-alive loop runs, so each hub has at most one.</summary>
    private HubConnection? _keepAliveHub;
    /// <summary>The last failure reported, so one that repeats is logged once.</summary>
    private string? _lastFailure;

    /// <param name="namesToRegister">Sharing can change while a server is connected, so the names are asked every connect.</param>
    /// <param name="onJob">Called on the thread the Hub invokes us from - marshal before touching UI.</param>
    public ServerConnection(string address, Func<string, IReadOnlyList<string>> namesToRegister,
        PrintJobHandler onJob, Action<ServerConnection> onStateChanged)
    {
        Address = address;
        _namesToRegister = namesToRegister;
        _onJob = onJob;
        _onStateChanged = onStateChanged;
    }

    public string Address { get; }
    public ConnectionState State { get; private set; }
    /// <summary>What the user needs to see once <see cref="State"/> says something was wrong.</summary>
    public string? Detail { get; private set; }

    public async Task StartAsync()
    {
        // The generation is taken before the awaited Disconnect, so any loop from the previous hub
        // already counts as outdated at its next check.
        var generation = Interlocked.Increment(ref _generation);
        await Disconnect();
        _wanted = true;
        _lastFailure = null;
        _hub = new HubConnectionBuilder().WithUrl(Address + "/printerhub").Build();
        _hub.Closed += OnClosed;
        ListenForPrintJobs(_hub);
        // A first failure enters the retry loop under the generation captured above. The task from
        // StartAsync completes only once it is connected or outdated.
        if (!await Connect()) await KeepReconnecting(generation);
    }

    /// <summary>Walks away from the server and throws the connection away.</summary>
    public async Task StopAsync()
    {
        // _wanted goes false before the bump, and IsCurrent needs both, so every pending loop
        // stops at its next check.
        _wanted = false;
        Interlocked.Increment(ref _generation);
        await Disconnect();
    }

    public async Task RegisterPrintersAsync()
    {
        try { await RegisterPrinters(); }
        catch (Exception ex) { MainWindow.LogWarning($"Could not tell {Address} about the shared printers: {ex.Message}"); }
    }

    /// <summary>Tries this server until it answers or <see cref="StopAsync"/> / a new <see cref="StartAsync"/> takes the wheel.</summary>
    private async Task KeepReconnecting(int generation)
    {
        var attempt = 1;
        while (IsCurrent(generation))
        {
            // Waits before every attempt, including the first. Reconnect.DelayFor picks the wait
            // from the attempt number, which rises by one per failure.
            await Task.Delay(Reconnect.DelayFor(attempt));
            if (!IsCurrent(generation)) return;
            if (await Connect()) return;
            attempt++;
        }
    }

    /// <summary>
    /// Both checks are needed: StopAsync clears _wanted, while a newer StartAsync changes the
    /// generation and leaves _wanted true.
    /// </summary>
    private bool IsCurrent(int generation) => _wanted && generation == Volatile.Read(ref _generation);

    /// <summary>The link dropped: logs it, reports reconnecting and tries again until the server answers.</summary>
    private async Task OnClosed(Exception? ex)
    {
        MainWindow.LogWarning($"Connection to {Address} lost{(ex is null ? "" : ": " + ex.Message)}");
        SetState(ConnectionState.Reconnecting);
        // Disconnect unhooks Closed from every discarded hub, so this can only come from the
        // current hub, and it takes the current generation.
        await KeepReconnecting(Volatile.Read(ref _generation));
    }

    /// <summary>Throws the current connection away and reports the state as disconnected.</summary>
    private async Task Disconnect()
    {
        var hub = _hub;
        _hub = null;
        if (hub is not null)
        {
            // Unhooked before disposing so that tearing down this hub cannot reach OnClosed and
            // start a retry loop.
            hub.Closed -= OnClosed;
            await hub.DisposeAsync();
            MainWindow.LogEvent($"Disconnected from {Address}");
        }
        SetState(ConnectionState.Disconnected);
    }

    /// <summary>True only when the Hub answered; false leaves the caller to decide whether to say so.</summary>
    private async Task<bool> Connect()
    {
        var hub = _hub;
        // A missing hub, or a connect already in progress, returns false without logging or
        // changing State.
        if (_connecting || hub is null) return false;
        try
        {
            _connecting = true;
            SetState(ConnectionState.Connecting);
            await hub.StartAsync();
            _lastFailure = null;
            // Runs before the state turns Connected. If sending the names throws, the attempt
            // counts as failed and goes to the catch below.
            await RegisterPrinters();
            _ = KeepAlive(hub);
            MainWindow.LogEvent($"Connected to {Address}");
            SetState(ConnectionState.Connected);
            return true;
        }
        catch (Exception ex)
        {
            // A failure that repeats is logged only once.
            var failure = UiText.Current.Explain(ConnectionFailures.Classify(ex), ex.Message);
            // Compares the explained text, so three refused attempts in a row give one error line.
            // A success resets _lastFailure, so the next failure is logged again.
            if (failure != _lastFailure) MainWindow.LogError($"Could not connect to {Address}: {ex.Message}");
            _lastFailure = failure;
            SetState(ConnectionState.Reconnecting, failure);
            return false;
        }
        finally
        {
            _connecting = false;
        }
    }

    /// <summary>Asks the Hub "are you alive" until this connection is over.</summary>
    private async Task KeepAlive(HubConnection current)
    {
        // Exchange records this hub and returns the one before, so a call made while a loop runs
        // for the same hub returns at once; a new hub starts its own loop.
        if (ReferenceEquals(Interlocked.Exchange(ref _keepAliveHub, current), current)) return;
        try
        {
            // Ends once the hub is replaced or cleared, or has stopped. While it is merely not
            // connected, the ping is skipped and the loop keeps waiting.
            while (ReferenceEquals(_hub, current) && current.State != HubConnectionState.Disconnected)
            {
                try
                {
                    if (current.State == HubConnectionState.Connected)
                    {
                        await current.InvokeAsync<bool>(nameof(IPrintFromServer.Ping));
                    }
                }
                catch (Exception ex)
                {
                    MainWindow.LogWarning($"Keep-alive to {Address} failed: {ex.Message}");
                }
                await Task.Delay(AliveInterval);
            }
        }
        finally
        {
            // Clears only its own hub, so a loop that ends late leaves a newer hub's loop marked.
            Interlocked.CompareExchange(ref _keepAliveHub, null, current);
        }
    }

    private async Task RegisterPrinters()
    {
        var hub = _hub;
        if (hub is null || hub.State != HubConnectionState.Connected) return;
        var names = _namesToRegister(Address);
        await hub.SendAsync(nameof(IPrintFromServer.RegisterPrinters), names);
        MainWindow.LogEvent($"Shared printers registered on {Address}: {(names.Count == 0 ? "none" : string.Join(", ", names))}");
    }

    private void ListenForPrintJobs(HubConnection hub)
    {
        // Every variant hands the job handler the same shape: this connection, the printer, a copy
        // count, a log text and a function that yields the PDF bytes. Bytes that came with the
        // message are wrapped in a completed task, so only URL jobs download, and only when the
        // handler calls the function.
        hub.On<string, byte[], int>(nameof(IPrintFromServer.PrintPdfBytesWithCopies), (printer, bytes, copies) =>
            _onJob(this, printer, copies, "received a PDF", () => Task.FromResult(bytes)));
        hub.On<string, string, int>(nameof(IPrintFromServer.PrintPdfUrlWithCopies), (printer, url, copies) =>
            _onJob(this, printer, copies, $"received {url}", () => ToolSystem.DownloadBytesAsync(url)));

        // The two-argument variants print a single copy.
        hub.On<string, byte[]>(nameof(IPrintFromServer.PrintPdfBytes), (printer, bytes) =>
            _onJob(this, printer, 1, "received a PDF", () => Task.FromResult(bytes)));
        hub.On<string, string>(nameof(IPrintFromServer.PrintPdfUrl), (printer, url) =>
            _onJob(this, printer, 1, $"received {url}", () => ToolSystem.DownloadBytesAsync(url)));
    }

    private void SetState(ConnectionState state, string? detail = null)
    {
        State = state;
        Detail = detail;
        _onStateChanged?.Invoke(this);
    }
}
