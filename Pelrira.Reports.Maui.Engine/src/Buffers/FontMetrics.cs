using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Buffers;

/// <summary>
/// Metrics of the fallback face in 2048 units per em, and the record of typefaces that were
/// substituted for a missing family.
/// </summary>
internal static class FontMetrics
{
    private const float UnitsPerEm = 2048f;

    private static readonly ConditionalWeakTable<SKTypeface, object> Substituted = new();

    private static readonly Lazy<SKTypeface> Fallback = new(() => SKTypeface.Default);

    /// <summary>Trimmed family name with inner runs of white space reduced to one space.</summary>
    internal static string NormalizeFamilyName(string family)
        => string.Join(' ', (family ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>Code points a linked East Asian face supplies: CJK, kana and full-width forms.</summary>
    internal static bool IsLinkCodePoint(int codePoint)
        => codePoint is >= 0x2E80 and <= 0x9FFF or >= 0xAC00 and <= 0xD7AF or >= 0xF900 and <= 0xFAFF or >= 0xFE30 and <= 0xFE4F or >= 0xFF00 and <= 0xFFEF or >= 0x20000 and <= 0x3FFFF;

    /// <summary>Advance of the code point in the fallback face, in 2048ths of an em; -1 when it has no glyph.</summary>
    internal static int GetAdvance(int codePoint, bool bold)
    {
        using var font = new SKFont(Fallback.Value, UnitsPerEm) { Embolden = bold };
        var glyph = font.GetGlyph(codePoint);
        if (glyph == 0)
        {
            return -1;
        }

        return (int)Math.Round(font.GetGlyphWidths([glyph])[0]);
    }

    /// <summary>Advance in whole pixels at sizePx pixels per em; 0 without a glyph.</summary>
    internal static int GetScaledSize(int codePoint, bool bold, double sizePx)
    {
        var advance = GetAdvance(codePoint, bold);
        return advance < 0 ? 0 : (int)Math.Floor(advance * sizePx / UnitsPerEm + 0.5);
    }

    /// <summary>Records that the typeface stands in for a family that was not found.</summary>
    internal static void MarkSubstituted(SKTypeface typeface) => Substituted.AddOrUpdate(typeface, Substituted);

    internal static bool IsSubstituted(SKTypeface typeface) => Substituted.TryGetValue(typeface, out _);
}
