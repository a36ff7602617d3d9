using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Fonts;
using ReportImages;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Rendering;

/// <summary>
/// Draws the text of a text object into its box (points): horizontal or vertical writing,
/// alignment on both axes, line breaks and wrapping, justification, elastic squeeze, underline,
/// strike-out and outline. Elements the typeface has no glyph for are drawn with a face that has.
/// </summary>
public static class SkiaFieldRenderer
{
    /// <summary>Set while a PDF page is drawn.</summary>
    internal static bool PdfOutput;

    /// <summary>Set while an SVG page is drawn; text runs are then recorded for the markup.</summary>
    internal static bool SvgOutput;

    /// <summary>Resolution of vector output, in dots per inch.</summary>
    private const double VectorDpi = 600.0;

    [ThreadStatic]
    private static KnownFontScope? knownFont;

    /// <summary>
    /// Device dots per inch of the canvas: 600 for PDF and SVG output, otherwise 72 times the
    /// canvas scale.
    /// </summary>
    internal static double GetPixelsPerPoint(SKCanvas canvas)
    {
        if (PdfOutput || SvgOutput)
        {
            return VectorDpi;
        }

        var matrix = canvas.TotalMatrix;
        var scale = Math.Sqrt(matrix.ScaleX * matrix.ScaleX + matrix.SkewY * matrix.SkewY);
        return scale > 0 && double.IsFinite(scale) ? 72.0 * scale : VectorDpi;
    }

    /// <summary>Baseline distance below the top of a line.</summary>
    internal static float GetAscent(SKFont font) => -font.Metrics.Ascent;

    /// <summary>Distance between the baselines of two lines.</summary>
    internal static float GetLineHeight(SKFont font) => font.Metrics.Descent - font.Metrics.Ascent + font.Metrics.Leading;

    /// <summary>Advance of a text; in vertical writing each text element takes one em.</summary>
    internal static float GetTextWidth(SKFont font, bool vertical, string text)
        => vertical ? TextLayoutEngine.TextElements(text).Count * font.Size : font.MeasureText(text);

    /// <summary>
    /// Lines of the object's text after breaking at newlines and, with automatic wrap, at the box
    /// width; -1 when the font size does not allow a layout.
    /// </summary>
    internal static int CountTextLines(ReportObject obj, SKTypeface typeface)
    {
        if (!(obj.FontSizePt > 0) || !double.IsFinite(obj.FontSizePt))
        {
            return -1;
        }

        using var font = new SKFont(typeface, (float)obj.FontSizePt);
        var vertical = obj.TextVertical;
        var extent = (float)UnitConverter.MmToPoint(vertical ? obj.Height : obj.Width) - font.Size / 3f;
        return SplitParagraphs(TextLayoutEngine.NormalizeForLayout(obj.Text), s => GetTextWidth(font, vertical, s), obj.PdfAutoWrap ? extent : float.PositiveInfinity).Count;
    }

    /// <summary>
    /// Breaks text into lines of text elements: at every newline, and between elements where the
    /// next element would pass maxLength. A line keeps at least one element.
    /// </summary>
    internal static List<List<string>> SplitParagraphs(string text, Func<string, float> measure, float maxLength)
    {
        var lines = new List<List<string>>();
        foreach (var paragraph in TextLayoutEngine.NormalizeNewLines(text).Split('\n'))
        {
            var line = new List<string>();
            var width = 0f;
            foreach (var element in TextLayoutEngine.TextElements(paragraph))
            {
                var advance = measure(element);
                if (line.Count > 0 && width + advance > maxLength && !string.IsNullOrWhiteSpace(element))
                {
                    // A word of half-width letters moves to the next line whole when a space
                    // before it allows; the space at the break is dropped.
                    var space = IsHalfWidth(element) ? line.FindLastIndex(string.IsNullOrWhiteSpace) : -1;
                    var carried = space > 0 && line.Skip(space + 1).All(IsHalfWidth) ? line.GetRange(space + 1, line.Count - space - 1) : [];
                    lines.Add(carried.Count > 0 || space == line.Count - 1 ? line.GetRange(0, space) : line);
                    line = carried;
                    width = carried.Sum(measure);
                }

                line.Add(element);
                width += advance;
            }

            lines.Add(line);
        }

        return lines;
    }

    /// <summary>Draws the object's text into the box x, y, width, height (points).</summary>
    internal static void Draw(SKCanvas canvas, ReportObject obj, float x, float y, float width, float height, SKTypeface typeface)
    {
        var text = TextLayoutEngine.NormalizeForLayout(obj.Text);
        if (text.Length == 0 || !(obj.FontSizePt > 0))
        {
            return;
        }

        using var font = new SKFont(typeface, (float)obj.FontSizePt) { Subpixel = true, Edging = SKFontEdging.Antialias };
        using var paint = new SKPaint { Color = ColorParser.Parse(obj.TextColor, SKColors.Black), IsAntialias = true, Style = SKPaintStyle.Fill };
        using var outline = obj.TextOutlineWidth > 0
            ? new SKPaint { Color = ColorParser.Parse(obj.TextOutlineColor, SKColors.Black), IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = (float)UnitConverter.MmToPoint(obj.TextOutlineWidth) }
            : null;
        var padding = font.Size / 6f;
        var vertical = obj.TextVertical;
        var lineLength = (vertical ? height : width) - 2f * padding;
        var lines = SplitParagraphs(text, s => GetTextWidth(font, vertical, s), obj.PdfAutoWrap ? lineLength : float.PositiveInfinity);
        var pitch = vertical ? font.Size * 1.1f : GetLineHeight(font);
        var across = pitch * lines.Count;
        var horizontal = Alignment(obj.HorizontalAlignment);
        var verticalAlignment = Alignment(obj.VerticalAlignment);
        var justify = obj.Justify || string.Equals(obj.HorizontalAlignment, "Justify", StringComparison.OrdinalIgnoreCase);

        int state = canvas.Save();
        try
        {
            if (obj.PdfClipOverflow)
            {
                canvas.ClipRect(SKRect.Create(x, y, width, height));
            }

            // Lines run top to bottom, or in vertical writing right to left.
            var first = vertical
                ? x + width - padding - pitch - (width - 2f * padding - across) * verticalAlignment
                : y + (height - across) * verticalAlignment;
            for (var i = 0; i < lines.Count; i++)
            {
                var elements = lines[i];
                var widths = elements.Select(e => GetTextWidth(font, vertical, e)).ToArray();
                var used = widths.Sum();
                var scaleX = obj.Elastic && !vertical && used > lineLength && lineLength > 0 ? lineLength / used : 1f;
                var gaps = justify && elements.Count > 1 && used < lineLength ? JustifyGaps(obj, elements, lineLength - used) : null;
                var start = gaps != null ? 0f : (lineLength - used * scaleX) * horizontal;
                if (vertical)
                {
                    DrawVerticalLine(canvas, font, paint, outline, elements, widths, gaps, first - i * pitch, y + padding + start);
                }
                else
                {
                    var baseline = first + i * pitch + GetAscent(font);
                    DrawHorizontalLine(canvas, obj, font, paint, outline, elements, widths, gaps, x + padding + start, baseline, scaleX);
                }
            }
        }
        finally
        {
            canvas.RestoreToCount(state);
        }
    }

    /// <summary>0 for left/top, 0.5 for centre/middle, 1 for right/bottom.</summary>
    private static float Alignment(string? value) => value?.ToLowerInvariant() switch
    {
        "center" or "centre" or "middle" => 0.5f,
        "right" or "bottom" or "far" => 1f,
        _ => 0f,
    };

    /// <summary>
    /// Extra space after each element but the last so the line fills its length. Listed
    /// characters take none, and without half-width (or half-width kana) justification neither
    /// does a half-width character followed by another.
    /// </summary>
    private static float[]? JustifyGaps(ReportObject obj, List<string> elements, float extra)
    {
        var takes = new bool[elements.Count];
        for (var i = 0; i < elements.Count - 1; i++)
        {
            var excluded = obj.JustifyExcludedCharacters.Contains(elements[i], StringComparison.Ordinal);
            var halfWidthRun = !SpreadsHalfWidth(obj, elements[i]) && IsHalfWidth(elements[i]) && IsHalfWidth(elements[i + 1]);
            takes[i] = !excluded && !halfWidthRun;
        }

        var count = takes.Count(t => t);
        if (count == 0)
        {
            return null;
        }

        return takes.Select(t => t ? extra / count : 0f).ToArray();
    }

    private static bool IsHalfWidth(string element) => element.Length > 0 && (element[0] < 0x2E80 || element[0] is >= '\uFF61' and <= '\uFF9F') && !char.IsWhiteSpace(element[0]);

    /// <summary>Half-width kana follow their own option, other half-width characters theirs.</summary>
    private static bool SpreadsHalfWidth(ReportObject obj, string element)
        => element.Length > 0 && element[0] is >= '\uFF61' and <= '\uFF9F' ? obj.JustifyHalfWidthKana : obj.JustifyHalfWidth;

    private static void DrawHorizontalLine(SKCanvas canvas, ReportObject obj, SKFont font, SKPaint paint, SKPaint? outline, List<string> elements, float[] widths, float[]? gaps, float left, float baseline, float scaleX)
    {
        font.ScaleX = scaleX;
        var position = left;
        var run = new System.Text.StringBuilder();
        var runStart = position;
        SKTypeface? runFace = null;
        void Flush()
        {
            if (run.Length == 0) return;
            DrawRun(canvas, font, runFace, paint, outline, run.ToString(), runStart, baseline);
            run.Clear();
        }

        for (var i = 0; i < elements.Count; i++)
        {
            var face = FaceFor(font.Typeface, elements[i]);
            // A run ends where the face changes or a justification gap opens.
            if (face != runFace || (i > 0 && gaps != null && gaps[i - 1] != 0f))
            {
                Flush();
                runStart = position;
                runFace = face;
            }

            run.Append(elements[i]);
            position += widths[i] * scaleX + (gaps != null && i < gaps.Length ? gaps[i] : 0f);
        }

        Flush();
        font.ScaleX = 1f;
        var lineWidth = Math.Max(font.Size / 16f, 0.5f);
        using var decoration = new SKPaint { Color = paint.Color, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = lineWidth };
        if (obj.FontUnderline)
        {
            canvas.DrawLine(left, baseline + font.Size / 8f, position, baseline + font.Size / 8f, decoration);
        }

        if (obj.FontStrikeout)
        {
            canvas.DrawLine(left, baseline - font.Size * 0.3f, position, baseline - font.Size * 0.3f, decoration);
        }
    }

    /// <summary>
    /// One column of upright text elements with vertical punctuation forms; each element is
    /// centred in a cell one em wide.
    /// </summary>
    private static void DrawVerticalLine(SKCanvas canvas, SKFont font, SKPaint paint, SKPaint? outline, List<string> elements, float[] widths, float[]? gaps, float left, float top)
    {
        var position = top;
        for (var i = 0; i < elements.Count; i++)
        {
            var element = TextLayoutEngine.VerticalForm(elements[i]);
            var face = FaceFor(font.Typeface, element);
            using var cellFont = new SKFont(face ?? font.Typeface, font.Size);
            var advance = cellFont.MeasureText(element);
            var baseline = position + (font.Size + GetAscent(cellFont) - cellFont.Metrics.Descent) / 2f;
            DrawRun(canvas, cellFont, null, paint, outline, element, left + (font.Size * 1.1f - advance) / 2f, baseline);
            position += widths[i] + (gaps != null && i < gaps.Length ? gaps[i] : 0f);
        }
    }

    private static void DrawRun(SKCanvas canvas, SKFont font, SKTypeface? face, SKPaint paint, SKPaint? outline, string text, float x, float baseline)
    {
        using var runFont = face != null && face != font.Typeface
            ? new SKFont(face, font.Size, font.ScaleX, font.SkewX) { Subpixel = font.Subpixel, Edging = font.Edging }
            : null;
        var drawFont = runFont ?? font;
        if (SvgOutput)
        {
            TextRunScope.AddRun(text, drawFont, x, drawFont.MeasureText(text));
        }

        canvas.DrawText(text, x, baseline, SKTextAlign.Left, drawFont, paint);
        if (outline != null)
        {
            canvas.DrawText(text, x, baseline, SKTextAlign.Left, drawFont, outline);
        }
    }

    /// <summary>
    /// The face to draw an element with: the font's own when it has every glyph, else a matching
    /// face (the known family first), else the font's own.
    /// </summary>
    private static SKTypeface? FaceFor(SKTypeface typeface, string element)
    {
        if (element.Length == 0 || char.IsWhiteSpace(element[0]) || typeface.ContainsGlyphs(element))
        {
            return typeface;
        }

        var codePoint = char.ConvertToUtf32(element, 0);
        var family = knownFont?.Family ?? typeface.FamilyName;
        return FallbackFaces.GetOrAdd((family, typeface.FontStyle.Weight, typeface.FontStyle.Slant, codePoint),
            key => SKFontManager.Default.MatchCharacter(key.Item1, (SKFontStyleWeight)key.Item2, SKFontStyleWidth.Normal, key.Item3, null, key.Item4))
            ?? typeface;
    }

    private static readonly System.Collections.Concurrent.ConcurrentDictionary<(string, int, SKFontStyleSlant, int), SKTypeface?> FallbackFaces = new();

    /// <summary>
    /// While open on a thread, missing glyphs are looked up next to the given family instead of
    /// the typeface's own family name.
    /// </summary>
    internal sealed class KnownFontScope : IDisposable
    {
        private readonly KnownFontScope? previous;

        internal KnownFontScope(string family, SKTypeface typeface)
        {
            Family = string.IsNullOrWhiteSpace(family) ? typeface.FamilyName : family;
            previous = knownFont;
            knownFont = this;
        }

        internal string Family { get; }

        public void Dispose() => knownFont = previous;
    }
}
