using App.Text;
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Fonts;
using Pelrira.Reports.Maui.Engine.Rendering;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReportImages;

internal static class TextMeasurer
{
    /// <summary>
    /// Gives the line count, block height, vertical start offset and line pitch for a field. Line
    /// values are in millimetres.
    /// </summary>
    public static LineLayout MeasureLayout(ReportObject o, double renderDpi)
    {
        string text = o.Text ?? StringTable.Text62();
        string[] metricLines = TextLayoutEngine.NormalizeNewLines(text).Split('\n');
        int lineCount = metricLines.Length;
        // A trailing newline leaves an empty last piece after Split; it does not count as a line.
        // "a\n" gives 1 line, but "\n" alone keeps 2.
        if (lineCount > 1 && metricLines[lineCount - 1].Length == 0)
            lineCount--;

        double fontSizePt = o.FontSizePt;
        // 1 pt is 1/72 inch and 1 inch is 25.4 mm. A 12 pt font gives a pitch of about 4.233 mm.
        double linePitch = fontSizePt * 25.4 / 72.0;
        double requestedPx = fontSizePt * renderDpi / 72.0;

        FontMetrics2? known = FontMetrics2.FindByFamily(o.FontFamily);
        double lineHeight;
        double descentEm;
        double leadingEm;
        int requestedLinePitchUnits;
        bool truncate;
        if (known is not null)
        {
            lineHeight = known.AscentEm;
            descentEm = known.DescentEm;
            leadingEm = known.LeadingEm;
            requestedLinePitchUnits = known.GetLineHeightPixels(requestedPx);
            truncate = TextLayout.AllCodePointsMatch(text, cp => known.GetAdvance(cp, false, false) >= 0);
        }
        else
        {
            using SKTypeface probeTypeface = SKTypeface.FromFamilyName(o.FontFamily);
            using SKFont probeFont = new(probeTypeface, 1000f, 1f, 0f);
            // Skia reports ascent as a negative value. Measuring at 1000 px and dividing by 1000
            // gives em fractions.
            lineHeight = -probeFont.Metrics.Ascent / 1000f;
            descentEm = probeFont.Metrics.Descent / 1000f;
            leadingEm = probeFont.Metrics.Leading / 1000f;
            requestedLinePitchUnits = TextLayout.RoundedSumScaled(lineHeight, descentEm, requestedPx);
            truncate = TextLayout.AllCodePointsMatch(text, probeTypeface.ContainsGlyph);
        }

        using (SKTypeface layoutTypeface = new FontResolver().GetTypeface(o.FontFamily ?? StringTable.Text62(), o.FontBold, o.FontItalic))
        {
            int laidOutLines = SkiaFieldRenderer.CountTextLines(o, layoutTypeface);
            // A negative count means the renderer could not lay out the text, so the count from
            // the newlines is kept.
            if (laidOutLines >= 0)
                lineCount = laidOutLines;
        }

        double lineHeightMm = lineHeight * linePitch;
        double descentMm = descentEm * linePitch;
        double leadingMm = leadingEm * linePitch;
        double lineOffsetMm = TextLayout.GetRunWidth(lineHeightMm, descentMm, leadingMm, linePitch, lineCount, truncate, requestedLinePitchUnits);
        return new LineLayout(lineOffsetMm, TextLayout.GetJustifiedOffset(o.VerticalAlignment, o.Height, lineOffsetMm), lineCount, lineHeightMm, (lineHeight + descentEm + leadingEm) * linePitch);
    }

    public static double[] GetCharacterPositions(ReportObject o, double renderDpi)
    {
        double dpi = renderDpi;
        string text = o.Text ?? StringTable.Text62();
        IReadOnlyList<string> textElements = TextLayoutEngine.TextElements(text);
        string alignment = TextLayout.NormalizeAlignment(o.HorizontalAlignment);
        // Unknown-font text is treated as boxed only when every code point has a glyph.
        var (compressedStarts, textWidth, elementWidths) = MeasureRuns(o.FontFamily, o.FontBold, o.FontSizePt, dpi, textElements, null, alignment, AllGlyphsCovered(o.FontFamily, text));
        if (alignment == StringTable.Text496())
            return compressedStarts.Select(w => w * 25.4 / dpi).ToArray();

        double fontSizeMm = o.FontSizePt * dpi / 72.0;
        double boxWidthMm = o.Width * dpi / 25.4;
        // Fonts that fail the size test, or fixed-pitch fonts, with no linked coverage use
        // em-based alignment rounded up to 1/16 px. Others centre or right-align directly.
        if (!FitsSingleLine(o.FontFamily, o.FontSizePt, dpi) && !HasLinkedCoverage(o.FontFamily, o.FontSizePt, dpi, text))
        {
            double lineStart = TextLayout.GetEmOffsetByAlignment(alignment, boxWidthMm, textWidth, fontSizeMm);
            return elementWidths.Select(w => TextLayout.RoundUpToSixteenth(lineStart + w) * 25.4 / dpi).ToArray();
        }

        double start = alignment == StringTable.Text495()
            ? boxWidthMm - (fontSizeMm / 6.0) - textWidth
            : (boxWidthMm - textWidth) / 2.0;

        // Ceiling(v - 0.5) rounds to nearest with ties going down: 3.5 gives 3 and 3.6 gives 4.
        return elementWidths.Select(w => Math.Ceiling(start + w - 0.5) * 25.4 / dpi).ToArray();
    }

    internal static bool FitsSingleLine(string family, double sizePt, double dpi)
    {
        double fontSizePx = sizePt * dpi / 72.0;
        FontMetrics2? linked = FontMetrics2.FindByFamily(family);
        if (linked is not null)
            return TextLayout.IsWithinHundred(linked.GetLineHeightPixels(fontSizePx)) && !linked.Fixed;
        using SKTypeface typeface = SKTypeface.FromFamilyName(family ?? StringTable.Text62());
        using SKFont font = new(typeface, 1000f, 1f, 0f);
        return TextLayout.IsWithinHundred(TextLayout.RoundedSumScaled(-font.Metrics.Ascent / 1000f, font.Metrics.Descent / 1000f, fontSizePx)) && !typeface.IsFixedPitch;
    }

    internal static (double[] CompressedElementStarts, double TextPitch, double[] ElementWidths) MeasureRuns(string family, bool bold, double sizePt, double dpi, IReadOnlyList<string> textElements, Func<string, double>? nominalPt, string alignment = "Near", bool boxed = false, bool cellWrapped = false, int wrappedLargeIndex = -1)
    {
        return MeasureCore(family, bold, sizePt, dpi, textElements, nominalPt, false, alignment, boxed, cellWrapped, wrappedLargeIndex);
    }

    internal static bool AllGlyphsCovered(string family, string text)
    {
        FontMetrics2? linked = FontMetrics2.FindByFamily(family);
        if (linked is not null)
            return TextLayout.AllCodePointsMatch(text, cp => linked.GetAdvance(cp, false, false) >= 0);
        using SKTypeface typeface = SKTypeface.FromFamilyName(family ?? StringTable.Text62());
        return TextLayout.AllCodePointsMatch(text, typeface.ContainsGlyph);
    }

    public static double[] GetElementWidths(ReportObject o, double renderDpi)
    {
        double dpi = renderDpi;
        IReadOnlyList<string> textElements = TextLayoutEngine.TextElements(o.Text ?? StringTable.Text62());
        (double[] CompressedElementStarts, double TextPitch, double[] ElementWidths) displayLayout = MeasureWithLead(
            o.FontFamily,
            o.FontBold,
            o.FontSizePt,
            dpi,
            textElements,
            null,
            StringTable.Text496());
        return displayLayout.CompressedElementStarts.Select(cp => cp * 25.4 / dpi).ToArray();
    }

    internal static (double[] CompressedElementStarts, double TextPitch, double[] ElementWidths) MeasureWithLead(string family, bool bold, double sizePt, double dpi, IReadOnlyList<string> textElements, Func<string, double>? nominalPt, string alignment = "Near")
    {
        var (_, textPitch, elementWidths) = MeasureCore(family, bold, sizePt, dpi, textElements, nominalPt, true, alignment, false, false, -1);
        // 0.16650390625 is 341/2048 of the font size, added before each start. At 16 px that is
        // about 2.66 px.
        double lead = 0.16650390625 * sizePt * dpi / 72.0;
        return (elementWidths.Select(w => TextLayout.RoundUpToSixteenth(lead + w)).ToArray(), textPitch, elementWidths);
    }

    /// <summary>
    /// Vertical layout: the box height limits each column and the box width limits the column
    /// count. Slots stay null for line breaks and for text that does not fit.
    /// </summary>
    public static (int Line, double Y, double X)?[] GetLineBreakPositions(ReportObject o, double renderDpi)
    {
        string text = o.Text ?? StringTable.Text62();
        double sizePt = o.FontSizePt;
        double pxPerPt = renderDpi / 72.0;
        FontMetrics2? known = FontMetrics2.FindByFamily(o.FontFamily);
        double ascentEm;
        double descentEm;
        double leadingEm;
        if (known is not null)
        {
            ascentEm = known.AscentEm;
            descentEm = known.DescentEm;
            leadingEm = known.LeadingEm;
        }
        else
        {
            using SKTypeface probeTypeface = SKTypeface.FromFamilyName(o.FontFamily);
            using SKFont probeFont = new(probeTypeface, 1000f, 1f, 0f);
            ascentEm = -probeFont.Metrics.Ascent / 1000f;
            descentEm = probeFont.Metrics.Descent / 1000f;
            leadingEm = probeFont.Metrics.Leading / 1000f;
        }

        double linePitchPt = (ascentEm + descentEm + leadingEm) * sizePt;
        Func<string, float> measure = segment =>
        {
            double width = 0;
            foreach (string element in Helpers.SplitTextElements(segment))
            {
                int codePoint = Helpers.FirstCodePoint(element);
                // Unknown fonts count every element as a full em. Symbols use the horizontal
                // advance; all others use the vertical advance.
                int advance = known is null
                    ? 2048
                    : TextLayout.IsSymbolCodePoint(codePoint)
                        ? known.GetAdvance(codePoint, o.FontBold, false)
                        : known.GetVerticalAdvance(codePoint, o.FontBold);
                if (advance < 0)
                {
                    long? linkedAdvance = known?.GetLinkedAdvance(codePoint, !TextLayout.IsSymbolCodePoint(codePoint));
                    if (linkedAdvance is long linkedUnits && linkedUnits >= 0)
                    {
                        width += linkedUnits * sizePt / 2048.0;
                        continue;
                    }
                }
                if (advance < 0)
                    advance = 2048;
                // Primary and missing advances get the same 3 percent padding used in MeasureCore;
                // linked advances above do not.
                width += (advance + (advance * 3 + 50) / 100) * sizePt / 2048.0;
            }
            return (float)width;
        };

        double boxWidthPt = o.Width * 72.0 / 25.4;
        double boxHeightPt = o.Height * 72.0 / 25.4;
        List<List<string>> lines = SkiaFieldRenderer.SplitParagraphs(text, measure, (float)(boxHeightPt - sizePt / 3.0));
        // Columns are counted after a quarter-pitch margin, with 1e-06 absorbing rounding error;
        // there is always one more than the full pitches that fit, and the count never goes below
        // zero.
        int maxLines = Math.Max(0, (int)Math.Floor((boxWidthPt - linePitchPt / 4.0) / linePitchPt + 1e-06) + 1);
        if (maxLines < lines.Count)
            lines = lines.Take(maxLines).ToList();

        var positions = new (int Line, double Y, double X)?[text.Length];
        string alignment = TextLayout.NormalizeAlignment(o.HorizontalAlignment);
        double firstLinePt = TextLayout.GetAlignedStartWithCount(o.VerticalAlignment, 0.0, boxWidthPt, linePitchPt, sizePt, lines.Count);
        int textIndex = 0;
        for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
        {
            List<string> elements = lines[lineIndex].SelectMany(SplitIntoElements).ToList();
            if (elements.Count == 0)
            {
                // Empty lines consume only line-break characters, so the text index stays lined up
                // with the following lines.
                while (textIndex < text.Length && IsLineBreakAt(textIndex))
                    textIndex++;
                continue;
            }

            var (_, textPitch, elementWidths) = MeasureWithLead(o.FontFamily, o.FontBold, sizePt, renderDpi, elements, null, alignment);
            // Vertical alignment runs along the box height, which becomes the line length in
            // pixels.
            double lineStart = TextLayout.GetEmOffsetByAlignment(alignment, boxHeightPt * pxPerPt, textPitch, sizePt * pxPerPt);
            double lineOffsetMm = (firstLinePt + lineIndex * linePitchPt) * 25.4 / 72.0;
            for (int elementIndex = 0; elementIndex < elements.Count; elementIndex++)
            {
                while (textIndex < text.Length && IsLineBreakAt(textIndex))
                    textIndex++;
                if (textIndex >= text.Length)
                    break;

                double x = TextLayout.RoundUpToSixteenth(lineStart + elementWidths[elementIndex]);
                positions[textIndex] = (lineIndex, lineOffsetMm, x * 25.4 / renderDpi);
                // The index moves by the element's UTF-16 length, so only the first unit of each
                // element gets a position.
                textIndex += elements[elementIndex].Length;
            }
        }

        return positions;

        bool IsLineBreakAt(int index) => text[index] == '\r' || text[index] == '\n';
    }

    internal static bool IsSingleGlyph(string text)
    {
        return text.Length == 1 && TextLayout.IsSymbolCodePoint(text[0]);
    }

    /// <summary>
    /// Shared width engine for horizontal and vertical ("display") measurement. Advances are in
    /// 2048-unit em space, so units * sizePx / 2048 gives pixels; at 12 pt and 96 dpi, sizePx is 16
    /// and a 1024-unit advance is 8 px.
    /// </summary>
    private static (double[] CompressedElementStarts, double TextPitch, double[] ElementWidths) MeasureCore(string family, bool bold, double sizePt, double dpi, IReadOnlyList<string> textElements, Func<string, double>? nominalPt, bool display, string alignment = "Near", bool boxed = false, bool cellWrapped = false, int wrappedLargeIndex = -1)
    {
        bool cellWrappedLine = cellWrapped && !display;
        double sizePx = sizePt * dpi / 72.0;
        FontMetrics2? primary = FontMetrics2.FindByFamily(family);
        int graphemeCount = textElements.Count;
        int[] codePoints = new int[graphemeCount];
        double[] emptyWidthPt = new double[graphemeCount];
        int[] compressedWidthUnits = new int[graphemeCount];
        (FontMetrics2 Font, double SizePx)? linked = primary?.Linked;
        double fallbackPx = linked.HasValue
            ? sizePx * linked.Value.SizePx
            : 0;
        bool[] linkedFont = new bool[graphemeCount];
        bool[] syntheticOrMissingPrimary = new bool[graphemeCount];
        bool hasFallback = false;
        double fallbackAdvance = 0;
        SKTypeface? synthetic = null;
        SKFont? syntheticFont = null;

        try
        {
            for (int i = 0; i < graphemeCount; i++)
            {
                string element = textElements[i];
                codePoints[i] = Helpers.FirstCodePoint(element);
                // -1 marks an element not fully measured from the primary metrics; it then falls
                // through to Skia measurement below.
                long unitCompressedWidth = -1;
                int unitFallbackWidth = 0;
                double unitExtraWidthPt = 0;
                bool isSingleCodePoint = !display && element.Length == 1;
                // With no known primary font, only code points 11, 13 and 0x85 keep the
                // single-code-point punctuation path; all others go to Skia.
                if (isSingleCodePoint && primary is null && codePoints[i] is not (11 or 13 or 0x85))
                    isSingleCodePoint = false;
                if (isSingleCodePoint)
                {
                    double? fullWidth = PunctuationGlyphs.GetAdvanceWidth(primary, codePoints[i], bold);
                    if (fullWidth is double fullWidthUnits)
                    {
                        int codePoint = codePoints[i];
                        emptyWidthPt[i] = fullWidthUnits * sizePx / 2048.0;
                        if (PunctuationGlyphs.IsIgnorable(primary, codePoint))
                        {
                            // Ignorable glyphs add no pixel advance but are still flagged so
                            // kerning and run splitting treat them as separate from the primary
                            // font.
                            compressedWidthUnits[i] = 0;
                            syntheticOrMissingPrimary[i] = true;
                        }
                        else if (PunctuationGlyphs.IsLineSeparatorGlyph(primary, codePoint))
                        {
                            // The null-forgiving operator assumes this family is always registered
                            // in FontMetrics2; a missing entry throws here.
                            FontMetrics2 fallback = FontMetrics2.FindByFamily(StringTable.Text511())!;
                            double halfAdvancePx = sizePx * PunctuationGlyphs.GetVerticalScale(primary);
                            compressedWidthUnits[i] = fallback.ComputeHintedAdvance(codePoint, halfAdvancePx, false, false);
                            linkedFont[i] = true;
                            hasFallback = true;
                            // Only the last line-separator size is kept; it is used after the loop
                            // to decide whether the fallback font counts as small.
                            fallbackAdvance = halfAdvancePx;
                        }
                        else
                        {
                            compressedWidthUnits[i] = primary!.ComputeHintedAdvance(codePoint, sizePx, bold, false);
                            syntheticOrMissingPrimary[i] = true;
                        }
                        continue;
                    }
                }
                if (primary is not null)
                {
                    unitCompressedWidth = 0;
                    bool allGlyphsResolved = true;
                    foreach (string codePointText in Helpers.SplitTextElements(element))
                    {
                        int codePoint = Helpers.FirstCodePoint(codePointText);
                        bool uprightCodePoint = display && !TextLayout.IsSymbolCodePoint(codePoint);
                        int primaryWidth = uprightCodePoint
                            ? primary.GetVerticalAdvance(codePoint, bold)
                            : primary.GetAdvance(codePoint, bold, cellWrappedLine);
                        // Unmapped primary glyphs are measured with FontMetrics and do not abort
                        // the element, unlike glyphs missing from both primary and linked fonts.
                        if (primaryWidth < 0 && !uprightCodePoint && primary.IsUnmappedGlyph(codePoint))
                        {
                            syntheticOrMissingPrimary[i] = true;
                            unitExtraWidthPt += FontMetrics.GetAdvance(codePoint, bold) * sizePx / 2048.0;
                            unitFallbackWidth += FontMetrics.GetScaledSize(codePoint, bold, sizePx);
                            continue;
                        }
                        if (primaryWidth < 0)
                        {
                            int fallback = linked.HasValue
                                ? uprightCodePoint
                                    ? linked.Value.Font.GetVerticalAdvance(codePoint, false)
                                    : linked.Value.Font.GetAdvance(codePoint, false, false)
                                : -1;
                            if (fallback < 0)
                            {
                                // One glyph missing from both fonts discards the whole element, so
                                // a grapheme is never measured half from metrics and half from
                                // Skia.
                                allGlyphsResolved = false;
                                break;
                            }

                            linkedFont[i] = true;
                            // (w*3+50)/100 adds 3 percent of the advance, rounded to nearest with
                            // integer division. For w = 1000 it adds 30 (3050/100), giving 1030
                            // units.
                            unitExtraWidthPt += (fallback + (fallback * 3 + 50) / 100) * fallbackPx / 2048.0;
                            unitFallbackWidth += uprightCodePoint
                                ? linked!.Value.Font.GetAdvanceInPixels(codePoint, fallbackPx, false)
                                : linked!.Value.Font.ComputeHintedAdvance(codePoint, fallbackPx, false, false);
                            // Synthetic bold on the linked font widens non-whitespace glyphs by
                            // its bold units and by one whole pixel in the hinted width.
                            if (bold && !display && linked.Value.Font.ShouldApplySyntheticBold(true) && !FontMetrics2.IsWhiteSpaceCodePoint(codePoint))
                            {
                                unitExtraWidthPt += linked.Value.Font.SyntheticBoldUnits * sizePx / 2048.0;
                                unitFallbackWidth++;
                            }
                            continue;
                        }

                        // Display widths get the 3 percent padding and synthetic bold inline;
                        // horizontal widths take bold from AddSyntheticBoldAdvance without padding
                        // here.
                        unitCompressedWidth += display
                            ? primaryWidth + (primaryWidth * 3 + 50) / 100 + (bold && !primary.HasBoldFace ? primary.SyntheticBoldUnits : 0)
                            : primary.AddSyntheticBoldAdvance(codePoint, (long)primaryWidth, bold);
                        unitFallbackWidth += uprightCodePoint
                            ? primary.GetAdvanceInPixels(codePoint, sizePx, bold)
                            : display
                                ? primary.ComputeHintedAdvance(codePoint, sizePx, bold, false)
                                : primary.GetHintedAdvance(codePoint, sizePx, bold, cellWrappedLine);
                    }

                    if (!allGlyphsResolved)
                    {
                        // The flags are reset so an element that ends up measured by Skia is not
                        // split off as linked or missing-primary text.
                        unitCompressedWidth = -1;
                        linkedFont[i] = false;
                        syntheticOrMissingPrimary[i] = false;
                    }
                }

                if (unitCompressedWidth >= 0)
                {
                    // emptyWidthPt holds the unhinted fractional width in pixels despite its name;
                    // compressedWidthUnits holds the hinted whole-pixel width.
                    emptyWidthPt[i] = unitCompressedWidth * sizePx / 2048.0 + unitExtraWidthPt;
                    compressedWidthUnits[i] = unitFallbackWidth;
                    continue;
                }

                if (nominalPt is not null)
                    emptyWidthPt[i] = nominalPt(element) * dpi / 72.0;

                // The Skia typeface and font are created lazily, once per call, and disposed in
                // finally even if measurement throws.
                synthetic ??= SKTypeface.FromFamilyName(family ?? StringTable.Text62(), bold ? SKFontStyle.Bold : SKFontStyle.Normal);
                // 2048 px size with no hinting and linear metrics makes glyph widths equal to font
                // units on the same 2048 scale as the tables.
                syntheticFont ??= new SKFont(synthetic, 2048f, 1f, 0f)
                {
                    Hinting = SKFontHinting.None,
                    LinearMetrics = true,
                };
                ushort[] glyphs = syntheticFont.GetGlyphs(element);
                // An element with no glyphs is given a full em (2048 units) as a width.
                float compressedWidth = glyphs.Length == 0 ? 2048 : syntheticFont.GetGlyphWidths(glyphs).Sum();
                if (nominalPt is null)
                {
                    long roundedWidth = (long)Math.Round((double)compressedWidth);
                    emptyWidthPt[i] = (roundedWidth + (roundedWidth * 3 + 50) / 100) * sizePx / 2048.0;
                }
                // The hinted width scales by the font size rounded to whole pixels, so 15.6 px
                // text is hinted as if it were 16 px.
                compressedWidthUnits[i] = (int)Math.Floor(compressedWidth * Math.Floor(sizePx + 0.5) / 2048.0 + 0.5);
            }
        }
        finally
        {
            syntheticFont?.Dispose();
            synthetic?.Dispose();
        }

        bool hasLinkedText = linkedFont.Any(flag => flag);
        bool hasMissingPrimary = syntheticOrMissingPrimary.Any(flag => flag);
        // Runs split by script or character class, then at linked-font changes, then at
        // missing-primary changes, so no run mixes fonts.
        IReadOnlyList<(int Start, int End)> runs = TextLayout.SplitRunsByNullableFlag(
            codePoints,
            TextLayout.SplitRunsByFlag(codePoints, display ? TextLayout.SplitIntoCharacterClassRuns(codePoints) : TextLayout.SplitIntoScriptRuns(codePoints), linkedFont),
            syntheticOrMissingPrimary);
        long[]? fontUnitCompressedWidths = null;
        int changedFontUnitsPerEm = 2048;
        // The exact font-unit path runs only for boxed horizontal text fully covered by the
        // primary font; any linked or missing glyph disables it.
        if (boxed && !display && graphemeCount > 0 && !hasLinkedText && !hasMissingPrimary)
        {
            int primaryBoxedDescent = primary?.GetLineHeightPixels(sizePx) ?? 0;
            bool primaryFixed = primary?.Fixed ?? false;
            if (primary is null)
            {
                using SKTypeface line = SKTypeface.FromFamilyName(family ?? StringTable.Text62());
                using SKFont metricsFont = new(line, 1000f, 1f, 0f);
                primaryBoxedDescent = TextLayout.RoundedSumScaled(-metricsFont.Metrics.Ascent / 1000f, metricsFont.Metrics.Descent / 1000f, sizePx);
                primaryFixed = line.IsFixedPitch;
            }

            // Boxed text gets exact font units only for proportional fonts that IsWithinHundred
            // accepts at this size; fixed-pitch fonts keep pixel widths.
            if (TextLayout.IsWithinHundred(primaryBoxedDescent) && !primaryFixed)
            {
                fontUnitCompressedWidths = new long[graphemeCount];
                changedFontUnitsPerEm = primary?.UnitsPerEm ?? 2048;
                for (int i = 0; i < graphemeCount; i++)
                {
                    long compressedWidth = -1;
                    if (primary is not null)
                    {
                        compressedWidth = 0;
                        foreach (string codePointText in Helpers.SplitTextElements(textElements[i]))
                        {
                            int codePoint = Helpers.FirstCodePoint(codePointText);
                            int primaryWidth = primary.GetAdvance(codePoint, bold, cellWrappedLine);
                            if (primaryWidth < 0)
                            {
                                compressedWidth = -1;
                                break;
                            }
                            // Widths are rescaled from 2048 units to the font's own units per em,
                            // rounding each part half up. At 1000 units per em, 1024 becomes 500.
                            long advanceUnits = (long)Math.Floor(primaryWidth * changedFontUnitsPerEm / 2048.0 + 0.5)
                                + (long)Math.Floor(primary.GetSyntheticBoldLeadAdvance(codePoint, bold) * changedFontUnitsPerEm / 2048.0 + 0.5);
                            long boldExtra = (long)Math.Floor(primary.GetSyntheticBoldTrailAdvance(codePoint, bold) * changedFontUnitsPerEm / 2048.0 + 0.5);
                            compressedWidth += advanceUnits + (advanceUnits * 3 + 50) / 100 + boldExtra;
                        }
                    }

                    fontUnitCompressedWidths[i] = compressedWidth >= 0
                        ? compressedWidth
                        : (long)Math.Floor(emptyWidthPt[i] * changedFontUnitsPerEm / sizePx + 0.5);
                }
            }
        }

        // Kerning is applied here only when exact font units are not used, and only between
        // neighbours within the same run.
        if (primary is not null && graphemeCount > 1 && fontUnitCompressedWidths is null)
        {
            // This is sizePx rounded to nearest with ties going down: 16.5 gives 16 and 16.6 gives
            // 17.
            int cellPitch = (int)Math.Ceiling(sizePx - 0.5 - 0.0001);
            foreach ((int Start, int End) run in runs)
            {
                for (int i = run.Start; i + 1 < run.End; i++)
                {
                    // In vertical layout only pairs of sideways symbol glyphs kern; upright glyphs
                    // never do.
                    if (display && !(TextLayout.IsSymbolCodePoint(codePoints[i]) && TextLayout.IsSymbolCodePoint(codePoints[i + 1])))
                        continue;
                    if (linkedFont[i] || linkedFont[i + 1] || syntheticOrMissingPrimary[i] || syntheticOrMissingPrimary[i + 1])
                        continue;
                    // No kern is applied before the element at wrappedLargeIndex, so the
                    // line-break point adds no kern. Index 0 is never checked.
                    if (wrappedLargeIndex > 0 && i + 1 == wrappedLargeIndex)
                        continue;

                    int kern = primary.GetStyledKern(codePoints[i], codePoints[i + 1], bold, cellWrappedLine);
                    if (kern == 0)
                        continue;

                    // The kern is added to the left element of the pair, with the same 3 percent
                    // padding as advances.
                    emptyWidthPt[i] += (kern + (int)Math.Floor((kern * 3 + 50) / 100.0)) * sizePx / 2048.0;
                    compressedWidthUnits[i] += (int)Math.Floor(kern * cellPitch / 2048.0 + 0.5);
                }
            }
        }
        int primaryAscentDescent = primary?.GetLineHeightPixels(sizePx) ?? 0;
        bool fixedDensity = primary?.Fixed ?? false;
        int primaryLinePitch = primary?.GetBoundingBoxAdvance(sizePx) ?? 0;
        if (primary is null)
        {
            using SKTypeface line = SKTypeface.FromFamilyName(family ?? StringTable.Text62());
            using SKFont metricsFont = new(line, 1000f, 1f, 0f);
            primaryAscentDescent = TextLayout.RoundedSumScaled(-metricsFont.Metrics.Ascent / 1000f, metricsFont.Metrics.Descent / 1000f, sizePx);
            fixedDensity = line.IsFixedPitch;
            primaryLinePitch = TextLayout.GetSideBearingSum(metricsFont.Metrics.XMin / 1000f, metricsFont.Metrics.XMax / 1000f, sizePx);
        }

        bool baseSmall = TextLayout.IsWithinHundred(primaryAscentDescent) && !fixedDensity;
        bool linkSmall = hasLinkedText
            && linked.HasValue
            && TextLayout.IsWithinHundred(linked.Value.Font.GetLineHeightPixels(fallbackPx)) && !linked.Value.Font.Fixed;
        // If every linked element is a line separator (0x2028), the smallness test uses the
        // separator's fallback font instead of the linked font.
        if (hasFallback && !Enumerable.Range(0, graphemeCount).Any(i => linkedFont[i] && codePoints[i] != 0x2028))
        {
            FontMetrics2? fallback = FontMetrics2.FindByFamily(StringTable.Text511());
            linkSmall = fallback is not null && TextLayout.IsWithinHundred(fallback.GetLineHeightPixels(fallbackAdvance));
        }
        bool advanceSmall = baseSmall || linkSmall;
        // largeRun is set only when primary and linked text differ in size class; it marks
        // elements whose font is not small.
        Func<int, bool>? largeRun = hasLinkedText && baseSmall != linkSmall ? i => linkedFont[i] ? !linkSmall : !baseSmall : null;
        if (!display)
            return TextLayout.LayoutGlyphs(codePoints, emptyWidthPt, compressedWidthUnits, sizePx, advanceSmall, hasLinkedText || hasMissingPrimary ? runs : null, largeRun, alignment, fontUnitCompressedWidths, changedFontUnitsPerEm);

        bool sidewaysCompressionIsSafe = TextLayout.IsAboveHundred(primaryLinePitch);
        Func<int, bool>? sidewaysRun = sidewaysCompressionIsSafe ? i =>
            TextLayout.IsSymbolCodePoint(codePoints[i]) && !linkedFont[i] : null;
        return TextLayout.LayoutGlyphs(codePoints, emptyWidthPt, compressedWidthUnits, sizePx, advanceSmall, runs, sidewaysRun is null && largeRun is null ? null : i => (sidewaysRun?.Invoke(i) ?? false) || (largeRun?.Invoke(i) ?? false), alignment, null, 2048);
    }

    internal static bool HasLinkedCoverage(string family, double sizePt, double dpi, string text)
    {
        FontMetrics2? primary = FontMetrics2.FindByFamily(family);
        (FontMetrics2 Font, double SizePx)? linked = primary?.Linked;
        if (linked is null)
            return false;
        double fallbackPx = sizePt * dpi / 72.0 * linked.Value.SizePx;
        if (!TextLayout.IsWithinHundred(linked.Value.Font.GetLineHeightPixels(fallbackPx)) || linked.Value.Font.Fixed)
            return false;
        foreach (string element in Helpers.SplitTextElements(text))
        {
            int codePoint = Helpers.FirstCodePoint(element);
            if (codePoint >= 32 && primary!.GetAdvance(codePoint, false, false) < 0
                && !primary.IsUnmappedGlyph(codePoint) && linked.Value.Font.GetAdvance(codePoint, false, false) >= 0)
                return true;
        }
        return false;
    }

    public static IReadOnlyList<StrokeRect> GetStrokeRects(ReportObject o)
    {
        return LineGeometry.StrokeOffsets(o)
            .Select(offset => new StrokeRect(
                o.X + offset.Item1,
                o.Y + offset.Item2,
                o.X + o.Width + offset.Item1,
                o.Y + o.Height + offset.Item2,
                o.StrokeWidth))
            .ToArray();
    }

    private static IEnumerable<string> SplitIntoElements(string segment)
    {
        // Segments made up only of symbols are split into single characters so each can be placed
        // sideways; an empty segment stays one element.
        if (segment.Length <= 0 || !segment.All(c => TextLayout.IsSymbolCodePoint(c)))
            return new[] { segment };
        return segment.Select(c => c.ToString());
    }
}
