/*
 * Keeps a per-thread chain of scopes, each holding all text of a set of report documents, and
 * derives fonts from that text while the scope is active. Constructing a scope pushes it through
 * the static current and the instance's previous. Dispose pops it and frees what it built, so
 * scopes must be disposed in reverse order of creation. CurrentTextLayer lazily builds, once per
 * scope, a FontSubsetBuilder font that maps every scope code point to a blank glyph.
 * CreateEmbeddedFont rebuilds a source typeface so its glyph data keeps only glyphs the scope text
 * reaches, caching one face per typeface handle.
 */
#pragma warning disable IDE0040
namespace ReportImages;

using

SkiaSharp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

#pragma warning restore IDE0040

#pragma warning disable IDE0040
/// <summary>
/// Because current is thread-static, a scope opened on one thread is not seen by static calls on
/// another.
/// </summary>
internal sealed class TextLayerScope : IDisposable
{
    /// <summary>
    /// Each thread sees only the scope it opened last.
    /// </summary>
    [ThreadStatic] private static TextLayerScope? current;
    /// <summary>
    /// The scope that was active when this one was created; Dispose restores it.
    /// </summary>
    readonly TextLayerScope? previous;
    readonly string text;
    SKTypeface? textLayer;
    /// <summary>
    /// Set on the first request even when nothing is built, so the text is scanned only once and
    /// textLayer may stay null.
    /// </summary>
    bool textLayerBuilt;
    internal static SKTypeface? CurrentTextLayer()
    {
        var c = current;
        if (c is null)
        {
            return null;
        }

        if (!c.textLayerBuilt)
        {
            c.textLayerBuilt = true;
            var glyphs = FontSubsetBuilder.CodePointsOf(c.text);
            // An empty code point list produces no font, and the result stays null.
            if (glyphs.Count > 0)
            {
                using var data = SKData.CreateCopy(FontSubsetBuilder.BuildFontFile(glyphs));
                c.textLayer = SKTypeface.FromData(data, 0);
            }
        }

        return c.textLayer;
    }
    /// <summary>
    /// Collects the text of every object in the documents, normalized and expanded with
    /// vertical forms like the layout engine does, and activates the scope.
    /// </summary>
    internal TextLayerScope(IReadOnlyList<ReportDocument> doc)
    {
        // For each object, the raw text, its normalized form and the vertical form of each
        // normalized character are concatenated, so glyphs for all three renderings are reached;
        // null text is replaced by StringTable.Text62().
        text = string.Concat(doc.SelectMany(d => d.Objects).Select(o =>
        {
            var t = o.Text ?? StringTable.Text62();
            var n = Pelrira.Reports.Maui.Engine.Fonts.TextLayoutEngine.NormalizeForLayout(t);
            return t + n + string.Concat(n.Select(ch => Pelrira.Reports.Maui.Engine.Fonts.TextLayoutEngine.VerticalForm(ch.ToString())));
        }));

        // The previous value must be captured before current is overwritten, or Dispose could not
        // restore the enclosing scope.
        previous = current;
        current = this;
    }

    // Subset faces indexed by the source typeface's native handle.
    readonly Dictionary<nint, SKTypeface> faces = [];
    /// <summary>
    /// One 12-point font per source typeface seen, disposed along with the scope.
    /// </summary>
    readonly List<SKFont> sourceFonts = [];

    /// <summary>
    /// Maps a font onto a subset of its typeface that keeps only the glyphs the scope text
    /// needs. Null outside a scope or when no subset can be built.
    /// </summary>
    internal static SKFont? CreateEmbeddedFont(SKFont source)
    {
        // Null outside a scope or when the source font has no typeface.
        if (current is not { } scope || source.Typeface is not { } full)
        {
            return null;
        }

        // A null face is cached too, so a typeface that cannot be subset is not rebuilt on every
        // call.
        if (!scope.faces.TryGetValue(full.Handle, out var face))
        {
            face = BuildSubsetFace(full, scope.text);
            scope.sourceFonts.Add(new SKFont(full, 12, 1, 0));
            scope.faces.Add(full.Handle, face);
        }

        // A new font is returned on each call, copying size, scale, skew and rendering flags from
        // the source; the scope neither keeps nor disposes it.
        return face is null
            ? null
            : new SKFont(face, source.Size, source.ScaleX, source.SkewX)
            {
                LinearMetrics = source.LinearMetrics,
                Embolden = source.Embolden,
                Hinting = source.Hinting,
                Edging = source.Edging,
                Subpixel = source.Subpixel,
                EmbeddedBitmaps = source.EmbeddedBitmaps,
                ForceAutoHinting = source.ForceAutoHinting,
            };
    }

    /// <summary>
    /// Builds a face whose glyf/loca hold only the glyphs <paramref name="scopeText"/> reaches,
    /// including components of composite glyphs, with a reduced character map. Null when
    /// the face lacks glyf/loca or carries an excluded table.
    /// </summary>
    static SKTypeface? BuildSubsetFace(SKTypeface source, string scopeText)
    {
        var index = new GlyphLocaTable();
        var tags = source.GetTableTags();
        // A font lacking either glyph table, or carrying any of the four excluded tags, is left
        // alone and yields null.
        if (!tags.Contains(ReadTag(StringTable.GlyfTag())) || !tags.Contains(ReadTag(StringTable.LocaTag())) ||
            tags.Contains(ReadTag(StringTable.ExcludedTableTag1())) || tags.Contains(ReadTag(StringTable.ExcludedTableTag2())) ||
            tags.Contains(ReadTag(StringTable.ExcludedTableTag3())) || tags.Contains(ReadTag(StringTable.ExcludedTableTag4())))
        {
            return null;
        }

        var tables = new SortedDictionary<uint, byte[]>();
        // Every table except the dropped one is copied; the head array taken from this dictionary
        // is edited in place below, so those edits reach the output.
        foreach (var tag in tags.Where(t => t != ReadTag(StringTable.DroppedTableTag())))
        {
            tables.Add(tag, source.GetTableData(tag));
        }

        var head = tables[ReadTag(StringTable.HeadTag())];
        var maxp = tables[ReadTag(StringTable.MaxpTag())];
        index.loca = tables[ReadTag(StringTable.LocaTag())];
        var glyf = tables[ReadTag(StringTable.GlyfTag())];
        // The glyph count comes from offset 4 of maxp and the loca format flag from offset 50 of
        // head; offsets has numberOfGlyphs + 1 entries, so glyph g spans offsets[g] to offsets[g +
        // 1].
        var numberOfGlyphs = ReadUInt16(maxp, 4);
        index.longLoca = ReadUInt16(head, 50) != 0;
        var offsets = Enumerable.Range(0, numberOfGlyphs + 1).Select(index.GetGlyphOffset).ToArray();

        using var probe = new SKFont(source, 12, 1, 0);
        // Starts from the glyphs the scope text maps to plus glyph 0, then walks composite glyphs
        // breadth-first, queueing each newly seen component.
        var needed = new HashSet<int>(probe.GetGlyphs(scopeText).Select(g => (int)g)) { 0 };
        var work = new Queue<int>(needed);
        while (work.Count > 0)
        {
            var gid = work.Dequeue();
            // Out-of-range ids and empty glyphs have nothing to scan.
            if (gid >= numberOfGlyphs || offsets[gid] == offsets[gid + 1])
            {
                continue;
            }

            // A negative contour count marks a composite glyph, whose component records start
            // after the 10-byte glyph header.
            if ((short)ReadUInt16(glyf, offsets[gid]) < 0)
            {
                var p = offsets[gid] + 10;
                int flags;
                do
                {
                    flags = ReadUInt16(glyf, p);
                    var component = ReadUInt16(glyf, p + 2);
                    if (needed.Add(component))
                    {
                        work.Enqueue(component);
                    }

                    // Each record is flags and glyph index (4 bytes), then arguments of 4 bytes
                    // when flag 1 is set or 2 otherwise, then an optional scale of 2, 4 or 8 bytes
                    // chosen by flags 8, 64 and 128; flags 0x0021 advance 8 bytes, and flag 32
                    // says another record follows.
                    p += 4 + ((flags & 1) != 0 ? 4 : 2) + ((flags & 8) != 0 ? 2 : (flags & 64) != 0 ? 4 : (flags & 128) != 0 ? 8 : 0);
                }
                while ((flags & 32) != 0);
            }
        }

        using var shrink = new MemoryStream();
        // Glyph ids are kept: unneeded glyphs keep their slot with zero length, so hmtx and the
        // other per-glyph tables stay valid; the new loca always uses 32-bit offsets.
        var newLoca = new byte[(numberOfGlyphs + 1) * 4];
        for (var gid = 0; gid < numberOfGlyphs; gid++)
        {
            WriteUInt32(newLoca, gid * 4, (uint)shrink.Length);
            if (needed.Contains(gid))
            {
                shrink.Write(glyf, offsets[gid], offsets[gid + 1] - offsets[gid]);
            }

            // Pads after each glyph so every offset is a multiple of 4.
            while ((shrink.Length & 3) != 0)
            {
                shrink.WriteByte(0);
            }
        }

        WriteUInt32(newLoca, numberOfGlyphs * 4, (uint)shrink.Length);
        tables[ReadTag(StringTable.GlyfTag())] = shrink.ToArray();
        tables[ReadTag(StringTable.LocaTag())] = newLoca;
        // Switches head to the long loca format to match newLoca, and clears the checksum
        // adjustment before any checksum is taken.
        head[50] = 0;
        head[51] = 1;
        WriteUInt32(head, 8, 0u);

        // Replace the character map with one covering only the scope text.
        if (tables.ContainsKey(ReadTag(StringTable.CmapTag())))
        {
            // The original cmap stays when BuildCmap finds no mapped code point.
            var cmap = BuildCmap(probe, scopeText);
            if (cmap is not null)
            {
                tables[ReadTag(StringTable.CmapTag())] = cmap;
            }
        }

        // The table under PostTag is cut to its first 32 bytes and set to version 0x00030000,
        // which carries no glyph names; a shorter table is left unchanged.
        if (tables.TryGetValue(ReadTag(StringTable.PostTag()), out var origin) && origin.Length >= 32)
        {
            tables[ReadTag(StringTable.PostTag())] = origin.Take(32).ToArray();
            WriteUInt32(tables[ReadTag(StringTable.PostTag())], 0, (uint)((1 << 16) | (1 << 17)));
        }

        // The buffer is sized with every table padded to 4 bytes; new arrays are zero-filled, so
        // the padding needs no writes.
        var directory = new byte[12 + tables.Count * 16 + tables.Values.Sum(t => (t.Length + 3) & ~3)];
        WriteUInt32(directory, 0, 0x00010000u);
        WriteUInt16(directory, 4, tables.Count);
        // For example, 12 tables give searchRange 128, entrySelector 3 and rangeShift 64.
        int p2 = 1, exp = 0;
        while (p2 * 2 <= tables.Count)
        {
            p2 *= 2;
            exp++;
        }

        WriteUInt16(directory, 6, p2 * 16);
        WriteUInt16(directory, 8, exp);
        WriteUInt16(directory, 10, tables.Count * 16 - p2 * 16);
        var record = 12;
        var body = 12 + tables.Count * 16;
        var headOffset = 0;
        // The uint keys sort numerically, which matches tag byte order because ReadTag packs tags
        // big-endian.
        foreach (var entry in tables)
        {
            WriteUInt32(directory, record, entry.Key);
            WriteUInt32(directory, record + 4, Checksum(entry.Value));
            WriteUInt32(directory, record + 8, (uint)body);
            WriteUInt32(directory, record + 12, (uint)entry.Value.Length);
            Buffer.BlockCopy(entry.Value, 0, directory, body, entry.Value.Length);
            if (entry.Key == ReadTag(StringTable.HeadTag()))
            {
                headOffset = body;
            }

            body += (entry.Value.Length + 3) & ~3;
            record += 16;
        }

        // Written after all tables are placed, with the adjustment still zero in the summed data.
        WriteUInt32(directory, headOffset + 8, 0xb1b0afba - Checksum(directory));
        using var payload = SKData.CreateCopy(directory);
        return SKTypeface.FromData(payload, 0);
    }

    /// <summary>Builds a cmap table covering exactly the code points the scope text uses.</summary>
    static byte[]? BuildCmap(SKFont probe, string scopeText)
    {
        var map = new SortedDictionary<int, int>();
        // Each code point is looked up on its own; those without a single nonzero glyph are left
        // out.
        foreach (var cp in FontSubsetBuilder.CodePointsOf(scopeText))
        {
            var g = probe.GetGlyphs(char.ConvertFromUtf32(cp));
            if (g.Length == 1 && g[0] != 0)
            {
                map[cp] = g[0];
            }
        }

        if (map.Count == 0)
        {
            return null;
        }

        // Format 4 gets only code points below 0xFFFF, one segment each, plus the sentinel.
        var ranges = map.Where(kv => kv.Key < 0xFFFF).ToList();

        // cmap format 4: one single-codepoint segment per retained codepoint mapped by delta,
        // followed by the 0xFFFF sentinel segment.
        var segCount = ranges.Count + 1;
        var cmap4 = new byte[16 + segCount * 8];
        WriteUInt16(cmap4, 0, 4);
        WriteUInt16(cmap4, 2, cmap4.Length);
        WriteUInt16(cmap4, 4, 0);
        WriteUInt16(cmap4, 6, segCount * 2);
        // Same search values as in the font directory: 5 segments give searchRange 8,
        // entrySelector 2 and rangeShift 2.
        int b4 = 1, e4 = 0;
        while (b4 * 2 <= segCount)
        {
            b4 *= 2;
            e4++;
        }

        WriteUInt16(cmap4, 8, b4 * 2);
        WriteUInt16(cmap4, 10, e4);
        WriteUInt16(cmap4, 12, segCount * 2 - b4 * 2);
        // The end codes start at 14; the word between them and the start codes is the reserved
        // pad, left zero.
        var endOffset = 14;
        var startOffset = 16 + segCount * 2;
        var deltaOffset = startOffset + segCount * 2;
        var idRangeOffset = deltaOffset + segCount * 2;
        for (var i = 0; i < segCount; i++)
        {
            var start = i < ranges.Count ? ranges[i].Key : 0xFFFF;
            // The delta wraps mod 65536: code 65 on glyph 36 stores 65507, and 65 + 65507 wraps to
            // 36; the sentinel's delta of 1 sends 0xFFFF to glyph 0.
            var delta = i < ranges.Count ? (ranges[i].Value - start) & 0xFFFF : 1;
            WriteUInt16(cmap4, endOffset + i * 2, start);
            WriteUInt16(cmap4, startOffset + i * 2, start);
            WriteUInt16(cmap4, deltaOffset + i * 2, delta);
            WriteUInt16(cmap4, idRangeOffset + i * 2, 0);
        }

        // cmap format 12 (supplementary planes) only when the scope text needs it.
        var hasSupplementary = map.Keys.Any(cp => cp > 0xFFFF);
        // When present, format 12 lists every mapped code point, those below 0xFFFF included, as
        // single-code groups.
        var cmap12 = hasSupplementary ? new byte[16 + map.Count * 12] : [];
        if (hasSupplementary)
        {
            WriteUInt16(cmap12, 0, 12);
            WriteUInt32(cmap12, 4, (uint)cmap12.Length);
            WriteUInt32(cmap12, 12, (uint)map.Count);
            var g12 = 16;
            foreach (var kv in map)
            {
                WriteUInt32(cmap12, g12, (uint)kv.Key);
                WriteUInt32(cmap12, g12 + 4, (uint)kv.Key);
                WriteUInt32(cmap12, g12 + 8, (uint)kv.Value);
                g12 += 12;
            }
        }

        // cmap directory: 3/1 with format 4; 3/10 with format 12 when present.
        var tableCount = hasSupplementary ? 2 : 1;
        // The version stays zero from array allocation; the format 4 subtable follows the 8-byte
        // records, and format 12, when present, follows it.
        var cmap = new byte[4 + tableCount * 8 + cmap4.Length + cmap12.Length];
        WriteUInt16(cmap, 2, tableCount);
        WriteUInt16(cmap, 4, 3);
        WriteUInt16(cmap, 6, 1);
        WriteUInt32(cmap, 8, (uint)(4 + tableCount * 8));
        Buffer.BlockCopy(cmap4, 0, cmap, 4 + tableCount * 8, cmap4.Length);
        if (hasSupplementary)
        {
            WriteUInt16(cmap, 12, 3);
            WriteUInt16(cmap, 14, 10);
            WriteUInt32(cmap, 16, (uint)(4 + tableCount * 8 + cmap4.Length));
            Buffer.BlockCopy(cmap12, 0, cmap, 4 + tableCount * 8 + cmap4.Length, cmap12.Length);
        }

        return cmap;
    }

    private static int ReadUInt16(byte[] b, int o) => (b[o] << 8) | b[o + 1];
    private static uint ReadUInt32(byte[] b, int o) => ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];
    private static void WriteUInt16(byte[] b, int o, int v) { b[o] = (byte)(v >> 8); b[o + 1] = (byte)v; }
    private static void WriteUInt32(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
    /// <summary>
    /// The same wrapping big-endian 32-bit word sum as FontSubsetBuilder.Checksum.
    /// </summary>
    private static uint Checksum(byte[] data)
    {
        var sum = 0u;
        for (var p = 0; p < data.Length; p += 4)
        {
            for (var i = 0; i < 4 && p + i < data.Length; i++)
            {
                sum += (uint)data[p + i] << (24 - (i * 8));
            }
        }

        return sum;
    }

    public void Dispose()
    {
        // Restores the enclosing scope first, then disposes everything this scope created; faces
        // may hold null entries for typefaces that could not be subset.
        current = previous;
        textLayer?.Dispose();
        foreach (var face in faces.Values)
        {
            face?.Dispose();
        }

        foreach (var font in sourceFonts)
        {
            font.Dispose();
        }
    }

    /// <summary>
    /// Packs the first four characters big-endian; a string shorter than four characters throws
    /// IndexOutOfRangeException.
    /// </summary>
    internal static uint ReadTag(string s) =>
        ((uint)s[0] << 24) | ((uint)s[1] << 16) | ((uint)s[2] << 8) | s[3];

    private sealed class GlyphLocaTable
    {
        public bool longLoca;
        public byte[] loca = [];

        internal int GetGlyphOffset(int glyph)
        {
            if (!longLoca)
            {
                // Short loca stores offset / 2 in 16 bits, so values are doubled.
                return ReadUInt16(loca, glyph * 2) * 2;
            }

            // Long loca stores the byte offset directly; the checked cast throws OverflowException
            // above int.MaxValue.
            return checked((int)ReadUInt32(loca, glyph * 4));
        }
    }
}
