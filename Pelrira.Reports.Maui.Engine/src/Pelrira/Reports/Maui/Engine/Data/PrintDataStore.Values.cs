using System.Globalization;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using App.Text;
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Services;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Data;

public static partial class PrintDataStore
{
    private static string GetAttributeValue(XElement element, string name, string fallback)
        => (string?)element.Attribute(name) ?? fallback;

    private static int GetIntAttribute(XElement element, string name, int fallback)
        => int.TryParse((string?)element.Attribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : fallback;

    private static int? GetNullableIntAttribute(XElement element, string name)
        => int.TryParse((string?)element.Attribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : null;

    private static bool GetBoolAttribute(XElement element, string name, bool fallback)
        => bool.TryParse((string?)element.Attribute(name), out var value) ? value : fallback;

    /// <summary>
    /// Reads one shared setting element: its element name is the type, the name attribute names
    /// it, and every other attribute is one of its values.
    /// </summary>
    private static PrintDataSharedAttribute ReadAttribute(XElement element)
    {
        var attribute = new PrintDataSharedAttribute
        {
            Type = element.Name.LocalName,
            Name = GetAttributeValue(element, __Strings.L22, __Strings.L23),
            Value = element.Value
        };
        foreach (var extra in element.Attributes().Where(extra => extra.Name.LocalName != __Strings.L22))
        {
            attribute.Values[extra.Name.LocalName] = extra.Value;
        }
        return attribute;
    }

    private static PrintDataSharedAttribute Clone(PrintDataSharedAttribute attribute) => new()
    {
        Name = attribute.Name,
        Type = attribute.Type,
        Value = attribute.Value,
        Values = new Dictionary<string, string>(attribute.Values, StringComparer.Ordinal)
    };

    private static ReportDocument CloneDocument(ReportDocument document) => document.Clone();

    /// <summary>
    /// Image values drop the line breaks and spaces that wrap base64 text; other values get "\n"
    /// line ends.
    /// </summary>
    private static string NormalizeValue(string value, string type)
    {
        if (string.Equals(type, XmlTypes.Image, StringComparison.OrdinalIgnoreCase))
        {
            return string.Concat(value.Where(static c => !char.IsWhiteSpace(c)));
        }

        return value.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n');
    }

    private static string ResolveDisplayValue(string? value, string type)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        return string.Equals(type, XmlTypes.Image, StringComparison.OrdinalIgnoreCase) ? value.Trim() : value;
    }

    private static bool IsBasicKind(ReportObjectKind kind)
        => kind is not (ReportObjectKind.ArtText or ReportObjectKind.RichText);

    private static bool IsTextualKind(ReportObjectKind kind)
        => kind is ReportObjectKind.Text or ReportObjectKind.ArtText or ReportObjectKind.RichText;

    /// <summary>
    /// Refuses print data of another format, and data written by a newer version than this engine
    /// reads.
    /// </summary>
    private static void ValidateFormat(PrintDataDocument document)
    {
        if (!string.IsNullOrEmpty(document.Format)
            && document.Format != FormatName
            && document.Format != StringTable.Text184())
        {
            throw new InvalidDataException($"Unsupported print data format '{document.Format}'.");
        }

        if (JsonDesignStore.IsNewerThanSupported(document.Version))
        {
            throw new InvalidDataException($"Print data version '{document.Version}' is newer than this engine supports.");
        }
    }

    /// <summary>The coordinate unit the file was stored in is load-time state that JSON does not carry.</summary>
    private static void CopyCoordinateUnit(ReportDocument? destination, ReportDocument? source)
    {
        if (destination is null || source is null)
        {
            return;
        }

        destination.PersistedCoordinateUnit = source.PersistedCoordinateUnit;
    }

    /// <summary>
    /// The definition as compact JSON text with its array-valued properties removed, or an empty
    /// string for no definition.
    /// </summary>
    private static string CloneWithoutArrayProperty(JsonObject? definition)
    {
        if (definition is null)
        {
            return string.Empty;
        }

        var copy = definition.DeepClone().AsObject();
        foreach (var name in copy.Where(static property => property.Value is JsonArray).Select(static property => property.Key).ToList())
        {
            copy.Remove(name);
        }
        return copy.ToJsonString();
    }

    /// <summary>Embeds the background and object images of a definition whose files can be read.</summary>
    private static void EmbedImages(ReportDocument? definition, ref DocumentHolder context)
    {
        if (definition is null)
        {
            return;
        }

        ImageEmbedder.EmbedImage(definition, StringTable.BackgroundImagePathKey());
        foreach (var reportObject in definition.Objects)
        {
            ImageEmbedder.EmbedImage(reportObject, StringTable.ImagePathKey());
        }
    }

    /// <summary>
    /// An image value that names a readable file becomes its base64 data; URLs, data and paths
    /// that cannot be read are kept.
    /// </summary>
    private static string ResolveImageData(string value, ref DocumentHolder context)
    {
        var image = new ReportObject { Kind = ReportObjectKind.Image, ImagePath = value };
        return ImageEmbedder.EmbedImage(image, StringTable.ImagePathKey()) ? image.ImageDataBase64 : value;
    }

    /// <summary>
    /// Writes one value into a report object: image objects take embedded data or a path (made
    /// absolute against the data's folder), the other kinds take it as their text. A value that is
    /// not to be drawn hides the object.
    /// </summary>
    private static void ApplyValue(ReportObject target, PrintDataValue value, string? sourceDirectory, bool resolveImagePaths)
    {
        if (!value.Drawing)
        {
            target.Visible = false;
        }

        if (target.Kind != ReportObjectKind.Image)
        {
            target.Text = value.Value ?? string.Empty;
            return;
        }

        var data = value.Value ?? string.Empty;
        if (UntrustedImageSourcePolicy.IsEmbeddedImageData(data))
        {
            target.ImageDataBase64 = data;
            target.ImagePath = string.Empty;
            return;
        }

        target.ImageDataBase64 = string.Empty;
        target.ImagePath = data;
        if (resolveImagePaths)
        {
            PathRewriter.ResolveRelativeImagePaths(new ReportDocument { Objects = [target] }, sourceDirectory);
        }
    }

    /// <summary>
    /// Places one occurrence of a repeated object: pre-placed same-named objects give the
    /// positions of their rows; a repeating template steps by its intervals as
    /// <see cref="ReportRepeatLayout"/> does. Null when the row or column lies outside the repeat.
    /// </summary>
    private static ReportObject? PlaceOccurrence(List<ReportObject> sameNamed, ReportObject template, int column, int row,
        Dictionary<(ReportObject Template, int RowNumber), ReportObject> placements)
    {
        if (row < 0 || column < 0)
        {
            return null;
        }

        if (placements.TryGetValue((template, row), out var placed))
        {
            return placed.Clone(false);
        }

        bool prePlaced = sameNamed.Count > 1 && sameNamed.All(static item => item.RepeatCount == 0 && item.RepeatCountX == 0 && !item.RepeatBothDirections);
        if (prePlaced)
        {
            return column == 0 && row < sameNamed.Count ? sameNamed[row].Clone(false) : null;
        }

        int rows = Math.Max(1, template.RepeatCount);
        int columns = template.RepeatBothDirections ? Math.Max(1, template.RepeatCountX) : 1;
        if (row >= rows || column >= columns)
        {
            return null;
        }

        var copy = template.Clone(false);
        copy.X += template.RepeatIntervalX * (template.RepeatBothDirections ? column : row);
        copy.Y += template.RepeatIntervalY * row;
        ReportRepeatLayout.Clear(copy);
        return copy;
    }

    /// <summary>
    /// Replaces the named object (and its pre-placed siblings) by one occurrence per row that has
    /// a value; a later value for the same row replaces an earlier one.
    /// </summary>
    private static void ExpandRepeatedRows(ReportDocument document, ReportObject template, List<PrintDataValue> values,
        List<string> warnings, Dictionary<(ReportObject Template, int RowNumber), ReportObject> placements,
        string? sourceDirectory, bool resolveImagePaths)
    {
        var sameNamed = document.Objects.Where(item => string.Equals(item.Name, template.Name, StringComparison.Ordinal)).ToList();
        var occurrences = new SortedDictionary<int, ReportObject>();
        foreach (var value in values)
        {
            int row = value.IndexX.HasValue && value.IndexY.HasValue ? value.IndexY.Value : value.Index;
            var occurrence = PlaceOccurrence(sameNamed, template, 0, row, placements);
            if (occurrence is null)
            {
                warnings.Add($"print_data value '{value.Name}-{row}' lies outside the repeat of the report object.");
                continue;
            }

            ApplyValue(occurrence, value, sourceDirectory, resolveImagePaths);
            occurrences[row] = occurrence;
        }

        ReplaceObjects(document, sameNamed, occurrences.Values);
    }

    /// <summary>
    /// Fills the cells of a named repeated object from values addressed by IndexX (column) and
    /// IndexY (row); attributes addressed to the same cell are applied to it.
    /// </summary>
    private static void ExpandNamedObject(ReportDocument document, string name, List<PrintDataValue> values,
        List<string> warnings, Dictionary<(ReportObject Template, int RowNumber), ReportObject> placements,
        string? sourceDirectory, bool resolveImagePaths, List<PrintDataAttribute> dynamicAttributes)
    {
        var sameNamed = document.Objects.Where(item => string.Equals(item.Name, name, StringComparison.Ordinal)).ToList();
        if (sameNamed.Count == 0)
        {
            warnings.Add($"print_data value '{name}' did not match a report object.");
            return;
        }

        var template = sameNamed[0];
        var occurrences = new SortedDictionary<(int Row, int Column), ReportObject>();
        foreach (var value in values)
        {
            // A value with only IndexX addresses a row of a one-direction repeat.
            int column = value.IndexY.HasValue ? value.IndexX!.Value : 0;
            int row = value.IndexY ?? value.IndexX!.Value;
            var occurrence = PlaceOccurrence(sameNamed, template, column, row, placements);
            if (occurrence is null)
            {
                warnings.Add($"print_data value '{name}-{column}-{row}' lies outside the repeat of the report object.");
                continue;
            }

            ApplyValue(occurrence, value, sourceDirectory, resolveImagePaths);
            foreach (var attribute in dynamicAttributes.Where(attribute =>
                         string.Equals(attribute.Name, name, StringComparison.Ordinal)
                         && attribute.IndexX == column && attribute.IndexY == row))
            {
                foreach (var pair in attribute.Values)
                {
                    if (!ApplyAttribute(occurrence, pair.Key, ConvertLengthToMillimetres(pair.Key, pair.Value), warnings.Add))
                    {
                        warnings.Add($"$$A unsupported {pair.Key} for {name}");
                    }
                }
            }
            occurrences[(row, column)] = occurrence;
        }

        ReplaceObjects(document, sameNamed, occurrences.Values);
    }

    /// <summary>The occurrences take the place of the first of the replaced objects.</summary>
    private static void ReplaceObjects(ReportDocument document, List<ReportObject> replaced, IEnumerable<ReportObject> occurrences)
    {
        int insertAt = document.Objects.IndexOf(replaced[0]);
        foreach (var item in replaced)
        {
            document.Objects.Remove(item);
        }
        document.Objects.InsertRange(Math.Max(0, Math.Min(insertAt, document.Objects.Count)), occurrences);
    }

    private static bool TryApplyDouble(string text, Action<int> apply)
    {
        // Whole invariant-culture numbers only; anything else leaves the target unchanged.
        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
        {
            return false;
        }

        apply(parsed);
        return true;
    }

    private static bool TryApplyDouble(string text, Action<bool> apply)
    {
        // "true" or "false" in any case; anything else leaves the target unchanged.
        if (!bool.TryParse(text, out var parsed))
        {
            return false;
        }

        apply(parsed);
        return true;
    }
}
