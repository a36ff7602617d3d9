/*
 * Finds where GDI+ would wrap text at a given width and returns one string per visual line. Hard
 * line breaks are split first. Each character of a line is measured with `MeasureCharacterRanges`
 * on a 1x1 bitmap at 96 DPI. A new visual line starts wherever a character's top edge jumps by
 * more than a quarter of the font size.
 */
using System.Drawing;
using System.Drawing.Text;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>GDI-style character-range line breaks for WPF, avoiding backend-specific text wrapping.</summary>
static class DesignerGdiTextLines
{
    static readonly Dictionary<string, string[]> Cache = new(StringComparer.Ordinal); static readonly object Gate = new(); const float Dpi = 96;
    const int CacheLimit = 2048;
    static string[] Measure(string text, string family, double sizePt, bool bold, bool italic, double widthMm)
    {
        // Invalid Unicode makes normalization throw `ArgumentException`; the text is then measured
        // unnormalized.
        try { if (!text.IsNormalized(System.Text.NormalizationForm.FormC)) text = text.Normalize(System.Text.NormalizationForm.FormC); } catch (ArgumentException) { }
        using var image = new Bitmap(1, 1); image.SetResolution(Dpi, Dpi);
        using var graphics = Graphics.FromImage(image);
        graphics.PageUnit = GraphicsUnit.Pixel; graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
        var style = (bold ? FontStyle.Bold : FontStyle.Regular) | (italic ? FontStyle.Italic : FontStyle.Regular);
        // Points become pixels at 96/72, so 12 pt becomes 16 px, with a minimum of 1 px.
        using var font = new Font(family, (float)Math.Max(1, sizePt * Dpi / 72), style, GraphicsUnit.Pixel);
        using var format = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near, Trimming = StringTrimming.Character };
        // Millimetres to pixels: 50.8 mm becomes 192 px. The layout height of one million keeps
        // wrapped lines from being clipped.
        var width = (float)(widthMm / 25.4 * Dpi); var visual = new List<string>();
        // CRLF becomes LF so each hard line is measured on its own; an empty line yields an empty
        // entry.
        foreach (var sourceLine in text.Replace("\r\n", "\n").Split('\n'))
        {
            if (sourceLine.Length == 0) { visual.Add(""); continue; }
            var tops = new float?[sourceLine.Length];
            // GDI+ accepts at most 32 measurable ranges per format, so characters are measured in
            // chunks of 32.
            for (var offset = 0; offset < sourceLine.Length; offset += 32)
            {
                var chunk = Math.Min(32, sourceLine.Length - offset); var ranges = new CharacterRange[chunk];
                for (var index = 0; index < chunk; index++) ranges[index] = new(offset + index, 1);
                format.SetMeasurableCharacterRanges(ranges);
                var regions = graphics.MeasureCharacterRanges(sourceLine, font, new RectangleF(0, 0, width, 1000000), format);
                // A character with empty bounds keeps a null top, joins the current line and never
                // triggers a break.
                for (var index = 0; index < chunk; index++) using (var region = regions[index]) { var box = region.GetBounds(graphics); if (box.Width > 0 || box.Height > 0) tops[offset + index] = box.Top; }
            }
            var builder = new System.Text.StringBuilder(); float? previous = null;
            for (var index = 0; index < sourceLine.Length; index++)
            {
                var top = tops[index];
                // With a 16 px font the threshold is 4 px, so a character whose top moves from 0
                // to 18.4 starts a new line.
                if (top is { } value && previous is { } last && Math.Abs(value - last) > font.Size * .25f) { visual.Add(builder.ToString()); builder.Clear(); }
                if (top is { } current) previous = current;
                builder.Append(sourceLine[index]);
            }
            visual.Add(builder.ToString());
        }
        return visual.ToArray();
    }
}
