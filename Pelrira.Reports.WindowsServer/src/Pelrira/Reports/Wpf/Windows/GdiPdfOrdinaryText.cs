/*
 * Draws report text into PDF content through GDI+ measurement, then overlays hidden text so the
 * PDF stays searchable. Layout happens in pixels of a 600 dpi bitmap, and every layout value is
 * multiplied by 0.12 (72/600) to get PDF points. Draw tries face text first. If that fails, it
 * either fills glyph outlines and writes a separate text layer, or draws each glyph with a 100 pt
 * font under a scale. Characters gives each glyph's box and RemoveMeasuredKerning takes kerning
 * back out, using pairs read from gdi32 and cached in KerningUnits. Every ReferenceString call is
 * paired with a RestoreState in a finally block.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using Pelrira.Reports.Maui.Engine.Core;
using App.Pdf;
using Pelrira.Reports.WindowsServer;
namespace Pelrira.Reports.Wpf.Windows;

// Native GDI+ text writers used for report text and search text.

// Draws ordinary report text through GDI+ and adds the same text as hidden PDF text.
internal static class GdiPdfOrdinaryText
{
    // Render at a documented internal resolution instead of the default 72 units per inch.
    internal const float LayoutDpi = 600f;
    /// <summary>
    /// cellPoints is in PDF points and item.FontSizePt in points; both are converted to 600 dpi
    /// layout pixels before measuring, so a 12 pt font becomes a 100 px layout font.
    /// </summary>
    internal static void Draw(PdfGraphics2D contents, ReportObject item, string text, Font sourceFont, Brush brush, RectangleF cellPoints)
    {
        // Empty text returns before any PDF state is pushed, so nothing needs restoring.
        if (text.Length == 0) return;
        // The 1x1 bitmap is only a measuring surface; it is never drawn into.
        using var defaultGraphics = new Bitmap(1, 1);
        defaultGraphics.SetResolution(LayoutDpi, LayoutDpi);
        using var layoutGraphics = Graphics.FromImage(defaultGraphics);
        layoutGraphics.PageUnit = GraphicsUnit.Pixel;
        var style = sourceFont.Style;
        // The size floor is 1 pt, so a zero or negative size still gives a usable font.
        using var layoutFont = new Font(sourceFont.FontFamily, (float)Math.Max(1, item.FontSizePt) * LayoutDpi / 72f, style, GraphicsUnit.Pixel);
        using var format = GdiPageRenderer.CreateStringFormat(item);
        if (!item.TextVertical && item.HorizontalAlignment == "Right" && text.EndsWith(" ", StringComparison.Ordinal))
        {
            // GDI+ ignores a trailing space in right-aligned layout unless told to measure it.
            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        }
        // Dividing by 0.12 turns points into layout pixels; an X of 36 pt becomes 300 px. A zero
        // width or height becomes an unbounded extent here.
        var layout = UnboundedZeroLayout(new RectangleF(cellPoints.X / 0.12f, cellPoints.Y / 0.12f, cellPoints.Width / 0.12f, cellPoints.Height / 0.12f), format);
        // Balanced by the RestoreState in the outer finally, which also removes the clip appended
        // below.
        contents.ReferenceString();
        try
        {
            // GDI+ clips paths at the paint device; this clip confines the PDF text writer.
            if (cellPoints.Width != 0 && cellPoints.Height != 0) contents.AppendRectangle(cellPoints);
            else if (cellPoints.Width != 0) contents.AppendRectangle(new RectangleF(cellPoints.X, cellPoints.Y - 100000, cellPoints.Width, 200000));
            else if (cellPoints.Height != 0) contents.AppendRectangle(new RectangleF(cellPoints.X - 100000, cellPoints.Y, 200000, cellPoints.Height));
            // Only a solid brush with partial alpha sets a transparency state; other brushes keep
            // the current one.
            if (brush is SolidBrush solid && solid.Color.A < 255) contents.SetExtGState(solid.Color.A);
            // Ascent in layout pixels: the font's pixel size times the cell ascent over the em
            // height.
            var ascent = layoutFont.Size * layoutFont.FontFamily.GetCellAscent(style) / layoutFont.FontFamily.GetEmHeight(style);
            var emittedFont = (float)Math.Max(1, item.FontSizePt);
            var characters = Characters(layoutGraphics, text, layoutFont, layout, format).ToList();
            // Horizontal text with no PdfFontFamily goes to face text first; ascent and the 0.12
            // factor are passed so that path works in points. When TryDraw succeeds, nothing else
            // is drawn.
            if (!item.TextVertical && string.IsNullOrWhiteSpace(item.PdfFontFamily) && GdiPdfFaceText.TryDraw(contents, sourceFont, brush, characters, ascent * 0.12f, 0.12f, emittedFont)) return;
            // This 100 pt font is used to check whether the writer font can carry the text, and it
            // is also the font for the per-glyph drawing below.
            using var hidden = new Font(sourceFont.FontFamily, 100, style, GraphicsUnit.Point);
            // Vertical text, surrogate pairs, or text the writer font rejects are filled as
            // outlines, with searchable text written separately.
            if (item.TextVertical || text.Any(char.IsSurrogate) || !GdiPdfTextLayer.CanUseWriterFont(contents, hidden, text))
            {
                using var outline = new GraphicsPath();
                // The outline is built in layout pixels with the same format as the measurement,
                // then scaled to points by the matrix.
                outline.AddString(text, layoutFont.FontFamily, (int)style, layoutFont.Size, layout, format);
                using var measureTransform = new Matrix(0.12f, 0, 0, 0.12f, 0, 0);
                outline.Transform(measureTransform);
                contents.FillPath(brush, outline);
                if (item.TextVertical)
                {
                    // Vertical glyphs are grouped into columns whose centers lie within half the
                    // layout font size; at 100 px the tolerance is 50 px.
                    var columns = new List<(float Center, List<(string Text, RectangleF Rect)> Items)>();
                    foreach (var character in characters)
                    {
                        var rect = character.Rect; var center = rect.X + rect.Width / 2;
                        // A glyph joins the first column in range, or starts a new column.
                        var column = columns.FindIndex(c => Math.Abs(c.Center - center) < layoutFont.Size / 2);
                        if (column < 0) columns.Add((center, [character])); else columns[column].Items.Add(character);
                    }
                    // Columns are written right to left, each from top to bottom.
                    foreach (var (center, orderedItems) in columns.OrderByDescending(c => c.Item1))
                    {
                        // Within a column, glyphs are ordered by their top edge.
                        var ordered = orderedItems.OrderBy(i => i.Rect.Y).ToList();
                        // The check covers the whole text rather than the column, so every column
                        // takes the same branch.
                        if (!text.Any(char.IsSurrogate) && GdiPdfTextLayer.CanUseWriterFont(contents, hidden, text))
                            GdiPdfSearchText.Write(contents, string.Concat(ordered.Select(i => i.Text)), sourceFont, emittedFont, center * 0.12f, ordered[0].Rect.Y * 0.12f, true);
                        else GdiPdfTextLayer.Write(contents, ordered.Select((c, i) => new GdiPdfTextLayer.Piece(c.Text, (center - 0.38f * layoutFont.Size) * 0.12f, c.Rect.Y * 0.12f, (i + 1 < ordered.Count ? ordered[i + 1].Rect.Y - c.Rect.Y : c.Rect.Height) * 0.12f)).ToList(), emittedFont, true);
                    }
                    return;
                }
                // Each piece's advance is the gap to the next glyph when that glyph sits on the
                // same line (Y within 1 px) and further right; otherwise it is the glyph's own
                // width.
                GdiPdfTextLayer.Write(contents, characters.Select((c, i) => new GdiPdfTextLayer.Piece(c.Text, c.Rect.X * 0.12f, (c.Rect.Y + ascent) * 0.12f, (i + 1 < characters.Count && Math.Abs(characters[i + 1].Rect.Y - c.Rect.Y) < 1 && characters[i + 1].Rect.X > c.Rect.X ? characters[i + 1].Rect.X - c.Rect.X : c.Rect.Width) * 0.12f)).ToList(), emittedFont, false);
                return;
            }
            // Draw each glyph with a large source font and scaled graphics transform.
            var scale = (float)Math.Max(1, item.FontSizePt) / 100;
            // At 100 pt the margin is 1 + 10 = 11 units. It offsets the drawing origin and is
            // subtracted back out.
            var ghostMargin = 1 + (int)(hidden.Size / 10);
            // Blank glyphs are drawn with a copy that drops underline and strikeout.
            using var hiddenHalftone = new Font(sourceFont.FontFamily, 100, style & ~(FontStyle.Underline | FontStyle.Strikeout), GraphicsUnit.Point);
            foreach (var (glyphText, rect) in characters)
            {
                // A blank glyph that throws ArgumentException is skipped; for any other glyph the
                // exception propagates.
                var blank = IsBlank(glyphText);
                contents.ReferenceString();
                try
                {
                    // With a 12 pt item the scale is 0.12, so coordinates are divided by it to
                    // land at the right point after scaling.
                    contents.Scale(scale, scale);
                    // The Y argument puts the 100 pt font's baseline at the measured top plus
                    // ascent.
                    contents.DrawTextLines(glyphText, blank ? hiddenHalftone : hidden, brush, rect.X * 0.12f / scale - ghostMargin, (rect.Y + ascent) * 0.12f / scale - hidden.Size + ghostMargin);
                }
                catch (ArgumentException) when (blank) { }
                finally
                {
                    contents.RestoreState();
                }
            }
        }
        finally { contents.RestoreState(); }
    }
    /// <summary>
    /// Replaces a zero width or height with a 100000 px extent and moves the start so the alignment
    /// point stays on the original origin. Centered text at X = 200 becomes X = -49800 with width
    /// 100000, still centered on 200. When the format is vertical, the start is not moved.
    /// </summary>
    internal static RectangleF UnboundedZeroLayout(RectangleF layout, StringFormat format)
    {
        static float Start(float origin, StringAlignment alignment) => alignment switch
        {
            StringAlignment.Center => origin - 50000,
            StringAlignment.Far => origin - 100000,
            _ => origin
        };
        var vertical = (format.FormatFlags & StringFormatFlags.DirectionVertical) != 0;
        if (layout.Width == 0)
        {
            layout.X = vertical ? layout.X : Start(layout.X, format.Alignment);
            layout.Width = 100000;
        }
        if (layout.Height == 0)
        {
            layout.Y = vertical ? layout.Y : Start(layout.Y, format.LineAlignment);
            layout.Height = 100000;
        }
        return layout;
    }
    /// <summary>
    /// True for an empty string as well, because All over no characters is true.
    /// </summary>
    private static bool IsBlank(string value) => value.All(c => char.IsWhiteSpace(c) || char.IsControl(c));
    /// <summary>
    /// Gives the measured box of the range last to that range and to any earlier ranges that had no
    /// box of their own. Pending ranges that are all blank are dropped and last takes the whole
    /// box. Otherwise the box is split by measured width. For example, widths 10 and 30 over a
    /// 40-unit box give boxes of 10 and 30.
    /// </summary>
    private static void SplitMergedRange(Graphics g, string text, Font font, List<(int Index, int Length)> pending, (int Index, int Length) last, RectangleF box, List<(string, RectangleF)> result)
    {
        var value = text.Substring(last.Index, last.Length);
        if (pending.Count == 0 || !pending.Any(e => !IsBlank(text.Substring(e.Index, e.Length))))
        {
            pending.Clear(); result.Add((value, box)); return;
        }
        var values = pending.Concat([last]).Select(e => text.Substring(e.Index, e.Length)).ToList(); pending.Clear();
        // Share the box by measured width, with a tiny floor so every area stays nonzero.
        using var measure = (StringFormat)StringFormat.GenericTypographic.Clone();
        measure.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        // The 0.01 floor keeps the total above zero, so the division below never divides by zero.
        var widths = values.Select(v => Math.Max(g.MeasureString(v, font, PointF.Empty, measure).Width, 0.01f)).ToList();
        var total = widths.Sum(); var left = box.X;
        for (var i = 0; i < values.Count; i++)
        {
            var width = box.Width * widths[i] / total;
            result.Add((values[i], new(left, box.Y, width, box.Height))); left += width;
        }
    }
    /// <summary>
    /// Returns one box per text element in layout pixels. Elements that are empty or contain only
    /// control characters are skipped. An element is split before each halfwidth voiced mark, so a
    /// two-character element with the mark at offset 1 gives two ranges of length 1.
    /// </summary>
    internal static IEnumerable<(string Text, RectangleF Rect)> Characters(Graphics g, string text, Font font, RectangleF layout, StringFormat format)
    {
        var all = new List<(int Index, int Length)>();
        var elements = StringInfo.GetTextElementEnumerator(text);
        while (elements.MoveNext())
        {
            var element = (string)elements.Current!; if (element.Length == 0 || element.All(char.IsControl)) continue;
            // Halfwidth voiced sound marks are measured as ranges of their own.
            var start = 0;
            for (var offset = 1; offset <= element.Length; offset++)
                if (offset >= element.Length || element[offset] is '\uFF9E' or '\uFF9F')
                { all.Add((elements.ElementIndex + start, offset - start)); start = offset; }
        }
        var result = new List<(string, RectangleF)>();
        var pending = new List<(int Index, int Length)>();
        // GDI+ caps measurable character ranges at 32 per format.
        for (var offset = 0; offset < all.Count; offset += 32)
        {
            // Ranges are measured in batches of at most 32; regions[i] matches batch[i].
            var batch = all.Skip(offset).Take(32).ToList();
            format.SetMeasurableCharacterRanges(batch.Select(e => new CharacterRange(e.Index, e.Length)).ToArray());
            // Each region from this call is disposed as soon as its bounds are read.
            var regions = g.MeasureCharacterRanges(text, font, layout, format);
            Region[]? noFit = null;
            try
            {
                for (var i = 0; i < batch.Count; i++)
                {
                    // An empty box means GDI+ did not paint the range, so it waits in pending.
                    using var region = regions[i]; var box = region.GetBounds(g);
                    // Empty ranges wait for the next paintable range and share its box.
                    if (box.Width <= 0 || box.Height <= 0) { pending.Add(batch[i]); continue; }
                    // A short range, or one touching the cell edge, is measured again without clipping.
                    var margin = font.Size / 6 + 1; var lateral = layout.Width > 0 && layout.Width < 50000 && (box.Left <= layout.Left + margin || box.Right >= layout.Right - margin);
                    // A box shorter than the line height minus 1 px is remeasured. So is one
                    // within font size / 6 + 1 of an edge when the layout width is bounded (below
                    // 50000), which leaves out the 100000 unbounded extent.
                    if (box.Height < font.GetHeight(g) - 1 || lateral)
                    {
                        if (noFit is null)
                        {
                            using var noClip = (StringFormat)format.Clone();
                            noClip.FormatFlags |= StringFormatFlags.NoClip;
                            // The unclipped measurement runs at most once per batch and is only
                            // done when a range needs it.
                            noFit = g.MeasureCharacterRanges(text, font, layout, noClip);
                        }
                        var fresh = noFit[i].GetBounds(g);
                        // Only a taller unclipped height is adopted; the clipped X and width stay
                        // unless the range is lateral.
                        if (fresh.Height > box.Height) box = new(box.X, fresh.Y, box.Width, fresh.Height);
                        // For lateral ranges, the X and width are taken from the unclipped measure
                        // when either differs by more than 0.01.
                        if (lateral && (fresh.Width > box.Width + .01f || Math.Abs(fresh.X - box.X) > .01f)) box = new(fresh.X, box.Y, fresh.Width, box.Height);
                    }
                    // Each painted range also places any pending ranges before it.
                    SplitMergedRange(g, text, font, pending, batch[i], box, result);
                }
            }
            finally
            {
                // The unclipped regions live for the whole batch, so they are disposed here rather
                // than in the loop.
                if (noFit is not null) foreach (var region in noFit) region.Dispose();
            }
        }
        // Ranges still pending after the last batch get no entry in the result.
        return format.FormatFlags.HasFlag(StringFormatFlags.DirectionVertical)
            ? result
            // Horizontal runs have the font's kerning taken back out.
            : RemoveMeasuredKerning(result, font, format.Alignment);
    }
    /// <summary>
    /// Splits the boxes into runs of items on one line (Y within 1 px) with increasing X. Kerning
    /// amounts are added up along each run and each item is moved back by the total so far. With a
    /// 100 px font and a pair of -0.05 em, the shift is -5 and the right item moves 5 px right.
    /// </summary>
    internal static List<(string Text, RectangleF Rect)> RemoveMeasuredKerning(List<(string Text, RectangleF Rect)> characters, Font font, StringAlignment alignment)
    {
        if (characters.Count < 2) return characters;
        var units = KerningPairs(font);
        if (units.Count == 0) return characters;
        var size = font.Size;
        var result = new List<(string Text, RectangleF Rect)>(characters.Count);
        for (var start = 0; start < characters.Count;)
        {
            var end = start + 1;
            while (end < characters.Count && Math.Abs(characters[end].Rect.Y - characters[end - 1].Rect.Y) < 1
                   && characters[end].Rect.X > characters[end - 1].Rect.X) end++;
            var shifts = new float[end - start];
            var shift = 0f;
            for (var i = start + 1; i < end; i++)
            {
                var left = characters[i - 1].Text; var right = characters[i].Text;
                // The key packs the left text's last UTF-16 unit into the high 16 bits and the
                // right text's first unit into the low 16 bits, matching ReadKerningPairs.
                if (left.Length != 0 && right.Length != 0 && units.TryGetValue((uint)left[^1] << 16 | right[0], out var amount)) shift += amount * size;
                shifts[i - start] = shift;
            }
            // Center and far alignment shift the whole run by half or all of the total, so the
            // aligned edge stays where GDI+ put it.
            var offset = alignment switch { StringAlignment.Center => shift / 2, StringAlignment.Far => shift, _ => 0f };
            for (var i = start; i < end; i++)
            {
                var (glyph, rect) = characters[i];
                result.Add((glyph, new RectangleF(rect.X - shifts[i - start] + offset, rect.Y, rect.Width, rect.Height)));
            }
            start = end;
        }
        return result;
    }

    // Kerning pairs are cached per font family and bold/italic style.
    private static readonly ConcurrentDictionary<string, Dictionary<uint, float>> KerningUnits = new(StringComparer.Ordinal);
    /// <summary>
    /// The key ignores size because the stored amounts are fractions of the em.
    /// </summary>
    private static Dictionary<uint, float> KerningPairs(Font font) =>
        KerningUnits.GetOrAdd(font.FontFamily.Name + "|" + (font.Style & (FontStyle.Bold | FontStyle.Italic)), _ => ReadKerningPairs(font));
    private static Dictionary<uint, float> ReadKerningPairs(Font font)
    {
        var result = new Dictionary<uint, float>();
        // The pairs are read through gdi32, which only Windows has; elsewhere the table is empty.
        if (!OperatingSystem.IsWindows()) return result;
        // A 2048 px font gives integer kerning amounts fine enough to turn into em fractions.
        using var raw = new Font(font.FontFamily, 2048, font.Style & (FontStyle.Bold | FontStyle.Italic), GraphicsUnit.Pixel);
        var handle = raw.ToHfont(); var dc = KerningNative.CreateCompatibleDC(IntPtr.Zero);
        try
        {
            if (dc == IntPtr.Zero) return result;
            var previous = KerningNative.SelectObject(dc, handle);
            try
            {
                if (!KerningNative.GetTextMetricsW(dc, out var metrics)) return result;
                // Height minus internal leading is the em size in pixels, so an amount of -82
                // becomes about -0.04 em.
                var emUnits = metrics.tmHeight - metrics.tmInternalLeading; if (emUnits <= 0) return result;
                // The first call with no buffer returns the pair count; zero or over a million
                // leaves the table empty.
                var count = KerningNative.GetKerningPairsW(dc, 0, null);
                if (count == 0 || count > 1_000_000) return result;
                var pairs = new KerningNative.KerningPair[count];
                // count is replaced by the number the second call actually filled.
                count = KerningNative.GetKerningPairsW(dc, count, pairs);
                for (var i = 0; i < count; i++)
                    if (pairs[i].Amount != 0) result[(uint)pairs[i].First << 16 | pairs[i].Second] = (float)pairs[i].Amount / emUnits;
            }
            finally { KerningNative.SelectObject(dc, previous); }
        }
        finally
        {
            // The DC is deleted only when it was created, but the font handle from ToHfont is
            // always released.
            if (dc != IntPtr.Zero) KerningNative.DeleteDC(dc);
            KerningNative.DeleteObject(handle);
        }
        return result;
    }
    /// <summary>
    /// gdi32 entry points used only by ReadKerningPairs.
    /// </summary>
    private static class KerningNative
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool GetTextMetricsW(IntPtr hdc, out TextMetric metrics);
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct TextMetric
        {
            /// <summary>
            /// Field order and types follow the Win32 TEXTMETRICW layout, which the sequential
            /// layout needs in order to marshal correctly.
            /// </summary>
            internal int tmHeight, tmAscent, tmDescent, tmInternalLeading, tmExternalLeading, tmAveCharWidth, tmMaxCharWidth, tmWeight, tmOverhang, tmDigitizedAspectX, tmDigitizedAspectY;
            internal char tmFirstChar, tmLastChar, tmDefaultChar, tmBreakChar;
            internal byte tmItalic, tmUnderlined, tmStruckOut, tmPitchAndFamily, tmCharSet;
        }
        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        internal static extern bool DeleteDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr gdiObject);
        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr gdiObject);
        [DllImport("gdi32.dll")]
        internal static extern uint GetKerningPairsW(IntPtr hdc, uint count, [Out] KerningPair[]? pairs);
        /// <summary>
        /// Matches the Win32 KERNINGPAIR layout: two 16-bit character codes and a signed amount in
        /// logical units.
        /// </summary>
        internal struct KerningPair { internal ushort First, Second; internal int Amount; }
    }
}
// Emits text that is visible through GDI but searchable through the copied PDF font.
internal static class GdiPdfSearchText
{
    /// <summary>
    /// Writes fully transparent text in the writer font so it can be searched, with x and y in
    /// points and y at the top of the text. Text is drawn with a 100 pt font scaled to sizePoints,
    /// and vertical text is rotated 90 degrees about (x, y).
    /// </summary>
    internal static void Write(PdfGraphics2D contents, string text, Font sourceFont, float sizePoints, float x, float y, bool vertical)
    {
        if (string.IsNullOrWhiteSpace(text) || sizePoints <= 0) return;
        var style = sourceFont.Style & ~(FontStyle.Underline | FontStyle.Strikeout);
        using var measured = new Font(sourceFont.FontFamily, 100, style, GraphicsUnit.Point);
        var scale = sizePoints / 100;
        var margin = 1 + (int)(measured.Size / 10);
        var ascent = (float)sourceFont.FontFamily.GetCellAscent(style) / sourceFont.FontFamily.GetEmHeight(style);
        // At 100 pt, vertical text uses a 38-unit offset, which matches the 0.38 × size shift in
        // the text-layer branch; horizontal text drops by the ascent to its baseline.
        var fallbackOffset = vertical ? 38 : 100 * ascent;
        // Text the writer font cannot carry goes to the text layer instead.
        if (!GdiPdfTextLayer.CanUseWriterFont(contents, measured, text))
        {
            // The fallback is one piece with zero advance, shifted in the same way as the drawn
            // path.
            GdiPdfTextLayer.Write(contents, [new GdiPdfTextLayer.Piece(text, vertical ? x - .38f * sizePoints : x, vertical ? y : y + ascent * sizePoints, 0)], sizePoints, vertical);
            return;
        }
        contents.ReferenceString();
        try
        {
            // The search text is drawn fully transparent.
            contents.SetExtGState(0);
            contents.Translate(x, y);
            if (vertical) contents.Rotate(90);
            contents.Scale(scale, scale);
            // The margin and the font size are removed from the Y origin, leaving the glyphs
            // offset by fallbackOffset from the translated point.
            contents.DrawTextLines(text, measured, Brushes.Black, -margin, fallbackOffset - measured.Size + margin);
        }
        // Text that cannot be drawn is skipped.
        catch (ArgumentException) { }
        finally { contents.RestoreState(); }
    }
}
