using System.Drawing;
using System.Drawing.Imaging;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.WindowsServer;
using Xunit;

namespace Pelrira.Tests;

// 001: the GDI PDF exporter and its page renderer. The PDF keywords of App.Pdf are hidden texts
// (read as empty), so no PDF can be written (see the README): these tests check what the exporter
// does around the writer (argument checks, cancellation, spooling) and the GDI rasters.
[CollectionDefinition(nameof(WindowsServerTests), DisableParallelization = true)]
public class WindowsServerCollection;

[Collection(nameof(WindowsServerTests))]
public class WindowsServerTests
{
    private static ReportDocument Page(params ReportObject[] objects)
        => new() { Paper = PaperKind.Custom, CustomWidthMm = 60, CustomHeightMm = 40, Objects = objects.ToList() };

    private static ReportObject Box(ReportObjectKind kind, double x = 10, double y = 10, double width = 20, double height = 10)
        => new() { Kind = kind, X = x, Y = y, Width = width, Height = height, FillEnabled = true, FillColor = "Black", StrokeColor = "Black", StrokeWidth = 0.5, TextColor = "Black" };

    private static string RedPng()
    {
        using var bitmap = new Bitmap(8, 8);
        using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.Red);
        using var stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Png);
        return Convert.ToBase64String(stream.ToArray());
    }

    private static Color At(Bitmap bitmap, double xMm, double yMm)
        => bitmap.GetPixel((int)(xMm * bitmap.HorizontalResolution / 25.4), (int)(yMm * bitmap.VerticalResolution / 25.4));

    private static bool IsInk(Color color) => color.A > 128 && color.R < 100 && color.G < 100 && color.B < 100;

    // RenderImagePdf embeds this raster for each page; the PDF around it cannot be written (the
    // writer's dictionary names are hidden texts, see the README), so the raster is checked here.
    [Fact]
    public void The_page_raster_is_drawn_at_the_given_dpi()
    {
        using var raster = new GdiPageRenderer().RenderDocumentFlagged(Page(Box(ReportObjectKind.Rectangle)), 150);

        Assert.Equal((int)Math.Ceiling(60 * 150 / 25.4), raster.Width);
        Assert.True(IsInk(At(raster, 20, 15)));
        Assert.Equal(Color.White.ToArgb(), At(raster, 5, 5).ToArgb());
    }

    [Fact]
    public void SwapPdfImage_removes_its_spool_directory()
    {
        var temp = Directory.CreateTempSubdirectory("pelrira-001-").FullName;
        var created = new List<string>();
        using var watcher = new FileSystemWatcher(temp) { EnableRaisingEvents = true };
        watcher.Created += (_, e) => { lock (created) created.Add(e.FullPath); };
        var previous = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", temp);
        try
        {
            // The page then fails on the hidden PDF names (see the README); the spooler is
            // disposed all the same.
            var image = Box(ReportObjectKind.Image);
            image.ImageDataBase64 = RedPng();
            Record.Exception(() => new WindowsServerPdfExporter { SwapPdfImage = true }.Render([Page(image)], new MemoryStream()));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TMPDIR", previous);
        }

        Assert.True(SpinWait.SpinUntil(() => { lock (created) return created.Count > 0; }, 5000));
        Assert.All(created, path => Assert.False(Path.Exists(path)));
        Assert.Empty(Directory.EnumerateFileSystemEntries(temp));
        Directory.Delete(temp);
    }

    [Fact]
    public void A_cancelled_token_stops_the_render()
    {
        using var stream = new MemoryStream();
        Assert.Throws<OperationCanceledException>(() => new WindowsServerPdfExporter().Render([Page(Box(ReportObjectKind.Rectangle))], stream, null, new CancellationToken(true)));
    }

    [Fact]
    public void An_empty_page_list_is_refused()
        => Assert.Throws<InvalidOperationException>(() => new WindowsServerPdfExporter().Render([], new MemoryStream()));

    public static TheoryData<ReportObjectKind> Kinds => new(ReportObjectKind.Text, ReportObjectKind.Line, ReportObjectKind.Rectangle, ReportObjectKind.Ellipse, ReportObjectKind.Image, ReportObjectKind.Barcode, ReportObjectKind.ArtText);

    [Theory]
    [MemberData(nameof(Kinds))]
    public void RenderObjectBitmap_draws_each_kind(ReportObjectKind kind)
    {
        var item = Box(kind, 0, 0, 20, 10);
        item.FillEnabled = kind is ReportObjectKind.Rectangle or ReportObjectKind.Ellipse;
        // Only shapes and lines keep a stroke, so the ink of the other kinds is their own drawing.
        item.StrokeWidth = kind is ReportObjectKind.Line or ReportObjectKind.Rectangle or ReportObjectKind.Ellipse ? 0.5 : 0;
        item.Text = kind == ReportObjectKind.Barcode ? "12345678" : "WWWW";
        item.FontSizePt = 20;
        item.FontFamily = "DejaVu Sans";
        item.BarcodeKind = BarcodeKind.Code128;
        item.BarcodeTextVisible = false;
        item.ImageDataBase64 = kind == ReportObjectKind.Image ? RedPng() : string.Empty;

        using var bitmap = new GdiPageRenderer().RenderObjectBitmap(item, 150);

        var pixels = Enumerable.Range(0, bitmap.Width).SelectMany(x => Enumerable.Range(0, bitmap.Height).Select(y => bitmap.GetPixel(x, y))).ToList();
        switch (kind)
        {
            case ReportObjectKind.Rectangle or ReportObjectKind.Ellipse:
                Assert.True(IsInk(At(bitmap, 10, 5)));
                Assert.Equal(kind == ReportObjectKind.Ellipse, At(bitmap, 0.3, 0.3).A == 0);
                break;
            case ReportObjectKind.Line:
                Assert.True(At(bitmap, 10, 5).A > 0);
                Assert.Equal(0, At(bitmap, 18, 2).A);
                break;
            case ReportObjectKind.Image:
                Assert.Equal(Color.Red.ToArgb(), At(bitmap, 10, 5).ToArgb());
                break;
            default:
                Assert.Contains(pixels, pixel => pixel.A > 128);
                break;
        }
    }

    [Fact]
    public void RectangleObjectRaster_takes_only_rectangles()
        => Assert.Throws<ArgumentException>(() => RectangleObjectRaster.Render(Box(ReportObjectKind.Ellipse)));
}
