/*
 * Renames each embedded font of a finished document to a numbered tag and rebuilds its TrueType
 * program as a subset. The subset holds glyph 0, the glyphs in the font's CID-to-GID list and the
 * components those glyphs reference. Finish reads the private glyph and character maps through
 * reflection and passes them to Subset. It then stores the new bytes and a hash-derived subset
 * name back on the font objects, and rewrites matching font operators in the page streams.
 * SubsetCore parses the table directory, follows composite glyph references, lays out new glyf and
 * loca tables, builds a cmap through CharacterMap and reassembles the file with recomputed
 * checksums. A font that cannot be subset keeps its original program.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Pelrira.Reports.Pdf;

namespace Pelrira.Reports.WindowsServer;

// The legacy PDF writer keeps whole font programs embedded. Rebuild a minimal TrueType
// subset for each embedded font and drop the layout and variation tables the PDF does
// not need (GSUB/GPOS/GDEF and the like).

internal static class LegacyPdfEmbeddedFonts
{
    /// <summary>
    /// Private fields of the PDF library found by reflection; GetField yields null when a field is
    /// absent, and Finish then skips the step that needs it.
    /// </summary>
    private static readonly FieldInfo CidToGid = typeof(EmbeddedFont).GetField("cidToGid_", BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo CidToUnicode = typeof(EmbeddedFont).GetField("cidToUnicode_", BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo ContentStream = typeof(Contents).GetField("stream_", BindingFlags.Instance | BindingFlags.NonPublic);
    /// <summary>
    /// Removed from every subset when present; other tables pass through unchanged unless
    /// SubsetCore rebuilds them.
    /// </summary>
    private static readonly string[] DroppedTables = { "fvar", "gvar", "avar", "cvar", "HVAR", "VVAR", "MVAR", "STAT", "GSUB", "GPOS", "GDEF", "BASE", "JSTF", "MATH", "morx", "kerx", "feat", "vhea", "vmtx", "VORG", "DSIG" };

    /// <summary>
    /// Walks the document's elements once, so fonts added afterwards are not seen; the page list is
    /// only touched when at least one font was renamed.
    /// </summary>
    internal static void Finish(Document document, IReadOnlyList<Contents> pages)
    {
        var embedded = new List<EmbeddedFont>();
        foreach (var element in document)
            if (element is EmbeddedFont font) embedded.Add(font);
        if (embedded.Count == 0) return;

        // Give each font a plain numbered tag so the same renames can be applied to
        // both the font object and the operators that select it.
        var renames = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var i = 0; i < embedded.Count; i++)
        {
            var font = embedded[i];
            // Tags follow document order, so the third embedded font becomes EF3; a font already
            // named with its own tag adds no rename entry.
            var tag = "EF" + (i + 1).ToString(CultureInfo.InvariantCulture);
            var baseFont = font.Name?.Value;
            if (baseFont is not null && baseFont != tag)
            {
                renames[baseFont] = tag;
                font.Name = new Name(tag);
                // The descendant font names the font too.
                foreach (var candidate in font.DescendantFonts)
                    if (candidate is PdfFont child && child.Name?.Value == "CID-" + baseFont)
                        child.Name = new Name("CID-" + tag);
            }

            // Subsetting needs both private maps and the parsed font bytes; if any is missing the
            // font keeps its full program, but the rename above still stands.
            if (CidToGid?.GetValue(font) is not ArrayList gids) continue;
            if (CidToUnicode?.GetValue(font) is not Hashtable characterMap) continue;
            if (font.Parser?.FontData is not { } source) continue;

            // Maps Unicode code point to glyph id in code-point order; CIDs outside 1 to
            // gids.Count-1 are skipped, and when two CIDs share a code point the one the Hashtable
            // enumerates last wins.
            var character = new SortedDictionary<int, int>();
            foreach (DictionaryEntry entry in characterMap)
                if (entry.Key is int cid && entry.Value is int unicode && cid > 0 && cid < gids.Count)
                    character[unicode] = (int)gids[cid]!;

            // Every CID-to-GID entry is offered as a glyph to keep; SubsetCore ignores ids outside
            // the font's glyph count.
            var rebuilt = Subset(source, gids.Cast<int>(), character);
            if (rebuilt is null) continue;
            font.FontFileStream.SetData(rebuilt);

            // The rebuilt subset carries a tag derived from its bytes in front of its name.
            var name = font.BaseFont?.Value;
            // Only the first descendant font and its descriptor get the new name, and only when
            // the font already has a BaseFont.
            if (name is not null && font.DescendantFonts.Count > 0 && font.DescendantFonts[0] is PdfFont descendant)
            {
                // A BaseFont X becomes six capital letters, a plus sign and X.
                var subsetName = new Name(SubsetTag(rebuilt) + "+" + name);
                font.BaseFont = subsetName;
                descendant.BaseFont = subsetName;
                if (descendant.FontDescriptor is { } descriptor)
                    descriptor.FontName = subsetName;
            }
        }

        // Page streams are rewritten only when some font was renamed and the private stream field
        // was found; streams that are not MemoryStream instances are left alone.
        if (renames.Count == 0 || ContentStream is null) return;
        foreach (var contents in pages)
            if (ContentStream.GetValue(contents) is MemoryStream memory)
            {
                var data = memory.ToArray();
                var rewritten = RenameFontOperators(data, renames);
                // RenameFontOperators returns the same array when nothing matched, so this
                // reference check leaves untouched streams in place.
                if (rewritten != data)
                {
                    var stream = new PdfOutputStream();
                    stream.Write(rewritten, 0, rewritten.Length);
                    ContentStream.SetValue(contents, stream);
                }
            }
    }

    // The canonical tag is a pure function of the embedded bytes, so a report
    // regenerates byte-for-byte.
    internal static string SubsetTag(byte[] subset)
    {
        using var sha = System.Security.Cryptography.SHA256.Create();
        var digest = sha.ComputeHash(subset);
        var tag = new char[6];
        // Each of the first six digest bytes is reduced modulo 26 to a capital letter; a byte of
        // 200 gives 200 % 26 = 18, the letter S.
        for (var i = 0; i < 6; i++) tag[i] = (char)('A' + (digest[i] % 26));
        return new string(tag);
    }

    // Rewrites the "/EF<n> <size> Tf" lines whose font was renamed. The PDF writer
    // emits one operator per line, separated by '\n'.
    internal static byte[] RenameFontOperators(byte[] content, IReadOnlyDictionary<string, string> renames)
    {
        // Stays null until the first rewritten line; it then receives every byte before that line,
        // and each later line is copied in whether or not it changes.
        List<byte> output = null;
        var position = 0;
        while (position < content.Length)
        {
            var newline = Array.IndexOf(content, (byte)'\n', position);
            // Each pass handles one line including its '\n'; the last line may have none.
            var end = newline < 0 ? content.Length : newline + 1;
            string replacement = null;
            var skip = 0;
            // Only lines opening with /EF are candidates; the length test keeps the three reads in
            // range.
            if (content.Length - position > 3 && content[position] == '/' && content[position + 1] == 'E' && content[position + 2] == 'F')
            {
                var digits = position + 3;
                while (digits < end && content[digits] >= '0' && content[digits] <= '9') digits++;
                // The trailing " Tf" test runs on the line without its '\n' or a '\r' before it.
                var lineEnd = newline < 0 ? content.Length : newline;
                if (lineEnd > position && content[lineEnd - 1] == '\r') lineEnd--;
                // A match needs at least one digit after /EF, a space right after the digits and a
                // line ending in " Tf"; for "/EF2 12 Tf" the name read is EF2.
                if (digits > position + 3 && digits < lineEnd && content[digits] == ' ' &&
                    lineEnd - position > 3 && content[lineEnd - 3] == ' ' && content[lineEnd - 2] == 'T' && content[lineEnd - 1] == 'f')
                {
                    var name = Encoding.ASCII.GetString(content, position + 1, digits - position - 1);
                    if (renames.TryGetValue(name, out var canonical))
                    {
                        replacement = canonical;
                        // skip covers the old name after the slash, so the copy resumes at the
                        // space: with EF2 renamed to EF5, "/EF2 12 Tf" becomes "/EF5 12 Tf" and
                        // the line ending is kept.
                        skip = digits - position - 1;
                    }
                }
            }

            if (replacement is not null)
            {
                output ??= new List<byte>(content.Take(position));
                output.Add((byte)'/');
                output.AddRange(Encoding.ASCII.GetBytes(replacement));
                for (var i = position + 1 + skip; i < end; i++) output.Add(content[i]);
            }
            else if (output is not null)
            {
                for (var i = position; i < end; i++) output.Add(content[i]);
            }
            position = end;
        }
        return output is null ? content : output.ToArray();
    }

    // The subsetter understands ordinary quadratic TrueType.
    // Any font rejected here is embedded intact.
    internal static byte[] Subset(byte[] font, IEnumerable<int> glyphs, IReadOnlyDictionary<int, int> characters)
    {
        // Only the listed exception types turn into null; any other exception from SubsetCore
        // reaches the caller.
        try { return SubsetCore(font, glyphs, characters); }
        catch (Exception exception) when (exception is ArgumentException or IndexOutOfRangeException or OverflowException or System.IO.InvalidDataException)
        {
            // A font the subsetter cannot open or verify stays embedded whole.
            return null;
        }
    }

    private static byte[] SubsetCore(byte[] font, IEnumerable<int> glyphs, IReadOnlyDictionary<int, int> characters)
    {
        // Rejects input shorter than the 12-byte header and any scaler type other than the two
        // accepted.
        if (font.Length < 12) return null;
        var scaler = U32(font, 0);
        if (scaler is not (0x00010000u or 1953658213u)) return null; // TrueType or Apple 'true'
        var tableCount = U16(font, 4);
        var tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
        for (var i = 0; i < tableCount; i++)
        {
            // Each 16-byte directory record holds tag, checksum, offset and length; the stored
            // checksum is not read, checked casts turn values above int range into
            // OverflowException, and a repeated tag keeps its last copy.
            var record = 12 + i * 16;
            var tag = Encoding.ASCII.GetString(font, record, 4);
            var offset = checked((int)U32(font, record + 8));
            var length = checked((int)U32(font, record + 12));
            if (offset < 0 || length < 0 || offset + length > font.Length) return null;
            var data = new byte[length];
            System.Buffer.BlockCopy(font, offset, data, 0, length);
            tables[tag] = data;
        }

        foreach (var required in new[] { "head", "maxp", "loca", "glyf", "hhea", "hmtx" })
            if (!tables.ContainsKey(required)) return null;
        // Bitmap glyphs (EBDT/CBDT, sbix) and CFF outlines need their own subsetters.
        foreach (var unsupported in new[] { "EBDT", "EBLC", "CBDT", "CBLC", "sbix", "CFF ", "CFF2" })
            if (tables.ContainsKey(unsupported)) return null;
        // Removal comes after the checks, so a dropped table never hides an unsupported one.
        foreach (var dropped in DroppedTables) tables.Remove(dropped);

        var head = tables["head"];
        var maxp = tables["maxp"];
        var loca = tables["loca"];
        var glyf = tables["glyf"];
        // numGlyphs comes from maxp and indexToLocFormat from head; short loca entries store half
        // the byte offset, hence the doubling.
        var count = U16(maxp, 4);
        var longLoca = U16(head, 50) != 0;
        if (loca.Length < (count + 1) * (longLoca ? 4 : 2)) return null;
        var offsets = new int[count + 1];
        for (var i = 0; i <= count; i++)
            offsets[i] = longLoca ? checked((int)U32(loca, i * 4)) : U16(loca, i * 2) * 2;
        // Rejects offsets that go backwards or past the end of glyf, so every later copy stays
        // inside glyf.
        for (var i = 0; i < count; i++)
            if (offsets[i] > offsets[i + 1] || offsets[i + 1] > glyf.Length) return null;

        // Glyph 0 is always kept; the queue then pulls in every glyph a kept composite refers to,
        // and keep.Add returning false stops a glyph from being queued twice, so reference cycles
        // end.
        var keep = new HashSet<int> { 0 };
        foreach (var glyph in glyphs)
            if (glyph >= 0 && glyph < count) keep.Add(glyph);
        var pending = new Queue<int>(keep);
        while (pending.Count > 0)
        {
            var glyph = pending.Dequeue();
            var start = offsets[glyph];
            if (start == offsets[glyph + 1]) continue;
            // numberOfContours is signed, hence the cast; a negative count marks a composite.
            if ((short)U16(glyf, start) >= 0) continue; // simple glyph: no component references
            // Components start after the 10-byte glyph header; each holds flags, a glyph index,
            // two arguments of two or four bytes, then an optional transform of 2, 4 or 8 bytes.
            var offset = start + 10;
            int flags;
            do
            {
                flags = U16(glyf, offset);
                var reference = U16(glyf, offset + 2);
                if (reference < count && keep.Add(reference)) pending.Enqueue(reference);
                // Flags 0x0021 give 4 + 4 + 0 = 8 bytes, with another component following;
                // references at or above count are not kept.
                offset += 4 + ((flags & 0x0001) != 0 ? 4 : 2) // ARGS_ARE_WORDS
                    + ((flags & 0x0008) != 0 ? 2 : (flags & 0x0040) != 0 ? 4 : (flags & 0x0080) != 0 ? 8 : 0);
            } while ((flags & 0x0020) != 0); // MORE_COMPONENTS
        }

        using var glyphData = new System.IO.MemoryStream();
        // Glyph ids stay as they are, and a dropped glyph gets zero length, so its loca entry
        // equals the next one. Keeping glyphs 0 and 2 of three, with lengths 10 and 20, gives
        // offsets 0, 12, 12 and 32, because each kept glyph is padded to four bytes.
        var newOffsets = new byte[(count + 1) * 4];
        for (var i = 0; i < count; i++)
        {
            W32(newOffsets, i * 4, (uint)glyphData.Length);
            if (keep.Contains(i))
            {
                glyphData.Write(glyf, offsets[i], offsets[i + 1] - offsets[i]);
                while ((glyphData.Length & 3) != 0) glyphData.WriteByte(0);
            }
        }
        W32(newOffsets, count * 4, (uint)glyphData.Length);
        tables["glyf"] = glyphData.ToArray();
        tables["loca"] = newOffsets;
        if (tables.ContainsKey("cmap"))
            tables["cmap"] = CharacterMap(characters.Where(pair => pair.Value < count && keep.Contains(pair.Value)));
        var modified = (byte[])head.Clone();
        // indexToLocFormat 1 matches the four-byte offsets written above.
        modified[50] = 0;
        modified[51] = 1; // a subset needs the long loca table
        W32(modified, 8, 0); // checksum adjustment, recomputed below
        tables["head"] = modified;
        // The PDF already names every glyph it uses, so the post strings are dead weight.
        if (tables.TryGetValue("post", out var post) && post.Length >= 32)
        {
            // Keeps the 32-byte post header and marks it version 3.0, which carries no glyph
            // names.
            var version3 = post.Take(32).ToArray();
            W32(version3, 0, 0x00030000u);
            tables["post"] = version3;
        }

        // Tables are laid out in ordinal tag order, as the SortedDictionary enumerates them, each
        // on a four-byte boundary; the zero-filled array supplies the padding.
        var directory = 12 + tables.Count * 16;
        var total = directory + tables.Values.Sum(t => (t.Length + 3) & ~3);
        var output = new byte[total];
        // The output always declares version 1.0, also for input that carried 'true'.
        W32(output, 0, 0x00010000);
        W16(output, 4, tables.Count);
        var divisor = 1; var exponent = 0;
        // searchRange, entrySelector and rangeShift: with 10 tables the largest power of two is 8,
        // giving 128, 3 and 32.
        while (divisor * 2 <= tables.Count) { divisor *= 2; exponent++; }
        W16(output, 6, divisor * 16);
        W16(output, 8, exponent);
        W16(output, 10, tables.Count * 16 - divisor * 16);
        var record2 = 12;
        var position = directory;
        var headDataAt = 0;
        foreach (var table in tables)
        {
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(table.Key), 0, output, record2, 4);
            // Each record checksum covers the table bytes alone; head's is taken while its
            // adjustment field is still zero.
            W32(output, record2 + 4, Checksum(table.Value));
            W32(output, record2 + 8, (uint)position);
            W32(output, record2 + 12, (uint)table.Value.Length);
            Buffer.BlockCopy(table.Value, 0, output, position, table.Value.Length);
            if (table.Key == "head") headDataAt = position;
            position += (table.Value.Length + 3) & ~3;
            record2 += 16;
        }
        // head's checksumAdjustment makes the whole file sum to 0xB1B0AFBA.
        W32(output, headDataAt + 8, 0xB1B0AFBA - Checksum(output));
        return output;
    }

    /// <summary>
    /// Builds a cmap with a Windows Unicode BMP format 4 subtable and, when any code point lies
    /// above 0xFFFF, a full-Unicode format 12 subtable; each code point gets its own one-character
    /// segment or group.
    /// </summary>
    private static byte[] CharacterMap(IEnumerable<KeyValuePair<int, int>> pairs)
    {
        var all = pairs.OrderBy(pair => pair.Key).ToList();
        // 0xFFFF stays out of format 4 because the closing segment uses it.
        var bmp = all.Where(pair => pair.Key < 0xFFFF).ToList();
        var segments = bmp.Count + 1;
        var cmap = new byte[16 + segments * 8];
        // Format, length and segCountX2; language at offset 4 stays zero, as does the reserved pad
        // after the endCode array that starts at offset 14.
        W16(cmap, 0, 4); W16(cmap, 2, cmap.Length); W16(cmap, 6, segments * 2);
        var searchExponent = 0; while (1 << (searchExponent + 1) <= segments) searchExponent++;
        W16(cmap, 8, (1 << searchExponent) * 2); W16(cmap, 10, searchExponent);
        W16(cmap, 12, segments * 2 - (1 << searchExponent) * 2);
        var endAt = 14; var startAt = 16 + segments * 2; var deltaAt = startAt + segments * 2; var rangeAt = deltaAt + segments * 2;
        for (var i = 0; i < segments; i++)
        {
            var code = i < bmp.Count ? bmp[i].Key : 0xFFFF;
            // idDelta maps code to glyph modulo 65536: code 0x41 to glyph 36 stores (36 - 65) &
            // 0xFFFF = 65507, and 65 + 65507 wraps to 36; the closing segment's delta 1 maps
            // 0xFFFF to glyph 0.
            var delta = i < bmp.Count ? (bmp[i].Value - code) & 0xFFFF : 1;
            W16(cmap, endAt + i * 2, code); W16(cmap, startAt + i * 2, code);
            W16(cmap, deltaAt + i * 2, delta); W16(cmap, rangeAt + i * 2, 0);
        }
        var high = all.Any(pair => pair.Key > 0xFFFF);
        // Format 12 lists every pair, BMP ones included, each as a group whose start and end codes
        // are equal.
        var high12 = high ? new byte[16 + all.Count * 12] : System.Array.Empty<byte>();
        if (high)
        {
            W16(high12, 0, 12); W32(high12, 4, (uint)high12.Length); W32(high12, 12, (uint)all.Count);
            for (var i = 0; i < all.Count; i++) { W32(high12, 16 + i * 12, (uint)all[i].Key); W32(high12, 20 + i * 12, (uint)all[i].Key); W32(high12, 24 + i * 12, (uint)all[i].Value); }
        }
        var subtables = high ? 2 : 1;
        var output = new byte[4 + subtables * 8 + cmap.Length + high12.Length];
        W16(output, 2, subtables);
        // Record 3/1 points at the format 4 subtable; offsets count from the start of the cmap
        // table.
        W16(output, 4, 3); W16(output, 6, 1);
        W32(output, 8, (uint)(4 + subtables * 8));
        Buffer.BlockCopy(cmap, 0, output, 4 + subtables * 8, cmap.Length);
        if (high)
        {
            // Record 3/10 points at the format 12 subtable placed after the format 4 one.
            W16(output, 12, 3); W16(output, 14, 10);
            W32(output, 16, (uint)(4 + subtables * 8 + cmap.Length));
            Buffer.BlockCopy(high12, 0, output, 4 + subtables * 8 + cmap.Length, high12.Length);
        }
        return output;
    }

    /// <summary>
    /// Big-endian readers and writers, the byte order TrueType uses; the writers keep only the low
    /// 16 or 32 bits of n.
    /// </summary>
    private static int U16(byte[] b, int i) => (b[i] << 8) | b[i + 1];
    private static uint U32(byte[] b, int i) => ((uint)b[i] << 24) | ((uint)b[i + 1] << 16) | ((uint)b[i + 2] << 8) | b[i + 3];
    private static void W16(byte[] b, int i, int n) { b[i] = (byte)(n >> 8); b[i + 1] = (byte)n; }
    private static void W32(byte[] b, int i, uint n) { b[i] = (byte)(n >> 24); b[i + 1] = (byte)(n >> 16); b[i + 2] = (byte)(n >> 8); b[i + 3] = (byte)n; }

    /// <summary>
    /// Adds the data as big-endian 32-bit words with a final partial word zero-padded, so an
    /// unpadded table sums the same as its padded copy in the output.
    /// </summary>
    private static uint Checksum(byte[] bytes)
    {
        uint sum = 0;
        for (var i = 0; i < bytes.Length; i += 4)
            for (var j = 0; j < 4 && i + j < bytes.Length; j++)
                sum += (uint)bytes[i + j] << (24 - j * 8);
        return sum;
    }
}
