/*
 * Lays out report text by measuring where each character falls with GDI+ at 600 dpi, then draws it
 * onto a PdfCanvas in point units. DrawText builds a measuring font and rectangle, and
 * MeasureCharacterRuns breaks the text into positioned character runs, with kerning and alignment
 * adjustments for horizontal text. DrawText then tries three output routes in order:
 * TrueTypeSubsetter, an outline path plus PdfTextWriter glyph runs, or per-character DrawString
 * calls with a 100 pt font scaled down. LineDrawer draws a whole run at one point the same way.
 * Kerning tables read through native GDI calls are cached per family and bold/italic style.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using App.Resources;
using Pelrira.Reports.Maui.Engine.Core;

namespace Helpers
{
    /// <summary>
    /// Every measurement here is in pixels at LayoutDpi, and the factor 0.12 (72 / 600) turns those
    /// pixels back into points: a 12 pt font measures 100 px, and 100 * 0.12 = 12.
    /// </summary>
    internal static class TextFitter
    {
        internal const float LayoutDpi = 600f;

        /// <summary>
        /// Draws text inside layoutRectangle, which is given in points. A zero width or height
        /// means that dimension is unbounded and is positioned by the alignment. Empty text returns
        /// before any canvas state is saved.
        /// </summary>
        internal static void DrawText(
            PdfCanvas g,
            ReportObject reportObject,
            string text,
            global::System.Drawing.Font font,
            global::System.Drawing.Brush brush,
            global::System.Drawing.RectangleF layoutRectangle)
        {
            if (text.Length == 0)
            {
                return;
            }

            // A 1x1 bitmap at 600 dpi is enough for a Graphics that only measures; with PageUnit
            // set to Pixel, every measured rectangle comes back in 600 dpi pixels.
            using var measureBitmap = new global::System.Drawing.Bitmap(1, 1);
            measureBitmap.SetResolution(LayoutDpi, LayoutDpi);
            using var measureGraphics = global::System.Drawing.Graphics.FromImage(measureBitmap);
            measureGraphics.PageUnit = global::System.Drawing.GraphicsUnit.Pixel;

            var style = font.Style;
            // The report's point size, floored at 1, is converted to pixels at LayoutDpi. This is
            // why the font passed in is not used for measuring.
            var measureFont = new global::System.Drawing.Font(
                font.FontFamily,
                (float)Math.Max(1, reportObject.FontSizePt) * LayoutDpi / 72f,
                style,
                global::System.Drawing.GraphicsUnit.Pixel);

            try
            {
                using var format = Pelrira.Reports.Wpf.Windows.GdiPageRenderer.CreateTypographicStringFormat(reportObject);
                // Trailing spaces are measured only for horizontal text whose alignment equals the
                // resource string ResourceStrings.Text109() and whose text ends in a space;
                // otherwise GDI+ drops the trailing space from the measured extent.
                if (!reportObject.TextVertical
                    && reportObject.HorizontalAlignment == ResourceStrings.Text109()
                    && text.EndsWith(" ", StringComparison.Ordinal))
                {
                    format.FormatFlags |= global::System.Drawing.StringFormatFlags.MeasureTrailingSpaces;
                }

                // Dividing by 0.12 converts the point rectangle to measuring pixels, and
                // ExpandEmptyBounds then swaps any zero dimension for a 100000 px span placed by
                // alignment.
                var measureRectangle = ExpandEmptyBounds(
                    new global::System.Drawing.RectangleF(
                        layoutRectangle.X / 0.12f,
                        layoutRectangle.Y / 0.12f,
                        layoutRectangle.Width / 0.12f,
                        layoutRectangle.Height / 0.12f),
                    format);

                // Every Save here is matched by the Restore in the finally below, so an early
                // return from any output route still restores the canvas.
                g.Save();
                try
                {
                    // When one dimension is zero, the area passed is a band 200000 units wide in
                    // that dimension, centred on the given edge, so text aligned about an
                    // unbounded edge stays inside it.
                    if (layoutRectangle.Width != 0 && layoutRectangle.Height != 0)
                    {
                        g.FillRectangleArea(layoutRectangle);
                    }
                    else if (layoutRectangle.Width != 0)
                    {
                        g.FillRectangleArea(new global::System.Drawing.RectangleF(
                            layoutRectangle.X,
                            layoutRectangle.Y - 100000f,
                            layoutRectangle.Width,
                            200000f));
                    }
                    else if (layoutRectangle.Height != 0)
                    {
                        g.FillRectangleArea(new global::System.Drawing.RectangleF(
                            layoutRectangle.X - 100000f,
                            layoutRectangle.Y,
                            200000f,
                            layoutRectangle.Height));
                    }

                    var solidBrush = brush as global::System.Drawing.SolidBrush;
                    // Only a SolidBrush with partial alpha passes its alpha to SelectFont; other
                    // brushes, and opaque solid brushes, skip this call.
                    if (solidBrush is not null && solidBrush.Color.A < 255)
                    {
                        g.SelectFont(solidBrush.Color.A);
                    }

                    // Despite its name, this ascent is in measuring pixels, because
                    // measureFont.Size is in pixels. Call sites multiply by 0.12 to get points and
                    // add it to a run's top to reach the baseline.
                    var fontAscentPoints = measureFont.Size * measureFont.FontFamily.GetCellAscent(style)
                        / measureFont.FontFamily.GetEmHeight(style);
                    var characters = MeasureCharacterRuns(
                        measureGraphics,
                        text,
                        measureFont,
                        measureRectangle,
                        format).ToList();
                    var fontSizePt = (float)Math.Max(1, reportObject.FontSizePt);

                    // First route: for horizontal text with no PDF font family set,
                    // TrueTypeSubsetter may draw everything from the measured runs. A true result
                    // ends drawing.
                    if (!reportObject.TextVertical
                        && string.IsNullOrWhiteSpace(reportObject.PdfFontFamily)
                        && TrueTypeSubsetter.DrawText(g, font, brush, characters, fontAscentPoints * 0.12f, 0.12f, fontSizePt))
                    {
                        return;
                    }

                    // Glyphs are drawn with a 100 pt font and a canvas scale of size / 100, so one
                    // font object serves any report size.
                    var glyphFont = new global::System.Drawing.Font(font.FontFamily, 100f, style, global::System.Drawing.GraphicsUnit.Point);
                    try
                    {
                        // Per-character DrawString is used only for horizontal text with no
                        // surrogate characters when PdfTextWriter can select glyphFont for this
                        // text. Any other case fills an outline path instead.
                        var usePairRuns = !reportObject.TextVertical
                            && !text.Any(char.IsSurrogate)
                            && PdfTextWriter.TrySelectFont(g, glyphFont, text);

                        if (!usePairRuns)
                        {
                            // The outline is built in measuring pixels with the same format and
                            // rectangle as the measurement, then scaled by 0.12 into points, so it
                            // lines up with the character runs.
                            using var path = new global::System.Drawing.Drawing2D.GraphicsPath();
                            path.AddString(
                                text,
                                measureFont.FontFamily,
                                (int)style,
                                measureFont.Size,
                                measureRectangle,
                                format);

                            using var scale = new global::System.Drawing.Drawing2D.Matrix(0.12f, 0, 0, 0.12f, 0, 0);
                            path.Transform(scale);
                            g.FillPathWithRule(brush, path);

                            // Vertical text: after the outline fill, runs are grouped into
                            // columns. A run joins the first column whose centre is within half
                            // the font size of its own, or else it starts a new column.
                            if (reportObject.TextVertical)
                            {
                                var columns = new List<(float Center, List<(string Text, global::System.Drawing.RectangleF Rectangle)> Runs)>();
                                foreach (var character in characters)
                                {
                                    var center = character.Rectangle.X + character.Rectangle.Width / 2f;
                                    var columnIndex = columns.FindIndex(c => Math.Abs(c.Center - center) < measureFont.Size / 2f);
                                    if (columnIndex < 0)
                                    {
                                        columns.Add((center, new List<(string Text, global::System.Drawing.RectangleF Rectangle)> { character }));
                                    }
                                    else
                                    {
                                        columns[columnIndex].Runs.Add(character);
                                    }
                                }

                                // Columns are emitted from the highest centre to the lowest, which
                                // is right to left, and the runs in each column are sorted top to
                                // bottom before a single line or glyph list is written per column.
                                foreach (var (center, runs) in columns.OrderByDescending(c => c.Center))
                                {
                                    var ordered = runs.OrderBy(r => r.Rectangle.Y).ToList();
                                    // This test repeats the font selection for each column. When
                                    // it succeeds, the whole column is drawn as one vertical line
                                    // starting at the top run; otherwise each run is placed by
                                    // ToOrderedRun.
                                    if (!text.Any(char.IsSurrogate) && PdfTextWriter.TrySelectFont(g, glyphFont, text))
                                    {
                                        LineDrawer.DrawTextLine(
                                            g,
                                            string.Concat(ordered.Select(r => r.Text)),
                                            font,
                                            fontSizePt,
                                            center * 0.12f,
                                            ordered[0].Rectangle.Y * 0.12f,
                                            true);
                                    }
                                    else
                                    {
                                        PdfTextWriter.WriteGlyphs(
                                            g,
                                            ordered.Select((run, index) => ToOrderedRun(ordered, run, index, center, measureFont.Size)).ToList(),
                                            fontSizePt,
                                            true);
                                    }
                                }

                                return;
                            }

                            // Horizontal outline route: after the fill, glyph runs are written
                            // with positions and advances from ToPositionedRun, in points.
                            PdfTextWriter.WriteGlyphs(
                                g,
                                characters.Select((run, index) => ToPositionedRun(characters, run, index, fontAscentPoints)).ToList(),
                                fontSizePt,
                                false);
                            return;
                        }

                        // Per-character route. With FontSizePt 12, scaleFactor is 0.12 and
                        // pairBearingPt is 1 + 10 = 11, so a run at X = 100 px is drawn at 100 *
                        // 0.12 / 0.12 - 11 = 89 in the scaled 100 pt space.
                        var scaleFactor = (float)Math.Max(1, reportObject.FontSizePt) / 100f;
                        var pairBearingPt = 1 + (int)(glyphFont.Size / 10f);
                        // Whitespace and control runs use plainFont, which has no underline or
                        // strikeout.
                        var plainFont = new global::System.Drawing.Font(
                            font.FontFamily,
                            100f,
                            style & ~(global::System.Drawing.FontStyle.Underline | global::System.Drawing.FontStyle.Strikeout),
                            global::System.Drawing.GraphicsUnit.Point);
                        try
                        {
                            foreach (var (characterText, rectangle) in characters)
                            {
                                var isBlank = IsWhitespaceOrControl(characterText);
                                // Each character gets its own Save/Scale/Restore, so the scale
                                // never builds up from one character to the next.
                                g.Save();
                                try
                                {
                                    g.Scale(scaleFactor, scaleFactor);
                                    // The y value puts the run's baseline (its top plus the
                                    // ascent) into scaled space, then moves up by the 100 pt font
                                    // size and back down by the bearing.
                                    g.DrawString(
                                        characterText,
                                        isBlank ? plainFont : glyphFont,
                                        brush,
                                        rectangle.X * 0.12f / scaleFactor - pairBearingPt,
                                        (rectangle.Y + fontAscentPoints) * 0.12f / scaleFactor - glyphFont.Size + pairBearingPt);
                                }
                                catch (ArgumentException) when (isBlank)
                                {
                                }
                                finally
                                {
                                    g.Restore();
                                }
                            }
                        }
                        finally
                        {
                            plainFont.Dispose();
                        }
                    }
                    finally
                    {
                        glyphFont.Dispose();
                    }
                }
                finally
                {
                    g.Restore();
                }
            }
            finally
            {
                measureFont.Dispose();
            }
        }

        /// <summary>
        /// Turns a measured run into a PDF glyph run in points, with Y moved down to the baseline.
        /// Its advance is the distance to the next run when that run is on the same line (Y within
        /// 1 px) and further right; otherwise it is the run's own width. For example, X = 100, a
        /// next run at X = 160 and a width of 55 give an advance of 60 px, or 7.2 pt.
        /// </summary>
        private static PdfTextWriter.GlyphRun ToPositionedRun(
            List<(string Text, global::System.Drawing.RectangleF Rectangle)> characters,
            (string Text, global::System.Drawing.RectangleF Rectangle) character,
            int index,
            float ascent)
        {
            var width = character.Rectangle.Width;
            if (index + 1 < characters.Count)
            {
                var next = characters[index + 1].Rectangle;
                if (Math.Abs(next.Y - character.Rectangle.Y) < 1f && next.X > character.Rectangle.X)
                {
                    width = next.X - character.Rectangle.X;
                }
            }

            return new PdfTextWriter.GlyphRun(
                character.Text,
                character.Rectangle.X * 0.12f,
                (character.Rectangle.Y + ascent) * 0.12f,
                width * 0.12f);
        }

        /// <summary>
        /// For a vertical column sorted by Y: each run's advance is the gap to the next run's top,
        /// and the last run uses its own height. X is the column centre moved left by 0.38 of the
        /// font size, the same offset LineDrawer uses for vertical text.
        /// </summary>
        private static PdfTextWriter.GlyphRun ToOrderedRun(
            List<(string Text, global::System.Drawing.RectangleF Rectangle)> ordered,
            (string Text, global::System.Drawing.RectangleF Rectangle) character,
            int index,
            float center,
            float fontSize)
        {
            var height = index + 1 >= ordered.Count
                ? character.Rectangle.Height
                : ordered[index + 1].Rectangle.Y - character.Rectangle.Y;

            return new PdfTextWriter.GlyphRun(
                character.Text,
                (center - 0.38f * fontSize) * 0.12f,
                character.Rectangle.Y * 0.12f,
                height * 0.12f);
        }

        /// <summary>
        /// Replaces a zero width or height with 100000 px, and for horizontal formats moves the
        /// start by alignment so the original coordinate becomes the near edge, the midpoint or the
        /// far edge. For example, X = 10 with Center alignment becomes X = -49990 and width 100000,
        /// whose midpoint is still 10. Vertical formats keep the start unchanged.
        /// </summary>
        internal static global::System.Drawing.RectangleF ExpandEmptyBounds(
            global::System.Drawing.RectangleF rectangle,
            global::System.Drawing.StringFormat format)
        {
            var vertical = (format.FormatFlags & global::System.Drawing.StringFormatFlags.DirectionVertical) != 0;
            if (rectangle.Width == 0)
            {
                rectangle.X = vertical ? rectangle.X : OffsetForAlignment(rectangle.X, format.Alignment);
                rectangle.Width = 100000f;
            }
            if (rectangle.Height == 0)
            {
                rectangle.Y = vertical ? rectangle.Y : OffsetForAlignment(rectangle.Y, format.LineAlignment);
                rectangle.Height = 100000f;
            }
            return rectangle;
        }

        /// <summary>
        /// Handles elements whose measured region was empty, which wait in pending until the next
        /// element with a real rectangle. If any of them holds visible text, that rectangle is
        /// split among them and the last element in proportion to their measured widths. For
        /// example, widths 10 and 30 in an 80 px rectangle give 20 and 60. Pending elements that
        /// are only whitespace or control characters are dropped. The pending list is always
        /// cleared.
        /// </summary>
        private static void ResolveManualWrapSampleBoundaries(
            global::System.Drawing.Graphics g,
            string text,
            global::System.Drawing.Font font,
            List<(int Start, int Length)> pending,
            (int Start, int Length) last,
            global::System.Drawing.RectangleF rectangle,
            List<(string Text, global::System.Drawing.RectangleF Rectangle)> result)
        {
            var lastText = text.Substring(last.Start, last.Length);
            if (pending.Count == 0 || !pending.Any(e => !IsWhitespaceOrControl(text.Substring(e.Start, e.Length))))
            {
                pending.Clear();
                result.Add((lastText, rectangle));
                return;
            }

            var samples = pending
                .Concat(new[] { last })
                .Select(e => text.Substring(e.Start, e.Length))
                .ToList();
            pending.Clear();
            using var measure = (global::System.Drawing.StringFormat)global::System.Drawing.StringFormat.GenericTypographic.Clone();
            measure.FormatFlags |= global::System.Drawing.StringFormatFlags.MeasureTrailingSpaces;
            // Each width is floored at 0.01 so the total is never zero and the division below
            // stays finite.
            var preferredWidths = samples.Select(s => MeasurePreferredWidth(s)).ToList();
            var preferredTotal = preferredWidths.Sum();
            var x = rectangle.X;
            for (var index = 0; index < samples.Count; index++)
            {
                var width = rectangle.Width * preferredWidths[index] / preferredTotal;
                result.Add((samples[index], new global::System.Drawing.RectangleF(
                    x,
                    rectangle.Y,
                    width,
                    rectangle.Height)));
                x += width;
            }

            float MeasurePreferredWidth(string sample)
            {
                return Math.Max(
                    g.MeasureString(sample, font, global::System.Drawing.PointF.Empty, measure).Width,
                    0.01f);
            }
        }

        /// <summary>
        /// True for strings made only of whitespace or control characters, and also for empty
        /// strings.
        /// </summary>
        private static bool IsWhitespaceOrControl(string text)
        {
            return text.All(static c => char.IsWhiteSpace(c) || char.IsControl(c));
        }

        /// <summary>
        /// Returns one measured rectangle per text element, in measuring pixels and in text order.
        /// Elements that end up with no area are merged into the next rectangle that has area.
        /// Horizontal results then go through kerning and alignment.
        /// </summary>
        internal static IEnumerable<(string Text, global::System.Drawing.RectangleF Rectangle)> MeasureCharacterRuns(
            global::System.Drawing.Graphics g,
            string text,
            global::System.Drawing.Font font,
            global::System.Drawing.RectangleF rectangle,
            global::System.Drawing.StringFormat format)
        {
            var elements = new List<(int Start, int Length)>();
            // Text elements keep combining sequences and surrogate pairs together. Elements made
            // only of control characters get no range and no output run.
            var enumerator = StringInfo.GetTextElementEnumerator(text);
            while (enumerator.MoveNext())
            {
                var element = enumerator.Current.ToString();
                if (element.Length == 0 || element.All(char.IsControl))
                {
                    continue;
                }

                var surrogateStart = 0;
                // An element is cut before each U+FF9E or U+FF9F so each piece gets its own range.
                // For example, a two-character element whose second character is U+FF9E yields two
                // ranges of length 1.
                for (var index = 1; index <= element.Length; index++)
                {
                    if (index >= element.Length || element[index] == '\uFF9E' || element[index] == '\uFF9F')
                    {
                        elements.Add((enumerator.ElementIndex + surrogateStart, index - surrogateStart));
                        surrogateStart = index;
                    }
                }
            }

            var result = new List<(string Text, global::System.Drawing.RectangleF Rectangle)>();
            const int characterRangeLimit = 32;
            var pendingManualWrapSamples = new List<(int Start, int Length)>();
            // GDI+ accepts at most 32 measurable character ranges per format, so elements are
            // measured in batches of that size and the format's ranges are reset for each batch.
            for (var batchStart = 0; batchStart < elements.Count; batchStart += characterRangeLimit)
            {
                var batch = elements.Skip(batchStart).Take(characterRangeLimit).ToList();
                format.SetMeasurableCharacterRanges(batch.Select(e => new global::System.Drawing.CharacterRange(e.Start, e.Length)).ToArray());
                var regions = g.MeasureCharacterRanges(text, font, rectangle, format);
                global::System.Drawing.Region[]? clippedRegions = null;
                try
                {
                    for (var index = 0; index < batch.Count; index++)
                    {
                        using var region = regions[index];
                        var bounds = region.GetBounds(g);
                        // Empty bounds, as GDI+ reports for ranges it does not lay out, are held
                        // back and resolved with the next measured element.
                        if (bounds.Width <= 0 || bounds.Height <= 0)
                        {
                            pendingManualWrapSamples.Add(batch[index]);
                            continue;
                        }

                        // A second, unclipped measurement is needed when a run is more than 1 px
                        // shorter than the font's line height, or when a finite layout rectangle
                        // (under 50000 px, so not expanded) has the run within Size / 6 + 1 px of
                        // its left or right edge.
                        var repairsClippedBounds = bounds.Height < font.GetHeight(g) - 1f;
                        var clip = font.Size / 6f + 1f;
                        var reachesTextLayoutClip = rectangle.Width > 0 && rectangle.Width < 50_000
                            && (bounds.Left <= rectangle.Left + clip || bounds.Right >= rectangle.Right - clip);
                        if (repairsClippedBounds || reachesTextLayoutClip)
                        {
                            // The NoClip measurement covers the whole batch and is made at most
                            // once per batch, only when the first run needs it. Its regions are
                            // disposed in the finally below.
                            if (clippedRegions is null)
                            {
                                using var unclippedFormat = (global::System.Drawing.StringFormat)format.Clone();
                                unclippedFormat.FormatFlags |= global::System.Drawing.StringFormatFlags.NoClip;
                                clippedRegions = g.MeasureCharacterRanges(text, font, rectangle, unclippedFormat);
                            }

                            var clippedBounds = clippedRegions[index].GetBounds(g);
                            // Only a taller unclipped height replaces the clipped one. For runs
                            // near an edge, the unclipped X and width are taken when either
                            // differs by more than 0.01 px.
                            if (clippedBounds.Height > bounds.Height)
                            {
                                bounds = new global::System.Drawing.RectangleF(
                                    bounds.X,
                                    clippedBounds.Y,
                                    bounds.Width,
                                    clippedBounds.Height);
                            }

                            if (reachesTextLayoutClip)
                            {
                                if (clippedBounds.Width > bounds.Width + 0.01f
                                    || Math.Abs(clippedBounds.X - bounds.X) > 0.01f)
                                {
                                    bounds = new global::System.Drawing.RectangleF(
                                        clippedBounds.X,
                                        bounds.Y,
                                        clippedBounds.Width,
                                        bounds.Height);
                                }
                            }
                        }

                        ResolveManualWrapSampleBoundaries(
                            g,
                            text,
                            font,
                            pendingManualWrapSamples,
                            batch[index],
                            bounds,
                            result);
                    }
                }
                finally
                {
                    if (clippedRegions is not null)
                    {
                        foreach (var region in clippedRegions)
                        {
                            region.Dispose();
                        }
                    }
                }
            }

            if (!format.FormatFlags.HasFlag(global::System.Drawing.StringFormatFlags.DirectionVertical))
            {
                return ApplyKerningAndAlignment(result, font, format.Alignment);
            }
            return result;
        }

        /// <summary>
        /// Shifts runs by the font's kerning, line by line. A line ends where a run's Y differs
        /// from the previous one by 1 px or more, or its X does not increase. Lists of fewer than
        /// two runs, and fonts with no kerning pairs, come back unchanged.
        /// </summary>
        internal static List<(string Text, global::System.Drawing.RectangleF Rectangle)> ApplyKerningAndAlignment(
            List<(string Text, global::System.Drawing.RectangleF Rectangle)> characters,
            global::System.Drawing.Font font,
            global::System.Drawing.StringAlignment alignment)
        {
            if (characters.Count < 2)
            {
                return characters;
            }

            var kerningUnits = GetCachedKerningUnits(font);
            if (kerningUnits.Count == 0)
            {
                return characters;
            }

            var fontSize = font.Size;
            var result = new List<(string Text, global::System.Drawing.RectangleF Rectangle)>(characters.Count);
            for (var index = 0; index < characters.Count;)
            {
                var lineEnd = index + 1;
                while (lineEnd < characters.Count
                    && Math.Abs(characters[lineEnd].Rectangle.Y - characters[lineEnd - 1].Rectangle.Y) < 1f
                    && characters[lineEnd].Rectangle.X > characters[lineEnd - 1].Rectangle.X)
                {
                    lineEnd++;
                }

                var advanceBeforeGlyph = new float[lineEnd - index];
                var parentAdvancePoints = 0f;
                for (var glyphIndex = index + 1; glyphIndex < lineEnd; glyphIndex++)
                {
                    var previous = characters[glyphIndex - 1].Text;
                    var current = characters[glyphIndex].Text;
                    // A pair's key is the last UTF-16 unit of the previous run in the high 16 bits
                    // and the first unit of the current run in the low 16 bits, the same packing
                    // QueryKerningUnits uses.
                    if (previous.Length > 0
                        && current.Length > 0
                        && kerningUnits.TryGetValue(((uint)previous[previous.Length - 1] << 16) | current[0], out var units))
                    {
                        parentAdvancePoints += units * fontSize;
                    }
                    advanceBeforeGlyph[glyphIndex - index] = parentAdvancePoints;
                }

                // Each glyph moves by its cumulative kerning negated, plus this alignment term.
                // With -5 px per pair over three glyphs, the cumulative values are 0, -5 and -10.
                // Near shifts the glyphs by 0, +5 and +10. Far (-10) shifts them by -10, -5 and 0,
                // so the last glyph stays fixed. Center (-5) shifts them by -5, 0 and +5.
                var horizontalAdvance = alignment switch
                {
                    global::System.Drawing.StringAlignment.Near => 0f,
                    global::System.Drawing.StringAlignment.Center => parentAdvancePoints / 2f,
                    global::System.Drawing.StringAlignment.Far => parentAdvancePoints,
                    _ => 0f,
                };
                for (var glyphIndex = index; glyphIndex < lineEnd; glyphIndex++)
                {
                    var (text, rectangle) = characters[glyphIndex];
                    result.Add((
                        text,
                        new global::System.Drawing.RectangleF(
                            rectangle.X - advanceBeforeGlyph[glyphIndex - index] + horizontalAdvance,
                            rectangle.Y,
                            rectangle.Width,
                            rectangle.Height)));
                }

                index = lineEnd;
            }

            return result;
        }

        /// <summary>
        /// Kerning tables are cached by family name and bold/italic style only. Underline and
        /// strikeout variants share an entry because they do not change kerning.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Dictionary<uint, float>> KerningUnits =
            new(StringComparer.Ordinal);

        private static Dictionary<uint, float> GetCachedKerningUnits(global::System.Drawing.Font font)
        {
            // Under concurrent first use the factory may run more than once for the same key, but
            // only one table is stored.
            return KerningUnits.GetOrAdd(
                font.FontFamily.Name + "\0" + (font.Style & (global::System.Drawing.FontStyle.Bold | global::System.Drawing.FontStyle.Italic)),
                _ => QueryKerningUnits(font));
        }

        /// <summary>
        /// Reads GDI kerning pairs for the family and style at 2048 px and stores each nonzero
        /// amount as a fraction of the em height, where em height is tmHeight minus
        /// tmInternalLeading. Callers multiply that fraction by the font size. Any failure, no
        /// pairs, or more than one million pairs returns an empty table, which turns kerning off
        /// for that font.
        /// </summary>
        private static Dictionary<uint, float> QueryKerningUnits(global::System.Drawing.Font font)
        {
            var result = new Dictionary<uint, float>();
            using var unitFont = new global::System.Drawing.Font(
                font.FontFamily,
                2048f,
                font.Style & (global::System.Drawing.FontStyle.Bold | global::System.Drawing.FontStyle.Italic),
                global::System.Drawing.GraphicsUnit.Pixel);
            // The HFONT from ToHfont belongs to this method and is freed with DeleteObject in the
            // outer finally.
            var hFont = unitFont.ToHfont();
            var deviceContext = GdiNative.CreateCompatibleDC(IntPtr.Zero);
            try
            {
                if (deviceContext == IntPtr.Zero)
                {
                    return result;
                }

                var selectedFont = GdiNative.SelectObject(deviceContext, hFont);
                try
                {
                    if (!GdiNative.GetTextMetricsW(deviceContext, out var textMetrics))
                    {
                        return result;
                    }

                    var emHeight = textMetrics.tmHeight - textMetrics.tmInternalLeading;
                    if (emHeight <= 0)
                    {
                        return result;
                    }

                    // Called with a null buffer, GetKerningPairsW returns how many pairs exist.
                    // The second call fills the array and returns how many pairs it actually
                    // copied, which bounds the loop.
                    var pairCount = GdiNative.GetKerningPairsW(deviceContext, 0, null);
                    if (pairCount == 0 || pairCount > 1_000_000)
                    {
                        return result;
                    }

                    var pairs = new GdiNative.KerningPair[pairCount];
                    pairCount = GdiNative.GetKerningPairsW(deviceContext, pairCount, pairs);
                    for (var index = 0; index < pairCount; index++)
                    {
                        if (pairs[index].Amount == 0)
                        {
                            continue;
                        }

                        result[((uint)pairs[index].First << 16) | pairs[index].Second] =
                            (float)pairs[index].Amount / emHeight;
                    }
                }
                finally
                {
                    // The DC's previous font is selected back before the DC and the HFONT are
                    // deleted, so the HFONT is no longer selected when it is freed.
                    GdiNative.SelectObject(deviceContext, selectedFont);
                }
            }
            finally
            {
                if (deviceContext != IntPtr.Zero)
                {
                    GdiNative.DeleteDC(deviceContext);
                }
                GdiNative.DeleteObject(hFont);
            }

            return result;
        }

        /// <summary>
        /// Moves a start coordinate by half or all of the 100000 px span that ExpandEmptyBounds
        /// uses, so an unbounded rectangle is centred on, or ends at, the original coordinate.
        /// </summary>
        internal static float OffsetForAlignment(float start, global::System.Drawing.StringAlignment alignment)
        {
            return alignment switch
            {
                global::System.Drawing.StringAlignment.Center => start - 50_000f,
                global::System.Drawing.StringAlignment.Far => start - 100_000f,
                _ => start,
            };
        }

        private static class GdiNative
        {
            /// <summary>
            /// Field order and types must match the native TEXTMETRICW layout for GetTextMetricsW
            /// to fill this struct correctly. Only tmHeight and tmInternalLeading are read.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct TextMetricsInfo
            {
                internal int tmHeight;
                internal int tmAscent;
                internal int tmDescent;
                internal int tmInternalLeading;
                internal int tmExternalLeading;
                internal int tmAveCharWidth;
                internal int tmMaxCharWidth;
                internal int tmWeight;
                internal int tmOverhang;
                internal int tmDigitizedAspectX;
                internal int tmDigitizedAspectY;
                internal char tmFirstChar;
                internal char tmLastChar;
                internal char tmDefaultChar;
                internal char tmBreakChar;
                internal byte tmItalic;
                internal byte tmUnderlined;
                internal byte tmStruckOut;
                internal byte tmPitchAndFamily;
                internal byte tmCharSet;
            }

            /// <summary>
            /// Matches the native KERNINGPAIR layout: two 16-bit character codes and a signed
            /// amount in the font's logical units.
            /// </summary>
            internal struct KerningPair
            {
                internal ushort First;
                internal ushort Second;
                internal int Amount;
            }

            [DllImport("gdi32.dll", EntryPoint = "GetKerningPairsW")]
            internal static extern uint GetKerningPairsW(IntPtr hdc, uint cPairs, [Out] KerningPair[]? lpKernPair);

            [DllImport("gdi32.dll", EntryPoint = "GetTextMetricsW", CharSet = CharSet.Unicode)]
            internal static extern bool GetTextMetricsW(IntPtr hdc, out TextMetricsInfo lpMetrics);

            [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
            internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);

            [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
            internal static extern bool DeleteDC(IntPtr hdc);

            [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
            internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

            [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
            internal static extern bool DeleteObject(IntPtr hObject);
        }
    }

    /// <summary>
    /// Draws a single string at a point in points, either horizontally or turned 90 degrees for a
    /// vertical column.
    /// </summary>
    internal static class LineDrawer
    {
        internal static void DrawTextLine(
            PdfCanvas g,
            string text,
            global::System.Drawing.Font font,
            float fontSizePt,
            float x,
            float y,
            bool vertical)
        {
            // Blank text and non-positive sizes draw nothing and leave the canvas untouched.
            if (string.IsNullOrWhiteSpace(text) || fontSizePt <= 0)
            {
                return;
            }

            var style = font.Style & ~(global::System.Drawing.FontStyle.Underline | global::System.Drawing.FontStyle.Strikeout);
            using var glyphFont = new global::System.Drawing.Font(font.FontFamily, 100f, style, global::System.Drawing.GraphicsUnit.Point);
            var scale = fontSizePt / 100f;
            var pairBearingPt = 1 + (int)(glyphFont.Size / 10f);
            // The ascent is a fraction of the em. With a ratio of 0.9, horizontal text uses
            // topAlignPt 90, so the string is drawn at 90 - 100 + 11 = 1 scaled unit below y.
            // Vertical text uses a fixed 38.
            var ascent = (float)font.FontFamily.GetCellAscent(style) / font.FontFamily.GetEmHeight(style);
            var topAlignPt = vertical ? 38f : 100f * ascent;

            // If the font cannot be selected, the text is written as one glyph run. Vertical text
            // moves left by 0.38 of the size, and horizontal text moves down to the baseline,
            // matching TextFitter's glyph placement.
            if (!PdfTextWriter.TrySelectFont(g, glyphFont, text))
            {
                PdfTextWriter.WriteGlyphs(
                    g,
                    new List<PdfTextWriter.GlyphRun>
                    {
                        new(
                            text,
                            vertical ? x - 0.38f * fontSizePt : x,
                            vertical ? y : y + ascent * fontSizePt,
                            0f),
                    },
                    fontSizePt,
                    vertical);
                return;
            }

            g.Save();
            try
            {
                g.SelectFont(0);
                // Translation happens before rotation and scaling, so x and y stay in page points
                // while the 90 degree turn and the size / 100 scale apply only around the drawing
                // origin.
                g.Translate(x, y);
                if (vertical)
                {
                    g.Rotate(90f);
                }
                g.Scale(scale, scale);
                // DrawString always uses a black brush here. Any ArgumentException it throws is
                // ignored, and Restore still runs.
                g.DrawString(
                    text,
                    glyphFont,
                    global::System.Drawing.Brushes.Black,
                    -pairBearingPt,
                    topAlignPt - glyphFont.Size + pairBearingPt);
            }
            catch (ArgumentException)
            {
            }
            finally
            {
                g.Restore();
            }
        }
    }
}
