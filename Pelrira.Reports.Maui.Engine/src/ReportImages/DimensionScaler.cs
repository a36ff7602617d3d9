using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages;

/// <summary>
/// Converts millimetre geometry of report objects to whole device pixels of one resolution.
/// </summary>
internal static class DimensionScaler
{
    /// <summary>Millimetres to whole pixels at dpi, rounded half up: 1 mm at 600 dpi is 24.</summary>
    public static int ToPixels(double mm, double dpi) => (int)Math.Floor(mm * dpi / 25.4 + 0.5);

    public static int ToDevicePixels(double mm, double dpi) => ToPixels(mm, dpi);

    public static int A(double mm, double dpi) => ToPixels(mm, dpi);

    public static double A(double rotation) => NormalizeRotation(rotation);

    /// <summary>A pen is at least one pixel wide.</summary>
    public static int ToPenPixels(double mm, double dpi) => Math.Max(1, ToPixels(mm, dpi));

    /// <summary>Degrees folded into [0, 360): -90 gives 270.</summary>
    public static double NormalizeRotation(double rotation)
    {
        if (!double.IsFinite(rotation)) return 0;
        var value = rotation % 360.0;
        return value < 0 ? value + 360.0 : value;
    }

    /// <summary>Dash pattern of the object's line style in multiples of the pen width; null for a solid line.</summary>
    public static float[]? GetDashPattern(ReportObject obj) => SkiaPagePainter.StrokeDashPattern(obj, out _);

    /// <summary>
    /// Drops non-positive entries and repeats an odd count once, so dashes and gaps alternate;
    /// returns the intervals and a zero phase, or null when nothing is left.
    /// </summary>
    public static (float[] Intervals, float Phase)? NormalizeDash(float[]? dash)
        => dash != null && SkiaPagePainter.PositiveDash(dash) is { } positive ? (positive, 0f) : null;

    /// <summary>The four sides of a pixel frame, clockwise from the top-left corner.</summary>
    public static IEnumerable<PathSegment> EnumerateFrameSegments(int left, int top, int right, int bottom, string west, string north, string east, string south)
        => GeometryHelper.OutlineKeys(left, top, right, bottom, west, north, east, south);

    /// <summary>
    /// Circle through both ends of a chord whose middle is pushed thickness pixels aside, as
    /// <see cref="ReportObject.TryGetArc"/> does in millimetres.
    /// </summary>
    public static bool TryGetArc(double x1, double y1, double x2, double y2, double thickness, out double centerX, out double centerY, out double radius, out double startAngle, out double sweepAngle)
    {
        var line = new ReportObject { Kind = ReportObjectKind.Line, X = x1, Y = y1, Width = x2 - x1, Height = y2 - y1, LineThickness = thickness };
        return line.TryGetArc(out centerX, out centerY, out radius, out startAngle, out sweepAngle);
    }
}

/// <summary>Pixel geometry of image frames.</summary>
internal static class GeometryHelper
{
    /// <summary>The pixel holding a coordinate; values a hair below a whole number count as it.</summary>
    public static int Px(double value) => (int)Math.Floor(value + 1e-9);

    public static int ToPixels(double mm, double dpi) => DimensionScaler.ToPixels(mm, dpi);

    public static int PenPixels(double mm, double dpi) => DimensionScaler.ToPenPixels(mm, dpi);

    public static float[]? GetDash(ReportObject obj) => DimensionScaler.GetDashPattern(obj);

    public static double NormalizeAngle(double rotation) => DimensionScaler.NormalizeRotation(rotation);

    /// <summary>
    /// Frame sides from corner (x0, y0) to (x1, y1) and back, each labelled with its side name.
    /// </summary>
    public static List<OutlinePoint> OutlineKeys(double x0, double y0, double x1, double y1, string west, string north, string east, string south)
        =>
        [
            new OutlinePoint(x0, y0, x1, y0, north),
            new OutlinePoint(x1, y0, x1, y1, east),
            new OutlinePoint(x1, y1, x0, y1, south),
            new OutlinePoint(x0, y1, x0, y0, west),
        ];

    /// <summary>
    /// Inked stretches (start, end in pixels from the side's start) of each side for a dash in
    /// pen widths; a solid pen inks each whole side.
    /// </summary>
    public static Dictionary<string, List<(int, int)>> PenKeys(List<OutlinePoint> outline, float[]? dash, int pen)
    {
        var result = new Dictionary<string, List<(int, int)>>();
        var normalized = DimensionScaler.NormalizeDash(dash);
        foreach (var side in outline)
        {
            if (!result.TryGetValue(side.Key, out var list)) result[side.Key] = list = [];
            var length = (int)Math.Round(side.Length);
            if (pen <= 0 || length <= 0) continue;
            if (normalized is not { } pattern)
            {
                list.Add((0, length));
                continue;
            }

            var position = 0.0;
            for (var i = 0; position < length; i = (i + 1) % pattern.Intervals.Length)
            {
                var step = pattern.Intervals[i] * pen;
                if (i % 2 == 0) list.Add(((int)Math.Round(position), (int)Math.Round(Math.Min(length, position + step))));
                position += step;
            }
        }

        return result;
    }
}

/// <summary>Checks image bytes against the decoded pixel limit before they are drawn.</summary>
internal static class ImageDataEncoder
{
    /// <summary>Images above this many pixels are skipped.</summary>
    public const long MaxPixels = 40_152_960;

    /// <summary>The bytes to decode: unchanged, or empty with skipped set when over the limit.</summary>
    public static byte[] Prepare(byte[] image, out bool skipped)
    {
        skipped = Pelrira.Reports.Maui.Engine.Rendering.ImagePixelLimit.TryGetSize(image, out var width, out var height) && (long)width * height > MaxPixels;
        return skipped ? [] : image;
    }

    public static byte[] A(byte[] image, out bool skipped) => Prepare(image, out skipped);
}
