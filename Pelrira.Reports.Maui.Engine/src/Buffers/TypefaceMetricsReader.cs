/*
 * Extracts the vertical-layout data a renderer needs from a typeface's raw OpenType tables, and
 * caches one reader per family, weight, width and slant. GetOrCreate builds a reader through Load.
 * Load reads units per em and each glyph's top side bearing from the header and vertical metric
 * tables, collects single substitutions from GSUB features tagged vert and single-adjustment
 * values from GPOS features tagged vpal, and keeps the raw glyf and loca tables for bound lookups.
 * After construction nothing is modified, so the public lookups only read stored data. Any failure
 * while loading yields null, which is cached like a real reader.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Buffers;

/// <summary>
/// Reads the OpenType data used to lay out glyphs in vertical writing mode:
/// vertical substitutes, vertical adjustments, top side bearings and glyph bounds.
/// </summary>
internal sealed class  TypefaceMetricsReader
{
    /// <summary>
    /// Each constant is a four-byte big-endian table tag passed to the typeface's table lookup. The
    /// tables for TagHead, TagVHea, TagVMtx and TagMaxp are required by Load; the other four are
    /// optional, and a missing one leaves an empty map or no bounds.
    /// </summary>
    private const             uint                                                TagHead            = 0x68656164;
    private const             uint                                                TagVHea            = 0x76686561;
    private const             uint                                                TagVMtx            = 0x766D7478;
    private const             uint                                                TagMaxp            = 0x6D617870;
    private const             uint                                                TagGSub            = 0x47535542;
    private const             uint                                                TagGpos            = 0x47504F53;
    private const             uint                                                TagGlyf            = 0x676C7966;
    private const             uint                                                TagLoca            = 0x6C6F6361;

    /// <summary>
    /// Keyed by family name, weight, width and slant, so different SKTypeface instances with equal
    /// values share one reader. A null from Load is stored too, so a typeface that failed to load
    /// is not retried.
    /// </summary>
    private static readonly   ConcurrentDictionary<string, TypefaceMetricsReader?>  Cache            = new();

    /// <summary>
    /// Maps a glyph to the first substitute found for it across the lookups that were read.
    /// </summary>
    private readonly          Dictionary<ushort, ushort>                          _verticalSubstitutes;
    /// <summary>
    /// Holds one signed value per covered glyph, the first one found across the GPOS lookups that
    /// were read.
    /// </summary>
    private readonly          Dictionary<ushort, short>                           _verticalAdvances;
    /// <summary>
    /// Indexed by glyph id and sized by the glyph count; entries past the end of a truncated
    /// vertical metrics table stay 0.
    /// </summary>
    private readonly          short[]                                             _topSideBearings;
    private readonly          byte[]?                                             _glyf;
    private readonly          byte[]?                                             _loca;
    /// <summary>
    /// True when _loca holds 32-bit byte offsets; false means 16-bit entries that hold half the
    /// byte offset.
    /// </summary>
    private readonly          bool                                                _longLoca;

    public int  UnitsPerEm { get; }

    private TypefaceMetricsReader
    (
        Dictionary<ushort, ushort>  verticalSubstitutes,
        Dictionary<ushort, short>   verticalAdvances,
        short[]                     topSideBearings,
        int                         unitsPerEm,
        byte[]?                     glyf,
        byte[]?                     loca,
        bool                        longLoca
    )
    {
        _verticalSubstitutes = verticalSubstitutes;
        _verticalAdvances    = verticalAdvances;
        _topSideBearings     = topSideBearings;
        UnitsPerEm           = unitsPerEm;
        _glyf                = glyf;
        _loca                = loca;
        _longLoca            = longLoca;
    }

    /// <summary>
    /// Finds the glyph's start from its location entry and its end from the next glyph's entry,
    /// then reads the header there. Returns null when either table is missing, when an entry lies
    /// past the table's end, when end is not after start (a glyph with no outline) or when the
    /// header would run past glyf.
    /// </summary>
    public (short XMin, short YMin, short XMax, short YMax)?  GetGlyphBounds(ushort glyph)
    {
        if (_glyf == null || _loca == null)
        {
            return null;
        }

        int     start;
        int     end;

        if (_longLoca)
        {
            if ((glyph + 1) * 4 + 3 >= _loca.Length)
            {
                return null;
            }

            start   = (int) ReadUInt32(_loca, glyph * 4);
            end     = (int) ReadUInt32(_loca, glyph * 4 + 4);
        }
        else
        {
            if ((glyph + 1) * 2 + 1 >= _loca.Length)
            {
                return null;
            }

            // Short entries are doubled: for glyph 3, entries 10 and 25 at bytes 6 and 8 give
            // bytes 20 to 50 of the glyph table.
            start   = ReadUInt16(_loca, glyph * 2) * 2;
            end     = ReadUInt16(_loca, glyph * 2 + 2) * 2;
        }

        if (end <= start || start + 10 > _glyf.Length)
        {
            return null;
        }

        // The glyph header begins with a 16-bit contour count, so the four signed bounds sit at
        // offsets 2, 4, 6 and 8.
        return
        (
            (short) ReadUInt16(_glyf, start + 2),
            (short) ReadUInt16(_glyf, start + 4),
            (short) ReadUInt16(_glyf, start + 6),
            (short) ReadUInt16(_glyf, start + 8)
        );
    }

    /// <summary>
    /// ConcurrentDictionary.GetOrAdd may run Load more than once when threads race on a new key,
    /// but only one result is kept.
    /// </summary>
    public static TypefaceMetricsReader?  GetOrCreate(SKTypeface? typeface)
    {
        var face = typeface;

        if (face == null)
        {
            return null;
        }

        return Cache.GetOrAdd
        (
            $"{face.FamilyName}|{face.FontWeight}|{face.FontWidth}|{face.FontSlant}",
            _ => Load(face)
        );
    }

    public ushort  MapVertical(ushort glyph)
    {
        return _verticalSubstitutes.TryGetValue(glyph, out ushort substitute) ? substitute : glyph;
    }

    public int  GetVerticalOffset(ushort glyph)
    {
        // Glyphs without a value give 0, so callers can add the result without checking.
        return _verticalAdvances.TryGetValue(glyph, out short advance) ? advance : 0;
    }

    public int  GetTopSideBearing(ushort glyph)
    {
        // Glyph ids past the table are clamped to the last entry; an empty table, from a zero
        // glyph count, yields 0.
        return _topSideBearings.Length == 0
                   ? 0
                   : _topSideBearings[Math.Min(glyph, _topSideBearings.Length - 1)];
    }

    /// <summary>
    /// Returns null when a required table is missing or too short, when units per em or the long
    /// metric count is 0, or when any read throws.
    /// </summary>
    private static TypefaceMetricsReader?  Load(SKTypeface typeface)
    {
        try
        {
            byte[]? head = typeface.GetTableData(TagHead);
            byte[]? vhea = typeface.GetTableData(TagVHea);
            byte[]? vmtx = typeface.GetTableData(TagVMtx);
            byte[]? maxp = typeface.GetTableData(TagMaxp);

            // Each minimum length covers the last field read below: units per em at 18, the long
            // metric count at 34 and the glyph count at 4.
            if (head == null    || head.Length < 20 ||
                vhea == null    || vhea.Length < 36 ||
                vmtx == null    || vmtx.Length < 4  ||
                maxp == null    || maxp.Length < 6)
            {
                return null;
            }

            int  unitsPerEm      = ReadUInt16(head, 18);
            int  longMetricCount = ReadUInt16(vhea, 34);
            int  glyphCount      = ReadUInt16(maxp, 4);

            if (unitsPerEm <= 0 || longMetricCount <= 0)
            {
                return null;
            }

            short[] topSideBearings = new short[glyphCount];

            for (int glyph = 0; glyph < glyphCount; glyph++)
            {
                // The first longMetricCount records are 4 bytes, an advance and then a bearing;
                // later glyphs have only a 2-byte bearing. With 2 long metrics, glyph 1 reads
                // offset 6 and glyph 4 reads 8 + 2 * 2 = 12.
                int  bearingOffset = glyph < longMetricCount ? glyph * 4 + 2 : longMetricCount * 4 + (glyph - longMetricCount) * 2;

                // A short table ends the loop rather than throwing, leaving the remaining bearings
                // at 0.
                if (bearingOffset + 1 >= vmtx.Length)
                {
                    break;
                }

                topSideBearings[glyph] = (short) ReadUInt16(vmtx, bearingOffset);
            }

            var substitutes = ReadVerticalSubstitutes(typeface.TryGetTableData(TagGSub, out byte[]? gsub) ? gsub : null);
            var advances    = ReadVerticalAdvances(typeface.TryGetTableData(TagGpos, out byte[]? gpos) ? gpos : null);

            // A header value of 1 at offset 50 selects long location offsets; a header too short
            // to hold it means short offsets.
            return new TypefaceMetricsReader(
                substitutes,
                advances,
                topSideBearings,
                unitsPerEm,
                typeface.TryGetTableData(TagGlyf, out byte[]? glyf) ? glyf : null,
                typeface.TryGetTableData(TagLoca, out byte[]? loca) ? loca : null,
                head.Length > 51 && ReadUInt16(head, 50) == 1);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Keeps the first substitute seen for each glyph, with lookups taken in ascending index order.
    /// Offsets inside the table are not bounds-checked, so an out-of-range read throws and ends
    /// parsing with the map built so far.
    /// </summary>
    private static Dictionary<ushort, ushort>  ReadVerticalSubstitutes(byte[]? gsub)
    {
        var substitutes = new Dictionary<ushort, ushort>();

        if (gsub == null || gsub.Length < 10)
        {
            return substitutes;
        }

        try
        {
            int  featureListOffset  = ReadUInt16(gsub, 6);
            int  lookupListOffset   = ReadUInt16(gsub, 8);
            int  featureCount       = ReadUInt16(gsub, featureListOffset);
            // A set drops lookups named by several vert features, so each lookup is read once.
            var  lookupIndexes      = new HashSet<int>();

            for (int index = 0; index < featureCount; index++)
            {
                // Feature records are 6 bytes: a 4-byte tag compared byte by byte, then a 16-bit
                // offset from the start of the feature list.
                int  record = featureListOffset + 2 + index * 6;

                if (gsub[record] != (byte) 'v' || gsub[record + 1] != (byte) 'e' ||
                    gsub[record + 2] != (byte) 'r' || gsub[record + 3] != (byte) 't')
                {
                    continue;
                }

                int  featureOffset = featureListOffset + ReadUInt16(gsub, record + 4);
                int  lookupCount = ReadUInt16(gsub, featureOffset + 2);
                for (int lookup = 0; lookup < lookupCount; lookup++)
                {
                    lookupIndexes.Add(ReadUInt16(gsub, featureOffset + 4 + lookup * 2));
                }
            }

            foreach (int lookupIndex in lookupIndexes.OrderBy(index => index))
            {
                int lookupOffset   = lookupListOffset + ReadUInt16(gsub, lookupListOffset + 2 + lookupIndex * 2);
                int lookupType     = ReadUInt16(gsub, lookupOffset);
                int subtableCount  = ReadUInt16(gsub, lookupOffset + 4);

                for (int subtable = 0; subtable < subtableCount; subtable++)
                {
                    int subtableOffset = lookupOffset + ReadUInt16(gsub, lookupOffset + 6 + subtable * 2);

                    int lookupFormat = lookupType;
                    // Type 7 wraps another subtable: the wrapped lookup type is at offset 2, and a
                    // 32-bit offset at 4, relative to the wrapper, points to the real subtable.
                    if (lookupType == 7)
                    {
                        lookupFormat    = ReadUInt16(gsub, subtableOffset + 2);
                        subtableOffset += (int) ReadUInt32(gsub, subtableOffset + 4);
                    }

                    // Only single substitution is read; other lookup types are skipped.
                    if (lookupFormat == 1)
                    {
                        int  substFormat    = ReadUInt16(gsub, subtableOffset);
                        int  coverageOffset = subtableOffset + ReadUInt16(gsub, subtableOffset + 2);
                        var  coveredGlyphs  = ReadCoverage(gsub, coverageOffset);

                        for (int index = 0; index < coveredGlyphs.Count; index++)
                        {
                            ushort  oldGlyph = coveredGlyphs[index];
                            // Format 1 adds a signed delta to every covered glyph, wrapping modulo
                            // 65536, so glyph 2 with delta -3 gives 65535. Any other format takes
                            // the entry at the glyph's coverage index from the array that starts
                            // at offset 6.
                            ushort  newGlyph = substFormat == 1
                                                   ? (ushort) ((oldGlyph + (short) ReadUInt16(gsub, subtableOffset + 4)) & 0xFFFF)
                                                   : (ushort) ReadUInt16(gsub, subtableOffset + 6 + index * 2);
                            // An earlier lookup wins, so the lowest-indexed lookup decides each
                            // glyph.
                            if (!substitutes.ContainsKey(oldGlyph))
                            {
                                substitutes[oldGlyph] = newGlyph;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // A malformed table keeps the values read so far.
        }

        return substitutes;
    }

    /// <summary>
    /// Lookups are taken in the order the vpal features first name them, and the first value found
    /// for each glyph is kept. As in the substitution reader, an out-of-range read ends parsing
    /// with the values read so far.
    /// </summary>
    private static Dictionary<ushort, short>  ReadVerticalAdvances(byte[]? gpos)
    {
        var advances = new Dictionary<ushort, short>();

        if (gpos == null || gpos.Length < 10)
        {
            return advances;
        }

        try
        {
            int  featureListOffset = ReadUInt16(gpos, 6);
            int  lookupListOffset  = ReadUInt16(gpos, 8);
            var  lookupIndexes     = new List<int>();
            int  featureCount      = ReadUInt16(gpos, featureListOffset);

            for (int index = 0; index < featureCount; index++)
            {
                int  record = featureListOffset + 2 + index * 6;
                if (gpos[record] != (byte) 'v' || gpos[record + 1] != (byte) 'p' ||
                    gpos[record + 2] != (byte) 'a' || gpos[record + 3] != (byte) 'l')
                {
                    continue;
                }

                int  featureOffset = featureListOffset + ReadUInt16(gpos, record + 4);
                int  lookupCount   = ReadUInt16(gpos, featureOffset + 2);
                for (int lookup = 0; lookup < lookupCount; lookup++)
                {
                    int  lookupIndex = ReadUInt16(gpos, featureOffset + 4 + lookup * 2);
                    if (!lookupIndexes.Contains(lookupIndex))
                    {
                        lookupIndexes.Add(lookupIndex);
                    }
                }
            }

            foreach (int lookupIndex in lookupIndexes)
            {
                int  lookupOffset  = lookupListOffset + ReadUInt16(gpos, lookupListOffset + 2 + lookupIndex * 2);
                int  lookupType    = ReadUInt16(gpos, lookupOffset);
                int  subtableCount = ReadUInt16(gpos, lookupOffset + 4);

                for (int subtable = 0; subtable < subtableCount; subtable++)
                {
                    int  subtableOffset = lookupOffset + ReadUInt16(gpos, lookupOffset + 6 + subtable * 2);
                    int  subtableType   = lookupType;

                    // Type 9 is the wrapper form: the real type is at offset 2 and a 32-bit offset
                    // to the real subtable is at 4.
                    if (lookupType == 9)
                    {
                        subtableType    = ReadUInt16(gpos, subtableOffset + 2);
                        subtableOffset += (int) ReadUInt32(gpos, subtableOffset + 4);
                    }

                    if (subtableType != 1)
                    {
                        continue;
                    }

                    int  posFormat      = ReadUInt16(gpos, subtableOffset);
                    int  coverageOffset = subtableOffset + ReadUInt16(gpos, subtableOffset + 2);
                    int  valueFormat    = ReadUInt16(gpos, subtableOffset + 4);

                    // Subtables whose value records lack the field flagged by bit 0x0002 add
                    // nothing.
                    if ((valueFormat & 0x0002) == 0)
                    {
                        continue;
                    }

                    // Each of the eight low flag bits adds one 2-byte field to a value record;
                    // flags 0x0003, for example, give a 4-byte record.
                    int  valueRecordSize = 0;
                    for (int bit = 1; bit <= 0x0080; bit <<= 1)
                    {
                        if ((valueFormat & bit) != 0)
                        {
                            valueRecordSize += 2;
                        }
                    }

                    // Fields appear in flag-bit order, so the bit-0x0002 field comes after the
                    // bit-0x0001 field when that field is present.
                    int  verticalAdvanceOffset = (valueFormat & 0x0001) != 0 ? 2 : 0;
                    var  coveredGlyphs         = ReadCoverage(gpos, coverageOffset);

                    for (int index = 0; index < coveredGlyphs.Count; index++)
                    {
                        // Format 1 shares one value record at offset 6 for all covered glyphs;
                        // otherwise a count sits at 6 and one record per coverage index follows
                        // from 8.
                        int  valueOffset = posFormat == 1 ? subtableOffset + 6
                                                          : subtableOffset + 8 + index * valueRecordSize;
                        // Stops at the first record past the table's end instead of throwing, and
                        // keeps the values already read.
                        if (valueOffset + verticalAdvanceOffset + 1 >= gpos.Length)
                        {
                            break;
                        }

                        short  advance = (short) ReadUInt16(gpos, valueOffset + verticalAdvanceOffset);
                        if (!advances.ContainsKey(coveredGlyphs[index]))
                        {
                            advances[coveredGlyphs[index]] = advance;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // A malformed table keeps the values read so far.
        }

        return advances;
    }

    /// <summary>
    /// Format 1 lists glyphs directly, and format 2 holds 6-byte range records whose inclusive
    /// start and end are expanded in coverage-index order. Any other format yields an empty list.
    /// </summary>
    private static List<ushort>  ReadCoverage(byte[] table, int offset)
    {
        var  glyphs      = new List<ushort>();
        int  format      = ReadUInt16(table, offset);
        int  countValue  = ReadUInt16(table, offset + 2);

        if (format == 1)
        {
            for (int index = 0; index < countValue; index++)
            {
                glyphs.Add((ushort) ReadUInt16(table, offset + 4 + index * 2));
            }
        }
        else if (format == 2)
        {
            // The count checks cap expansion at 65536 entries, so repeated or overlapping ranges
            // cannot grow the list without limit.
            for (int index = 0; index < countValue && glyphs.Count <= ushort.MaxValue; index++)
            {
                int  start    = ReadUInt16(table, offset + 4 + index * 6);
                int  end      = ReadUInt16(table, offset + 6 + index * 6);

                for (int glyph = start; glyph <= end && glyphs.Count <= ushort.MaxValue; glyph++)
                {
                    glyphs.Add((ushort) glyph);
                }
            }
        }

        return glyphs;
    }

    /// <summary>
    /// Reads a big-endian 16-bit value as a non-negative int; callers cast to short where the field
    /// is signed. An offset past the array throws IndexOutOfRangeException.
    /// </summary>
    private static int  ReadUInt16(byte[] bytes, int offset)
    {
        return (bytes[offset] << 8) | bytes[offset + 1];
    }

    private static uint  ReadUInt32(byte[] bytes, int offset)
    {
        return ((uint) bytes[offset] << 24) | ((uint) bytes[offset + 1] << 16) | ((uint) bytes[offset + 2] << 8) | bytes[offset + 3];
    }
}
