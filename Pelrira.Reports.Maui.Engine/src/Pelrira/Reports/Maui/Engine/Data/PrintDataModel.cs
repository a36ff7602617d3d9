using System.Text.Json;
using System.Text.Json.Serialization;
using Pelrira.Reports.Maui.Engine.Core;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Data;

/// <summary>
/// Print data: a report definition shared by the pages, and the pages with their values and
/// attributes. Properties marked JsonIgnore are load-time state and are not written out.
/// </summary>
public sealed class PrintDataDocument
{
    public string? Format { get; set; }
    public string? Version { get; set; }
    public ReportDocument? Definition { get; set; }
    public List<PrintDataPage> Pages { get; set; } = [];
    /// <summary>Legacy XML print data carried inside JSON print data, base64 encoded.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LegacyXmlBase64 { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    /// <summary>Folder the data was loaded from; relative image paths resolve against it.</summary>
    [JsonIgnore]
    public string? SourceDirectory { get; set; }
    /// <summary>When set, a definition that every page repeats is written once for the document.</summary>
    [JsonIgnore]
    public bool CompactSharedDefinition { get; set; }
    [JsonIgnore]
    internal JsonObjectShape? SourceShape { get; set; }
}

/// <summary>One printed page: its definition (or the document's), values and attributes.</summary>
public sealed class PrintDataPage
{
    /// <summary>One-based page number.</summary>
    public int Index { get; set; }
    public ReportDocument? Definition { get; set; }
    public List<PrintDataValue> Values { get; set; } = [];
    public List<PrintDataAttribute> DynamicAttributes { get; set; } = [];
    public List<PrintDataSharedAttribute> PrintAttributes { get; set; } = [];
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    [JsonIgnore]
    internal JsonObjectShape? SourceShape { get; set; }
}

/// <summary>
/// A value written into the named report object. Index picks the occurrence (zero-based);
/// IndexX and IndexY, given together, address a cell of an object repeated across and down.
/// </summary>
public sealed class PrintDataValue
{
    public string Name { get; set; } = string.Empty;
    public string? Value { get; set; }
    public string Type { get; set; } = string.Empty;
    public int Index { get; set; }
    public int? IndexX { get; set; }
    public int? IndexY { get; set; }
    public bool Drawing { get; set; } = true;
    public string Selector { get; set; } = string.Empty;
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Point { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? PointY { get; set; }
    [JsonIgnore]
    internal JsonObjectShape? SourceShape { get; set; }
}

/// <summary>Property changes applied to the named report object on one page.</summary>
public sealed class PrintDataAttribute
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string ElementName { get; set; } = string.Empty;
    public string Selector { get; set; } = string.Empty;
    public int Index { get; set; }
    public int? IndexX { get; set; }
    public int? IndexY { get; set; }
    public Dictionary<string, string> Values { get; set; } = new(StringComparer.Ordinal);
    [JsonIgnore]
    internal JsonObjectShape? SourceShape { get; set; }

    /// <summary>
    /// The attribute as applied to a report object, or null when it names no object or addresses
    /// no valid occurrence.
    /// </summary>
    public ReportAttribute? ToReportAttribute()
    {
        if (string.IsNullOrWhiteSpace(Name) || Index < 0 || IndexX is < 0 || IndexY is < 0 || IndexX.HasValue != IndexY.HasValue)
        {
            return null;
        }

        return new ReportAttribute();
    }
}

/// <summary>An attribute that names a report object and addresses a valid occurrence of it.</summary>
public sealed record ReportAttribute;

/// <summary>A named shared setting (font, line or hatch) that the page's objects refer to.</summary>
public sealed class PrintDataSharedAttribute
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public Dictionary<string, string> Values { get; set; } = new(StringComparer.Ordinal);
}

/// <summary>A repeated copy of a template object and the selector written for it.</summary>
internal sealed record ObjectSelector(string Selector, ReportObject SharedAttribute);

/// <summary>The document being saved, carried through the image embedding steps.</summary>
internal struct DocumentHolder
{
    public PrintDataDocument source;
}

/// <summary>A page ready to draw: the definition with the page's values applied.</summary>
public sealed class ResolvedReportPage
{
    public int Index { get; set; }
    public ReportDocument Document { get; set; } = new();
    public List<string> Diagnostics { get; set; } = [];
}

/// <summary>Names of the print-data XML format and of its JSON collections and value types.</summary>
internal static class Tokens
{
    public const string XmlVersion = "1.0";
    public const string XmlEncoding = "utf-8";

    public const string NPrintData = "PrintData";
    public const string NPVPage = "Page";
    public const string NPVDocument = "PrintDefine";
    public const string NPVSection = "PrintAttrs";
    public const string NPVAttr = "PrintAttr";
    public const string NPDataValue = "Value";
    public const string NDynamicAttributes = "DynamicAttrs";
    public const string NOuterRect = "OuterRect";
    public const string NInnerRect = "InnerRect";

    public const string ANo = "Name";
    public const string AIndex = "Index";
    public const string AIndexX = "IndexX";
    public const string AIndexY = "IndexY";
    public const string AAttrType = "Type";
    public const string ADrawing = "Drawing";

    public const string DPrintDefinition = "Definition";
    public const string DPrintPages = "Pages";
    public const string DDataValues = "Values";
    public const string DDynamicAttributes = "DynamicAttributes";
    public const string DImage = "PIC";
    public const string DBarcode = "BAR";

    public const string VAttr = "ATTR";
    public const string VAttrLower = "attr";
    public const string VAttrCap = "Attr";
    public const string VCompany = "COMPANY";
    public const string VCompanyLower = "company";
    public const string VAttrAny = "STR";
    public const string VDEFECT = "DEFECT";
    public const string TBarcode = "BARCODE";

    public const string SAAttrPrefix = "sa";
    public const string SAAttrOffsetSuffix = "_";
}

/// <summary>Value types of the print-data XML format.</summary>
internal static class XmlTypes
{
    public const string Image = Tokens.DImage;
}
