/*
 * Converts print-data documents between their in-memory form, a JSON file format and an XML
 * export. WriteXml walks each page, writing the page definition with its shared attributes and
 * renamed selectors, then the dynamic attributes, then the data values after duplicates are
 * collapsed. The JSON load path reads the stream to bytes, normalizes it and strips preserved
 * objects before deserializing. It then reads the raw layout shapes from the same text and merges
 * preserved objects and any embedded legacy XML back into pages. JSON saves serialize a clone, and
 * layout shapes are paired with items by array position, not by key.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Linq;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Services;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Data;

public static partial class PrintDataStore
{
    /// <summary>
    /// Each page becomes one element holding, in order, its definition body, its dynamic attributes
    /// and its data values. The page's own definition is used when it has one, otherwise the
    /// document definition. Settings write UTF-8 without a byte order mark and leave the caller's
    /// stream open.
    /// </summary>
    private static void WriteXml(PrintDataDocument document, Stream stream, bool saveUnreferencedAttributes = true)
    {
        CheckDocument(document, saveUnreferencedAttributes);
        XElement root = new(Tokens.NPrintData);
        // A 1-based running count of pages passed to BuildRepeatedObjects, distinct from
        // page.Index, which is written as the page's index attribute.
        int pageNo = 0;
        foreach (var page in document.Pages)
        {
            pageNo++;
            XElement pageBinding = new(Tokens.NPVPage, new XAttribute(Tokens.AIndex, page.Index));
            var (body, usedAttributes, usedAttributesHaveSelectors) = BuildRepeatedObjects(page.Definition ?? document.Definition, page, pageNo);
            List<XElement> extraAttributes = [];
            if (body != null)
            {
                ReportDocument sharedDocument = body;
                if (usedAttributes.Count > 0)
                {
                    // The body is cloned before the used shared attributes are appended, so the
                    // object list of the document returned by BuildRepeatedObjects is not
                    // extended.
                    sharedDocument = CloneDocument(body);
                    sharedDocument.Objects.AddRange(usedAttributes.Select(static attr => attr.SharedAttribute));
                }
                XElement rawBody = new(PrintDefineXmlWriter.ToXml(sharedDocument).Root!);
                if (page.PrintAttributes.Count > 0)
                {
                    var existing = page.PrintAttributes.Select(static attr => attr.Name).ToHashSet(StringComparer.Ordinal);
                    string prefix = Tokens.SAAttrPrefix;
                    // Grows the prefix until no print attribute name starts with it. For example,
                    // if a name begins with the prefix, one suffix is appended and checked again.
                    // This ends because the prefix eventually outgrows every name.
                    while (existing.Any(name => name.StartsWith(prefix, StringComparison.Ordinal)))
                    {
                        prefix = prefix + Tokens.SAAttrOffsetSuffix;
                    }
                    // Every outer and inner rect reference in the body gets the prefix, keeping it
                    // apart from the page's print attribute names added below.
                    foreach (var selector in rawBody.DescendantsAndSelf().Attributes().Where(static attr => attr.Name == Tokens.NOuterRect || attr.Name == Tokens.NInnerRect))
                        selector.Value = prefix + selector.Value;
                    // Print attributes are attached under the first section element, and First
                    // throws if the body has none.
                    XElement rawSection = rawBody.Descendants(Tokens.NPVSection).First();
                    foreach (var attr in page.PrintAttributes)
                        rawSection.Add(new XElement(attr.Type, [new XAttribute(Tokens.ANo, attr.Name), .. attr.Values.Select(static pair => new XAttribute(pair.Key, pair.Value))]));
                }
                if (usedAttributes.Count > 0)
                {
                    var rawChildren = rawBody.Element(Tokens.NPVDocument)!.Elements().ToList();
                    int total = rawChildren.Count;
                    int usedStart = total - usedAttributes.Count;
                    for (int i = 0; i < usedAttributes.Count; i++)
                    {
                        var raw = rawChildren[usedStart + i];
                        raw.Remove();
                        // Each moved element is rewrapped as an attribute entry keyed by its
                        // selector, keeping its original attributes and content.
                        extraAttributes.Add(new XElement(Tokens.NPVAttr,
                            new XAttribute(Tokens.AIndex, usedAttributes[i].Selector),
                            raw.Attributes(), raw.Nodes()));
                    }
                }
                pageBinding.Add(rawBody);
            }
            if (page.DynamicAttributes.Count > 0)
            {
                XElement printAttributes = new(Tokens.NDynamicAttributes);
                var usedSelectors = usedAttributes.Select(static attr => attr.Selector).ToHashSet(StringComparer.Ordinal);
                foreach (var attribute in page.DynamicAttributes)
                {
                    // When the repeated objects carry selectors, only attributes that need a
                    // template are written. Those whose selector is already covered by a used
                    // shared attribute are skipped.
                    if (usedAttributesHaveSelectors && !RequiresTemplate(page.Definition ?? document.Definition, attribute))
                        continue;
                    if (!usedAttributesHaveSelectors || !usedSelectors.Contains(attribute.Selector!))
                    {
                        // Only the two recognised element names are kept, and any other name is
                        // written as a dynamic attribute element.
                        string elementName = attribute.ElementName == Tokens.NPVAttr || attribute.ElementName == Tokens.NDynamicAttributes ? attribute.ElementName : Tokens.NDynamicAttributes;
                        var rawAttribute = new XElement(elementName,
                            new XAttribute(Tokens.ANo, attribute.Name),
                            new XAttribute(Tokens.AIndex, string.IsNullOrEmpty(attribute.Selector) ? attribute.Index.ToString(System.Globalization.CultureInfo.InvariantCulture) : attribute.Selector));
                        if (!string.IsNullOrEmpty(attribute.Type))
                            rawAttribute.SetAttributeValue(Tokens.AAttrType, attribute.Type);
                        foreach (var pair in attribute.Values)
                            rawAttribute.SetAttributeValue(pair.Key, pair.Value);
                        printAttributes.Add(rawAttribute);
                    }
                }
                // The shared attributes lifted out of the body are merged after the dynamic ones.
                // A selector already used by a written dynamic attribute makes the whole save
                // throw rather than emit two entries with one index.
                var printAttributesSelectors = printAttributes.Elements().Select(static e => (string?)e.Attribute(Tokens.AIndex)).ToHashSet(StringComparer.Ordinal);
                foreach (var rawAttr in extraAttributes)
                {
                    if (!printAttributesSelectors.Add((string?)rawAttr.Attribute(Tokens.AIndex)))
                        throw new InvalidDataException($"Page {page.Index}: due-to-error references exact shared attr selector '{(string?)rawAttr.Attribute(Tokens.AIndex)}', but data-only preload with the same selector is also present in dynamicAttributes. Use per-index <n, or remove the colliding preload.");
                    printAttributes.Add(rawAttr);
                }
                pageBinding.Add(printAttributes);
            }

            ReportDocument? finalDefinition = page.Definition ?? document.Definition;
            foreach (var value in GroupValues(page.Values))
            {
                // An item reference is a value with IndexX 0 and a set IndexY whose object repeats
                // in one direction only. For IndexX 0 and IndexY 3 the index written is 3, and no
                // separate X/Y attributes follow.
                bool isItemReference = value.IndexX == 0 && value.IndexY is not null
                    && HasRepeatingObject(finalDefinition, value.Name);
                bool isDefectValue = value.Value == Tokens.VDEFECT && IsStaticValue(finalDefinition, value);
                // A missing or defect value bound to a barcode, by type or by an any-type lookup
                // on the named object, is treated like a static defect value.
                bool isBarcodeValue = (value.Value is null || value.Value == Tokens.VDEFECT) &&
                    HasValueOfKind(finalDefinition, value, ReportObjectKind.Barcode, Tokens.DBarcode);
                bool isDefectOrBarcode = isDefectValue || isBarcodeValue;
                // Defect and barcode values get the fixed barcode text and drawing off. Other
                // values are resolved as images when their object or type is an image. A "data:"
                // prefix is stripped from the type, so "data:text" becomes "text".
                var rawValue = new XElement(Tokens.NPDataValue,
                    new XAttribute(Tokens.ANo, value.Name),
                    new XAttribute(Tokens.AAttrType, value.Type.StartsWith("data:", StringComparison.Ordinal) ? value.Type[5..] : value.Type),
                    new XAttribute(Tokens.AIndex, isItemReference ? value.IndexY!.Value : value.Index),
                    new XAttribute(Tokens.ADrawing, value.Drawing && !isDefectOrBarcode),
                    isDefectOrBarcode ? Tokens.TBarcode : ResolveDisplayValue(value.Value, HasValueOfKind(finalDefinition, value, ReportObjectKind.Image, Tokens.DImage) ? XmlTypes.Image : value.Type));
                if (!isItemReference && value.IndexX is not null)
                    rawValue.SetAttributeValue(Tokens.AIndexX, value.IndexX.Value);
                if (!isItemReference && value.IndexY is not null)
                    rawValue.SetAttributeValue(Tokens.AIndexY, value.IndexY.Value);
                pageBinding.Add(rawValue);
            }
            root.Add(pageBinding);
        }
        XmlWriterSettings settings = new()
        {
            Encoding = new UTF8Encoding(false),
            Indent = true,
            CloseOutput = false,
            NewLineHandling = NewLineHandling.Entitize,
        };
        using XmlWriter writer = XmlWriter.Create(stream, settings);
        // The declaration is passed explicitly because the root is wrapped in a new document only
        // for saving.
        new XDocument(new XDeclaration(Tokens.XmlVersion, Tokens.XmlEncoding, null), root).Save(writer);
    }

    /// <summary>
    /// Fixed attribute and company types count as static regardless of the definition. The any-type
    /// counts only when the first object with the value's name is of a textual kind. With no
    /// definition it counts as not static.
    /// </summary>
    private static bool IsStaticValue(ReportDocument? definition, PrintDataValue value)
    {
        string type = value.Type.StartsWith("data:", StringComparison.Ordinal) ? value.Type[5..] : value.Type;
        if (type == Tokens.VAttr || type == Tokens.VCompany || type == Tokens.VAttrLower || type == Tokens.VCompanyLower || type == Tokens.VAttrCap)
            return true;
        if (type != Tokens.VAttrAny || definition is null)
            return false;
        var obj = definition.Objects.FirstOrDefault(item => item.Name == value.Name);
        return obj is not null && IsTextualKind(obj.Kind);
    }

    /// <summary>
    /// True when the stripped type equals the given type token, or for the any-type when the first
    /// object with that name has the given kind. Only the first match by name is checked.
    /// </summary>
    private static bool HasValueOfKind(ReportDocument? definition, PrintDataValue value, ReportObjectKind kind, string? type)
    {
        string rawType = value.Type.StartsWith("data:", StringComparison.Ordinal) ? value.Type[5..] : value.Type;
        if (rawType == type)
            return true;
        if (rawType != Tokens.VAttrAny || definition is null)
            return false;
        var obj = definition.Objects.FirstOrDefault(item => item.Name == value.Name);
        return obj is not null && obj.Kind == kind;
    }

    /// <summary>
    /// True only for objects that repeat along one axis, so a grid repeating both ways, or a
    /// missing definition or object, gives false.
    /// </summary>
    private static bool HasRepeatingObject(ReportDocument? definition, string name)
    {
        if (definition is null)
            return false;
        var obj = definition.Objects.FirstOrDefault(item => item.Name == name);
        if (obj is not null && (obj.RepeatCount > 0 || obj.RepeatCountX > 0))
            return !obj.RepeatBothDirections;
        return false;
    }

    /// <summary>
    /// JSON errors are wrapped with a generic message. Other invalid-data errors are rewrapped too,
    /// unless their message contains a kana or CJK ideograph character, in which case they pass
    /// through unchanged.
    /// </summary>
    public static PrintDataDocument LoadJson(Stream stream, bool preserveArtText)
    {
        ArgumentNullException.ThrowIfNull(stream);
        try
        {
            return ReadDocument(stream, preserveArtText);
        }
        catch (JsonException exception)
        {
            throw new InvalidDataException("Invalid JSON print data.", exception);
        }
        catch (InvalidDataException exception) when (!exception.Message.Any(static c => c is >= '\u3040' and <= '\u30FF' or >= '\u4E00' and <= '\u9FFF'))
        {
            throw new InvalidDataException("Print data is not a supported JSON or XML print-data file.", exception);
        }
    }

    private static PrintDataDocument ReadDocument(Stream stream, bool preserveArtText)
    {
        // Prefer a single allocation when the stream tells us its length;
        // otherwise fall back to a MemoryStream that grows as needed.
        byte[]? jsonBytes = null;
        // Reads from the current position to the end. A stream that ends early is trimmed with
        // Array.Resize. A length that is negative or over int.MaxValue uses the MemoryStream path
        // instead.
        if (stream.CanSeek)
        {
            var remaining = stream.Length - stream.Position;
            if (remaining is >= 0 and <= int.MaxValue)
            {
                jsonBytes = new byte[(int)remaining];
                int read = 0;
                while (read < jsonBytes.Length)
                {
                    int n = stream.Read(jsonBytes, read, jsonBytes.Length - read);
                    if (n == 0)
                        break;
                    read += n;
                }
                if (read != jsonBytes.Length)
                    Array.Resize(ref jsonBytes, read);
            }
        }
        if (jsonBytes is null)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            jsonBytes = buffer.ToArray();
        }
        var textualJson = JsonNormalizer.NormalizeJson(jsonBytes);
        // This may rewrite the JSON text, pulling preserved objects and substituted values out by
        // page, so they must be removed before validation and deserialization see the text.
        var preservedObjects = ReportJsonSupport.ExtractPreservedByPageWithKinds(ref textualJson, out var substitutedValues);
        JsonNormalizer.ValidateDocument(textualJson);
        PrintDataDocument document = JsonSerializer.Deserialize<PrintDataDocument>(textualJson, JsonOptions) ?? throw new InvalidDataException("JSON print data is empty.");
        // Shapes are read from the same normalized text that was deserialized, so the raw pages
        // line up with the deserialized ones by position.
        using (var rawDocument = JsonDocument.Parse(textualJson))
        {
            ReadShapes(document, rawDocument.RootElement);
        }
        foreach (var entry in preservedObjects)
            ReportJsonSupport.AddPreservedObjects(entry.Key < 0 ? document.Definition : entry.Key < document.Pages.Count ? document.Pages[entry.Key].Definition : null, entry.Value);
        foreach (var entry in substitutedValues)
            ReportJsonSupport.AddPreservedObjects(entry.Key < 0 ? document.Definition : entry.Key < document.Pages.Count ? document.Pages[entry.Key].Definition : null, entry.Value);
        if (!string.IsNullOrEmpty(document.LegacyXmlBase64))
        {
            byte[] rawXml;
            try
            {
                rawXml = Convert.FromBase64String(document.LegacyXmlBase64);
            }
            catch (FormatException exception)
            {
                throw new InvalidDataException("Legacy XML print data is invalid.", exception);
            }
            PrintDataDocument rawDocument = LoadXml(rawXml, preserveArtText);
            // Legacy XML only fills pages that have no print attributes, matching pages by Index.
            // An unmatched page gets an empty list.
            foreach (var page in document.Pages.Where(static p => p.PrintAttributes.Count == 0))
                page.PrintAttributes = rawDocument.Pages.FirstOrDefault(other => other.Index == page.Index)?.PrintAttributes ?? new List<PrintDataSharedAttribute>();
        }
        return Validate(document, preserveArtText);
    }

    public static PrintDataDocument LoadJson(byte[] data, bool preserveArtText)
    {
        // The bytes are wrapped in a read-only stream and parsed as-is.
        return LoadJson(new MemoryStream(data, writable: false), preserveArtText);
    }

    public static PrintDataDocument LoadJson(string path, bool preserveArtText)
    {
        using FileStream stream = File.OpenRead(path);
        var document = LoadJson(stream, preserveArtText);
        // The directory of the loaded file's full path is kept on the document.
        document.SourceDirectory = Path.GetDirectoryName(Path.GetFullPath(path));
        return document;
    }

    public static byte[] SaveJson(PrintDataDocument document)
    {
        // A clone with no base directory is serialized, not the caller's document.
        return SerializeDocument(CloneDocument(document, null));
    }

    public static void SaveJson(PrintDataDocument document, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        var bytes = SerializeDocument(CloneDocument(document, null));
        // The whole payload is written in one call, with no flush or seek, and the caller's stream
        // is left open.
        stream.Write(bytes, 0, bytes.Length);
    }

    public static void SaveJson(PrintDataDocument document, string path)
    {
        // The clone is given the target file's directory before serializing.
        var bytes = SerializeDocument(CloneDocument(document, Path.GetDirectoryName(Path.GetFullPath(path))));
        FileWriter.Write(path, stream => stream.Write(bytes, 0, bytes.Length));
    }

    private static void ReadShapes(PrintDataDocument target, JsonElement root)
    {
        // Non-object roots carry no shape information, so nothing is recorded.
        if (root.ValueKind != JsonValueKind.Object) return;

        target.SourceShape = JsonObjectShape.FromElement(root, JsonNormalizer.IsRootName);
        if (target.Definition is not null && root.TryGetProperty(Tokens.DPrintDefinition, out var rawDef))
        {
            JsonDesignStore.ReadShapes(target.Definition, rawDef);
            JsonDesignStore.RestoreBarcodeJustify(target.Definition, rawDef);
        }
        if (!root.TryGetProperty(Tokens.DPrintPages, out var rawPages) || rawPages.ValueKind != JsonValueKind.Array) return;
        int pageIndex = 0;
        foreach (var rawPage in rawPages.EnumerateArray())
        {
            // Raw pages pair with deserialized pages by array position, and any raw pages beyond
            // the deserialized count are ignored.
            if (pageIndex >= target.Pages.Count) return;
            var page = target.Pages[pageIndex++];
            page.SourceShape = JsonObjectShape.FromElement(rawPage, JsonNormalizer.IsPageName);
            ReadItemShapes(rawPage, Tokens.DDataValues, page.Values, static (value, shape) => value.SourceShape = shape, JsonNormalizer.IsValueName);
            ReadItemShapes(rawPage, Tokens.DDynamicAttributes, page.DynamicAttributes, static (value, shape) => value.SourceShape = shape, JsonNormalizer.IsAttributeName);
            // A page definition shape is read only when the page itself deserialized a definition.
            if (page.Definition is not null && rawPage.ValueKind == JsonValueKind.Object && rawPage.TryGetProperty(Tokens.DPrintDefinition, out var rawPageDef))
            {
                JsonDesignStore.ReadShapes(page.Definition, rawPageDef);
                JsonDesignStore.RestoreBarcodeJustify(page.Definition, rawPageDef);
            }
        }
    }

    /// <summary>
    /// Pairs raw array entries with items by position and stops at the shorter of the two. A
    /// missing or non-array collection leaves every item's shape untouched.
    /// </summary>
    private static void ReadItemShapes<T>(JsonElement root, string collectionName, List<T> values, Action<T, JsonObjectShape?> shapeSetter, Func<string, bool> isKnown)
    {
        if (!root.TryGetProperty(collectionName, out var rawCollection) || rawCollection.ValueKind != JsonValueKind.Array)
            return;
        int index = 0;
        foreach (var rawValue in rawCollection.EnumerateArray())
        {
            if (index >= values.Count) return;
            shapeSetter(values[index++], JsonObjectShape.FromElement(rawValue, isKnown));
        }
    }

    /// <summary>
    /// The reverse of ReadItemShapes: shapes are applied back by position, and entries that are not
    /// JSON objects or items without a shape are skipped.
    /// </summary>
    private static void WriteItemShapes<T>(JsonObject root, string collectionName, List<T> values, Func<T, JsonObjectShape?> shapeOf, JsonObject rawOut)
    {
        if (root[collectionName] is not JsonArray rawArray) return;
        for (int i = 0; i < rawArray.Count && i < values.Count; i++)
        {
            var shape = shapeOf(values[i]);
            if (shape is not null && rawArray[i] is JsonObject v)
                shape.ApplyTo(v, rawOut);
        }
    }

    /// <summary>
    /// Values sharing name, index and both optional indexes collapse to the last one given. For
    /// example, two entries for name A at index 1 keep the later value. GroupBy keeps groups in
    /// first-seen order, so that value stays at the first entry's position.
    /// </summary>
    internal static List<PrintDataValue> GroupValues(IEnumerable<PrintDataValue> values)
    {
        var ordered = values.ToList();
        var groups = ordered
            .GroupBy(static item => (item.Name, (int?)item.Index, item.IndexX, item.IndexY));
        return [.. groups.Select(static group => group.Last())];
    }
}
