/*
 * Collects the font objects of a PDF document, gives each a numbered name, and, for fonts whose
 * private CID tables and font bytes can be reached through reflection, builds a smaller TrueType
 * file. That file holds only the listed glyphs and the composite components they use. Glyph ids
 * keep their positions, so the CID-to-GID data stays valid, and the rebuilt file gets a new
 * character map, a six-letter hash tag in its base name and fresh checksums. Afterwards each
 * canvas's private content stream is scanned line by line and its font selections are pointed at
 * the new names. A font that cannot be subset keeps its original data but is still renamed.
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

using App.Resources;
using Pdf.Core;
using PdfFonts;

namespace Helpers
{
    /// <summary>
    /// Renames the embedded fonts of a PDF document, subsets their
    /// <c>TrueType</c> data down to the glyphs in use and re-points the
    /// content streams at the new font names.
    /// </summary>
    internal static class FontSubsetter
    {
        /// <summary>
        /// Private FontFile field read as an ArrayList indexed by CID and holding GIDs; when the
        /// field is not found this is null and fonts are only renamed, never subset.
        /// </summary>
        private static readonly FieldInfo CidToGid = typeof(FontFile).GetField(ResourceStrings.Text145(), BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Private field read as a Hashtable from int CID to int code point; entries of any other
        /// type are ignored.
        /// </summary>
        private static readonly FieldInfo CidToUnicode = typeof(FontFile).GetField(ResourceStrings.Text144(), BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Private PdfCanvas field read as a MemoryStream and replaced by a PdfWriter when
        /// references change; when it is not found no content is rewritten.
        /// </summary>
        private static readonly FieldInfo ContentStream = typeof(PdfCanvas).GetField(ResourceStrings.Text139(), BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Tags removed from each font before it is rebuilt; removing a tag the font lacks does
        /// nothing.
        /// </summary>
        private static readonly string[] DroppedTables = new string[]
        {
            ResourceStrings.Text54(), ResourceStrings.Text182(), ResourceStrings.Text183(), ResourceStrings.Text184(), ResourceStrings.Text185(),
            ResourceStrings.Text186(), ResourceStrings.Text187(), ResourceStrings.Text188(), ResourceStrings.Text170(), ResourceStrings.Text171(),
            ResourceStrings.Text172(), ResourceStrings.Text173(), ResourceStrings.Text174(), ResourceStrings.Text175(), ResourceStrings.Text176(),
            ResourceStrings.Text177(), ResourceStrings.Text178(), ResourceStrings.Text179(), ResourceStrings.Text180(), ResourceStrings.Text181(),
            ResourceStrings.Text169(),
        };

        /// <summary>
        /// Gives every font of the document a sequential resource name,
        /// subsets its font file and rewrites the font selections in the
        /// content streams of the given canvases.
        /// </summary>
        internal static void RenameAndSubsetFonts(PdfDocument document, IReadOnlyList<PdfCanvas> canvases)
        {
            List<FontFile> fonts = new List<FontFile>();

            // Fonts are gathered in the document's enumeration order, which fixes the number in
            // each new name.
            foreach (object item in document)
            {
                if (item is FontFile font)
                {
                    fonts.Add(font);
                }
            }

            // With no fonts, nothing is renamed or subset and the content streams are not touched.
            if (fonts.Count == 0)
            {
                return;
            }

            // Maps old font name to new name for the content rewrite; it gains entries only for
            // fonts whose name actually changes.
            Dictionary<string, string> renames = new Dictionary<string, string>(StringComparer.Ordinal);

            for (int index = 0; index < fonts.Count; index++)
            {
                FontFile font = fonts[index];
                // Numbering starts at 1, so the third font found gets the prefix followed by "3".
                string newName = ResourceStrings.Text202() + (index + 1).ToString(CultureInfo.InvariantCulture);
                string oldName = font.Name?.Value;

                // Fonts without a name stay unnamed, and a font already carrying its target name
                // adds no rename entry.
                if (oldName != null && oldName != newName)
                {
                    renames[oldName] = newName;
                    font.Name = new PdfName(newName);

                    foreach (object child in font.DescendantFonts)
                    {
                        // A descendant is renamed only when its name is the fixed prefix followed
                        // by the old name, keeping the pair in step.
                        if (child is PdfFont descendant && descendant.Name?.Value == ResourceStrings.Text203() + oldName)
                        {
                            descendant.Name = new PdfName(ResourceStrings.Text203() + newName);
                        }
                    }
                }

                ArrayList cidToGid = CidToGid?.GetValue(font) as ArrayList;

                if (cidToGid == null)
                {
                    continue;
                }

                Hashtable cidToUnicode = CidToUnicode?.GetValue(font) as Hashtable;

                if (cidToUnicode == null)
                {
                    continue;
                }

                byte[] fontData = font.Parser?.FontData;

                if (fontData == null)
                {
                    continue;
                }

                // Keyed by code point; because Hashtable order is unspecified, when two CIDs map
                // to one code point it is not fixed which GID wins.
                SortedDictionary<int, int> unicodeToGid = new SortedDictionary<int, int>();

                foreach (DictionaryEntry entry in cidToUnicode)
                {
                    // CID 0 and CIDs past the end of the CID-to-GID list are skipped, so the index
                    // below stays in range; with 10 entries only CIDs 1 to 9 are used.
                    if (entry.Key is int cid && entry.Value is int unicode && cid > 0 && cid < cidToGid.Count)
                    {
                        unicodeToGid[unicode] = (int)cidToGid[cid];
                    }
                }

                // Every GID in the list is kept, not only those reached through the code-point
                // map.
                byte[] subset = TrySubsetFont(fontData, cidToGid.Cast<int>(), unicodeToGid);

                if (subset == null)
                {
                    continue;
                }

                // Font bytes and names change only after a successful subset.
                font.FontFileStream.SetData(subset);
                string baseFont = font.BaseFont?.Value;

                // The subset name needs a base font and a first descendant that is a PdfFont;
                // otherwise the data is replaced but no name changes.
                if (baseFont != null && font.DescendantFonts.Count > 0 && font.DescendantFonts[0] is PdfFont descendantFont)
                {
                    // Tag, separator, then the old base font name; identical subset bytes always
                    // yield the same tag.
                    PdfName subsetName = new PdfName(HashToTag(subset) + ResourceStrings.Text204() + baseFont);
                    font.BaseFont = subsetName;
                    descendantFont.BaseFont = subsetName;
                    var descriptor = descendantFont.FontDescriptor;

                    if (descriptor != null)
                    {
                        descriptor.FontName = subsetName;
                    }
                }
            }

            // Nothing to rewrite when no name changed or when the canvas field could not be found.
            if (renames.Count == 0 || ContentStream == null)
            {
                return;
            }

            foreach (PdfCanvas canvas in canvases)
            {
                // Canvases whose content field holds anything other than a MemoryStream are
                // skipped.
                if (ContentStream.GetValue(canvas) is MemoryStream stream)
                {
                    byte[] content = stream.ToArray();
                    byte[] rewritten = RewriteFontReferences(content, renames);

                    // Reference comparison suffices because RewriteFontReferences returns the very
                    // same array when no line matched.
                    if (rewritten != content)
                    {
                        PdfWriter writer = new PdfWriter();
                        writer.Write(rewritten, 0, rewritten.Length);
                        // The field now holds a PdfWriter containing the rewritten bytes in place
                        // of the old stream.
                        ContentStream.SetValue(canvas, writer);
                    }
                }
            }
        }

        /// <summary>
        /// Six upper-case letters derived from the SHA-256 hash of the data.
        /// </summary>
        internal static string HashToTag(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(data);
                char[] tag = new char[6];

                for (int index = 0; index < 6; index++)
                {
                    // Each of the first six hash bytes picks a letter by its remainder mod 26;
                    // byte 200 gives 200 % 26 = 18, the letter S.
                    tag[index] = (char)('A' + hash[index] % 26);
                }

                return new string(tag);
            }
        }

        /// <summary>
        /// Rewrites each line of the form <c>/EF&lt;n&gt; size Tf</c> whose font
        /// name was renamed; returns the original array when nothing changed.
        /// </summary>
        internal static byte[] RewriteFontReferences(byte[] content, IReadOnlyDictionary<string, string> renames)
        {
            // Stays null until the first rewritten line, so unchanged content is never copied and
            // the input array is returned.
            List<byte> result = null;
            int next;

            for (int start = 0; start < content.Length; start = next)
            {
                int newline = Array.IndexOf(content, (byte)'\n', start);
                // next is the index just past this line's newline, or the end of the data for a
                // final line without one.
                next = newline < 0 ? content.Length : newline + 1;
                string replacement = null;
                int nameLength = 0;

                // A candidate line must begin at its first byte with a slash, E and F; indented
                // text or text later in a line is not matched.
                if (content.Length - start > 3 && content[start] == '/' && content[start + 1] == 'E' && content[start + 2] == 'F')
                {
                    int digitsEnd = start + 3;

                    while (digitsEnd < next && content[digitsEnd] >= '0' && content[digitsEnd] <= '9')
                    {
                        digitsEnd++;
                    }

                    int lineEnd = newline < 0 ? content.Length : newline;

                    // A trailing carriage return is excluded so CRLF lines match like LF lines.
                    if (lineEnd > start && content[lineEnd - 1] == '\r')
                    {
                        lineEnd--;
                    }

                    // Needs at least one digit, a space right after the digits and a line ending
                    // in space, T, f; "/EF2 12 Tf" matches while "/EF2/EF3 Tf" does not.
                    if (digitsEnd > start + 3 && digitsEnd < lineEnd && content[digitsEnd] == ' '
                        && lineEnd - start > 3 && content[lineEnd - 3] == ' ' && content[lineEnd - 2] == 'T' && content[lineEnd - 1] == 'f')
                    {
                        // The lookup key is the name without its slash, such as EF2.
                        string name = Encoding.ASCII.GetString(content, start + 1, digitsEnd - start - 1);

                        if (renames.TryGetValue(name, out string renamed))
                        {
                            replacement = renamed;
                            nameLength = digitsEnd - start - 1;
                        }
                    }
                }

                if (replacement != null)
                {
                    if (result == null)
                    {
                        // On the first match the result is seeded with every byte before this
                        // line.
                        result = new List<byte>(content.Take(start));
                    }

                    // Slash and new name replace the old name and the rest of the line is copied,
                    // so "/EF2 12 Tf" with EF2 renamed to X becomes "/X 12 Tf".
                    result.Add((byte)'/');
                    result.AddRange(Encoding.ASCII.GetBytes(replacement));

                    for (int index = start + 1 + nameLength; index < next; index++)
                    {
                        result.Add(content[index]);
                    }
                }
                else if (result != null)
                {
                    // Once copying has started, unmatched lines are copied verbatim.
                    for (int index = start; index < next; index++)
                    {
                        result.Add(content[index]);
                    }
                }
            }

            if (result != null)
            {
                return result.ToArray();
            }

            return content;
        }

        /// <summary>
        /// Builds a subset of the font, or returns <c>null</c> when the font
        /// cannot be parsed or rewritten safely.
        /// </summary>
        internal static byte[] TrySubsetFont(byte[] fontData, IEnumerable<int> keptGids, IReadOnlyDictionary<int, int> unicodeToGid)
        {
            // Only these four exception types become a null result, for example indexing past a
            // short table, a checked cast of an offset above int.MaxValue, or a block copy with a
            // bad range; any other exception reaches the caller.
            try
            {
                return BuildSubset(fontData, keptGids, unicodeToGid);
            }
            catch (Exception exception) when (exception is ArgumentException || exception is IndexOutOfRangeException || exception is OverflowException || exception is InvalidDataException)
            {
                return null;
            }
        }

        private static byte[] BuildSubset(byte[] fontData, IEnumerable<int> keptGids, IReadOnlyDictionary<int, int> unicodeToGid)
        {
            // At least the 12-byte header is needed before the version and table count are read.
            if (fontData.Length < 12)
            {
                return null;
            }

            uint version = ReadUInt32(fontData, 0);

            // Only two version values are accepted; any other outer format yields null.
            if (version != 65536 && version != 1953658213)
            {
                return null;
            }

            int tableCount = ReadUInt16(fontData, 4);
            SortedDictionary<string, byte[]> tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);

            for (int index = 0; index < tableCount; index++)
            {
                // Directory records are 16 bytes from offset 12: tag, a checksum that is not read,
                // offset and length.
                int record = 12 + index * 16;
                string tag = Encoding.ASCII.GetString(fontData, record, 4);
                int offset = checked((int)ReadUInt32(fontData, record + 8));
                int length = checked((int)ReadUInt32(fontData, record + 12));

                // A table that would end past the data rejects the whole font; a repeated tag
                // keeps its last copy.
                if (offset < 0 || length < 0 || offset + length > fontData.Length)
                {
                    return null;
                }

                byte[] table = new byte[length];
                Buffer.BlockCopy(fontData, offset, table, 0, length);
                tables[tag] = table;
            }

            // Six tables must exist, including the four read by name below; one missing means no
            // subset.
            foreach (string required in new string[] { ResourceStrings.Text40(), ResourceStrings.Text44(), ResourceStrings.Text164(), ResourceStrings.Text165(), ResourceStrings.Text42(), ResourceStrings.Text51() })
            {
                if (tables.ContainsKey(required) == false)
                {
                    return null;
                }
            }

            // A font holding any of these tables is left unsubset.
            foreach (string unsupported in new string[] { ResourceStrings.Text166(), ResourceStrings.Text167(), ResourceStrings.Text205(), ResourceStrings.Text206(), ResourceStrings.Text207(), ResourceStrings.Text208(), ResourceStrings.Text209() })
            {
                if (tables.ContainsKey(unsupported))
                {
                    return null;
                }
            }

            foreach (string dropped in DroppedTables)
            {
                tables.Remove(dropped);
            }

            byte[] head = tables[ResourceStrings.Text40()];
            byte[] maxp = tables[ResourceStrings.Text44()];
            byte[] loca = tables[ResourceStrings.Text164()];
            byte[] glyf = tables[ResourceStrings.Text165()];
            // Glyph count comes from the maxp data; a non-zero word at byte 50 of head selects
            // 4-byte loca entries, zero selects 2-byte entries storing half the offset.
            int count = ReadUInt16(maxp, 4);
            bool longOffsets = ReadUInt16(head, 50) != 0;

            // loca must hold count + 1 entries; 100 glyphs with short entries need 202 bytes.
            if (loca.Length < (count + 1) * (longOffsets ? 4 : 2))
            {
                return null;
            }

            int[] offsets = new int[count + 1];

            for (int gid = 0; gid <= count; gid++)
            {
                // Short entries are doubled, so a stored 0x0010 points at byte 32 of glyf.
                offsets[gid] = longOffsets ? checked((int)ReadUInt32(loca, gid * 4)) : ReadUInt16(loca, gid * 2) * 2;
            }

            for (int gid = 0; gid < count; gid++)
            {
                // Offsets must not decrease and must end inside glyf, so each glyph slice copied
                // below lies within glyf.
                if (offsets[gid] > offsets[gid + 1] || offsets[gid + 1] > glyf.Length)
                {
                    return null;
                }
            }

            // GID 0 is always kept; listed GIDs outside 0 to count - 1 are ignored.
            HashSet<int> keep = new HashSet<int>() { 0 };

            foreach (int gid in keptGids)
            {
                if (gid >= 0 && gid < count)
                {
                    keep.Add(gid);
                }
            }

            //Composite glyphs pull in their components.
            Queue<int> pending = new Queue<int>(keep);

            // Breadth-first walk in which HashSet.Add returns false for GIDs already kept, so each
            // component is queued once and shared or cyclic references end.
            while (pending.Count > 0)
            {
                int gid = pending.Dequeue();

                // A non-empty glyph whose first word, read as signed 16-bit, is negative is
                // composite; its component records start after the 10-byte glyph header.
                if (offsets[gid] != offsets[gid + 1] && (short)ReadUInt16(glyf, offsets[gid]) < 0)
                {
                    int position = offsets[gid] + 10;
                    int flags;

                    do
                    {
                        flags = ReadUInt16(glyf, position);
                        int component = ReadUInt16(glyf, position + 2);

                        if (component < count && keep.Add(component))
                        {
                            pending.Enqueue(component);
                        }

                        // Record size is 4 bytes of flags and glyph index, 4 argument bytes when
                        // bit 1 is set else 2, plus 2, 4 or 8 bytes for bits 8, 64 or 128; flags
                        // 0x21 advance 8 bytes, and bit 32 means another record follows.
                        position += 4 + ((flags & 1) != 0 ? 4 : 2) + ((flags & 8) != 0 ? 2 : (flags & 64) != 0 ? 4 : (flags & 128) != 0 ? 8 : 0);
                    }
                    while ((flags & 32) != 0);
                }
            }

            using (MemoryStream glyphs = new MemoryStream())
            {
                // The new loca always uses 4-byte entries, one per glyph plus the end marker.
                byte[] newLoca = new byte[(count + 1) * 4];

                for (int gid = 0; gid < count; gid++)
                {
                    // A dropped glyph's entry equals the next one, giving an empty slice, so GIDs
                    // keep their numbers and the CID-to-GID data stays valid.
                    WriteUInt32(newLoca, gid * 4, (uint)glyphs.Length);

                    if (keep.Contains(gid))
                    {
                        glyphs.Write(glyf, offsets[gid], offsets[gid + 1] - offsets[gid]);
                    }

                    // Each glyph is padded to a multiple of 4 bytes; a 13-byte glyph gets 3 zero
                    // bytes.
                    while ((glyphs.Length & 3L) != 0L)
                    {
                        glyphs.WriteByte(0);
                    }
                }

                WriteUInt32(newLoca, count * 4, (uint)glyphs.Length);
                tables[ResourceStrings.Text165()] = glyphs.ToArray();
                tables[ResourceStrings.Text164()] = newLoca;

                if (tables.ContainsKey(ResourceStrings.Text48()))
                {
                    // The character map is rebuilt only when the font had one, from pairs whose
                    // GID is kept.
                    tables[ResourceStrings.Text48()] = BuildCmap(unicodeToGid.Where(pair => pair.Value < count && keep.Contains(pair.Value)));
                }

                // Bytes 50–51 become 1 to match the 4-byte loca, and bytes 8–11 are zeroed so they
                // add nothing to the file checksum computed at the end.
                head = (byte[])head.Clone();
                head[50] = 0;
                head[51] = 1;
                WriteUInt32(head, 8, 0u);
                tables[ResourceStrings.Text40()] = head;

                // When present and at least 32 bytes long, this table is cut to its first 32 bytes
                // and given a fixed version word.
                if (tables.TryGetValue(ResourceStrings.Text47(), out byte[] post) && post.Length >= 32)
                {
                    byte[] trimmed = post.Take(32).ToArray();
                    WriteUInt32(trimmed, 0, 196608u);
                    tables[ResourceStrings.Text47()] = trimmed;
                }

                // Size is the header plus 16 bytes per record plus each table rounded up to 4
                // bytes; a 13-byte table takes 16.
                byte[] output = new byte[12 + tables.Count * 16 + tables.Values.Sum(table => (table.Length + 3) & -4)];
                WriteUInt32(output, 0, 65536u);
                WriteUInt16(output, 4, tables.Count);
                int searchRange = 1;
                int entrySelector = 0;

                // searchRange is the largest power of two not above the table count: 11 tables
                // give 8, entrySelector 3 and rangeShift 11*16 − 8*16 = 48.
                while (searchRange * 2 <= tables.Count)
                {
                    searchRange *= 2;
                    entrySelector++;
                }

                WriteUInt16(output, 6, searchRange * 16);
                WriteUInt16(output, 8, entrySelector);
                WriteUInt16(output, 10, tables.Count * 16 - searchRange * 16);
                int record = 12;
                int offset = 12 + tables.Count * 16;
                int headOffset = 0;

                // SortedDictionary yields tags in ordinal order, so records come out sorted by
                // tag, and each table starts on a 4-byte boundary.
                foreach (KeyValuePair<string, byte[]> table in tables)
                {
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(table.Key), 0, output, record, 4);
                    WriteUInt32(output, record + 4, Checksum(table.Value));
                    WriteUInt32(output, record + 8, (uint)offset);
                    WriteUInt32(output, record + 12, (uint)table.Value.Length);
                    Buffer.BlockCopy(table.Value, 0, output, offset, table.Value.Length);

                    // Where head lands is remembered so its bytes 8–11 can be filled in last.
                    if (table.Key == ResourceStrings.Text40())
                    {
                        headOffset = offset;
                    }

                    offset += (table.Value.Length + 3) & -4;
                    record += 16;
                }

                // Those bytes are still zero here, so writing the constant minus the whole-file
                // sum makes the file's checksum equal that constant.
                WriteUInt32(output, headOffset + 8, 2981146554u - Checksum(output));

                return output;
            }
        }

        /// <summary>
        /// A character map with a format 4 subtable and, when any code point
        /// lies beyond the basic plane, a format 12 subtable.
        /// </summary>
        private static byte[] BuildCmap(IEnumerable<KeyValuePair<int, int>> pairs)
        {
            // Sorted by code point; codes below 65535 go to format 4, one single-code segment each
            // plus a closing 65535 segment.
            List<KeyValuePair<int, int>> mappings = pairs.OrderBy(pair => pair.Key).ToList();
            List<KeyValuePair<int, int>> basic = mappings.Where(pair => pair.Key < 65535).ToList();
            int segmentCount = basic.Count + 1;
            byte[] format4 = new byte[16 + segmentCount * 8];
            WriteUInt16(format4, 0, 4);
            WriteUInt16(format4, 2, format4.Length);
            WriteUInt16(format4, 4, 0);
            WriteUInt16(format4, 6, segmentCount * 2);
            int searchRange = 1;
            int entrySelector = 0;

            while (searchRange * 2 <= segmentCount)
            {
                searchRange *= 2;
                entrySelector++;
            }

            // Same power-of-two rule as the font directory but in 2-byte units: 5 segments give 8,
            // 2 and 2.
            WriteUInt16(format4, 8, searchRange * 2);
            WriteUInt16(format4, 10, entrySelector);
            WriteUInt16(format4, 12, segmentCount * 2 - searchRange * 2);
            int endCodes = 14;
            int startCodes = 16 + segmentCount * 2;
            int deltas = startCodes + segmentCount * 2;
            int rangeOffsets = deltas + segmentCount * 2;

            for (int segment = 0; segment < segmentCount; segment++)
            {
                int code = segment < basic.Count ? basic[segment].Key : 65535;
                // The delta is GID minus code mod 65536; code 65 to GID 36 stores (36 − 65) &
                // 65535 = 65507, and 65 + 65507 wraps back to 36. The closing segment uses delta 1
                // and every range offset is 0.
                int delta = segment < basic.Count ? (basic[segment].Value - code) & 65535 : 1;
                WriteUInt16(format4, endCodes + segment * 2, code);
                WriteUInt16(format4, startCodes + segment * 2, code);
                WriteUInt16(format4, deltas + segment * 2, delta);
                WriteUInt16(format4, rangeOffsets + segment * 2, 0);
            }

            // Format 12 is added only when a code exceeds 65535, and it then lists every mapping,
            // low codes included, as one-code groups.
            bool hasSupplementary = mappings.Any(pair => pair.Key > 65535);
            byte[] format12 = hasSupplementary ? new byte[16 + mappings.Count * 12] : Array.Empty<byte>();

            if (hasSupplementary)
            {
                WriteUInt16(format12, 0, 12);
                WriteUInt32(format12, 4, (uint)format12.Length);
                WriteUInt32(format12, 12, (uint)mappings.Count);

                for (int index = 0; index < mappings.Count; index++)
                {
                    WriteUInt32(format12, 16 + index * 12, (uint)mappings[index].Key);
                    WriteUInt32(format12, 20 + index * 12, (uint)mappings[index].Key);
                    WriteUInt32(format12, 24 + index * 12, (uint)mappings[index].Value);
                }
            }

            int subtableCount = hasSupplementary ? 2 : 1;
            // Header keeps version word 0, then the subtable count and 8-byte records of platform,
            // encoding and offset from the table start: 3/1 for format 4 and, when present, 3/10
            // for format 12.
            byte[] cmap = new byte[4 + subtableCount * 8 + format4.Length + format12.Length];
            WriteUInt16(cmap, 2, subtableCount);
            WriteUInt16(cmap, 4, 3);
            WriteUInt16(cmap, 6, 1);
            WriteUInt32(cmap, 8, (uint)(4 + subtableCount * 8));
            Buffer.BlockCopy(format4, 0, cmap, 4 + subtableCount * 8, format4.Length);

            if (hasSupplementary)
            {
                WriteUInt16(cmap, 12, 3);
                WriteUInt16(cmap, 14, 10);
                WriteUInt32(cmap, 16, (uint)(4 + subtableCount * 8 + format4.Length));
                Buffer.BlockCopy(format12, 0, cmap, 4 + subtableCount * 8 + format4.Length, format12.Length);
            }

            return cmap;
        }

        /// <summary>
        /// Big-endian reads and writes; the writers keep only the low 16 or 32 bits of the value.
        /// </summary>
        private static int ReadUInt16(byte[] data, int offset)
        {
            return data[offset] << 8 | data[offset + 1];
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            return (uint)data[offset] << 24 | (uint)data[offset + 1] << 16 | (uint)data[offset + 2] << 8 | data[offset + 3];
        }

        private static void WriteUInt16(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 8);
            data[offset + 1] = (byte)value;
        }

        private static void WriteUInt32(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Sums big-endian 32-bit words with wraparound; a trailing partial word counts as
        /// zero-padded, so bytes 01 02 add 0x01020000.
        /// </summary>
        private static uint Checksum(byte[] data)
        {
            uint sum = 0u;

            for (int word = 0; word < data.Length; word += 4)
            {
                for (int index = 0; index < 4 && word + index < data.Length; index++)
                {
                    sum += (uint)data[word + index] << 24 - index * 8;
                }
            }

            return sum;
        }
    }
}
