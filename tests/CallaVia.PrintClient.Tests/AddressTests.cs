using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using CallaVia.BusinessLogic;
using CallaVia.PrintClient.Ui;
using CallaVia.StubServer;
using Microsoft.AspNetCore.Builder;

namespace CallaVia.PrintClient.Tests;

/// <summary>Runs the stand-in CallaVia server on a free loopback port for the tests that need one.</summary>
public sealed class StubServerFixture : IAsyncLifetime
{
    WebApplication? app;
    public string Url { get; private set; } = "";

    public async Task InitializeAsync()
    {
        app = StubServer.StubServer.Build(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        Url = app.Urls.First();
    }

    public async Task DisposeAsync() => await app!.DisposeAsync();
}

public class AddressTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    [Theory]
    [InlineData(" print.example ", "https://print.example")]
    [InlineData("https://Print.Example:8443/api/printerhub/?x=1", "https://print.example:8443/api")]
    [InlineData("http://127.0.0.1:5080/printerhub", "http://127.0.0.1:5080")]
    [InlineData("localhost:5080", "https://localhost:5080")]
    public void TryNormalize_gives_the_canonical_address(string typed, string expected)
    {
        Assert.True(ServerAddress.TryNormalize(typed, out var url, out var problem));
        Assert.Equal(expected, url);
        Assert.Equal(AddressProblem.None, problem);
    }

    [Theory]
    [InlineData("  ", AddressProblem.Empty)]
    [InlineData("printserver", AddressProblem.NotAWebAddress)]
    [InlineData("print..example", AddressProblem.NotAWebAddress)]
    [InlineData("ftp://print.example", AddressProblem.NotAWebAddress)]
    public void TryNormalize_refuses_what_is_no_address(string typed, AddressProblem expected)
    {
        Assert.False(ServerAddress.TryNormalize(typed, out var url, out var problem));
        Assert.Null(url);
        Assert.Equal(expected, problem);
    }

    [Fact]
    public void ServerList_compares_ignoring_case_and_spaces_and_shortens_to_the_first_label()
    {
        Assert.False(ServerList.CanAdd(["https://a.example"], " HTTPS://A.EXAMPLE "));
        Assert.True(ServerList.CanAdd(["https://a.example"], "https://b.example"));
        Assert.Equal("print", ServerList.ShortName("https://print.shop.example"));
        Assert.Equal("127.0.0.1", ServerList.ShortName("http://127.0.0.1:5080"));
        Assert.Equal("not a url", ServerList.ShortName("not a url"));
    }

    [Fact]
    public void Classify_finds_the_first_known_cause_at_any_depth()
    {
        Assert.Equal(ConnectionFailure.ServerRefused, ConnectionFailures.Classify(new SocketException((int)SocketError.ConnectionRefused)));
        Assert.Equal(ConnectionFailure.ServerNotFound, ConnectionFailures.Classify(
            new HttpRequestException("lookup", new SocketException((int)SocketError.HostNotFound), HttpStatusCode.BadGateway)));
        Assert.Equal(ConnectionFailure.NotACallaViaServer, ConnectionFailures.Classify(
            new HttpRequestException("missing", new SocketException((int)SocketError.ConnectionRefused), HttpStatusCode.NotFound)));
        Assert.Equal(ConnectionFailure.TimedOut, ConnectionFailures.Classify(
            new AggregateException(new Exception("first"), new TaskCanceledException())));
        Assert.Equal(ConnectionFailure.CertificateProblem, ConnectionFailures.Classify(new Exception("outer", new AuthenticationException())));
        Assert.Equal(ConnectionFailure.Other, ConnectionFailures.Classify(new SocketException((int)SocketError.NetworkDown)));
        Assert.Equal(ConnectionFailure.Other, ConnectionFailures.Classify(null!));
    }

    [Fact]
    public async Task The_probe_answers_null_for_a_print_hub_and_a_classified_failure_for_a_closed_port()
    {
        Assert.Null(await ServerProbe.TryReachAsync(server.Url));

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var failure = await ServerProbe.TryReachAsync("http://127.0.0.1:" + closedPort);
        Assert.Equal(ConnectionFailure.ServerRefused, ConnectionFailures.Classify(failure!));
    }

    [Fact]
    public async Task DownloadBytesAsync_returns_the_body_and_throws_on_a_failed_status()
    {
        Assert.Equal("{}"u8.ToArray(), await ToolSystem.DownloadBytesAsync(server.Url + "/printers"));
        await Assert.ThrowsAsync<HttpRequestException>(() => ToolSystem.DownloadBytesAsync(server.Url + "/no-such-page"));
    }
}
