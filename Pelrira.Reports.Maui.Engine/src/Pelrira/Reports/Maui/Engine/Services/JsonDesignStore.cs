/*
 * Reads and writes report designs as JSON, keeping the in-memory model in millimetres while the
 * file may hold pixel coordinates. Loading parses the text, rejects versions above 13.5, extracts
 * preserved or substituted content, validates, deserializes, records each object's source JSON
 * shape, fills a few missing defaults, re-adds preserved items and converts units, dropping
 * ArtText objects unless preserveArtText is set. Saving runs in reverse: normalise, convert back
 * to pixels when the document was read from pixels, serialize, then reapply recorded shapes
 * against cached default nodes.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Encodings.Web;
using App.Text;
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Services;

/// <summary>Loads and saves the JSON report-design format.</summary>
public static class JsonDesignStore
{
    /// <summary>
    /// Shared by every load and save; DoubleJsonConverter is added in the static constructor, so
    /// double values are always routed through it.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, IgnoreReadOnlyProperties = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>
    /// Cache of serialized default instances keyed by type and options instance; every caller gets
    /// the same JsonObject back.
    /// </summary>
    private static readonly Dictionary<(Type, JsonSerializerOptions), JsonObject> DefaultNodes = new();
    /// <summary>
    /// One CSS pixel at 96 per inch in millimetres, about 0.2646; 96 px is 25.4 mm.
    /// </summary>
    private const double MmPerPixel = 25.4d / 96d;

    static JsonDesignStore()
    {
        Options.Converters.Add(new DoubleJsonConverter());
    }

    /// <summary>
    /// Names of double-typed geometry properties read and written by reflection; a non-double or
    /// missing name makes the unit conversions throw.
    /// </summary>
    private static readonly string[] DocumentGeometry = [StringTable.Text11(), StringTable.Text12(), StringTable.Text13(), StringTable.Text14(), StringTable.Text15(), StringTable.Text16(), StringTable.Text17(), StringTable.Text18()];
    private static readonly string[] ObjectGeometry = [StringTable.Text19(), StringTable.Text20(), StringTable.Text21(), StringTable.Text22(), StringTable.Text23(), StringTable.Text24(), StringTable.Text25(), StringTable.Text26(), StringTable.Text27(), StringTable.Text28(), StringTable.Text29(), StringTable.Text30(), StringTable.Text31()];

    public static Task SaveAsync(ReportDocument document, string path, CancellationToken cancellationToken = default) => SaveAsync(document, path, preserveArtText: false, cancellationToken);

    public static async Task SaveAsync(ReportDocument document, string path, bool preserveArtText, CancellationToken cancellationToken = default)
    {
        // Order matters: units are first normalised to millimetres and ArtText filtered, then
        // converted back to pixels only when the source file used pixels.
        var json = Serialize(ConvertToPixels(NormalizeObjectSemantics(PathRewriter.CloneWithRelativePaths(document, path), preserveArtText)));
        await FileWriter.WriteAllTextAsync(path, json, cancellationToken);
    }
    public static Task<ReportDocument> LoadAsync(string path, CancellationToken cancellationToken = default) => LoadAsync(path, preserveArtText: false, cancellationToken);

    public static async Task<ReportDocument> LoadAsync(string path, bool preserveArtText, CancellationToken cancellationToken = default)
    {
        string json;
        // The BOM is honoured, so UTF-16 files also load; a missing file or folder is rethrown
        // with only the file name.
        try { using var reader = new StreamReader(path, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true); json = await reader.ReadToEndAsync(); }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException) { throw new FileNotFoundException($"Report \"{Path.GetFileName(path)}\" could not be opened.", Path.GetFileName(path), exception); }
        // The token is not passed to the read, so cancellation is only observed once reading has
        // finished.
        cancellationToken.ThrowIfCancellationRequested();
        ReportDocument document;
        try { document = Deserialize(json, preserveArtText); }
        catch (InvalidDataException exception) { throw new InvalidDataException($"Report \"{Path.GetFileName(path)}\" is malformed: {exception.Message}", exception); }
        // Relative paths in the design are resolved against the file's location; stream loads skip
        // this step.
        PathRewriter.ResolveDocumentPathsFromFile(document, path);
        return document;
    }

    public static ReportDocument Load(Stream stream) => Load(stream, preserveArtText: false);
    public static ReportDocument Load(byte[] data) => Load(data, preserveArtText: false);
    public static ReportDocument Load(Stream stream, bool preserveArtText)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // leaveOpen keeps the caller's stream usable after loading; disposing it stays the
        // caller's job.
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true);
        return Deserialize(reader.ReadToEnd(), preserveArtText);
    }
    public static ReportDocument Load(byte[] data, bool preserveArtText)
    {
        ArgumentNullException.ThrowIfNull(data);
        // Wraps the bytes read-only so the stream overload does all the work.
        using var stream = new MemoryStream(data, writable: false);
        return Load(stream, preserveArtText);
    }

    public static async Task<ReportDocument> LoadAsync(Stream stream, CancellationToken cancellationToken = default) => await LoadAsync(stream, preserveArtText: false, cancellationToken);
    public static async Task<ReportDocument> LoadAsync(Stream stream, bool preserveArtText, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream);
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true);
        var json = await reader.ReadToEndAsync();
        cancellationToken.ThrowIfCancellationRequested();
        return Deserialize(json, preserveArtText);
    }

    private static ReportDocument Deserialize(string json, bool preserveArtText)
    {
        JsonObject? root;
        // A root that is valid JSON but not an object yields null and reaches the validator
        // unchanged; syntax errors are reported with 1-based line and position.
        try { root = JsonNode.Parse(json) as JsonObject; }
        catch (JsonException exception) { throw new InvalidDataException($"{StringTable.Text32()}{(exception.LineNumber ?? 0) + 1}{StringTable.Text33()}{(exception.BytePositionInLine ?? 0) + 1}{StringTable.Text34()}", exception); }
        if (root?[StringTable.Text35()] is JsonValue versionValue && versionValue.TryGetValue<string>(out var version) && IsNewerThanSupported(version))
            throw new InvalidDataException(StringTable.Text36() + version + StringTable.Text37());
        List<ReportJsonSupport.SubstitutedValue> substitutedValues = [];
        bool repaired = false;
        // Extraction edits root in place; with a null root all three results stay empty or false,
        // so root! below is never reached.
        var preservedObjects = root is null ? new List<ReportJsonSupport.PreservedObject>() : ReportJsonSupport.ExtractPreservedAll(root, out substitutedValues, out repaired);
        // Re-serialize only when the tree changed, so validation and deserialization see the
        // edited text rather than the original.
        if (preservedObjects.Count > 0 || substitutedValues.Count > 0 || repaired) json = root!.ToJsonString(null);
        ReportJsonValidator.ValidateDocument(json);
        using var jsonDocument = JsonDocument.Parse(json);
        var document = JsonSerializer.Deserialize<ReportDocument>(json, Options) ?? throw new InvalidDataException(StringTable.Text38());
        // Shapes and barcode flags are read from the same edited JSON, pairing array entries with
        // deserialized objects by index, before preserved items are inserted and could shift
        // positions.
        ReadShapes(document, jsonDocument.RootElement);
        RestoreBarcodeJustify(document, jsonDocument.RootElement);
        ReportJsonSupport.AddPreservedObjects(document, preservedObjects);
        ReportJsonSupport.AddPreservedObjects(document, substitutedValues);
        return NormalizeObjectSemantics(document, preserveArtText);
    }

    /// <summary>
    /// True only for dotted all-digit versions above 13.5: "14" and "13.6" are newer, "13.5.1" is
    /// newer, "13.5.0" and "13" are not. Empty strings or any empty or non-digit part, such as
    /// "13..5" or "13.5-beta", count as supported.
    /// </summary>
    internal static bool IsNewerThanSupported(string? version)
    {
        if (string.IsNullOrEmpty(version)) return false;
        string[] parts = version.Split('.');
        if (parts.Any(static part => part.Length == 0 || part.Any(static character => character < '0' || character > '9'))) return false;
        long major = ParseVersionPart(parts[0]);
        long minor = parts.Length > 1 ? ParseVersionPart(parts[1]) : 0;
        return major > 13 || major == 13 && (minor > 5 || minor == 5 && parts.Skip(2).Any(static part => part.Any(static character => character != '0')));
    }

    internal static void RestoreBarcodeJustify(ReportDocument document, JsonElement root)
    {
        // Objects whose JSON entry lacks the justify property get BarcodeTextJustify false, only
        // for barcode kinds 0 to 3. Extra JSON entries beyond document.Objects are ignored.
        if (!root.TryGetProperty(StringTable.Text39(), out var objects) || objects.ValueKind != JsonValueKind.Array) return;
        int index = 0;
        foreach (var element in objects.EnumerateArray())
        {
            if (index >= document.Objects.Count) return;
            var reportObject = document.Objects[index++];
            bool barcode = reportObject.Kind == ReportObjectKind.Barcode && (int)reportObject.BarcodeKind is >= 0 and <= 3;
            if (barcode && element.ValueKind == JsonValueKind.Object && !element.TryGetProperty(StringTable.Text40(), out _))
                reportObject.BarcodeTextJustify = false;
        }
    }

    private static string Serialize(ReportDocument document)
    {
        // Unknown elements stop the save before anything is written; a blank Version is filled in.
        XmlElementDescriptions.ThrowForUnknownElements(new SingleItemList<ReportDocument>(document), StringTable.Text41());
        if (string.IsNullOrWhiteSpace(document.Version)) document.Version = StringTable.Text42();
        // Documents without any recorded shape take the direct serializer path and skip the node
        // round trip.
        if (!NeedsShapeData(document)) return JsonSerializer.Serialize(document, Options);
        var node = JsonSerializer.SerializeToNode(document, Options)!.AsObject();
        WriteShapes(node, document, Options);
        return node.ToJsonString(Options);
    }
    internal static bool NeedsShapeData(ReportDocument? document) => document is not null && (document.SourceShape is not null || document.Objects.Any(static o => o.SourceShape is not null));
    /// <summary>
    /// The factory runs at most once per type and options pair; the lock guards concurrent first
    /// use.
    /// </summary>
    internal static JsonObject GetDefaultNode<T>(Func<T> factory, JsonSerializerOptions options) { lock (DefaultNodes) { if (!DefaultNodes.TryGetValue((typeof(T), options), out var node)) DefaultNodes[(typeof(T), options)] = node = JsonSerializer.SerializeToNode(factory(), options)!.AsObject(); return node; } }
    internal static void ReadShapes(ReportDocument document, JsonElement root)
    {
        if (root.ValueKind != JsonValueKind.Object) return;
        // The document shape records which top-level properties appeared, using the validator's
        // property list.
        JsonObjectShape documentShape = JsonObjectShape.FromElement(root, ReportJsonValidator.HasDocumentProperty);
        JsonElement objects;
        if (root.TryGetProperty(StringTable.Text39(), out objects) && objects.ValueKind == JsonValueKind.Array)
        {
            int index = 0;
            foreach (var element in objects.EnumerateArray())
            {
                if (index >= document.Objects.Count) break;
                var reportObject = document.Objects[index++];
                reportObject.SourceShape = JsonObjectShape.FromElement(element, ReportJsonValidator.HasObjectProperty);
                // A filled object with nonzero hatch density and no fill-style property gets a
                // fill style, noted in FilledStrings so the shape knows the value was supplied
                // rather than read.
                if (!element.TryGetProperty(StringTable.Text43(), out _) && reportObject.FillEnabled && reportObject.HatchDensity != 0) { reportObject.FillStyle = StringTable.Text44(); reportObject.SourceShape.FilledStrings[StringTable.Text43()] = StringTable.Text44(); }
                // Text and ArtText objects without a font size default to 10 pt, noted in Filled
                // the same way.
                if (reportObject.Kind is ReportObjectKind.Text or ReportObjectKind.ArtText && !element.TryGetProperty(StringTable.Text45(), out _)) { reportObject.FontSizePt = 10; reportObject.SourceShape.Filled[StringTable.Text45()] = 10; }
            }
        }
        PreserveDocumentPaperGeometry(document, root, documentShape);
        document.SourceShape = documentShape;
    }

    /// <summary>
    /// For custom paper only, each missing dimension of the first two geometry properties is set to
    /// 210 or 297 and logged as a diagnostic and trace warning. In pixel files the default is
    /// divided by MmPerPixel, e.g. 210 becomes about 793.7, because ConvertToMillimetres runs
    /// afterwards and multiplies it back to 210.
    /// </summary>
    private static void PreserveDocumentPaperGeometry(ReportDocument document, JsonElement root, JsonObjectShape documentShape)
    {
        if (document.Paper != PaperKind.Custom) return;
        bool persistedPixel = string.Equals(document.CoordinateUnit, StringTable.Text46(), StringComparison.OrdinalIgnoreCase);
        foreach (var (name, pixelDefault, unit) in new[] { (StringTable.Text11(), 210d, StringTable.Text47()), (StringTable.Text12(), 297d, StringTable.Text48()) })
        {
            if (root.TryGetProperty(name, out _)) continue;
            double value = persistedPixel ? pixelDefault / MmPerPixel : pixelDefault;
            typeof(ReportDocument).GetProperty(name)!.SetValue(document, value);
            documentShape.Filled[name] = value;
            string message = $"{StringTable.Text49()}{name}{StringTable.Text50()}{unit}{StringTable.Text51()}{pixelDefault.ToString(CultureInfo.InvariantCulture)}{StringTable.Text52()}";
            document.LoadDiagnostics.Add(message); Trace.TraceWarning(message);
        }
    }

    internal static void WriteShapes(JsonObject node, ReportDocument document, JsonSerializerOptions options)
    {
        // Per-object shapes are applied before preserved objects are inserted, since insertion
        // would misalign the index pairing.
        document.SourceShape?.ApplyTo(node, GetDefaultNode(static () => new ReportDocument(), options));
        if (node[StringTable.Text39()] is not JsonArray objects) return;
        var objDefaults = GetDefaultNode(static () => new ReportObject(), options);
        for (int index = 0; index < objects.Count && index < document.Objects.Count; index++) { var shape = document.Objects[index].SourceShape; if (shape is not null && objects[index] is JsonObject obj) shape.ApplyTo(obj, objDefaults); }
        document.SourceShape?.InsertPreservedObjects(objects);
    }
    /// <summary>
    /// Gathers shape paths from the document and then each object, with each object's paths
    /// prefixed by the directive and its index.
    /// </summary>
    internal static void CollectShapeKeys(ReportDocument document, string directive, List<string> before, List<string> after)
    { JsonObjectShape.CollectPaths(document.SourceShape, document.ExtensionData, directive, before, after); for (int index = 0; index < document.Objects.Count; index++) { var reportObject = document.Objects[index]; JsonObjectShape.CollectPaths(reportObject.SourceShape, reportObject.ExtensionData, $"{directive}{StringTable.Text53()}{index}{StringTable.Text54()}", before, after); } }
    private static ReportDocument NormalizeObjectSemantics(ReportDocument document, bool preserveArtText)
    {
        ConvertToMillimetres(document);
        if (preserveArtText) return document;
        // ArtText objects are dropped after conversion, with one warning giving the count.
        int removed = document.Objects.RemoveAll(static reportObject => reportObject.Kind == ReportObjectKind.ArtText);
        if (removed > 0) Trace.TraceWarning($"{StringTable.Text55()}{removed}{StringTable.Text56()}");
        return document;
    }

    /// <summary>
    /// Null or already-millimetre documents are untouched; any unit other than the pixel one
    /// throws. After conversion the pixel unit is kept in PersistedCoordinateUnit so
    /// ConvertToPixels can restore it on save.
    /// </summary>
    internal static void ConvertToMillimetres(ReportDocument? document)
    {
        if (document is null || document.CoordinateUnit.Equals(StringTable.Text57(), StringComparison.OrdinalIgnoreCase)) return;
        if (!document.CoordinateUnit.Equals(StringTable.Text46(), StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException(StringTable.Text58());
        foreach (string name in DocumentGeometry)
        {
            var property = typeof(ReportDocument).GetProperty(name)!;
            property.SetValue(document, PixelsToMillimetres((double)property.GetValue(document)!));
        }
        foreach (var reportObject in document.Objects)
        {
            foreach (string name in ObjectGeometry)
            {
                var property = typeof(ReportObject).GetProperty(name)!;
                property.SetValue(reportObject, PixelsToMillimetres((double)property.GetValue(reportObject)!));
            }
        }
        document.CoordinateUnit = StringTable.Text57();
        document.PersistedCoordinateUnit = StringTable.Text46();
    }

    private static double PixelsToMillimetres(double pixels) => pixels * MmPerPixel;

    /// <summary>
    /// Finds the fewest decimal places whose rounded pixel value converts back to exactly the same
    /// millimetres, e.g. 25.4 mm gives about 96 px, and 96 is returned if 96 × MmPerPixel equals
    /// 25.4. NaN and infinity pass through; if no rounding up to 15 digits round-trips, the raw
    /// quotient is returned.
    /// </summary>
    internal static double MillimetresToPixels(double millimetres)
    {
        double pixels = millimetres / MmPerPixel;
        if (double.IsNaN(pixels) || double.IsInfinity(pixels)) return pixels;
        for (int digits = 0; digits <= 15; digits++)
        {
            double rounded = Math.Round(pixels, digits, MidpointRounding.AwayFromZero);
            if (PixelsToMillimetres(rounded) == millimetres) return rounded;
        }
        return pixels;
    }

    internal static ReportDocument ConvertToPixels(ReportDocument document)
    {
        // Runs only for millimetre documents first read from pixels; otherwise the document is
        // returned as is. PersistedCoordinateUnit is left unchanged.
        if (!string.Equals(document.PersistedCoordinateUnit, StringTable.Text46(), StringComparison.OrdinalIgnoreCase) || !document.CoordinateUnit.Equals(StringTable.Text57(), StringComparison.OrdinalIgnoreCase)) return document;
        foreach (string name in DocumentGeometry)
        {
            var property = typeof(ReportDocument).GetProperty(name)!;
            property.SetValue(document, MillimetresToPixels((double)property.GetValue(document)!));
        }
        foreach (var reportObject in document.Objects)
        {
            foreach (string name in ObjectGeometry)
            {
                var property = typeof(ReportObject).GetProperty(name)!;
                property.SetValue(reportObject, MillimetresToPixels((double)property.GetValue(reportObject)!));
            }
        }
        document.CoordinateUnit = StringTable.Text46();
        return document;
    }

    /// <summary>
    /// Parts are already checked as digits, so only overflow fails; it maps to long.MaxValue,
    /// making a huge part count as newer.
    /// </summary>
    internal static long ParseVersionPart(string part) => long.TryParse(part, out long value) ? value : long.MaxValue;
}
