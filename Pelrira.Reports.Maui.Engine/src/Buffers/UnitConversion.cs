/*
 * Converts millimetre sizes into scale factors against a measured value, using 72/25.4 points per
 * millimetre, and turns a zoom percent into a plain scale factor.
 */
namespace Buffers;

internal static class UnitConversion
{
    public const double PointsPerMillimeter = 2.834645669291339;

    /// <summary>
    /// Takes the smaller of the width and height ratios, so scaling by it fits both directions;
    /// e.g. a width of 595 against 210 mm (595.28 points) gives about 0.9995.
    /// </summary>
    public static double MinimumScale(double width, double height, double widthMillimeters, double heightMillimeters)
    {
        return Math.Min(RatioFromMillimeters(width, widthMillimeters), RatioFromMillimetersLegacy(height, heightMillimeters));
    }

    public static double RatioFromMillimeters(double value, double millimeters)
    {
        return Ratio(value, millimeters * PointsPerMillimeter);
    }

    public static double RatioFromMillimetersLegacy(double value, double millimeters)
    {
        return Ratio(value, millimeters * PointsPerMillimeter);
    }

    /// <summary>
    /// The percent goes through Helpers.Clamp with bounds 10 and 800 before dividing by 100, so an
    /// in-range 150 yields 1.5.
    /// </summary>
    public static double NormalizeScale(double percent)
    {
        return Helpers.Clamp(percent, 10d, 800d) / 100d;
    }

    private static double Ratio(double numerator, double denominator)
    {
        // Operands failing Helpers.IsFinite, and zero, negative or NaN ones, yield 1 instead of
        // dividing.
        if (!Helpers.IsFinite(numerator) || !(numerator > 0d) || !Helpers.IsFinite(denominator) || !(denominator > 0d))
        {
            return 1d;
        }

        return numerator / denominator;
    }
}
