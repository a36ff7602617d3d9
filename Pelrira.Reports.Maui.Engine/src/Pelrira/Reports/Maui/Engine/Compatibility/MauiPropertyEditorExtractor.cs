/*
 * Pulls property-editor facts out of the legacy MAUI host's source text using regular expressions,
 * without compiling or running it. Extract lists label-to-editor pairs, ExtractDescriptions maps
 * labels to description strings, and ExtractLayout rebuilds the order of rows per defining method
 * and category. ExpectedEditor predicts the editor that a shared schema descriptor should get, so
 * the two sides can be compared. Extract and ExtractLayout share EditorRegex and Normalize, so
 * their editor names are in the same form.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>
/// Reads the manually maintained editor decisions from the legacy MAUI host without executing it.
/// </summary>
public static class MauiPropertyEditorExtractor
{
    /// <summary>
    /// The name group is the key inside labels["..."], and the editor group is everything after
    /// MAUI::Format::, which may hold further :: segments that Normalize trims.
    /// </summary>
    private static readonly Regex EditorRegex = new(
        """
        SetPropertyEditWidget\(\s*labels\["(?<name>[^"]+)"\]\s*,\s*GetClassProperty\([^)]*\)\s*,\s*MAUI::Format::(?<editor>[A-Za-z0-9:]+)
        """,
        RegexOptions.Compiled);

    /// <summary>
    /// The optional _( lets both plain and wrapped string literals match; a description that holds
    /// an escaped quote is cut off at that quote.
    /// </summary>
    private static readonly Regex DescriptionRegex = new(
        """
        descriptions\["(?<name>[^"]+)"\]\s*=\s*(?:_\(\s*)?"(?<description>[^"]+)"
        """,
        RegexOptions.Compiled);

    /// <summary>
    /// Each match marks where a method taking an OdfPdf::Patch&amp; begins, and ExtractLayout
    /// treats it as the start of a new section.
    /// </summary>
    private static readonly Regex MethodRegex = new(
        """void\s+(?<method>[A-Za-z0-9]+)\(OdfPdf::Patch&\)""",
        RegexOptions.Compiled);

    /// <summary>
    /// Only a CreatePropertyTable call that directly follows "node," counts as a category heading.
    /// </summary>
    private static readonly Regex CategoryCallRegex = new(
        """
        node,\s*CreatePropertyTable\("(?<category>[^"]+)"
        """,
        RegexOptions.Compiled);

    /// <summary>
    /// Extracts the direct and delegated property-editor assignments.
    /// </summary>
    public static IReadOnlyList<MauiPropertyEditorDescriptor> Extract(string source)
    {
        ArgumentNullException.ThrowIfNull(source);
        // Distinct drops repeats according to the descriptor's own equality, so a label set twice
        // to the same editor appears once.
        return [.. EditorRegex.Matches(source)
            .Cast<Match>()
            .Select(d => new MauiPropertyEditorDescriptor(
                d.Groups["name"].Value,
                Normalize(d.Groups["editor"].Value)))
            .Distinct()];
    }

    /// <summary>
    /// Resolves how a shared native schema name is rendered by the legacy MAUI designer.
    /// </summary>
    public static string ExpectedEditor(FrameworkPropertyDescriptor descriptor)
    {
        // These display-name overrides are checked before any type rule and take precedence over
        // it.
        if (descriptor.DisplayName == "PageStyle")
        {
            return "Size";
        }

        if (descriptor.DisplayName == "Background.Color")
        {
            return "Color2Item";
        }

        if (descriptor.DisplayName == "TextParagraph.TabStopPosition")
        {
            return "NumberItem";
        }

        var type = descriptor.PropertyType;
        if (type is "CT_PageStyle" or "sh:CT_Size" or "dg:CT_Pos")
        {
            return "Size";
        }

        // Booleans map to NumberItem here as well, not to a separate editor.
        if (type is "xs:boolean" or "xs:decimal" or "xs:double" or "xs:float" or "xs:short" or "xs:int" or "xs:long")
        {
            return "NumberItem";
        }

        // A type ending in both suffixes cannot occur, but EnumType is tested first, so
        // "FillEnumType" gives "EnumType".
        if (type.EndsWith("EnumType", StringComparison.Ordinal))
        {
            return "EnumType";
        }

        if (type.EndsWith("Color2Item", StringComparison.Ordinal))
        {
            return "Color2Item";
        }

        // Any type not matched above falls back to NumberItem, and only xs:string gives Item.
        return type is "xs:string"
            ? "Item"
            : "NumberItem";
    }

    /// <summary>
    /// Captures descriptive metadata defined in MAUI's localized display-name table.
    /// </summary>
    public static IReadOnlyDictionary<string, string> ExtractDescriptions(string source)
    {
        // A label assigned twice makes ToDictionary throw, because the keys must be unique.
        return DescriptionRegex.Matches(source)
            .Cast<Match>()
            .ToDictionary(
                d => d.Groups["name"].Value,
                d => d.Groups["description"].Value,
                StringComparer.Ordinal);
    }

    /// <summary>
    /// Extracts grouped row placement using the category hierarchy of the source.
    /// </summary>
    public static IReadOnlyList<MauiPropertyLayoutDescriptor> ExtractLayout(string source)
    {
        // The three match lists are merged by their offset in the source, so each editor call is
        // read in the context of the nearest method and category before it.
        var events = MethodRegex.Matches(source)
            .Cast<Match>()
            .Select(d => (d.Index, Kind: "method", Match: d))
            .Concat(CategoryCallRegex.Matches(source).Cast<Match>().Select(d => (d.Index, Kind: "category", Match: d)))
            .Concat(EditorRegex.Matches(source).Cast<Match>().Select(d => (d.Index, Kind: "editor", Match: d)))
            .OrderBy(d => d.Index)
            .ToArray();

        var descriptors = new List<MauiPropertyLayoutDescriptor>();
        var method = "";
        var category = "";
        // Rows count per method, not per category, and only editors that are actually added move
        // the counter.
        var row = 0;
        foreach (var item in events)
        {
            if (item.Kind == "method")
            {
                method = item.Match.Groups["method"].Value;
                category = "";
                row = 0;
                continue;
            }

            if (item.Kind == "category")
            {
                category = item.Match.Groups["category"].Value;
                continue;
            }

            // Editors before any method or inside other methods are skipped. For example, in
            // DefineTextLayout with category "Font", two editor calls give rows 0 and 1.
            if (method is "DefinePagePropertyTable" or "DefinePageOptionTable" ||
                (method.StartsWith("Define", StringComparison.Ordinal) && method.EndsWith("Layout", StringComparison.Ordinal)))
            {
                descriptors.Add(new MauiPropertyLayoutDescriptor(
                    method,
                    category,
                    item.Match.Groups["name"].Value,
                    Normalize(item.Match.Groups["editor"].Value),
                    row++));
            }
        }

        return descriptors;
    }

    /// <summary>
    /// For example, "Format::Size" becomes "Size", "CustomType" becomes "Item", and "NumberItem"
    /// stays as it is.
    /// </summary>
    private static string Normalize(string value) => value.StartsWith("Format::", StringComparison.Ordinal)
        ? value["Format::".Length..]
        : value == "CustomType" ? "Item" : value;
}
