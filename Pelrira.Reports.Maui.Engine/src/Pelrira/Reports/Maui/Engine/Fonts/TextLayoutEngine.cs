using System.Globalization;
using System.Text;
using Buffers;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Fonts;

/// <summary>
/// Text preparation shared by the text drawers: line breaks, text elements (grapheme clusters),
/// vertical presentation forms, and a summary and measurement of a text.
/// </summary>
public static class TextLayoutEngine
{
    /// <summary>Horizontal punctuation and its vertical presentation form.</summary>
    private static readonly Dictionary<string, string> VerticalForms = new(StringComparer.Ordinal)
    {
        ["、"] = "︑", ["。"] = "︒", ["，"] = "︐", ["："] = "︓", ["；"] = "︔", ["！"] = "︕", ["？"] = "︖",
        ["〖"] = "︗", ["〗"] = "︘", ["…"] = "︙", ["‥"] = "︰", ["—"] = "︱", ["–"] = "︲", ["_"] = "︳",
        ["（"] = "︵", ["）"] = "︶", ["｛"] = "︷", ["｝"] = "︸", ["〔"] = "︹", ["〕"] = "︺", ["【"] = "︻",
        ["】"] = "︼", ["《"] = "︽", ["》"] = "︾", ["〈"] = "︿", ["〉"] = "﹀", ["「"] = "﹁", ["」"] = "﹂",
        ["『"] = "﹃", ["』"] = "﹄", ["［"] = "﹇", ["］"] = "﹈", ["ー"] = "丨", ["～"] = "≀", ["〜"] = "≀",
    };

    /// <summary>CR LF and lone CR become LF.</summary>
    public static string NormalizeNewLines(string text)
        => (text ?? string.Empty).Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n');

    /// <summary>
    /// Text as the layout draws it: newlines normalized, canonical composition applied (invalid
    /// UTF-16 is kept as it is), and tabs shown as a space.
    /// </summary>
    public static string NormalizeForLayout(string text)
    {
        var normalized = NormalizeNewLines(text).Replace('\t', ' ');
        return normalized.IsNormalized(NormalizationForm.FormC) || HasInvalidUtf16(normalized)
            ? normalized
            : normalized.Normalize(NormalizationForm.FormC);
    }

    /// <summary>The text's user-perceived characters (grapheme clusters), in order.</summary>
    public static IReadOnlyList<string> TextElements(string text) => Helpers.SplitTextElements(text);

    /// <summary>Vertical presentation form of a text element, or the element itself.</summary>
    public static string VerticalForm(string element)
        => VerticalForms.TryGetValue(element ?? string.Empty, out var vertical) ? vertical : element ?? string.Empty;

    /// <summary>Counts and findings about a text before layout.</summary>
    public static TextAnalysis Analyze(string text)
    {
        text ??= string.Empty;
        var diagnostics = new List<string>();
        var invalid = HasInvalidUtf16(text);
        if (invalid) diagnostics.Add("invalid UTF-16 (lone surrogate)");
        var runes = 0;
        var supplementary = false;
        var combining = false;
        for (var i = 0; i < text.Length; i++)
        {
            if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                supplementary = true;
                i++;
            }
            else if (CharUnicodeInfo.GetUnicodeCategory(text[i]) is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark or UnicodeCategory.EnclosingMark)
            {
                combining = true;
            }

            runes++;
        }

        var elements = TextElements(text);
        var lines = text.Length == 0 ? 0 : NormalizeNewLines(text).Split('\n').Length;
        var vertical = elements.Any(VerticalForms.ContainsKey);
        return new TextAnalysis(text.Length, runes, elements.Count, lines, invalid, supplementary, combining, vertical, diagnostics);
    }

    /// <summary>
    /// Measures the text in the typeface at sizePt; with wrap, lines wider than maxWidth break
    /// between text elements. Counts elements the typeface has no glyph for.
    /// </summary>
    public static TextMetrics Measure(string text, SKTypeface typeface, float sizePt, float maxWidth, bool wrap)
    {
        using var font = new SKFont(typeface ?? SKTypeface.Default, sizePt);
        var metrics = font.Metrics;
        var lineHeight = metrics.Descent - metrics.Ascent + metrics.Leading;
        var lines = new List<float>();
        var missing = 0;
        foreach (var paragraph in NormalizeNewLines(text ?? string.Empty).Split('\n'))
        {
            var width = 0f;
            foreach (var element in TextElements(paragraph))
            {
                if (!char.IsWhiteSpace(element[0]) && font.GetGlyphs(element).Any(glyph => glyph == 0)) missing++;
                var advance = font.MeasureText(element);
                if (wrap && width > 0 && width + advance > maxWidth)
                {
                    lines.Add(width);
                    width = 0;
                }

                width += advance;
            }

            lines.Add(width);
        }

        return new TextMetrics(lines.Max(), lineHeight * lines.Count, -metrics.Ascent, metrics.Descent, lineHeight, -metrics.Ascent, lines.Count, missing);
    }

    private static bool HasInvalidUtf16(string text)
    {
        for (var i = 0; i < text.Length; i++)
        {
            if (char.IsHighSurrogate(text[i]))
            {
                if (i + 1 >= text.Length || !char.IsLowSurrogate(text[i + 1])) return true;
                i++;
            }
            else if (char.IsLowSurrogate(text[i]))
            {
                return true;
            }
        }

        return false;
    }
}
