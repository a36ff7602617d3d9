using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Reflection;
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

    // The App.Pdf writer is internal; its static helpers are reached by name.
    private static object? AppPdf(string type, string method, params object?[] args)
        => typeof(GdiPageRenderer).Assembly.GetType("App.Pdf." + type)!.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(null, args);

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
    public void An_arc_line_bends_through_its_bulge()
    {
        // From (30, 30) up to (30, 10) with a 5 mm bulge to the left: the short arc through
        // (25, 20), not the long one round the right through (50, 20).
        var line = Box(ReportObjectKind.Line, 30, 30, 0, -20);
        line.LineThickness = 5;

        using var raster = new GdiPageRenderer().RenderDocumentFlagged(Page(line), 150);

        Assert.True(IsInk(At(raster, 25, 20)));
        Assert.Equal(Color.White.ToArgb(), At(raster, 50, 20).ToArgb());
    }

    // Numbers in the page content keep a decimal point in a culture that writes a decimal comma.
    [Fact]
    public void Page_content_numbers_ignore_the_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.DoesNotContain(",", (string)AppPdf("PdfGraphics2D", "FormatNumber", 0.5f)!);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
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

    // The exporter rasterizes art text over its measured bounds: with no text, that is the box
    // itself plus a pixel of slack (0.1 mm at 254 dpi).
    [Theory]
    [InlineData("")]
    [InlineData(null)]
    public void An_art_text_without_text_measures_as_its_box(string? text)
    {
        var item = Box(ReportObjectKind.ArtText);
        item.Text = text!;
        item.FontFamily = "DejaVu Sans";

        var bounds = (RectangleF)AppPdf("ArtTextRenderer", "MeasureBounds", item, 254f)!;

        Assert.Equal(20.2f, bounds.Width, 0.01f);
        Assert.Equal(10.2f, bounds.Height, 0.01f);
    }

    private static ReportObject ElasticText(bool bold, bool fixedFontHeight)
        => new() { Kind = ReportObjectKind.Text, Width = 40, Height = 15, Text = "Elastic text spills WWW", FontFamily = "DejaVu Sans", FontSizePt = 12, FontBold = bold, FixedFontHeight = fixedFontHeight, Elastic = true, TextColor = "Black", StrokeWidth = 0 };

    // The ink of the object drawn at the origin, in millimetres, on a 60 x 20 mm area.
    private static RectangleF InkMm(ReportObject item)
    {
        using var bitmap = new GdiPageRenderer().RenderOriginBitmap(item, 300, new RectangleF(0, 0, 60, 20));
        var ink = Enumerable.Range(0, bitmap.Width).SelectMany(x => Enumerable.Range(0, bitmap.Height).Select(y => new Point(x, y))).Where(p => bitmap.GetPixel(p.X, p.Y).A > 128).ToList();
        return RectangleF.FromLTRB(ink.Min(p => p.X) * 25.4f / 300, ink.Min(p => p.Y) * 25.4f / 300, ink.Max(p => p.X) * 25.4f / 300, ink.Max(p => p.Y) * 25.4f / 300);
    }

    // Elastic text is stretched to its box from a measure taken in its own (here bold) style.
    [Fact]
    public void Elastic_bold_text_is_stretched_to_its_box_not_past_it()
        => Assert.InRange(InkMm(ElasticText(bold: true, fixedFontHeight: false)).Right, 30f, 40.2f);

    // With a fixed font height the text keeps the font's own line height (font.Height is pixels, not points).
    [Fact]
    public void Fixed_font_height_text_keeps_its_font_line_height()
    {
        using var font = new Font("DejaVu Sans", 12);
        Assert.InRange(InkMm(ElasticText(bold: false, fixedFontHeight: true)).Height, 2.5f, font.GetHeight(25.4f));
    }

    // An App.Pdf object made by name, a method of it called, a field of it read.
    private static object NewPdf(string type, params object[] args)
        => Activator.CreateInstance(typeof(GdiPageRenderer).Assembly.GetType("App.Pdf." + type)!, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null)!;

    private static object? Call(object target, string method, params object[] args)
        => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, args.Select(a => a.GetType() == typeof(Bitmap) ? typeof(Image) : a.GetType()).ToArray())!.Invoke(target, args);

    private static byte[] Inflated(object stream)
    {
        using var zlib = new System.IO.Compression.ZLibStream(new MemoryStream(((MemoryStream)stream).ToArray()), System.IO.Compression.CompressionMode.Decompress);
        using var result = new MemoryStream();
        zlib.CopyTo(result);
        return result.ToArray();
    }

    // Image samples: a gray image keeps each of its rows, and an indexed image masks the pixels
    // of its transparent palette entry.
    [Fact]
    public void Image_objects_keep_each_row_and_the_transparent_palette_entry()
    {
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        using var gray = new Bitmap(3, 2);
        for (int x = 0; x < 3; x++) { gray.SetPixel(x, 0, Color.Black); gray.SetPixel(x, 1, Color.White); }
        var grayImage = NewPdf("ImageXObject");
        Call(grayImage, "SetGrayImage", gray);
        Assert.Equal(new byte[] { 0, 0, 0, 255, 255, 255 }, Inflated(grayImage.GetType().GetField("stream_", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(grayImage)!));

        using var indexed = new Bitmap(2, 1, PixelFormat.Format8bppIndexed);
        var palette = indexed.Palette;
        palette.Entries[0] = Color.Black;
        palette.Entries[1] = Color.FromArgb(0, Color.White);
        indexed.Palette = palette;
        var data = indexed.LockBits(new Rectangle(0, 0, 2, 1), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
        System.Runtime.InteropServices.Marshal.Copy(new byte[] { 0, 1 }, 0, data.Scan0, 2);
        indexed.UnlockBits(data);
        var masked = NewPdf("ImageXObject");
        Call(masked, "SetImageWithAlpha", indexed);
        Assert.True((bool)masked.GetType().GetProperty("HasAlphaMask")!.GetValue(masked)!);
        Assert.Equal(new byte[] { 255, 0 }, Inflated(masked.GetType().GetProperty("AlphaMaskStream")!.GetValue(masked)!));
    }

    // A stream made with a path writes an image's bytes into its file.
    [Fact]
    public void A_file_stream_receives_the_image_data()
    {
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        var path = Path.GetTempFileName();
        using var bitmap = new Bitmap(4, 4);
        var image = NewPdf("ImageXObject");
        Call(image, "SetImage", bitmap);
        var pixels = ((MemoryStream)image.GetType().GetField("ImageStream", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(image)!).ToArray();
        var stream = NewPdf("PdfStream", path);
        Call(image, "WriteTo", stream);
        ((Stream)stream).Close();

        var file = File.ReadAllBytes(path);
        File.Delete(path);
        Assert.Contains(Convert.ToHexString(pixels), Convert.ToHexString(file));
    }

    [Fact]
    public void RectangleObjectRaster_takes_only_rectangles()
        => Assert.Throws<ArgumentException>(() => RectangleObjectRaster.Render(Box(ReportObjectKind.Ellipse)));
}
