/*
 * Holds per-family font metrics read from an embedded resource and computes glyph advances, hinted
 * pixel widths, kerning and line heights from them. The static constructor sets up a lazy table;
 * the first lookup runs LoadTable, which builds one instance per record and maps each listed key
 * and the normalized family name to it. Values are stored in units of 1/2048 em, and GetAdvance
 * tries style-specific tables, then regular advances, then one common advance. ResolveFamily and
 * FindByFamily turn a requested family into a table entry through substitutes and a known-name
 * set. Kern tables for non-regular styles are parsed on first use and cached under a lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using App.Text;
using ReportImages;
using SkiaSharp;

namespace Buffers;

internal sealed class FontMetrics2 {
    /// <summary>
    /// Fallback advance for glyphs missing from the advance tables, and the trigger for the
    /// EvenNumber hint delta; zero or less means there is no fallback and GetAdvance returns -1.
    /// </summary>
    private readonly int commonAdvance;
    /// <summary>
    /// Filled only when the headX record has exactly three numbers; otherwise all stay zero, so
    /// GetBoundingBoxAdvance returns 0 and UnitsPerEm reports 2048.
    /// </summary>
    private readonly int headXMin, headXMax, headUnitsPerEm;
    /// <summary>
    /// Not readonly because ApplyStyleTables sets these after construction.
    /// </summary>
    private bool hasItalicFace, hasBoldItalicFace;
    private readonly Dictionary<int, int> advances = new();
    private readonly Dictionary<int, int> boldAdvances = new();
    private readonly Dictionary<int, int> vdmxHeights = new();
    /// <summary>
    /// Keyed by size in twelfths of an em (em 10.5 gives 126); holds the default hint deltas for
    /// that size.
    /// </summary>
    private readonly Dictionary<int, (int Normal, int EvenNumber)> hintedKeys = new();
    /// <summary>
    /// Per-glyph hint deltas keyed by (size key, code point); they take precedence over the
    /// hintedKeys defaults.
    /// </summary>
    private readonly Dictionary<(int, int), int> hintedDeltas = new();
    private readonly Dictionary<(int, int), int> kernPairs = new();
    /// <summary>
    /// Filled from the constructor's italicTm string and read only by GetVerticalAdvance.
    /// </summary>
    private readonly Dictionary<int, int> verticalAdvances = new();
    private readonly Dictionary<int, int> italicAdvances = new();
    private readonly Dictionary<int, int> boldItalicAdvances = new();
    /// <summary>
    /// Raw kern text per style code 'B', 'I' and 'J', parsed lazily into styleKerns; styleKerns is
    /// also the lock object for that cache.
    /// </summary>
    private readonly Dictionary<char, string> styleKernLines = new();
    private readonly Dictionary<char, Dictionary<(int, int), int>> styleKerns = new();

    internal string English { get; }
    internal float AscentEm { get; }
    internal float DescentEm { get; }
    internal float LeadingEm { get; }
    internal float UnderlinePositionEm { get; }
    internal float UnderlineThicknessEm { get; }
    internal float StrikeoutPositionEm { get; }
    internal float StrikeoutThicknessEm { get; }
    internal float XHeightEm { get; }
    internal bool Fixed { get; }
    internal bool HasBoldFace { get; }
    internal int SyntheticBoldUnits { get; }
    internal int SyntheticBoldBefore { get; }
    internal float VerticalOriginEm { get; }
    internal bool YenBackslash { get; }

    /// <summary>
    /// Synthetic bold needs bold requested, no real bold face, and a positive lead or trail amount.
    /// </summary>
    internal bool ShouldApplySyntheticBold(bool bold)
    {
        return bold && !HasBoldFace && (SyntheticBoldUnits > 0 || SyntheticBoldBefore > 0);
    }

    /// <summary>
    /// Extra units before the glyph; whitespace gets none.
    /// </summary>
    internal int GetSyntheticBoldLeadAdvance(int index, bool bold)
    {
        if (!ShouldApplySyntheticBold(bold) || IsWhiteSpaceCodePoint(index))
        {
            return 0;
        }
        return SyntheticBoldBefore;
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, whitespace gets no trailing units except the space
    /// (32), which still widens.
    /// </summary>
    internal int GetSyntheticBoldTrailAdvance(int index, bool bold)
    {
        if (!ShouldApplySyntheticBold(bold) || IsWhiteSpaceCodePoint(index) && index != 32)
        {
            return 0;
        }
        return SyntheticBoldUnits;
    }

    internal long AddSyntheticBoldAdvance(int index, long advance, bool bold)
    {
        long total = advance + GetSyntheticBoldLeadAdvance(index, bold);
        // The 3% term, rounded to nearest, is added whatever bold is; only lead and trail depend
        // on it. Example: advance 1000 with lead 20 gives total 1020, plus (3060+50)/100 = 31,
        // giving 1051 plus the trail.
        return total + (total * 3L + 50L) / 100L + GetSyntheticBoldTrailAdvance(index, bold);
    }

    /// <summary>
    /// With no synthetic contribution this hints the requested style directly. Otherwise it hints
    /// the plain regular advance and adds one pixel, while -1 for a missing glyph passes through
    /// unchanged.
    /// </summary>
    internal int GetHintedAdvance(int index, double em, bool synth, bool italic = false)
    {
        if (GetSyntheticBoldLeadAdvance(index, synth) == 0 && GetSyntheticBoldTrailAdvance(index, synth) == 0)
        {
            return ComputeHintedAdvance(index, em, synth, italic);
        }
        int result = ComputeHintedAdvance(index, em, false, false);
        if (result >= 0)
        {
            return result + 1;
        }
        return result;
    }

    /// <summary>
    /// Code points above 65535 are never treated as whitespace here; others are checked as a single
    /// char.
    /// </summary>
    internal static bool IsWhiteSpaceCodePoint(int autonyms)
    {
        if (autonyms > 65535)
        {
            return false;
        }
        return char.IsWhiteSpace((char)autonyms);
    }

    internal int ComputeHintedAdvance(int index, double em, bool synth = false, bool italic = false)
    {
        // Hint deltas are skipped for synthetic bold, and for italic when it resolves to a
        // dedicated italic or bold-italic face.
        bool i = synth || italic && (GetStyleCode(synth, true) == 'I' || GetStyleCode(synth, true) == 'J');
        int v = GetAdvance(index, synth, italic);
        if (v < 0)
        {
            return -1;
        }
        // An exact twelfth-of-em size with its own hint entry is kept fractional; any other size
        // is rounded to a whole pixel with halves going down.
        int num2 = (int)Math.Floor(em * 12.0 + 0.5);
        double num3;
        if (Math.Abs(em * 12.0 - (double)num2) < 0.001 && hintedKeys.ContainsKey(num2))
        {
            num3 = (double)num2 / 12.0;
        }
        else
        {
            double num4 = em;
            double num5 = 0.5;
            // Example: em 10.5 gives Ceiling(9.9999) = 10, em 10.6 gives 11; the key becomes that
            // value times 12.
            double num6 = Math.Ceiling(num4 - num5 - 0.0001);
            num2 = (int)num6 * 12;
            num3 = (double)(int)num6;
        }
        // Example: advance 1139 at size 12 gives 1139*12/2048 = 6.67, rounded to 7.
        int num7 = (int)Math.Floor((double)v * num3 / 2048.0 + 0.5);
        int value;
        if (!i && hintedKeys.TryGetValue(num2, out var value2))
        {
            // A per-glyph delta wins; otherwise a glyph whose advance equals commonAdvance takes
            // EvenNumber, and the rest take Normal.
            return num7 + (hintedDeltas.TryGetValue((num2, index), out value) ? value : ((commonAdvance > 0 && v == commonAdvance) ? value2.EvenNumber : value2.Normal));
        }
        return num7;
    }

    internal int UnitsPerEm => ((headUnitsPerEm <= 0) ? 2048 : headUnitsPerEm);

    /// <summary>
    /// Passes the head xMin and xMax as em fractions to TextLayout.GetSideBearingSum.
    /// </summary>
    internal int GetBoundingBoxAdvance(double em)
    {
        if (headUnitsPerEm > 0)
        {
            return TextLayout.GetSideBearingSum((double)headXMin / (double)headUnitsPerEm, (double)headXMax / (double)headUnitsPerEm, em);
        }
        return 0;
    }

    /// <summary>
    /// The vertical table is used only without synthetic bold; otherwise it falls back to the
    /// regular or bold advance.
    /// </summary>
    internal int GetVerticalAdvance(int index, bool synth = false)
    {
        if (!synth && verticalAdvances.TryGetValue(index, out var value))
        {
            return value;
        }
        return GetAdvance(index, synth);
    }

    /// <summary>
    /// Synthetic bold goes through hinting. The plain path rounds size like ComputeHintedAdvance
    /// and divides by 2048 in two steps, rounding up at the end.
    /// </summary>
    internal int GetAdvanceInPixels(int index, double em, bool synth = false)
    {
        if (synth)
        {
            return ComputeHintedAdvance(index, em, synth, false);
        }
        int advance = GetVerticalAdvance(index, false);
        if (advance < 0)
        {
            return -1;
        }
        int size = (int)Math.Ceiling(em - 0.5 - 0.0001);
        // Example: advance 1139, size 12: 1139*12/32 = 427.125 rounds to 427, and (427+31)>>6 = 7.
        return (int)(((long)Math.Ceiling((double)advance * (double)size / 32.0 - 0.5 - 1E-09) + 31L) >> 6);
    }

    internal int GetKernPair(int left, int right)
    {
        if (!kernPairs.TryGetValue((left, right), out var value))
        {
            return 0;
        }
        return value;
    }

    /// <summary>
    /// Regular style reads kernPairs directly; other styles build their table once and reuse it.
    /// </summary>
    internal int GetStyledKern(int left, int right, bool bold, bool italic)
    {
        char system = GetStyleCode(bold, italic);
        if (system == 'R')
        {
            return GetKernPair(left, right);
        }
        Dictionary<(int, int), int> value;
        // Lookup and build happen together under the lock so each style is parsed once; after it
        // is stored, the shown code never changes a table, so the read below runs outside the
        // lock.
        lock (styleKerns)
        {
            if (!styleKerns.TryGetValue(system, out value))
            {
                styleKernLines.TryGetValue(system, out var value2);
                value2 = value2 ?? StringTable.Text62();
                // A line with the iU prefix starts from a copy of the regular pairs and adds or
                // overrides entries from the text after that prefix; any other line builds the
                // table from its own entries alone.
                bool num = value2.StartsWith(StringTable.iU(), StringComparison.Ordinal);
                value = (num
                    ? new Dictionary<(int, int), int>(kernPairs)
                    : new Dictionary<(int, int), int>());
                ParseKernLines((num ? value2.Substring(1) : value2), value);
                styleKerns[system] = value;
            }
        }
        if (!value.TryGetValue((left, right), out var value3))
        {
            return 0;
        }
        return value3;
    }

    /// <summary>
    /// The order is bold-italic face, then italic face (only when bold is not requested), then bold
    /// face, then regular. Bold italic without a bold-italic face drops the italic and gives 'B' or
    /// 'R'.
    /// </summary>
    internal char GetStyleCode(bool bold, bool italic)
    {
        if (bold && italic && hasBoldItalicFace)
        {
            return 'J';
        }
        if (italic && !bold && hasItalicFace)
        {
            return 'I';
        }
        if (bold && HasBoldFace)
        {
            return 'B';
        }
        return 'R';
    }

    /// <summary>
    /// Entries are "left:right.value,right.value" separated by ';', with base-36 glyph ids and
    /// signed values; empty pieces are skipped and later duplicates overwrite earlier ones.
    /// </summary>
    private static void ParseKernLines(string line, Dictionary<(int, int), int> target)
    {
        foreach (string item in line.Split(';'))
        {
            if (item.Length == 0)
            {
                continue;
            }
            int num = item.IndexOf(':');
            int left = ParseBase36(item.Substring(0, num));
            string[] array = item.Substring(num + 1).Split(',');
            foreach (string text in array)
            {
                if (text.Length != 0)
                {
                    int num2 = text.IndexOf('.');
                    target[(left, ParseBase36(text.Substring(0, num2)))] = ParseSignedBase36(text.Substring(num2 + 1));
                }
            }
        }
    }

    /// <summary>
    /// Runs once per instance from LoadTable, after the constructor.
    /// </summary>
    private void ApplyStyleTables(IReadOnlyDictionary<string, string> fonts)
    {
        fonts.TryGetValue(StringTable.Text20(), out string value);
        // Italic and bold-italic faces are flagged only when the entry has exactly two tokens;
        // each token is compared with fZ.
        string[] array = (value ?? StringTable.Text62()).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        hasItalicFace = array.Length == 2 && array[0] == StringTable.fZ();
        hasBoldItalicFace = array.Length == 2 && array[1] == StringTable.fZ();
        if (fonts.TryGetValue(StringTable.iu(), out string value2))
        {
            ParseTm(value2, italicAdvances);
        }
        if (fonts.TryGetValue(StringTable.iV(), out string value3))
        {
            ParseTm(value3, boldItalicAdvances);
        }
        // Each style gets a kern line, using Text62 when its entry is absent, so GetStyledKern
        // always finds a stored line for 'B', 'I' and 'J'.
        styleKernLines['B'] = (fonts.TryGetValue(StringTable.iv(), out string value4) ? value4 : StringTable.Text62());
        styleKernLines['I'] = (fonts.TryGetValue(StringTable.iW(), out string value5) ? value5 : StringTable.Text62());
        styleKernLines['J'] = (fonts.TryGetValue(StringTable.iw(), out string value6) ? value6 : StringTable.Text62());
    }

    internal bool HasVdmx => vdmxHeights.Count > 0;

    /// <summary>
    /// Rounds ascent and descent separately and takes the larger of their sum and any vdmx height
    /// at the rounded pixel size. Example: ascent 0.9, descent 0.21, dy 20 gives 18+4 = 22; a vdmx
    /// entry of 23 makes it 23.
    /// </summary>
    internal int GetLineHeightPixels(double dy)
    {
        int value = (int)Math.Floor(AscentEm * dy + 0.5) + (int)Math.Floor(DescentEm * dy + 0.5);
        int num = (int)Math.Floor(dy + 0.5);
        if (!vdmxHeights.TryGetValue(num, out var value2))
        {
            return value;
        }
        return Math.Max(value2, value);
    }

    /// <summary>
    /// Kern text here must be well formed, because unlike ParseKernLines empty pairs are not
    /// skipped.
    /// </summary>
    private FontMetrics2(string english, int[] head, string widths, string synthBold, string vdmx, string hinted, string kern, string italicTm = "", string headX = "")
    {
        ParseTm(italicTm, verticalAdvances);
        string[] array = headX.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (array.Length == 3)
        {
            headXMin = int.Parse(array[0], CultureInfo.InvariantCulture);
            headXMax = int.Parse(array[1], CultureInfo.InvariantCulture);
            headUnitsPerEm = int.Parse(array[2], CultureInfo.InvariantCulture);
        }
        string[] array2 = kern.Split(';', StringSplitOptions.RemoveEmptyEntries);
        foreach (string item in array2)
        {
            int num = item.IndexOf(':');
            int key = ParseBase36(item.Substring(0, num));
            string[] array3 = item.Substring(num + 1).Split(',');
            foreach (string text in array3)
            {
                int num2 = text.IndexOf('.');
                kernPairs[(key, ParseBase36(text.Substring(0, num2)))] = ParseSignedBase36(text.Substring(num2 + 1));
            }
        }
        // Each hinted entry is "size:normal.even|glyph.value,glyph.count.value,...". The size is
        // decimal in twelfths of an em; the other numbers are base 36, and a count spreads one
        // delta over consecutive glyphs.
        string[] array4 = hinted.Split(';', StringSplitOptions.RemoveEmptyEntries);
        foreach (string text2 in array4)
        {
            int num3 = text2.IndexOf(':');
            int num4 = text2.IndexOf('|');
            int num5 = int.Parse(text2.Substring(0, num3), CultureInfo.InvariantCulture);
            string[] array5 = text2.Substring(num3 + 1, num4 - num3 - 1).Split('.');
            hintedKeys[num5] = (ParseSignedBase36(array5[0]), ParseSignedBase36(array5[1]));
            string[] array6 = text2.Substring(num4 + 1).Split(',', StringSplitOptions.RemoveEmptyEntries);
            foreach (string text3 in array6)
            {
                string[] array7 = text3.Split('.');
                int num6 = ParseBase36(array7[0]);
                int num7 = ((array7.Length == 3) ? ParseBase36(array7[1]) : 1);
                int value = ParseSignedBase36(array7[array7.Length - 1]);
                for (int k = 0; k < num7; k++)
                {
                    hintedDeltas[(num5, num6 + k)] = value;
                }
            }
        }
        // Comma-separated "pixelSize:height" pairs in decimal.
        string[] array8 = vdmx.Split(',', StringSplitOptions.RemoveEmptyEntries);
        foreach (string text4 in array8)
        {
            string[] array9 = text4.Split(':');
            vdmxHeights[int.Parse(array9[0], CultureInfo.InvariantCulture)] = int.Parse(array9[1], CultureInfo.InvariantCulture);
        }
        English = english;
        // Head values 0 to 7 are in 1/2048 em; 8, 9 and 12 are flags, 10 and 14 are synthetic bold
        // units, and 13 is the vertical origin.
        AscentEm = (float)head[0] / 2048f;
        DescentEm = (float)head[1] / 2048f;
        LeadingEm = (float)head[2] / 2048f;
        UnderlinePositionEm = (float)head[3] / 2048f;
        UnderlineThicknessEm = (float)head[4] / 2048f;
        StrikeoutPositionEm = (float)head[5] / 2048f;
        StrikeoutThicknessEm = (float)head[6] / 2048f;
        XHeightEm = (float)head[7] / 2048f;
        Fixed = head[8] != 0;
        HasBoldFace = head[9] != 0;
        SyntheticBoldUnits = head[10];
        SyntheticBoldBefore = ((head.Length > 14) ? head[14] : 0);
        YenBackslash = head.Length > 12 && head[12] != 0;
        // A missing or non-positive vertical origin falls back to the ascent, capped at 0.88 em.
        VerticalOriginEm = ((head.Length > 13 && head[13] > 0) ? ((float)head[13] / 2048f) : Math.Min(AscentEm, 0.88f));
        // Widths read "common|ranges"; when the common part is empty, no advance or bold advance
        // table is filled and commonAdvance stays 0.
        string[] array10 = widths.Split('|');
        if (array10.Length != 0 && array10[0].Length != 0)
        {
            commonAdvance = int.Parse(array10[0], CultureInfo.InvariantCulture);
            if (array10.Length >= 2)
            {
                ParseTm(array10[1], advances);
            }
            ParseTm(synthBold, boldAdvances);
        }
    }

    /// <summary>
    /// Each comma-separated item is "start.count.value" in base 36. Example: "1k.3.h" sets code
    /// points 56, 57 and 58 to 17.
    /// </summary>
    private static void ParseTm(string spec, Dictionary<int, int> target)
    {
        if (spec.Length == 0)
        {
            return;
        }
        string[] array = spec.Split(',');
        foreach (string text in array)
        {
            string[] array2 = text.Split('.');
            int num = ParseBase36(array2[0]);
            int num2 = ParseBase36(array2[1]);
            int value = ParseBase36(array2[2]);
            for (int j = 0; j < num2; j++)
            {
                target[num + j] = value;
            }
        }
    }

    internal float LineEm => AscentEm + DescentEm + LeadingEm;

    internal bool HasAdvance(int what)
    {
        return advances.ContainsKey(what);
    }

    /// <summary>
    /// Code points below 32 have zero width. Results are design units, or -1 when there is no entry
    /// and no common advance.
    /// </summary>
    internal int GetAdvance(int index, bool synth = false, bool italic = false)
    {
        if (index < 32)
        {
            return 0;
        }
        if (italic)
        {
            char c = GetStyleCode(synth, true);
            if (c == 'J')
            {
                if (boldItalicAdvances.TryGetValue(index, out var value))
                {
                    return value;
                }
                // A glyph missing from the italic-face table falls back to the regular advance,
                // not the bold one.
                synth = false;
            }
            else if (c == 'I')
            {
                if (italicAdvances.TryGetValue(index, out var value2))
                {
                    return value2;
                }
                synth = false;
            }
        }
        // Italic that resolved to 'B' or 'R' reaches this line with synth unchanged.
        if (synth && boldAdvances.TryGetValue(index, out var value3))
        {
            return value3;
        }
        if (advances.TryGetValue(index, out var value4))
        {
            return value4;
        }
        if (commonAdvance <= 0)
        {
            return -1;
        }
        return commonAdvance;
    }

    /// <summary>
    /// A value starting with the iP prefix is negated after dropping that one character.
    /// </summary>
    private static int ParseSignedBase36(string s)
    {
        if (s.StartsWith(StringTable.iP(), StringComparison.Ordinal))
        {
            return -ParseBase36(s.Substring(1));
        }
        return ParseBase36(s);
    }

    /// <summary>
    /// Digits map to 0 to 9 and lowercase letters to 10 to 35. Example: "1z" is 1*36+35 = 71.
    /// </summary>
    private static int ParseBase36(string s)
    {
        int num = 0;
        foreach (char c in s)
        {
            num = ((c <= '9') ? num * 36 + (c - '0') : num * 36 + (c - 97 + 10));
        }
        return num;
    }

    /// <summary>
    /// A record starts at a line with the iY prefix. Its fields are keys, English name and head
    /// numbers, separated by '|'. Seven lines at fixed offsets follow, each checked for its own
    /// prefix and replaced by Text62 when it does not match. Six style lines come after them.
    /// </summary>
    private static Dictionary<string, FontMetrics2> LoadTable()
    {
        // The metrics table is not shipped and its resource name is a hidden text that reads
        // empty: then no family has table metrics.
        if (StringTable.iX().Length == 0)
        {
            return new Dictionary<string, FontMetrics2>(StringComparer.Ordinal);
        }
        string[] array;
        using (Stream stream = typeof(FontMetrics2).Assembly.GetManifestResourceStream(StringTable.iX()))
        {
            if (stream == null)
            {
                // The table's resource name is set but the resource is missing, so loading fails
                // instead of returning an empty table.
                throw new InvalidOperationException(StringTable.ix());
            }
            using StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
            array = streamReader.ReadToEnd().Split('\n');
        }
        Dictionary<string, FontMetrics2> dictionary = new Dictionary<string, FontMetrics2>(StringComparer.Ordinal);
        for (int i = 0; i < array.Length; i++)
        {
            // Removes a trailing carriage return so CRLF files parse like LF files.
            string line = array[i].TrimEnd('\r');
            if (!line.StartsWith(StringTable.iY(), StringComparison.Ordinal))
            {
                continue;
            }
            string[] array2 = line.Substring(2).Split('|');
            int[] head = array2[2].Split(' ').Select(h => int.Parse(h, CultureInfo.InvariantCulture)).ToArray();
            string widths = ((i + 1 < array.Length && array[i + 1].StartsWith(StringTable.iy(), StringComparison.Ordinal)) ? array[i + 1].Substring(2).TrimEnd('\r') : StringTable.Text62());
            string synthBold = ((i + 2 < array.Length && array[i + 2].StartsWith(StringTable.iZ(), StringComparison.Ordinal)) ? array[i + 2].Substring(2).TrimEnd('\r') : StringTable.Text62());
            string vdmx = ((i + 3 < array.Length && array[i + 3].StartsWith(StringTable.iz(), StringComparison.Ordinal)) ? array[i + 3].Substring(2).TrimEnd('\r') : StringTable.Text62());
            string hinted = ((i + 4 < array.Length && array[i + 4].StartsWith(StringTable.JA(), StringComparison.Ordinal)) ? array[i + 4].Substring(2).TrimEnd('\r') : StringTable.Text62());
            string kern = ((i + 5 < array.Length && array[i + 5].StartsWith(StringTable.Ja(), StringComparison.Ordinal)) ? array[i + 5].Substring(2).TrimEnd('\r') : StringTable.Text62());
            string italicTm = ((i + 6 < array.Length && array[i + 6].StartsWith(StringTable.JB(), StringComparison.Ordinal)) ? array[i + 6].Substring(2).TrimEnd('\r') : StringTable.Text62());
            string headX = ((i + 7 < array.Length && array[i + 7].StartsWith(StringTable.Jb(), StringComparison.Ordinal)) ? array[i + 7].Substring(2).TrimEnd('\r') : StringTable.Text62());
            FontMetrics2 system = new FontMetrics2(array2[1], head, widths, synthBold, vdmx, hinted, kern, italicTm, headX);
            Dictionary<string, string> dictionary2 = new Dictionary<string, string>(StringComparer.Ordinal);
            string[] array3 = new string[6] { StringTable.Text20(), StringTable.iu(), StringTable.iV(), StringTable.iv(), StringTable.iW(), StringTable.iw() };
            for (int j = 0; j < array3.Length; j++)
            {
                // Style lines are matched by position i+8+j and "key + Text51" prefix; a line that
                // does not match leaves that style without an entry.
                if (i + 8 + j < array.Length && array[i + 8 + j].StartsWith(array3[j] + StringTable.Text51(), StringComparison.Ordinal))
                {
                    dictionary2[array3[j]] = array[i + 8 + j].Substring(array3[j].Length + 1).TrimEnd('\r');
                }
            }
            system.ApplyStyleTables(dictionary2);
            string[] array4 = array2[0].Split(',');
            foreach (string key in array4)
            {
                // A key shared by several records ends up mapped to the last one.
                dictionary[key] = system;
            }
            dictionary[NormalizeFamilyName(array2[1])] = system;
        }
        return dictionary;
    }

    internal static string NormalizeFamilyName(string family)
    {
        return FontMetrics.NormalizeFamilyName(family);
    }

    /// <summary>
    /// Four fixed aliases, plus five suffixed variants for each of three base families that map
    /// back to the base. Keys compare with ASCII-only case folding.
    /// </summary>
    private static Dictionary<string, string> CreateSubstitutes()
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>(OrdinalIgnoreCaseComparer.Instance)
        {
            [StringTable.JC()] = StringTable.fO(),
            [StringTable.Jc()] = StringTable.JD(),
            [StringTable.Jd()] = StringTable.eZ(),
            [StringTable.JE()] = StringTable.Je()
        };
        string[] array = new string[3] { StringTable.fO(), StringTable.JD(), StringTable.fP() };
        foreach (string text in array)
        {
            string[] array2 = new string[5] { StringTable.JF(), StringTable.Jf(), StringTable.JG(), StringTable.Jg(), StringTable.JH() };
            foreach (string text2 in array2)
            {
                dictionary[text + StringTable.Text51() + text2] = text;
            }
        }
        return dictionary;
    }

    /// <summary>
    /// Returns the name unchanged, a substitute, or the ev() fallback family. A leading Jh prefix
    /// is ignored for lookup and put back on a substitute.
    /// </summary>
    internal static string ResolveFamily(string family)
    {
        if (string.IsNullOrWhiteSpace(family) || Pelrira.Reports.Maui.Engine.Fonts.FontResolver.ResolveLocalizedAlias(family) != null)
        {
            return family;
        }
        string text = (family.StartsWith(StringTable.Jh(), StringComparison.Ordinal) ? family.Substring(1) : family);
        if (GdiSubstitutes.TryGetValue(text, out var value))
        {
            if (!family.StartsWith(StringTable.Jh(), StringComparison.Ordinal))
            {
                return value;
            }
            return StringTable.Jh() + value;
        }
        // A family with table metrics but not among the known names is redirected to ev().
        if (Table.Value.ContainsKey(NormalizeFamilyName(text)))
        {
            if (!GdiFound.Contains(text))
            {
                return StringTable.ev();
            }
            return family;
        }
        // Unknown families keep their name unless FontResolver reports them missing.
        if (!Pelrira.Reports.Maui.Engine.Fonts.FontResolver.IsMissingFamily(family))
        {
            return family;
        }
        return StringTable.ev();
    }

    /// <summary>
    /// Only for the ev() fallback family: a printable code point with no advance counts as unmapped
    /// unless FontMetrics treats it as a link code point.
    /// </summary>
    internal bool IsUnmappedGlyph(int c)
    {
        if (c >= 32 && English == StringTable.ev() && GetAdvance(c) < 0)
        {
            return !FontMetrics.IsLinkCodePoint(c);
        }
        return false;
    }

    /// <summary>
    /// Returns null for an empty resolved key or a family without table metrics.
    /// </summary>
    internal static FontMetrics2 FindByFamily(string englishName)
    {
        string key = NormalizeFamilyName(ResolveFamily(englishName));
        if (key.Length > 0 && Table.Value.TryGetValue(key, out var value))
        {
            return value;
        }
        return null;
    }

    /// <summary>
    /// Names a secondary metrics set and scale factor for two groups of families; any other family,
    /// or a missing target, gives null.
    /// </summary>
    internal (FontMetrics2 Metrics, double Factor)? Linked
    {
        get
        {
            string english = English;
            if (english == null)
            {
                return null;
            }
            if (english == StringTable.ez())
            {
                FontMetrics2 b = FindByFamily(StringTable.ew());
                if (b == null)
                {
                    return null;
                }
                return (Metrics: b, Factor: 1.0472895040369088);
            }
            if (english == StringTable.fO() || english == StringTable.JD() || english == StringTable.fP()
                || english == StringTable.ev() || english == StringTable.Je() || english == StringTable.JI())
            {
                FontMetrics2 b2 = FindByFamily(StringTable.eZ());
                if (b2 == null)
                {
                    return null;
                }
                return (Metrics: b2, Factor: 1.1);
            }
            return null;
        }
    }

    /// <summary>
    /// Unmapped glyphs without synthetic bold use FontMetrics.GetAdvance. Otherwise it takes the
    /// linked family's advance, the vertical one when synth is set, adds 3% and scales by the
    /// factor. Example: 1000 with factor 1.1 gives 1030*1.1 = 1133.
    /// </summary>
    internal long GetLinkedAdvance(int index, bool synth)
    {
        if (!synth && IsUnmappedGlyph(index))
        {
            return FontMetrics.GetAdvance(index, false);
        }
        (FontMetrics2, double) pair = Linked ?? default;
        int num = ((pair.Item1 == null) ? (-1) : (synth ? pair.Item1.GetVerticalAdvance(index) : pair.Item1.GetAdvance(index)));
        if (num < 0)
        {
            return -1L;
        }
        return (long)Math.Floor((double)(num + (num * 3 + 50) / 100) * pair.Item2 + 1E-09);
    }

    /// <summary>
    /// Returns table metrics only when FontMetrics reports the typeface as substituted.
    /// </summary>
    internal static FontMetrics2 FindForTypeface(string family, SKTypeface typeface)
    {
        if (typeface == null || !FontMetrics.IsSubstituted(typeface))
        {
            return null;
        }
        return FindByFamily(family);
    }

    static FontMetrics2()
    {
        // ExecutionAndPublication runs LoadTable on one thread only, and every caller shares its
        // result or its cached exception.
        Table = new Lazy<Dictionary<string, FontMetrics2>>(LoadTable, LazyThreadSafetyMode.ExecutionAndPublication);
        GdiTableNames = new string[]
        {
            StringTable.eX(), StringTable.ft(), StringTable.eZ(), StringTable.eY(), StringTable.Ji(), StringTable.ex(), StringTable.fU(), StringTable.ey(), StringTable.JJ(), StringTable.eW(),
            StringTable.fw(), StringTable.ew(), StringTable.IF(), StringTable.Jj(), StringTable.iq(), StringTable.iB(), StringTable.JK(), StringTable.fv(), StringTable.fW(), StringTable.fu(),
            StringTable.fV(), StringTable.Iv(), StringTable.IV(), StringTable.Ix(), StringTable.IX(), StringTable.fO(), StringTable.JD(), StringTable.fP(), StringTable.ev(), StringTable.Je(),
            StringTable.ez(), StringTable.JI()
        };
        // Known-name set checked by ResolveFamily, with the same ASCII case folding as the
        // substitutes.
        GdiFound = new HashSet<string>(GdiTableNames, OrdinalIgnoreCaseComparer.Instance);
        GdiSubstitutes = CreateSubstitutes();
    }

    private static readonly Lazy<Dictionary<string, FontMetrics2>> Table;

    internal static readonly string[] GdiTableNames;

    private static readonly HashSet<string> GdiFound;

    internal static readonly Dictionary<string, string> GdiSubstitutes;

    /// <summary>
    /// Folds only ASCII A to Z, so non-ASCII letters must match exactly. Hashing uses the folded
    /// string, so names that compare equal also hash equally.
    /// </summary>
    internal sealed class OrdinalIgnoreCaseComparer : IEqualityComparer<string>
    {
        internal static readonly OrdinalIgnoreCaseComparer Instance = new OrdinalIgnoreCaseComparer();

        internal static string ToAsciiLower(string s)
        {
            char[] array = s.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] >= 'A' && array[i] <= 'Z')
                {
                    array[i] = (char)(array[i] + 32);
                }
            }
            return new string(array);
        }

        /// <summary>
        /// Two nulls are equal; a null is never equal to a non-null string.
        /// </summary>
        public bool Equals(string x, string y)
        {
            if (x != null && y != null)
            {
                return string.Equals(ToAsciiLower(x), ToAsciiLower(y), StringComparison.Ordinal);
            }
            return x == y;
        }

        public int GetHashCode(string obj)
        {
            return StringComparer.Ordinal.GetHashCode(ToAsciiLower(obj));
        }
    }
}
