using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Licensing;
using Pelrira.Reports.Maui.Engine.Services;
using Xunit;

namespace Pelrira.Tests;

/// <summary>
/// The engine's document model and file formats (issue 4). The engine's texts are not shipped
/// (every hidden text reads empty), so the designs here name their coordinate unit through the
/// engine's own millimetre-unit accessor, and the jobs that need hidden XML or JSON names are
/// tested only where they do not need them.
/// </summary>
public sealed class EngineModelTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("engine-model-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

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

    private static PrintDataDocument Data(params PrintDataValue[] values)
    {
        var data = new PrintDataDocument { Definition = Design() };
        var page = new PrintDataPage { Index = 1 };
        page.Values.AddRange(values);
        data.Pages.Add(page);
        return data;
    }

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
        var newer = JsonSerializer.Serialize(Design()).Replace("\"13.2.0\"", "\"14.0\"");
        Assert.Throws<InvalidDataException>(() => JsonDesignStore.Load(Encoding.UTF8.GetBytes(newer)));
    }

    [Fact]
    public void JsonDesignWithoutPageWidthIsRefused()
    {
        var node = System.Text.Json.Nodes.JsonNode.Parse(JsonSerializer.Serialize(Design()))!.AsObject();
        node.Remove(nameof(ReportDocument.CustomWidthMm));
        Assert.Throws<InvalidDataException>(() => JsonDesignStore.Load(Encoding.UTF8.GetBytes(node.ToJsonString())));
    }

    [Fact]
    public void LegacyXmlReaderRefusesADocumentThatIsNoPrintDefinition()
    {
        Assert.Throws<InvalidOperationException>(() => PrintDefineXmlReader.Read(XDocument.Parse("<PrintData><Page/></PrintData>")));
    }

    [Fact]
    public void ResolveAppliesValuesToTheDesignObjects()
    {
        var data = Data(
            new PrintDataValue { Name = "title", Type = "STR", Value = "Invoice 43" },
            new PrintDataValue { Name = "row", Type = "STR", Value = "first", IndexX = 0, IndexY = 0 },
            new PrintDataValue { Name = "row", Type = "STR", Value = "third", IndexX = 0, IndexY = 2 });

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
        var page = PrintDataStore.Resolve(Data(new PrintDataValue { Name = "row", Type = "STR", Value = "x", IndexX = 0, IndexY = 3 })).Single();

        Assert.DoesNotContain(page.Document.Objects, o => o.Name == "row");
        Assert.Contains(page.Diagnostics, d => d.Contains("'row-0-3'"));
    }

    [Fact]
    public void ResolveFillsTheAddressedCellOfAnObjectRepeatedBothWays()
    {
        var data = Data(new PrintDataValue { Name = "cell", Type = "STR", Value = "b2", IndexX = 1, IndexY = 1 });
        data.Definition!.Objects.Add(new ReportObject { Kind = ReportObjectKind.Text, Name = "cell", X = 100, Y = 40, RepeatCount = 2, RepeatCountX = 2, RepeatBothDirections = true, RepeatIntervalX = 12, RepeatIntervalY = 6 });

        var cell = PrintDataStore.Resolve(data).Single().Document.Objects.Single(o => o.Name == "cell");

        Assert.Equal(("b2", 112d, 46d), (cell.Text, cell.X, cell.Y));
    }

    [Fact]
    public void ValidateRefusesBrokenPages()
    {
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
        Assert.Equal(new[] { "Format", "Version" }, json.RootElement.EnumerateObject().Take(2).Select(p => p.Name));
        var value = json.RootElement.GetProperty("Pages")[0].GetProperty("Values")[0];
        Assert.Equal("Invoice 43", value.GetProperty("Value").GetString());
        Assert.Equal(PrintDataStore.SaveJson(data), File.ReadAllBytes(path));
        Assert.Null(data.Format);
    }

    [Fact]
    public void LoadDetectsXmlJsonAndZlibInput()
    {
        var dtd = Encoding.UTF8.GetBytes("<!DOCTYPE PrintData [<!ENTITY e \"x\">]><PrintData/>");

        var xml = Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(dtd));
        var zlib = Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(Zlib(dtd)));
        var json = Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(Encoding.UTF8.GetBytes("{ \"Pages\": [")));

        Assert.IsType<XmlException>(xml.InnerException);
        Assert.IsType<XmlException>(zlib.InnerException);
        Assert.Equal("Invalid JSON print data.", json.Message);
    }

    [Fact]
    public void LoadRefusesInputPastTheExpandedSizeCap()
    {
        var large = Encoding.UTF8.GetBytes("<PrintData>" + new string(' ', 4096) + "</PrintData>");

        Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(large, 1024));
        Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(new MemoryStream(large), 1024));
        var bomb = Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(Zlib(large), 1024));
        Assert.Null(bomb.InnerException);
        Assert.Throws<ArgumentOutOfRangeException>(() => PrintDataStore.Load(large, 0));
    }

    [Fact]
    public void LoadRefusesZlibWithABadHeaderOrChecksum()
    {
        var packed = Zlib(Encoding.UTF8.GetBytes("<PrintData/>"));
        packed[^1] ^= 0xFF;

        Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(packed));
        Assert.Throws<InvalidDataException>(() => PrintDataStore.Load(new byte[] { 0x78, 0x9D, 1, 2, 3, 4, 5 }));
    }

    [Fact]
    public void LoadXmlRefusesAnotherRootElement()
    {
        Assert.Throws<InvalidDataException>(() => PrintDataStore.LoadXml(Encoding.UTF8.GetBytes("<Something/>")));
    }

    [Fact]
    public void SampleDocumentsHavePagesAndObjects()
    {
        var sample = SampleDocumentFactory.Create();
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
        byte[] Load(string name) => Encoding.UTF8.GetBytes(name.EndsWith(".json") ? "{\"Data\":{}}" : "<PrintData/>");

        Assert.Throws<InvalidOperationException>(() => Pelrira.Reports.Maui.Engine.Samples.LegacySampleFactory.CreateAdvertising(Load));
    }

    [Fact]
    public void InspectorAndProbeTellDesignsAndPrintDataApart()
    {
        var design = Encoding.UTF8.GetBytes("<printdefine><PrintSetting/></printdefine>");
        var printXml = Encoding.UTF8.GetBytes("<printdata><Page/></printdata>");
        var printJson = PrintDataStore.SaveJson(Data());

        Assert.True(ReportFileInspector.Inspect(design).IsDefine);
        Assert.Equal(ReportFileKind.PrintDataXml, ReportFileInspector.Inspect(printXml).Kind);
        Assert.True(ReportFileInspector.Inspect(new MemoryStream(printJson)).IsPrintData);
        Assert.False(ReportFileInspector.Inspect(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(Design()))).IsValid);
        Assert.Equal(ReportsXmlKind.PrintDefine, ReportsXmlProbe.Detect(new MemoryStream(design)));
        Assert.Equal(ReportsXmlKind.PrintData, ReportsXmlProbe.Detect(new MemoryStream(printXml)));
        Assert.Equal(ReportsXmlKind.Unknown, ReportsXmlProbe.Detect(new MemoryStream(Encoding.UTF8.GetBytes("<other/>"))));
    }

    [Fact]
    public void InspectorReportsUnreadableFilesAsInvalid()
    {
        var inspection = ReportFileInspector.Inspect(Path.Combine(folder, "missing.xml"));

        Assert.Equal((ReportFileKind.Unknown, false), (inspection.Kind, inspection.IsValid));
        Assert.False(ReportFileInspector.Inspect(Encoding.UTF8.GetBytes("{ broken")).IsValid);
    }

    [Fact]
    public void ProductIsInTrialWithoutALicenceAndRefusesAnUnsignedOne()
    {
        Assert.True(ReportsProductInfo.IsTrial);
        var licence = Path.Combine(folder, "licence.json");
        File.WriteAllText(licence, "{\"version\":1,\"payload\":\"e30=\",\"signature\":\"AAAA\"}");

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
        var hooks = new ImageUrlHooks
        {
            ResolveHost = host => [System.Net.IPAddress.Parse(host == "images.example" ? "93.184.216.34" : "10.0.0.5")],
            Download = (uri, policy) => [0x89, 0x50, 0x4E, 0x47]
        };

        UntrustedImageSourcePolicy.ResolveUrlImages(page, ImageUrlPolicy.ServerFromEnvironment(), hooks);

        Assert.Equal(Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), document.Objects[0].ImageDataBase64);
        Assert.Equal((string.Empty, false), (document.Objects[1].ImageDataBase64, document.Objects[1].Visible));
        Assert.Contains(page.Diagnostics, d => d.Contains("intranet") && d.Contains("not a public address"));
    }

    [Fact]
    public void PaperSizesAreTheRealOnesInMillimetres()
    {
        Assert.Equal((210d, 297d), (new ReportDocument { Paper = PaperKind.A4Portrait }.WidthMm, new ReportDocument { Paper = PaperKind.A4Portrait }.HeightMm));
        Assert.Equal((364d, 257d), PaperCatalog.GetSize(PaperKind.B4Landscape));
        Assert.Equal((100d, 148d), PaperCatalog.GetSize(PaperKind.PostcardPortrait));
        Assert.Equal(99d, new ReportDocument { Paper = PaperKind.Custom, CustomWidthMm = 99 }.WidthMm);
    }

    [Fact]
    public void LineHitTestFollowsTheSegment()
    {
        var line = new ReportObject { Kind = ReportObjectKind.Line, X = 0, Y = 0, Width = 100, Height = 100 };

        Assert.True(line.Contains(51, 49));
        Assert.False(line.Contains(60, 40));
        Assert.False(line.Contains(103, 103));
    }

    [Fact]
    public void FailedWriteLeavesTheExistingFileAndNoTemporaryFile()
    {
        var path = Path.Combine(folder, "kept.json");
        File.WriteAllText(path, "old");

        Assert.Throws<IOException>(() => FileWriter.Write(path, stream =>
        {
            stream.WriteByte(1);
            throw new IOException("disk full");
        }));

        Assert.Equal("old", File.ReadAllText(path));
        Assert.Single(Directory.GetFiles(folder));
    }
}
