/*
 * Renders a label PDF page by page with Windows.Data.Pdf and prints the images through
 * System.Drawing at their physical size. The render resolution comes from the printer's
 * measurement graphics. Each page's size, scale, rotation and paper come from the plan PrintLayout
 * returns for it. All pages are rendered before any job is spooled. PrintLayout.Jobs groups the
 * plans into one or more print jobs, each page gets its paper in QueryPageSettings, and the paper
 * the driver really used is read back from the device context while the page is drawn.
 */
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Data.Pdf;
using Windows.Storage.Streams;

namespace CallaVia.PrintClient.Printing;

public static class PdfPrintEngine
{
    private const string CustomPaperName = "CallaVia";

    /// <summary>
    /// Renders every page of the PDF and prints it on the named printer.
    /// Returns what was actually printed per page.
    /// </summary>
    public static async Task<IReadOnlyList<PrintedPage>> PrintAsync(byte[] pdf, string printerName, MediaSize? media, int copies)
    {
        var settings = new System.Drawing.Printing.PrinterSettings { PrinterName = printerName };
        if (!settings.IsValid)
        {
            throw new InvalidOperationException($"Printer '{printerName}' is not installed on this computer");
        }

        var printerDpi = PrinterDpi(settings);
        var renderDpi = PrintLayout.RenderDpi(printerDpi);
        // Copies below one are raised to one, so a zero or negative count still prints once.
        return Print(await RenderAsync(pdf, media, renderDpi), settings, Math.Max(copies, 1), renderDpi, printerDpi);
    }

    [System.Runtime.InteropServices.DllImport("gdi32.dll")]
    private static extern int GetDeviceCaps(nint hdc, int index);

    private const int LogPixelsX = 88;
    private const int LogPixelsY = 90;
    private const int PhysicalWidth = 110;
    private const int PhysicalHeight = 111;

    private static int PrinterDpi(System.Drawing.Printing.PrinterSettings settings)
    {
        using var graphics = settings.CreateMeasurementGraphics();
        // The smaller axis wins, so a 600 × 300 dpi driver gives 300.
        return (int)Math.Round(Math.Min(graphics.DpiX, graphics.DpiY));
    }

    private static async Task<List<RenderedPage>> RenderAsync(byte[] pdf, MediaSize? media, int dpi)
    {
        using var stream = new InMemoryRandomAccessStream();
        await stream.WriteAsync(pdf.AsBuffer());
        // Writing leaves the stream positioned at its end, and rewinding lets the loader read from
        // the start.
        stream.Seek(0);
        var document = await PdfDocument.LoadFromStreamAsync(stream);

        var rendered = new List<RenderedPage>();
        for (uint index = 0; index < document.PageCount; index++)
        {
            using var page = document.GetPage(index);
            // The page size comes in DIPs; for example 377.95 DIPs × 0.26458 is about 100 mm.
            var size = MediaSize.FromDips(page.Size.Width, page.Size.Height);
            var plan = PrintLayout.Plan(size, media);
            rendered.Add(new RenderedPage(
                (int)index + 1,
                size,
                plan,
                await RenderPageAsync(page, size, plan.Scale, dpi)));
        }
        return rendered;
    }

    private static async Task<byte[]> RenderPageAsync(PdfPage page, MediaSize size, double scale, int dpi)
    {
        // Pixels are millimetres × scale ÷ 25.4 × dpi, so a 100 mm edge at scale 1 and 300 dpi
        // gives 1181.1, rounded to 1181. Math.Max keeps at least one pixel.
        var destinationWidth = (uint)Math.Max(1.0, Math.Round(size.WidthMm * scale / 25.4 * dpi));
        var destinationHeight = (uint)Math.Max(1.0, Math.Round(size.HeightMm * scale / 25.4 * dpi));

        using var stream = new InMemoryRandomAccessStream();
        await page.RenderToStreamAsync(stream, new PdfPageRenderOptions
        {
            DestinationWidth = destinationWidth,
            DestinationHeight = destinationHeight,
            BackgroundColor = Windows.UI.Color.FromArgb(255, 255, 255, 255),
        });

        // Rendering leaves the position at the end; the copy reads from the start.
        stream.Seek(0);
        using var buffer = new MemoryStream();
        await stream.AsStreamForRead().CopyToAsync(buffer);
        return buffer.ToArray();
    }

    private static System.Drawing.Bitmap Decode(RenderedPage page)
    {
        using var memory = new MemoryStream(page.Png);
        using var decoded = new System.Drawing.Bitmap(memory);
        // The decoded bitmap depends on its stream, so it is copied into one that outlives both
        // usings. The caller disposes the copy.
        var bitmap = new System.Drawing.Bitmap(decoded);
        if (page.Plan.RotateContent)
        {
            // Turned a quarter clockwise, and Draw then sizes it with the swapped dimensions.
            bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
        }
        return bitmap;
    }

    private sealed record RenderedPage(int PageNumber, MediaSize Size, PagePlan Plan, byte[] Png);

    private static IReadOnlyList<PrintedPage> Print(
        List<RenderedPage> pages,
        System.Drawing.Printing.PrinterSettings settings,
        int copies,
        int renderDpi,
        int printerDpi)
    {
        var printed = new List<PrintedPage>();

        var jobs = PrintLayout.Jobs(pages.Select(page => page.Plan).ToList());
        if (jobs.Count == 1)
        {
            // With a single job the driver makes the copies itself, collated.
            PrintJob(pages.GetRange(jobs[0].FirstPage, jobs[0].PageCount), settings, copies, renderDpi, printerDpi, printed);
            return printed;
        }

        // With several jobs the copies are looped here, outside the jobs, so jobs A and B with two
        // copies print A, B, A, B. Only the first pass records printed pages, so each page is
        // reported once.
        for (var copy = 0; copy < copies; copy++)
        {
            foreach (var job in jobs)
            {
                PrintJob(pages.GetRange(job.FirstPage, job.PageCount), settings, 1, renderDpi, printerDpi, copy == 0 ? printed : null);
            }
        }
        return printed;
    }

    private static void PrintJob(
        List<RenderedPage> pages,
        System.Drawing.Printing.PrinterSettings settings,
        int copies,
        int renderDpi,
        int printerDpi,
        List<PrintedPage>? printed)
    {
        using var document = new System.Drawing.Printing.PrintDocument();
        document.DocumentName = CustomPaperName;
        // Cloned so that setting Copies here does not change the settings shared by every job.
        document.PrinterSettings = (System.Drawing.Printing.PrinterSettings)settings.Clone();
        document.PrintController = new System.Drawing.Printing.StandardPrintController();
        // Copies is a short, so larger counts are capped at 32767.
        document.PrinterSettings.Copies = (short)Math.Min(copies, short.MaxValue);
        document.PrinterSettings.Collate = true;
        ApplyPaper(document.DefaultPageSettings, pages[0].Plan.Paper);

        // Both handlers share this index. QueryPageSettings runs before each PrintPage and reads
        // the page about to be drawn, and PrintPage advances the index only after drawing.
        var next = 0;
        document.QueryPageSettings += (_, e) => ApplyPaper(e.PageSettings, pages[next].Plan.Paper);
        document.PrintPage += (_, e) =>
        {
            var page = pages[next];
            Draw(e, page);
            printed?.Add(new PrintedPage(page.PageNumber, page.Size, page.Plan, PaperOf(e), renderDpi, printerDpi));
            next++;
            // Stops after the last page of this job.
            e.HasMorePages = next < pages.Count;
        };

        document.Print();
    }

    private static void ApplyPaper(System.Drawing.Printing.PageSettings pageSettings, MediaSize paper)
    {
        // Always portrait with no margins, because any rotation is already in the bitmap.
        pageSettings.Landscape = false;
        pageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);

        // A matching driver paper is preferred; otherwise a custom size is built, so 100 mm
        // becomes 394 hundredths of an inch.
        pageSettings.PaperSize = DriverPaperFor(pageSettings.PrinterSettings, paper)
            ?? new System.Drawing.Printing.PaperSize(
                CustomPaperName,
                HundredthsOfAnInch(paper.WidthMm),
                HundredthsOfAnInch(paper.HeightMm));
    }

    private static System.Drawing.Printing.PaperSize? DriverPaperFor(System.Drawing.Printing.PrinterSettings settings, MediaSize paper)
    {
        // Driver sizes are in hundredths of an inch. RawKind links the chosen candidate back to
        // the driver's PaperSize, and the first one wins when two share a RawKind.
        var sizes = settings.PaperSizes.Cast<System.Drawing.Printing.PaperSize>().ToList();
        var candidates = sizes.Select(size =>
            new DriverPaper(size.RawKind, new MediaSize(Millimetres(size.Width), Millimetres(size.Height))));
        var chosen = PrintLayout.DriverPaperFor(candidates, paper);
        return chosen is null ? null : sizes.First(size => size.RawKind == chosen.RawKind);
    }

    private static void Draw(System.Drawing.Printing.PrintPageEventArgs e, RenderedPage page)
    {
        var graphics = e.Graphics!;
        // Working in millimetres lets plan offsets and sizes apply directly. Nearest-neighbour
        // sampling keeps pixels rendered at printer resolution from being blended.
        graphics.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

        var bitmapWidth = page.Plan.RotateContent ? page.Size.Turned.WidthMm : page.Size.WidthMm;
        var bitmapHeight = page.Plan.RotateContent ? page.Size.Turned.HeightMm : page.Size.HeightMm;

        // The graphics origin sits at the printable corner, so the hard margins are subtracted: an
        // offset of 0 with a 16.7 hundredths margin gives x ≈ -4.24 mm.
        var x = page.Plan.OffsetXMm - Millimetres(e.PageSettings.HardMarginX);
        var y = page.Plan.OffsetYMm - Millimetres(e.PageSettings.HardMarginY);

        using var bitmap = Decode(page);
        graphics.DrawImage(
            bitmap,
            (float)x,
            (float)y,
            (float)(bitmapWidth * page.Plan.Scale),
            (float)(bitmapHeight * page.Plan.Scale));
    }

    // The paper the driver actually gave the spooler for this page, or null when the driver
    // reports no resolution.
    private static MediaSize? PaperOf(System.Drawing.Printing.PrintPageEventArgs e)
    {
        // Physical size in device pixels ÷ dpi × 25.4, so 1181 pixels at 300 dpi is about 100 mm.
        // The HDC is released in finally before the Graphics is used again.
        var hdc = e.Graphics!.GetHdc();
        try
        {
            var dpiX = GetDeviceCaps(hdc, LogPixelsX);
            var dpiY = GetDeviceCaps(hdc, LogPixelsY);
            if (dpiX <= 0 || dpiY <= 0)
            {
                return null;
            }
            return new MediaSize(
                GetDeviceCaps(hdc, PhysicalWidth) * 25.4 / dpiX,
                GetDeviceCaps(hdc, PhysicalHeight) * 25.4 / dpiY);
        }
        finally
        {
            e.Graphics.ReleaseHdc(hdc);
        }
    }

    // System.Drawing measures the custom paper in hundredths of an inch.
    private static double Millimetres(double hundredthsOfAnInch) =>
        hundredthsOfAnInch * 0.254;

    /// <summary>
    /// Rounds to the nearest hundredth of an inch, so a size can be off by up to 0.127 mm.
    /// </summary>
    private static int HundredthsOfAnInch(double millimetres) =>
        (int)Math.Round(millimetres / 0.254);
}
