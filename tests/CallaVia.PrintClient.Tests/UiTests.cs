/*
 * These tests cover the activity log's cap and order, the support text layout, reconnect delays,
 * the connection summary, share name checks, when the setup guide is needed, and choosing Danish
 * or English text and messages.
 */
using System.Globalization;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient.Tests;

public class UiTests
{
    /// <summary>
    /// Built once and shared by the tests that compare English wording.
    /// </summary>
    static readonly UiText English = new(danish: false);

    [Fact]
    public void ActivityLog_keeps_the_newest_500_newest_first()
    {
        var log = new ActivityLog();
        LogEntry? announced = null;
        log.Added += entry => announced = entry;
        var start = new DateTime(2026, 1, 1, 8, 0, 0);
        // Writing 501 entries a second apart drops entry 0 to keep the cap of 500; Added fires for
        // each, so announced ends on the newest, stamped 500 s after 08:00:00, which is 08:08:20.
        for (var i = 0; i < 501; i++) log.Add(start.AddSeconds(i), LogLevel.Info, "entry " + i);

        var rows = log.NewestFirst();
        Assert.Equal(ActivityLog.MaxEntries, rows.Count);
        Assert.Equal("entry 500", rows[0].Text);
        Assert.Equal("entry 1", rows[^1].Text);
        Assert.Same(rows[0], announced);
        Assert.Equal("08:08:20", rows[0].TimeText);
    }

    [Fact]
    public void SupportText_lists_the_entries_oldest_first_under_version_and_servers()
    {
        var time = new DateTime(2026, 3, 4, 5, 6, 7);
        // Entries go in newest first and come out oldest first, with CRLF line ends and the level
        // padded to a fixed column.
        var text = ActivityLog.SupportText(
            [new(time.AddSeconds(1), LogLevel.Error, "could not print"), new(time, LogLevel.Warning, "retrying")],
            "1.2.3", "https://a.example");

        Assert.Equal("CallaVia Print Client 1.2.3\r\nServer: https://a.example\r\n\r\n"
            + "2026-03-04 05:06:07  WARN   retrying\r\n"
            + "2026-03-04 05:06:08  ERROR  could not print\r\n", text);
    }

    [Fact]
    public void Reconnect_waits_5_10_20_40_then_60_seconds()
    {
        // Attempts 0 and 1 both wait 5 s, the wait then doubles, and from attempt 5, even at 1000,
        // it stays at 60 s.
        Assert.Equal([5, 5, 10, 20, 40, 60, 60],
            new[] { 0, 1, 2, 3, 4, 5, 1000 }.Select(attempt => Reconnect.DelayFor(attempt).TotalSeconds));
    }

    [Fact]
    public void ConnectionSummary_reports_one_server_by_name_many_by_count_and_the_worst_state()
    {
        // No servers means not connected, one is named, several connected are counted, and a mix
        // reports "1 of 3" with the state of the worst one.
        Assert.Equal((ConnectionState.Disconnected, "Not connected"), ConnectionSummary.Describe(English, []));
        Assert.Equal((ConnectionState.Connected, "Connected to https://a.example"),
            ConnectionSummary.Describe(English, [("https://a.example", ConnectionState.Connected)]));
        Assert.Equal((ConnectionState.Connected, "Connected to 2 CallaVia addresses"),
            ConnectionSummary.Describe(English, [("a", ConnectionState.Connected), ("b", ConnectionState.Connected)]));
        Assert.Equal((ConnectionState.Disconnected, "1 of 3 connected"), ConnectionSummary.Describe(English,
            [("a", ConnectionState.Connected), ("b", ConnectionState.Connecting), ("c", ConnectionState.Disconnected)]));
        Assert.Equal(ConnectionState.Reconnecting, ConnectionSummary.Describe(English,
            [("a", ConnectionState.Disconnected), ("b", ConnectionState.Reconnecting)]).State);
    }

    [Fact]
    public void ShareNames_refuses_a_shared_blank_name_or_one_taken_ignoring_case_and_spaces()
    {
        // A blank name is fine if unshared; the check trims, ignores case and skips null entries.
        Assert.Equal(ShareNameProblem.None, ShareNames.Check("", false, ["x"]));
        Assert.Equal(ShareNameProblem.Missing, ShareNames.Check("  ", true, []));
        Assert.Equal(ShareNameProblem.InUse, ShareNames.Check(" zebra ", true, ["Box", null!, "ZEBRA "]));
        Assert.Equal(ShareNameProblem.None, ShareNames.Check("Zebra", true, ["Box"]));
    }

    [Fact]
    public void SetupGuide_is_owed_on_the_first_run_or_while_no_saved_address_is_usable()
    {
        // A first run always needs the guide, as does a null list or one whose entries are only a
        // bare name or blank; one https address is enough.
        Assert.True(SetupGuide.IsNeeded(true, ["print.example"]));
        Assert.True(SetupGuide.IsNeeded(false, null!));
        Assert.True(SetupGuide.IsNeeded(false, ["printserver", ""]));
        Assert.False(SetupGuide.IsNeeded(false, ["printserver", "https://print.example"]));
    }

    [Fact]
    public void Danish_windows_get_danish_words_and_every_other_language_english()
    {
        // A null culture counts as not Danish.
        Assert.True(UiLanguage.IsDanish(new CultureInfo("da-DK")));
        Assert.False(UiLanguage.IsDanish(new CultureInfo("de-DE")));
        Assert.False(UiLanguage.IsDanish(null!));

        var danish = new UiText(danish: true);
        // A refused connection gets fixed text that leaves out the detail, while Other includes
        // it; ShareNameProblem.None gives empty text.
        Assert.Equal("Serveren svarede ikke. Prøv igen om lidt.", danish.Explain(ConnectionFailure.ServerRefused, "refused"));
        Assert.Equal("Could not connect: boom", English.Explain(ConnectionFailure.Other, "boom"));
        Assert.Equal(English.AddressEmpty, English.Explain(AddressProblem.Empty));
        Assert.Equal(English.AddressInvalid, English.Explain(AddressProblem.NotAWebAddress));
        Assert.Equal(danish.NameInUse, danish.Explain(ShareNameProblem.InUse));
        Assert.Equal("", English.Explain(ShareNameProblem.None));
    }
}
