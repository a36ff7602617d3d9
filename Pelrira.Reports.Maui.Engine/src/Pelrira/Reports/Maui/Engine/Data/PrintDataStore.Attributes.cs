/*
 * Applies per-page print data attributes to the objects of a report definition and builds the
 * repeated objects a page needs. MapObjectsToRows works out row limits for some untouched objects,
 * and ApplyAttributesToObjects uses those limits when it applies attributes to every same-named
 * object. ApplyAttributesToRows instead targets the nth same-named object. BuildRepeatedObjects is
 * the main path: it picks the "tagvar" attributes that need a copy of the definition, edits that
 * copy, lays the page out through LayoutPageObjects, and returns one selector per repeated
 * occurrence. Most errors are collected as diagnostics, except in BuildRepeatedObjects, which
 * turns them into InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Data;

public static partial class PrintDataStore
{
    /// <summary>
    /// Returns a row limit for Barcode and Rectangle objects that follow a touched object with
    /// selector rows, in document order. For example, a value for A with a non-empty selector and
    /// Index 2 gives A a count of 3, and a later untouched Rectangle then maps to 3.
    /// </summary>
    private static Dictionary<ReportObject, int> MapObjectsToRows(
        ReportDocument document,
        IReadOnlyList<PrintDataValue> values)
    {
        // Only values with a non-empty selector add to the counts, and each name keeps the highest
        // row seen plus one.
        Dictionary<string, int> valueCounts = new(StringComparer.Ordinal);
        foreach (PrintDataValue value in values.Where(static value => value.Selector.Length > 0))
        {
            // When both IndexX and IndexY are set, the row comes from IndexY. Otherwise it comes
            // from Index.
            int zeroBasedRow = value.IndexY.HasValue && value.IndexX.HasValue ? value.IndexY.Value : value.Index;
            int repeatCount = zeroBasedRow + 1;
            valueCounts[value.Name] = valueCounts.TryGetValue(value.Name, out int existing) ? Math.Max(existing, repeatCount) : repeatCount;
        }

        // Unlike valueCounts, this set also holds names whose values have an empty selector. Such
        // names are touched but give no row count.
        HashSet<string> touchedNames =
            values.Select(static value => value.Name).ToHashSet(StringComparer.Ordinal);
        Dictionary<ReportObject, int> unwrittenRows = new();
        Dictionary<string, ReportObject> firstTouchedObjects = new(StringComparer.Ordinal);
        // Stays -1 until a first touched object with a count is seen. Only first occurrences
        // update it, so later untouched objects inherit the count of the nearest preceding first
        // occurrence.
        int lastSemanticTouchedRepeatCount = -1;
        foreach (ReportObject item in document.Objects)
        {
            // A null name is read as empty, so it matches only if some value has an empty name.
            string name = item.Name ?? string.Empty;
            if (touchedNames.Contains(name))
            {
                if (!firstTouchedObjects.TryGetValue(name, out ReportObject? previous))
                {
                    firstTouchedObjects[name] = item;
                    if (valueCounts.TryGetValue(name, out int firstRepeatCount))
                    {
                        lastSemanticTouchedRepeatCount = firstRepeatCount;
                    }
                    continue;
                }

                // Later same-named objects of the same kind are skipped. One of a different kind
                // falls through and may itself get a row limit.
                if (previous.Kind == item.Kind)
                {
                    continue;
                }
            }

            bool eligibleUntouchedTail =
                lastSemanticTouchedRepeatCount > 0 && item.Kind is ReportObjectKind.Barcode or ReportObjectKind.Rectangle;
            if (eligibleUntouchedTail)
            {
                unwrittenRows[item] = lastSemanticTouchedRepeatCount;
            }
        }
        return unwrittenRows;
    }

    /// <summary>
    /// Applies each attribute to every object with the same name, skipping objects whose row limit
    /// from MapObjectsToRows does not exceed attribute.Index.
    /// </summary>
    private static void ApplyAttributesToObjects(
        ReportDocument document,
        IReadOnlyList<PrintDataAttribute> attributes,
        IReadOnlyDictionary<ReportObject, int> unwrittenRows,
        int fileRow,
        List<string> diagnostics)
    {
        foreach (PrintDataAttribute attribute in attributes)
        {
            List<ReportObject> candidates = document.Objects.Where(item =>
                    string.Equals(item.Name, attribute.Name, StringComparison.Ordinal))
                .ToList();
            if (candidates.Count == 0)
            {
                diagnostics.Add($"$$A missing object {attribute.Name}[{attribute.Index}]");
                continue;
            }

            // An object with a limit of 3 keeps attributes with Index 0 to 2 and drops Index 3 or
            // more. Objects with no limit always stay.
            List<ReportObject> protectedCandidates = candidates.Where(item =>
                !(unwrittenRows.TryGetValue(item, out int itemRows) && attribute.Index >= itemRows)).ToList();
            if (protectedCandidates.Count == 0)
            {
                // Unlike the other messages, this one is prefixed with the caller's file row.
                diagnostics.Add($"{fileRow} remaining fixed object {attribute.Name}[{attribute.Index}]");
                continue;
            }

            foreach (ReportObject item in protectedCandidates)
            {
                foreach (KeyValuePair<string, string> kv in attribute.Values)
                {
                    // Geometry values are converted before ApplyAttribute sees them. A false
                    // result adds its own diagnostic on top of any that ApplyAttribute reports
                    // through the callback.
                    if (!ApplyAttribute(item, kv.Key, ConvertLengthToMillimetres(kv.Key, kv.Value), diagnostics.Add))
                    {
                        diagnostics.Add($"$$A unsupported {kv.Key} for {attribute.Name}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Here attribute.Index is a position among same-named objects in document order. Index 1 picks
    /// the second object named that way.
    /// </summary>
    private static void ApplyAttributesToRows(
        ReportDocument document,
        IReadOnlyList<PrintDataAttribute> attributes,
        List<string> diagnostics)
    {
        foreach (PrintDataAttribute attribute in attributes)
        {
            List<ReportObject> candidates = document.Objects.Where(item =>
                    string.Equals(item.Name, attribute.Name, StringComparison.Ordinal))
                .ToList();
            // A negative index, or one at or past the number of matches, is reported and skipped
            // rather than thrown.
            if (attribute.Index < 0 || attribute.Index >= candidates.Count)
            {
                diagnostics.Add($"$$A missing object {attribute.Name}[{attribute.Index}]");
                continue;
            }
            ReportObject item = candidates[attribute.Index];
            foreach (KeyValuePair<string, string> kv in attribute.Values)
            {
                if (!ApplyAttribute(item, kv.Key, ConvertLengthToMillimetres(kv.Key, kv.Value), diagnostics.Add))
                {
                    diagnostics.Add($"$$A unsupported {kv.Key} for {attribute.Name}");
                }
            }
        }
    }

    /// <summary>
    /// True only for an unranged attribute whose selector is empty or parses as an integer.
    /// </summary>
    private static bool HasPlainSelector(PrintDataAttribute attribute)
    {
        return !attribute.IndexX.HasValue &&
               !attribute.IndexY.HasValue &&
               (string.IsNullOrEmpty(attribute.Selector) ||
                int.TryParse(attribute.Selector, NumberStyles.Integer, CultureInfo.InvariantCulture, out _));
    }

    private static bool Geometry(string attributeName)
    {
        return attributeName is "kX" or "ky" or "k3" or "kZ" or "jQ" or "jd";
    }

    private static string ConvertLengthToMillimetres(string attributeName, string value)
    {
        // Only geometry names with an invariant-culture number are scaled by 25.4/96. Example: 96
        // becomes "25.4" and 100 becomes "26.4583", since the format keeps at most four decimals.
        // Anything else is returned unchanged.
        return Geometry(attributeName) &&
               double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double legacyPixels)
            ? (legacyPixels * 25.4d / 96d).ToString("0.####", CultureInfo.InvariantCulture)
            : value;
    }

    /// <summary>
    /// Selects unranged attributes for an object that is unique in the document and named among the
    /// page values, with a selector that is empty or equals Index, and with at least one key
    /// containing "color" or "paint" (case-insensitive).
    /// </summary>
    private static bool MatchesPageAttribute(ReportDocument document, PrintDataPage page,
        PrintDataAttribute attribute)
    {
        return !attribute.IndexX.HasValue &&
               !attribute.IndexY.HasValue &&
               (string.IsNullOrEmpty(attribute.Selector) ||
                int.TryParse(attribute.Selector, NumberStyles.Integer, CultureInfo.InvariantCulture, out int selectorIndex) &&
                selectorIndex == attribute.Index) &&
               attribute.Values.Keys.Any(static key =>
                   key.Contains("color", StringComparison.OrdinalIgnoreCase) ||
                   key.Contains("paint", StringComparison.OrdinalIgnoreCase)) &&
               document.Objects.Count(item =>
                   string.Equals(item.Name, attribute.Name, StringComparison.Ordinal)) == 1 &&
               page.Values.Any(value => string.Equals(value.Name, attribute.Name, StringComparison.Ordinal));
    }

    private static (ReportDocument Document, List<ObjectSelector> FixedSourceNames, bool Applied)
        BuildRepeatedObjects(ReportDocument? definition, PrintDataPage page, int currentDocumentPage)
    {
        // When no attribute needs a template, the definition is returned as is, possibly null,
        // with an empty list and Applied false.
        List<PrintDataAttribute> semantic = page.DynamicAttributes
            .Where(attribute => RequiresTemplate(definition, attribute))
            .ToList();
        if (semantic.Count == 0)
        {
            return (definition, [], false);
        }

        if (definition is null)
        {
            throw CreateInvalidDataError("Print definition attributes require a print definition.");
        }
        if (semantic.Any(static attribute => attribute.IndexX.HasValue || attribute.IndexY.HasValue))
        {
            throw CreateInvalidDataError("Ranged print definition attributes are not supported.");
        }
        if (page.Index != currentDocumentPage)
        {
            throw CreateInvalidDataError(
                $"Print definition attribute page {page.Index} does not match document page {currentDocumentPage}.");
        }

        ReportDocument template = CloneDocument(definition);
        List<string> diagnostics = [];
        // Attributes that are not page-colour matches are written straight into the cloned
        // template by position.
        List<PrintDataAttribute> orderedTagAttributes = semantic
            .Where(attribute => !MatchesPageAttribute(template, page, attribute))
            .ToList();
        ApplyAttributesToRows(template, orderedTagAttributes, diagnostics);
        HashSet<(string Name, int Row)> editedRows = semantic
            .Where(attribute => MatchesPageAttribute(template, page, attribute))
            .Select(static item => (item.Name, item.Index))
            .ToHashSet();

        // The page handed to layout drops the semantic attributes already written into the
        // template, so they are not applied twice. It keeps the non-semantic ones and the
        // colour/paint matches.
        PrintDataPage sharedPage = new()
        {
            Index = page.Index,
            Values = page.Values,
            PrintAttributes = page.PrintAttributes,
            DynamicAttributes = page.DynamicAttributes
                .Where(item => !semantic.Contains(item) || editedRows.Contains((item.Name, item.Index)))
                .ToList()
        };

        Dictionary<(ReportObject Template, int Row), ReportObject> repeatedItems = LayoutPageObjects(
            template,
            sharedPage,
            diagnostics,
            null,
            null);
        // Any diagnostic from either step aborts the whole build, and the message joins at most
        // the first five.
        if (diagnostics.Count > 0)
        {
            throw CreateInvalidDataError(string.Join("; ", diagnostics.Take(5)));
        }

        List<(int SemanticIndex, ObjectSelector Item)> provenanceRows = [];
        foreach ((var key, ReportObject rendered) in repeatedItems)
        {
            (ReportObject templateObject, int row) = key;
            string legacyKind = GetElementName(templateObject.Kind);
            // The selector string below uses ':' as a separator, so a name containing one is
            // rejected, as is a kind with no element name.
            if (legacyKind.Length == 0 || templateObject.Name.Contains(':'))
            {
                throw CreateInvalidDataError(
                    "Repeated object '" + templateObject.Name + "' has an unsupported kind.");
            }
            if (templateObject.RepeatBothDirections ||
                page.Values.Any(value => string.Equals(value.Name, templateObject.Name, StringComparison.Ordinal)))
            {
                throw CreateInvalidDataError(
                    "Repeated object '" + templateObject.Name + "' is indexed or built in.");
            }
            if (templateObject.Kind == ReportObjectKind.Image && !string.IsNullOrEmpty(rendered.ImageDataBase64))
            {
                throw CreateInvalidDataError(
                    "Repeated image '" + templateObject.Name + "' must not embed inline data.");
            }

            ReportObject occurrence = rendered.Clone(false);
            // Because (row - 1) * i + i equals row * i, equal template and rendered intervals
            // subtract row intervals. For row 2, interval 10 and X 50, the result is 30.
            occurrence.X = rendered.X - (row - 1) * templateObject.RepeatIntervalX - rendered.RepeatIntervalX;
            occurrence.Y = rendered.Y - (row - 1) * templateObject.RepeatIntervalY - rendered.RepeatIntervalY;
            if (!double.IsFinite(occurrence.X) || !double.IsFinite(occurrence.Y))
            {
                throw CreateInvalidDataError(
                    $"Repeated object '{templateObject.Name}' has invalid coordinates in row {row + 1}.");
            }
            // This is -1 when no semantic attribute names this object and row. Such occurrences
            // sort first, and the stable OrderBy keeps the dictionary order among ties.
            int semanticIndex = semantic.FindIndex(point =>
                point.Name == templateObject.Name &&
                point.Index == row);
            // The row is zero-based here, so the selector and error messages show row + 1.
            provenanceRows.Add((semanticIndex, new ObjectSelector(
                $"semantic:{legacyKind}:{templateObject.Name}:{currentDocumentPage.ToString(CultureInfo.InvariantCulture)}:{(row + 1).ToString(CultureInfo.InvariantCulture)}",
                occurrence)));
        }

        return (template, provenanceRows
            .OrderBy(static item => item.SemanticIndex)
            .Select(static item => item.Item)
            .ToList(), true);

        static InvalidDataException CreateInvalidDataError(string message) => new(message);
    }

    /// <summary>
    /// Only "tagvar" attributes qualify. They need a template when the definition is missing, the
    /// name does not match exactly one object, the selector is empty, there are no values, or any
    /// key is one of the listed names.
    /// </summary>
    private static bool RequiresTemplate(ReportDocument? definition, PrintDataAttribute attribute)
    {
        if (!string.Equals(attribute.ElementName, "tagvar", StringComparison.Ordinal))
        {
            return false;
        }

        List<ReportObject>? candidates = definition?.Objects
            .Where(item => string.Equals(item.Name, attribute.Name, StringComparison.Ordinal))
            .ToList();
        return candidates is null ||
               candidates.Count != 1 ||
               string.IsNullOrEmpty(attribute.Selector) ||
               attribute.Values.Count == 0 ||
               attribute.Values.Any(static value =>
                   value.Key is "kX" or "ky" or "jQ" or "jd" or "P" or "w" or "pageMirror" or "h" or "k3" or "kZ" or "П╪" or "jP" or "P░" or "P▒");
    }

    /// <summary>
    /// Kinds not listed map to an empty string, and BuildRepeatedObjects rejects that as an
    /// unsupported kind.
    /// </summary>
    private static string GetElementName(ReportObjectKind kind) => kind switch
    {
        ReportObjectKind.Text => "mojiObj",
        ReportObjectKind.ArtText => "artText",
        ReportObjectKind.Line => "lineObj",
        ReportObjectKind.Rectangle => "boxObj",
        ReportObjectKind.Ellipse => "ellipseObj",
        ReportObjectKind.Image => "imageObj",
        ReportObjectKind.Barcode => "バーコード",
        _ => string.Empty
    };

    /// <summary>
    /// Builds a one-item canvas document: print attributes become child elements under nested
    /// settings elements, and the item is an element named by xml. It returns the object only when
    /// exactly one is read back, and null otherwise.
    /// </summary>
    private static ReportObject? ParseReportObject(string xml, PrintDataAttribute attribute,
        PrintDataPage page)
    {
        try
        {
            XElement settings = new("settings", page.PrintAttributes.Select(static item => new XElement(item.Name, item.Value)));
            // The name attribute comes first. A values key also called "name" would duplicate it,
            // and the resulting InvalidOperationException is caught below, giving null.
            XElement item = new(xml,
                new XAttribute("name", attribute.Name),
                attribute.Values.Select(static value => new XAttribute(value.Key, value.Value)));
            var imported = PrintDefineXmlReader.Read(new XDocument(new XElement("canvas", new XElement("settings", settings), new XElement("items", item))), true);
            return imported.Objects.Count == 1 ? imported.Objects[0] : null;
        }
        catch (Exception ex) when (ex is FormatException or InvalidOperationException or InvalidDataException or ArgumentException)
        {
            return null;
        }
    }
}
