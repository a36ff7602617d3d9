/*
 * Tests the report engine from three sides. EngineModelTests builds a small in-memory design and
 * print data and runs them through the JSON design store, PrintDataStore's load, validate, resolve
 * and save steps, the file inspectors and the image URL policy. EngineRenderingTests renders
 * designs to PDF, SVG, HTML, SVGZ and preview PNGs and reads the output back with PdfPig,
 * XDocument, Skia pixels or ZXing. EngineApiTests drives the Report facade in its required order,
 * LoadDefFile, then PageStart, Write and PageEnd per page, before saving, and covers the designer
 * helpers; each class owns a temporary folder that Dispose deletes.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using Pelrira.Reports.Maui.Engine.Barcodes;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.Reports.Maui.Engine.Licensing;
using Pelrira.Reports.Maui.Engine.Printing;
using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.Maui.Engine.Reports;
using Pelrira.Reports.Maui.Engine.Services;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;
using ZXing;

namespace Pelrira.Tests;

/// <summary>
/// The engine's document model and file formats. The engine's texts are not shipped
/// (every hidden text reads empty), so the designs here name their coordinate unit through the
/// engine's own millimetre-unit accessor, and the jobs that need hidden XML or JSON names are
/// tested only where they do not need them.
/// </summary>
public sealed class EngineModelTests : IDisposable
{
    /// <summary>
    /// One folder per test instance; everything written here is removed when Dispose runs.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("engine-model-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// Each call builds a fresh document, so a test may change its copy freely. The repeated row
    /// has RepeatCount 3 and RepeatIntervalY 6, so its cells sit at Y 80, 86 and 92.
    /// </summary>
    private static ReportDocument Design()
    {
        var document = new ReportDocument { Title = "Invoice", CoordinateUnit = App.Text.StringTable.Text57() };
        document.Objects.Add(new ReportObject { Kind = ReportObjectKind.Text, Name = "title", X = 10, Y = 12.5, Width = 80, Height = 9, Text = "Invoice 42" });
        document.Objects.Add(new ReportObject { Kind = ReportObjectKind.Line, Name = "rule", X = 10, Y = 25, Width = 180, Height = 0 });
        document.Objects.Add(new ReportObject { Kind = ReportObjectKind.Rectangle, Name = "box", X = 10, Y = 30, Width = 90, Height = 40 });
        document.Objects.Add(new ReportObject { Kind = ReportObjectKind.Barcode, Name = "code", X = 110, Y = 30, Width = 60, Height = 15, Text = "4912345678904", BarcodeKind = BarcodeKind.JAN13 });
        document.Objects.Add(new ReportObject { Kind = ReportObjectKind.Text, Name = "row", X = 10, Y = 80, Width = 60, Height = 5, RepeatCount = 3, RepeatIntervalY = 6 });
        return document;
    }

    /// <summary>
    /// Wraps the values in one page with Index 1 over a fresh design; tests that need a broken or
    /// extended page change the result afterwards.
    /// </summary>
    private static PrintDataDocument Data(params PrintDataValue[] values)
    {
        var data = new PrintDataDocument { Definition = Design() };
        var page = new PrintDataPage { Index = 1 };
        page.Values.AddRange(values);
        data.Pages.Add(page);
        return data;
    }

    /// <summary>
    /// Disposing the ZLibStream writes its final block and checksum into output; leaveOpen keeps
    /// output open for ToArray.
    /// </summary>
    private static byte[] Zlib(byte[] payload)
    {
        using var output = new MemoryStream();
        using (var zlib = new ZLibStream(output, CompressionLevel.Optimal, true))
            zlib.Write(payload);
        return output.ToArray();
    }

    [Fact]
    public async Task JsonDesignSavedAndLoadedAgainKeepsObjects()
    {
        var path = Path.Combine(folder, "invoice.json");
        var design = Design();
        // The design is saved to a file and read back both asynchronously from the path and
        // synchronously from a stream of the same bytes.
        await JsonDesignStore.SaveAsync(design, path);

        var loaded = await JsonDesignStore.LoadAsync(path);
        var fromStream = JsonDesignStore.Load(new MemoryStream(File.ReadAllBytes(path)));

        Assert.Equal(design.Title, loaded.Title);
        Assert.Equal(
            design.Objects.Select(o => (o.Kind, o.Name, o.X, o.Y, o.Width, o.Height, o.Text, o.BarcodeKind, o.RepeatCount)),
            loaded.Objects.Select(o => (o.Kind, o.Name, o.X, o.Y, o.Width, o.Height, o.Text, o.BarcodeKind, o.RepeatCount)));
        Assert.Equal(loaded.Objects.Select(o => o.Name), fromStream.Objects.Select(o => o.Name));
    }

    [Fact]
    public void MalformedOrNewerJsonDesignIsRefused()
    {
        Assert.Throws<InvalidDataException>(() => JsonDesignStore.Load(Encoding.UTF8.GetBytes("{ \"Version\": ")));
        // The replacement assumes the serialized design holds the version 13.2.0; turning it into
        // 14.0 makes a design newer than the loader accepts.
        var newer = JsonSerializer.Serialize(Design()).Replace("\"13.2.0\"", "\"14.0\"");
        Assert.Throws<InvalidDataException>(() => JsonDesignStore.Load(Encoding.UTF8.GetBytes(newer)));
    }

    [Fact]
    public void JsonDesignWithoutPageWidthIsRefused()
    {
        // JsonNode edits the serialized design so that only CustomWidthMm is missing and
        // everything else stays valid, tying the refusal to that one property.
        var node = System.Text.Json.Nodes.JsonNode.Parse(JsonSerializer.Serialize(Design()))!.AsObject();
        node.Remove(nameof(ReportDocument.CustomWidthMm));
        Assert.Throws<InvalidDataException>(() => JsonDesignStore.Load(Encoding.UTF8.GetBytes(node.ToJsonString())));
    }

    [Fact]
    public void LegacyXmlReaderRefusesADocumentThatIsNoPrintDefinition()
    {
        // Well-formed XML whose root is PrintData, not a print definition, is refused with
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => PrintDefineXmlReader.Read(XDocument.Parse("<PrintData><Page/></PrintData>")));
    }

    [Fact]
    public void FrameworkPropertyExtractorKeepsEveryStackedAttribute()
    {
        // Two attributes stacked on separate lines above one property must both be kept: Category
        // from the first, Description from the second.
        var property = Assert.Single(FrameworkPropertyDescriptorExtractor.Extract("[Category(Category = \"Layout\")]\n[Description(Description = \"Width\")]\npublic double Width { get; set; }"));
        Assert.Equal(("Layout", "Width"), (property.Category, property.Description));
    }

    [Fact]
    public void MauiEditorExtractorDropsANestedFormatPrefix()
    {
        // The editor kind is the last segment after the nested MAUI::Format::Format prefix.
        var editor = Assert.Single(MauiPropertyEditorExtractor.Extract("SetPropertyEditWidget(labels[\"Paper\"], GetClassProperty(p), MAUI::Format::Format::Size"));
        Assert.Equal("Size", editor.EditorKind);
    }

    [Fact]
    public void ResolveAppliesValuesToTheDesignObjects()
    {
        // Title gets a plain value; Row gets two of its three repeat cells, IndexY 0 and 2,
        // leaving 1 empty.
        var data = Data(
            new PrintDataValue { Name = "title", Type = "STR", Value = "Invoice 43" },
            new PrintDataValue { Name = "row", Type = "STR", Value = "first", IndexX = 0, IndexY = 0 },
            new PrintDataValue { Name = "row", Type = "STR", Value = "third", IndexX = 0, IndexY = 2 });

        // Each filled cell becomes its own object: IndexY 0 stays at Y 80, IndexY 2 lands at 80 +
        // 2 × 6 = 92, and the empty cell yields none. The copies have RepeatCount 0, and the
        // definition keeps Invoice 42, so Resolve changes copies only.
        var page = Assert.Single(PrintDataStore.Resolve(data));

        Assert.Equal("Invoice 43", page.Document.Objects.Single(o => o.Name == "title").Text);
        var rows = page.Document.Objects.Where(o => o.Name == "row").ToList();
        Assert.Equal(new[] { ("first", 80d), ("third", 92d) }, rows.Select(o => (o.Text, o.Y)));
        Assert.All(rows, o => Assert.Equal(0, o.RepeatCount));
        Assert.Equal("Invoice 42", data.Definition!.Objects[0].Text);
    }

    [Fact]
    public void ResolveWarnsAboutRowsOutsideTheRepeat()
    {
        // Row repeats three times, so IndexY runs 0 to 2; IndexY 3 falls outside and is dropped
        // with a diagnostic naming row-0-3, the name, IndexX and IndexY joined by dashes.
        var page = PrintDataStore.Resolve(Data(new PrintDataValue { Name = "row", Type = "STR", Value = "x", IndexX = 0, IndexY = 3 })).Single();

        Assert.DoesNotContain(page.Document.Objects, o => o.Name == "row");
        Assert.Contains(page.Diagnostics, d => d.Contains("'row-0-3'"));
    }

    [Fact]
    public void ResolveFillsTheAddressedCellOfAnObjectRepeatedBothWays()
    {
        var data = Data(new PrintDataValue { Name = "cell", Type = "STR", Value = "b2", IndexX = 1, IndexY = 1 });
        // Added after Data built the page, through the same Definition that Resolve reads. With
        // both-way repeat, cell (1, 1) lies at X 100 + 1 × 12 = 112 and Y 40 + 1 × 6 = 46.
        data.Definition!.Objects.Add(new ReportObject { Kind = ReportObjectKind.Text, Name = "cell", X = 100, Y = 40, RepeatCount = 2, RepeatCountX = 2, RepeatBothDirections = true, RepeatIntervalX = 12, RepeatIntervalY = 6 });

        var cell = PrintDataStore.Resolve(data).Single().Document.Objects.Single(o => o.Name == "cell");

        Assert.Equal(("b2", 112d, 46d), (cell.Text, cell.X, cell.Y));
    }

    [Fact]
    public void ValidateRefusesBrokenPages()
    {
        // Four broken inputs, each refused: an IndexX on title, which does not repeat, a blank
        // name, a page Index of 0, and no definition.
        Assert.Throws<InvalidDataException>(() => PrintDataStore.Validate(Data(new PrintDataValue { Name = "title", Type = "STR", IndexX = 1 })));
        Assert.Throws<InvalidDataException>(() => PrintDataStore.Validate(Data(new PrintDataValue { Name = " ", Type = "STR" })));
        var noIndex = Data();
        noIndex.Pages[0].Index = 0;
        Assert.Throws<InvalidDataException>(() => PrintDataStore.Validate(noIndex));
        var noDefinition = Data();
        noDefinition.Definition = null;
        Assert.Throws<InvalidDataException>(() => PrintDataStore.Validate(noDefinition));
    }

    [Fact]
    public void SaveJsonWritesFormatFirstAndLeavesTheDocumentAlone()
    {
        var data = Data(new PrintDataValue { Name = "title", Type = "STR", Value = "Invoice 43" });
        var path = Path.Combine(folder, "data.json");

        PrintDataStore.SaveJson(data, path);

        using var json = JsonDocument.Parse(File.ReadAllBytes(path));
        // The first two properties must be Format then Version. The file bytes equal the
        // byte-array overload's output, and data.Format stays null, so the format is stamped only
        // in the output.
        Assert.Equal(new[] { "Format", "Version" }, json.RootElement.EnumerateObject().Take(2).Select(p => p.Name));
        var value = json.RootElement.GetProperty("Pages")[0].GetProperty("Values")[0];
        Assert.Equal("Invoice 43", value.GetProperty("Value").GetString());
        Assert.Equal(PrintDataStore.SaveJson(data), File.ReadAllBytes(path));
        Assert.Null(data.Format);
    }

    [Fact]
    public void SaveXmlStripsTheDataPrefixOfAValueType()
    {
        var page = new PrintDataPage { Index = 1 };
        page.Values.Add(new PrintDataValue { Name = "code", Type = "data:BAR" });

        var value = XDocument.Parse(Encoding.UTF8.GetString(PrintDataStore.SaveXml(new PrintDataDocument { Pages = { page } }))).Descendants("Value").Single();

        // The stored Type drops the data: prefix, leaving BAR, and the element's text reads
        // BARCODE.
        Assert.Equal(("BAR", "BARCODE"), ((string?)value.Attribute("Type"), value.Value));
    }

    [Fact]
    public void LoadDetectsXmlJsonAndZlibInput()
    {
        // A DOCTYPE that declares an entity must be refused whether it arrives as plain XML or
        // zlib-packed, with the XmlException kept as the inner exception in both cases.
        var dtd = Encoding.UTF8.GetBytes("<!DOCTYPE PrintData [<!ENTITY e \"x\">]><PrintData/>");

        var xml = Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(dtd));
        var zlib = Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(Zlib(dtd)));
        // Truncated JSON; its message is checked word for word.
        var json = Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(Encoding.UTF8.GetBytes("{ \"Pages\": [")));

        Assert.IsType<XmlException>(xml.InnerException);
        Assert.IsType<XmlException>(zlib.InnerException);
        Assert.Equal("Invalid JSON print data.", json.Message);
    }

    [Fact]
    public void LoadRefusesInputPastTheExpandedSizeCap()
    {
        // The plain XML is over 4096 bytes, well past the cap of 1024 given to each Load.
        var large = Encoding.UTF8.GetBytes("<PrintData>" + new string(' ', 4096) + "</PrintData>");

        Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(large, 1024));
        Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(new MemoryStream(large), 1024));
        // Packed, 4096 spaces shrink far below 1024 bytes, so only the expanded size can trip the
        // cap; no inner exception shows the cap stopped it, not a parse error.
        var bomb = Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(Zlib(large), 1024));
        Assert.Null(bomb.InnerException);
        // A cap of 0 is an argument error rather than a data error.
        Assert.Throws<ArgumentOutOfRangeException>(() => PrintDataStore.Load(large, 0));
    }

    [Fact]
    public void LoadRefusesZlibWithABadHeaderOrChecksum()
    {
        var packed = Zlib(Encoding.UTF8.GetBytes("<PrintData/>"));
        // The last byte of a zlib stream belongs to its Adler-32 checksum, so flipping it corrupts
        // the checksum while the data stays intact.
        packed[^1] ^= 0xFF;

        Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(packed));
        // 0x78 0x9D read as one 16-bit number is 30877, which leaves 1 when divided by 31, so it
        // fails zlib's header check.
        Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(new byte[] { 0x78, 0x9D, 1, 2, 3, 4, 5 }));
    }

    [Fact]
    public void LoadXmlRefusesAnotherRootElement()
    {
        // Well-formed XML with any root other than PrintData is refused.
        Assert.Throws<InvalidDataException>(() => PrintDataStore.LoadXml(Encoding.UTF8.GetBytes("<Something/>")));
    }

    [Fact]
    public void SampleDocumentsHavePagesAndObjects()
    {
        var sample = SampleDocumentFactory.Create();
        // The sample gets the same millimetre unit as Design before resolving; one page without
        // values must still show the sample's four objects in this order.
        sample.CoordinateUnit = App.Text.StringTable.Text57();
        var data = new PrintDataDocument { Definition = sample, Pages = [new PrintDataPage { Index = 1 }] };

        var page = PrintDataStore.Resolve(data).Single();

        Assert.Equal(
            new[] { ReportObjectKind.Text, ReportObjectKind.Line, ReportObjectKind.Rectangle, ReportObjectKind.Barcode },
            page.Document.Objects.Select(o => o.Kind));
    }

    [Fact]
    public void LegacySamplesRefuseADefinitionAssetThatIsNoPrintDefinition()
    {
        // Every asset the factory asks for comes back as an empty JSON Data object or a bare
        // PrintData root, neither of which is a print definition.
        byte[] Load(string name) => Encoding.UTF8.GetBytes(name.EndsWith(".json") ? "{\"Data\":{}}" : "<PrintData/>");

        Assert.Throws<InvalidOperationException>(() => Pelrira.Reports.Maui.Engine.Samples.LegacySampleFactory.CreateAdvertising(Load));
    }

    [Fact]
    public void InspectorAndProbeTellDesignsAndPrintDataApart()
    {
        // These roots are lower-case while ReportsXmlDocument gets PrintDefine, so name matching
        // must ignore case.
        var design = Encoding.UTF8.GetBytes("<printdefine><PrintSetting/></printdefine>");
        var printXml = Encoding.UTF8.GetBytes("<printdata><Page/></printdata>");
        var printJson = PrintDataStore.SaveJson(Data());

        Assert.True(ReportFileInspector.Inspect(design).IsDefine);
        Assert.Equal(ReportFileKind.PrintDataXml, ReportFileInspector.Inspect(printXml).Kind);
        Assert.True(ReportFileInspector.Inspect(new MemoryStream(printJson)).IsPrintData);
        // A serialized design is JSON but neither a definition nor print data, so the inspector
        // calls it invalid.
        Assert.False(ReportFileInspector.Inspect(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(Design()))).IsValid);
        Assert.Equal(ReportsXmlKind.PrintDefine, ReportsXmlProbe.Detect(new MemoryStream(design)));
        Assert.Equal(ReportsXmlKind.PrintData, ReportsXmlProbe.Detect(new MemoryStream(printXml)));
        Assert.Equal(ReportsXmlKind.Unknown, ReportsXmlProbe.Detect(new MemoryStream(Encoding.UTF8.GetBytes("<other/>"))));
        Assert.Equal(ReportsXmlKind.PrintDefine, ReportsXmlDocument.Load(new MemoryStream(Encoding.UTF8.GetBytes("<PrintDefine/>"))).Kind);
        Assert.True(ReportFileInspector.Inspect(PrintDataStore.SaveXml(new PrintDataDocument { Pages = { new PrintDataPage { Index = 1 } } })).IsPrintData);
    }

    [Fact]
    public void InspectorReportsUnreadableFilesAsInvalid()
    {
        // A missing file yields an Unknown, invalid inspection instead of an exception; so does
        // broken JSON.
        var inspection = ReportFileInspector.Inspect(Path.Combine(folder, "missing.xml"));

        Assert.Equal((ReportFileKind.Unknown, false), (inspection.Kind, inspection.IsValid));
        Assert.False(ReportFileInspector.Inspect(Encoding.UTF8.GetBytes("{ broken")).IsValid);
    }

    [Fact]
    public void ProductIsInTrialWithoutALicenceAndRefusesAnUnsignedOne()
    {
        // IsTrial must already hold before any licence is loaded.
        Assert.True(ReportsProductInfo.IsTrial);
        var licence = Path.Combine(folder, "licence.json");
        // A licence-shaped JSON whose signature does not verify.
        File.WriteAllText(licence, "{\"version\":1,\"payload\":\"e30=\",\"signature\":\"AAAA\"}");

        // LoadLicense throws, and the product stays unlicensed and in trial afterwards.
        Assert.ThrowsAny<Exception>(() => ReportsProductInfo.LoadLicense(licence));

        Assert.False(ReportsProductInfo.IsLicensed);
        Assert.True(ReportsProductInfo.IsTrial);
    }

    [Fact]
    public void ServerImageUrlsAreFetchedOnlyFromPublicHosts()
    {
        var document = new ReportDocument();
        document.Objects.Add(new ReportObject { Kind = ReportObjectKind.Image, Name = "logo", ImagePath = "http://images.example/logo.png" });
        document.Objects.Add(new ReportObject { Kind = ReportObjectKind.Image, Name = "intranet", ImagePath = "http://intranet.example/a.png" });
        var page = new ResolvedReportPage { Index = 1, Document = document };
        // The hooks replace name resolution and download: the public host resolves to a public
        // address, every other host to a private-range address, and each download returns the same
        // four bytes.
        var hooks = new ImageUrlHooks
        {
            ResolveHost = host => [System.Net.IPAddress.Parse(host == "images.example" ? "93.184.216.34" : "10.0.0.5")],
            Download = (uri, policy) => [0x89, 0x50, 0x4E, 0x47]
        };

        // With this test's environment the policy lets the public host through and refuses the
        // private one.
        UntrustedImageSourcePolicy.ResolveUrlImages(page, ImageUrlPolicy.ServerFromEnvironment(), hooks);

        // The public image's bytes land Base64-encoded in ImageDataBase64; the private one stays
        // empty, is hidden, and a diagnostic names it.
        Assert.Equal(Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), document.Objects[0].ImageDataBase64);
        Assert.Equal((string.Empty, false), (document.Objects[1].ImageDataBase64, document.Objects[1].Visible));
        Assert.Contains(page.Diagnostics, d => d.Contains("intranet") && d.Contains("not a public address"));
    }
}

/// <summary>The engine draws designs: PDF, SVG/HTML, preview images, print documents, barcodes.</summary>
public sealed class EngineRenderingTests : IDisposable
{
    private readonly string directory = Directory.CreateTempSubdirectory("pelrira-render-").FullName;

    public void Dispose() => Directory.Delete(directory, true);

    /// <summary>An A5 page with one object of each kind; the rectangle is filled red.</summary>
    private static ReportDocument Design(string text)
    {
        // A 4 by 4 blue PNG for the image object; the preview test probes that blue at the logo's
        // centre.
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

    /// <summary>
    /// Joins the words PdfPig extracts, so phrases such as First page are found as word sequences.
    /// </summary>
    private static string PageText(UglyToad.PdfPig.Content.Page page) => string.Join(" ", page.GetWords().Select(word => word.Text));

    [Fact]
    public void SkiaPdfRenderer_WritesOnePagePerDesignPageWithItsTexts()
    {
        var path = Path.Combine(directory, "two.pdf");
        using (var stream = File.Create(path))
        {
            // Two designs produce two PDF pages, in order.
            new SkiaPdfRenderer().Render(new[] { Design("First page"), Design("Second page") }, stream, new PdfRenderOptions());
        }

        using var pdf = PdfDocument.Open(path);
        Assert.Equal(2, pdf.NumberOfPages);
        Assert.Contains("First page", PageText(pdf.GetPage(1)));
        Assert.Contains("Second page", PageText(pdf.GetPage(2)));
        // A5 is 148 mm wide: 148 / 25.4 × 72 = 419.5 points, compared to zero decimal places.
        Assert.Equal(419.5, pdf.GetPage(1).Width, 0);
        // No licence is installed, so every page carries the trial mark: the text a page without
        // objects holds.
        using var blank = PdfDocument.Open(new SkiaPdfRenderer().Render(new[] { new ReportDocument() }, new PdfRenderOptions()));
        // Whatever text a blank page holds is the trial mark; every page of the two-page PDF must
        // contain it.
        var mark = PageText(blank.GetPage(1));
        Assert.NotEmpty(mark);
        Assert.All(pdf.GetPages(), page => Assert.Contains(mark, PageText(page)));
        using var fromBytes = PdfDocument.Open(new SkiaPdfRenderer().Render(new[] { Design("Bytes") }, new PdfRenderOptions()));
        Assert.Contains("Bytes", PageText(fromBytes.GetPage(1)));
    }

    [Fact]
    public void SvgReportRenderer_WritesSvgHtmlAndSvgz()
    {
        var renderer = new SvgReportRenderer();
        // Render returns the SVG as a string; its root width is the A5 width in millimetres.
        var svg = XDocument.Parse(renderer.Render(Design("Svg text")));
        var names = svg.Descendants().Select(element => element.Name.LocalName).ToList();
        Assert.Equal("148mm", (string?)svg.Root!.Attribute("width"));
        Assert.Contains("Svg text", svg.Root.Value);
        // The same blank-page technique as the PDF test finds the trial mark text.
        var mark = XDocument.Parse(renderer.Render(new ReportDocument())).Root!.Value;
        Assert.NotEmpty(mark);
        Assert.Contains(mark, svg.Root.Value);
        Assert.Contains("ellipse", names);
        // The red box and the Code 39 bars are rectangles.
        Assert.True(names.Count(name => name == "rect") > 20);

        var html = renderer.RenderHtml(new[] { Design("One"), Design("Two") });
        // Splitting on "<svg " yields one more piece than there are svg elements, so two pages
        // give three pieces.
        Assert.Equal(2, html.Split("<svg ").Length - 1);
        // Printing breaks before every page but the first.
        Assert.Contains(".rp-page+.rp-page{break-before:page}", html);

        var svgz = Path.Combine(directory, "page.svgz");
        renderer.SaveSvgz(new[] { Design("Zipped") }, svgz);
        using var reader = new StreamReader(new GZipStream(File.OpenRead(svgz), CompressionMode.Decompress));
        var unpacked = XDocument.Parse(reader.ReadToEnd());
        // The SVGZ is gzip-compressed SVG whose viewBox must equal the plain SVG's, so both carry
        // the same page size.
        Assert.Equal((string?)svg.Root.Attribute("viewBox"), (string?)unpacked.Root!.Attribute("viewBox"));
        Assert.Contains("Zipped", unpacked.Root.Value);
    }

    [Fact]
    public void PreviewDocument_DrawsObjectsInPlaceAndAnswersRepeatsFromItsCache()
    {
        var preview = PreviewDocument.FromDesign(Design("Preview"));
        var image = preview.RenderPage(1, 72);
        using var bitmap = SKBitmap.Decode(image.PngBytes);
        // At 72 dpi A5 is 148 / 25.4 × 72 = 419.5 by 210 / 25.4 × 72 = 595.3 pixels, truncated to
        // 419 by 595.
        Assert.Equal((419, 595), (image.WidthPixels, image.HeightPixels));
        // At 72 dpi one millimetre is 72 / 25.4 pixels: the box centre is (30, 40) mm.
        Assert.Equal(SKColors.Red, bitmap.GetPixel(85, 113));
        // The logo spans x 110 to 130 mm, centre 120 mm = 340 pixels; (300, 500) pixels is about
        // (106, 176) mm, empty paper.
        Assert.Equal(SKColors.Blue, bitmap.GetPixel(340, 113));
        Assert.Equal(SKColors.White, bitmap.GetPixel(300, 500));

        // A second request for the same page and dpi returns the very same image object, counted
        // as one hit after the first miss.
        Assert.Same(image, preview.RenderPage(1, 72));
        var statistics = preview.GetCacheStatistics();
        Assert.Equal((1L, 1L), (statistics.CacheHits, statistics.CacheMisses));
    }

    [Fact]
    public void PreviewDocument_RendersAPageAgainAfterItsRenderWasCanceled()
    {
        var design = new ReportDocument { Paper = PaperKind.A5Portrait };
        // A text never traced before makes the render wait for the barcode library lock held
        // below, so it is still running when ClearCache cancels it; the next request must start
        // a new render rather than join the canceled one.
        design.Objects.Add(new ReportObject { Kind = ReportObjectKind.Barcode, Name = "code", X = 10, Y = 10, Width = 60, Height = 20, BarcodeKind = BarcodeKind.Code39, Text = Guid.NewGuid().ToString("N")[..10].ToUpperInvariant() });
        var preview = PreviewDocument.FromDesign(design);
        Task<PreviewPageImage> again;
        lock (ReportImages.BarcodeEncoder.LibraryLock)
        {
            _ = preview.RenderPageAsync(1, 72);
            Thread.Sleep(200);
            preview.ClearCache();
            again = preview.RenderPageAsync(1, 72);
        }
        // The result is awaited after the lock block ends; awaiting inside it would block the
        // render that needs the lock.
        Assert.Equal(419, again.GetAwaiter().GetResult().WidthPixels);
    }

    [Fact]
    public void ImageObject_WithANegativeWidthIsMirroredOnlyAcrossAndStaysInItsFrame()
    {
        using var bitmap = new SKBitmap(40, 20);
        bitmap.Erase(SKColors.Blue);
        using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        var design = new ReportDocument { Paper = PaperKind.A5Portrait };
        // The frame spans x 30..50 and y 50..70 mm; the image fits it 20 by 10 mm at its top.
        design.Objects.Add(new ReportObject { Kind = ReportObjectKind.Image, Name = "logo", X = 50, Y = 50, Width = -20, Height = 20, ImageDataBase64 = Convert.ToBase64String(png.ToArray()), StrokeWidth = 0 });
        using var page = SKBitmap.Decode(PreviewDocument.FromDesign(design).RenderPage(1, 72).PngBytes);
        // At 72 dpi one millimetre is 72 / 25.4 pixels: (40, 55) mm is inside, (40, 45) above.
        Assert.Equal(SKColors.Blue, page.GetPixel(113, 156));
        Assert.Equal(SKColors.White, page.GetPixel(113, 128));
    }

    [Fact]
    public void FontResolver_GivesTheEmbeddedFaceForNoFamilyAndAGothicForMeiryo()
    {
        var resolver = new Pelrira.Reports.Maui.Engine.Fonts.FontResolver();
        // An empty family name resolves to the same face as the resolver's own fallback family.
        using var face = resolver.Resolve("");
        using var fallback = resolver.Resolve(resolver.FallbackFamily);
        Assert.Equal(fallback.FamilyName, face.FamilyName);
        // ResolveAlias maps one family name to another; the expected alias is a full-width
        // Japanese name.
        Assert.Equal("ＭＳ ゴシック", Pelrira.Reports.Maui.Engine.Fonts.FontResolver.ResolveAlias("Meiryo"));
    }

    [Fact]
    public void MauiPrintDocument_SavesThePageRange_AndPlannerSplitsJobsByPage()
    {
        var document = new MauiPrintDocument(new[] { Design("Page one"), Design("Page two"), Design("Page three") });
        var options = new PrintJobOptions { FromPage = 2, ToPage = 3 };
        // A bare file name saves in the current folder; a unique name keeps parallel tests apart.
        var path = $"range-{Guid.NewGuid():N}.pdf";
        try
        {
            // FromPage 2 and ToPage 3 count from one and include both ends, so pages two and three
            // are saved, in order.
            document.SavePdf(path, options);
            using var pdf = PdfDocument.Open(path);
            Assert.Equal(2, pdf.NumberOfPages);
            Assert.Contains("Page two", PageText(pdf.GetPage(1)));
            Assert.Contains("Page three", PageText(pdf.GetPage(2)));
            // Margins that do not fit the page are refused before the saved file is touched.
            var before = File.ReadAllBytes(path);
            // Left and right margins of 150 mm each exceed the 148 mm A5 width.
            Assert.ThrowsAny<ArgumentException>(() => document.SavePdf(path, new PrintJobOptions { Margins = new PrintMargins { LeftMm = 150, RightMm = 150 } }));
            Assert.Equal(before, File.ReadAllBytes(path));
        }
        finally
        {
            File.Delete(path);
        }

        // Cutting by page splits the 2 to 3 range into one job per page; without cutting, the
        // range stays one job.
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
        // QR gets a square 30 mm box; every other kind gets 120 by 30 mm.
        var square = kind is BarcodeKind.QRCode;
        var design = new ReportDocument { Paper = PaperKind.A5Portrait };
        // BarcodeTextVisible false leaves only the bars on the page; QrVersion 0 is passed as
        // given.
        design.Objects.Add(new ReportObject { Kind = ReportObjectKind.Barcode, Name = "code", X = 10, Y = 20, Width = square ? 30 : 120, Height = 30, BarcodeKind = kind, Text = text, BarcodeTextVisible = false, QrVersion = 0 });
        // At 300 dpi one millimetre is about 11.8 pixels, so a 120 mm box spans about 1417 pixels.
        var image = PreviewDocument.FromDesign(design).RenderPage(1, 300);
        // Copy converts to Bgra8888 so the bytes match the BGRA32 layout the luminance source is
        // told to read.
        using var bitmap = SKBitmap.Decode(image.PngBytes).Copy(SKColorType.Bgra8888);
        // AutoRotate is off since every symbol here is drawn upright.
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
        // This second value is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => DataBarEncoder.Encode(BarcodeKind.DataBarLimited, "2000000000000"));
    }

    [Fact]
    public void ExportCanonical_WritesOperationsPdfAndPagesWithTheirHashes()
    {
        var design = Design("Canonical");
        // An empty unit matches the hidden coordinate-unit keyword, which reads as empty in these
        // tests.
        design.CoordinateUnit = "";
        var definition = Path.Combine(directory, "design.json");
        // IgnoreReadOnlyProperties leaves computed properties out of the JSON that LoadDefFile
        // reads.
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
        // Without AllowNativeVectorFallback the export is refused; the same output folder is then
        // used for the allowed export.
        Assert.Throws<InvalidOperationException>(() => report.ExportCanonical(output, new CanonicalExportOptions()));
        var result = report.ExportCanonical(output, new CanonicalExportOptions { AllowNativeVectorFallback = true });

        Assert.Equal(2, result.SvgPagePaths.Count);
        Assert.All(result.SvgPagePaths.Append(result.SvgHtmlPath), path => Assert.True(File.Exists(path)));
        Assert.Contains("Canonical two", File.ReadAllText(Path.Combine(output, CanonicalExporter.OperationsFileName)));
        // PdfSha256 is the lower-case hex SHA-256 of the written PDF file's bytes.
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(result.PdfPath))), result.PdfSha256);
        // With the fallback allowed, the result is marked as not framework-exact.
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

        // The host resolves to loopback, and the image is refused before Download is ever called,
        // as the zero counter shows; it is hidden, its path cleared and a diagnostic added.
        UntrustedImageSourcePolicy.ResolveUrlImages(page, new ImageUrlPolicy(false, false, 1024, TimeSpan.FromSeconds(1)), hooks);

        var image = page.Document.Objects.Single();
        Assert.Equal(0, downloads);
        Assert.False(image.Visible);
        Assert.Equal(string.Empty, image.ImagePath);
        Assert.NotEmpty(page.Diagnostics);
    }
}

/// <summary>
/// Exercises the Report facade through its lifecycle and then the designer's editing helpers;
/// Report needs a definition before PageStart and an open page for Write and PageEnd.
/// </summary>
public class EngineApiTests : IDisposable
{
    /// <summary>
    /// One folder per test instance, deleted with its files by Dispose.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("engine-api-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    // A design as the JSON design store reads it. Its coordinate-unit keyword is one of the hidden
    // texts (read as empty here), so the design names that same unit.
    private static ReportDocument DesignDocument() => new()
    {
        CoordinateUnit = "",
        Objects =
        [
            new ReportObject { Kind = ReportObjectKind.Text, Name = "Title", X = 20, Y = 20, Width = 120, Height = 10, FontSizePt = 14 },
            new ReportObject { Kind = ReportObjectKind.Text, Name = "Row", X = 20, Y = 40, Width = 60, Height = 6, RepeatCount = 3, RepeatIntervalY = 8 },
            new ReportObject { Kind = ReportObjectKind.Line, Name = "Rule", X = 20, Y = 35, Width = 150, Height = 0 },
            new ReportObject { Kind = ReportObjectKind.Rectangle, Name = "Frame", X = 15, Y = 15, Width = 180, Height = 80 },
            new ReportObject { Kind = ReportObjectKind.Ellipse, Name = "Dot", X = 170, Y = 100, Width = 10, Height = 10 },
            new ReportObject { Kind = ReportObjectKind.Image, Name = "Logo", X = 150, Y = 100, Width = 10, Height = 10 },
            new ReportObject { Kind = ReportObjectKind.Barcode, Name = "Code", X = 20, Y = 100, Width = 60, Height = 15, Text = "12345" },
            new ReportObject { Kind = ReportObjectKind.ArtText, Name = "Art", X = 20, Y = 130, Width = 60, Height = 15, Text = "ART" },
        ]
    };

    /// <summary>
    /// IgnoreReadOnlyProperties keeps computed properties out of the JSON, giving the shape
    /// LoadDefFile reads; a fresh document is serialized on each call.
    /// </summary>
    private static byte[] Design() => JsonSerializer.SerializeToUtf8Bytes(DesignDocument(), new JsonSerializerOptions { IgnoreReadOnlyProperties = true });

    /// <summary>
    /// Defaults to a report that keeps art text; one passed in, such as a report with a custom PDF
    /// backend, goes through the same steps. The two pages differ only in Title, Alpha page then
    /// Beta page.
    /// </summary>
    private static Report TwoPages(Report? report = null)
    {
        report ??= new Report(preserveArtText: true);
        report.LoadDefFile(Design());
        report.PageStart();
        report.Write("Title", "Alpha page");
        report.PageEnd();
        report.PageStart();
        report.Write("Title", "Beta page");
        report.PageEnd();
        return report;
    }

    /// <summary>
    /// Returns each page's text in order, for comparing PDFs written through different overloads.
    /// </summary>
    private static string[] PdfPages(byte[] pdf)
    {
        using var document = PdfDocument.Open(pdf);
        return document.GetPages().Select(page => page.Text).ToArray();
    }

    [Fact]
    public void Create_FillsTwoPagesAndSavesPdfInEveryForm()
    {
        var report = ReportCreator.Create();
        report.LoadDefFile(Design());
        // Loading the definition moves the report to DefinitionLoaded.
        Assert.Equal(ReportLifecycleState.DefinitionLoaded, report.State);
        report.PageStart();
        report.Write("Title", "Alpha page");
        report.PageEnd();
        report.PageStart();
        report.Write("Title", "Beta page");
        report.PageEnd();
        Assert.Equal(2, report.PageCount);

        var pages = PdfPages(report.SavePdf());
        Assert.Contains("Alpha", pages[0]);
        Assert.Contains("Beta", pages[1]);
        var path = Path.Combine(folder, "report.pdf");
        report.SavePdf(path);
        // The byte, file, stream and async overloads must all give PDFs with identical page texts.
        Assert.Equal(pages, PdfPages(File.ReadAllBytes(path)));
        using var stream = new MemoryStream();
        report.SavePdf(stream);
        Assert.Equal(pages, PdfPages(stream.ToArray()));
        Assert.Equal(pages, PdfPages(report.SavePdfAsync().GetAwaiter().GetResult()));
    }

    [Fact]
    public void LoadDefFile_ReadsPathStreamAndBytes()
    {
        var path = Path.Combine(folder, "design.json");
        File.WriteAllBytes(path, Design());
        var report = new Report();
        // Four loads follow, from a path, a named stream, an unnamed stream and bytes;
        // GetDefFileName numbers them from 1, so 1 is the path, 2 the name given with the stream,
        // 3 empty as that stream has no name, and 5 is past the four loads.
        report.LoadDefFile(path);
        using (var stream = new MemoryStream(Design()))
        {
            report.LoadDefFile(stream, "second.json");
        }
        report.LoadDefFile(new MemoryStream(Design()));
        report.LoadDefFile(Design());
        File.Delete(path);
        Assert.Equal(7, report.Definition!.Objects.Count); // the art text is dropped unless kept
        Assert.Equal(path, report.GetDefFileName(1));
        Assert.Equal("second.json", report.GetDefFileName(2));
        Assert.Equal("", report.GetDefFileName(3));
        Assert.Throws<ArgumentOutOfRangeException>(() => report.GetDefFileName(5));
        // The file was deleted above, so loading the same path again throws FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => report.LoadDefFile(path));
    }

    [Fact]
    public void Write_BeforePageStartThrows()
    {
        var report = new Report();
        report.LoadDefFile(Design());
        // Write, WriteAt and PageEnd need an open page, and PageStart needs a loaded definition.
        Assert.Throws<InvalidOperationException>(() => report.Write("Title", "x"));
        Assert.Throws<InvalidOperationException>(() => report.WriteAt("Row", "x", 0, 0));
        Assert.Throws<InvalidOperationException>(() => report.PageEnd());
        Assert.Throws<InvalidOperationException>(() => new Report().PageStart());
    }

    [Fact]
    public void Write_PlacesRepeatedValuesByIndex()
    {
        var report = new Report();
        report.LoadDefFile(Design());
        report.PageStart();
        // Write counts from one: 1 stores IndexY 0 and 3L stores IndexY 2; with two indexes the
        // second, 2, picks IndexY 1.
        report.Write("Row", "first", 1);
        report.Write("Row", "third", 3L);
        report.Write("Row", "second", 1L, 2L);
        // Index 0, an across index of 1 on Row, which repeats only downwards, and an unknown name
        // are each refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => report.Write("Row", "none", 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => report.WriteAt("Row", "side", 1, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => report.Write("Missing", "x"));
        report.PageEnd();
        // Values are keyed by IndexY to check each landed in its own cell.
        var values = report.Data.Pages[0].Values.Where(v => v.Name == "Row").ToDictionary(v => v.IndexY!.Value, v => v.Value);
        Assert.Equal(new Dictionary<int, string?> { [0] = "first", [1] = "second", [2] = "third" }, values);
        var svg = report.GetSvgPages().Single();
        Assert.Contains("first", svg);
        Assert.Contains("third", svg);
    }

    [Fact]
    public void Svg_PagesAndFilesCarryTheValues()
    {
        var report = TwoPages();
        var pages = report.GetSvgPages();
        Assert.Equal(2, pages.Count);
        Assert.Contains("Alpha", pages[0]);
        Assert.Contains("Beta", pages[1]);
        var html = Path.Combine(folder, "pages.html");
        // SaveSVGFile with an .html path writes both pages into it and reports success.
        Assert.True(report.SaveSVGFile(html));
        Assert.Contains("Beta", File.ReadAllText(html));
        // ChangeExtension gives pages.svgz in the same folder.
        var svgz = Path.ChangeExtension(html, ".svgz");
        Assert.True(report.SaveSVGZFile(svgz));
        using (var gzip = new GZipStream(File.OpenRead(svgz), CompressionMode.Decompress))
        {
            Assert.Contains("Alpha", new StreamReader(gzip).ReadToEnd());
        }
    }

    [Fact]
    public void Objects_ChangeTheOpenPageOnly()
    {
        var report = new Report(preserveArtText: true);
        report.LoadDefFile(Design());
        report.PageStart();
        report.Write("Title", "Alpha page");
        report.PageEnd();
        report.PageStart();
        // z_Objects edits the page opened by the second PageStart; the first page was already
        // ended.
        var objects = report.z_Objects;
        Assert.True(objects.SetObject("Title"));
        objects.z_Text.Text = "Changed";
        objects.z_Text.X = 30;
        Assert.True(objects.SetObject("Rule"));
        // EndX 100 on Rule, which starts at X 20, resolves to a width of 100 − 20 = 80.
        objects.z_Line.EndX = 100;
        Assert.True(objects.SetObject("Frame"));
        objects.z_Square.z_LineAttr.Width = 2;
        Assert.True(objects.SetObject("Dot"));
        // HatchDensity 0 turns the Dot's fill on, as the FillEnabled check after PageEnd shows.
        objects.z_Circle.HatchDensity = 0;
        Assert.True(objects.SetObject("Logo"));
        objects.z_Image.ImageRev = PmImgRevType.LR;
        Assert.True(objects.SetObject("Code"));
        objects.z_Barcode.Code = "67890";
        Assert.True(objects.SetObject("Art"));
        objects.z_ArtText.Text = "BIG";
        // After SetObject("Art") the current object is art text, so asking for it as z_Text
        // throws.
        Assert.Throws<InvalidOperationException>(() => objects.z_Text);
        // An unknown name returns false.
        Assert.False(objects.SetObject("Missing"));
        report.PageEnd();

        var pages = report.ResolvePages();
        var before = pages[0].Document.Objects;
        var after = pages[1].Document.Objects;
        Assert.Equal(20, before.Single(o => o.Name == "Title").X);
        Assert.Equal(30, after.Single(o => o.Name == "Title").X);
        Assert.Equal(80, after.Single(o => o.Name == "Rule").Width);
        // Frame keeps the 0.3 stroke width on page one and gets 2 on page two.
        Assert.Equal((0.3, 2d), (before.Single(o => o.Name == "Frame").StrokeWidth, after.Single(o => o.Name == "Frame").StrokeWidth));
        Assert.Equal((false, true), (before.Single(o => o.Name == "Dot").FillEnabled, after.Single(o => o.Name == "Dot").FillEnabled));
        Assert.Equal("LR", after.Single(o => o.Name == "Logo").ImageReverse);
        Assert.Equal("67890", after.Single(o => o.Name == "Code").Text);
        Assert.Equal("BIG", after.Single(o => o.Name == "Art").Text);
        // The SVG output confirms the change is on page two only.
        var svg = report.GetSvgPages();
        Assert.DoesNotContain("Changed", svg[0]);
        Assert.Contains("Changed", svg[1]);
    }

    [Fact]
    public void Data_SavesJsonKeepsStateOnABadLoadAndClears()
    {
        // All three SaveJson forms are checked; the file and the stream must hold the same bytes.
        var report = TwoPages();
        using (var saved = JsonDocument.Parse(report.SaveJson()))
        {
            var pages = saved.RootElement.GetProperty("Pages");
            Assert.Equal(2, pages.GetArrayLength());
            Assert.Contains(pages[1].GetProperty("Values").EnumerateArray(), v => v.GetProperty("Value").GetString() == "Beta page");
        }
        var path = Path.Combine(folder, "data.json");
        report.SaveJson(path);
        using var stream = new MemoryStream();
        report.SaveJson(stream);
        Assert.Equal(File.ReadAllBytes(path), stream.ToArray());

        // A failed LoadData leaves the two existing pages in place.
        Assert.Throws<InvalidDataException>(() => report.LoadData("not print data"u8.ToArray()));
        Assert.Equal(2, report.PageCount);
        // ClearData empties the pages but keeps the definition, so the report returns to
        // DefinitionLoaded and has nothing to save.
        report.ClearData();
        Assert.Equal(0, report.PageCount);
        Assert.Equal(ReportLifecycleState.DefinitionLoaded, report.State);
        Assert.Throws<InvalidOperationException>(() => report.SaveJson());
    }

    [Fact]
    public void Pages_ResolvePrintAndPlanJobs()
    {
        var report = TwoPages();
        // Resolved pages are numbered from 1.
        var resolved = report.ResolvePages();
        Assert.Equal([1, 2], resolved.Select(p => p.Index));
        Assert.Equal("Beta page", resolved[1].Document.Objects.Single(o => o.Name == "Title").Text);
        var print = report.CreatePrintDocument();
        Assert.Equal(2, print.PageCount);
        // Copies 2 still yields at least one job.
        var jobs = report.PlanPrintJobs(new PrintJobOptions { Copies = 2 });
        Assert.NotEmpty(jobs);
    }

    /// <summary>
    /// Records each page's Title text and writes the single byte 42, so the test can tell its
    /// output apart from a real PDF.
    /// </summary>
    private sealed class RecordingBackend : IReportPdfBackend
    {
        public List<string> Titles { get; } = [];
        /// <summary>
        /// False here; with it, turning SwapPdfImage on makes SavePdf throw
        /// PlatformNotSupportedException.
        /// </summary>
        public bool SupportsImageSpill => false;
        public void Render(IReadOnlyList<ReportDocument> pages, Stream destination, PdfRenderOptions options, bool swapPdfImage, CancellationToken cancellationToken)
        {
            Titles.AddRange(pages.Select(p => p.Objects.Single(o => o.Name == "Title").Text));
            destination.WriteByte(42);
        }
    }

    [Fact]
    public void Backend_TakesOverPdfRendering()
    {
        var backend = new RecordingBackend();
        // SavePdf goes through the backend, which receives both pages in order.
        var report = TwoPages(new Report(true, backend));
        Assert.Equal([42], report.SavePdf());
        Assert.Equal(["Alpha page", "Beta page"], backend.Titles);
        report.SwapPdfImage = true;
        Assert.Throws<PlatformNotSupportedException>(() => report.SavePdf());
        // A null backend is refused.
        Assert.Throws<ArgumentNullException>(() => new Report(false, null));
    }
    // ---- designer logic (Editing) ----

    private static ReportObject Box(double x, double y, double w, double h) => new() { Kind = ReportObjectKind.Rectangle, X = x, Y = y, Width = w, Height = h };

    [Fact]
    public void Editor_AlignsMatchesAndOrdersASelection()
    {
        // AlignLeft moves b to a's X of 10; MatchMaxWidth gives both the larger width, 20 over 8;
        // SendBack and BringFront move b to the first and last place in Objects.
        var a = Box(10, 10, 20, 5);
        var b = Box(30, 40, 8, 12);
        var document = new ReportDocument { Objects = [a, b] };
        ReportDocumentEditor.AlignLeft(new[] { a, b });
        Assert.Equal(10, b.X);
        ReportDocumentEditor.MatchMaxWidth(new[] { a, b });
        Assert.Equal(20, b.Width);
        ReportDocumentEditor.SendBack(document, b);
        Assert.Same(b, document.Objects[0]);
        ReportDocumentEditor.BringFront(document, b);
        Assert.Same(b, document.Objects[^1]);
    }

    [Fact]
    public void History_UndoesRedoesAndKeepsOnlyItsCapacity()
    {
        // Capacity 2 and an identity copy: capturing a, b and c drops a, leaving two undo steps.
        var history = new DesignerHistory<string>(2, value => value);
        history.Capture("a");
        history.Capture("b");
        history.Capture("c");
        Assert.Equal(2, history.UndoCount);
        // TryUndo takes the current state d and returns the last capture c; TryRedo from c brings
        // d back. Two more undos return c then b, and the stack is then empty.
        Assert.True(history.TryUndo("d", out var restored));
        Assert.Equal("c", restored);
        Assert.True(history.TryRedo(restored, out var again));
        Assert.Equal("d", again);
        Assert.True(history.TryUndo("d", out _));
        Assert.True(history.TryUndo("c", out restored));
        Assert.Equal("b", restored);
        Assert.False(history.TryUndo("b", out _));
    }

    [Fact]
    public void ObjectFactory_CreatesEachToolFromADrag()
    {
        var names = new List<string>();
        foreach (var tool in Enum.GetValues<DesignerObjectTool>())
        {
            // The drag runs from (40, 30) back to (10, 20). Each non-line tool normalizes it to X
            // 10, Y 20, width 30, height 10; a line keeps X at the drag start, 40, with width −30
            // and height −10. The callback records each name stem and appends 1.
            var created = DesignerObjectFactory.CreateFromDrag(tool, 40, 30, 10, 20, stem => { names.Add(stem); return stem + "1"; });
            if (tool == DesignerObjectTool.Line)
            {
                Assert.Equal((ReportObjectKind.Line, 40d, -30d, -10d), (created.Kind, created.X, created.Width, created.Height));
            }
            else
            {
                Assert.Equal(tool.ToString(), created.Kind.ToString());
                Assert.Equal((10d, 20d, 30d, 10d), (created.X, created.Y, created.Width, created.Height));
            }
        }
        // The stems gathered over all tools must hold seven distinct names.
        Assert.Equal(7, names.Distinct().Count());
        // A new barcode defaults to Code128.
        Assert.Equal(BarcodeKind.Code128, DesignerObjectFactory.CreateFromDrag(DesignerObjectTool.Barcode, 0, 0, 5, 5, n => n).BarcodeKind);
    }

    [Fact]
    public void Geometry_SnapsAndResizesRotatedObjectsAndLineEnds()
    {
        // Snap rounds to the nearest multiple of the grid when enabled: 14.9 to 10, 15.1 to 20, −7
        // to −10; disabled, the value is kept.
        Assert.Equal(10, DesignerGeometry.Snap(14.9, true, 10));
        Assert.Equal(20, DesignerGeometry.Snap(15.1, true, 10));
        Assert.Equal(14.9, DesignerGeometry.Snap(14.9, false, 10));
        Assert.Equal(-10, DesignerGeometry.Snap(-7, true, 10));

        // A box turned a quarter: pulling its right handle straight down lengthens it.
        var rotated = Box(0, 0, 20, 10);
        rotated.Rotation = 90;
        // Turned 90 degrees, the box's width lies along the page's vertical, so a 5 mm pull down
        // on the right handle makes the width 20 + 5 = 25 while the height stays 10.
        var bounds = DesignerGeometry.ResizeRotated(rotated, DesignerResizeHandle.Right, 0, 5);
        Assert.Equal(25, bounds.Width, 6);
        Assert.Equal(10, bounds.Height, 6);

        var line = new ReportObject { Kind = ReportObjectKind.Line, X = 0, Y = 0, Width = 10, Height = 0 };
        // The bottom-right end moves from (10, 0) by (3.2, 4.9) to (13.2, 4.9), and a 2 mm grid
        // gives (14, 4): 13.2 is 0.8 from 14, and 4.9 is 0.9 from 4 but 1.1 from 6.
        DesignerGeometry.ResizeLineEndpoint(line, new DesignerBounds(0, 0, 10, 0), DesignerResizeHandle.BottomRight, 3.2, 4.9, true, 2);
        Assert.Equal((14d, 4d), (line.Width, line.Height));
    }

    [Fact]
    public void InputValidator_RefusesBadValues()
    {
        var first = Box(0, 0, 1, 1);
        first.Name = "Total";
        var second = Box(0, 0, 1, 1);
        var document = new ReportDocument { Objects = [first, second] };
        // Names compare trimmed and without regard to case: " total " clashes with Total on
        // another object, while the same object may recase its own name.
        Assert.False(DesignerInputValidator.ObjectName(document, second, " total ").IsValid);
        Assert.True(DesignerInputValidator.ObjectName(document, first, "TOTAL").IsValid);
        Assert.False(DesignerInputValidator.Number("abc", out _).IsValid);
        Assert.False(DesignerInputValidator.Range(11, 0, 10).IsValid);
        // Five hex digits are refused; six are accepted.
        Assert.False(DesignerInputValidator.Color("#12345").IsValid);
        Assert.True(DesignerInputValidator.Color("#A0B0C0").IsValid);
    }

    [Fact]
    public void Shortcut_ResolvesKeys()
    {
        // The same letter with different flags resolves to different commands; Q with these flags
        // maps to nothing.
        Assert.Equal(DesignerCommand.Redo, DesignerShortcut.Resolve("z", true, true));
        Assert.Equal(DesignerCommand.SaveAs, DesignerShortcut.Resolve("S", true, true));
        Assert.Equal(DesignerCommand.MoveLeft, DesignerShortcut.Resolve("Left", true, true));
        Assert.Equal(DesignerCommand.ResizeDown, DesignerShortcut.Resolve("Down", false, true));
        Assert.Equal(DesignerCommand.Delete, DesignerShortcut.Resolve("Delete", true, false));
        Assert.Equal(DesignerCommand.None, DesignerShortcut.Resolve("Q", true, false));
    }

    [Fact]
    public void KeyboardGeometry_MovesOnTheGridAndSkipsLockedObjects()
    {
        var free = Box(3, 3, 10, 10);
        var locked = Box(3, 3, 10, 10);
        locked.Locked = true;
        // The line's far end moves to -3, whose nearest grid line is -5.
        var line = new ReportObject { Kind = ReportObjectKind.Line, X = 3, Y = 3, Width = -11, Height = 0 };
        var document = new ReportDocument { GridMm = 5, SnapToGrid = true, Objects = [free, locked, line] };
        // With a 5 mm grid and snapping on, moving right takes free from (3, 3) to (10, 5) and the
        // line start to X 10; the locked box does not move.
        DesignerKeyboardGeometry.Change(document, document.Objects, DesignerDirection.Right, resize: false);
        Assert.Equal((10d, 5d), (free.X, free.Y));
        // The far end at −5 with the start at 10 gives a width of −15.
        Assert.Equal((10d, -15d), (line.X, line.Width));
        Assert.Equal(3, locked.X);
        document.SnapToGrid = false;
        DesignerKeyboardGeometry.Change(document, [free], DesignerDirection.Left, resize: true);
        // With snapping off one resize step is 25.4 / 96 ≈ 0.2646 mm, so resizing left shrinks the
        // width from 10 to about 9.735.
        Assert.Equal(10 - .26458333333333334, free.Width, 3);
    }

    [Fact]
    public void InspectorSchema_GivesChoicesAndEditors()
    {
        Assert.Equal(["Left", "Center", "Right", "Justify"], PropertyInspectorSchema.Choices(nameof(ReportObject.HorizontalAlignment)));
        Assert.Empty(PropertyInspectorSchema.Choices(nameof(ReportObject.FontFamily)));
        // A string named PrintMode and an enum property get a choice editor, Text a multi-line
        // editor, StrokeColor a colour editor.
        Assert.Equal(PropertyEditorKind.Choice, PropertyInspectorSchema.InferEditorKind(typeof(string), "PrintMode"));
        Assert.Equal(PropertyEditorKind.Choice, PropertyInspectorSchema.InferEditorKind(typeof(BarcodeKind), nameof(ReportObject.BarcodeKind)));
        Assert.Equal(PropertyEditorKind.MultilineText, PropertyInspectorSchema.InferEditorKind(typeof(string), nameof(ReportObject.Text)));
        Assert.Equal(PropertyEditorKind.Color, PropertyInspectorSchema.InferEditorKind(typeof(string), nameof(ReportObject.StrokeColor)));
        // In Japanese a name whose label is empty keeps its own name.
        var culture = System.Globalization.CultureInfo.CurrentUICulture;
        System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("ja-JP");
        try
        {
            // Alpha has a Japanese label; Y has none and keeps its own name.
            Assert.Equal("透明度", LegacyPropertyLocalization.DisplayName("Alpha"));
            Assert.Equal(nameof(ReportObject.Y), LegacyPropertyLocalization.DisplayName(nameof(ReportObject.Y)));
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentUICulture = culture;
        }
    }

    [Fact]
    public async Task UnsavedChanges_AsksOnlyWhenDirtyAndFollowsTheChoice()
    {
        var asked = 0;
        // Choose counts each time the prompt is shown and returns the given choice.
        Task<UnsavedChangesChoice> Choose(UnsavedChangesChoice choice) { asked++; return Task.FromResult(choice); }
        // Nothing is dirty, so closing is allowed and the prompt is never shown.
        Assert.True(await UnsavedChangesPolicy.CanDiscardOrCloseAsync(false, () => Choose(UnsavedChangesChoice.Cancel), () => Task.FromResult(false)));
        Assert.Equal(0, asked);
        // Save is chosen but the save callback returns false, so closing is refused.
        Assert.False(await UnsavedChangesPolicy.CanDiscardOrCloseAsync(true, () => Choose(UnsavedChangesChoice.Save), () => Task.FromResult(false)));
        Assert.True(await UnsavedChangesPolicy.CanDiscardOrCloseAsync(true, () => Choose(UnsavedChangesChoice.Discard), () => Task.FromResult(false)));
        // Cancel refuses closing even though saving would succeed.
        Assert.False(await UnsavedChangesPolicy.CanDiscardOrCloseAsync(true, () => Choose(UnsavedChangesChoice.Cancel), () => Task.FromResult(true)));
    }
}
