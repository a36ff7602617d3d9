/*
 * Produces the bytes of a minimal TrueType font from a list of code points, and extracts such
 * lists from text. BuildFontFile assembles each table in a byte list with the big-endian writers
 * and stores it in a dictionary sorted by tag. It then lays the tables out behind a directory and
 * patches the whole-file checksum adjustment into the head table last. Glyph 0 carries the only
 * outline, and glyph i + 1 is an empty glyph for the i-th code point, reachable through both a
 * format 4 and a format 12 character map. CodePointsOf supplies the deduplicated code point list
 * that BuildFontFile expects.
 */
#pragma warning disable IDE0040
namespace ReportImages;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using App.Text;

#pragma warning restore IDE0040

#pragma warning disable IDE0040
/// <summary>
/// All members are static and every buffer is local to a call, so concurrent calls share no data.
/// </summary>
internal static class FontSubsetBuilder
{
    /// <summary>
    /// Builds a minimal TrueType font in which every supplied code point maps to an empty
    /// glyph, with zero advance for marks and selectors and a full em advance otherwise.
    /// </summary>
    /// <param name="uniCodes">Code points to map.</param>
    /// <returns>The font file bytes.</returns>
    internal static byte[] BuildFontFile(IReadOnlyList<int> uniCodes)
    {
        // Glyph 0 is reserved, so n code points give n + 1 glyphs; the maxp and hhea writers below
        // both record this count.
        var numberOfGlyphs = uniCodes.Count + 1;
        // Ordinal ordering of the tag keys fixes the order in which tables appear in the directory
        // built at the end.
        var tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);

        var head = new List<byte>();
        // The third 32-bit field is written as zero so the per-table and whole-file checksums are
        // taken with the adjustment cleared; it is overwritten at the end of the method.
        WriteUInt32(head, 0x00010000u); WriteUInt32(head, 0x00010000u); WriteUInt32(head, 0u); WriteUInt32(head, 0x5F0F3CF5u); WriteUInt16(head, 11); WriteUInt16(head, 1000);
        for (var i = 0; i < 16; i++)
        {
            head.Add(0);
        }

        // 0xFF88 is -120 as a signed 16-bit value; the final 1 selects the long loca format,
        // matching the 32-bit offsets written to loca below.
        WriteUInt16(head, 0); WriteUInt16(head, unchecked((int)0xFF88)); WriteUInt16(head, 1000); WriteUInt16(head, 880); WriteUInt16(head, 0); WriteUInt16(head, 8); WriteUInt16(head, 2); WriteUInt16(head, 1); WriteUInt16(head, 0);
        tables[StringTable.HeadTag()] = TakeBytes(head);

        var maxp = new List<byte>();
        // Declares the glyph count and a single contour of four points as the largest outline,
        // which is the one glyph 0 holds.
        WriteUInt32(maxp, 0x00010000u); WriteUInt16(maxp, numberOfGlyphs); WriteUInt16(maxp, 4); WriteUInt16(maxp, 1);
        for (var i = 0; i < 2; i++)
        {
            WriteUInt16(maxp, 0);
        }

        WriteUInt16(maxp, 1);
        for (var i = 0; i < 8; i++)
        {
            WriteUInt16(maxp, 0);
        }

        tables[StringTable.MaxpTag()] = TakeBytes(maxp);

        var hhea = new List<byte>();
        WriteUInt32(hhea, 0x00010000u); WriteUInt16(hhea, 880); WriteUInt16(hhea, unchecked((int)0xFF88)); WriteUInt16(hhea, 0); WriteUInt16(hhea, 1000); WriteUInt16(hhea, 0); WriteUInt16(hhea, 0); WriteUInt16(hhea, 1000); WriteUInt16(hhea, 1); WriteUInt16(hhea, 0); WriteUInt16(hhea, 0);
        for (var i = 0; i < 5; i++)
        {
            WriteUInt16(hhea, 0);
        }

        // Every glyph gets a full metrics entry, so hmtx must hold exactly numberOfGlyphs advance
        // and side-bearing pairs.
        WriteUInt16(hhea, numberOfGlyphs);
        tables[StringTable.HheaTag()] = TakeBytes(hhea);

        var hmtx = new List<byte>();
        // Glyph 0 advances a full 1000-unit em.
        WriteUInt16(hmtx, 1000);
        WriteUInt16(hmtx, 0);
        foreach (var uni in uniCodes)
        {
            // Order follows uniCodes, so glyph i + 1 gets the metrics of uniCodes[i]; with [0x41,
            // 0x301] the advances are 1000, 1000, 0.
            WriteUInt16(hmtx, IsEmojiCodePoint(uni) ? 0 : 1000);
            WriteUInt16(hmtx, 0);
        }

        tables[StringTable.HmtxTag()] = TakeBytes(hmtx);

        // Only one outline is written: glyph 0, a single closed four-point contour given by the
        // header, end point, flag and coordinate-delta values below.
        var vertical = new List<byte>();
        WriteUInt16(vertical, 1);
        WriteUInt16(vertical, 50);
        WriteUInt16(vertical, 0);
        WriteUInt16(vertical, 450);
        WriteUInt16(vertical, 700);
        WriteUInt16(vertical, 3);
        WriteUInt16(vertical, 0);
        vertical.AddRange([1, 1, 1, 1]);
        foreach (var value in new[] { 50, 0, 400, 0 })
        {
            WriteUInt16(vertical, value);
        }

        foreach (var value in new[] { 0, 700, 0, -700 })
        {
            WriteUInt16(vertical, value);
        }

        // Pads the glyph data to a 4-byte boundary so the end offset stored in loca is aligned.
        while (vertical.Count % 4 != 0)
        {
            vertical.Add(0);
        }

        tables[StringTable.GlyfTag()] = vertical.ToArray();

        var loca = new List<byte>();
        WriteUInt32(loca, 0u);
        // Glyph 0 spans from 0 to the end of the glyph data and every later entry repeats that end
        // offset, so each code point glyph has a zero-length, empty outline; two code points give
        // three glyphs and loca entries 0, L, L, L.
        for (var i = 0; i < numberOfGlyphs; i++)
        {
            WriteUInt32(loca, (uint)vertical.Count);
        }

        tables[StringTable.LocaTag()] = TakeBytes(loca);

        // Pairs each code point with its glyph id (index + 1) and sorts by code point, because
        // both cmap subtables need ascending codes.
        var reachable = uniCodes.Select((u, i) => (Uni: u, Glyph: i + 1)).OrderBy(p => p.Uni).ToList();

        // Format 4 maps only codepoints below the 0xFFFF sentinel segment;
        // format 12 maps every codepoint.
        var mapped = reachable.Where(p => p.Uni < 0xffff).ToList();
        var cmap = new List<byte>();
        WriteUInt16(cmap, 4);
        // Each segment costs 8 bytes across the four parallel arrays, plus one extra segment for
        // the 0xFFFF sentinel.
        WriteUInt16(cmap, 16 + ((mapped.Count + 1) * 8));
        WriteUInt16(cmap, 0);
        WriteUInt16(cmap, (mapped.Count + 1) * 2);
        var keyIndex = 1;
        var power2 = 0;
        // Finds the largest power of two not above the segment count: 3 mapped code points give 4
        // segments, so searchRange 8, entrySelector 2 and rangeShift 0.
        while (keyIndex * 2 <= mapped.Count + 1)
        {
            keyIndex *= 2;
            power2++;
        }

        WriteUInt16(cmap, keyIndex * 2);
        WriteUInt16(cmap, power2);
        WriteUInt16(cmap, (mapped.Count + 1) * 2 - keyIndex * 2);
        // Every segment covers one code point, so the end codes and the start codes written next
        // are the same list.
        foreach (var p in mapped)
        {
            WriteUInt16(cmap, p.Uni);
        }

        WriteUInt16(cmap, 65535);
        // The zero between the end and start arrays is the reserved pad word.
        WriteUInt16(cmap, 0);
        foreach (var p in mapped)
        {
            WriteUInt16(cmap, p.Uni);
        }

        WriteUInt16(cmap, 65535);
        foreach (var p in mapped)
        {
            // Subtraction binds tighter than &, so this is (glyph - code) mod 65536: 'A' (65) on
            // glyph 1 stores 65472, and 65 + 65472 wraps back to 1 at lookup.
            WriteUInt16(cmap, p.Item2 - p.Uni & 65535);
        }

        // The sentinel's delta of 1 maps 0xFFFF to glyph 0.
        WriteUInt16(cmap, 1);
        // Zero range offsets make every segment use its delta.
        foreach (var p in mapped)
        {
            WriteUInt16(cmap, 0);
        }

        WriteUInt16(cmap, 0);

        // Format 12 cmap subtable.
        var cmap2 = new List<byte>();
        // Format 12 keeps all code points, including those format 4 omits, each as a one-code
        // group pointing at its glyph.
        WriteUInt16(cmap2, 12); WriteUInt16(cmap2, 0); WriteUInt32(cmap2, (uint)(16 + reachable.Count * 12)); WriteUInt32(cmap2, 0u); WriteUInt32(cmap2, (uint)reachable.Count);
        foreach (var p in reachable)
        {
            WriteUInt32(cmap2, (uint)p.Uni);
            WriteUInt32(cmap2, (uint)p.Uni);
            WriteUInt32(cmap2, (uint)p.Item2);
        }

        // Two 8-byte encoding records follow the 4-byte header, so the format 4 subtable starts at
        // offset 20 and format 12 directly after it.
        var cmapTable = new List<byte>();
        WriteUInt16(cmapTable, 0);
        WriteUInt16(cmapTable, 2);
        WriteUInt16(cmapTable, 3);
        WriteUInt16(cmapTable, 1);
        WriteUInt32(cmapTable, 20u);
        WriteUInt16(cmapTable, 3);
        WriteUInt16(cmapTable, 10);
        WriteUInt32(cmapTable, (uint)(20 + cmap.Count));
        cmapTable.AddRange(cmap);
        cmapTable.AddRange(cmap2);
        tables[StringTable.CmapTag()] = TakeBytes(cmapTable);

        // The pixel list is filled and emptied by TakeBytes several times, serving in turn as the
        // buffer for the tables stored under Os2Tag, NameTag and PostTag.
        var pixel = new List<byte>();
        WriteUInt16(pixel, 4);
        WriteUInt16(pixel, 500);
        WriteUInt16(pixel, 400);
        WriteUInt16(pixel, 5);
        WriteUInt16(pixel, 0);
        for (var i = 0; i < 11; i++)
        {
            WriteUInt16(pixel, 0);
        }

        for (var i = 0; i < 10; i++)
        {
            pixel.Add(0);
        }

        WriteUInt32(pixel, 1u);
        WriteUInt32(pixel, 0u);
        WriteUInt32(pixel, 0u);
        WriteUInt32(pixel, 0u);
        pixel.AddRange(Encoding.ASCII.GetBytes(StringTable.VendorId()));
        WriteUInt16(pixel, 64);
        WriteUInt16(pixel, 32);
        WriteUInt16(pixel, 65535);
        WriteUInt16(pixel, 880);
        WriteUInt16(pixel, unchecked((int)0xFF88));
        WriteUInt16(pixel, 0);
        WriteUInt16(pixel, 880);
        WriteUInt16(pixel, 120);
        WriteUInt32(pixel, 1u);
        WriteUInt32(pixel, 0u);
        WriteUInt16(pixel, 500);
        WriteUInt16(pixel, 700);
        WriteUInt16(pixel, 0);
        WriteUInt16(pixel, 32);
        WriteUInt16(pixel, 0);
        tables[StringTable.Os2Tag()] = TakeBytes(pixel);

        var namePlatforms = new[]
        {
            (1, StringTable.FontFamilyName()), (2, StringTable.FontStyleName()), (3, StringTable.FontFamilyName()), (4, StringTable.FontFamilyName()), (6, StringTable.FontFamilyName()),
        };

        var strings = new List<byte>();
        WriteUInt16(pixel, 0);
        WriteUInt16(pixel, namePlatforms.Length);
        // Storage starts after the 6-byte header and the 12-byte records, so with five records the
        // strings begin at offset 66.
        WriteUInt16(pixel, 6 + (namePlatforms.Length * 12));
        foreach (var (platform, value) in namePlatforms)
        {
            // Names are stored as big-endian UTF-16; each record's offset is the current storage
            // length, so the strings follow one another in record order.
            var text = Encoding.BigEndianUnicode.GetBytes(value);
            WriteUInt16(pixel, 3);
            WriteUInt16(pixel, 1);
            WriteUInt16(pixel, 0x0409);
            WriteUInt16(pixel, platform);
            WriteUInt16(pixel, text.Length);
            WriteUInt16(pixel, strings.Count);
            strings.AddRange(text);
        }

        pixel.AddRange(strings);
        tables[StringTable.NameTag()] = TakeBytes(pixel);

        // Version 0x00030000 carries no glyph names; 0xFF9C is -100 as a signed 16-bit value.
        WriteUInt32(pixel, 0x00030000u);
        WriteUInt32(pixel, 0u);
        WriteUInt16(pixel, unchecked((int)0xFF9C));
        WriteUInt16(pixel, 50);
        for (var i = 0; i < 5; i++)
        {
            WriteUInt32(pixel, 0u);
        }

        tables[StringTable.PostTag()] = TakeBytes(pixel);

        var directory = new List<byte>();
        WriteUInt32(directory, 0x00010000u);
        WriteUInt16(directory, tables.Count);
        var power = 1;
        var shift = 0;
        // searchRange, entrySelector and rangeShift come from the largest power of two not above
        // the table count: 10 tables give 128, 3 and 32.
        while (power * 2 <= tables.Count)
        {
            power *= 2;
            shift++;
        }

        WriteUInt16(directory, power * 16);
        WriteUInt16(directory, shift);
        WriteUInt16(directory, (tables.Count * 16) - (power * 16));
        // Table data begins after the 12-byte header and one 16-byte record per table.
        var body = 12 + (16 * tables.Count);
        var payload = new List<byte>();
        var headOffset = 0;
        foreach (var entry in tables)
        {
            directory.AddRange(Encoding.ASCII.GetBytes(entry.Key));
            // The head checksum is taken while its adjustment is still zero.
            WriteUInt32(directory, Checksum(entry.Value));
            WriteUInt32(directory, (uint)(body + payload.Count));
            WriteUInt32(directory, (uint)entry.Value.Length);
            // Remembers where head lands so its adjustment can be patched once the full file
            // exists.
            if (entry.Key == StringTable.HeadTag())
            {
                headOffset = body + payload.Count;
            }

            payload.AddRange(entry.Value);
            // Pads each table to 4 bytes so the next offset is aligned; the recorded lengths stay
            // unpadded.
            while (payload.Count % 4 != 0)
            {
                payload.Add(0);
            }
        }

        directory.AddRange(payload);
        var data = directory.ToArray();
        // The whole-file sum, taken with the adjustment still zero, is subtracted from the fixed
        // TrueType constant with wrapping uint arithmetic and written big-endian at byte 8 of
        // head.
        var adjustment = 0xB1B0AFBA - Checksum(data);
        data[headOffset + 8] = (byte)(adjustment >> 24);
        data[headOffset + 9] = (byte)(adjustment >> 16);
        data[headOffset + 10] = (byte)(adjustment >> 8);
        data[headOffset + 11] = (byte)adjustment;
        return data;
    }

    /// <summary>
    /// Returns true when <paramref name="uni" /> is a variation selector, a skin-tone modifier,
    /// a combining mark or a format character.
    /// </summary>
    /// <param name="uni">Unicode codepoint to test.</param>
    /// <returns><c>true</c> when <paramref name="uni" /> takes no advance.</returns>
    internal static bool IsEmojiCodePoint(int uni)
    {
        // char.ConvertFromUtf32 rejects surrogate values and numbers above 0x10FFFF, and
        // CodePointsOf never produces either; GetUnicodeCategory at index 0 reads a surrogate pair
        // as one code point.
        return uni is >= 0xe0100 and <= 0xe01ef or >= 0x1f3fb and <= 0x1f3ff or >= 0xfe00 and <= 0xfe0f ||
            CharUnicodeInfo.GetUnicodeCategory(char.ConvertFromUtf32(uni), 0) is UnicodeCategory.NonSpacingMark
            or UnicodeCategory.SpacingCombiningMark or UnicodeCategory.EnclosingMark or UnicodeCategory.Format;
    }

    /// <summary>
    /// Extracts up to <paramref name="limit"/> distinct code points from a string, skipping
    /// unpaired surrogates and control characters.
    /// </summary>
    /// <param name="text">The text to extract code points from.</param>
    /// <param name="limit">Maximum number of code points to return (default 65534).</param>
    /// <returns>A <see cref="List{T}" /> of unique code points in order of appearance.</returns>
    internal static List<int> CodePointsOf(string text, int limit = 65534)
    {
        // The default limit of 65534 keeps Count + 1 within the 16-bit glyph count BuildFontFile
        // writes.
        var seen = new HashSet<int>();
        var result = new List<int>();
        for (var i = 0; i < text.Length && result.Count < limit; i++)
        {
            var uni = (int)text[i];
            // A valid pair is combined and i moves past the low surrogate, so U+1F600 written as
            // two chars yields 0x1F600.
            if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                uni = char.ConvertToUtf32(text[i], text[++i]);
            }
            else if (char.IsSurrogate(text[i]) || char.IsControl(text[i]))
            {
                // Unpaired surrogates and control characters are dropped, so an empty or
                // all-control string yields an empty list.
                continue;
            }

            // HashSet.Add returns false for repeats, keeping only the first occurrence.
            if (seen.Add(uni))
            {
                result.Add(uni);
            }
        }

        return result;
    }

    private static byte[] TakeBytes(List<byte> blob)
    {
        // Copies before clearing, so the returned array is unaffected when the list is reused.
        var result = blob.ToArray();
        blob.Clear();
        return result;
    }

    private static void WriteUInt16(List<byte> blob, int val)
    {
        // Big-endian, low 16 bits only; a negative input such as -700 is written as its two's
        // complement, 0xFD44.
        blob.Add((byte)(val >> 8));
        blob.Add((byte)val);
    }

    private static void WriteUInt32(List<byte> blob, uint val)
    {
        blob.Add((byte)(val >> 24));
        blob.Add((byte)(val >> 16));
        blob.Add((byte)(val >> 8));
        blob.Add((byte)val);
    }

    private static uint Checksum(byte[] data)
    {
        var sum = 0u;
        // Sums the data as big-endian 32-bit words with wrapping addition; a trailing partial word
        // reads as if zero-padded, so the bytes 01 00 00 00 02 sum to 0x03000000.
        for (var pos = 0; pos < data.Length; pos += 4)
        {
            for (var i = 0; i < 4 && pos + i < data.Length; i++)
            {
                sum += (uint)data[pos + i] << (24 - (i * 8));
            }
        }

        return sum;
    }
}
