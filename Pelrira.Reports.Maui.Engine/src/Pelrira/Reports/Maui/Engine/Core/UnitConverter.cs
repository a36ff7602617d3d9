/*
 * Converts between millimetres, points and pixels, using 72 points and 25.4 mm per inch and a
 * caller-supplied dpi that must be positive and finite. RoundPixel and MmToPixelCount produce
 * ints, rejecting non-finite values and rethrowing int overflow with their own message.
 */
namespace Pelrira.Reports.Maui.Engine.Core;

public static class UnitConverter
{
    /// <summary>
    /// About 2.8346 points per millimetre.
    /// </summary>
    public const double PointsPerMm = 72.0 / 25.4;

    /// <summary>Standard desktop CSS/WPF reference when a host has no explicit display density.</summary>
    public const double DefaultScreenDpi = 96.0;

    public static double MmToPoint(double mm) => mm * PointsPerMm;
    public static double PointToMm(double point) => point / PointsPerMm;

    /// <summary>
    /// E.g. 25.4 mm at 96 dpi gives 96 pixels.
    /// </summary>
    public static double MmToPixel(double mm, double dpi)
        => mm / 25.4 * ValidateDpi(dpi);

    public static double PixelToMm(double pixel, double dpi)
        => pixel / ValidateDpi(dpi) * 25.4;

    public static double PointToPixel(double point, double dpi)
        => point / 72.0 * ValidateDpi(dpi);

    public static double PixelToPoint(double pixel, double dpi)
        => pixel / ValidateDpi(dpi) * 72.0;

    public static int RoundPixel(double pixels)
    {
        if (!double.IsFinite(pixels))
        {
            throw new ArgumentOutOfRangeException(nameof(pixels), "ピクセル座標は有限値である必要があります。");
        }
        try
        {
            // Midpoints round away from zero, so 2.5 gives 3 and -2.5 gives -3; checked makes an
            // out-of-range value throw instead of wrapping.
            return checked((int)Math.Round(pixels, MidpointRounding.AwayFromZero));
        }
        catch (OverflowException ex)
        {
            throw new OverflowException("ピクセル座標が整数の範囲を超えています。", ex);
        }
    }

    /// <summary>Converts a positive physical extent to a positive pixel count, rounding partial pixels outward.</summary>
    public static int MmToPixelCount(double mm, double dpi, int minimum = 0)
    {
        if (minimum < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(minimum), "最小ピクセル数は0以上である必要があります。");
        }
        var pixels = MmToPixel(mm, dpi);
        if (!double.IsFinite(pixels)) throw new ArgumentOutOfRangeException(nameof(mm), "ページサイズはdpi変換後に有限値である必要があります。");
        try
        {
            // Ceiling counts a partial pixel as whole: 10 mm at 96 dpi is about 37.8 and gives 38.
            // A zero or negative extent falls back to minimum.
            return Math.Max(minimum, checked((int)Math.Ceiling(pixels)));
        }
        catch (OverflowException ex)
        {
            throw new OverflowException("ページサイズのピクセル数が整数の範囲を超えています。", ex);
        }
    }

    private static double ValidateDpi(double dpi)
    {
        // Zero, negative, NaN and infinite dpi are rejected before any conversion uses the value.
        if (!double.IsFinite(dpi) || dpi <= 0) throw new ArgumentOutOfRangeException(nameof(dpi), "dpiは0より大きい有限値である必要があります。");
        return dpi;
    }
}
