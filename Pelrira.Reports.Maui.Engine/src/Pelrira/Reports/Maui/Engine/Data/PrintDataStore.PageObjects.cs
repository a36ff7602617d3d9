/*
 * Turns a page's script-type dynamic attributes into positioned copies of report template objects,
 * and edits those copies property by property. LayoutPageObjects splits each attribute's selector
 * into four dot-separated parts, or builds them itself when MatchesPageAttribute accepts the
 * attribute. It then checks the page, name and row, finds the template by name and maps its kind
 * to a type text. Each attribute then either updates the caller's list of unwritten-row moves or
 * produces a clone keyed by template and zero-based row. ApplyAttribute maps property names onto
 * ReportObject fields, using TryApplyDouble, ApplyEnumAttribute and ResolveEnumValue for parsing.
 * Problems are added to a caller-owned diagnostics list instead of being thrown.
 */
using System.Globalization;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Data;

public static partial class PrintDataStore
{
    /// <summary>
    /// Returns clones keyed by template and zero-based row. Only when both optional unwritten
    /// arguments are given do parsed-selector attributes with no page values for their name take
    /// the unwritten path. That path edits unwrittenApplied in place and adds nothing to the
    /// result.
    /// </summary>
    private static Dictionary<(ReportObject Template, int RowNumber), ReportObject> LayoutPageObjects(ReportDocument document, PrintDataPage page, List<string> diagnostics, IReadOnlyDictionary<ReportObject, int>? unwrittenRows = null, List<(ReportObject Template, ReportObject Move)>? unwrittenApplied = null)
    {
        var result = new Dictionary<(ReportObject Template, int RowNumber), ReportObject>();
        // Records keys from parsed selectors so that a second attribute for the same key removes
        // the first one's result and is reported as a duplicate.
        var seen = new HashSet<(ReportObject Template, int RowNumber)>();
        // Attributes with another type or element name, or with an empty selector, are skipped
        // without any diagnostic.
        foreach (var attribute in page.DynamicAttributes.Where(s => string.Equals(s.Type, "application/ecmascript", StringComparison.Ordinal) && (string.Equals(s.ElementName, "SetObjectProperty", StringComparison.Ordinal) || string.Equals(s.ElementName, "SetObjectRepeatRowProperty", StringComparison.Ordinal)) && !string.IsNullOrEmpty(s.Selector)))
        {
            void WriteDiagnostic(string reason) => diagnostics.Add($"Attribute {page.Index}.{attribute.Name} was not applied: {reason}");

            // The filter above already demands a selector, so plainSelector depends only on
            // MatchesPageAttribute. For such attributes the parts are built so the checks below
            // pass: page 3, attribute Index 2 gives page part "3" and row part "3".
            var plainSelector = string.IsNullOrEmpty(attribute.Selector) || MatchesPageAttribute(document, page, attribute);
            var parts = plainSelector
                ? new[] { StringTable.Text62(), attribute.Name, page.Index.ToString(CultureInfo.InvariantCulture), (attribute.Index + 1).ToString(CultureInfo.InvariantCulture) }
                : attribute.Selector.Split(".");

            // Needs exactly four parts, with the third and fourth parsing as integers of at least
            // 1; "A.Name.2.0" fails because its row is 0.
            if (parts.Length != 4 || !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var pageNumber) ||
                !int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var rowNumber) || pageNumber < 1 || rowNumber < 1)
            {
                WriteDiagnostic("unsupported selector");
                continue;
            }

            // Only parsed SetObjectRepeatRowProperty selectors may name a row other than
            // attribute.Index + 1.
            var repeatRow = !plainSelector && string.Equals(attribute.ElementName, "SetObjectRepeatRowProperty", StringComparison.Ordinal);
            if (pageNumber != page.Index || parts[1] != attribute.Name || (!repeatRow && rowNumber - 1 != attribute.Index))
            {
                WriteDiagnostic("page or attribute index mismatch");
                continue;
            }

            // For plain selectors exactly one document object must carry the name; parsed
            // selectors take the first one.
            var byName = document.Objects.Where(s => s.Name == attribute.Name).ToList();
            var matches = plainSelector ? byName : byName.Where(s => s.Name == parts[1]).ToList();
            if (matches.Count == 0 || (plainSelector && matches.Count != 1))
            {
                WriteDiagnostic(byName.Count == 0 ? "object name not found" : matches.Count == 0 ? "repeat row index not found" : "multiple template objects match");
                continue;
            }

            var template = matches[0];
            // Page values are read only when the template is the first object with this name; any
            // other template gets an empty value list.
            var isFirstMatch = ReferenceEquals(template, byName[0]);
            var kind = "";
            var alias = "";
            // Kinds not listed fall back to the same table text that plain selectors use as their
            // first part.
            switch (template.Kind) {
                case ReportObjectKind.Text:
                    kind = "Text";
                    break;
                case ReportObjectKind.ArtText:
                    kind = StringTable.Text1148();
                    break;
                case ReportObjectKind.Line:
                    kind = StringTable.Text1143();
                    break;
                case ReportObjectKind.Rectangle:
                    kind = StringTable.Text1144();
                    break;
                case ReportObjectKind.Ellipse:
                    kind = StringTable.Text1145();
                    break;
                case ReportObjectKind.Image:
                    kind = StringTable.Text6();
                    break;
                case ReportObjectKind.Barcode:
                    kind = StringTable.Text260();
                    break;
                default:
                    kind = StringTable.Text62();
                    break;
            }
            // The alias lets the attribute type give the English names Rectangle or Ellipse for
            // those two kinds.
            if (kind == StringTable.Text1144())
            {
                alias = "Rectangle";
            }
            else if (kind == StringTable.Text1145())
            {
                alias = "Ellipse";
            }
            else
            {
                alias = kind;
            }

            // For a parsed selector the first part must be "PELRIRA.Print." followed by the kind,
            // e.g. "PELRIRA.Print.Text" for a Text template. A non-empty attribute type must equal
            // either the kind or the alias.
            if (kind.Length == 0 || (!plainSelector && parts[0] != "PELRIRA.Print." + kind) || (!string.IsNullOrEmpty(attribute.Type) && attribute.Type != kind && attribute.Type != alias))
            {
                WriteDiagnostic("unsupported property");
                continue;
            }

            var values = isFirstMatch ? page.Values.Where(s => s.Name == attribute.Name).ToList() : new List<PrintDataValue>();
            if (unwrittenRows != null && unwrittenApplied != null && !plainSelector && values.Count == 0)
            {
                // A move is allowed only for the exact row the caller recorded as unwritten for
                // this template.
                if (!unwrittenRows.TryGetValue(template, out var row) || row != rowNumber)
                {
                    diagnostics.Add($"{page.Index}{StringTable.Text1507()}{attribute.Name}{StringTable.Text1508()}{rowNumber}{StringTable.Text1509()}");
                    continue;
                }

                // Reusing an earlier move for the same template lets several attributes add up on
                // one object; otherwise the move starts from a clone of the template.
                var index = unwrittenApplied.FindIndex(s => s.Template == template);
                var moved = index >= 0 ? unwrittenApplied[index].Move.Clone(false) : template.Clone(false);
                // Any "enabled" key, in any case, rebuilds the object through ParseReportObject,
                // and the per-key loop then runs over an empty dictionary.
                var selectorValuesEnabled = attribute.Values.Any(s => string.Equals(s.Key, "enabled", StringComparison.OrdinalIgnoreCase));
                if (selectorValuesEnabled)
                {
                    var parsed = ParseReportObject(kind, attribute, page);
                    if (parsed == null)
                    {
                        WriteDiagnostic(StringTable.Text1535());
                        continue;
                    }

                    moved = parsed;
                }

                var filled = true;
                foreach (var pair in selectorValuesEnabled ? new Dictionary<string, string>() : attribute.Values)
                {
                    // A failing key marks the move as unfilled, but the loop goes on so that every
                    // bad key is reported.
                    if (!ApplyAttribute(moved, pair.Key, pair.Value, diagnostics.Add))
                    {
                        WriteDiagnostic("unsupported property " + pair.Key + StringTable.Text1537());
                        filled = false;
                    }
                }

                if (filled)
                {
                    // Shifts the move by one repeat interval and clears all repeat settings so it
                    // stands alone: X 10 with interval 5 becomes 15. A reused move had its
                    // intervals zeroed before, so it shifts again only if an applied key set them.
                    moved.X += moved.RepeatIntervalX;
                    moved.Y += moved.RepeatIntervalY;
                    moved.RepeatCount = 0;
                    moved.RepeatCountX = 0;
                    moved.RepeatBothDirections = false;
                    moved.RepeatIntervalX = 0d;
                    moved.RepeatIntervalY = 0d;
                    if (index >= 0)
                    {
                        unwrittenApplied[index] = (template, moved);
                    }
                    else
                    {
                        unwrittenApplied.Add((template, moved));
                    }
                }

                // The unwritten path never writes to the result dictionary.
                continue;
            }

            // oneDimensionalXy means values exist and none carry Point or PointY; xy is true for
            // templates that repeat both ways or for values that carry a point.
            var oneDimensionalXy = !template.RepeatBothDirections && values.Count > 0 && values.All(s => string.IsNullOrEmpty(s.Point) && string.IsNullOrEmpty(s.PointY));
            var xy = template.RepeatBothDirections || (!oneDimensionalXy && values.Any(s => !string.IsNullOrEmpty(s.Point) || !string.IsNullOrEmpty(s.PointY)));
            // Point data on a template that repeats in one direction only is rejected.
            if (xy && !template.RepeatBothDirections)
            {
                WriteDiagnostic("xy point for non-XY repeat object");
                continue;
            }

            // An XY template goes on only when it has values and none of them carry a point.
            if (xy && (values.Count == 0 || values.Any(s => !string.IsNullOrEmpty(s.Point) || !string.IsNullOrEmpty(s.PointY))))
            {
                WriteDiagnostic("unsupported attribute content");
                continue;
            }

            // Values were already filtered by this name, so this fires exactly when the list is
            // empty, including for templates that are not the first match.
            if (!values.Any(s => s.Name == attribute.Name))
            {
                WriteDiagnostic("no print data values");
                continue;
            }

            var key = (template, rowNumber - 1);
            if (!plainSelector && !seen.Add(key))
            {
                result.Remove(key);
                WriteDiagnostic("duplicate print data attribute");
                continue;
            }

            ReportObject? existing = null;
            // For plain selectors, a result already stored under this key is cloned so that
            // several attributes for one row merge into one object.
            var usedSelectorVariant = plainSelector && result.TryGetValue(key, out existing);
            var target = usedSelectorVariant ? existing!.Clone(false) : template.Clone(false);
            if (plainSelector && !usedSelectorVariant)
            {
                // The first plain-selector attribute for a row is offset by row - 1 intervals: row
                // 3 with interval 4 moves by 8.
                target.X += (rowNumber - 1) * template.RepeatIntervalX;
                target.Y += (rowNumber - 1) * template.RepeatIntervalY;
            }

            var filled2 = true;
            // A rebuild through ParseReportObject happens only for parsed
            // SetObjectRepeatRowProperty selectors with an "enabled" key.
            var selectorValuesEnabled2 = !plainSelector && attribute.ElementName == "SetObjectRepeatRowProperty" && attribute.Values.Any(s => string.Equals(s.Key, "enabled", StringComparison.OrdinalIgnoreCase));
            if (selectorValuesEnabled2)
            {
                var parsed = ParseReportObject(kind, attribute, page);
                if (parsed == null)
                {
                    WriteDiagnostic(StringTable.Text1535());
                    continue;
                }

                target = parsed;
            }
            else if (!plainSelector && attribute.ElementName == "SetObjectRepeatRowProperty")
            {
                // Repeat-row clones drop the template intervals here. The shift further down then
                // adds only the template's intervals plus any interval set by the values.
                target.RepeatIntervalX = 0d;
                target.RepeatIntervalY = 0d;
            }

            foreach (var pair in selectorValuesEnabled2 ? new Dictionary<string, string>() : attribute.Values)
            {
                // Plain selectors pass each value through ConvertLengthToMillimetres, chosen by
                // property name; parsed selectors apply the raw text.
                var value = plainSelector ? ConvertLengthToMillimetres(pair.Key, pair.Value) : pair.Value;
                if (!ApplyAttribute(target, pair.Key, value, diagnostics.Add))
                {
                    WriteDiagnostic("unsupported property " + pair.Key + StringTable.Text1537());
                    filled2 = false;
                }
            }

            // This finiteness check after the edits also covers fields that came from the template
            // or from ParseReportObject, not just parsed values.
            if (!new[] { target.X, target.Y, target.Width, target.Height, target.Rotation, target.FontSizePt, target.StrokeWidth, target.LineThickness, target.RepeatIntervalX, target.RepeatIntervalY }.All(global::Buffers.Helpers.IsFinite))
            {
                WriteDiagnostic("unsupported numeric attribute value");
                filled2 = false;
            }

            if (!filled2)
            {
                continue;
            }

            if (!plainSelector)
            {
                // For SetObjectProperty the clone keeps the template interval: row 3 with interval
                // 5 gives 1*5 + 5 = 10, the same as (row - 1) * 5 on the plain path. XY templates
                // shift X back by one template interval instead.
                target.X += (xy ? -1 : (rowNumber - 2)) * template.RepeatIntervalX + target.RepeatIntervalX;
                target.Y += (rowNumber - 2) * template.RepeatIntervalY + target.RepeatIntervalY;
            }

            // The sums above can overflow to infinity even when every input is finite.
            if (!global::Buffers.Helpers.IsFinite(target.X) || !global::Buffers.Helpers.IsFinite(target.Y))
            {
                WriteDiagnostic("repeat row X overflow");
                continue;
            }

            // Plain selectors overwrite the entry with the merged clone.
            result[key] = target;
        }

        return result;
    }

    /// <summary>
    /// Leaves the value unchanged for non-Text objects or for an exact, case-sensitive match in
    /// allowed. Otherwise it warns and returns the fallback, so the caller never fails.
    /// </summary>
    private static string ResolveEnumValue(ReportObject target, string name, string value, string[] allowed, string fallback, System.Action<string>? warn)
    {
        if (target.Kind != ReportObjectKind.Text || Array.IndexOf(allowed, value) >= 0)
        {
            return value;
        }

        warn?.Invoke($"{StringTable.Text1544()}{target.Name}{StringTable.Text1545()}{name}{StringTable.Text68()}{value}{StringTable.Text69()}{fallback}{StringTable.Text70()}");
        return fallback;
    }

    /// <summary>
    /// Returns the same page instance when every attribute converts through ToReportAttribute.
    /// Otherwise it returns a new page that shares the other properties and keeps only the
    /// attributes that convert.
    /// </summary>
    private static PrintDataPage FilterDynamicAttributes(PrintDataPage page, List<string> diagnostics)
    {
        if (page.DynamicAttributes.All(s => s.ToReportAttribute() is ReportAttribute))
        {
            return page;
        }

        var list = page.DynamicAttributes.Select(s => s.ToReportAttribute() is null ? null : s).Where(s => s != null).Select(s => s!).ToList();
        return new PrintDataPage
        {
            Index = page.Index,
            Definition = page.Definition,
            Values = page.Values,
            DynamicAttributes = list,
            PrintAttributes = page.PrintAttributes,
            ExtensionData = page.ExtensionData,
        };
    }

    /// <summary>
    /// Property names are compared in order and the first match wins. Returns false for unknown
    /// names or rejected values. Colours, text and styles are stored without any validation.
    /// </summary>
    private static bool ApplyAttribute(ReportObject target, string name, string value, Action<string>? warn = null)
    {
        if (name == null)
        {
            return false;
        }

        // Setting the fill colour also turns fill on and, when the style is either of two table
        // values, sets it to the second one.
        if (name == "FillColor" || name == StringTable.Text1546() || name == StringTable.Text1554())
        {
            target.FillColor = value;
            target.FillEnabled = true;
            if (target.FillStyle == StringTable.Text92() || target.FillStyle == StringTable.Text108())
            {
                target.FillStyle = StringTable.Text108();
            }

            return true;
        }

        // This name sets the colour and turns fill on without touching the fill style.
        if (name == StringTable.Text1555())
        {
            target.FillColor = value;
            target.FillEnabled = true;
            return true;
        }

        if (name == StringTable.Text1547() || name == StringTable.Text1156() || name == StringTable.Text1556())
        {
            target.TextColor = value;
            return true;
        }

        if (name == StringTable.Text1548() || name == "StrokeColor")
        {
            target.StrokeColor = value;
            return true;
        }

        if (name == "X") return TryApplyDouble(value, (double v) => target.X = v);
        if (name == "x") return TryApplyDouble(value, (double v) => target.X = v);
        if (name == "Y") return TryApplyDouble(value, (double v) => target.Y = v);
        if (name == "y") return TryApplyDouble(value, (double v) => target.Y = v);
        // Negative sizes are stored as positive, so -12 becomes 12.
        if (name == "Width" || name == StringTable.Text385()) return TryApplyDouble(value, (double v) => target.Width = v < 0 ? Math.Abs(v) : v);
        if (name == "Height" || name == StringTable.Text387()) return TryApplyDouble(value, (double v) => target.Height = v < 0 ? Math.Abs(v) : v);
        if (name == StringTable.Text1559()) return TryApplyDouble(value, (double v) => target.Rotation = v);
        if (name == "FontSize") return TryApplyDouble(value, (double v) => target.FontSizePt = v);

        if (name == StringTable.Text1564())
        {
            // Accepted only for Text objects whose FontUnit equals a table value, and only for
            // finite positive sizes; the number is stored in FontSizePt without conversion.
            if (target.Kind != ReportObjectKind.Text || target.FontUnit != StringTable.Text1575() || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var size) || !global::Buffers.Helpers.IsFinite(size) || size <= 0d)
            {
                return false;
            }

            target.FontSizePt = size;
            return true;
        }

        if (name == StringTable.Text1549() || name == StringTable.Text1513()) return TryApplyDouble(value, (double v) => target.StrokeWidth = v);
        if (name == "StrokeWidth") return TryApplyDouble(value, (double v) => target.StrokeWidth = v);

        if (name == StringTable.Text1561())
        {
            // Line objects parse the thickness inline and other kinds use TryApplyDouble; both
            // accept only finite numbers.
            if (target.Kind == ReportObjectKind.Line)
            {
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var thickness) || !global::Buffers.Helpers.IsFinite(thickness))
                {
                    return false;
                }

                target.LineThickness = thickness;
                return true;
            }

            return TryApplyDouble(value, (double v) => target.LineThickness = v);
        }

        if (name == StringTable.Text1550()) return TryApplyDouble(value, (double v) => target.RepeatIntervalX = v);
        if (name == StringTable.Text1551()) return TryApplyDouble(value, (double v) => target.RepeatIntervalY = v);
        if (name == StringTable.Text1562()) return TryApplyDouble(value, (int v) => target.RepeatCount = v);
        if (name == StringTable.Text1566()) return TryApplyDouble(value, (int v) => target.RepeatCountX = v);
        if (name == StringTable.Text1568()) return TryApplyDouble(value, (int v) => target.HatchDensity = v);
        if (name == StringTable.Text1567()) return TryApplyDouble(value, (bool v) => target.RepeatBothDirections = v);
        if (name == StringTable.Text680()) return TryApplyDouble(value, (bool v) => target.FontItalic = v);
        if (name == StringTable.Text1552()) return TryApplyDouble(value, (bool v) => target.FontUnderline = v);
        if (name == StringTable.Text678()) return TryApplyDouble(value, (bool v) => target.FontBold = v);
        if (name == StringTable.Text1571()) return TryApplyDouble(value, (bool v) => target.FillEnabled = v);
        if (name == StringTable.Text1558()) return TryApplyDouble(value, (bool v) => target.TextVertical = v);

        if (name == "Text")
        {
            target.Text = value;
            return true;
        }

        if (name == StringTable.Text1560())
        {
            // Unknown alignments fall back through ResolveEnumValue, so this key always returns
            // true.
            target.HorizontalAlignment = ResolveEnumValue(target, name, value, DynamicTextAlignments, StringTable.Text72(), warn);
            return true;
        }

        if (name == StringTable.Text1460())
        {
            // A value that matches one table entry, ignoring case, is swapped for another entry
            // before the check.
            target.VerticalAlignment = ResolveEnumValue(target, name, value.Equals(StringTable.Text64(), StringComparison.OrdinalIgnoreCase) ? StringTable.Text65() : value, DynamicTextVerticalAlignments, StringTable.Text75(), warn);
            return true;
        }

        if (name == "FontFamily")
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            target.FontFamily = value;
            return true;
        }

        if (name == StringTable.Text1565())
        {
            // Only two exact table values are accepted for the line type.
            if (value != StringTable.Text116() && value != StringTable.Text114())
            {
                return false;
            }

            target.LineType = value;
            return true;
        }

        if (name == "BarcodeKind")
        {
            // Enum.TryParse also accepts numeric strings, so IsDefined rejects numbers that name
            // no member, such as "999".
            if (!Enum.TryParse<BarcodeKind>(value, true, out var barcodeKind) || !Enum.IsDefined(typeof(BarcodeKind), barcodeKind))
            {
                return false;
            }

            target.BarcodeKind = barcodeKind;
            return true;
        }

        if (name == "HorizontalAlignment")
        {
            // Unlike the table-named alignment keys, these fail on unknown values and store the
            // allowed spelling.
            return ApplyEnumAttribute(target, name, value, new[] { StringTable.Text72(), StringTable.Text64(), StringTable.Text73(), StringTable.Text74() }, v => target.HorizontalAlignment = v, warn);
        }

        if (name == "VerticalAlignment")
        {
            return ApplyEnumAttribute(target, name, value.Equals(StringTable.Text64(), StringComparison.OrdinalIgnoreCase) ? StringTable.Text65() : value, new[] { StringTable.Text75(), StringTable.Text65(), StringTable.Text76() }, v => target.VerticalAlignment = v, warn);
        }

        if (name == StringTable.Text1553())
        {
            target.FillStyle = value;
            return true;
        }

        if (name == "StrokeStyle")
        {
            target.StrokeStyle = value;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks up the value ignoring case and stores the allowed spelling. It warns only when that
    /// spelling differs from the input in case, and returns false when nothing matches.
    /// </summary>
    private static bool ApplyEnumAttribute(ReportObject target, string name, string value, string[] allowed, Action<string> apply, Action<string>? warn)
    {
        var normalized = allowed.FirstOrDefault(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase));
        if (normalized is null)
        {
            return false;
        }

        if (!string.Equals(normalized, value, StringComparison.Ordinal))
        {
            warn?.Invoke($"{StringTable.Text1576()}{target.Name}{StringTable.Text1545()}{name}{StringTable.Text68()}{value}{StringTable.Text1577()}{normalized}{StringTable.Text70()}");
        }

        apply(normalized);
        return true;
    }

    /// <summary>
    /// Parses with the invariant culture and NumberStyles.Float, so "1.5" is accepted but "1,5" is
    /// not. Values that Helpers.IsFinite rejects leave the target unchanged and return false.
    /// </summary>
    private static bool TryApplyDouble(string text, Action<double> apply)
    {
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) && global::Buffers.Helpers.IsFinite(parsed) ? Effect(parsed) : false;

        bool Effect(double value)
        {
            apply(value);
            return true;
        }
    }
}
