/*
 * Compares measured text metrics with reference values. Compare negates the measured ascent, then
 * passes five metric pairs through Difference, which records absolute and relative gaps and
 * whether either gap is within its limit. The result record passes only when all five do.
 */
namespace Pelrira.Reports.Maui.Engine.Fonts;

/// <summary>
/// IsWithinTolerance is true when either the absolute or the relative difference is within its
/// limit.
/// </summary>
public readonly record struct TextMetricDifference(
    double           Reference,
    double           Actual,
    double           AbsoluteDifference,
    double           RelativeDifference,
    bool             IsWithinTolerance);

public sealed record TextMetricComparisonResult(
    TextMetricDifference             Width,
    TextMetricDifference             Height,
    TextMetricDifference             Ascent,
    TextMetricDifference             Descent,
    TextMetricDifference             LineHeight)
{
    /// <summary>
    /// True when every individual metric is within the supplied tolerances.
    /// </summary>
    public bool IsWithinTolerance =>
        Width.IsWithinTolerance &&
        Height.IsWithinTolerance &&
        Ascent.IsWithinTolerance &&
        Descent.IsWithinTolerance &&
        LineHeight.IsWithinTolerance;
}

public static class TextMetricComparison
{
    /// <summary>
    /// Compares measured text metrics with reference metrics.
    /// </summary>
    public static TextMetricComparisonResult  Compare
    (
        TextMetrics                           actual,
        double                                referenceWidth,
        double                                referenceHeight,
        double                                referenceAscent,
        double                                referenceDescent,
        double                                referenceLineHeight,
        double                                absoluteTolerance = 2,
        double                                relativeTolerance = 0.15
    )
    {
        // The reference ascent uses the opposite sign.
        double reportMaui4OtherAscent  = -actual.Ascent;

        // With the default limits, a width of 11.8 against 10 passes on the absolute limit of 2. A
        // width of 112 against 100 passes on the relative limit, since 12 / 100 = 0.12 is at most
        // 0.15.
        return new TextMetricComparisonResult
        (
            Difference(referenceWidth, actual.Width, absoluteTolerance, relativeTolerance),
            Difference(referenceHeight, actual.Height, absoluteTolerance, relativeTolerance),
            Difference(referenceAscent, reportMaui4OtherAscent, absoluteTolerance, relativeTolerance),
            Difference(referenceDescent, actual.Descent, absoluteTolerance, relativeTolerance),
            Difference(referenceLineHeight, actual.LineHeight, absoluteTolerance, relativeTolerance)
        );
    }

    public static TextMetricDifference  Difference
    (
        double                          reference,
        double                          actual,
        double                          absoluteTolerance,
        double                          relativeTolerance
    )
    {
        double  absoluteDifference = Math.Abs(actual - reference);

        // A zero reference gives a relative difference of 0 for an exact match and infinity
        // otherwise, so only the absolute limit can accept a nonzero gap.
        double  relativeDifference = Math.Abs(reference) < double.Epsilon
                                         ? (absoluteDifference == 0 ? 0 : double.PositiveInfinity)
                                         : absoluteDifference / Math.Abs(reference);

        // Either limit suffices. A value of 130 against 100 fails both defaults, since 30 > 2 and
        // 0.3 > 0.15.
        bool    isWithinTolerance  = absoluteDifference <= absoluteTolerance ||
                                      relativeDifference <= relativeTolerance;

        return new TextMetricDifference
        (
            reference,
            actual,
            absoluteDifference,
            relativeDifference,
            isWithinTolerance
        );
    }
}
