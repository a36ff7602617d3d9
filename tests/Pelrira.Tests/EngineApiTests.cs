using System.IO.Compression;
using System.Text.Json;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.Reports.Maui.Engine.Printing;
using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.Maui.Engine.Reports;
using UglyToad.PdfPig;
using Xunit;

namespace Pelrira.Tests;

public class EngineApiTests
{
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

    private static byte[] Design() => JsonSerializer.SerializeToUtf8Bytes(DesignDocument(), new JsonSerializerOptions { IgnoreReadOnlyProperties = true });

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
        var path = Path.Combine(Path.GetTempPath(), $"api-{Guid.NewGuid():N}.pdf");
        report.SavePdf(path);
        Assert.Equal(pages, PdfPages(File.ReadAllBytes(path)));
        File.Delete(path);
        using var stream = new MemoryStream();
        report.SavePdf(stream);
        Assert.Equal(pages, PdfPages(stream.ToArray()));
        Assert.Equal(pages, PdfPages(report.SavePdfAsync().GetAwaiter().GetResult()));
    }

    [Fact]
    public void LoadDefFile_ReadsPathStreamAndBytes()
    {
        var path = Path.Combine(Path.GetTempPath(), $"api-{Guid.NewGuid():N}.json");
        File.WriteAllBytes(path, Design());
        var report = new Report();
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
        Assert.Throws<FileNotFoundException>(() => report.LoadDefFile(path));
    }

    [Fact]
    public void Write_BeforePageStartThrows()
    {
        var report = new Report();
        report.LoadDefFile(Design());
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
        report.Write("Row", "first", 1);
        report.Write("Row", "third", 3L);
        report.Write("Row", "second", 1L, 2L);
        Assert.Throws<ArgumentOutOfRangeException>(() => report.Write("Row", "none", 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => report.WriteAt("Row", "side", 1, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => report.Write("Missing", "x"));
        report.PageEnd();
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
        var html = Path.Combine(Path.GetTempPath(), $"api-{Guid.NewGuid():N}.html");
        Assert.True(report.SaveSVGFile(html));
        Assert.Contains("Beta", File.ReadAllText(html));
        var svgz = Path.ChangeExtension(html, ".svgz");
        Assert.True(report.SaveSVGZFile(svgz));
        using (var gzip = new GZipStream(File.OpenRead(svgz), CompressionMode.Decompress))
        {
            Assert.Contains("Alpha", new StreamReader(gzip).ReadToEnd());
        }
        File.Delete(html);
        File.Delete(svgz);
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
        var objects = report.z_Objects;
        Assert.True(objects.SetObject("Title"));
        objects.z_Text.Text = "Changed";
        objects.z_Text.X = 30;
        Assert.True(objects.SetObject("Rule"));
        objects.z_Line.EndX = 100;
        Assert.True(objects.SetObject("Frame"));
        objects.z_Square.z_LineAttr.Width = 2;
        Assert.True(objects.SetObject("Dot"));
        objects.z_Circle.HatchDensity = 0;
        Assert.True(objects.SetObject("Logo"));
        objects.z_Image.ImageRev = PmImgRevType.LR;
        Assert.True(objects.SetObject("Code"));
        objects.z_Barcode.Code = "67890";
        Assert.True(objects.SetObject("Art"));
        objects.z_ArtText.Text = "BIG";
        Assert.Throws<InvalidOperationException>(() => objects.z_Text);
        Assert.False(objects.SetObject("Missing"));
        report.PageEnd();

        var pages = report.ResolvePages();
        var before = pages[0].Document.Objects;
        var after = pages[1].Document.Objects;
        Assert.Equal(20, before.Single(o => o.Name == "Title").X);
        Assert.Equal(30, after.Single(o => o.Name == "Title").X);
        Assert.Equal(80, after.Single(o => o.Name == "Rule").Width);
        Assert.Equal((0.3, 2d), (before.Single(o => o.Name == "Frame").StrokeWidth, after.Single(o => o.Name == "Frame").StrokeWidth));
        Assert.Equal((false, true), (before.Single(o => o.Name == "Dot").FillEnabled, after.Single(o => o.Name == "Dot").FillEnabled));
        Assert.Equal("LR", after.Single(o => o.Name == "Logo").ImageReverse);
        Assert.Equal("67890", after.Single(o => o.Name == "Code").Text);
        Assert.Equal("BIG", after.Single(o => o.Name == "Art").Text);
        var svg = report.GetSvgPages();
        Assert.DoesNotContain("Changed", svg[0]);
        Assert.Contains("Changed", svg[1]);
    }

    [Fact]
    public void Data_SavesJsonKeepsStateOnABadLoadAndClears()
    {
        var report = TwoPages();
        using (var saved = JsonDocument.Parse(report.SaveJson()))
        {
            var pages = saved.RootElement.GetProperty("Pages");
            Assert.Equal(2, pages.GetArrayLength());
            Assert.Contains(pages[1].GetProperty("Values").EnumerateArray(), v => v.GetProperty("Value").GetString() == "Beta page");
        }
        var path = Path.Combine(Path.GetTempPath(), $"api-{Guid.NewGuid():N}.json");
        report.SaveJson(path);
        using var stream = new MemoryStream();
        report.SaveJson(stream);
        Assert.Equal(File.ReadAllBytes(path), stream.ToArray());
        File.Delete(path);

        Assert.Throws<InvalidDataException>(() => report.LoadData("not print data"u8.ToArray()));
        Assert.Equal(2, report.PageCount);
        report.ClearData();
        Assert.Equal(0, report.PageCount);
        Assert.Equal(ReportLifecycleState.DefinitionLoaded, report.State);
        Assert.Throws<InvalidOperationException>(() => report.SaveJson());
    }

    [Fact]
    public void ExportCanonical_WritesItsFiles()
    {
        var report = new Report();
        var design = Path.Combine(Path.GetTempPath(), $"api-{Guid.NewGuid():N}.json");
        File.WriteAllBytes(design, Design());
        TwoPagesFrom(report, design);
        var directory = Directory.CreateTempSubdirectory("api-canonical").FullName;
        var result = report.ExportCanonical(directory, new CanonicalExportOptions { AllowNativeVectorFallback = true });
        Assert.True(File.Exists(result.PdfPath));
        Assert.True(File.Exists(result.SvgHtmlPath));
        Assert.All(result.SvgPagePaths, path => Assert.True(File.Exists(path)));
        Directory.Delete(directory, true);
        File.Delete(design);
    }

    private static void TwoPagesFrom(Report report, string design)
    {
        report.LoadDefFile(design);
        foreach (var title in new[] { "Alpha page", "Beta page" })
        {
            report.PageStart();
            report.Write("Title", title);
            report.PageEnd();
        }
    }

    [Fact]
    public void Pages_ResolvePrintAndPlanJobs()
    {
        var report = TwoPages();
        var resolved = report.ResolvePages();
        Assert.Equal([1, 2], resolved.Select(p => p.Index));
        Assert.Equal("Beta page", resolved[1].Document.Objects.Single(o => o.Name == "Title").Text);
        var print = report.CreatePrintDocument();
        Assert.Equal(2, print.PageCount);
        var jobs = report.PlanPrintJobs(new PrintJobOptions { Copies = 2 });
        Assert.NotEmpty(jobs);
    }

    private sealed class RecordingBackend : IReportPdfBackend
    {
        public List<string> Titles { get; } = [];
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
        var report = TwoPages(new Report(true, backend));
        Assert.Equal([42], report.SavePdf());
        Assert.Equal(["Alpha page", "Beta page"], backend.Titles);
        report.SwapPdfImage = true;
        Assert.Throws<PlatformNotSupportedException>(() => report.SavePdf());
        Assert.Throws<ArgumentNullException>(() => new Report(false, null));
    }
    // ---- designer logic (Editing) ----

    private static ReportObject Box(double x, double y, double w, double h) => new() { Kind = ReportObjectKind.Rectangle, X = x, Y = y, Width = w, Height = h };

    [Fact]
    public void Editor_AlignsMatchesAndOrdersASelection()
    {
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
        var history = new DesignerHistory<string>(2, value => value);
        history.Capture("a");
        history.Capture("b");
        history.Capture("c");
        Assert.Equal(2, history.UndoCount);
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
        Assert.Equal(7, names.Distinct().Count());
        Assert.Equal(BarcodeKind.Code128, DesignerObjectFactory.CreateFromDrag(DesignerObjectTool.Barcode, 0, 0, 5, 5, n => n).BarcodeKind);
    }

    [Fact]
    public void Geometry_SnapsAndResizesRotatedObjectsAndLineEnds()
    {
        Assert.Equal(10, DesignerGeometry.Snap(14.9, true, 10));
        Assert.Equal(20, DesignerGeometry.Snap(15.1, true, 10));
        Assert.Equal(14.9, DesignerGeometry.Snap(14.9, false, 10));

        // A box turned a quarter: pulling its right handle straight down lengthens it.
        var rotated = Box(0, 0, 20, 10);
        rotated.Rotation = 90;
        var bounds = DesignerGeometry.ResizeRotated(rotated, DesignerResizeHandle.Right, 0, 5);
        Assert.Equal(25, bounds.Width, 6);
        Assert.Equal(10, bounds.Height, 6);

        var line = new ReportObject { Kind = ReportObjectKind.Line, X = 0, Y = 0, Width = 10, Height = 0 };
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
        Assert.False(DesignerInputValidator.ObjectName(document, second, " total ").IsValid);
        Assert.True(DesignerInputValidator.ObjectName(document, first, "TOTAL").IsValid);
        Assert.False(DesignerInputValidator.Number("abc", out _).IsValid);
        Assert.False(DesignerInputValidator.Range(11, 0, 10).IsValid);
        Assert.False(DesignerInputValidator.Color("#12345").IsValid);
        Assert.True(DesignerInputValidator.Color("#A0B0C0").IsValid);
    }

    [Fact]
    public void Shortcut_ResolvesKeys()
    {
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
        var document = new ReportDocument { GridMm = 5, SnapToGrid = true, Objects = [free, locked] };
        DesignerKeyboardGeometry.Change(document, document.Objects, DesignerDirection.Right, resize: false);
        Assert.Equal((10d, 5d), (free.X, free.Y));
        Assert.Equal(3, locked.X);
        document.SnapToGrid = false;
        DesignerKeyboardGeometry.Change(document, [free], DesignerDirection.Left, resize: true);
        Assert.Equal(10 - .26458333333333334, free.Width, 3);
    }

    [Fact]
    public void InspectorSchema_GivesChoicesAndEditors()
    {
        Assert.Equal(["Left", "Center", "Right", "Justify"], PropertyInspectorSchema.Choices(nameof(ReportObject.HorizontalAlignment)));
        Assert.Empty(PropertyInspectorSchema.Choices(nameof(ReportObject.FontFamily)));
        Assert.Equal(PropertyEditorKind.Choice, PropertyInspectorSchema.InferEditorKind(typeof(string), "PrintMode"));
        Assert.Equal(PropertyEditorKind.Choice, PropertyInspectorSchema.InferEditorKind(typeof(BarcodeKind), nameof(ReportObject.BarcodeKind)));
        Assert.Equal(PropertyEditorKind.MultilineText, PropertyInspectorSchema.InferEditorKind(typeof(string), nameof(ReportObject.Text)));
        Assert.Equal(PropertyEditorKind.Color, PropertyInspectorSchema.InferEditorKind(typeof(string), nameof(ReportObject.StrokeColor)));
    }

    [Fact]
    public async Task UnsavedChanges_AsksOnlyWhenDirtyAndFollowsTheChoice()
    {
        var asked = 0;
        Task<UnsavedChangesChoice> Choose(UnsavedChangesChoice choice) { asked++; return Task.FromResult(choice); }
        Assert.True(await UnsavedChangesPolicy.CanDiscardOrCloseAsync(false, () => Choose(UnsavedChangesChoice.Cancel), () => Task.FromResult(false)));
        Assert.Equal(0, asked);
        Assert.False(await UnsavedChangesPolicy.CanDiscardOrCloseAsync(true, () => Choose(UnsavedChangesChoice.Save), () => Task.FromResult(false)));
        Assert.True(await UnsavedChangesPolicy.CanDiscardOrCloseAsync(true, () => Choose(UnsavedChangesChoice.Discard), () => Task.FromResult(false)));
        Assert.False(await UnsavedChangesPolicy.CanDiscardOrCloseAsync(true, () => Choose(UnsavedChangesChoice.Cancel), () => Task.FromResult(true)));
    }
}
