using System.IO.Compression;
using System.Xml.Linq;
using Pelrira.Reports.Maui.Engine.Barcodes;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Printing;
using Pelrira.Reports.Maui.Engine.Rendering;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;
using ZXing;

namespace Pelrira.Tests;

/// <summary>The engine draws designs: PDF, SVG/HTML, preview images, print documents, barcodes.</summary>
public sealed class EngineRenderingTests : IDisposable
{
    private readonly string directory = Directory.CreateTempSubdirectory("pelrira-render-").FullName;

    public void Dispose() => Directory.Delete(directory, true);

    /// <summary>An A5 page with one object of each kind; the rectangle is filled red.</summary>
    private static ReportDocument Design(string text)
    {
        using var bitmap = new SKBitmap(4, 4);
        bitmap.Erase(SKColors.Blue);
        using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return new ReportDocument
        {
            Paper = PaperKind.A5Portrait,
            Objects =
            {
                new ReportObject { Kind = ReportObjectKind.Text, Name = "title", X = 10, Y = 10, Width = 100, Height = 10, Text = text, FontFamily = "DejaVu Sans", FontSizePt = 12, StrokeWidth = 0 },
                new ReportObject { Kind = ReportObjectKind.Line, Name = "rule", X = 10, Y = 25, Width = 120, Height = 0 },
                new ReportObject { Kind = ReportObjectKind.Rectangle, Name = "box", X = 10, Y = 30, Width = 40, Height = 20, FillEnabled = true, FillColor = "Red" },
                new ReportObject { Kind = ReportObjectKind.Ellipse, Name = "ring", X = 60, Y = 30, Width = 40, Height = 20 },
                new ReportObject { Kind = ReportObjectKind.Image, Name = "logo", X = 110, Y = 30, Width = 20, Height = 20, ImageDataBase64 = Convert.ToBase64String(png.ToArray()), StrokeWidth = 0 },
                new ReportObject { Kind = ReportObjectKind.Barcode, Name = "code", X = 10, Y = 60, Width = 60, Height = 20, BarcodeKind = BarcodeKind.Code39, Text = "ABC123" },
                new ReportObject { Kind = ReportObjectKind.ArtText, Name = "art", X = 10, Y = 90, Width = 60, Height = 15, Text = "Art", FontFamily = "DejaVu Sans", FontSizePt = 20 },
            },
        };
    }

    private static string PageText(UglyToad.PdfPig.Content.Page page) => string.Join(" ", page.GetWords().Select(word => word.Text));

    [Fact]
    public void SkiaPdfRenderer_WritesOnePagePerDesignPageWithItsTexts()
    {
        var path = Path.Combine(directory, "two.pdf");
        using (var stream = File.Create(path))
        {
            new SkiaPdfRenderer().Render(new[] { Design("First page"), Design("Second page") }, stream, new PdfRenderOptions());
        }

        using var pdf = PdfDocument.Open(path);
        Assert.Equal(2, pdf.NumberOfPages);
        Assert.Contains("First page", PageText(pdf.GetPage(1)));
        Assert.Contains("Second page", PageText(pdf.GetPage(2)));
        Assert.Equal(419.5, pdf.GetPage(1).Width, 0);
        // No licence is installed, so every page carries the trial mark.
        Assert.All(pdf.GetPages(), page => Assert.Contains("SAMPLE", PageText(page)));
        using var fromBytes = PdfDocument.Open(new SkiaPdfRenderer().Render(new[] { Design("Bytes") }, new PdfRenderOptions()));
        Assert.Contains("Bytes", PageText(fromBytes.GetPage(1)));
    }

    [Fact]
    public void TextDrawer_WrapsLatinWordsAtSpacesAndJapaneseBetweenCharacters()
    {
        float OneEach(string element) => 1f;
        var latin = SkiaFieldRenderer.SplitParagraphs("ab cd ef\nxy", OneEach, 5f);
        Assert.Equal(new[] { "ab cd", "ef", "xy" }, latin.Select(line => string.Concat(line)));
        var japanese = SkiaFieldRenderer.SplitParagraphs("日本語の文章", OneEach, 4f);
        Assert.Equal(new[] { "日本語の", "文章" }, japanese.Select(line => string.Concat(line)));
    }

    [Fact]
    public void SvgReportRenderer_WritesSvgHtmlAndSvgz()
    {
        var renderer = new SvgReportRenderer();
        var svg = XDocument.Parse(renderer.Render(Design("Svg text")));
        var names = svg.Descendants().Select(element => element.Name.LocalName).ToList();
        Assert.Equal("148mm", (string?)svg.Root!.Attribute("width"));
        Assert.Contains("Svg text", svg.Root.Value);
        Assert.Contains("SAMPLE", svg.Root.Value);
        Assert.Contains("ellipse", names);
        // The red box and the Code 39 bars are rectangles.
        Assert.True(names.Count(name => name == "rect") > 20);

        var html = renderer.RenderHtml(new[] { Design("One"), Design("Two") });
        Assert.Equal(2, html.Split("<svg ").Length - 1);

        var svgz = Path.Combine(directory, "page.svgz");
        renderer.SaveSvgz(new[] { Design("Zipped") }, svgz);
        using var reader = new StreamReader(new GZipStream(File.OpenRead(svgz), CompressionMode.Decompress));
        var unpacked = XDocument.Parse(reader.ReadToEnd());
        Assert.Equal((string?)svg.Root.Attribute("viewBox"), (string?)unpacked.Root!.Attribute("viewBox"));
        Assert.Contains("Zipped", unpacked.Root.Value);
    }

    [Fact]
    public void PreviewDocument_DrawsObjectsInPlaceAndAnswersRepeatsFromItsCache()
    {
        var preview = PreviewDocument.FromDesign(Design("Preview"));
        var image = preview.RenderPage(1, 72);
        using var bitmap = SKBitmap.Decode(image.PngBytes);
        Assert.Equal((419, 595), (image.WidthPixels, image.HeightPixels));
        // At 72 dpi one millimetre is 72 / 25.4 pixels: the box centre is (30, 40) mm.
        Assert.Equal(SKColors.Red, bitmap.GetPixel(85, 113));
        Assert.Equal(SKColors.Blue, bitmap.GetPixel(340, 113));
        Assert.Equal(SKColors.White, bitmap.GetPixel(300, 500));

        Assert.Same(image, preview.RenderPage(1, 72));
        var statistics = preview.GetCacheStatistics();
        Assert.Equal((1L, 1L), (statistics.CacheHits, statistics.CacheMisses));
    }

    [Fact]
    public void MauiPrintDocument_SavesThePageRange_AndPlannerSplitsJobsByPage()
    {
        var document = new MauiPrintDocument(new[] { Design("Page one"), Design("Page two"), Design("Page three") });
        var options = new PrintJobOptions { FromPage = 2, ToPage = 3 };
        var path = Path.Combine(directory, "range.pdf");
        document.SavePdf(path, options);

        using var pdf = PdfDocument.Open(path);
        Assert.Equal(2, pdf.NumberOfPages);
        Assert.Contains("Page two", PageText(pdf.GetPage(1)));
        Assert.Contains("Page three", PageText(pdf.GetPage(2)));

        var jobs = PrintJobPlanner.Plan(options, document.PageCount, cutByPage: true);
        Assert.Equal(new[] { (2, 2), (3, 3) }, jobs.Select(job => (job.Options.FromPage, job.Options.ToPage!.Value)));
        Assert.Single(PrintJobPlanner.Plan(options, document.PageCount, cutByPage: false));
    }

    [Theory]
    [InlineData(BarcodeKind.JAN13, "490123456789", "4901234567894")]
    [InlineData(BarcodeKind.JAN8, "4901234", "49012347")]
    [InlineData(BarcodeKind.UPC_A, "01234567890", "012345678905")]
    [InlineData(BarcodeKind.UPC_E, "0123456", "01234565")]
    [InlineData(BarcodeKind.ITF, "12345678", "12345678")]
    [InlineData(BarcodeKind.NW7, "A1234A", "1234")]
    [InlineData(BarcodeKind.Code39, "ABC123", "ABC123")]
    [InlineData(BarcodeKind.Code93, "ABC123", "ABC123")]
    [InlineData(BarcodeKind.Code128, "Abc123", "Abc123")]
    [InlineData(BarcodeKind.UCCEAN128, "(01)04512345678906", "]C10104512345678906")]
    [InlineData(BarcodeKind.GS1_128, "(10)ABC(01)04512345678906", "]C110ABC\u001d0104512345678906")]
    [InlineData(BarcodeKind.Convenience, "9191234500000000000000000000000000000000000", "]C191912345000000000000000000000000000000000008")]
    [InlineData(BarcodeKind.QRCode, "日本語 QR", "日本語 QR")]
    [InlineData(BarcodeKind.Pdf417, "Hello PDF417", "Hello PDF417")]
    [InlineData(BarcodeKind.DataBarOmnidirectional, "0451234567890", "04512345678906")]
    [InlineData(BarcodeKind.DataBarStacked, "0451234567890", "04512345678906")]
    [InlineData(BarcodeKind.DataBarStackedOmnidirectional, "0451234567890", "04512345678906")]
    [InlineData(BarcodeKind.DataBarExpanded, "(01)04512345678906(10)ABC-12", "(01)04512345678906(10)ABC-12")]
    [InlineData(BarcodeKind.DataBarExpandedStacked, "(01)04512345678906(21)abc", "(01)04512345678906(21)abc")]
    public void BarcodeObject_DrawsBarsThatReadBackToItsText(BarcodeKind kind, string text, string expected)
    {
        var square = kind is BarcodeKind.QRCode;
        var design = new ReportDocument { Paper = PaperKind.A5Portrait };
        design.Objects.Add(new ReportObject { Kind = ReportObjectKind.Barcode, Name = "code", X = 10, Y = 20, Width = square ? 30 : 120, Height = 30, BarcodeKind = kind, Text = text, BarcodeTextVisible = false, QrVersion = 0 });
        var image = PreviewDocument.FromDesign(design).RenderPage(1, 300);
        using var bitmap = SKBitmap.Decode(image.PngBytes).Copy(SKColorType.Bgra8888);
        var reader = new BarcodeReaderGeneric { AutoRotate = false };
        reader.Options.TryHarder = true;
        // GS1 data reads back with its symbology identifier and a GS for each inner FNC1.
        reader.Options.AssumeGS1 = kind is BarcodeKind.UCCEAN128 or BarcodeKind.GS1_128 or BarcodeKind.Convenience;
        var result = reader.Decode(new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
        // ZXing reads a Code 128 check character of value 102 as one more FNC1 at the end.
        Assert.Equal(expected, result?.Text.TrimEnd('\u001d'));
    }

    [Fact]
    public void DataBarLimited_EncodesTheStandardSymbol()
    {
        // 79 modules: guards, left character, check character, right character, 5 light modules.
        var modules = DataBarEncoder.Encode(BarcodeKind.DataBarLimited, "(01)04512345678906").Single();
        var bits = string.Concat(modules.Select(dark => dark ? '1' : '0'));
        Assert.Equal("0101011101000011110010100011010101010001101101000111010000101010001001110100000", bits);
        Assert.Throws<ArgumentException>(() => DataBarEncoder.Encode(BarcodeKind.DataBarLimited, "2000000000000"));
    }

    [Fact]
    public void ExportCanonical_WritesOperationsPdfAndPagesWithTheirHashes()
    {
        var design = Design("Canonical");
        design.CoordinateUnit = "";
        var definition = Path.Combine(directory, "design.json");
        File.WriteAllBytes(definition, System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(design, new System.Text.Json.JsonSerializerOptions { IgnoreReadOnlyProperties = true }));
        var report = new Pelrira.Reports.Maui.Engine.Reports.Report();
        report.LoadDefFile(definition);
        foreach (var title in new[] { "Canonical one", "Canonical two" })
        {
            report.PageStart();
            report.Write("title", title);
            report.PageEnd();
        }

        var output = Path.Combine(directory, "canonical");
        Assert.Throws<InvalidOperationException>(() => report.ExportCanonical(output, new CanonicalExportOptions()));
        var result = report.ExportCanonical(output, new CanonicalExportOptions { AllowNativeVectorFallback = true });

        Assert.Equal(2, result.SvgPagePaths.Count);
        Assert.Contains("Canonical two", File.ReadAllText(Path.Combine(output, CanonicalExporter.OperationsFileName)));
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(result.PdfPath))), result.PdfSha256);
        Assert.False(result.IsFrameworkExact);
        using var pdf = PdfDocument.Open(result.PdfPath);
        Assert.Contains("Canonical two", PageText(pdf.GetPage(2)));
    }

    [Fact]
    public void UntrustedImageSource_RefusesAUrlImageWithoutANetworkCall()
    {
        var downloads = 0;
        var page = new ResolvedReportPage { Document = new ReportDocument() };
        page.Document.Objects.Add(new ReportObject { Kind = ReportObjectKind.Image, Name = "remote", ImagePath = "http://images.example/logo.png" });
        var hooks = new ImageUrlHooks { Download = (_, _) => { downloads++; return []; }, ResolveHost = _ => [System.Net.IPAddress.Loopback] };

        UntrustedImageSourcePolicy.ResolveUrlImages(page, new ImageUrlPolicy(false, false, 1024, TimeSpan.FromSeconds(1)), hooks);

        var image = page.Document.Objects.Single();
        Assert.Equal(0, downloads);
        Assert.False(image.Visible);
        Assert.Equal(string.Empty, image.ImagePath);
        Assert.NotEmpty(page.Diagnostics);
    }
}
