using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Barcodes;

/// <summary>
/// The engine's own GS1 DataBar Limited, Expanded and Expanded Stacked encoders (ISO/IEC 24724);
/// the other DataBar kinds are drawn by the barcode library. A symbol is returned as rows of
/// dark/light modules, separator rows included.
/// </summary>
internal static class DataBarEncoder
{
    public static bool IsDataBar(BarcodeKind kind)
        => kind is BarcodeKind.DataBarLimited or BarcodeKind.DataBarExpanded or BarcodeKind.DataBarExpandedStacked;

    /// <summary>Symbol characters (check character included) in one row of Expanded Stacked.</summary>
    internal const int StackedSegmentsPerRow = 4;

    public static bool[][] Encode(BarcodeKind kind, string text) => kind switch
    {
        BarcodeKind.DataBarLimited => [EncodeLimited(text)],
        BarcodeKind.DataBarExpanded => [Modules(ExpandedElements(text), false)],
        BarcodeKind.DataBarExpandedStacked => EncodeExpandedStacked(text),
        _ => throw new NotSupportedException(kind.ToString()),
    };

    /// <summary>n choose r.</summary>
    private static int Combins(int n, int r)
    {
        if (n < r || r < 0) return 0;
        long result = 1;
        for (var i = 1; i <= r; i++) result = result * (n - r + i) / i;
        return (int)result;
    }

    /// <summary>
    /// Element widths of value val in a character of n modules over the given number of elements,
    /// none wider than maxWidth; with noNarrow false at least one element is one module wide
    /// (ISO/IEC 24724 Annex B).
    /// </summary>
    internal static int[] Widths(int val, int n, int elements, int maxWidth, bool noNarrow)
    {
        var widths = new int[elements];
        var narrowMask = 0;
        int bar;
        for (bar = 0; bar < elements - 1; bar++)
        {
            int elmWidth;
            var subVal = 0;
            for (elmWidth = 1, narrowMask |= 1 << bar; ; elmWidth++, narrowMask &= ~(1 << bar))
            {
                subVal = Combins(n - elmWidth - 1, elements - bar - 2);
                if (!noNarrow && narrowMask == 0 && n - elmWidth - (elements - bar - 1) >= elements - bar - 1)
                {
                    subVal -= Combins(n - elmWidth - (elements - bar), elements - bar - 2);
                }

                if (elements - bar - 1 > 1)
                {
                    var lessVal = 0;
                    for (var mxwElement = n - elmWidth - (elements - bar - 2); mxwElement > maxWidth; mxwElement--)
                    {
                        lessVal += Combins(n - elmWidth - mxwElement - 1, elements - bar - 3);
                    }

                    subVal -= lessVal * (elements - 1 - bar);
                }
                else if (n - elmWidth > maxWidth)
                {
                    subVal--;
                }

                val -= subVal;
                if (val < 0) break;
            }

            val += subVal;
            n -= elmWidth;
            widths[bar] = elmWidth;
        }

        widths[bar] = n;
        return widths;
    }

    /// <summary>Modules of a row of alternating elements, the first one light.</summary>
    private static bool[] Modules(IReadOnlyList<int> elements, bool firstDark)
    {
        var modules = new List<bool>();
        var dark = firstDark;
        foreach (var width in elements)
        {
            for (var i = 0; i < width; i++) modules.Add(dark);
            dark = !dark;
        }

        return modules.ToArray();
    }

    // ---- Expanded -------------------------------------------------------------------------

    private static readonly int[] ExpandedGroupSum = [0, 348, 1388, 2948, 3988];
    private static readonly int[] ExpandedEvenTotal = [4, 20, 52, 104, 204];
    private static readonly int[] ExpandedOddModules = [12, 10, 8, 6, 4];
    private static readonly int[] ExpandedEvenModules = [5, 7, 9, 11, 13];
    private static readonly int[] ExpandedOddWidest = [7, 5, 4, 3, 1];
    private static readonly int[] ExpandedEvenWidest = [2, 4, 5, 6, 8];

    /// <summary>Finder patterns A to F, as read in odd-numbered pairs.</summary>
    private static readonly int[][] Finders = [[1, 8, 4, 1, 1], [3, 6, 4, 1, 1], [3, 4, 6, 1, 1], [3, 2, 8, 1, 1], [2, 6, 5, 1, 1], [2, 2, 9, 1, 1]];

    /// <summary>Finder pattern (0 = A ... 5 = F) of each pair, by number of pairs (2 to 11).</summary>
    private static readonly int[][] FinderSequences =
    [
        [0, 0],
        [0, 1, 1],
        [0, 2, 1, 3],
        [0, 4, 1, 3, 2],
        [0, 4, 1, 3, 3, 5],
        [0, 4, 1, 3, 4, 5, 5],
        [0, 0, 1, 1, 2, 2, 3, 3],
        [0, 0, 1, 1, 2, 2, 3, 4, 4],
        [0, 0, 1, 1, 2, 2, 3, 4, 5, 5],
        [0, 0, 1, 1, 2, 3, 3, 4, 4, 5, 5],
    ];

    /// <summary>8 element widths of a 17-module symbol character value (0 to 4095).</summary>
    private static int[] ExpandedCharacter(int value)
    {
        var group = value <= 347 ? 0 : value <= 1387 ? 1 : value <= 2947 ? 2 : value <= 3987 ? 3 : 4;
        var v = value - ExpandedGroupSum[group];
        var odd = Widths(v / ExpandedEvenTotal[group], ExpandedOddModules[group], 4, ExpandedOddWidest[group], false);
        var even = Widths(v % ExpandedEvenTotal[group], ExpandedEvenModules[group], 4, ExpandedEvenWidest[group], true);
        return [odd[0], even[0], odd[1], even[1], odd[2], even[2], odd[3], even[3]];
    }

    /// <summary>Checksum weight of element j of a character: 3^k mod 211 in weight row order.</summary>
    private static int Weight(int row, int element)
    {
        var weight = 1;
        for (var k = 0; k < row * 8 + element; k++) weight = weight * 3 % 211;
        return weight;
    }

    /// <summary>
    /// Symbol characters of the data, check character first, each as its 8 widths in reading
    /// order, and the finder of each pair.
    /// </summary>
    private static (List<int[]> Characters, int[] Finders) ExpandedCharacters(string text)
    {
        var bits = ExpandedBits(text);
        var dataCount = bits.Count / 12;
        var symbolCount = dataCount + 1;
        var pairCount = (symbolCount + 1) / 2;
        var sequence = FinderSequences[pairCount - 2];
        var characters = new List<int[]> { Array.Empty<int>() };
        var checksum = 0;
        for (var i = 0; i < dataCount; i++)
        {
            var value = 0;
            for (var b = 0; b < 12; b++) value = value << 1 | (bits[i * 12 + b] ? 1 : 0);
            var widths = ExpandedCharacter(value);
            characters.Add(widths);
            // Weight row from the character's pair: its finder, the pair's parity and its side.
            var s = i + 1;
            var pair = s / 2;
            var row = 4 * sequence[pair] + (pair % 2 == 0 ? 0 : 2) + (s % 2 == 0 ? 0 : 1) - 1;
            for (var j = 0; j < 8; j++) checksum += widths[j] * Weight(row, j);
        }

        characters[0] = ExpandedCharacter(211 * (symbolCount - 4) + checksum % 211);
        return (characters, sequence);
    }

    /// <summary>Elements of a single-row Expanded symbol, guards included, first element light.</summary>
    private static List<int> ExpandedElements(string text)
    {
        var (characters, sequence) = ExpandedCharacters(text);
        var elements = new List<int> { 1, 1 };
        for (var s = 0; s < characters.Count; s++)
        {
            elements.AddRange(PairPiece(characters, sequence, s));
        }

        elements.AddRange([1, 1]);
        return elements;
    }

    /// <summary>
    /// Character s in symbol order with the finder that follows a left character: left characters
    /// read forwards, right characters and the finders of even-numbered pairs mirrored.
    /// </summary>
    private static IEnumerable<int> PairPiece(List<int[]> characters, int[] sequence, int s)
    {
        var pair = s / 2;
        if (s % 2 == 0)
        {
            foreach (var width in characters[s]) yield return width;
            var finder = Finders[sequence[pair]];
            foreach (var width in pair % 2 == 0 ? finder : finder.Reverse()) yield return width;
        }
        else
        {
            foreach (var width in characters[s].Reverse()) yield return width;
        }
    }

    /// <summary>
    /// Rows of 4 symbol characters; even rows run right to left, and separator rows lie between
    /// the rows.
    /// </summary>
    private static bool[][] EncodeExpandedStacked(string text)
    {
        var (characters, sequence) = ExpandedCharacters(text);
        var pairsPerRow = StackedSegmentsPerRow / 2;
        var pairCount = sequence.Length;
        var rowCount = (pairCount + pairsPerRow - 1) / pairsPerRow;
        var rows = new List<bool[]>();
        var width = 0;
        for (var r = 0; r < rowCount; r++)
        {
            var pieces = new List<int[]>();
            for (var p = r * pairsPerRow; p < Math.Min(pairCount, (r + 1) * pairsPerRow); p++)
            {
                var piece = PairPiece(characters, sequence, 2 * p).ToList();
                if (2 * p + 1 < characters.Count) piece.AddRange(PairPiece(characters, sequence, 2 * p + 1));
                pieces.Add(piece.ToArray());
            }

            // Rows with an even number run right to left, pairs and their elements reversed, and
            // start dark; an incomplete even last row runs left to right after a wider space.
            var number = r + 1;
            var incompleteLast = number == rowCount && pairCount != number * pairsPerRow;
            var reversed = !(pairsPerRow % 2 == 1 || number % 2 == 1 || (incompleteLast && (number * pairsPerRow - pairCount) % 2 == 1));
            var special = incompleteLast && number % 2 == 0 && pairsPerRow % 2 == 0;
            var elements = new List<int> { special ? 2 : 1, 1 };
            foreach (var piece in reversed ? Enumerable.Reverse(pieces) : pieces)
            {
                elements.AddRange(reversed ? piece.Reverse() : piece);
            }

            elements.AddRange([1, 1]);
            var modules = Modules(elements, number % 2 == 0 && !special);
            width = Math.Max(width, modules.Length);
            rows.Add(modules);
        }

        var result = new List<bool[]>();
        for (var r = 0; r < rows.Count; r++)
        {
            var row = new bool[width];
            Array.Copy(rows[r], row, rows[r].Length);
            if (r > 0)
            {
                result.Add(Separator(row));
            }

            result.Add(row);
        }

        return result.ToArray();
    }

    /// <summary>Complement of a row, light over the four modules at each end.</summary>
    private static bool[] Separator(bool[] row)
    {
        var separator = row.Select(dark => !dark).ToArray();
        for (var i = 0; i < Math.Min(4, separator.Length); i++)
        {
            separator[i] = false;
            separator[^(i + 1)] = false;
        }

        return separator;
    }

    /// <summary>
    /// Binary data of the general-purpose encodation method: linkage flag, method, the variable
    /// length field, then the element string in numeric, alphanumeric and ISO 646 modes, padded
    /// to whole 12-bit characters (3 to 21 of them).
    /// </summary>
    internal static List<bool> ExpandedBits(string text)
    {
        var data = Gs1Encoder.ToElementString(text);
        if (data.Length == 0) throw new ArgumentException(nameof(text));
        var bits = new List<bool>();
        void Put(int value, int count)
        {
            for (var i = count - 1; i >= 0; i--) bits.Add((value >> i & 1) != 0);
        }

        Put(0, 1);
        Put(0, 2);
        Put(0, 2);
        const char fnc1 = Gs1Encoder.Fnc1;
        bool IsNumeric(char c) => c is >= '0' and <= '9' or fnc1;
        int NumericValue(char c) => c == fnc1 ? 10 : c - '0';
        bool IsAlpha(char c) => c is >= '0' and <= '9' or >= 'A' and <= 'Z' or '*' or ',' or '-' or '.' or '/' or fnc1;
        const string Iso = "!\"%&'()*+,-./:;<=>?_ ";
        bool NumericAhead(int i, int count)
        {
            for (var k = 0; k < count; k++)
            {
                if (i + k >= data.Length || !IsNumeric(data[i + k])) return false;
            }

            return true;
        }

        var mode = 0; // 0 numeric, 1 alphanumeric, 2 ISO 646
        var pos = 0;
        while (pos < data.Length)
        {
            var c = data[pos];
            if (mode == 0)
            {
                if (pos + 1 < data.Length && IsNumeric(c) && IsNumeric(data[pos + 1]) && !(c == fnc1 && data[pos + 1] == fnc1))
                {
                    Put(11 * NumericValue(c) + NumericValue(data[pos + 1]) + 8, 7);
                    pos += 2;
                    continue;
                }

                Put(0, 4);
                mode = 1;
                continue;
            }

            if (NumericAhead(pos, 4) || (pos + 2 == data.Length && NumericAhead(pos, 2)))
            {
                Put(0, 3);
                mode = 0;
                continue;
            }

            if (mode == 1)
            {
                if (!IsAlpha(c))
                {
                    Put(0b00100, 5);
                    mode = 2;
                    continue;
                }

                if (c == fnc1) Put(15, 5);
                else if (c is >= '0' and <= '9') Put(c - '0' + 5, 5);
                else if (c is >= 'A' and <= 'Z') Put(c - 'A' + 32, 6);
                else Put(58 + "*,-./".IndexOf(c), 6);
                pos++;
                continue;
            }

            if (c == fnc1) Put(15, 5);
            else if (c is >= '0' and <= '9') Put(c - '0' + 5, 5);
            else if (c is >= 'A' and <= 'Z') Put(c - 'A' + 64, 7);
            else if (c is >= 'a' and <= 'z') Put(c - 'a' + 90, 7);
            else if (Iso.IndexOf(c) is var index and >= 0) Put(232 + index, 8);
            else throw new ArgumentException($"Character '{c}' cannot be encoded in GS1 DataBar Expanded.", nameof(text));
            pos++;
        }

        // Padding: a latch out of numeric mode, then 00100 repeated, to whole characters.
        var length = Math.Max(36, (bits.Count + 11) / 12 * 12);
        if (length > 252) throw new ArgumentException("Data too long for GS1 DataBar Expanded.", nameof(text));
        if (mode == 0 && bits.Count + 4 <= length) Put(0, 4);
        var padStart = bits.Count;
        while (bits.Count < length) bits.Add((bits.Count - padStart) % 5 == 2);
        // Variable length field: parity of the symbol character count, and more than 14 or not.
        var symbols = length / 12 + 1;
        bits[3] = symbols % 2 == 1;
        bits[4] = symbols > 14;
        return bits;
    }

    // ---- Limited --------------------------------------------------------------------------

    private static readonly int[] LimitedGroupSum = [0, 183064, 820064, 1000776, 1491021, 1979845, 1996939];
    private static readonly int[] LimitedEvenTotal = [28, 728, 6454, 203, 2408, 1, 16632];
    private static readonly int[] LimitedOddModules = [17, 13, 9, 15, 11, 19, 7];
    private static readonly int[] LimitedEvenModules = [9, 13, 17, 11, 15, 7, 19];
    private static readonly int[] LimitedOddWidest = [6, 5, 3, 5, 4, 8, 1];
    private static readonly int[] LimitedEvenWidest = [3, 4, 6, 4, 5, 1, 8];

    /// <summary>14 element widths of a 26-module Limited character value (0 to 2013570).</summary>
    internal static int[] LimitedCharacter(int value)
    {
        var group = LimitedGroupSum.Length - 1;
        while (value < LimitedGroupSum[group]) group--;
        var v = value - LimitedGroupSum[group];
        var odd = Widths(v / LimitedEvenTotal[group], LimitedOddModules[group], 7, LimitedOddWidest[group], true);
        var even = Widths(v % LimitedEvenTotal[group], LimitedEvenModules[group], 7, LimitedEvenWidest[group], false);
        var widths = new int[14];
        for (var i = 0; i < 7; i++)
        {
            widths[2 * i] = odd[i];
            widths[2 * i + 1] = even[i];
        }

        return widths;
    }

    /// <summary>
    /// Left and right characters of the 13-digit item number (a GTIN-14 without its check digit,
    /// leading digit 0 or 1; "(01)" and a given check digit are accepted) and the modulo-89
    /// checksum over their widths, weighted by powers of 3.
    /// </summary>
    internal static (int[] Left, int[] Right, int Checksum) LimitedCharacters(string text)
    {
        var digits = text.StartsWith("(01)", StringComparison.Ordinal) ? text[4..] : text;
        if (digits.Length == 14) digits = digits[..13];
        if (digits.Length is 0 or > 13 || !digits.All(char.IsAsciiDigit))
            throw new ArgumentException("GS1 DataBar Limited takes 13 digits.", nameof(text));
        var value = long.Parse(digits, System.Globalization.CultureInfo.InvariantCulture);
        if (value > 1_999_999_999_999L) throw new ArgumentException("GS1 DataBar Limited item numbers start with 0 or 1.", nameof(text));
        var left = LimitedCharacter((int)(value / 2013571));
        var right = LimitedCharacter((int)(value % 2013571));
        var checksum = 0;
        var weight = 1;
        foreach (var width in left.Concat(right))
        {
            checksum += width * weight;
            weight = weight * 3 % 89;
        }

        return (left, right, checksum % 89);
    }

    /// <summary>
    /// Guard, left character, check character, right character, guard, then five light modules.
    /// </summary>
    private static bool[] EncodeLimited(string text)
    {
        var (left, right, checksum) = LimitedCharacters(text);
        var elements = new List<int> { 1, 1 };
        elements.AddRange(left);
        elements.AddRange(LimitedChecks.Skip(checksum * 14).Take(14));
        elements.AddRange(right);
        elements.AddRange([1, 1, 5]);
        return Modules(elements, false);
    }

    /// <summary>The 89 check character patterns (ISO/IEC 24724), 14 elements each, by checksum.</summary>
    private static readonly int[] LimitedChecks =
    [
        1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 3, 3, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 3, 2, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 1, 1, 3, 3, 1, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 2, 1, 1, 3, 2, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 2, 1, 2, 3, 1, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 3, 1, 1, 3, 1, 1, 1,
        1, 1, 1, 1, 1, 2, 1, 1, 1, 1, 3, 2, 1, 1,
        1, 1, 1, 1, 1, 2, 1, 1, 1, 2, 3, 1, 1, 1,
        1, 1, 1, 1, 1, 2, 1, 2, 1, 1, 3, 1, 1, 1,
        1, 1, 1, 1, 1, 3, 1, 1, 1, 1, 3, 1, 1, 1,
        1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 3, 2, 1, 1,
        1, 1, 1, 2, 1, 1, 1, 1, 1, 2, 3, 1, 1, 1,
        1, 1, 1, 2, 1, 1, 1, 2, 1, 1, 3, 1, 1, 1,
        1, 1, 1, 2, 1, 2, 1, 1, 1, 1, 3, 1, 1, 1,
        1, 1, 1, 3, 1, 1, 1, 1, 1, 1, 3, 1, 1, 1,
        1, 2, 1, 1, 1, 1, 1, 1, 1, 1, 3, 2, 1, 1,
        1, 2, 1, 1, 1, 1, 1, 1, 1, 2, 3, 1, 1, 1,
        1, 2, 1, 1, 1, 1, 1, 2, 1, 1, 3, 1, 1, 1,
        1, 2, 1, 1, 1, 2, 1, 1, 1, 1, 3, 1, 1, 1,
        1, 2, 1, 2, 1, 1, 1, 1, 1, 1, 3, 1, 1, 1,
        1, 3, 1, 1, 1, 1, 1, 1, 1, 1, 3, 1, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 1, 2, 1, 2, 3, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 1, 2, 3, 2, 1, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 2, 2, 1, 2, 2, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 1, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 3, 2, 1, 2, 1, 1, 1,
        1, 1, 1, 1, 1, 2, 1, 1, 2, 1, 2, 2, 1, 1,
        1, 1, 1, 1, 1, 2, 1, 1, 2, 2, 2, 1, 1, 1,
        1, 1, 1, 1, 1, 2, 1, 2, 2, 1, 2, 1, 1, 1,
        1, 1, 1, 1, 1, 3, 1, 1, 2, 1, 2, 1, 1, 1,
        1, 1, 1, 2, 1, 1, 1, 1, 2, 1, 2, 2, 1, 1,
        1, 1, 1, 2, 1, 1, 1, 1, 2, 2, 2, 1, 1, 1,
        1, 1, 1, 2, 1, 1, 1, 2, 2, 1, 2, 1, 1, 1,
        1, 1, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 1, 1,
        1, 1, 1, 3, 1, 1, 1, 1, 2, 1, 2, 1, 1, 1,
        1, 2, 1, 1, 1, 1, 1, 1, 2, 1, 2, 2, 1, 1,
        1, 2, 1, 1, 1, 1, 1, 1, 2, 2, 2, 1, 1, 1,
        1, 2, 1, 1, 1, 1, 1, 2, 2, 1, 2, 1, 1, 1,
        1, 2, 1, 1, 1, 2, 1, 1, 2, 1, 2, 1, 1, 1,
        1, 2, 1, 2, 1, 1, 1, 1, 2, 1, 2, 1, 1, 1,
        1, 3, 1, 1, 1, 1, 1, 1, 2, 1, 2, 1, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 1, 3, 1, 1, 3, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 1, 3, 2, 1, 2, 1, 1,
        1, 1, 1, 1, 1, 1, 1, 2, 3, 1, 1, 2, 1, 1,
        1, 1, 1, 2, 1, 1, 1, 1, 3, 1, 1, 2, 1, 1,
        1, 2, 1, 1, 1, 1, 1, 1, 3, 1, 1, 2, 1, 1,
        1, 1, 1, 1, 1, 1, 2, 1, 1, 1, 2, 3, 1, 1,
        1, 1, 1, 1, 1, 1, 2, 1, 1, 2, 2, 2, 1, 1,
        1, 1, 1, 1, 1, 1, 2, 1, 1, 3, 2, 1, 1, 1,
        1, 1, 1, 1, 1, 1, 2, 2, 1, 1, 2, 2, 1, 1,
        1, 1, 1, 2, 1, 1, 2, 1, 1, 1, 2, 2, 1, 1,
        1, 1, 1, 2, 1, 1, 2, 1, 1, 2, 2, 1, 1, 1,
        1, 1, 1, 2, 1, 1, 2, 2, 1, 1, 2, 1, 1, 1,
        1, 1, 1, 2, 1, 2, 2, 1, 1, 1, 2, 1, 1, 1,
        1, 1, 1, 3, 1, 1, 2, 1, 1, 1, 2, 1, 1, 1,
        1, 2, 1, 1, 1, 1, 2, 1, 1, 1, 2, 2, 1, 1,
        1, 2, 1, 1, 1, 1, 2, 1, 1, 2, 2, 1, 1, 1,
        1, 2, 1, 2, 1, 1, 2, 1, 1, 1, 2, 1, 1, 1,
        1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 2, 3, 1, 1,
        1, 1, 1, 1, 2, 1, 1, 1, 1, 2, 2, 2, 1, 1,
        1, 1, 1, 1, 2, 1, 1, 1, 1, 3, 2, 1, 1, 1,
        1, 1, 1, 1, 2, 1, 1, 2, 1, 1, 2, 2, 1, 1,
        1, 1, 1, 1, 2, 1, 1, 2, 1, 2, 2, 1, 1, 1,
        1, 1, 1, 1, 2, 2, 1, 1, 1, 1, 2, 2, 1, 1,
        1, 2, 1, 1, 2, 1, 1, 1, 1, 1, 2, 2, 1, 1,
        1, 2, 1, 1, 2, 1, 1, 1, 1, 2, 2, 1, 1, 1,
        1, 2, 1, 1, 2, 1, 1, 2, 1, 1, 2, 1, 1, 1,
        1, 2, 1, 1, 2, 2, 1, 1, 1, 1, 2, 1, 1, 1,
        1, 2, 1, 2, 2, 1, 1, 1, 1, 1, 2, 1, 1, 1,
        1, 3, 1, 1, 2, 1, 1, 1, 1, 1, 2, 1, 1, 1,
        1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 2, 3, 1, 1,
        1, 1, 2, 1, 1, 1, 1, 1, 1, 2, 2, 2, 1, 1,
        1, 1, 2, 1, 1, 1, 1, 1, 1, 3, 2, 1, 1, 1,
        1, 1, 2, 1, 1, 1, 1, 2, 1, 1, 2, 2, 1, 1,
        1, 1, 2, 1, 1, 1, 1, 2, 1, 2, 2, 1, 1, 1,
        1, 1, 2, 1, 1, 1, 1, 3, 1, 1, 2, 1, 1, 1,
        1, 1, 2, 1, 1, 2, 1, 1, 1, 1, 2, 2, 1, 1,
        1, 1, 2, 1, 1, 2, 1, 1, 1, 2, 2, 1, 1, 1,
        1, 1, 2, 2, 1, 1, 1, 1, 1, 1, 2, 2, 1, 1,
        2, 1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 2, 1, 1,
        2, 1, 1, 1, 1, 1, 1, 1, 1, 3, 2, 1, 1, 1,
        2, 1, 1, 1, 1, 1, 1, 2, 1, 1, 2, 2, 1, 1,
        2, 1, 1, 1, 1, 1, 1, 2, 1, 2, 2, 1, 1, 1,
        2, 1, 1, 1, 1, 1, 1, 3, 1, 1, 2, 1, 1, 1,
        2, 1, 1, 1, 1, 2, 1, 1, 1, 2, 2, 1, 1, 1,
        2, 1, 1, 1, 1, 2, 1, 2, 1, 1, 2, 1, 1, 1,
        2, 1, 1, 2, 1, 1, 1, 1, 1, 2, 2, 1, 1, 1,
        2, 1, 1, 1, 1, 1, 1, 1, 2, 2, 1, 2, 1, 1,
    ];
}
