/*
 * Builds one resolved report page per print-data page. Each page gets its own copy of a report
 * definition, and the page's values and dynamic attributes are filtered, renamed, pruned and
 * applied to that copy's objects. Most problems become per-page warning strings. RenderPages fixes
 * the order: duplicate repeated objects are renamed before pruning and the size check, layout runs
 * before values are written, and the temporary names are restored at the end. A missing definition
 * or an expansion beyond 100000 objects throws InvalidDataException and stops the whole call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Data;

public static partial class PrintDataStore
{
    internal static IReadOnlyList<ResolvedReportPage> RenderPages(
        PrintDataDocument data,
        bool resolveImagePaths)
    {
        Buffers.DocumentLimiter.ValidateDocument(data, !resolveImagePaths);

        var resolvedPages = new List<ResolvedReportPage>(data.Pages.Count);
        // Pages without their own definition share one serialized copy of the document definition.
        byte[]? definitionUtf8 = null;
        foreach (var dataPage in data.Pages)
        {
            // The foreach variable cannot be reassigned or passed by ref, and later steps replace
            // the page with rebuilt copies, so a local is needed.
            var page = dataPage;
            // A page's own definition wins over the document definition. If both are null the
            // exception aborts every page, not just this one.
            var sourceDefinition = page.Definition ?? data.Definition ?? throw new InvalidDataException(
                $"Print data page {page.Index} does not contain a report definition.");
            ReportDocument document;
            if (page.Definition is null)
            {
                // Deserializing the shared bytes again for each page gives every page an
                // independent document, so edits on one page never reach another.
                definitionUtf8 ??= JsonSerializer.SerializeToUtf8Bytes(sourceDefinition, JsonOptions);
                document = JsonSerializer.Deserialize<ReportDocument>(definitionUtf8, JsonOptions)!;
            }
            else
            {
                document = CloneDocument(sourceDefinition);
            }
            if (resolveImagePaths)
            {
                // Relative image paths are rewritten against the document's source directory only
                // when the caller asks for resolved paths.
                ReportImages.PathRewriter.ResolveRelativeImagePaths(document, data.SourceDirectory);
            }

            // The warning list starts with the diagnostics recorded when the source definition was
            // loaded.
            var warnings = new List<string>(sourceDefinition.LoadDiagnostics);
            page = FilterDynamicAttributes(page, warnings);
            // Renaming runs before pruning and the size check so that duplicate repeated objects
            // are counted and filled separately. The page is passed by ref because it is replaced
            // when renamed copies of attributes are added.
            var renames = RenameDuplicateObjects(document, ref page, warnings);
            var staticTextNames = ReportImages.ReportJsonSupport.GetPreservedNames(sourceDefinition);
            page = PruneUnboundValues(document, page, staticTextNames, warnings);

            // The limit is checked on the pruned values, so values dropped above do not count
            // toward it.
            EnsureWithinRenderLimit(document, page.Values);
            var repeatStarts = MapObjectsToRows(document, page.Values);

            // Attributes with an empty name are discarded. The rest are split by whether some
            // value on this page writes the same name.
            var writtenNames = page.Values.Select(value => value.Name).ToHashSet(StringComparer.Ordinal);
            var dynamicSources = page.DynamicAttributes.Where(attribute =>
                !string.IsNullOrEmpty(attribute.Name)).ToList();
            var inheritedAttributes = dynamicSources.Where(attribute => writtenNames.Contains(attribute.Name)).ToList();
            var selectedAttributes = dynamicSources.Where(attribute =>
                !writtenNames.Contains(attribute.Name)).ToList();
            ApplyAttributesToRows(document, inheritedAttributes, warnings);
            ApplyAttributesToObjects(
                document,
                selectedAttributes,
                repeatStarts,
                page.Index,
                warnings);
            // Layout reports objects to swap in rather than editing the list itself. Each swap
            // keeps the original position, and an original no longer in the list (IndexOf gives
            // -1) is skipped.
            var replacements = new List<(ReportObject, ReportObject)>();
            var placements = LayoutPageObjects(document, page, warnings, repeatStarts, replacements);
            foreach (var (originalObject, repositionedObject) in replacements)
            {
                var replaceAt = document.Objects.IndexOf(originalObject);
                if (replaceAt >= 0)
                {
                    document.Objects[replaceAt] = repositionedObject;
                }
            }

            // Single both-direction objects that receive row-indexed values are removed here. The
            // returned names are then excluded from both value loops below.
            var batchRepeatedNames = ApplyAttributesToRows(document, page.Values, warnings);
            // Values carrying IndexX are grouped by name, and each group expands its named object
            // once, unless the name is preserved static text or its object was just removed.
            var bulkRepeats = page.Values
                .Where(value => value.IndexX.HasValue)
                .GroupBy(value => value.Name, StringComparer.Ordinal);
            foreach (var group in bulkRepeats)
            {
                if (!staticTextNames.Contains(group.Key) && !batchRepeatedNames.Contains(group.Key))
                {
                    ExpandNamedObject(
                        document,
                        group.Key,
                        group.ToList(),
                        warnings,
                        placements,
                        data.SourceDirectory,
                        resolveImagePaths,
                        page.DynamicAttributes);
                }
            }

            // Unindexed values are handled per name. The branches below choose how a group maps
            // onto the objects sharing that name.
            foreach (var group in page.Values.Where(value => !value.IndexX.HasValue).GroupBy(value => value.Name, StringComparer.Ordinal))
            {
                if (staticTextNames.Contains(group.Key) || batchRepeatedNames.Contains(group.Key))
                {
                    continue;
                }

                // A name that also has indexed values was already handled by the bulk loop, so its
                // unindexed values are reported and skipped.
                if (page.Values.Any(value =>
                        string.Equals(value.Name, group.Key, StringComparison.Ordinal) && value.IndexX.HasValue))
                {
                    warnings.Add($"print_data value '{group.Key}' mixes indexed and unindexed values.");
                    continue;
                }

                var objects = document.Objects
                    .Where(obj => string.Equals(obj.Name, group.Key, StringComparison.Ordinal))
                    .ToList();

                // Several same-named objects with no repeat settings: a basic kind expands as rows
                // from the first object, and any other kind gets every value applied to that first
                // object.
                if (objects.Count > 1 && objects.All(obj =>
                        obj.RepeatCount == 0 && obj.RepeatCountX == 0 && !obj.RepeatBothDirections))
                {
                    if (IsBasicKind(objects[0].Kind))
                    {
                        ExpandRepeatedRows(document, objects[0], group.ToList(), warnings, placements, data.SourceDirectory, resolveImagePaths);
                        continue;
                    }

                    foreach (var value in group)
                    {
                        ApplyValue(objects[0], value, data.SourceDirectory, resolveImagePaths);
                    }

                    continue;
                }

                if (objects.Count == 1 && IsBasicKind(objects[0].Kind))
                {
                    // A lone basic object repeating in both directions is not filled, only
                    // reported.
                    if (objects[0].RepeatBothDirections)
                    {
                        warnings.Add($"print_data value '{group.Key}' uses both-direction repeats that are not clipped to the sheet.");
                    }
                    else
                    {
                        ExpandRepeatedRows(document, objects[0], group.ToList(), warnings, placements, data.SourceDirectory, resolveImagePaths);
                    }

                    continue;
                }

                // This is only a warning; the values still map to objects by position below.
                if (objects.Count > 1 && objects.Any(obj => obj.RepeatCount > 1 || obj.RepeatCountX > 1))
                {
                    warnings.Add($"print_data value '{group.Key}' matches repeated objects, but at least one matched object repeats more than once.");
                }

                foreach (var value in group)
                {
                    // value.Index picks the object by its position in document order. For example,
                    // three objects named "row" accept Index 0 to 2, and Index 3 is reported. With
                    // no matching object, every value is reported.
                    if (value.Index < 0 || value.Index >= objects.Count)
                    {
                        warnings.Add($"print_data value '{value.Name}-{value.Index}' did not match the repeated report object list.");
                        continue;
                    }

                    ApplyValue(objects[value.Index], value, data.SourceDirectory, resolveImagePaths);
                }
            }

            // Runs after all values are applied, so only objects that no value names lose their
            // repeat settings.
            ClearRepeatSettings(document, page.Values);

            foreach (var obj in document.Objects)
            {
                // Keys of renames are the temporary names, so each renamed object gets its shared
                // original name back before the page is returned.
                if (renames.TryGetValue(obj.Name ?? string.Empty, out var originalName))
                {
                    obj.Name = originalName;
                }
            }

            // Lines and postal customer barcodes keep their rotation as given; every other
            // object's angle is normalized.
            foreach (var obj in document.Objects.Where(obj => obj is not { Kind: ReportObjectKind.Line } && 
                                                            !(obj is { Kind: ReportObjectKind.Barcode, BarcodeKind: BarcodeKind.PostalCustomer })))
            {
                obj.Rotation = NormalizeAngle(obj.Rotation);
            }

            resolvedPages.Add(new ResolvedReportPage
            {
                Index = page.Index,
                Document = document,
                Diagnostics = warnings
            });
        }

        return resolvedPages;
    }

    /// <summary>
    /// Among objects that repeat and are named by a value on the page, the first object with a name
    /// keeps it. Each later one is renamed with a counter shared across all names. For example, two
    /// "A" objects and then two "B" objects yield "A__pd1" and "B__pd2". The returned map goes from
    /// the new name to the original.
    /// </summary>
    private static Dictionary<string, string> RenameDuplicateObjects(
        ReportDocument document,
        ref PrintDataPage page,
        List<string> warnings)
    {
        var renames = new Dictionary<string, string>(StringComparer.Ordinal);
        var namesByOriginal = new Dictionary<string, ReportObject>(StringComparer.Ordinal);
        var attributes = new List<PrintDataAttribute>();
        var currentPage = page;
        // Only objects with some repeat setting take part; other same-named objects are never
        // renamed.
        var valuedNames = document.Objects
            .Where(obj => obj.RepeatCount > 0 || obj.RepeatCountX > 0 || obj.RepeatBothDirections)
            .Select(obj => obj.Name ?? string.Empty)
            .ToHashSet(StringComparer.Ordinal);
        foreach (var obj in document.Objects)
        {
            var originalName = obj.Name ?? string.Empty;
            if (originalName.Length == 0 ||
                !valuedNames.Contains(originalName) ||
                !currentPage.Values.Any(value => string.Equals(value.Name, originalName, StringComparison.Ordinal)))
            {
                continue;
            }

            if (!namesByOriginal.TryGetValue(originalName, out var first))
            {
                namesByOriginal[originalName] = obj;
                continue;
            }

            var newName = $"{originalName}__pd{renames.Count + 1}";
            renames[newName] = originalName;
            obj.Name = newName;
            warnings.Add("Repeated report objects named ‘" + originalName + "’ were remapped back to duplicate element names from print_data.");
            // The check uses the first object's both-direction flag, not the renamed object's.
            if (!first.RepeatBothDirections)
            {
                continue;
            }

            foreach (var attribute in currentPage.DynamicAttributes.Where(attribute =>
                         string.Equals(attribute.Name, originalName, StringComparison.Ordinal)))
            {
                // Only four-part selectors are copied. The copy puts the new name in the second
                // part and, when a "text" entry exists, replaces it with the renamed object's
                // text.
                var parts = attribute.Selector.Split('|');
                if (parts.Length != 4)
                {
                    continue;
                }

                var values = new Dictionary<string, string>(attribute.Values, StringComparer.Ordinal);
                if (values.ContainsKey("text"))
                {
                    values["text"] = obj.Text;
                }

                attributes.Add(new PrintDataAttribute
                {
                    ElementName = attribute.ElementName,
                    Selector = $"{parts[0]}|{newName}|{parts[2]}|{parts[3]}",
                    Name = newName,
                    Type = attribute.Type,
                    Index = attribute.Index,
                    Values = values
                });
            }
        }

        // The page is rebuilt only when something was renamed; otherwise the caller's page is left
        // as it was.
        if (renames.Count > 0)
        {
            page = new PrintDataPage
            {
                Index = currentPage.Index,
                Definition = currentPage.Definition,
                Values = currentPage.Values,
                DynamicAttributes = currentPage.DynamicAttributes.Concat(attributes).ToList(),
                PrintAttributes = currentPage.PrintAttributes,
                ExtensionData = currentPage.ExtensionData
            };
        }

        return renames;
    }

    /// <summary>
    /// Estimates how many objects rendering will produce. A repeating object named by values counts
    /// its distinct (Index, IndexX, IndexY) keys once per name, and every other object counts one.
    /// For example, two plain objects plus a repeating one with 500 distinct keys total 502. The
    /// check runs after each object, so it throws as soon as the total passes 100000.
    /// </summary>
    private static void EnsureWithinRenderLimit(
        ReportDocument document,
        IReadOnlyList<PrintDataValue> values)
    {
        const long maxExpandedObjects = 100000;

        var valuesByName = new Dictionary<string, HashSet<(int Index, int? IndexX, int? IndexY)>>(StringComparer.Ordinal);
        foreach (var value in values)
        {
            if (!valuesByName.TryGetValue(value.Name, out var indexes))
            {
                valuesByName[value.Name] = indexes = [];
            }

            indexes.Add((value.Index, value.IndexX, value.IndexY));
        }

        var expanded = new HashSet<string>(StringComparer.Ordinal);
        long total = 0;
        foreach (var obj in document.Objects)
        {
            var name = obj.Name ?? string.Empty;
            if (valuesByName.TryGetValue(name, out var valueKeys) &&
                (obj.RepeatCount > 0 || obj.RepeatCountX > 0 || obj.RepeatBothDirections))
            {
                // Further repeating objects sharing an already counted name add nothing.
                if (!expanded.Add(name))
                {
                    continue;
                }

                total += valueKeys.Count;
            }
            else
            {
                total += 1;
            }

            if (total > maxExpandedObjects)
            {
                throw new InvalidDataException(
                    "print_data repeat expansion exceeds 100000 objects. Use a smaller print data batch or split the request.");
            }
        }
    }

    /// <summary>
    /// Despite the name, this removes objects. It looks at names with IndexX values but no IndexY,
    /// and removes the sole matching object when that object is a basic kind repeating in both
    /// directions. The removed names are returned.
    /// </summary>
    private static HashSet<string> ApplyAttributesToRows(
        ReportDocument document,
        IReadOnlyList<PrintDataValue> values,
        List<string> warnings)
    {
        var removed = new HashSet<string>(StringComparer.Ordinal);
        using var indexedValueNames = values
            .Where(value => value.IndexX.HasValue && !value.IndexY.HasValue)
            .Select(value => value.Name)
            .Distinct(StringComparer.Ordinal)
            .GetEnumerator();
        while (indexedValueNames.MoveNext())
        {
            var name = indexedValueNames.Current;
            var objects = document.Objects.Where(obj => string.Equals(obj.Name, name, StringComparison.Ordinal)).ToList();
            if (objects.Count != 1 || !objects[0].RepeatBothDirections ||
                !IsBasicKind(objects[0].Kind))
            {
                continue;
            }

            document.Objects.Remove(objects[0]);
            removed.Add(name);
            warnings.Add("print_data values for '" + name + "' cannot fill an object that repeats in both directions; the object was removed.");
        }

        return removed;
    }

    /// <summary>
    /// Decides what happens to column-indexed values aimed at basic objects that do not repeat in
    /// both directions. A page with no value having IndexX but not IndexY is returned unchanged.
    /// </summary>
    private static PrintDataPage PruneUnboundValues(
        ReportDocument document,
        PrintDataPage page,
        HashSet<string> preservedNames,
        List<string> warnings)
    {
        if (!page.Values.Any(value => value.IndexX.HasValue && !value.IndexY.HasValue))
        {
            return page;
        }

        var candidateNames = new HashSet<string>(StringComparer.Ordinal);
        var repeatingNames = new HashSet<string>(StringComparer.Ordinal);
        using (var indexedNames = page.Values
                   .Where(value => value.IndexX.HasValue)
                   .Select(value => value.Name)
                   .Distinct(StringComparer.Ordinal)
                   .GetEnumerator())
        {
            while (indexedNames.MoveNext())
            {
                var name = indexedNames.Current;
                if (preservedNames.Contains(name))
                {
                    continue;
                }

                var objects = document.Objects
                    .Where(obj => string.Equals(obj.Name, name, StringComparison.Ordinal))
                    .ToList();
                if (objects.Count == 0)
                {
                    continue;
                }

                // Only the first matching object's kind is tested. Names whose objects include any
                // both-direction repeat are left alone.
                if (!objects.Any(obj => obj.RepeatBothDirections) && IsBasicKind(objects[0].Kind))
                {
                    if (HasRepeatingObject(document, name))
                    {
                        repeatingNames.Add(name);
                    }

                    candidateNames.Add(name);
                }
            }
        }

        if (candidateNames.Count == 0)
        {
            return page;
        }

        var values = new List<PrintDataValue>(page.Values.Count);
        var droppedNames = new HashSet<string>(StringComparer.Ordinal);
        foreach (var value in page.Values)
        {
            if (!candidateNames.Contains(value.Name))
            {
                values.Add(value);
                continue;
            }

            var repeating = repeatingNames.Contains(value.Name);
            // Unindexed values are kept. When the name repeats and also has indexed values, they
            // become row values in column 0. For example, Index 2 becomes IndexX 0 and IndexY 2.
            if (!value.IndexX.HasValue)
            {
                if (!repeating || !page.Values.Any(other =>
                        string.Equals(other.Name, value.Name, StringComparison.Ordinal) && other.IndexX.HasValue))
                {
                    values.Add(value);
                }
                else
                {
                    values.Add(new PrintDataValue
                    {
                        Name = value.Name,
                        Type = value.Type,
                        Index = value.Index,
                        IndexX = 0,
                        IndexY = value.Index,
                        Drawing = value.Drawing,
                        Value = value.Value
                    });
                }

                continue;
            }

            // Indexed values survive only for repeating names in column 0 with a row index; all
            // other indexed candidate values are dropped.
            if (repeating && value.IndexX == 0 && value.IndexY.HasValue)
            {
                values.Add(value);
                continue;
            }

            droppedNames.Add(value.Name);
        }

        foreach (var name in droppedNames)
        {
            // If any value for the name remains, including converted ones, only a warning is
            // added. Otherwise the first object of that name is removed from the document.
            if (values.Any(value => string.Equals(value.Name, name, StringComparison.Ordinal)))
            {
                warnings.Add("print_data indexed values for '" + name + "' were ignored because unindexed values are also given.");
            }
            else
            {
                document.Objects.Remove(document.Objects.First(obj => string.Equals(obj.Name, name, StringComparison.Ordinal)));
                warnings.Add("print_data indexed values for '" + name + "' were ignored and the report object was removed.");
            }
        }

        return new PrintDataPage
        {
            Index = page.Index,
            Definition = page.Definition,
            Values = values,
            DynamicAttributes = page.DynamicAttributes,
            PrintAttributes = page.PrintAttributes,
            ExtensionData = page.ExtensionData,
            SourceShape = page.SourceShape
        };
    }

    /// <summary>
    /// Clears every repeat setting on objects whose name no value writes. The ToArray snapshot is
    /// taken before the objects are changed.
    /// </summary>
    private static void ClearRepeatSettings(
        ReportDocument document,
        IReadOnlyList<PrintDataValue> values)
    {
        var boundNames = values.Select(value => value.Name).ToHashSet(StringComparer.Ordinal);
        foreach (var obj in document.Objects.Where(obj =>
                     !boundNames.Contains(obj.Name ?? string.Empty) &&
                     (obj.RepeatCount > 0 || obj.RepeatCountX > 0 || obj.RepeatBothDirections)).ToArray())
        {
            obj.RepeatCount = 0;
            obj.RepeatCountX = 0;
            obj.RepeatBothDirections = false;
        }
    }
}
