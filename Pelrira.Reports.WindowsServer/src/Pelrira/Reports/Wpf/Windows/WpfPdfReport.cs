/*
 * Two static helpers append raw PDF content-stream operators to a PdfGraphics2D, reaching its
 * private stream, document and font tables through reflection. GdiPdfTextLayer writes invisible
 * text for extraction in a shared CID font. It grows that font's Unicode-to-CID, CID-to-GID and
 * width tables one code point at a time and stretches each run to a target advance. GdiPdfFaceText
 * reads the live GDI font's TrueType data and rebuilds it without the dropped tables. It then
 * draws visible glyphs with colour, synthetic styling and under/strike lines. Both resolve the
 * document through DocumentOf and fetch the stream through Stream before writing, and both return
 * false so the caller can draw instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using App.Pdf;
using App.Pdf.Core;

namespace Pelrira.Reports.Wpf.Windows
{
    /// <summary>
    /// Narrow accessors for the PDF writer's internals. Reflection is intentional: the writer exposes its stream
    /// and its embedded-font bookkeeping only through internal members. Text written here is invisible and
    /// serves extraction only.
    /// </summary>
    internal static class GdiPdfTextLayer
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Each reflected member may be null if the writer lacks it; every use below either checks
        /// for null or uses ?. so a missing member makes the method decline rather than throw.
        /// </summary>
        private static readonly FieldInfo StreamField = typeof(PdfGraphics2D).GetField("stream_", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo DocumentField = typeof(PdfGraphics2D).GetField("document_", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo EndTextMethod = typeof(PdfGraphics2D).GetMethod("ChangeOperatorState", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo SelectFontMethod = typeof(PdfGraphics2D).GetMethod("GetPdfFont",
            BindingFlags.Instance | BindingFlags.NonPublic, null, [typeof(Font), typeof(string)], null);
        private static readonly FieldInfo UnicodeToCidField = typeof(EmbeddedCidFont).GetField("unicodeToCid_", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo CidToUnicodeField = typeof(EmbeddedCidFont).GetField("cidToUnicode_", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo CidToGidField = typeof(EmbeddedCidFont).GetField("cidToGid_", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo CidWidthsField = typeof(EmbeddedCidFont).GetField("cidWidths_", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo CidToGidStreamField = typeof(EmbeddedCidFont).GetField("cidToGidStream_", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// One Carrier per PdfDocument, created lazily; the weak table lets the entry disappear
        /// with its document.
        /// </summary>
        private static readonly ConditionalWeakTable<PdfDocument, Carrier> Carriers = new();
        /// <summary>Ask the writer itself whether it can encode the text; if SelectFont rejects it, this backend owns it.</summary>
        internal static bool CanUseWriterFont(PdfGraphics2D contents, Font font, string text)
        {
            // Without the reflected method the writer cannot be asked, so the text is assumed
            // encodable.
            if (SelectFontMethod is null)
            {
                return true;
            }
            try
            {
                // The result is discarded; only whether the call throws matters. An
                // ArgumentException raised inside arrives wrapped in TargetInvocationException,
                // and any other exception propagates to the caller.
                SelectFontMethod.Invoke(contents, [font, text]);
                return true;
            }
            catch (TargetInvocationException exception) when (exception.InnerException is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the stream field cannot be read, so callers fall back instead of
        /// writing.
        /// </summary>
        internal static PdfStream? Stream(PdfGraphics2D contents)
        {
            if (StreamField?.GetValue(contents) is not PdfStream stream)
            {
                return null;
            }
            // Runs the writer's parameterless state method before handing out the stream, so raw
            // operators appended next follow whatever the writer has already emitted.
            EndTextMethod?.Invoke(contents, null);
            return stream;
        }

        internal static PdfDocument? DocumentOf(PdfGraphics2D contents) => DocumentField?.GetValue(contents) as PdfDocument;
        internal static bool Write(
            PdfGraphics2D contents,
            IReadOnlyList<Piece> pieces,
            float sizePoints,
            bool vertical)
        {
            // An empty run or a non-positive size produces no output and reports failure.
            if (pieces.Count == 0 || sizePoints <= 0)
            {
                return false;
            }
            // All of stream, document, carrier and carrier font must resolve; if any one is
            // missing nothing is written.
            if (StreamField?.GetValue(contents) is not PdfStream stream ||
                DocumentField?.GetValue(contents) is not PdfDocument document ||
                CarrierFont(document) is not { } carrier ||
                carrier.Font is not { } font)
            {
                return false;
            }

            // Encode the writer's own advance rather than trusting the source font's measurement: the two
            // lay out independently, and each segment should end where the source said it ends.
            var encoded = new List<(Piece Piece, string Hex, int Units)>();
            // Every piece is fully encoded before the first operator is written, so a character
            // without a CID returns false with the stream untouched.
            foreach (var piece in pieces)
            {
                var hex = new StringBuilder();
                var units = 0;
                for (var index = 0; index < piece.Text.Length; index++)
                {
                    // A valid surrogate pair is joined into one scalar and the index skips its low
                    // half; unpaired surrogates and control characters are dropped silently.
                    int scalar = piece.Text[index];
                    if (char.IsHighSurrogate(piece.Text[index]) &&
                        index + 1 < piece.Text.Length && char.IsLowSurrogate(piece.Text[index + 1]))
                    {
                        scalar = char.ConvertToUtf32(piece.Text[index], piece.Text[++index]);
                    }
                    else if (char.IsSurrogate(piece.Text[index]) || char.IsControl(piece.Text[index]))
                    {
                        continue;
                    }

                    var cid = Cid(carrier, font, scalar);
                    if (cid < 0)
                    {
                        return false;
                    }
                    // Each CID becomes four lowercase hex digits, e.g. CID 5 gives "0005", which
                    // matches the 0xffff ceiling in Cid.
                    hex.Append(cid.ToString("x4", CultureInfo.InvariantCulture));
                    // Sums widths in 1000-unit glyph space; Cid has already recorded the width of
                    // every CID it returns here.
                    units += carrier.Widths[cid];
                }
                // Pieces that were all controls or stray surrogates leave no hex and are omitted.
                if (hex.Length > 0)
                {
                    encoded.Add((piece, hex.ToString(), units));
                }
            }
            if (encoded.Count == 0)
            {
                return false;
            }

            EndTextMethod?.Invoke(contents, null);
            contents.Resources.ReferenceString();
            contents.Resources.AddFont(font);
            // The q/Q pair keeps the text state and matrices from leaking into later drawing.
            stream.WriteLine("q");
            stream.WriteLine("BT");
            // Render mode 3 places glyphs without painting them, so they are found by extraction
            // but never seen.
            stream.WriteLine("3 Tr");
            stream.WriteLine(font.Name + " " + F(sizePoints) + " Tf");
            foreach (var (piece, hex, units) in encoded)
            {
                // Natural width in points is units × size / 1000. For 1000 units at 10 pt that is
                // 10 pt, and a 12 pt target advance gives 100 × 12 / 10 = 120 Tz horizontal
                // scaling.
                var natural = units * sizePoints / 1000f;
                var scale = piece.Advance > 0 && natural > 0 ? 100 * piece.Advance / natural : 100;
                stream.WriteLine(F(scale) + " Tz");
                // Horizontal text uses a matrix with negated y scale; vertical text uses the
                // matrix with swapped axes.
                stream.WriteLine((vertical ? "0 1 1 0 " : "1 0 0 -1 ") + F(piece.X) + " " + F(piece.Y) + " Tm");
                stream.WriteLine("<" + hex + "> Tj");
            }
            stream.WriteLine("ET");
            stream.WriteLine("Q");
            return true;
        }
        private static Carrier? CarrierFont(PdfDocument document)
        {
            // A carrier whose font loaded earlier is reused; otherwise the load below is attempted
            // again on each call.
            var carrier = Carriers.GetValue(document, _ => new Carrier());
            if (carrier.Font is not null)
            {
                return carrier;
            }
            if (UnicodeToCidField is null || CidToUnicodeField is null || CidToGidField is null ||
                CidWidthsField is null || CidToGidStreamField is null)
            {
                return null;
            }

            // The two named families are tried in order; if neither yields a font, no invisible
            // text can be written for this document.
            var type = EmbeddedCidFont.MeasureText("IPAexGothic") ?? EmbeddedCidFont.MeasureText("Noto Sans JP");
            if (type is null)
            {
                return null;
            }
            // Registered once per document, before the first Cid call edits its tables.
            type.RegisterObjects(document);
            carrier.Font = type;

            // Metrics of an unmapped code point cannot be measured, but one cell of CJK space leaves the rest
            // of a line correctly positioned and is closer than deriving an invented size from source advances.
            var borrowed = type.Parser.GetGlyphId(0x3000);
            carrier.BorrowedGlyph = borrowed > 0 ? borrowed : Math.Max(0, type.Parser.GetGlyphId(' '));
            return carrier;
        }
        /// <summary>
        /// Returns the CID for a scalar, creating one when needed, or -1 when the font's internal
        /// tables are unreachable or the CID space is full.
        /// </summary>
        private static int Cid(Carrier carrier, EmbeddedCidFont font, int scalar)
        {
            if (UnicodeToCidField.GetValue(font) is not Hashtable unicodeToCid ||
                CidToUnicodeField.GetValue(font) is not Hashtable cidToUnicode ||
                CidToGidField.GetValue(font) is not ArrayList cidToGid ||
                CidWidthsField.GetValue(font) is not PdfArray widths ||
                CidToGidStreamField.GetValue(font) is not CompressedStream cidToGidStream)
            {
                return -1;
            }
            // A scalar already mapped reuses its CID, so repeated characters add nothing to the
            // font.
            if (unicodeToCid[scalar] is int existing)
            {
                return existing;
            }
            // New CIDs are assigned in sequence as the current length of the CID-to-GID list, so
            // the list index equals the CID.
            var cid = cidToGid.Count;
            if (cid > 0xffff)
            {
                return -1;
            }
            var glyph = font.Parser.GetGlyphId(scalar);
            // Scalars the font has no glyph for are drawn with the borrowed glyph but still get
            // their own CID, so extraction keeps the real character.
            if (glyph <= 0)
            {
                glyph = carrier.BorrowedGlyph;
            }
            var advance = font.Parser.GetGlyphWidth1000(glyph);
            if (advance <= 0)
            {
                // A missing or zero glyph width falls back to one full em of 1000 units.
                advance = 1000;
            }
            var category = CharUnicodeInfo.GetUnicodeCategory(char.ConvertFromUtf32(scalar), 0);
            // Combining and enclosing marks, format characters, the skin-tone modifiers
            // U+1F3FB–U+1F3FF and both variation-selector blocks get zero advance so they do not
            // push later text.
            var zeroWidth = category is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark
                or UnicodeCategory.EnclosingMark or UnicodeCategory.Format ||
                scalar is >= 0x1f3fb and <= 0x1f3ff or >= 0xfe00 and <= 0xfe0f or >= 0xe0100 and <= 0xe01ef;
            if (zeroWidth)
            {
                advance = 0;
            }
            // The forward and reverse maps, the GID list and the width array all gain the same CID
            // together; the width array takes a "cid [advance]" pair.
            unicodeToCid[scalar] = cid;
            cidToUnicode[cid] = scalar;
            cidToGid.Add(glyph);
            widths.Add(cid);
            var width = new PdfArray();
            width.Add(advance);
            widths.Add(width);
            carrier.Widths[cid] = advance;
            // The whole CID-to-GID stream is rebuilt from the list on each new CID, two big-endian
            // bytes per entry, e.g. glyph 0x1234 becomes 0x12, 0x34.
            var map = new byte[cidToGid.Count * 2];
            for (var index = 0; index < cidToGid.Count; index++)
            {
                var glyphId = (int)cidToGid[index]!;
                map[index * 2] = (byte)(glyphId >> 8);
                map[index * 2 + 1] = (byte)glyphId;
            }
            cidToGidStream.SetData(map);
            return cid;
        }

        /// <summary>
        /// Invariant culture with at most four decimals and no trailing zeros: 3 gives "3",
        /// 0.123456 gives "0.1235".
        /// </summary>
        private static string F(float value) =>
            value.ToString("0.####", CultureInfo.InvariantCulture);

        /// <summary>
        /// Per-document state for the invisible layer: the loaded font, the fallback glyph and the
        /// width recorded for each CID created here.
        /// </summary>
        private sealed class Carrier
        {
            internal EmbeddedCidFont? Font;
            internal int BorrowedGlyph;
            internal readonly Dictionary<int, int> Widths = new();
        }

        /// <summary>
        /// One text run to place: position and target advance are in the same units passed to the
        /// Tm and Tz operators.
        /// </summary>
        internal readonly struct Piece
        {
            internal Piece(string text, float x, float y, float advance) =>
                (Text, X, Y, Advance) = (text, x, y, advance);
            internal string Text { get; }
            internal float X { get; }
            internal float Y { get; }
            internal float Advance { get; }
        }
    }

    /// <summary>
    /// Draws text in a face the PDF consumer can actually rasterise, by handing the writer a complete but
    /// minimal TrueType table set built from the live GDI font. A face this backend cannot embed – one without
    /// TrueType outlines, or one whose licence restricts embedding – is left to the caller.
    /// </summary>
    internal static partial class GdiPdfFaceText
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Private constructor that wraps a TrueTypeFont as an EmbeddedCidFont; TryDraw declines
        /// when it is absent.
        /// </summary>
        private static readonly ConstructorInfo? EmbeddedFontConstructor = typeof(EmbeddedCidFont)
            .GetConstructor(Private, null, [typeof(TrueTypeFont)], null);

        /// <summary>
        /// Per-document cache of faces keyed by string, released together with the document.
        /// </summary>
        private static readonly ConditionalWeakTable<PdfDocument, Dictionary<string, Face>> Faces = new();
        /// <summary>
        /// Tables with these tags are skipped when the face is rebuilt, which shrinks the embedded
        /// font.
        /// </summary>
        private static readonly string[] DroppedTables =
        [
            // Bitmap strikes, signatures and OpenType layout are not used by this engine.
            "EBDT", "EBLC", "EBSC", "DSIG", "GSUB", "GPOS", "GDEF", "BASE", "JSTF", "MATH", "morx", "kerx", "feat",
            // Vertical metrics are for a vertical layout the caller does not perform.
            "vhea", "vmtx", "VORG",
            // Variable-font and grid/colour metrics are interpretation, not glyph outlines.
            "fvar", "gvar", "avar", "cvar", "HVAR", "VVAR", "MVAR", "STAT",
            "hdmx", "LTSH", "VDMX", "PCLT", "meta", "COLR", "CPAL", "SVG ",
            // Each character is positioned on its own, so kerning is not needed.
            "kern"
        ];

        /// <summary>
        /// The four listed family names, in full-width and ASCII spellings, are left to the
        /// writer's own face, and TryDraw declines them.
        /// </summary>
        internal static bool UsesWriterFace(FontFamily family)
        {
            var name = family.Name;
            return name is "ＭＳ ゴシック" or "ＭＳ 明朝" or "MS Gothic" or "MS Mincho";
        }

        /// <summary>
        /// Draws the characters in the source face and returns true, or returns false having
        /// written nothing. It declines on an empty list, a writer-handled family, a non-solid
        /// brush, an unavailable face, a character the face cannot cover, or an encoding failure.
        /// </summary>
        internal static bool TryDraw(
            PdfGraphics2D contents,
            Font sourceFont,
            Brush brush,
            IReadOnlyList<(string Text, RectangleF Layout)> characters,
            float ascentPoints,
            float pointPerPixel,
            float sizePoints)
        {
            static string F(float value) =>
                value.ToString("0.####", CultureInfo.InvariantCulture);

            if (characters.Count == 0 || UsesWriterFace(sourceFont.FontFamily) ||
                brush is not SolidBrush solid || EmbeddedFontConstructor is null)
            {
                return false;
            }
            if (GdiPdfTextLayer.DocumentOf(contents) is not { } document ||
                FaceFor(document, sourceFont) is not { } face)
            {
                return false;
            }

            var segments = new List<(string Text, float X, float Baseline, float Advance, bool Space)>();
            try
            {
                for (var index = 0; index < characters.Count; index++)
                {
                    var (text, layout) = characters[index];
                    // Control characters are stripped; a character that is only controls is
                    // skipped rather than failing the draw.
                    var value = new string(text.Where(c => !char.IsControl(c)).ToArray());
                    if (value.Length == 0)
                    {
                        continue;
                    }
                    // One uncovered character aborts the whole call, so a string is never drawn
                    // half in this face.
                    if (!Covers(face.Font, value))
                    {
                        return false;
                    }
                    // The box is the extent GDI reported when measuring the next character. When the next
                    // character starts on another line, the difference is a span break rather than an advance, so
                    // falling back to the glyph width is the safe reading.
                    var advance = index + 1 < characters.Count && Math.Abs(characters[index + 1].Layout.Y - layout.Y) < 1 &&
                        characters[index + 1].Layout.X > layout.X
                        ? characters[index + 1].Layout.X - layout.X
                        : layout.Width;
                    // Pixels are converted to points, and the baseline is the layout top plus the
                    // ascent. A piece made only of whitespace is flagged so no line is drawn under
                    // it.
                    segments.Add((face.Font.EncodeText(value),
                        layout.X * pointPerPixel,
                        layout.Y * pointPerPixel + ascentPoints,
                        advance * pointPerPixel,
                        value.All(char.IsWhiteSpace)));
                }
            }
            // Text the face cannot encode leaves the drawing to the caller.
            catch (ArgumentException)
            {
                return false;
            }
            // Stream is fetched only after encoding succeeds; a null stream still leaves the
            // drawing to the caller.
            if (segments.Count == 0 || GdiPdfTextLayer.Stream(contents) is not { } stream)
            {
                return false;
            }
            var color = solid.Color;
            // Channels are scaled to 0–1, e.g. 255 gives "1" and 128 gives "0.502".
            var fill = F(color.R / 255f) + " " + F(color.G / 255f) + " " + F(color.B / 255f);
            contents.Resources.ReferenceString();
            contents.Resources.AddFont(face.Font);
            stream.WriteLine("q");
            stream.WriteLine(fill + " rg");
            // Synthetic bold strokes the glyph outlines in the fill colour too, with width 3% of
            // the size but at least 0.1, e.g. 0.3 at 10 pt.
            if (face.SyntheticBold)
            {
                stream.WriteLine(fill + " RG");
                stream.WriteLine(F(Math.Max(0.1f, sizePoints * 0.03f)) + " w");
            }
            stream.WriteLine("BT");
            // Mode 2 fills and strokes for synthetic bold; mode 0 fills only.
            stream.WriteLine(face.SyntheticBold ? "2 Tr" : "0 Tr");
            stream.WriteLine(face.Font.Name + " " + F(sizePoints) + " Tf");
            foreach (var segment in segments)
            {
                // Each segment gets its own matrix at its own position, so advances come from
                // GDI's layout, not the font; synthetic italic adds a fixed horizontal shear.
                stream.WriteLine("1 0 " + (face.SyntheticItalic ? "0.212557" : "0") + " -1 " +
                    F(segment.X) + " " + F(segment.Baseline) + " Tm");
                stream.WriteLine("<" + segment.Text + "> Tj");
            }
            stream.WriteLine("ET");
            if (sourceFont.Underline || sourceFont.Strikeout)
            {
                // Lines are solid, in the fill colour, size/16 thick with a 0.2 floor, e.g. 0.625
                // at 10 pt.
                stream.WriteLine("[] 0 d " + F(Math.Max(0.2f, sizePoints / 16)) + " w " + fill + " RG");
                foreach (var line in segments.Where(segment => !segment.Space))
                {
                    if (sourceFont.Underline)
                    {
                        // Underline sits 0.12 em below the baseline and strikeout 0.30 em above it
                        // in these top-down coordinates, e.g. +1.2 and −3.0 at 10 pt, each
                        // spanning the segment's advance.
                        stream.WriteLine(F(line.X) + " " + F(line.Baseline + sizePoints * 0.12f) + " m " +
                            F(line.X + line.Advance) + " " + F(line.Baseline + sizePoints * 0.12f) + " l S");
                    }
                    if (sourceFont.Strikeout)
                    {
                        stream.WriteLine(F(line.X) + " " + F(line.Baseline - sizePoints * 0.30f) + " m " +
                            F(line.X + line.Advance) + " " + F(line.Baseline - sizePoints * 0.30f) + " l S");
                    }
                }
            }
            stream.WriteLine("Q");
            return true;
        }

        /// <summary>
        /// True only when every scalar has a real glyph. An unpaired surrogate fails, and a valid
        /// pair is checked as one supplementary code point.
        /// </summary>
        private static bool Covers(EmbeddedCidFont font, string value)
        {
            for (var index = 0; index < value.Length; index++)
            {
                int scalar = value[index];
                if (char.IsHighSurrogate(value[index]) && index + 1 < value.Length && char.IsLowSurrogate(value[index + 1]))
                {
                    scalar = char.ConvertToUtf32(value[index], value[++index]);
                }
                else if (char.IsSurrogate(value[index]))
                {
                    return false;
                }
                if (font.Parser.GetGlyphId(scalar) <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the GDI font's TrueType file without the dropped tables and reports its weight
        /// and italic flag. It returns null for a bad header, a missing required table, a short
        /// OS/2 table or restricted embedding.
        /// </summary>
        private static byte[]? LoadFace(Font sourceFont, out int weight, out bool italic)
        {
            weight = 400;
            italic = false;

            // A 100-pixel font with only the bold and italic bits is enough; underline and
            // strikeout do not change the font data read here.
            using var regular = new Font(sourceFont.FontFamily, 100, sourceFont.Style & (FontStyle.Bold | FontStyle.Italic), GraphicsUnit.Pixel);
            var handle = regular.ToHfont();
            var dc = NativeMethods.CreateCompatibleDC(IntPtr.Zero);
            try
            {
                if (dc == IntPtr.Zero)
                {
                    return null;
                }
                var old = NativeMethods.SelectObject(dc, handle);
                try
                {
                    // Table 0 asks GDI for the font file itself; its first 12 bytes hold the table
                    // count at offset 4.
                    var header = Read(dc, 0, 12);
                    if (header is null)
                    {
                        return null;
                    }
                    var count = U16(header, 4);
                    // A count of zero or above 200 is treated as malformed.
                    if (count <= 0 || count > 200)
                    {
                        return null;
                    }
                    // Each directory record is 16 bytes: tag, checksum, offset, length.
                    var directory = Read(dc, 0, 12 + 16 * count);
                    if (directory is null)
                    {
                        return null;
                    }

                    var tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
                    for (var index = 0; index < count; index++)
                    {
                        var record = 12 + 16 * index;
                        var tag = System.Text.Encoding.ASCII.GetString(directory, record, 4);
                        if (DroppedTables.Contains(tag))
                        {
                            continue;
                        }
                        var length = (int)U32(directory, record + 12);
                        if (length < 0)
                        {
                            return null;
                        }
                        var offset = directory[record] | (uint)directory[record + 1] << 8 |
                            (uint)directory[record + 2] << 16 | (uint)directory[record + 3] << 24;
                        // A table that cannot be read in full throws with its tag instead of
                        // returning null.
                        tables[tag] = length == 0 ? [] : Read(dc, offset, length) ?? throw new InvalidDataException(tag);
                    }
                    // Without any of these nine tables, including glyf and loca for TrueType
                    // outlines, the face is not embedded.
                    foreach (var required in new[] { "head", "hhea", "hmtx", "maxp", "cmap", "loca", "glyf", "name", "OS/2" })
                    {
                        if (!tables.ContainsKey(required))
                        {
                            return null;
                        }
                    }
                    var os2 = tables["OS/2"];
                    if (os2.Length < 64)
                    {
                        return null;
                    }
                    // fsType sits at offset 8 of OS/2.
                    var selection = U16(os2, 8);
                    // Faces whose embedding permissions are restricted or bitmap-only are not embedded.
                    if ((selection & 15) == 2 || (selection & 0x200) != 0)
                    {
                        return null;
                    }
                    // usWeightClass is at offset 4. Italic comes from fsSelection bit 0 at offset
                    // 62 or from the macStyle italic bit at head offset 44.
                    weight = U16(os2, 4);
                    italic = (U16(os2, 62) & 1) != 0 ||
                        tables["head"].Length >= 46 && (U16(tables["head"], 44) & 2) != 0;
                    return Assemble(tables);
                }
                finally
                {
                    // The previous object is selected back before the DC is deleted, and the HFONT
                    // from ToHfont is always released.
                    NativeMethods.SelectObject(dc, old);
                }
            }
            finally
            {
                if (dc != IntPtr.Zero)
                {
                    NativeMethods.DeleteDC(dc);
                }
                NativeMethods.DeleteObject(handle);
            }
        }

        /// <summary>
        /// Returns null on the GDI error value or when fewer bytes than requested came back.
        /// </summary>
        private static byte[]? Read(IntPtr dc, uint table, int length)
        {
            var bytes = new byte[length];
            var read = NativeMethods.GetFontData(dc, table, 0, bytes, (uint)length);
            return read != uint.MaxValue && read >= (uint)length ? bytes : null;
        }

        /// <summary>
        /// Writes a TrueType file whose directory follows the dictionary's ordinal tag order, with
        /// each table padded to four bytes, e.g. 13 bytes take 16.
        /// </summary>
        private static byte[] Assemble(SortedDictionary<string, byte[]> tables)
        {
            var dataStart = 12 + tables.Count * 16;
            var font = new byte[dataStart + tables.Values.Sum(table => (table.Length + 3) & ~3)];
            W32(font, 0, 0x00010000);
            W16(font, 4, tables.Count);
            var searchRange = 1;
            var entrySelector = 0;
            // searchRange is the largest power of two not above the count. For 11 tables that is
            // 8, so entrySelector is 3 and the header stores 128 and 176 − 128 = 48.
            while (searchRange * 2 <= tables.Count)
            {
                searchRange *= 2;
                entrySelector++;
            }
            W16(font, 6, searchRange * 16);
            W16(font, 8, entrySelector);
            W16(font, 10, tables.Count * 16 - searchRange * 16);

            var record = 12;
            var offset = dataStart;
            var headOffset = 0;
            foreach (var (tag, table) in tables)
            {
                var data = table;
                if (tag == "head")
                {
                    // checkSumAdjustment is recomputed once the whole file is laid out.
                    data = (byte[])data.Clone();
                    if (data.Length >= 12)
                    {
                        W32(data, 8, 0);
                    }
                }
                Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(tag), 0, font, record, 4);
                W32(font, record + 4, Checksum(data));
                W32(font, record + 8, (uint)offset);
                W32(font, record + 12, (uint)data.Length);
                Buffer.BlockCopy(data, 0, font, offset, data.Length);
                if (tag == "head")
                {
                    headOffset = offset;
                }
                offset += (data.Length + 3) & ~3;
                record += 16;
            }
            // Once every table is in place, the head adjustment is set so that the checksum of the
            // whole file equals the fixed value the format requires.
            if (headOffset > 0)
            {
                W32(font, headOffset + 8, 0xB1B0AFBA - Checksum(font));
            }
            return font;
        }

        /// <summary>
        /// A face ready to draw, with flags telling TryDraw to fake bold or italic.
        /// </summary>
        private sealed class Face
        {
            internal Face(EmbeddedCidFont font, bool syntheticBold, bool syntheticItalic)
            {
                Font = font;
                SyntheticBold = syntheticBold;
                SyntheticItalic = syntheticItalic;
            }

            internal EmbeddedCidFont Font { get; }
            internal bool SyntheticBold { get; }
            internal bool SyntheticItalic { get; }
        }

        private static class NativeMethods
        {
            [DllImport("gdi32.dll")] internal static extern uint GetFontData(IntPtr hdc, uint table, uint offset, byte[] buffer, uint length);
            [DllImport("gdi32.dll")] internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);
            [DllImport("gdi32.dll")] internal static extern bool DeleteDC(IntPtr hdc);
            [DllImport("gdi32.dll")] internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr gdiObject);
            [DllImport("gdi32.dll")] internal static extern bool DeleteObject(IntPtr gdiObject);
        }

        /// <summary>
        /// Big-endian readers and writers, as TrueType stores its integers.
        /// </summary>
        private static int U16(byte[] b, int i) => b[i] << 8 | b[i + 1];
        private static uint U32(byte[] b, int i) => (uint)b[i] << 24 | (uint)b[i + 1] << 16 | (uint)b[i + 2] << 8 | b[i + 3];
        private static void W16(byte[] b, int i, int n) { b[i] = (byte)(n >> 8); b[i + 1] = (byte)n; }
        private static void W32(byte[] b, int i, uint n) { b[i] = (byte)(n >> 24); b[i + 1] = (byte)(n >> 16); b[i + 2] = (byte)(n >> 8); b[i + 3] = (byte)n; }

        /// <summary>
        /// Sums big-endian 32-bit words with wrap-around, zero-padding a final partial word, e.g.
        /// bytes 00 01 02 give 0x00010200.
        /// </summary>
        private static uint Checksum(byte[] bytes)
        {
            uint sum = 0;
            for (var i = 0; i < bytes.Length; i += 4)
            {
                for (var j = 0; j < 4 && i + j < bytes.Length; j++)
                {
                    sum += (uint)bytes[i + j] << (24 - j * 8);
                }
            }
            return sum;
        }
    }
}
