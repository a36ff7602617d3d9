using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Printing;
using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.Maui.Engine.Services;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Reports;

public sealed class Report : IReport
{
    private const string PageLifecycle = "PageStart must be called before writing PELRIRAReport page values.";

    private readonly List<CanonicalOperation> canonicalOperations = new();
    private readonly List<string?> definitionNames = new();
    private PrintDataPage? currentPage;
    private readonly IReportPdfBackend? pdfBackend;
    private ReportObjects? dynamicObjects;

    public Report()
        : this(preserveArtText: false)
    {
    }

    public Report(bool preserveArtText)
    {
        PreserveArtText = preserveArtText;
    }

    public Report(bool preserveArtText, IReportPdfBackend? pdfBackend)
    {
        PreserveArtText = preserveArtText;
        // This overload demands a backend. The other constructors leave it null, so rendering uses
        // Skia.
        this.pdfBackend = pdfBackend ?? throw new ArgumentNullException(nameof(pdfBackend));
    }

    public PrintDataDocument Data { get; private set; } = new();
    public bool PreserveArtText { get; }
    public bool CutByPage { get; set; }
    public bool SwapPdfImage { get; set; }
    public ReportDocument? Definition { get; private set; }
    public int PageCount => Data.Pages.Count;
    public bool IsPageOpen => currentPage is not null;
    public ReportLifecycleState State
    {
        get
        {
            if (currentPage is not null)
            {
                return ReportLifecycleState.PageOpen;
            }

            if (Data.Pages.Count > 0)
            {
                return ReportLifecycleState.Ready;
            }

            return Definition is null ? ReportLifecycleState.Empty : ReportLifecycleState.DefinitionLoaded;
        }
    }

    /// <summary>
    /// Created lazily on first access, and later reset whenever a definition, data or page starts.
    /// </summary>
    public IObjects z_Objects => dynamicObjects ??= new ReportObjects(this);

    /// <summary>
    /// Loads a legacy <c>.Def</c> XML file from disk.
    /// </summary>
    /// <param name="path">Definition path.</param>
    /// <remarks>
    /// Calling this again replaces the current definition.
    /// </remarks>
    public void LoadDefFile(string path)
    {
        var fullPath = Path.GetFullPath(path);
        if (!File.Exists(fullPath))
        {
            throw new FileNotFoundException($"PELRIRAReport definition '{Path.GetFileName(fullPath)}' was not found.", Path.GetFileName(fullPath));
        }

        using var stream = File.OpenRead(fullPath);
        var definition = LoadDefinition(stream, fullPath);
        ReplaceDefinition(definition);
        // Each load appends a slot, so definitionNames lines up one-to-one with load calls for
        // one-based lookup in GetDefFileName.
        definitionNames.Add(fullPath);
        canonicalOperations.Add(new CanonicalOperation(CanonicalOperation.LoadDefinition, fullPath));
    }

    /// <summary>
    /// Loads a legacy <c>.Def</c> XML definition from an in-memory copy of the supplied bytes.
    /// </summary>
    /// <param name="data">Complete definition bytes.</param>
    /// <remarks>
    /// The caller may reuse or release the input array after this call returns. Calling this again replaces
    /// the current definition.
    /// </remarks>
    public void LoadDefFile(byte[] data)
    {
        ArgumentNullException.ThrowIfNull(data);
        using var stream = new MemoryStream(data, writable: false);
        LoadDefFile(stream);
    }

    /// <summary>
    /// Loads a legacy <c>.Def</c> XML definition from a stream without a known file path.
    /// </summary>
    /// <param name="stream">Readable stream positioned at the definition.</param>
    /// <remarks>
    /// The stream is read to completion but not disposed. Calling this again replaces the current definition.
    /// </remarks>
    public void LoadDefFile(Stream stream)
    {
        var definition = LoadDefinition(stream);
        ReplaceDefinition(definition);
        // An anonymous stream clears the operation record, leaving nothing to replay against a
        // file path. The path overload instead records a LoadDefinition operation.
        canonicalOperations.Clear();
        definitionNames.Add(null);
    }

    /// <summary>
    /// Loads a legacy <c>.Def</c> XML definition with a caller-supplied name for forced print-order lookup.
    /// </summary>
    /// <param name="stream">Readable stream positioned at the definition.</param>
    /// <param name="name">Definition name used by page dispatch metadata; may be <see langword="null"/> or blank.</param>
    /// <remarks>
    /// The stream is not disposed. Calling this again replaces the current definition.
    /// </remarks>
    public void LoadDefFile(Stream stream, string? name)
    {
        // The name becomes a full path only for resolving relative image paths. The name is stored
        // in definitionNames as given, so blank or null stays as passed.
        var definition = LoadDefinition(stream, string.IsNullOrWhiteSpace(name) ? null : Path.GetFullPath(name));
        ReplaceDefinition(definition);
        canonicalOperations.Clear();
        // The legacy API deliberately accepts an otherwise unnamed stream.  Keep its slot so later page
        // dispatch matches the PELRIRAReport loaded at the same point instead of sliding by one.
        definitionNames.Add(name);
    }

    private ReportDocument LoadDefinition(Stream stream, string? sourcePath = null)
    {
        EnsureNotInPage();
        ArgumentNullException.ThrowIfNull(stream);
        // Copying into a memory buffer lets the content be sniffed and then parsed from position
        // zero even when the caller's stream cannot seek.
        using var buffered = new MemoryStream();
        stream.CopyTo(buffered);
        buffered.Position = 0;
        // Peeking is nondestructive for seekable, forward-only, stdin-style, and non-seekable streams alike.
        int declaration;
        // leaveOpen keeps the buffered copy usable, because the same bytes are rewound and handed
        // to the chosen parser after sniffing.
        using (var sniff = new StreamReader(buffered, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, 1024, leaveOpen: true))
        {
            do
            {
                declaration = sniff.Read();
            } while (declaration >= 0 && char.IsWhiteSpace((char)declaration));
        }
        buffered.Position = 0;
        // The first non-whitespace character picks the parser: '[' or '{' means native JSON, '<'
        // means PrintDefine XML, anything else is rejected. An empty stream reads -1 and falls
        // through to the rejection.
        if (declaration is '[' or '{')
        {
            ReportDocument definition;
            try
            {
                definition = JsonDesignStore.Load(buffered, PreserveArtText);
            }
            catch (JsonException exception)
            {
                // The reported line and column are made one-based, so a JsonException at
                // LineNumber 0, BytePositionInLine 4 reads as "line 1, column 5".
                var text = exception.LineNumber is null ? "at an unknown location" : $"at line {exception.LineNumber + 1}, column {exception.BytePositionInLine.GetValueOrDefault() + 1}";
                var location = sourcePath is null ? "PELRIRAReport JSON input" : $"PELRIRAReport JSON definition '{Path.GetFileName(sourcePath)}'";
                throw new InvalidDataException($"{location} is malformed {text}.", exception);
            }
            catch (InvalidDataException exception) when (!ContainsCjkCharacter(exception.Message))
            {
                throw new InvalidDataException($"Malformed PELRIRAReport JSON: {exception.Message}", exception);
            }
            catch (InvalidDataException exception) when (sourcePath is not null)
            {
                throw new InvalidDataException($"PELRIRAReport JSON definition '{Path.GetFileName(sourcePath)}' is invalid: {exception.Message}", exception);
            }
            // Relative image paths are resolved against the definition's own directory, and only
            // when a path is known. Stream loads without a name keep their paths as written.
            if (sourcePath is not null)
            {
                RootImagePaths(definition, Path.GetDirectoryName(sourcePath));
            }
            return definition;
        }
        if (declaration != '<')
        {
            throw new InvalidDataException("PELRIRAReport definition is not a PrintDefine XML document or native JSON design.");
        }
        var document = ReportsXmlDocument.Load(buffered);
        if (document.Kind != ReportsXmlKind.PrintDefine)
        {
            throw new InvalidDataException("The XML root element is not PrintDefine.");
        }
        var parsed = PrintDefineXmlReader.Read(document.Document, PreserveArtText);
        if (sourcePath is not null)
        {
            RootImagePaths(parsed, Path.GetDirectoryName(sourcePath));
        }
        // Image validation runs only for XML definitions. The JSON branch returns before reaching
        // this call.
        ImageValidator.ThrowForInvalidImages(parsed, sourcePath, false);
        return parsed;
    }

    private static bool ContainsCjkCharacter(string message) => message.Any(IsCjkCharacter);

    /// <summary>
    /// The ranges are Hiragana/Katakana (3040–30FF), CJK Unified Ideographs (4E00–9FFF) and
    /// Halfwidth/Fullwidth Forms (FF00–FFEF).
    /// </summary>
    private static bool IsCjkCharacter(char character) =>
        character is >= '\u3040' and <= '\u30FF' or >= '\u4E00' and <= '\u9FFF' or >= '\uFF00' and <= '\uFFEF';

    private static void RootImagePaths(ReportDocument document, string? directory)
    {
        PathRewriter.ResolveDocumentPaths(document, directory);
    }

    /// <summary>
    /// The data document follows the new definition only while no page has been closed. Closed
    /// pages keep the definition they were written against.
    /// </summary>
    private void ReplaceDefinition(ReportDocument definition)
    {
        // Reset runs before the swap so object state tied to the previous definition is dropped.
        dynamicObjects?.Reset();
        Definition = definition;
        if (Data.Pages.Count == 0)
        {
            Data.Definition = Definition;
        }
    }

    /// <summary>
    /// Loads a legacy <c>.Rdo</c> XML data file from disk.
    /// </summary>
    /// <param name="path">Data file path.</param>
    public void LoadData(string path) => ReplaceData(PrintDataStore.Load(path, PreserveArtText));
    /// <summary>
    /// Loads legacy <c>.Rdo</c> XML data bytes.
    /// </summary>
    /// <param name="data">Complete data document bytes.</param>
    public void LoadData(byte[] data) => ReplaceData(PrintDataStore.Load(data, PreserveArtText));
    /// <summary>
    /// Loads legacy <c>.Rdo</c> XML data from a stream.
    /// </summary>
    /// <param name="stream">Readable stream positioned at the data document.</param>
    /// <remarks>The stream is read to completion but not disposed.</remarks>
    public void LoadData(Stream stream) => ReplaceData(PrintDataStore.Load(stream, PreserveArtText));

    /// <summary>
    /// Loads legacy <c>.Rdo</c> XML data with a caller-selected expanded-decompression limit.
    /// </summary>
    /// <param name="path">Data file path.</param>
    /// <param name="maxExpandedBytes">Maximum bytes accepted after decompression; <c>0</c> disables the limit.</param>
    public void LoadData(string path, int maxExpandedBytes)
        => ReplaceData(PrintDataStore.Load(path, PreserveArtText, maxExpandedBytes));

    /// <summary>
    /// Loads legacy <c>.Rdo</c> XML bytes with a caller-selected expanded-decompression limit.
    /// </summary>
    /// <param name="data">Complete data document bytes.</param>
    /// <param name="maxExpandedBytes">Maximum bytes accepted after decompression; <c>0</c> disables the limit.</param>
    public void LoadData(byte[] data, int maxExpandedBytes)
        => ReplaceData(PrintDataStore.Load(data, PreserveArtText, maxExpandedBytes));

    /// <summary>
    /// Loads legacy <c>.Rdo</c> XML from a stream with a caller-selected expanded-decompression limit.
    /// </summary>
    /// <param name="stream">Readable stream positioned at the data document.</param>
    /// <param name="maxExpandedBytes">Maximum bytes accepted after decompression; <c>0</c> disables the limit.</param>
    /// <remarks>The stream is read to completion but not disposed.</remarks>
    public void LoadData(Stream stream, int maxExpandedBytes)
        => ReplaceData(PrintDataStore.Load(stream, PreserveArtText, maxExpandedBytes));

    /// <summary>
    /// Serializes all accumulated data pages as forward-slash legacy <c>.Rdo</c> XML bytes.
    /// </summary>
    public byte[] SaveData()
    {
        RequirePages();
        return PrintDataStore.SaveLegacy(Data);
    }

    /// <summary>
    /// Returns the definition title for a one-based forced print-order page index.
    /// </summary>
    /// <param name="page">One-based page index.</param>
    public string GetDefFileName(int page)
    {
        // Once any page is closed, the first loaded name is always returned and page is ignored.
        // With no names recorded, the data definition's Title is used instead.
        if (Data.Pages.Count > 0)
        {
            return definitionNames.Count > 0 ? definitionNames[0] ?? string.Empty : Data.Definition?.Title ?? string.Empty;
        }

        // page is one-based against the load order, so with two loads page 2 returns the second
        // name. Null names come back as an empty string.
        if (page < 1 || page > definitionNames.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(page), page, "The requested PELRIRAReport definition page does not exist.");
        }
        return definitionNames[page - 1] ?? string.Empty;
    }

    /// <summary>
    /// Starts a consecutively numbered print page. The previous page must be closed first.
    /// </summary>
    public void PageStart()
    {
        // Starting a page while another is open silently replaces the open one, and its buffered
        // values are lost.
        Definition = Definition ?? throw new InvalidOperationException("A PELRIRAReport definition must be loaded before starting a page.");
        currentPage = new PrintDataPage
        {
            Index = Data.Pages.Count + 1,
            Definition = Definition
        };
        dynamicObjects?.Reset();
        canonicalOperations.Add(new CanonicalOperation(CanonicalOperation.PageStart));
    }

    /// <summary>
    /// Buffers one value for the next occurrence of the named non-repeating report object.
    /// </summary>
    /// <param name="name">Exact non-empty object name; duplicates select the first match.</param>
    /// <param name="value">Value to render.</param>
    public void Write(string name, string value)
    {
        if (currentPage is null)
        {
            throw new InvalidOperationException(PageLifecycle);
        }
        ArgumentNullException.ThrowIfNull(name);
        // Duplicate names resolve to the first match in definition order, compared ordinally, so
        // case matters.
        var reportObject = Definition!.Objects.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.Ordinal))
            ?? throw new ArgumentOutOfRangeException(nameof(name), $"Report object '{name}' does not exist.");
        currentPage.Values.Add(new PrintDataValue
        {
            Name = name,
            Type = TypeOf(reportObject.Kind),
            Index = 0,
            Drawing = Drawing(reportObject.Kind, value),
            Value = value
        });
        canonicalOperations.Add(new CanonicalOperation(CanonicalOperation.Write, Name: name, Value: value));
    }

    /// <summary>
    /// Buffers one value for one occurrence of an unqualified repeating report object.
    /// </summary>
    /// <param name="name">Exact repeating object name.</param>
    /// <param name="index">One-based element index; negative values are rejected by this overload.</param>
    public void Write(string name, int index)
        => Write(name, null, index);

    /// <summary>
    /// Buffers a valueless output position for an unqualified repeating detail element.
    /// </summary>
    /// <param name="name">Exact repeating object name.</param>
    /// <param name="index">One-based element index.</param>
    /// <remarks>The printer fills the configured value.</remarks>
    public void Write(string name, long index)
        => Write(name, null, index);

    /// <summary>
    /// Buffers a value for a one-based vertical repeated object.
    /// </summary>
    /// <param name="name">Repeating object name.</param>
    /// <param name="value">Element value.</param>
    /// <param name="index">One-based occurrence index within the signed 32-bit range.</param>
    public void Write(string name, string value, long index)
    {
        // The range check only guards the int cast. Negative and zero values pass through to the
        // int overload, which applies its own rules.
        if (index is < int.MinValue or > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "A PELRIRAReport repeat index must fit in a signed 32-bit integer.");
        }

        Write(name, value, (int)index);
    }

    /// <summary>
    /// Buffers a valueless two-dimensional repeated-object coordinate.
    /// </summary>
    /// <param name="name">Exact repeating object name.</param>
    /// <param name="indexX">One-based horizontal coordinate.</param>
    /// <param name="indexY">One-based vertical coordinate.</param>
    /// <remarks>The source object and page printer determine the produced cell value.</remarks>
    public void Write(string name, long indexX, long indexY)
        => Write(name, null, indexX, indexY);

    /// <summary>
    /// Buffers a value at a one-based two-dimensional coordinate on a repeated object.
    /// </summary>
    /// <param name="name">Exact repeating object name.</param>
    /// <param name="value">Cell value.</param>
    /// <param name="indexX">One-based horizontal coordinate within the signed 32-bit range.</param>
    /// <param name="indexY">One-based vertical coordinate within the signed 32-bit range.</param>
    public void Write(string name, string value, long indexX, long indexY)
    {
        // Arguments are one-based here and converted to zero-based, so (1,1) writes cell (0,0).
        if (indexX is < 1 or > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(indexX), "A PELRIRAReport repeat index must be one or greater and fit in a signed 32-bit integer.");
        }

        if (indexY is < 1 or > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(indexY), "A PELRIRAReport repeat index must be one or greater and fit in a signed 32-bit integer.");
        }

        WriteAt(name, value, (int)indexX - 1, (int)indexY - 1);
    }

    /// <summary>
    /// Buffers one value at a zero-based two-dimensional coordinate on a repeated object.
    /// </summary>
    /// <param name="name">Exact repeating object name.</param>
    /// <param name="value">Cell value.</param>
    /// <param name="indexX">Zero-based horizontal coordinate.</param>
    /// <param name="indexY">Zero-based vertical coordinate.</param>
    /// <remarks>The object must have two-dimensional repeats or repeat only in the vertical direction at index zero.</remarks>
    public void WriteAt(string name, string value, int indexX, int indexY)
    {
        if (currentPage is null)
        {
            throw new InvalidOperationException(PageLifecycle);
        }
        ArgumentNullException.ThrowIfNull(name);
        if (indexX < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(indexX));
        }
        if (indexY < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(indexY));
        }
        var reportObject = Definition!.Objects.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.Ordinal))
            ?? throw new ArgumentOutOfRangeException(nameof(name), $"Report object '{name}' does not exist.");
        // Objects without two-way repeats accept only column zero, meaning vertical repetition
        // only.
        if (!reportObject.RepeatBothDirections && indexX != 0)
        {
            throw new ArgumentOutOfRangeException(nameof(indexX), $"Report object '{name}' is not repeated horizontally.");
        }
        currentPage.Values.Add(new PrintDataValue
        {
            Name = name,
            Type = TypeOf(reportObject.Kind),
            IndexX = indexX,
            IndexY = indexY,
            Drawing = Drawing(reportObject.Kind, value),
            Value = value
        });
        // The operation record stores the coordinates one-based again, matching what callers of
        // the one-based overloads passed.
        canonicalOperations.Add(new CanonicalOperation(CanonicalOperation.Write, Name: name, Value: value, IndexX: indexX + 1, IndexY: indexY + 1));
    }

    /// <summary>
    /// Buffers a value for the named object, resolving only an unqualified repeating object.
    /// </summary>
    /// <param name="name">Exact repeating object name.</param>
    /// <param name="value">Element value; <see langword="null"/> emits a valueless output position.</param>
    /// <param name="index">One-based repeating-object index. Negative values are rejected here even when
    /// the name belongs to a non-repeating object.</param>
    public void Write(string name, string? value, int index)
    {
        if (currentPage is null)
        {
            throw new InvalidOperationException(PageLifecycle);
        }
        ArgumentNullException.ThrowIfNull(name);

        if (index < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "A PELRIRAReport repeat index cannot be negative.");
        }

        var definitions = Definition!.Objects.Where(item => string.Equals(item.Name, name, StringComparison.Ordinal)).ToList();
        var report = definitions.FirstOrDefault();
        // Only the first definition with the name decides whether the object counts as repeating,
        // even when later duplicates differ.
        var repeating = report is not null && (report.RepeatCount > 0 || report.RepeatCountX > 0 || report.RepeatBothDirections) ? report : null;
        if (repeating is not null)
        {
            // Repeating objects reject index 0. Non-repeating objects accept it and map it to slot
            // 0, the same slot as index 1.
            if (index < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "A PELRIRAReport repeat index must be one or greater and fit in a signed 32-bit integer.");
            }
            // Two-way repeating objects store the one-based index as a flat zero-based Index
            // rather than as an X/Y pair.
            if (repeating.RepeatBothDirections)
            {
                currentPage.Values.Add(new PrintDataValue
                {
                    Name = name,
                    Type = TypeOf(repeating.Kind),
                    Index = index - 1,
                    Drawing = Drawing(repeating.Kind, value),
                    Value = value
                });
                canonicalOperations.Add(new CanonicalOperation(CanonicalOperation.Write, null, name, value, index));
                return;
            }
            // Vertical-only objects place the index in IndexY with column zero. Index 3 becomes
            // IndexY 2.
            currentPage.Values.Add(new PrintDataValue
            {
                Name = name,
                Type = TypeOf(repeating.Kind),
                IndexX = 0,
                IndexY = index - 1,
                Drawing = Drawing(repeating.Kind, value),
                Value = value
            });
            canonicalOperations.Add(new CanonicalOperation(CanonicalOperation.Write, null, name, value, index));
            return;
        }

        var legacyIndex = index == 0 ? 0 : index - 1;
        var reportObject = definitions.FirstOrDefault()
            ?? throw new ArgumentOutOfRangeException(nameof(name), $"Report object '{name}' does not exist.");
        currentPage.Values.Add(new PrintDataValue
        {
            Name = name,
            Type = TypeOf(reportObject.Kind),
            Index = legacyIndex,
            Drawing = Drawing(reportObject.Kind, value),
            Value = value
        });
        canonicalOperations.Add(new CanonicalOperation(CanonicalOperation.Write, null, name, value, index));
    }

    /// <summary>
    /// Closes the current page and appends its buffered values to the data document.
    /// </summary>
    public void PageEnd()
    {
        if (currentPage is null)
        {
            throw new InvalidOperationException(PageLifecycle);
        }
        // Dynamic object output is added before grouping so those values are merged along with the
        // explicit writes.
        dynamicObjects?.WritePrintData(currentPage);
        currentPage.Values = PrintDataStore.GroupValues(currentPage.Values);
        // Only a closed page is added to Data.Pages, so PageCount and State never count the page
        // still being filled.
        Data.Pages.Add(currentPage);
        currentPage = null;
        canonicalOperations.Add(new CanonicalOperation(CanonicalOperation.PageEnd));
    }

    /// <summary>
    /// Discards accumulated data while retaining the loaded definition and metadata.
    /// </summary>
    public void ClearData()
    {
        EnsureNotInPage();
        Data = new PrintDataDocument
        {
            Definition = Definition
        };
        // Only the most recent LoadDefinition survives, so a later export can still replay loading
        // the definition without any page operations.
        var latest = canonicalOperations.LastOrDefault(item => item.Kind == CanonicalOperation.LoadDefinition);
        canonicalOperations.Clear();
        if (latest is not null)
        {
            canonicalOperations.Add(latest);
        }
    }

    /// <summary>
    /// Validates accumulated data and resolves it to independent definition/value documents.
    /// </summary>
    public IReadOnlyList<ResolvedReportPage> ResolvePages()
    {
        // Canonicalize false goes through the in-page check and the template path. The PDF/SVG
        // paths use true, which requires closed pages.
        var pages = ResolvePagesInternal(canonicalize: false);
        foreach (var page in pages)
        {
            page.Diagnostics.AddRange(BarcodeTextReader.EnumerateBarcodeTexts(page.Document));
        }
        foreach (var page in pages)
        {
            page.Diagnostics.AddRange(PageTextSource.EnumerateTextNames(page.Document));
        }
        return pages;
    }

    private IReadOnlyList<ResolvedReportPage> ResolvePagesInternal(bool canonicalize = false)
    {
        if (canonicalize)
        {
            RequirePages();
        }
        else
        {
            EnsureNotInPage();
            // With a definition but no closed pages, a single template page is resolved and its
            // image issues are reported, instead of the RequirePages failure.
            if (Data.Pages.Count == 0 && Definition is not null)
            {
                var template = PrintDataStore.ResolvePage(Definition, Data.SourceDirectory, true);
                template.Diagnostics.AddRange(ImageValidator.EnumerateImageIssues(template.Document));
                return new SingleItemList<ResolvedReportPage>(template);
            }
            RequirePages();
        }
        var snapshot = PrintDataStore.Validate(Data, PreserveArtText);
        return PrintDataStore.Resolve(snapshot);
    }

    /// <summary>
    /// Creates the print-preview document from resolved pages.
    /// </summary>
    public MauiPrintDocument CreatePrintDocument() => new(PreparePdfPages(canonicalize: false), true);

    /// <summary>
    /// Plans the virtual job sequence using the current mode and cut flag.
    /// </summary>
    /// <param name="options">Starting pages, duplication, reverse order, and page copies.</param>
    public IReadOnlyList<PlannedPrintJob> PlanPrintJobs(PrintJobOptions options)
        => PrintJobPlanner.Plan(options, PageCount, CutByPage);

    /// <summary>
    /// Serializes the current data to forward-slash legacy <c>.Rdo</c> XML bytes.
    /// </summary>
    public byte[] SaveXml()
    {
        RequirePages();
        return PrintDataStore.SaveXml(Data);
    }

    /// <summary>
    /// Writes current data to a forward-slash legacy <c>.Rdo</c> XML path.
    /// </summary>
    public void SaveXml(string path)
    {
        RequirePages();
        PrintDataStore.SaveXml(Data, path);
    }

    /// <summary>
    /// Writes current data as legacy <c>.Rdo</c> XML to a writable stream and leaves it open.
    /// </summary>
    public void SaveXml(Stream stream)
    {
        RequirePages();
        PrintDataStore.SaveXml(Data, stream);
    }

    /// <summary>
    /// Serializes the current data as deterministic, case-sensitive native PELRIRAReport JSON bytes.
    /// </summary>
    public byte[] SaveJson()
    {
        RequirePages();
        return PrintDataStore.SaveJson(Data);
    }

    /// <summary>
    /// Writes current data as native PELRIRAReport JSON to a specified path.
    /// </summary>
    public void SaveJson(string path)
    {
        RequirePages();
        PrintDataStore.SaveJson(Data, path);
    }

    /// <summary>
    /// Writes current data as native PELRIRAReport JSON to a writable stream and leaves it open.
    /// </summary>
    public void SaveJson(Stream stream)
    {
        RequirePages();
        PrintDataStore.SaveJson(Data, stream);
    }

    /// <summary>
    /// Renders resolved pages to PDF bytes.
    /// </summary>
    public byte[] SavePdf(PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
        => RenderPdfBytes(ConfigurePdfOptions(options), cancellationToken);

    /// <summary>
    /// Renders resolved pages to a specified PDF path.
    /// </summary>
    public void SavePdf(string path, PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
    {
        RequirePdfSupport();
        RequirePages();
        // Pages are prepared before the file is opened, so a validation failure leaves no partial
        // file behind.
        cancellationToken.ThrowIfCancellationRequested();
        var pages = PreparePdfPages(canonicalize: true);
        FileWriter.Write(path, stream => RenderPdf(pages, stream, options ?? new PdfRenderOptions(), cancellationToken));
    }

    /// <summary>
    /// Renders resolved pages into a caller-owned writable PDF stream without closing the stream.
    /// </summary>
    public void SavePdf(Stream stream, PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
    {
        RequirePdfSupport();
        cancellationToken.ThrowIfCancellationRequested();
        // This stream overload skips the explicit RequirePages call. Empty data is still rejected
        // inside resolution with canonicalize set to true.
        var pages = PreparePdfPages(canonicalize: true);
        RenderPdf(pages, stream, options ?? new PdfRenderOptions(), cancellationToken);
    }

    private byte[] RenderPdfBytes(PdfRenderOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var stream = new MemoryStream();
        RenderPdf(PreparePdfPages(canonicalize: true), stream, options, cancellationToken);
        return stream.ToArray();
    }

    /// <summary>
    /// Renders resolved pages to PDF bytes in a background task.
    /// </summary>
    public Task<byte[]> SavePdfAsync(PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
    {
        RequirePdfSupport();
        cancellationToken.ThrowIfCancellationRequested();
        // Pages are resolved on the calling thread before the task starts, so later writes to this
        // Report cannot change the pages being rendered.
        var pages = PreparePdfPages(canonicalize: true);
        return Task.Run(() =>
        {
            using var stream = new MemoryStream();
            RenderPdf(pages, stream, options ?? new PdfRenderOptions(), cancellationToken);
            return stream.ToArray();
        }, cancellationToken);
    }

    /// <summary>
    /// Renders resolved pages into a caller-owned writable stream in a background task.
    /// </summary>
    public Task SavePdfAsync(Stream stream, PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
    {
        RequirePdfSupport();
        ArgumentNullException.ThrowIfNull(stream);
        cancellationToken.ThrowIfCancellationRequested();
        var pages = PreparePdfPages(canonicalize: true);
        return Task.Run(
            () => RenderPdf(pages, stream, options ?? new PdfRenderOptions(), cancellationToken),
            cancellationToken);
    }

    /// <summary>
    /// Renders resolved pages to PDF bytes on a background task and writes them to the specified path.
    /// </summary>
    public Task SavePdfAsync(string path, PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
    {
        RequirePdfSupport();
        cancellationToken.ThrowIfCancellationRequested();
        var pages = PreparePdfPages(canonicalize: true);
        return FileWriter.WriteAsync(
            path,
            stream => Task.Run(() => RenderPdf(pages, stream, options ?? new PdfRenderOptions(), cancellationToken), cancellationToken),
            cancellationToken);
    }

    public IReadOnlyList<string> GetSvgPages()
    {
        var renderer = new SvgReportRenderer();
        return PreparePdfPages(canonicalize: true).Select(page => renderer.Render(page.Document)).ToArray();
    }

    public bool SaveSVGFile(string path)
    {
        var pages = PreparePdfPages(canonicalize: true).Select(static page => page.Document).ToArray();
        new SvgReportRenderer().SaveHtml(pages, path);
        return true;
    }

    public bool SaveSVGZFile(string path)
    {
        var pages = PreparePdfPages(canonicalize: true).Select(static page => page.Document).ToArray();
        new SvgReportRenderer().SaveSvgz(pages, path);
        return true;
    }

    /// <summary>
    /// Exports the recorded canonical operation sequence together with PDF and HTML renderings of the pages.
    /// </summary>
    public CanonicalExportResult ExportCanonical(string outputDirectory, CanonicalExportOptions options)
    {
        // Export needs at least one closed page because the first page's size sets the exported
        // canvas dimensions.
        RequireNoOpenPage();
        var pages = PreparePdfPages(canonicalize: false);
        var first = pages[0].Document;
        void WritePdfAndHtml(string pdfPath, string htmlPath)
        {
            using (var stream = File.Create(pdfPath))
            {
                // The export always uses the Skia renderer with default options, whatever
                // pdfBackend is configured.
                new SkiaPdfRenderer().Render(pages, stream, new PdfRenderOptions(), default);
            }
            new SvgReportRenderer().SaveHtml(pages.Select(page => page.Document).ToArray(), htmlPath);
        }
        return CanonicalExporter.Export(
            outputDirectory,
            first.WidthMm,
            first.HeightMm,
            canonicalOperations.ToArray(),
            options,
            WritePdfAndHtml);
    }

    /// <summary>
    /// Each page's document is cloned so renderers can change layout state without touching the
    /// stored resolved data, and the diagnostics list is copied for the same reason.
    /// </summary>
    private IReadOnlyList<ResolvedReportPage> PreparePdfPages(bool canonicalize = false)
        => ResolvePagesInternal(canonicalize).Select(static page => new ResolvedReportPage
        {
            Index = page.Index,
            Document = page.Document.Clone(),
            Diagnostics = page.Diagnostics.ToList()
        }).ToArray();

    private void ReplaceData(PrintDataDocument document)
    {
        EnsureNotInPage();
        dynamicObjects?.Reset();
        // Loaded data is validated before anything else is replaced, so a failed load keeps the
        // previous state.
        Data = PrintDataStore.Validate(document, PreserveArtText);
        // When the data has no top-level definition, the first page that carries one supplies it.
        // Definition may end up null.
        Definition = Data.Definition
            ?? Data.Pages.Select(static page => page.Definition).FirstOrDefault(static item => item is not null);
        // Name slots are reset to a single entry for the loaded data's title, which replaces any
        // load-order history.
        definitionNames.Clear();
        definitionNames.Add(Definition?.Title);
        canonicalOperations.Clear();
    }

    private void RequireNoOpenPage()
    {
        EnsureNotInPage();
        RequirePages();
    }

    private void RequirePages()
    {
        if (Data.Pages.Count == 0)
        {
            throw new InvalidOperationException("A PrintData document must contain at least one closed page.");
        }
    }

    private PdfRenderOptions ConfigurePdfOptions(PdfRenderOptions? options)
    {
        RequirePdfSupport();
        return options ?? new PdfRenderOptions();
    }

    private void RequirePdfSupport()
    {
        // SwapPdfImage needs an injected backend that reports image spill support. The built-in
        // Skia path cannot honour it, so it fails fast.
        if (SwapPdfImage && pdfBackend?.SupportsImageSpill != true)
        {
            throw new PlatformNotSupportedException("SwapPdfImage requires a platform PDF backend that can emit V6-compatible image spill informational text.");
        }
    }

    private void RenderPdf(
        IReadOnlyList<ResolvedReportPage> pages,
        Stream destination,
        PdfRenderOptions options,
        CancellationToken cancellationToken)
    {
        RequirePdfSupport();
        if (pdfBackend is not null)
        {
            pdfBackend.Render(pages.Select(static page => page.Document).ToArray(), destination, options, SwapPdfImage, cancellationToken);
            return;
        }

        new SkiaPdfRenderer().Render(pages, destination, options, cancellationToken);
    }

    private void EnsureNotInPage()
    {
        if (currentPage is not null)
        {
            throw new InvalidOperationException("Close the current PELRIRAReport print page before accessing or serializing accumulated data.");
        }
    }

    internal ReportDocument PrepareDefinition(bool detach)
    {
        if (Definition is null)
        {
            throw new InvalidOperationException("A PELRIRAReport definition must be loaded before accessing report objects.");
        }
        if (detach)
        {
            // Detaching clones the definition so edits through the object model affect only open
            // and future pages. The recorded operations no longer describe it, so they are
            // cleared.
            canonicalOperations.Clear();
            Definition = Definition.Clone();
            if (currentPage is not null)
            {
                currentPage.Definition = Definition;
            }
            if (Data.Pages.Count == 0)
            {
                Data.Definition = Definition;
            }
        }
        return Definition;
    }

    internal void ClearPendingOperations()
    {
        if (currentPage is null)
        {
            throw new InvalidOperationException(PageLifecycle);
        }
        canonicalOperations.Clear();
    }

    /// <summary>
    /// Image, barcode and art-text objects draw only when the value is non-empty. A null value
    /// still counts as drawing, and other kinds always draw.
    /// </summary>
    private static bool Drawing(ReportObjectKind kind, string? value)
        => kind is not ReportObjectKind.Image and not ReportObjectKind.Barcode and not ReportObjectKind.ArtText || value != String.Empty;
    /// <summary>
    /// Legacy type codes: anything that is not an image, barcode or art text is written as STR.
    /// </summary>
    private static string TypeOf(ReportObjectKind kind) => kind switch { ReportObjectKind.Image => "PIC", ReportObjectKind.Barcode => "BAR", ReportObjectKind.ArtText => "ART", _ => "STR" };
}
