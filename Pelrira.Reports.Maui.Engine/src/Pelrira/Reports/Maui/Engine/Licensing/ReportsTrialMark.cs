/*
 * Produces a red trial text mark while ReportsProductInfo.IsTrial is set. It either draws the mark
 * on a SkiaSharp canvas or returns it as a WordprocessingML paragraph. Both paths take the page
 * size in millimetres, derive pixel geometry through Geometry, and scale to points by 0.75. When
 * the product is not a trial, drawing does nothing and the description is empty.
 */
#nullable enable

using System.Globalization;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Licensing;

/// <summary>Renderer-neutral trial affordance position in bitmap pixels.</summary>
public readonly record struct TrialMarkGeometry(
    double X,
    double Baseline,
    double FontSize);

/// <summary>Produces compiled Trial geometry or renderer-visible Release absence.</summary>
public static class ReportsTrialMark
{
    /// <summary>
    /// XOR key for each index, e.g. index 2 gives 179.
    /// </summary>
    private static int Key(int i)
    {
        return 165 + i * 7;
    }

    private static char Character(int value, int index)
    {
        return (char)(value ^ Key(index));
    }

    /// <summary>
    /// The mark text is rebuilt on every call by XORing each table entry with Key at that entry's
    /// position.
    /// </summary>
    private static string Sequence()
    {
        var bytes = new[] { 246, 237, 254, 234, 141, 141 };
        var chars = new char[bytes.Length];

        for (var index = 0; index < bytes.Length; index++)
            chars[index] = Character(bytes[index], index);
        return new string(chars);
    }

    public static TrialMarkGeometry Geometry(double widthMm, double heightMm)
    {
        if (!double.IsFinite(widthMm) || !double.IsFinite(heightMm) || widthMm <= 0d || heightMm <= 0d)
            throw new ArgumentOutOfRangeException(nameof(widthMm),
                "Trial mark geometry requires finite positive dimensions.");

        // Millimetres become 96-per-inch pixels, and each derived value is capped. For example, 20
        // x 10 mm gives 75.6 x 37.8 px, with margin 3.78, baseline 7.56 and font size 9.45. An A4
        // page hits all three caps: 8, 24 and 18.
        var widthPx = widthMm * 96d / 25.4;
        var heightPx = heightMm * 96d / 25.4;
        var margin = Math.Min(8d, widthPx * .05d);
        var baselineOffset = Math.Min(24d, heightPx * .2d);
        var fontSize = Math.Min(18d, Math.Min(widthPx / 5d, heightPx / 4d));
        return new TrialMarkGeometry(margin, baselineOffset, fontSize);
    }

    internal static void DrawTrialMark(SKCanvas canvas, double widthMm, double heightMm)
    {
        if (!ReportsProductInfo.IsTrial) return;
        var geometry = Geometry(widthMm, heightMm);
        // Restoring to the saved count in finally undoes every canvas state change, even if
        // drawing throws.
        var save = canvas.Save();
        try
        {
            using var typeface = SKTypeface.FromFamilyName(string.Concat("Ari", "al"),
                SKFontStyle.Normal);
            using var font = new SKFont(typeface, (float)(geometry.FontSize * .75d), 1f, 0f);
            using var paint = new SKPaint { Color = SKColors.Red, IsAntialias = true, BlendMode = SKBlendMode.SrcOver };
            canvas.DrawText(Sequence(), (float)(geometry.X * .75d), (float)(geometry.Baseline * .75d),
                SKTextAlign.Left, font, paint);
        }
        finally
        {
            canvas.RestoreToCount(save);
        }
    }

    internal static string DescribeTrialMark(double widthMm, double heightMm)
    {
        if (!ReportsProductInfo.IsTrial) return string.Empty;
        var geometry = Geometry(widthMm, heightMm);
        return string.Concat(
            "<w:p><w:pPr><w:pStyle w:val=\"Paotrial\"/></w:pPr><w:r><w:rPr>",
            "<w:rFonts w:ascii=\"", ToPointsText(geometry.X),
            "pt\" w:hAnsi=\"", ToPointsText(geometry.Baseline),
            "pt\"/><w:color w:val=\"FF0000\"/><w:sz w:val=\"", ToPointsText(geometry.FontSize),
            "\"/></w:rPr><w:t xml:space=\"preserve\">",
            Sequence(), "</w:t></w:r></w:p>");
    }

    internal static string ToPointsText(double points)
    {
        // Converts pixels to points at 72/96 and prints at most three decimals in invariant
        // culture, e.g. 9.45 gives "7.088" and 8 gives "6".
        return (points * .75).ToString("0.###", CultureInfo.InvariantCulture);
    }
}
