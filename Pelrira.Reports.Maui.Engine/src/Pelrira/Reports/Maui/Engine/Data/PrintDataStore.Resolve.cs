/*
 * Converts print-data documents to their stored JSON form, copies them, checks them and resolves
 * them into pages. SerializeDocument builds a JSON tree from the document and writes recorded
 * source shapes back into it for definitions, pages, values and attributes. It can then move an
 * identical page definition up to the document and puts Format and Version first. CloneDocument
 * copies a document through a JSON round-trip after rebasing paths, then restores units, shapes
 * and defaults. Validate converts and prunes definitions in place before rejecting malformed
 * pages, values and attributes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Services;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Data;

public static partial class PrintDataStore
{
    private static byte[] SerializeDocument(PrintDataDocument document)
    {
        // Unknown elements in the document definition or any page definition throw before any JSON
        // is built.
        XmlElementDescriptions.ThrowForUnknownElements(
            document.Pages.Select(page => page.Definition).Prepend(document.Definition), StringTable.Text1464());
        JsonObject node = JsonSerializer.SerializeToNode(document, JsonOptions)!.AsObject();
        if (document.Definition != null
            && node["Definition"] is JsonObject documentDefinition)
        {
            JsonDesignStore.WriteShapes(documentDefinition, document.Definition, JsonOptions);
        }

        if (node["Pages"] is JsonArray pages)
        {
            // The loop is bounded by both the JSON array and the page list, so only their common
            // length is handled, and non-object entries are skipped.
            for (int pageIndex = 0; pageIndex < pages.Count && pageIndex < document.Pages.Count; pageIndex++)
            {
                if (pages[pageIndex] is not JsonObject page)
                {
                    continue;
                }

                PrintDataPage sourcePage = document.Pages[pageIndex];
                ReportDocument? definition = sourcePage.Definition;
                if (definition != null
                    && page["Definition"] is JsonObject pageDefinition)
                {
                    JsonDesignStore.WriteShapes(pageDefinition, definition, JsonOptions);
                }

                // Each item list gets the JSON of a freshly constructed item as a default node
                // alongside its recorded shapes.
                WriteItemShapes(page, "Values", sourcePage.Values, value => value.SourceShape,
                    JsonDesignStore.GetDefaultNode(() => new PrintDataValue(), JsonOptions));
                WriteItemShapes(page, "DynamicAttributes", sourcePage.DynamicAttributes,
                    attribute => attribute.SourceShape,
                    JsonDesignStore.GetDefaultNode(() => new PrintDataAttribute(), JsonOptions));
                // The page's own shape is applied after its values and attributes have been
                // written into the page object.
                sourcePage.SourceShape?.ApplyTo(page,
                    JsonDesignStore.GetDefaultNode(() => new PrintDataPage(), JsonOptions));
            }
        }

        // The document shape is applied last, once every page node is complete.
        document.SourceShape?.ApplyTo(node,
            JsonDesignStore.GetDefaultNode(() => new PrintDataDocument(), JsonOptions));

        // Compaction runs only when the flag is set and there is at least one page. The shared
        // definition is the document's, or else the first page's. Example: three pages with equal
        // definitions and no document definition get the first one copied up and all three
        // removed. One page without a definition, or with a different one, leaves every page
        // unchanged.
        if (document.CompactSharedDefinition
            && node["Pages"] is JsonArray sharedPages
            && sharedPages.Count > 0)
        {
            JsonObject? firstDefinition = sharedPages.OfType<JsonObject>()
                .Select(page => page["Definition"])
                .OfType<JsonObject>()
                .FirstOrDefault();
            JsonObject? sharedDefinition = node["Definition"] as JsonObject ?? firstDefinition;
            string sharedContent = CloneWithoutArrayProperty(sharedDefinition);
            if (sharedDefinition != null
                && sharedPages.OfType<JsonObject>().All(page =>
                {
                    JsonObject? definition = page["Definition"] as JsonObject;
                    return definition != null
                        && CloneWithoutArrayProperty(definition) == sharedContent;
                }))
            {
                if (node["Definition"] == null)
                {
                    // DeepClone is needed because the node still belongs to a page object, and a
                    // JsonNode can have only one parent.
                    node["Definition"] = sharedDefinition.DeepClone();
                }

                foreach (JsonObject page in sharedPages.OfType<JsonObject>())
                {
                    page.Remove("Definition");
                }
            }
        }

        // JsonObject keeps insertion order, so removing every property and re-adding them reorders
        // them. Example: Pages, Format, Version, Definition becomes Format, Version, Pages,
        // Definition. With fewer than two properties nothing moves.
        List<string> names = node.Select(property => property.Key).ToList();
        if (names.Count >= 2
            && (names[0] != "Format"
                || names[1] != "Version"))
        {
            // The snapshot is taken first because the object cannot be changed while it is being
            // enumerated. Removing each property also detaches its value so it can be added back.
            List<KeyValuePair<string, JsonNode?>> properties = node.ToList();
            foreach (KeyValuePair<string, JsonNode?> property in properties)
            {
                node.Remove(property.Key);
            }

            foreach (KeyValuePair<string, JsonNode?> property in properties.Where(p => p.Key == "Format")
                         .Concat(properties.Where(p => p.Key == "Version"))
                         .Concat(properties.Where(p => p.Key != "Format"
                                                       && p.Key != "Version")))
            {
                node[property.Key] = property.Value;
            }
        }
        return JsonSerializer.SerializeToUtf8Bytes(node, JsonOptions);
    }

    /// <summary>
    /// Does nothing if either side is null. Shapes are cloned rather than shared, and objects are
    /// matched by position only up to the shorter list.
    /// </summary>
    private static void CopySourceShapes(ReportDocument? destination, ReportDocument? source)
    {
        if (destination == null || source == null)
        {
            return;
        }

        destination.SourceShape = source.SourceShape?.Clone();
        for (int index = 0; index < destination.Objects.Count && index < source.Objects.Count; index++)
        {
            destination.Objects[index].SourceShape = source.Objects[index].SourceShape?.Clone();
        }
    }

    private static PrintDataDocument CloneDocument(PrintDataDocument source, string? targetDirectory)
    {
        ArgumentNullException.ThrowIfNull(source);
        ValidateFormat(source);
        // The flag is read from the caller's document before rebasing and set again on the copy
        // after the round-trip.
        bool compactSharedDefinition = source.CompactSharedDefinition;
        // From here on, source is the rebased document, so units and shapes are read from it.
        source = PathRewriter.RebasePrintDataDocument(source, targetDirectory);
        PrintDataDocument copy = JsonSerializer.Deserialize<PrintDataDocument>(
            JsonSerializer.SerializeToUtf8Bytes(source, JsonOptions), JsonOptions)!;
        copy.CompactSharedDefinition = compactSharedDefinition;
        CopyCoordinateUnit(copy.Definition, source.Definition);
        CopySourceShapes(copy.Definition, source.Definition);
        // Document, page, value and attribute shapes are assigned by reference, unlike the
        // definition shapes that CopySourceShapes clones.
        copy.SourceShape = source.SourceShape;
        for (int index = 0; index < copy.Pages.Count; index++)
        {
            CopyCoordinateUnit(copy.Pages[index].Definition, source.Pages[index].Definition);
            CopySourceShapes(copy.Pages[index].Definition, source.Pages[index].Definition);
            copy.Pages[index].SourceShape = source.Pages[index].SourceShape;
            for (int valueIndex = 0; valueIndex < copy.Pages[index].Values.Count && valueIndex < source.Pages[index].Values.Count; valueIndex++)
            {
                copy.Pages[index].Values[valueIndex].SourceShape = source.Pages[index].Values[valueIndex].SourceShape;
            }
            for (int attributeIndex = 0; attributeIndex < copy.Pages[index].DynamicAttributes.Count && attributeIndex < source.Pages[index].DynamicAttributes.Count; attributeIndex++)
            {
                copy.Pages[index].DynamicAttributes[attributeIndex].SourceShape = source.Pages[index].DynamicAttributes[attributeIndex].SourceShape;
            }
        }

        // A document definition is cloned only into pages that lack their own and have no recorded
        // shape. Pages that have a shape keep a null definition and go on using the document's.
        foreach (PrintDataPage page in copy.Pages)
        {
            if (page.SourceShape == null || copy.Definition == null)
            {
                page.Definition ??= copy.Definition?.Clone();
            }
        }
        // Format and Version are always replaced with fixed table values, whatever the source
        // held.
        copy.Format = StringTable.Text184();
        copy.Version = StringTable.Text166();
        foreach (ReportDocument? definition in new[] { copy.Definition }.Concat(copy.Pages.Select(page => page.Definition)))
        {
            // Only definitions with a blank Version get the default; any existing version is kept.
            if (definition != null && string.IsNullOrWhiteSpace(definition.Version))
            {
                definition.Version = StringTable.Text42();
            }
        }
        foreach (PrintDataPage page in copy.Pages)
        {
            page.Values = GroupValues(page.Values);
        }

        return copy;
    }

    /// <summary>
    /// Parses the text after the last dot as an invariant-culture integer and returns 0 if that
    /// fails. Examples: "sheet.3" gives 3, "1.2.7" gives 7, "a.b" gives 0, and "x.-2" gives -2.
    /// </summary>
    private static int ParsePageIndex(string text)
    {
        string[] parts = text.Split(new[] { "." }, StringSplitOptions.None);
        if (parts.Length == 0
            || !int.TryParse(parts[^1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
            return 0;
        }

        return value;
    }

    /// <summary>
    /// Changes the document in place and returns the same instance. Each definition is converted
    /// and pruned before its checks, so a throw can leave a partly converted document. The first
    /// problem raises InvalidDataException.
    /// </summary>
    public static PrintDataDocument Validate(PrintDataDocument document, bool preserveArtText)
    {
        ArgumentNullException.ThrowIfNull(document);
        ValidateFormat(document);
        JsonDesignStore.ConvertToMillimetres(document.Definition);
        RemoveUnsupportedObjects(document.Definition, preserveArtText);
        if (document.Pages.Count == 0)
        {
            throw new InvalidDataException(StringTable.Text1482());
        }

        foreach (PrintDataPage page in document.Pages)
        {
            JsonDesignStore.ConvertToMillimetres(page.Definition);
            RemoveUnsupportedObjects(page.Definition, preserveArtText);
            // Page indexes start at 1.
            if (page.Index < 1)
            {
                throw new InvalidDataException($"Sheet value '{page.Index}' is invalid.");
            }
            // Each page needs a layout, either its own or the document's.
            if (page.Definition == null && document.Definition == null)
            {
                throw new InvalidDataException($"Sheet {page.Index} has no report card layout.");
            }

            foreach (PrintDataValue value in page.Values)
            {
                if (string.IsNullOrWhiteSpace(value.Name))
                {
                    throw new InvalidDataException($"Sheet {page.Index} contains a button without a name.");
                }
                if (value.Index < 0)
                {
                    throw new InvalidDataException($"Sheet {page.Index} button '{value.Name}' has an invalid index.");
                }
                // A null override passes the is < 0 pattern, so the two overrides are optional but
                // must be non-negative and given together.
                if (value.IndexX is < 0 || value.IndexY is < 0)
                {
                    throw new InvalidDataException($"Sheet {page.Index} button '{value.Name}' has an invalid indexX/indexY override.");
                }
                if (value.IndexX.HasValue != value.IndexY.HasValue)
                {
                    throw new InvalidDataException($"Sheet {page.Index} button '{value.Name}' must provide both indexX and indexY.");
                }
                if (string.IsNullOrWhiteSpace(value.Type))
                {
                    throw new InvalidDataException($"Sheet {page.Index} button '{value.Name}' has no type.");
                }
            }

            foreach (PrintDataAttribute attribute in page.DynamicAttributes)
            {
                // RECORDSET attributes are exempt from the type requirement, and every attribute
                // failure reports the same message.
                if (string.IsNullOrWhiteSpace(attribute.Name)
                    || (attribute.ElementName != "RECORDSET" && string.IsNullOrWhiteSpace(attribute.Type))
                    || attribute.Index < 0
                    || attribute.IndexX is < 0 || attribute.IndexY is < 0
                    || attribute.IndexX.HasValue != attribute.IndexY.HasValue)
                {
                    throw new InvalidDataException($"Sheet {page.Index} contains an invalid dynamic attribute.");
                }
            }
        }
        return document;
    }

    /// <summary>
    /// Does nothing for a null definition or when art text is kept. Otherwise it removes every
    /// RichText and ArtText object and traces the count.
    /// </summary>
    private static void RemoveUnsupportedObjects(ReportDocument? definition, bool preserveArtText)
    {
        if (definition == null || preserveArtText)
        {
            return;
        }

        int removed = definition.Objects.RemoveAll(reportObject => reportObject.Kind is ReportObjectKind.RichText or ReportObjectKind.ArtText);
        if (removed > 0)
        {
            Trace.TraceWarning($"Removed {removed} 2D-only rich-value or art-text object(s).");
        }
    }

    public static IReadOnlyList<ResolvedReportPage> Resolve(PrintDataDocument data)
    {
        IReadOnlyList<ResolvedReportPage> pages = RenderPages(data, true);
        foreach (ResolvedReportPage page in pages)
        {
            // Image issues are appended after rendering, so they follow whatever diagnostics each
            // page already holds.
            page.Diagnostics.AddRange(ImageValidator.EnumerateImageIssues(page.Document));
        }
        return pages;
    }

    /// <summary>
    /// Maps an angle into (-180, 180], and NaN or infinity gives 0. C# % keeps the sign of the
    /// dividend. Examples: 270 gives -90, -190 gives 170, 540 gives 180, and -180 gives 180.
    /// </summary>
    internal static double NormalizeAngle(double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            return 0;
        }

        double normalized = value % 360d;
        if (normalized > 180d)
        {
            return normalized - 360d;
        }

        return normalized <= -180d ? normalized + 360d : normalized;
    }

    /// <summary>
    /// Works on the result of CloneDocument, and image paths are resolved against sourceDirectory
    /// only when requested.
    /// </summary>
    internal static ResolvedReportPage ResolvePage(ReportDocument document, string? sourceDirectory = null, bool resolveImagePaths = true)
    {
        ArgumentNullException.ThrowIfNull(document);
        ReportDocument copy = CloneDocument(document);
        if (resolveImagePaths)
        {
            PathRewriter.ResolveRelativeImagePaths(copy, sourceDirectory);
        }

        // ToList runs the enumeration to the end before Clear, because the enumeration reads the
        // same list that is then emptied.
        List<ReportObject> objects = ReportRepeatLayout.Enumerate(copy.Objects).ToList();
        copy.Objects.Clear();
        foreach (ReportObject reportObject in objects)
        {
            copy.Objects.Add(reportObject);
        }

        // Index is always 1. Diagnostics start as a new list copied from the input's
        // LoadDiagnostics, so later additions leave the input unchanged.
        return new ResolvedReportPage
        {
            Index = 1,
            Document = copy,
            Diagnostics = new List<string>(document.LoadDiagnostics),
        };
    }
}
