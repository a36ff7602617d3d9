/*
 * Holds a whole report definition: paper settings, grid and design defaults, background image
 * settings and the list of report objects. Public properties form the serialized shape. The
 * JsonIgnore members keep load-time state instead: the persisted unit, the source JSON shape,
 * diagnostics, unknown legacy XML elements and source or resolved image paths. Page width and
 * height come from the custom values only when the paper kind is Custom, and from the paper
 * catalog otherwise. Clone gives an independent copy that includes that load-time state and a
 * clone of every object, with each object's id kept.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Core;

public sealed class ReportDocument
{
    /// <summary>
    /// Version given to new documents; Clone copies the current Version rather than resetting it to
    /// this value.
    /// </summary>
    internal const string DefaultVersion = "13.2.0";

    public string Version { get; set; } = DefaultVersion;
    public string Title { get; set; } = "新規帳票";
    public PaperKind Paper { get; set; } = PaperKind.A4Portrait;
    public double CustomWidthMm { get; set; } = 210;
    public double CustomHeightMm { get; set; } = 297;
    public string CoordinateUnit { get; set; } = "mm";
    /// <summary>
    /// The JsonIgnore members are never written to JSON; they carry state gathered while loading,
    /// and Clone carries them across to the copy.
    /// </summary>
    [JsonIgnore]
    internal string PersistedCoordinateUnit { get; set; }
    [JsonIgnore]
    internal JsonObjectShape? SourceShape { get; set; }
    [JsonIgnore]
    internal List<string> LoadDiagnostics { get; set; } = [];
    [JsonIgnore]
    internal List<(int Index, XElement Element)> LegacyUnknownElements { get; set; } = [];
    public double GridMm { get; set; } = 2;
    public bool ShowGrid { get; set; } = true;
    public bool SnapToGrid { get; set; } = true;
    public bool IsInch { get; set; }
    public bool ObjectsLocked { get; set; }
    public double DesignScalePercent { get; set; } = 100;
    public string DefaultFontFamily { get; set; } = "Microsoft JhengHei";
    public double DefaultFontSizePt { get; set; } = 9;
    public string DesignColor { get; set; } = "Black";
    public double DefaultStrokeWidth { get; set; } = 0.3;
    public string DefaultStrokeStyle { get; set; } = ReportLineTypes.Solid;
    public string DefaultDashPattern { get; set; } = string.Empty;
    public double BackgroundX { get; set; }
    public double BackgroundY { get; set; }
    public double BackgroundWidth { get; set; }
    public double BackgroundHeight { get; set; }
    public string BackgroundImagePath { get; set; } = string.Empty;
    /// <summary>
    /// Unlike BackgroundImagePath, these two paths are not serialized, so they hold only what was
    /// set in memory for the current session.
    /// </summary>
    [JsonIgnore]
    internal string SourceBackgroundImagePath { get; set; }
    [JsonIgnore]
    internal string ResolvedBackgroundImagePath { get; set; }
    public string BackgroundImageDataBase64 { get; set; } = string.Empty;
    public string BackgroundImageSizeMode { get; set; } = ReportImageLayout.FrameFit;
    public string BackgroundImagePosition { get; set; } = ReportImageLayout.Center;
    public bool DisplayRepeatObjects { get; set; }
    public string RepeatObjectColor { get; set; } = ReportRepeatColors.Black;
    public List<ReportObject> Objects { get; set; } = [];
    /// <summary>
    /// Written under its own property name and left out when null; it is a plain property, not a
    /// JsonExtensionData catch-all, so unknown JSON members are not collected here by the
    /// serializer.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Dictionary<string, JsonElement>? ExtensionData { get; set; }

    /// <summary>
    /// For Custom paper the stored custom size is used; for any other kind the catalog size wins
    /// and CustomWidthMm and CustomHeightMm are ignored even if set.
    /// </summary>
    public double WidthMm => Paper == PaperKind.Custom ? CustomWidthMm : PaperCatalog.GetSize(Paper).Width;
    public double HeightMm => Paper == PaperKind.Custom ? CustomHeightMm : PaperCatalog.GetSize(Paper).Height;

    /// <summary>
    /// Builds a new document member by member, so a new property must also be added here or the
    /// clone silently falls back to its default.
    /// </summary>
    public ReportDocument Clone()
    {
        // SourceShape is cloned, and the dictionary, diagnostics list and legacy element list are
        // rebuilt below, so the copy shares no collection with this document; the JsonElement
        // values themselves are carried over as they are.
        var backgroundSource = SourceShape?.Clone();
        // Objects are cloned with newIdentity left false, so ids, names and positions match the
        // source; the new ExtensionData dictionary always uses ordinal key comparison, whatever
        // comparer the source had.
        return new()
        {
            Version = Version,
            Title = Title,
            Paper = Paper,
            CustomWidthMm = CustomWidthMm,
            CustomHeightMm = CustomHeightMm,
            CoordinateUnit = CoordinateUnit,
            PersistedCoordinateUnit = PersistedCoordinateUnit,
            SourceShape = backgroundSource,
            LoadDiagnostics = [.. LoadDiagnostics],
            LegacyUnknownElements = [.. LegacyUnknownElements.Select(item => (item.Index, new XElement(item.Element)))],
            ExtensionData = ExtensionData is null ? null :
                new(ExtensionData, StringComparer.Ordinal),
            GridMm = GridMm,
            ShowGrid = ShowGrid,
            SnapToGrid = SnapToGrid,
            IsInch = IsInch,
            ObjectsLocked = ObjectsLocked,
            DesignScalePercent = DesignScalePercent,
            DefaultFontFamily = DefaultFontFamily,
            DefaultFontSizePt = DefaultFontSizePt,
            DesignColor = DesignColor,
            DefaultStrokeWidth = DefaultStrokeWidth,
            DefaultStrokeStyle = DefaultStrokeStyle,
            DefaultDashPattern = DefaultDashPattern,
            BackgroundX = BackgroundX,
            BackgroundY = BackgroundY,
            BackgroundWidth = BackgroundWidth,
            BackgroundHeight = BackgroundHeight,
            BackgroundImagePath = BackgroundImagePath,
            SourceBackgroundImagePath = SourceBackgroundImagePath,
            ResolvedBackgroundImagePath = ResolvedBackgroundImagePath,
            BackgroundImageDataBase64 = BackgroundImageDataBase64,
            BackgroundImageSizeMode = BackgroundImageSizeMode,
            BackgroundImagePosition = BackgroundImagePosition,
            DisplayRepeatObjects = DisplayRepeatObjects,
            RepeatObjectColor = RepeatObjectColor,
            Objects = [.. Objects.Select(c => c.Clone())]
        };
    }
}
