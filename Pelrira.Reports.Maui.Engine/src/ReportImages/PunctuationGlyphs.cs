/*
 * Supplies substitute outlines and metrics for U+2028 and U+2029 in text measured and drawn with
 * SkiaSharp. Per-font predicates decide whether such a character is skipped with zero width, drawn
 * as a box, drawn in a remapped alternative design, or left to the font. Width, bounds and path
 * all route through these same checks, so they agree. Outlines are parsed once from string tables
 * in 2048-unit space with Y up, then scaled and flipped onto the canvas baseline.
 */
using System;
using System.Linq;
using App.Text;
using Buffers;

namespace ReportImages;

/// <summary>
/// 行区切り (U+2028) / 段落区切り (U+2029) の代替記号ジオメトリ。
/// 座標は設計単位 (2048)、Y は上が正。
/// </summary>
internal static class PunctuationGlyphs
{
	internal const int LineSeparator = 0x2028, ParagraphSeparator = 0x2029;

	internal static bool IsSeparatorChar(int ch) => ch is LineSeparator or ParagraphSeparator;

	/// <summary>
	/// True when the font supplies its own advance for the character, or when its English name
	/// matches either of two table entries; a null font yields false.
	/// </summary>
	internal static bool IsMeiryoFallback(FontMetrics2 font, int ch) => font?.HasAdvance(ch) == true
		|| font?.English is { } e && (e == StringTable.eW() || e == StringTable.ew());

	internal static bool IsIgnorable(FontMetrics2 font, int ch) =>
		ch is 0x000B or 0x000D or 0x0085 || ch == ParagraphSeparator && !IsMeiryoFallback(font, ch);

	internal static bool IsLineSeparatorGlyph(FontMetrics2 font, int ch) => ch == LineSeparator && !IsMeiryoFallback(font, ch);

	/// <summary>固有ジオメトリに適用する縦方向の線形因子 (1.0〜1.1)。</summary>
	internal static double GetVerticalScale(FontMetrics2 font) =>
		font is { } ? Math.Min(1.1, Math.Max(1.0, (font.AscentEm + font.DescentEm) * 2048.0 / 2318.0)) : 1.0;

	internal static double ComputeVerticalScale(double ascent, double descent) =>
		Math.Min(1.1, Math.Max(1.0, (ascent + descent) * 2048.0 / 2318.0));

	internal static double? GetAdvanceWidth(FontMetrics2 font, int ch, bool ja)
	{
		if (IsIgnorable(font, ch))
			return 0;
		// A null result means no override applies to this character.
		if (!IsSeparatorChar(ch)) return null;
		// The box design takes 2109 design units, stretched by the same vertical factor as its
		// outline.
		if (IsLineSeparatorGlyph(font, ch)) return 2109.0 * GetVerticalScale(font);
		var n = font.GetAdvance(ch, ja, false);
		// Widens the font's own advance by roughly 3 percent; for n = 1000 the extra is (3000 +
		// 50) / 100.
		return n + (n * 3 + 50) / 100;
	}

	private enum GlyphDesign
	{
		None = 0,
		Box = 1,
		Meiryo = 2
	}

	private static GlyphDesign GetDesign(FontMetrics2 font, int ch)
	{
		// Checks run in order: skipped or non-separator characters get nothing, and a line
		// separator the font lacks gets the box. Otherwise two font names select the remapped
		// design, six select nothing, and any other name gets the box.
		return IsIgnorable(font, ch) || !IsSeparatorChar(ch) ? GlyphDesign.None
			: IsLineSeparatorGlyph(font, ch) ? GlyphDesign.Box
			: font.English switch
			{
				var e when e == StringTable.eW() || e == StringTable.ew() => GlyphDesign.Meiryo,
				var e when e == StringTable.eX() || e == StringTable.ex()
					|| e == StringTable.eY() || e == StringTable.ey()
					|| e == StringTable.eZ() || e == StringTable.ez() => GlyphDesign.None,
				_ => GlyphDesign.Box
			};
	}

	internal static bool HasGlyph(FontMetrics2 font, int ch) => GetDesign(font, ch) != GlyphDesign.None;

	/// <summary>ポリゴン座標列 (';' でポリゴン、' ' で頂点、',' で X/Y を区切る)。</summary>
	private static readonly Lazy<SkiaSharp.SKPoint[][]> PolygonsL = new(() => ParsePolygons(StringTable.Uz()));

	private static readonly Lazy<SkiaSharp.SKPoint[][]> PolygonsP = new(() => ParsePolygons(StringTable.uA()));

	/// <summary>
	/// The parse runs once per Lazy on first use. The invariant culture keeps '.' as the decimal
	/// point, and a malformed entry throws from float.Parse.
	/// </summary>
	private static SkiaSharp.SKPoint[][] ParsePolygons(string shape) =>
		shape.Split(';').Select(polygon => polygon.Split(' ').Select(point =>
		{
			var n = point.Split(',');
			return new SkiaSharp.SKPoint(
				float.Parse(n[0], System.Globalization.CultureInfo.InvariantCulture),
				float.Parse(n[1], System.Globalization.CultureInfo.InvariantCulture));
		}).ToArray()).ToArray();

	/// <summary>固有ジオメトリの設計単位での範囲。対象外の文字では null。</summary>
	internal static (double X1, double Y1, double X2, double Y2)? GetGlyphBounds(FontMetrics2 font, int ch)
	{
		var id = GetDesign(font, ch);
		if (id == GlyphDesign.None) return null;
		var s = IsLineSeparatorGlyph(font, ch) ? GetVerticalScale(font) : 1.0;
		// The second rectangle is the first one remapped: x 0→80 and 2048→1967; y −288→−480 and
		// 1760→1897.
		var (x1, y1, x2, y2) = id == GlyphDesign.Meiryo ? (80.0, -480.0, 1967.0, 1897.0) : (0.0, -288.0, 2048.0, 1760.0);
		return (x1 * s, y1 * s, x2 * s, y2 * s);
	}

	/// <summary>本文座標で x = <i>x</i> + 設計*scale、y = baseline − 設計*scale (上が正)。
	/// 対象外の文字では null。</summary>
	internal static SkiaSharp.SKPath? CreateGlyphPath(FontMetrics2 font, int ch, float x, float baseline, float scale)
	{
		var id = GetDesign(font, ch);
		if (id == GlyphDesign.None) return null;
		// Maps 2048 design units to scale output units, so with scale 12 a full em spans 12. Only
		// the line-separator box also takes the vertical factor.
		var s = (float)(scale / 2048.0 * (IsLineSeparatorGlyph(font, ch) ? GetVerticalScale(font) : 1.0));
		// Winding fill makes overlapping polygons fill as a union.
		var path = new SkiaSharp.SKPath { FillType = SkiaSharp.SKPathFillType.Winding };
		// The polygon set follows the character, not the design, so both designs reuse the same
		// outlines.
		foreach (var poly in ch is LineSeparator ? PolygonsL.Value : PolygonsP.Value)
		{
			var pts = poly.Select(p =>
			{
				var dx = (double)p.X;
				var dy = (double)p.Y;
				if (id == GlyphDesign.Meiryo)
				{
					// Squeezes the box outline into the remapped bounds given in GetGlyphBounds.
					dx = 80.0 + dx * 1887.0 / 2048.0;
					dy = -480.0 + (dy + 288.0) * 2377.0 / 2048.0;
				}
				// Y is subtracted because design Y points up while canvas Y points down.
				return new SkiaSharp.SKPoint(x + (float)dx * s, baseline - (float)dy * s);
			}).ToArray();
			path.AddPoly(pts, true);
		}
		return path;
	}

	/// <summary>固有ジオメトリを塗りつぶしで描く。</summary>
	internal static void DrawGlyph(SkiaSharp.SKCanvas canvas, FontMetrics2 font, int ch, float x, float baseline, float scale, SkiaSharp.SKPaint paint)
	{
		using var path = CreateGlyphPath(font, ch, x, baseline, scale);
		if (path is null) return;
		// Clones the paint so forcing Fill leaves the caller's paint unchanged.
		using var p = paint.Clone();
		p.Style = SkiaSharp.SKPaintStyle.Fill;
		canvas.DrawPath(path, p);
	}

}
