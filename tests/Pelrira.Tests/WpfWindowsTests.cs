using System.Drawing;
using System.Drawing.Printing;
using System.Text.Json;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.WindowsServer;
using Pelrira.Reports.Wpf.Windows;
using Xunit;

namespace Pelrira.Tests;

// Pelrira.Reports.Wpf.Windows (Pelrira.Reports.Wpf.Windows, net10.0 build): the report factory's PDF backend and
// the designer's print path. No printer is installed here, so pages print into bitmaps.
public class WpfWindowsTests
{
    // The GDI writer's PDF names are hidden texts (see the README): WindowsServerPdfExporter
    // cannot finish a page, so the factory's report must fail exactly where that exporter does.
    [Fact]
    public void Factory_SavesPdfThroughTheWindowsServerExporter()
    {
        // The design store's coordinate-unit keyword is a hidden text (read as empty here), so the
        // design names that same unit.
        var design = new ReportDocument { CoordinateUnit = App.Text.StringTable.Text57() };
        design.Objects.Add(new ReportObject { Kind = ReportObjectKind.Text, Name = "Title", X = 10, Y = 10, Width = 120, Height = 12 });
        var report = WindowsReportFactory.Create(false);
        report.LoadDefFile(JsonSerializer.SerializeToUtf8Bytes(design, new JsonSerializerOptions { IgnoreReadOnlyProperties = true }));
        report.PageStart();
        report.Write("Title", "Hello print");
        report.PageEnd();
        // The engine takes SwapPdfImage only from a backend that spills images, as this one does.
        report.SwapPdfImage = true;

        var saved = Record.Exception(() => report.SavePdf());

        var direct = Record.Exception(() => new WindowsServerPdfExporter { SwapPdfImage = true }.Render(report.ResolvePages().Select(page => page.Document).ToArray(), new MemoryStream()));
        Assert.NotNull(direct);
        Assert.Equal(direct.GetType(), saved?.GetType());
        Assert.Contains(typeof(WindowsServerPdfExporter).FullName!, saved!.StackTrace);
    }

    [Fact]
    public void CreatePrintJobs_PrintsTheRangeWithCopies()
    {
        var pages = new[] { Page(10), Page(80), Page(150) };
        var collated = new BitmapPrintController();
        var options = new WindowsPrintOptions { FromPage = 2, ToPage = 3, Copies = 2, Collate = true, Controller = collated };

        var jobs = new GdiPageRenderer().CreatePrintJobs(pages, "range", options);

        Assert.Single(jobs);
        PrintLoop(jobs[0]);
        Assert.Equal(new[] { 80, 150, 80, 150 }, collated.Pages.Select(MarkedAt));

        var cut = new BitmapPrintController();
        options.Collate = false;
        options.CutByPage = true;
        options.Controller = cut;
        var cutJobs = new GdiPageRenderer().CreatePrintJobs(pages, "cut", options);

        Assert.Equal(2, cutJobs.Count);
        foreach (var job in cutJobs) PrintLoop(job);
        Assert.Equal(new[] { 80, 80, 150, 150 }, cut.Pages.Select(MarkedAt));
    }

    [Fact]
    public void Cancel_StopsAfterTheCurrentPage()
    {
        var device = new BitmapPrintController();
        var controller = new CancellablePrintController(device);
        var started = 0;
        controller.PageStarted += (sender, e) => { if (++started == 1) controller.Cancel(); };
        var options = new WindowsPrintOptions { Controller = controller };
        var job = new GdiPageRenderer().CreatePrintJobs(new[] { Page(10), Page(80), Page(150) }, "cancel", options).Single();

        PrintLoop(job);

        Assert.Equal(2, started);
        Assert.Equal(new[] { 10 }, device.Pages.Select(MarkedAt));
        Assert.True(device.Ended);
    }

    private static readonly int[] MarkPositions = { 10, 80, 150 };

    // An A4 page with one black 40 mm square at x mm.
    private static ReportDocument Page(int x)
    {
        var page = new ReportDocument();
        page.Objects.Add(new ReportObject { Kind = ReportObjectKind.Rectangle, X = x, Y = 10, Width = 40, Height = 40, FillEnabled = true, FillColor = "Black", StrokeColor = "Black" });
        return page;
    }

    // The x (mm) of the square drawn on a printed page, read from the 20 dpi bitmap.
    private static int MarkedAt(Bitmap page) => MarkPositions.Single(x => page.GetPixel((int)((x + 20) * 20 / 25.4), (int)(30 * 20 / 25.4)).GetBrightness() < 0.5f);

    // Stands in for PrintDocument.Print, which off Windows refuses to run without an installed
    // printer: the same sequence of job events and controller calls as the Windows print loop.
    private static void PrintLoop(GdiPrintJob job)
    {
        var document = job.Document;
        var controller = document.PrintController;
        var printArgs = new PrintEventArgs();
        job.OnBeginPrint(document, printArgs);
        controller.OnStartPrint(document, printArgs);
        if (printArgs.Cancel) return;
        var bounds = new Rectangle(0, 0, 827, 1169);
        PrintPageEventArgs pageArgs;
        do
        {
            var starting = new PrintPageEventArgs(null, bounds, bounds, document.DefaultPageSettings);
            var graphics = controller.OnStartPage(document, starting);
            pageArgs = new PrintPageEventArgs(graphics, bounds, bounds, document.DefaultPageSettings) { Cancel = starting.Cancel };
            job.OnPrintPage(document, pageArgs);
            controller.OnEndPage(document, pageArgs);
        } while (!pageArgs.Cancel && pageArgs.HasMorePages);
        controller.OnEndPrint(document, printArgs);
    }

    // A print controller that draws each page into a 20 dpi bitmap, in hundredths of an inch like
    // a printer's Graphics.
    private sealed class BitmapPrintController : PrintController
    {
        private Graphics graphics;
        public List<Bitmap> Pages { get; } = new();
        public bool Ended { get; private set; }

        public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
        {
            var bitmap = new Bitmap(e.PageBounds.Width / 5, e.PageBounds.Height / 5);
            bitmap.SetResolution(20, 20);
            Pages.Add(bitmap);
            graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.White);
            graphics.ScaleTransform(0.2f, 0.2f);
            return graphics;
        }

        public override void OnEndPage(PrintDocument document, PrintPageEventArgs e) => graphics.Dispose();

        public override void OnEndPrint(PrintDocument document, PrintEventArgs e) => Ended = true;
    }
}
