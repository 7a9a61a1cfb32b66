/*
 * Stand-in for the CallaVia print server, which cannot be had here: a plain ASP.NET Core program
 * that lets the client's code run against a real SignalR hub. It is not the real server.
 *
 * - /printerhub: Ping answers true; RegisterPrinters keeps the names a connection registered (a
 *   new call replaces them, a disconnect forgets them) and logs them.
 * - GET /printers: the names registered, per connection.
 * - POST /print?printer=NAME[&copies=N] with a PDF as the body: sends PrintPdfBytesWithCopies, or
 *   PrintPdfBytes without copies, to each connection that registered NAME (ignoring case); 404
 *   when none has.
 * - POST /print-url?printer=NAME&url=URL[&copies=N]: the same with PrintPdfUrl(WithCopies).
 *
 * It listens where --urls says, for example --urls http://127.0.0.1:5080.
 */
using System.Collections.Concurrent;
using CallaVia.BusinessLogic;
using Microsoft.AspNetCore.SignalR;

namespace CallaVia.StubServer;

public static class StubServer
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR(options => options.MaximumReceiveMessageSize = null);
        builder.Services.AddSingleton<Registrations>();
        var app = builder.Build();

        app.MapHub<PrinterHub>("/printerhub");
        app.MapGet("/printers", (Registrations registrations) => registrations.Names);
        app.MapPost("/print", async (HttpRequest request, string printer, int? copies, Registrations registrations, IHubContext<PrinterHub> hub) =>
        {
            using var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            var pdf = body.ToArray();
            return await Send(registrations, hub, printer, clients => copies is { } count
                ? clients.SendAsync(nameof(IPrintFromServer.PrintPdfBytesWithCopies), printer, pdf, count)
                : clients.SendAsync(nameof(IPrintFromServer.PrintPdfBytes), printer, pdf));
        });
        app.MapPost("/print-url", (string printer, string url, int? copies, Registrations registrations, IHubContext<PrinterHub> hub) =>
            Send(registrations, hub, printer, clients => copies is { } count
                ? clients.SendAsync(nameof(IPrintFromServer.PrintPdfUrlWithCopies), printer, url, count)
                : clients.SendAsync(nameof(IPrintFromServer.PrintPdfUrl), printer, url)));
        return app;
    }

    /// <summary>Sends the job to every connection that registered the printer, or answers 404.</summary>
    static async Task<IResult> Send(Registrations registrations, IHubContext<PrinterHub> hub, string printer, Func<IClientProxy, Task> send)
    {
        var connections = registrations.Names
            .Where(entry => entry.Value.Any(name => string.Equals(name.Trim(), printer.Trim(), StringComparison.OrdinalIgnoreCase)))
            .Select(entry => entry.Key)
            .ToList();
        if (connections.Count == 0)
            return Results.NotFound($"No client has registered a printer named {printer}");
        await send(hub.Clients.Clients(connections));
        return Results.Ok(new { sentTo = connections.Count });
    }
}

/// <summary>The printer names each connection registered, by connection id.</summary>
public sealed class Registrations
{
    public ConcurrentDictionary<string, string[]> Names { get; } = new();
}

public sealed class PrinterHub(Registrations registrations, ILogger<PrinterHub> log) : Hub
{
    public bool Ping() => true;

    public void RegisterPrinters(string[] printerNames)
    {
        registrations.Names[Context.ConnectionId] = printerNames;
        log.LogInformation("{Connection} registered: {Names}", Context.ConnectionId, string.Join(", ", printerNames));
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        registrations.Names.TryRemove(Context.ConnectionId, out _);
        return base.OnDisconnectedAsync(exception);
    }
}
