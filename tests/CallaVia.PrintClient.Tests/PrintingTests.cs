/*
 * These tests pin down how a label size is read from and shown in two text fields, and how a page
 * is planned onto a label: turned to match orientation, shrunk in proportion but never enlarged,
 * and centred. They also cover how planned pages are cut into print jobs, which driver paper is
 * picked, the render resolution, and the warnings for each printed page. Label, a 100 by 150 mm
 * portrait size, is the shared target in most cases.
 */
using CallaVia.PrintClient.Printing;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient.Tests;

public class PrintingTests
{
    static readonly MediaSize Label = new(100, 150);

    [Fact]
    public void TryParse_reads_both_fields_or_none()
    {
        // Two blank fields are a valid answer meaning no size: the call succeeds and yields null.
        Assert.True(MediaSetting.TryParse("", "  ", out var none, out _));
        Assert.Null(none);

        // Surrounding spaces are ignored and a comma works as the decimal mark, so " 101,6 " reads
        // as 101.6.
        Assert.True(MediaSetting.TryParse(" 101,6 ", "152.4", out var size, out var error));
        Assert.Equal(new MediaSize(101.6, 152.4), size);
        Assert.Null(error);

        // Filling just one field fails, with no size and an error text.
        Assert.False(MediaSetting.TryParse("100", "", out var half, out error));
        Assert.Null(half);
        Assert.NotNull(error);
        // Widths of 9 and 1000.1 are refused, so sizes are held to a range, and "1,000" never
        // reads as one thousand.
        Assert.False(MediaSetting.TryParse("9", "100", out _, out _));
        Assert.False(MediaSetting.TryParse("100", "1000.1", out _, out _));
        Assert.False(MediaSetting.TryParse("1,000", "100", out _, out _));
        Assert.False(MediaSetting.TryParse("wide", "100", out _, out _));
    }

    [Fact]
    public void Format_shows_a_size_the_way_TryParse_reads_it_and_every_preset_fits()
    {
        // Null formats as two empty strings, the exact input TryParse accepts as no size.
        Assert.Equal(["", ""], MediaSetting.Format(null));
        Assert.Equal(["101.6", "152.4"], MediaSetting.Format(new MediaSize(101.6, 152.4)));

        // Each preset must survive Format then TryParse unchanged; the preset name labels any
        // failure.
        foreach (var preset in LabelPresets.All)
        {
            var text = MediaSetting.Format(preset.Size);
            Assert.True(MediaSetting.TryParse(text[0], text[1], out var back, out _), preset.Name);
            Assert.Equal(preset.Size, back);
        }
    }

    [Fact]
    public void Without_a_label_size_each_page_prints_in_its_own_size()
    {
        var page = new MediaSize(210, 297);
        // With no label size the page keeps its own size, scale 1, no turn and no offset.
        Assert.Equal(new PagePlan(page, 1, false, 0, 0), PrintLayout.Plan(page, null));
    }

    [Fact]
    public void A_page_is_turned_to_the_labels_orientation_but_a_square_one_never()
    {
        // A 150 by 100 page is turned onto the portrait label and then fits at scale 1.
        Assert.Equal(new PagePlan(Label, 1, true, 0, 0), PrintLayout.Plan(new MediaSize(150, 100), Label));
        Assert.Equal(new PagePlan(Label, 1, false, 0, 0), PrintLayout.Plan(Label, Label));

        // A 100 by 100.5 page counts as square, so neither case turns; the second shrinks by
        // min(100/150, 100.5/100) = 0.667.
        var square = PrintLayout.Plan(new MediaSize(100, 100.5), new MediaSize(150, 100));
        Assert.False(square.RotateContent);
        var onSquare = PrintLayout.Plan(new MediaSize(150, 100), new MediaSize(100, 100.5));
        Assert.False(onSquare.RotateContent);
        Assert.Equal(100.0 / 150, onSquare.Scale, 6);
    }

    [Fact]
    public void A_larger_page_is_shrunk_in_proportion_and_centred_and_a_smaller_one_never_enlarged()
    {
        // For A4 the width ratio 100/210 ≈ 0.476 is below 150/297 ≈ 0.505, so width limits: X
        // offset 0, Y offset (150 − 141.43)/2 ≈ 4.29 mm.
        var a4 = PrintLayout.Plan(new MediaSize(210, 297), Label);
        Assert.Equal(100.0 / 210, a4.Scale, 6);
        Assert.Equal(0, a4.OffsetXMm, 6);
        Assert.Equal((150 - 297 * 100.0 / 210) / 2, a4.OffsetYMm, 6);

        // A 50 by 60 page stays at scale 1 and is centred: (100 − 50)/2 = 25 and (150 − 60)/2 =
        // 45.
        var small = PrintLayout.Plan(new MediaSize(50, 60), Label);
        Assert.Equal(new PagePlan(Label, 1, false, 25, 45), small);

        // Slightly oversize pages stay unscaled within a tolerance and overhang evenly: (100 −
        // 100.8)/2 = −0.4.
        var withinTolerance = PrintLayout.Plan(new MediaSize(100.8, 150.8), Label);
        Assert.Equal(1, withinTolerance.Scale);
        Assert.Equal(-0.4, withinTolerance.OffsetXMm, 6);
    }

    [Fact]
    public void Jobs_start_anew_where_the_paper_changes()
    {
        PagePlan On(double width, double height) => new(new MediaSize(width, height), 1, false, 0, 0);

        // PageRange is start and count: 100 and 100.5 share a job, 100 by 50 starts one, and
        // returning to 100 by 150 starts another rather than joining the first.
        var jobs = PrintLayout.Jobs([On(100, 150), On(100.5, 150), On(100, 50), On(100, 150)]);

        Assert.Equal([new PageRange(0, 2), new PageRange(2, 1), new PageRange(3, 1)], jobs);
        Assert.Empty(PrintLayout.Jobs([]));
    }

    [Fact]
    public void DriverPaperFor_takes_the_first_paper_within_tolerance_each_way()
    {
        // The 100.6 by 149.5 entry lies within tolerance and comes before the exact match, so it
        // wins; the turned label matches nothing, so orientation counts.
        DriverPaper[] driver = [new(9, new MediaSize(210, 297)), new(256, new MediaSize(100.6, 149.5)), new(257, Label)];

        Assert.Equal(256, PrintLayout.DriverPaperFor(driver, Label)?.RawKind);
        Assert.Null(PrintLayout.DriverPaperFor(driver, Label.Turned));
    }

    [Fact]
    public void RenderDpi_follows_the_printer_within_150_to_600()
    {
        // The printer resolution is clamped: 72 rises to 150, 203 is kept, 2400 falls to 600.
        Assert.Equal(150, PrintLayout.RenderDpi(72));
        Assert.Equal(203, PrintLayout.RenderDpi(203));
        Assert.Equal(600, PrintLayout.RenderDpi(2400));
    }

    [Fact]
    public void Warnings_name_the_page_for_other_paper_shrinking_and_low_resolution()
    {
        // Paper within tolerance of the plan, or no paper known, gives no warnings.
        var asPlanned = new PrintedPage(1, Label, PrintLayout.Plan(Label, Label), new MediaSize(100.5, 150), 300, 300);
        Assert.Empty(PrintLayout.Warnings(asPlanned));
        Assert.Empty(PrintLayout.Warnings(asPlanned with { Paper = null }));

        // An A4 page on A4 paper yields three warnings, each naming page 2; the second gives the
        // shrink 100/210 ≈ 0.476 as 48 %.
        var page = new PrintedPage(2, new MediaSize(210, 297), PrintLayout.Plan(new MediaSize(210, 297), Label), new MediaSize(210, 297), 600, 1200);
        var warnings = PrintLayout.Warnings(page).ToList();

        Assert.Equal(3, warnings.Count);
        Assert.All(warnings, warning => Assert.Contains("page 2", warning));
        Assert.Contains("48 %", warnings[1]);
    }
}
