/*
 * Turns code points and per-glyph advances into line layout: it sorts code points into script
 * kinds, groups them into half-open runs, can split runs further by caller flags or by symbol
 * class, and LayoutGlyphs converts advances into rounded draw positions, ink offsets and a
 * line-end ink value. When justifying, LayoutGlyphs takes runs from SplitIntoScriptRuns or from
 * the caller, and hands the final run to DistributeAdvanceUnits or DistributeSpacingUnits to
 * spread leftover width over spaces and glyph gaps. Alignment helpers compare strings against
 * StringTable values and return start offsets. No mutable state is shared; the two code-point sets
 * are built once when the type initializes.
 */
using System.Globalization;
using App.Text;

namespace ReportImages;

static class TextLayout
{
    /// <summary>物理印刷解像度 (決定値)。</summary>
    public const double PrintDpi = 600;

    /// <summary>
    /// Added before Math.Floor(fontSize + ...) so that a size meant to be whole but stored slightly
    /// low, such as 11.99999999, still floors to 12 rather than 11.
    /// </summary>
    internal const double EmFloorSlack = 0.0001;

    /// <summary>
    /// An em fraction multiplied by fontSize; it is the lead offset added to ink positions on the
    /// unjustified path of LayoutGlyphs, and the default result of GetEmOffsetByAlignment.
    /// </summary>
    internal const double LeadEm = 0.16650390625;

    /// <summary>
    /// Parsed from space-separated hexadecimal tokens; any token Convert.ToInt32 cannot read as
    /// base 16 throws, which makes type initialization fail for the whole class.
    /// </summary>
    internal static readonly HashSet<int> KinsokuStart =
        new HashSet<int>(StringTable.Text497().Split(' ').Select(value => Convert.ToInt32(value, 16)));

    internal static readonly HashSet<int> KinsokuEnd =
        new HashSet<int>(StringTable.Text498().Split(' ').Select(value => Convert.ToInt32(value, 16)));

    /// <summary>
    /// Weak, Space and IdeographicSpace never open a classified run in SplitIntoScriptRuns; they
    /// extend the run before them.
    /// </summary>
    internal enum ScriptKind
    {
        Han,
        Hiragana,
        Katakana,
        WideLetter,
        Latin,
        Weak,
        Space,
        IdeographicSpace,
    }

    /// <summary>
    /// Used by GetRunWidth to gate the single-glyph case; 100 itself and every negative value pass.
    /// </summary>
    public static bool IsWithinHundred(int value) => value <= 100;

    /// <summary>
    /// Each term is rounded half up on its own before adding, so 0.3 and 0.3 at scale 5 give 2 + 2
    /// = 4, not the 3 that rounding the sum would give.
    /// </summary>
    public static int RoundedSumScaled(double first, double second, double scale)
        => (int)Math.Floor(first * scale + 0.5) + (int)Math.Floor(second * scale + 0.5);

    /// <summary>
    /// Returns 0 for a zero or negative count. One glyph flagged singleGlyph with weight at most
    /// 100 skips letterSpacing; otherwise every glyph adds advance, extra and letterSpacing.
    /// padding / 8 is added in both cases. Example: advance 10, extra 1, spacing 2, padding 16,
    /// count 3 gives 13 * 3 + 2 = 41; the single-glyph case gives 11 + 2 = 13.
    /// </summary>
    public static double GetRunWidth(
        double advance,
        double extra,
        double letterSpacing,
        double padding,
        int count,
        bool singleGlyph,
        int weight)
    {
        if (count <= 0)
        {
            return 0;
        }

        return (count == 1 && singleGlyph && IsWithinHundred(weight)
            ? advance + extra
            : (advance + extra + letterSpacing) * count) + padding / 8;
    }

    /// <summary>
    /// Either of the two StringTable values compared first yields half the leftover, the third
    /// yields all of it, and any other string yields 0. Example: available 100, used 60 gives 20 or
    /// 40; the result is negative whenever used exceeds available.
    /// </summary>
    public static double GetJustifiedOffset(string alignment, double available, double used)
    {
        if (alignment == StringTable.Text65() || alignment == StringTable.Text64())
        {
            return (available - used) / 2;
        }

        if (alignment == StringTable.Text76())
        {
            return available - used;
        }

        return 0;
    }

    /// <summary>
    /// Tests run in order, so space checks win over everything and every value from 0x20000 up
    /// returns Han. Because of that, ConvertFromUtf32 is reached only for 0x10000 to 0x1FFFF and
    /// never sees an out-of-range value. Whatever no range claims falls to char.IsLetter: letters
    /// become Latin, and digits, punctuation and symbols become Weak.
    /// </summary>
    internal static ScriptKind ClassifyCodePoint(int codePoint)
    {
        if (codePoint == 0x0020)
        {
            return ScriptKind.Space;
        }

        if (codePoint == 0x3000)
        {
            return ScriptKind.IdeographicSpace;
        }

        if ((codePoint >= 0x3400 && codePoint <= 0x4DBF)
            || (codePoint >= 0x4E00 && codePoint <= 0x9FFF)
            || (codePoint >= 0xF900 && codePoint <= 0xFAFF)
            || codePoint >= 0x20000)
        {
            return ScriptKind.Han;
        }

        if (codePoint >= 0x3041 && codePoint <= 0x309F)
        {
            return ScriptKind.Hiragana;
        }

        // 0x30FB is carved out of the range, so it falls through to the IsLetter test, which is
        // false for it, and it ends as Weak.
        if ((codePoint >= 0x30A0 && codePoint <= 0x30FF && codePoint != 0x30FB)
            || (codePoint >= 0xFF66 && codePoint <= 0xFF9F)
            || (codePoint >= 0x31F0 && codePoint <= 0x31FF))
        {
            return ScriptKind.Katakana;
        }

        if ((codePoint >= 0x3005 && codePoint <= 0x3006)
            || (codePoint >= 0xFF21 && codePoint <= 0xFF3A)
            || (codePoint >= 0xFF41 && codePoint <= 0xFF5A)
            || (codePoint >= 0x3200 && codePoint <= 0x33FF))
        {
            return ScriptKind.WideLetter;
        }

        if ((codePoint >= 0x2160 && codePoint <= 0x217F)
            || (codePoint >= 0xFF10 && codePoint <= 0xFF19)
            || (codePoint >= 0x2460 && codePoint <= 0x24FF))
        {
            return ScriptKind.Latin;
        }

        // && binds tighter than ||, so this is two separate tests: one for single UTF-16 units and
        // one for supplementary code points.
        if (codePoint <= 0xFFFF && char.IsLetter((char)codePoint)
            || codePoint > 0xFFFF && char.IsLetter(char.ConvertFromUtf32(codePoint), 0))
        {
            return ScriptKind.Latin;
        }

        return ScriptKind.Weak;
    }

    /// <summary>
    /// Returns contiguous half-open ranges that together cover every index; empty input gives an
    /// empty list. Weak characters and spaces join the previous run, or open a run with no class at
    /// the line start. A Latin character may absorb that class-less run, and otherwise a change of
    /// class opens a new run. Example: "A B漢" becomes (0,3) and (3,4). "1a" merges into (0,2), but
    /// "1漢" stays (0,1) and (1,2).
    /// </summary>
    internal static List<(int Start, int End)> SplitIntoScriptRuns(IReadOnlyList<int> codePoints)
    {
        var runs = new List<(int Start, int End, ScriptKind? Class, bool Ideographic)>();
        for (int i = 0; i < codePoints.Count; i++)
        {
            var lineClass = ClassifyCodePoint(codePoints[i]);
            if (lineClass is ScriptKind.Weak or ScriptKind.Space or ScriptKind.IdeographicSpace)
            {
                if (runs.Count == 0)
                {
                    runs.Add((i, i + 1, null, false));
                }
                else
                {
                    runs[^1] = (runs[^1].Start, i + 1, runs[^1].Class, runs[^1].Ideographic);
                }

                // After an ideographic space the run is marked, and the next classified character
                // always starts a new run, even if it has the same class.
                if (lineClass == ScriptKind.IdeographicSpace)
                {
                    runs[^1] = (runs[^1].Start, runs[^1].End, runs[^1].Class, true);
                }

                continue;
            }

            // The default value is read only when the list is empty, and the runs.Count > 0 guard
            // keeps it from being used.
            var last = runs.Count > 0 ? runs[^1] : default;
            if (runs.Count > 0 && !last.Ideographic
                && (last.Class == lineClass
                    || (lineClass == ScriptKind.Latin && last.Class is null)))
            {
                runs[^1] = (last.Start, i + 1, lineClass, false);
            }
            else
            {
                runs.Add((i, i + 1, lineClass, false));
            }
        }

        return runs.Select(run => (run.Start, run.End)).ToList();
    }

    /// <summary>
    /// Returns the very list it was given when no flag is true. Otherwise each run is cut wherever
    /// the flag differs between neighbours, unless either neighbour is an ASCII space. The flags
    /// are indexed by code point and must cover every run end. Example: "ab c" with flags F,F,T,T
    /// has its change at index 2, which is the space, so nothing is cut.
    /// </summary>
    internal static IReadOnlyList<(int Start, int End)> SplitRunsByFlag(
        IReadOnlyList<int> codePoints,
        IReadOnlyList<(int Start, int End)> runs,
        IReadOnlyList<bool> ideographic)
    {
        if (!ideographic.Any(value => value))
        {
            return runs;
        }

        var broken = new List<(int Start, int End)>();
        foreach (var (start, end) in runs)
        {
            int runStart = start;
            for (int i = start + 1; i < end; i++)
            {
                if (ideographic[i] != ideographic[i - 1]
                    && codePoints[i] != 0x0020
                    && codePoints[i - 1] != 0x0020)
                {
                    broken.Add((runStart, i));
                    runStart = i;
                }
            }

            broken.Add((runStart, end));
        }

        return broken;
    }

    /// <summary>
    /// Spaces are skipped entirely: the first non-space sets the current flag, and a later
    /// non-space with a different flag starts a new piece at its own index. Spaces in between
    /// therefore stay with the earlier piece. Example: "a  b" with flags F,?,?,T gives (0,3) and
    /// (3,4). A run of only spaces stays whole, and the input list is returned unchanged when no
    /// flag is true.
    /// </summary>
    internal static IReadOnlyList<(int Start, int End)> SplitRunsByNullableFlag(
        IReadOnlyList<int> codePoints,
        IReadOnlyList<(int Start, int End)> runs,
        IReadOnlyList<bool> justifyEligible)
    {
        if (!justifyEligible.Any(value => value))
        {
            return runs;
        }

        var broken = new List<(int Start, int End)>();
        foreach (var (start, end) in runs)
        {
            int runStart = start;
            bool? current = null;
            for (int i = start; i < end; i++)
            {
                if (codePoints[i] == 0x0020)
                {
                    continue;
                }

                if (current is null)
                {
                    current = justifyEligible[i];
                }
                else if (justifyEligible[i] != current.Value)
                {
                    broken.Add((runStart, i));
                    runStart = i;
                    current = justifyEligible[i];
                }
            }

            broken.Add((runStart, end));
        }

        return broken;
    }

    /// <summary>
    /// advances, pixelAdvances and, when given, simpleAdvanceUnits must each hold at least one
    /// entry per code point. The result is the rounded draw x of each glyph, the line-end ink
    /// value, and each glyph's ink offset from the pen origin. Draw values keep the fontSize / 6
    /// pen offset, while ink values have it removed.
    /// </summary>
    internal static (double[] DrawStarts, double Ink, double[] InkStarts) LayoutGlyphs(
        IReadOnlyList<int> codePoints,
        IReadOnlyList<double> advances,
        IReadOnlyList<int> pixelAdvances,
        double fontSize,
        bool justify,
        IReadOnlyList<(int Start, int End)>? runsOverride = null,
        Func<int, bool>? nominalRun = null,
        string justifyWidthMode = "Near",
        IReadOnlyList<long>? simpleAdvanceUnits = null,
        int unitsPerEm = 2048)
    {
        int n = codePoints.Count;
        // Example: fontSize 12 gives carry 2; advances 5 and 7 give starts 2, 7, 14, ink 0 and 5,
        // and an unjustified Ink of 12.
        double carry = fontSize / 6;
        var starts = new double[n + 1];
        starts[0] = carry;
        for (int i = 0; i < n; i++)
        {
            starts[i + 1] = starts[i] + advances[i];
        }

        var draw = new double[n];
        var ink = new double[n];
        // Example for fontSize 12: LeadEm * 12 is about 1.998, and RoundUpToSixteenth snaps it to
        // 2, so the glyph with ink 5 draws at 7.
        if (!justify || n == 0)
        {
            for (int i = 0; i < n; i++)
            {
                ink[i] = starts[i] - carry;
                draw[i] = RoundUpToSixteenth(LeadEm * fontSize + ink[i]);
            }

            return (draw, starts[n] - carry, ink);
        }

        // Trailing ASCII spaces are excluded, so "ab  " gives visibleEnd 2; they still receive
        // positions but do not count as visible.
        int visibleEnd = n;
        while (visibleEnd > 0 && codePoints[visibleEnd - 1] == 0x0020)
        {
            visibleEnd--;
        }

        var runs = runsOverride ?? SplitIntoScriptRuns(codePoints);
        double endInk = 0;
        int visibleRunCount = runs.Count(run => run.Start < visibleEnd);
        // The Text495 mode pins the final run to index 0. The Text64 mode uses 0 only when exactly
        // one run is visible, and -1 matches no run otherwise. Every other mode string, including
        // the default, uses the last visible run, or 0 when none is visible.
        int finalRunIndex;
        if (justifyWidthMode == StringTable.Text495())
        {
            finalRunIndex = 0;
        }
        else if (justifyWidthMode == StringTable.Text64())
        {
            finalRunIndex = visibleRunCount == 1 ? 0 : -1;
        }
        else
        {
            finalRunIndex = Math.Max(0, visibleRunCount - 1);
        }

        for (int ri = 0; ri < runs.Count; ri++)
        {
            var run = runs[ri];
            int start = run.Start;
            int end = run.End;
            // The Text496 mode also treats the last run, or any run followed only by
            // trailing-space runs, as final.
            bool isFinalRun = ri == finalRunIndex
                || (justifyWidthMode == StringTable.Text496()
                    && (ri == runs.Count - 1 || runs[ri + 1].Start >= visibleEnd));
            // With design-unit advances, leading spaces inside the visible part are placed at
            // their nominal positions and dropped from the run, so nominalRun and the distribution
            // helpers start at the first non-space glyph.
            if (simpleAdvanceUnits != null)
            {
                while (start < end && start < visibleEnd && codePoints[start] == 0x0020)
                {
                    draw[start] = RoundHalfDown(starts[start]);
                    ink[start] = starts[start] - carry;
                    start++;
                }
            }

            // Runs the callback reports as nominal keep their unjustified positions. endInk is 0
            // while unset, so only the first qualifying final run records it.
            if (nominalRun?.Invoke(start) == true)
            {
                for (int j = start; j < end; j++)
                {
                    draw[j] = RoundHalfDown(starts[j]);
                    ink[j] = starts[j] - carry;
                }

                if (isFinalRun && endInk == 0)
                {
                    endInk = starts[Math.Max(start, visibleEnd)] - carry;
                }

                continue;
            }

            // Extra whole pixels added after each index. They stay zero unless this is a non-final
            // run with positive slack.
            var interCarry = new int[n];
            if (!isFinalRun)
            {
                int gapEnd = end;
                while (gapEnd > start + 1 && codePoints[gapEnd - 1] == 0x0020)
                {
                    gapEnd--;
                }

                double glyphs = 0;
                for (int j = start; j < gapEnd; j++)
                {
                    glyphs += pixelAdvances[j];
                }

                // The gap between the fractional span and the integer pixel sum is rounded half to
                // even. Example: a span of 30.6 against a pixel sum of 28 gives 3. Zero or
                // negative slack is not distributed.
                int slack = (int)Math.Round(starts[gapEnd] - starts[start] - glyphs, MidpointRounding.ToEven);
                // Candidate gaps are the indices from start up to but not including the last kept
                // glyph. Spaces are preferred, and if there are none every gap is used. Example:
                // slack 5 over 3 gaps gives 2, 2, 1.
                var carriedGaps = Enumerable.Range(start, Math.Max(0, (gapEnd - 1) - start))
                    .Where(j => codePoints[j] == 0x0020).ToList();
                if (carriedGaps.Count == 0)
                {
                    carriedGaps = Enumerable.Range(start, Math.Max(0, (gapEnd - 1) - start)).ToList();
                }

                if (carriedGaps.Count > 0 && slack > 0)
                {
                    int share = slack / carriedGaps.Count;
                    int remainder = slack % carriedGaps.Count;
                    for (int k = 0; k < carriedGaps.Count; k++)
                    {
                        interCarry[carriedGaps[k]] = share + (k < remainder ? 1 : 0);
                    }
                }
            }

            double carriedDraw = starts[start];
            if (isFinalRun && simpleAdvanceUnits != null)
            {
                double[]? local = DistributeAdvanceUnits(
                    codePoints,
                    simpleAdvanceUnits,
                    pixelAdvances,
                    fontSize,
                    unitsPerEm,
                    start,
                    Math.Max(start, visibleEnd));
                if (local != null)
                {
                    int justifyLineEnd = Math.Max(start, visibleEnd);
                    // rightShift is 1 for the Text495 mode, 0.5 for Text64 and 0 otherwise. It
                    // scales how far the run is moved by floor(fontSize) minus the difference
                    // between nominal design-unit ink, summed over the whole line, and measured
                    // ink.
                    double rightShift = justifyWidthMode == StringTable.Text495() ? 1
                        : justifyWidthMode == StringTable.Text64() ? 0.5 : 0;
                    double simpleNominalInk = 0;
                    for (int j = 0; j < n; j++)
                    {
                        simpleNominalInk += simpleAdvanceUnits[j] * fontSize / unitsPerEm;
                    }

                    carriedDraw = starts[start] + ((Math.Floor(fontSize + EmFloorSlack) - (simpleNominalInk - (starts[n] - carry))) * rightShift);
                    // The local array has one entry past justifyLineEnd - start, so reading it at
                    // that index for tail is in range.
                    for (int j = start; j < justifyLineEnd; j++)
                    {
                        draw[j] = RoundHalfDown(carriedDraw + local[j - start]);
                        ink[j] = (carriedDraw + local[j - start]) - carry;
                    }

                    double tail = carriedDraw + local[justifyLineEnd - start];
                    if (justifyWidthMode == StringTable.Text496() && endInk == 0)
                    {
                        endInk = tail - carry;
                    }

                    for (int j = justifyLineEnd; j < end; j++)
                    {
                        draw[j] = RoundHalfDown(tail);
                        ink[j] = tail - carry;
                        tail += pixelAdvances[j];
                    }

                    continue;
                }
            }

            // Outside the Text496 mode, the final run's start is moved by the rounded gap between
            // fractional and pixel widths: the full amount for Text495, half of it otherwise.
            // Example: an error of 3 adds 3 or 1.5. A run with one kept glyph is left alone.
            if (isFinalRun && justifyWidthMode != StringTable.Text496())
            {
                int gapEnd = end;
                while (gapEnd > start + 1 && codePoints[gapEnd - 1] == 0x0020)
                {
                    gapEnd--;
                }

                if (gapEnd - start > 1)
                {
                    double glyphs = 0;
                    for (int j = start; j < gapEnd; j++)
                    {
                        glyphs += pixelAdvances[j];
                    }

                    double error = Math.Round(starts[gapEnd] - starts[start] - glyphs, MidpointRounding.ToEven);
                    carriedDraw += justifyWidthMode == StringTable.Text495() ? error : error / 2;
                }
            }

            if (isFinalRun && justifyWidthMode != StringTable.Text64() && simpleAdvanceUnits == null)
            {
                int gapEnd = end;
                while (gapEnd > start + 1 && codePoints[gapEnd - 1] == 0x0020)
                {
                    gapEnd--;
                }

                double[]? local = DistributeSpacingUnits(
                    codePoints,
                    advances,
                    pixelAdvances,
                    fontSize,
                    start,
                    gapEnd);
                if (local != null)
                {
                    // On success in the Text495 mode, the pen restarts at the run start plus one
                    // fontSize, which replaces the shift applied just above.
                    if (justifyWidthMode == StringTable.Text495())
                    {
                        carriedDraw = starts[start] + fontSize;
                    }

                    for (int j = start; j < gapEnd; j++)
                    {
                        draw[j] = RoundHalfDown(carriedDraw + local[j - start]);
                        ink[j] = (carriedDraw + local[j - start]) - carry;
                    }

                    double tail = carriedDraw + local[gapEnd - start];
                    if (justifyWidthMode == StringTable.Text496() && endInk == 0)
                    {
                        endInk = tail - carry;
                    }

                    for (int j = gapEnd; j < end; j++)
                    {
                        draw[j] = RoundHalfDown(tail);
                        ink[j] = tail - carry;
                        tail += pixelAdvances[j];
                    }

                    continue;
                }
            }

            // This is the fallback for every run not handled above. Values are rounded half down,
            // and interCarry is zero for final runs, so they advance by pixel widths only.
            for (int i = start; i < end; i++)
            {
                draw[i] = RoundHalfDown(carriedDraw);
                ink[i] = carriedDraw - carry;
                carriedDraw += pixelAdvances[i] + interCarry[i];
            }

            // In the Text496 mode, the end is the run start plus the pixel advances up to
            // visibleEnd, recorded only when no earlier run set it.
            if (isFinalRun && justifyWidthMode == StringTable.Text496() && endInk == 0)
            {
                double last = 0;
                for (int j = start; j < Math.Max(start, visibleEnd); j++)
                {
                    last += pixelAdvances[j];
                }

                endInk = starts[start] + last - carry;
            }
        }

        // For every mode but Text496, this overrides any value set by runs: the Text495 mode
        // measures through trailing spaces at index n, and the others stop at visibleEnd.
        if (justifyWidthMode != StringTable.Text496())
        {
            endInk = starts[justifyWidthMode == StringTable.Text495() ? n : visibleEnd] - carry;
        }

        return (draw, endInk, ink);
    }

    /// <summary>
    /// Works in units of fontSize / 2048, and unit is how many of them make one pixel. Returns null
    /// when there are fewer than 2 glyphs, fontSize is not positive or is NaN, unit rounds below 1
    /// (fontSize above 4096), nothing is left to spread, or nothing was spread. Otherwise it
    /// returns count + 1 pixel offsets from the run start, beginning at 0 and each rounded half up.
    /// </summary>
    internal static double[]? DistributeSpacingUnits(
        IReadOnlyList<int> codePoints,
        IReadOnlyList<double> advances,
        IReadOnlyList<int> pixelAdvances,
        double fontSize,
        int start,
        int end)
    {
        int count = end - start;
        if (count < 2 || !(fontSize > 0))
        {
            return null;
        }

        double unitSize = fontSize / 2048;
        long unit = (long)Math.Floor(1 / unitSize + 0.5);
        if (unit < 1)
        {
            return null;
        }

        var units = new long[count];
        var extras = new long[count];
        // The budget starts one 2048-unit em plus half a pixel in debt. Example: fontSize 16 gives
        // unitSize 1/128, unit 128 and a starting left of -2112.
        long left = -2048 - (unit / 2);
        for (int j = 0; j < count; j++)
        {
            units[j] = (long)Math.Floor(advances[start + j] / unitSize + 0.5);
            extras[j] = (long)Math.Floor(pixelAdvances[start + j] / unitSize + 0.5);
            left += units[j] - extras[j];
        }

        if (left <= 0)
        {
            return null;
        }

        var positive = new double[count];
        var spaces = new List<int>();
        var ideographic = new List<int>();
        // The last glyph is never a gap. A space index is a space gap, and a non-space followed by
        // a non-space is an ideographic gap; a non-space followed by a space is neither.
        for (int j = 0; j < count - 1; j++)
        {
            int cp = codePoints[start + j];
            if (cp == 0x0020)
            {
                spaces.Add(j);
            }
            else if (codePoints[start + j + 1] != 0x0020)
            {
                ideographic.Add(j);
            }
        }

        var justified = false;
        if (spaces.Count > 0)
        {
            long spaceExtra = 0;
            foreach (int j in spaces)
            {
                spaceExtra += (2 * units[j]) - extras[j];
            }

            // Spaces can take at most twice their advance minus their pixel width each, summed.
            // Whatever is used is split evenly, with fractions allowed.
            long used = Math.Min(left, spaceExtra);
            if (used > 0)
            {
                foreach (int j in spaces)
                {
                    positive[j] = (double)used / spaces.Count;
                }

                left -= used;
                justified = true;
            }
        }

        // The rest is spread only as whole pixels, with earlier gaps taking the remainder.
        // Example: left 300 and unit 128 give 2 pixels, which over 3 gaps become 128, 128 and 0
        // units.
        long evenShare = left / unit;
        if (evenShare > 0 && ideographic.Count > 0)
        {
            long share = evenShare / ideographic.Count;
            long remainder = evenShare % ideographic.Count;
            for (int j = 0; j < ideographic.Count; j++)
            {
                positive[ideographic[j]] += (share + (j < remainder ? 1 : 0)) * unit;
            }

            justified = true;
        }

        if (!justified)
        {
            return null;
        }

        var localStarts = new double[count + 1];
        double current = 0;
        for (int j = 0; j < count; j++)
        {
            current += extras[j] + positive[j];
            localStarts[j + 1] = Math.Floor((current * unitSize) + 0.5);
        }

        return localStarts;
    }

    /// <summary>
    /// Same idea as DistributeSpacingUnits but in integer pixels from design units. fullUnit is
    /// pixels per design unit, rounded to 1/65536. Leading spaces are skipped for the checks and
    /// totals, yet the result is still indexed from start, with advanceCount + 1 offsets that
    /// include their pixel widths. Returns null for fewer than 2 glyphs after the spaces, a bad
    /// size or unitsPerEm, no positive target, or no expansion.
    /// </summary>
    internal static double[]? DistributeAdvanceUnits(
        IReadOnlyList<int> codePoints,
        IReadOnlyList<long> simpleAdvanceUnits,
        IReadOnlyList<int> pixelAdvances,
        double fontSize,
        int unitsPerEm,
        int start,
        int end)
    {
        int first = start;
        while (first < end && codePoints[first] == 0x0020)
        {
            first++;
        }

        if (end - first < 2 || !(fontSize > 0) || unitsPerEm <= 0)
        {
            return null;
        }

        double fullUnit = Math.Floor(fontSize * 65_536 / unitsPerEm + 0.5) / 65_536;
        long advanceWork = 0;
        long extraWork = 0;
        for (int j = first; j < end; j++)
        {
            advanceWork += simpleAdvanceUnits[j];
            extraWork += pixelAdvances[j];
        }

        // The target is the rounded design width minus the pixel width minus floor(fontSize), with
        // EmFloorSlack guarding the floor.
        long targetUnits = (long)Math.Floor(advanceWork * fullUnit + 0.5) - extraWork - (long)Math.Floor(fontSize + EmFloorSlack);
        if (targetUnits <= 0)
        {
            return null;
        }

        int advanceCount = end - start;
        var positive = new long[advanceCount];
        var spaces = new List<int>();
        var ideographic = new List<int>();
        for (int j = first; j < end - 1; j++)
        {
            if (codePoints[j] == 0x0020)
            {
                spaces.Add(j - start);
            }
            else if (codePoints[j + 1] != 0x0020)
            {
                ideographic.Add(j - start);
            }
        }

        if (spaces.Count > 0)
        {
            long spaceAdvanceWork = 0;
            long spaceExtraWork = 0;
            foreach (int j in spaces)
            {
                spaceAdvanceWork += simpleAdvanceUnits[start + j];
                spaceExtraWork += pixelAdvances[start + j];
            }

            long fullSpaceExpansion = (2 * (long)Math.Floor(spaceAdvanceWork * fullUnit + 0.5)) - spaceExtraWork;
            if (targetUnits < fullSpaceExpansion)
            {
                // When spaces can absorb everything, the target is split in 1/256 fixed point so
                // the pieces sum exactly. Example: target 5 over 2 spaces gives q = 640, and the
                // pieces are 3 and 2.
                long q = (targetUnits * 256) / spaces.Count;
                for (int j = 0; j < spaces.Count; j++)
                {
                    positive[spaces[j]] = ((((j + 1) * q) + 128) / 256) - (((j * q) + 128) / 256);
                }

                targetUnits = 0;
            }
            else
            {
                // Otherwise each space takes the floored even share of its full expansion. A
                // negative share is clamped to 0.
                long spaceExpansion = Math.Max(0, fullSpaceExpansion / spaces.Count);
                foreach (int j in spaces)
                {
                    positive[j] = spaceExpansion;
                }

                targetUnits -= spaceExpansion * spaces.Count;
            }
        }

        if (targetUnits > 0 && ideographic.Count > 0)
        {
            // Unlike DistributeSpacingUnits, the remainder goes to the last gaps. Example: 5 over
            // 3 gaps gives 1, 2, 2.
            long share = targetUnits / ideographic.Count;
            long remainder = targetUnits % ideographic.Count;
            for (int j = 0; j < ideographic.Count; j++)
            {
                positive[ideographic[j]] += share + (j >= ideographic.Count - remainder ? 1 : 0);
            }
        }

        bool usedJustification = false;
        foreach (long value in positive)
        {
            usedJustification |= value != 0;
        }

        if (!usedJustification)
        {
            return null;
        }

        var localStarts = new double[advanceCount + 1];
        for (int j = 0; j < advanceCount; j++)
        {
            localStarts[j + 1] = localStarts[j] + pixelAdvances[start + j] + positive[j];
        }

        return localStarts;
    }

    /// <summary>
    /// Text73 maps to Text495, Text64 maps to itself, and every other value, null included, maps to
    /// Text496. These are the mode strings LayoutGlyphs and GetEmOffsetByAlignment compare against.
    /// </summary>
    internal static string NormalizeAlignment(string horizontalAlignment)
        => horizontalAlignment == StringTable.Text73() ? StringTable.Text495()
            : horizontalAlignment == StringTable.Text64() ? StringTable.Text64()
            : StringTable.Text496();

    /// <summary>
    /// Example: left 10, width 100, spacing 2, count 5, padding 16. The centred modes give 10 + 45
    /// + 1 = 56, Text76 gives 100, and any other value gives 12.
    /// </summary>
    internal static double GetAlignedStartWithCount(
        string alignment,
        double left,
        double width,
        double letterSpacing,
        double padding,
        int count)
    {
        if (alignment == StringTable.Text65() || alignment == StringTable.Text64())
        {
            return left + (width - count * letterSpacing) / 2 + padding / 16.0;
        }

        if (alignment == StringTable.Text76())
        {
            return left + width - count * letterSpacing;
        }

        return left + (padding / 8.0);
    }

    /// <summary>
    /// The side insets use fontSize / 6, the same pen offset as carry in LayoutGlyphs; centring has
    /// no inset. Example: fontSize 12, left 0, width 100, lineWidth 40 gives 58, 30 or 2.
    /// </summary>
    internal static double GetAlignedStart(
        string alignment,
        double left,
        double width,
        double fontSize,
        double lineWidth)
    {
        if (alignment == StringTable.Text73())
        {
            return left + width - fontSize / 6.0 - lineWidth;
        }

        if (alignment == StringTable.Text64())
        {
            return left + (width - lineWidth) / 2;
        }

        return left + fontSize / 6.0;
    }

    /// <summary>
    /// The first range runs from the ASCII space through 0x2027, so ASCII letters and digits count
    /// as symbols here too.
    /// </summary>
    internal static bool IsSymbolCodePoint(int codePoint)
        => (codePoint >= 0x0020 && codePoint <= 0x2027)
            || (codePoint >= 0x202A && codePoint <= 0x245F)
            || (codePoint >= 0x2500 && codePoint <= 0x259F)
            || (codePoint >= 0x2800 && codePoint <= 0x2E7F)
            || (codePoint >= 0x31C0 && codePoint <= 0x31FF)
            || (codePoint >= 0xFB00 && codePoint <= 0xFB4F)
            || (codePoint >= 0xFE10 && codePoint <= 0xFE1F)
            || (codePoint >= 0xFE50 && codePoint <= 0xFE6F)
            || (codePoint >= 0xFF60 && codePoint <= 0xFFDF);

    /// <summary>
    /// Rounds to the nearest 1/16 first, then ceils, so values within 1/32 above an integer stay on
    /// it. Example: 2.02 gives 2, while 2.04 becomes 2.0625 and then 3.
    /// </summary>
    internal static double RoundUpToSixteenth(double value)
        => Math.Ceiling(Math.Floor(value * 16 + 0.5) / 16);

    internal static double GetEmOffsetByAlignment(string alignment, double lineWidth, double contentWidth, double fontSize)
    {
        double unit = fontSize / 2048;
        if (!(unit > 0))
        {
            return 0;
        }

        double lineUnits = Math.Floor(lineWidth / unit + 0.5);
        double contentUnits = Math.Floor(contentWidth / unit + 0.5);
        if (alignment == StringTable.Text495())
        {
            return (lineUnits - 341 - contentUnits) * unit;
        }

        if (alignment == StringTable.Text64())
        {
            return Math.Floor((lineUnits - contentUnits) / 2) * unit;
        }

        return LeadEm * fontSize;
    }

    /// <summary>
    /// Example: left -0.5, right 1.2, scale 10 gives 12 + 5 = 17.
    /// </summary>
    internal static int GetSideBearingSum(double left, double right, double scale)
        => CeilToSixteenth(right * scale) + CeilToSixteenth(-left * scale);

    /// <summary>
    /// Exact complement of IsWithinHundred.
    /// </summary>
    internal static bool IsAboveHundred(int value) => value > 100;

    /// <summary>
    /// Script runs are cut again wherever IsSymbolCodePoint changes between neighbours. Example:
    /// "漢1" is one script run because the digit is Weak, but it splits into (0,1) and (1,2).
    /// </summary>
    internal static List<(int Start, int End)> SplitIntoCharacterClassRuns(IReadOnlyList<int> codePoints)
    {
        var broken = new List<(int Start, int End)>();
        foreach (var (start, end) in SplitIntoScriptRuns(codePoints))
        {
            int runStart = start;
            for (int i = start + 1; i < end; i++)
            {
                if (IsSymbolCodePoint(codePoints[i]) != IsSymbolCodePoint(codePoints[i - 1]))
                {
                    broken.Add((runStart, i));
                    runStart = i;
                }
            }

            broken.Add((runStart, end));
        }

        return broken;
    }

    /// <summary>
    /// Tests UTF-16 units, so any surrogate half (at or above 0xD800) makes a supplementary
    /// character count as wide.
    /// </summary>
    public static bool HasWideCharacter(string text) => text.Any(c => c >= 0x2E80);

    /// <summary>
    /// Walks UTF-16 units and hands each unit to the predicate as an int. An empty string returns
    /// true. Tabs, line breaks, units at or above 0x2E80 (surrogates included), combining marks and
    /// format characters each return false before the predicate is consulted.
    /// </summary>
    public static bool AllCodePointsMatch(string text, Func<int, bool> predicate)
    {
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c is '\t' or '\n' or '\r' || c >= 0x2E80)
            {
                return false;
            }

            var category = CharUnicodeInfo.GetUnicodeCategory(text, i);
            if (category is UnicodeCategory.NonSpacingMark
                or UnicodeCategory.SpacingCombiningMark
                or UnicodeCategory.EnclosingMark
                or UnicodeCategory.Format)
            {
                return false;
            }

            if (!predicate(c))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Ties go down: 2.5 gives 2, 2.6 gives 3, and -0.5 gives -1.
    /// </summary>
    internal static double RoundHalfDown(double value) => Math.Ceiling(value - 0.5);

    /// <summary>
    /// Floors to a 1/16 step with a small upward tolerance, then ceils with a small downward one.
    /// Values less than 1/16 above an integer stay on it: 12.01 gives 12, while 12.07 gives 13.
    /// </summary>
    internal static int CeilToSixteenth(double value)
        => (int)Math.Ceiling(Math.Floor(value * 16 + 1e-09) / 16 - 1e-12);
}
