/*
 * Plans how each PDF page lands on the paper: with no label size the page prints on paper of its
 * own size; with one it is turned to the label's orientation, shrunk to fit when it is too large
 * (never enlarged) and centred. Pages on the same paper are grouped into one print job, a driver
 * paper is matched to the size wanted, and what came out other than planned is put into words.
 * Sizes count as the same within MediaSize.SquareToleranceMm.
 */
using System.Globalization;

namespace CallaVia.PrintClient.Printing;

/// <summary>
/// How one page is printed: the paper asked for, portrait as the stock is loaded; the scale; whether
/// the page bitmap is turned a quarter clockwise; and where its top left corner sits on the paper.
/// </summary>
public sealed record PagePlan(MediaSize Paper, double Scale, bool RotateContent, double OffsetXMm, double OffsetYMm);

/// <summary>A paper size the driver offers, with the RawKind that finds it again.</summary>
public sealed record DriverPaper(int RawKind, MediaSize Size);

/// <summary>A page as it was printed; Paper is what the driver really used, null when unknown.</summary>
public sealed record PrintedPage(int PageNumber, MediaSize Size, PagePlan Plan, MediaSize? Paper, int RenderDpi, int PrinterDpi);

/// <summary>Consecutive pages, by 0-based index, that print as one job.</summary>
public sealed record PageRange(int FirstPage, int PageCount);

public static class PrintLayout
{
    private const int LowestRenderDpi = 150;
    private const int HighestRenderDpi = 600;

    /// <summary>The printer's own resolution, kept between 150 and 600 dpi.</summary>
    public static int RenderDpi(int printerDpi) => Math.Clamp(printerDpi, LowestRenderDpi, HighestRenderDpi);

    public static PagePlan Plan(MediaSize page, MediaSize? media)
    {
        // No label size: each PDF in its own size.
        if (media is not { } label)
            return new PagePlan(page, 1, false, 0, 0);

        // A near-square page or label is neither portrait nor landscape, so it is never turned.
        var rotate = (page.IsLandscape && label.IsPortrait) || (page.IsPortrait && label.IsLandscape);
        var content = rotate ? page.Turned : page;
        var tooLarge = content.WidthMm - label.WidthMm > MediaSize.SquareToleranceMm
            || content.HeightMm - label.HeightMm > MediaSize.SquareToleranceMm;
        var scale = tooLarge ? Math.Min(label.WidthMm / content.WidthMm, label.HeightMm / content.HeightMm) : 1;
        return new PagePlan(label, scale, rotate,
            (label.WidthMm - content.WidthMm * scale) / 2,
            (label.HeightMm - content.HeightMm * scale) / 2);
    }

    /// <summary>A change of paper from one page to the next starts a new job.</summary>
    public static IReadOnlyList<PageRange> Jobs(IReadOnlyList<PagePlan> plans)
    {
        var jobs = new List<PageRange>();
        var first = 0;
        for (var i = 1; i <= plans.Count; i++)
        {
            if (i < plans.Count && Same(plans[i].Paper, plans[i - 1].Paper)) continue;
            jobs.Add(new PageRange(first, i - first));
            first = i;
        }
        return jobs;
    }

    /// <summary>The first driver paper the size wanted, or null when the driver has none.</summary>
    public static DriverPaper? DriverPaperFor(IEnumerable<DriverPaper> candidates, MediaSize paper) =>
        candidates.FirstOrDefault(candidate => Same(candidate.Size, paper));

    /// <summary>One line for each way the page came out other than planned; none when as planned.</summary>
    public static IEnumerable<string> Warnings(PrintedPage page)
    {
        var plan = page.Plan;
        if (page.Paper is { } used && !Same(used, plan.Paper))
            yield return $"page {page.PageNumber} was printed on {used} paper instead of {plan.Paper}";
        if (plan.Scale < 1)
            yield return string.Create(CultureInfo.InvariantCulture,
                $"page {page.PageNumber} ({page.Size}) was shrunk to {Math.Round(plan.Scale * 100)} % to fit the {plan.Paper} label");
        if (page.RenderDpi < page.PrinterDpi)
            yield return $"page {page.PageNumber} was rendered at {page.RenderDpi} dpi, below the printer's {page.PrinterDpi} dpi";
    }

    private static bool Same(MediaSize a, MediaSize b) =>
        Math.Abs(a.WidthMm - b.WidthMm) <= MediaSize.SquareToleranceMm
        && Math.Abs(a.HeightMm - b.HeightMm) <= MediaSize.SquareToleranceMm;
}
