/*
 * Collects every embedded CID font in a document, gives each a short numbered resource name, cuts
 * its font program down to the glyphs its CID-to-glyph map lists (plus glyph 0 and any composite
 * components), and prefixes its base font name with a six-letter tag computed from the subset
 * bytes. SubsetFonts drives the work: it reads private font and page fields by reflection and
 * hands the font bytes to SubsetFontFile. BuildSubset parses the table directory, rebuilds the
 * glyph, location, head, post and optional character-map tables, and reassembles the file with
 * fresh checksums. After all fonts are done, each page's content stream is rewritten so its
 * font-selection lines use the new names.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using App.Pdf.Core;
using App.Pdf.Strings;

namespace App.Pdf;

/// <summary>
/// Shrinks each embedded font to the glyphs the document uses, gives the font resources short
/// names and tags the subset fonts.
/// </summary>
static class FontSubsetter
{
    /// <summary>
    /// Private instance fields looked up by reflection. A lookup that finds nothing leaves null,
    /// and SubsetFonts then skips the subsetting step or the content-stream rewrite instead of
    /// failing.
    /// </summary>
    static readonly FieldInfo? CidToGid = typeof(EmbeddedCidFont).GetField(StringTable.GetString093(), BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo? CidToUnicode = typeof(EmbeddedCidFont).GetField(StringTable.GetString092(), BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo? ContentStream = typeof(PdfGraphics2D).GetField(StringTable.GetString087(), BindingFlags.NonPublic | BindingFlags.Instance);

    // Tables left out of the subset.
    static readonly string[] DroppedTables = new[]
    {
        StringTable.GetString052(), StringTable.GetString131(), StringTable.GetString132(), StringTable.GetString133(),
        StringTable.GetString134(), StringTable.GetString135(), StringTable.GetString136(), StringTable.GetString137(),
        StringTable.GetString119(), StringTable.GetString120(), StringTable.GetString121(), StringTable.GetString122(),
        StringTable.GetString123(), StringTable.GetString124(), StringTable.GetString125(), StringTable.GetString126(),
        StringTable.GetString127(), StringTable.GetString128(), StringTable.GetString129(), StringTable.GetString130(),
        StringTable.GetString118()
    };

    /// <summary>
    /// Renaming and subsetting are independent: a font is renamed even when its data cannot be
    /// subset, and the pages are rewritten for every rename recorded.
    /// </summary>
    internal static void SubsetFonts(PdfDocument document, IReadOnlyList<PdfGraphics2D> pages)
    {
        List<EmbeddedCidFont> fonts = new();

        foreach (var value in document) {
            if (value is EmbeddedCidFont f) {
                fonts.Add(f);
            }
        }

        // Nothing to rename or subset, so the page content streams are left untouched.
        if (fonts.Count == 0) {
            return;
        }

        // Old resource name to new one, used afterwards by RewriteFontReferences on every page.
        Dictionary<string, string> renames = new(StringComparer.Ordinal);

        for (var i = 0; i < fonts.Count; i++) {
            EmbeddedCidFont font = fonts[i];
            // The suffix is the 1-based position in document order, so the first font gets the
            // suffix 1, the third the suffix 3.
            var prefix = StringTable.GetString220() + (i + 1).ToString(CultureInfo.InvariantCulture);
            var baseName = font.Name?.Value;

            // A font that already carries its target name, or has no name, is not recorded, so its
            // content references stay as they are.
            if (baseName != null && baseName != prefix) {
                renames[baseName] = prefix;
                font.Name = new PdfName(prefix);

                // A descendant named with the string-table text followed by the old name is given
                // the same text followed by the new prefix, so parent and descendant stay in step.
                foreach (var item in font.DescendantFonts) {
                    if (item is PdfFont cid && cid.Name?.Value == StringTable.GetString221() + baseName)
                        cid.Name = new PdfName(StringTable.GetString221() + prefix);
                }
            }

            // The ArrayList is indexed by CID and holds glyph ids; the Hashtable maps CID to
            // Unicode code point.
            var map = CidToGid?.GetValue(font) as ArrayList;
            Hashtable? cidToUnicode = CidToUnicode?.GetValue(font) as Hashtable;

            if (map == null || cidToUnicode == null || font.Parser?.FontData is not { } data) {
                continue;
            }

            // Unicode code point → glyph, for the rebuilt cmap.
            SortedDictionary<int, int> remap = new();

            foreach (DictionaryEntry entry in cidToUnicode) {
                // CID 0 and CIDs outside the map are skipped. If two CIDs share a code point, the
                // one enumerated last wins, and Hashtable enumeration order is not defined.
                if (entry.Key is int cid && entry.Value is int unicode && cid > 0 && cid < map.Count) {
                    remap[unicode] = (int)map[cid]!;
                }
            }

            // Every glyph id in the map is asked for, so the subset keeps exactly the glyphs this
            // font's CIDs reach.
            byte[]? subset = SubsetFontFile(data, map.Cast<int>(), remap);

            if (subset == null) {
                continue;
            }

            // A null result leaves the original font file in place; only a successful subset
            // replaces the stream data.
            font.FontFileStream!.SetData(subset);

            // Six uppercase letters derived from the subset form the subset tag.
            var baseFont = font.BaseFont?.Value;

            // The tag is applied only when there is a base font name and the first descendant is a
            // PdfFont.
            if (baseFont == null || font.DescendantFonts.Count <= 0 || font.DescendantFonts[0] is not PdfFont descendant) {
                continue;
            }

            // The tag depends only on the subset bytes, so the same subset always gets the same
            // name. The parent, the descendant and the descriptor all receive the same PdfName so
            // they agree.
            PdfName tag = new(ComputeTagHash(subset) + StringTable.GetString222() + baseFont);
            font.BaseFont = tag;
            descendant.BaseFont = tag;

            if (descendant.FontDescriptor is { } descriptor) {
                descriptor.FontName = tag;
            }
        }

        // With no renames there is nothing to retarget in the content streams; without the
        // reflected field the streams cannot be reached.
        if (renames.Count == 0 || ContentStream == null) {
            return;
        }

        // Point the content streams' /EF<n> references to the renamed fonts.
        foreach (var page in pages) {
            // Pages whose content field is not a MemoryStream are skipped.
            if (ContentStream.GetValue(page) is not MemoryStream content) {
                continue;
            }

            var bytes = content.ToArray();
            var rewritten = RewriteFontReferences(bytes, renames);

            // RewriteFontReferences returns the same array instance when no line matched, so this
            // reference comparison skips pages that need no change.
            if (rewritten != bytes) {
                // The rewritten bytes go into a new PdfStream that replaces the private field,
                // rather than being written into the old MemoryStream.
                PdfStream stream = new();
                stream.Write(rewritten, 0, rewritten.Length);
                ContentStream.SetValue(page, stream);
            }
        }
    }

    /// <summary>An uppercase six-letter tag derived deterministically from the font data.</summary>
    internal static string ComputeTagHash(byte[] data)
    {
        // Each of the first six SHA-256 bytes is reduced modulo 26 and added to 65 ('A'). For
        // example, a byte of 31 gives 31 % 26 = 5, which is 'F'.
        var hash = SHA256.HashData(data);
        Span<char> tag = stackalloc char[6];

        for (var i = 0; i < 6; i++) {
            tag[i] = (char)(65 + (hash[i] % 26));
        }

        return new string(tag);
    }

    /// <summary>
    /// Renames the font in lines that start with <c>/EF</c> and digits and end with <c> Tf</c>;
    /// every other byte is kept as it is.
    /// </summary>
    internal static byte[] RewriteFontReferences(byte[] content, IReadOnlyDictionary<string, string> renames)
    {
        // rebuilt stays null until the first matching line, so content with no match is returned
        // as the same array without any copy.
        List<byte>? rebuilt = null;
        var pos = 0;

        while (pos < content.Length) {
            // A line runs from pos up to and including its '\n'. The last line, if it has no
            // newline, runs to the end of the content.
            var index = Array.IndexOf(content, (byte)'\n', pos);
            var end = index < 0 ? content.Length : index + 1;
            string? retarget = null;
            var hackLength = 0;

            // The line must start with "/EF" and have at least one more byte after it.
            if (content.Length - pos > 3 && content[pos] == '/' && content[pos + 1] == 'E' && content[pos + 2] == 'F') {
                var f = pos + 3;
                // Advances f past the digits after "EF"; f stops at the first non-digit or at the
                // line end.
                while (f < end && content[f] >= '0' && content[f] <= '9') {
                    f++;
                }

                // lineEnd excludes the '\n' and a trailing '\r', so CRLF lines match the " Tf"
                // ending too.
                var lineEnd = index < 0 ? content.Length : index;
                if (lineEnd > pos && content[lineEnd - 1] == '\r') {
                    lineEnd--;
                }

                // At least one digit, a space directly after the digits, and " Tf" at the end of
                // the line. For "/EF12 9 Tf\n" f stops at the space, so the name is "EF12" and
                // hackLength is 4; if renames maps "EF12", the line becomes "/" + the new name + "
                // 9 Tf\n".
                if (f > pos + 3 && f < lineEnd && content[f] == ' ' && lineEnd - pos > 3
                    && content[lineEnd - 3] == ' ' && content[lineEnd - 2] == 'T' && content[lineEnd - 1] == 'f') {
                    var name = Encoding.ASCII.GetString(content, pos + 1, f - pos - 1);

                    if (renames.TryGetValue(name, out var prefix)) {
                        retarget = prefix;
                        hackLength = f - pos - 1;
                    }
                }
            }

            if (retarget != null) {
                // On the first match, every byte before this line is copied so the output keeps
                // the earlier content.
                rebuilt ??= new List<byte>(content.Take(pos));
                rebuilt.Add((byte)'/');
                rebuilt.AddRange(Encoding.ASCII.GetBytes(retarget));
                // Only the old name is replaced; the operands, the operator and the line ending
                // are copied as they were.
                for (var i = pos + 1 + hackLength; i < end; i++) {
                    rebuilt.Add(content[i]);
                }
            } else if (rebuilt != null) {
                for (var i = pos; i < end; i++) {
                    rebuilt.Add(content[i]);
                }
            }

            pos = end;
        }

        return rebuilt?.ToArray() ?? content;
    }

    /// <summary>Returns the subset font file, or null when the font cannot be subset.</summary>
    internal static byte[]? SubsetFontFile(byte[] data, IEnumerable<int> glyphs, IReadOnlyDictionary<int, int> unicodeToGlyph)
    {
        try {
            // Malformed input shows up as out-of-range reads, failed checked casts or bad argument
            // values while parsing. These are turned into null so the caller keeps the original
            // font.
            return BuildSubset(data, glyphs, unicodeToGlyph);
        } catch (Exception ex) when (ex is ArgumentException || ex is IndexOutOfRangeException || ex is OverflowException || ex is InvalidDataException) {
            return null;
        }
    }

    static byte[]? BuildSubset(byte[] data, IEnumerable<int> glyphs, IReadOnlyDictionary<int, int> unicodeToGlyph)
    {
        // Smaller than the 12-byte offset-table header.
        if (data.Length < 12) {
            return null;
        }

        var version = ReadUInt32(data, 0);

        // Only these two version values are accepted; any other font flavour gives null.
        if (version != 0x00010000 && version != 0x74727565) {
            return null;
        }

        // Each directory record is 16 bytes: tag, checksum, offset and length, starting after the
        // 12-byte header. Values above int.MaxValue fail the checked casts, and a later duplicate
        // tag overwrites an earlier one.
        var tableCount = ReadUInt16(data, 4);
        SortedDictionary<string, byte[]> tables = new(StringComparer.Ordinal);

        for (var i = 0; i < tableCount; i++) {
            var entry = 12 + i * 16;
            var tag = Encoding.ASCII.GetString(data, entry, 4);
            var start = checked((int)ReadUInt32(data, entry + 8));
            var length = checked((int)ReadUInt32(data, entry + 12));

            if (start < 0 || length < 0 || start + length > data.Length) {
                return null;
            }

            var table = new byte[length];
            Buffer.BlockCopy(data, start, table, 0, length);
            tables[tag] = table;
        }

        // Any missing required table gives null.
        foreach (var required in new[] { StringTable.GetString038(), StringTable.GetString042(), StringTable.GetString113(), StringTable.GetString114(), StringTable.GetString040(), StringTable.GetString049() }) {
            if (!tables.ContainsKey(required)) {
                return null;
            }
        }

        // The presence of any of these tables gives null.
        foreach (var unsupported in new[] { StringTable.GetString115(), StringTable.GetString116(), StringTable.GetString223(), StringTable.GetString224(), StringTable.GetString225(), StringTable.GetString226(), StringTable.GetString227() }) {
            if (tables.ContainsKey(unsupported)) {
                return null;
            }
        }

        // Tables that are neither dropped here nor rebuilt below are copied into the output
        // unchanged.
        foreach (var dropped in DroppedTables) {
            tables.Remove(dropped);
        }

        var head = tables[StringTable.GetString038()];
        var maxp = tables[StringTable.GetString042()];
        var loca = tables[StringTable.GetString113()];
        var glyf = tables[StringTable.GetString114()];

        // The glyph count comes from offset 4 of maxp, and the location format flag from offset 50
        // of head. Short location entries store half the offset, hence the doubling below.
        var glyphCount = ReadUInt16(maxp, 4);
        var longOffsets = ReadUInt16(head, 50) != 0;

        // There must be glyphCount + 1 entries; for example, 100 glyphs in short form need 202
        // bytes.
        if (loca.Length < (glyphCount + 1) * (longOffsets ? 4 : 2)) {
            return null;
        }

        var offsets = new int[glyphCount + 1];

        for (var i = 0; i <= glyphCount; i++) {
            offsets[i] = longOffsets ? checked((int)ReadUInt32(loca, i * 4)) : ReadUInt16(loca, i * 2) * 2;
        }

        // Offsets must not decrease and must stay within the glyph table, so each glyph's byte
        // range is valid for the copy below.
        for (var i = 0; i < glyphCount; i++) {
            if (offsets[i] > offsets[i + 1] || offsets[i + 1] > glyf.Length) {
                return null;
            }
        }

        // Glyph 0 is always kept. Ids outside the font's glyph range are ignored.
        HashSet<int> keep = new() { 0 };

        foreach (var glyph in glyphs) {
            if (glyph >= 0 && glyph < glyphCount) {
                keep.Add(glyph);
            }
        }

        // Composite glyphs pull in their components.
        Queue<int> pending = new(keep);

        while (pending.Count > 0) {
            var glyph = pending.Dequeue();

            // A non-empty glyph whose first signed 16-bit value is negative is composite; its
            // component records start after the 10-byte glyph header.
            if (offsets[glyph] != offsets[glyph + 1] && (short)ReadUInt16(glyf, offsets[glyph]) < 0) {
                var position = offsets[glyph] + 10;
                int flags;

                do {
                    flags = ReadUInt16(glyf, position);
                    var component = ReadUInt16(glyf, position + 2);

                    // keep.Add returns false for a glyph already kept, so each glyph is queued at
                    // most once and cyclic references still end.
                    if (component < glyphCount && keep.Add(component)) {
                        pending.Enqueue(component);
                    }

                    // Each record is 4 bytes of flags and glyph index, then 2 or 4 bytes of
                    // arguments (flag 1), then 0, 2, 4 or 8 bytes of transform (flags 8, 64, 128).
                    // For example, flags 0x21 advance 4 + 4 + 0 = 8 bytes, and bit 32 means
                    // another record follows.
                    position += 4 + ((flags & 1) != 0 ? 4 : 2) + ((flags & 8) != 0 ? 2 : (flags & 64) != 0 ? 4 : (flags & 128) != 0 ? 8 : 0);
                } while ((flags & 32) != 0);
            }
        }

        using MemoryStream newGlyf = new();
        // The new location table is always in long form. A dropped glyph gets the same offset as
        // the next one, that is zero length, so glyph ids do not change.
        var newLoca = new byte[(glyphCount + 1) * 4];

        for (var i = 0; i < glyphCount; i++) {
            WriteUInt32(newLoca, i * 4, (uint)newGlyf.Length);

            if (keep.Contains(i)) {
                newGlyf.Write(glyf, offsets[i], offsets[i + 1] - offsets[i]);
            }

            // Pads each glyph to a multiple of 4 bytes.
            while ((newGlyf.Length & 3) != 0) {
                newGlyf.WriteByte(0);
            }
        }

        // The final entry holds the total length of the new glyph table.
        WriteUInt32(newLoca, glyphCount * 4, (uint)newGlyf.Length);
        tables[StringTable.GetString114()] = newGlyf.ToArray();
        tables[StringTable.GetString113()] = newLoca;

        // A character map is rebuilt only when the font had one, and it lists only the mappings
        // whose glyph was kept.
        if (tables.ContainsKey(StringTable.GetString046())) {
            tables[StringTable.GetString046()] = BuildCmap(unicodeToGlyph.Where(pair => pair.Value < glyphCount && keep.Contains(pair.Value)));
        }

        // Sets the location format to long, to match newLoca, and zeroes the checksum adjustment
        // at offset 8 before the whole-file checksum is taken.
        head = (byte[])head.Clone();
        head[50] = 0;
        head[51] = 1;
        WriteUInt32(head, 8, 0u);
        tables[StringTable.GetString038()] = head;

        // Keeps only the 32-byte header and sets version 3.0, which carries no glyph names. A
        // table shorter than 32 bytes is left as it is.
        if (tables.TryGetValue(StringTable.GetString045(), out var post) && post.Length >= 32) {
            var shortPost = post.Take(32).ToArray();
            WriteUInt32(shortPost, 0, 0x00030000u);
            tables[StringTable.GetString045()] = shortPost;
        }

        // Header, directory, then each table padded to 4 bytes: adding 3 and masking with -4
        // rounds 13 up to 16.
        var font = new byte[12 + tables.Count * 16 + tables.Values.Sum(bytes => (bytes.Length + 3) & -4)];
        WriteUInt32(font, 0, 0x00010000u);
        WriteUInt16(font, 4, tables.Count);

        // searchRange is the largest power of two not above the table count. For 11 tables that is
        // 8, so the fields are 128, 3 and 176 − 128 = 48.
        var searchRange = 1;
        var entrySelector = 0;

        while (searchRange * 2 <= tables.Count) {
            searchRange *= 2;
            entrySelector++;
        }

        WriteUInt16(font, 6, searchRange * 16);
        WriteUInt16(font, 8, entrySelector);
        WriteUInt16(font, 10, tables.Count * 16 - searchRange * 16);

        var directoryOffset = 12;
        var dataOffset = 12 + tables.Count * 16;
        var headOffset = 0;

        // The SortedDictionary yields tags in ordinal order, so the directory comes out sorted by
        // tag.
        foreach (var table in tables) {
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(table.Key), 0, font, directoryOffset, 4);
            WriteUInt32(font, directoryOffset + 4, Checksum(table.Value));
            WriteUInt32(font, directoryOffset + 8, (uint)dataOffset);
            WriteUInt32(font, directoryOffset + 12, (uint)table.Value.Length);
            Buffer.BlockCopy(table.Value, 0, font, dataOffset, table.Value.Length);

            if (table.Key == StringTable.GetString038()) {
                headOffset = dataOffset;
            }

            dataOffset += (table.Value.Length + 3) & -4;
            directoryOffset += 16;
        }

        // The checksum adjustment is 0xB1B0AFBA minus the sum over the whole file, written into
        // head at offset 8. head is a required table, so headOffset has been set by this point.
        WriteUInt32(font, headOffset + 8, 0xB1B0AFBAu - Checksum(font));
        return font;
    }

    /// <summary>Builds a cmap table with a format 4 subtable and, for code points above the BMP, a format 12 subtable.</summary>
    static byte[] BuildCmap(IEnumerable<KeyValuePair<int, int>> pairs)
    {
        // Mappings are sorted by code point. Code points below 65535 become one format 4 segment
        // each, plus the closing 65535 segment.
        var mappings = pairs.OrderBy(pair => pair.Key).ToList();
        var bmp = mappings.Where(pair => pair.Key < 65535).ToList();
        var segmentCount = bmp.Count + 1;

        // The format 4 subtable is a 14-byte header, then four arrays of segmentCount 16-bit
        // values, with a 2-byte pad after the end codes.
        var format4 = new byte[16 + segmentCount * 8];
        WriteUInt16(format4, 0, 4);
        WriteUInt16(format4, 2, format4.Length);
        WriteUInt16(format4, 4, 0);
        WriteUInt16(format4, 6, segmentCount * 2);

        var searchRange = 1;
        var entrySelector = 0;

        // For example, 5 segments give a power of two of 4, so the fields are 8, 2 and 10 − 8 = 2.
        while (searchRange * 2 <= segmentCount) {
            searchRange *= 2;
            entrySelector++;
        }

        WriteUInt16(format4, 8, searchRange * 2);
        WriteUInt16(format4, 10, entrySelector);
        WriteUInt16(format4, 12, segmentCount * 2 - searchRange * 2);

        var endCodes = 14;
        var startCodes = 16 + segmentCount * 2;
        var deltas = startCodes + segmentCount * 2;
        var rangeOffsets = deltas + segmentCount * 2;

        for (var i = 0; i < segmentCount; i++) {
            var code = i < bmp.Count ? bmp[i].Key : 65535;
            // Each segment covers one code point, with a range offset of 0 and a delta taken
            // modulo 65536. For example, code 65 to glyph 36 gives (36 − 65) & 65535 = 65507, and
            // 65 + 65507 wraps to 36. The closing segment has delta 1.
            var delta = i < bmp.Count ? (bmp[i].Value - code) & 65535 : 1;
            WriteUInt16(format4, endCodes + i * 2, code);
            WriteUInt16(format4, startCodes + i * 2, code);
            WriteUInt16(format4, deltas + i * 2, delta);
            WriteUInt16(format4, rangeOffsets + i * 2, 0);
        }

        // When any code point is above 65535, a format 12 subtable is added. It lists every
        // mapping, BMP ones included, each as a one-code group.
        var hasSupplementary = mappings.Any(pair => pair.Key > 65535);
        var format12 = hasSupplementary ? new byte[16 + mappings.Count * 12] : Array.Empty<byte>();

        if (hasSupplementary) {
            WriteUInt16(format12, 0, 12);
            WriteUInt32(format12, 4, (uint)format12.Length);
            WriteUInt32(format12, 12, (uint)mappings.Count);

            for (var i = 0; i < mappings.Count; i++) {
                WriteUInt32(format12, 16 + i * 12, (uint)mappings[i].Key);
                WriteUInt32(format12, 20 + i * 12, (uint)mappings[i].Key);
                WriteUInt32(format12, 24 + i * 12, (uint)mappings[i].Value);
            }
        }

        // The header has version 0, then one record for platform 3, encoding 1 pointing at format
        // 4, and when present a second record for platform 3, encoding 10 pointing at format 12.
        // Offsets are from the start of the table.
        var subtableCount = hasSupplementary ? 2 : 1;
        var cmap = new byte[4 + subtableCount * 8 + format4.Length + format12.Length];
        WriteUInt16(cmap, 2, subtableCount);
        WriteUInt16(cmap, 4, 3);
        WriteUInt16(cmap, 6, 1);
        WriteUInt32(cmap, 8, (uint)(4 + subtableCount * 8));
        Buffer.BlockCopy(format4, 0, cmap, 4 + subtableCount * 8, format4.Length);

        if (hasSupplementary) {
            WriteUInt16(cmap, 12, 3);
            WriteUInt16(cmap, 14, 10);
            WriteUInt32(cmap, 16, (uint)(4 + subtableCount * 8 + format4.Length));
            Buffer.BlockCopy(format12, 0, cmap, 4 + subtableCount * 8 + format4.Length, format12.Length);
        }

        return cmap;
    }

    static int ReadUInt16(byte[] data, int offset)
    {
        // Big-endian reads and writes, as the font file format stores integers.
        return data[offset] << 8 | data[offset + 1];
    }

    static uint ReadUInt32(byte[] data, int offset)
    {
        return (uint)data[offset] << 24 | (uint)data[offset + 1] << 16 | (uint)data[offset + 2] << 8 | data[offset + 3];
    }

    static void WriteUInt16(byte[] data, int offset, int value)
    {
        data[offset] = (byte)(value >> 8);
        data[offset + 1] = (byte)value;
    }

    static void WriteUInt32(byte[] data, int offset, uint value)
    {
        data[offset] = (byte)(value >> 24);
        data[offset + 1] = (byte)(value >> 16);
        data[offset + 2] = (byte)(value >> 8);
        data[offset + 3] = (byte)value;
    }

    static uint Checksum(byte[] data)
    {
        // Sums big-endian 32-bit words modulo 2^32, padding a short last word with zeros, so [1,
        // 2, 3] adds 0x01020300.
        uint sum = 0u;

        for (var i = 0; i < data.Length; i += 4) {
            for (var j = 0; j < 4 && i + j < data.Length; j++) {
                sum += (uint)data[i + j] << (24 - j * 8);
            }
        }

        return sum;
    }
}
