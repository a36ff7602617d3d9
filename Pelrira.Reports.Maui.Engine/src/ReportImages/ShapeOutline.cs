using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages;

/// <summary>
/// One straight piece of an outline in device pixels, or an arc inside the box X1,Y1-X2,Y2.
/// </summary>
internal record PathSegment(double X1, double Y1, double X2, double Y2, bool IsArc = false, double StartAngle = 0, double Sweep = 0)
{
    public double Length => IsArc ? 0 : Math.Sqrt((X2 - X1) * (X2 - X1) + (Y2 - Y1) * (Y2 - Y1));
}

/// <summary>
/// An edge of an image frame; Key names the side (left, top, right, bottom) it lies on.
/// </summary>
internal sealed record OutlinePoint(double X1, double Y1, double X2, double Y2, string Key) : PathSegment(X1, Y1, X2, Y2);

/// <summary>A line stroke from X1,Y1 to X2,Y2 in device pixels.</summary>
internal sealed record LineStroke(double X1, double Y1, double X2, double Y2);

/// <summary>The box of one stroke of a frame in millimetres, with its pen width.</summary>
internal sealed record StrokeRect(double Left, double Top, double Right, double Bottom, double StrokeWidth);

/// <summary>Vertical text layout of a text object, in millimetres.</summary>
internal sealed record LineLayout(double Height, double Offset, int LineCount, double LineHeight, double LinePitch);

/// <summary>
/// A rectangle or ellipse ring in whole device pixels. Inner rings take the fill; a flat ring has
/// one zero side and is drawn as a line.
/// </summary>
internal sealed record Ring(int Left, int Top, int Right, int Bottom, int Radius, bool Inner)
{
    public bool Flat => Left == Right ^ Top == Bottom;
}

/// <summary>
/// Line, rectangle or ellipse outline snapped to the device pixels of one resolution.
/// </summary>
internal sealed class ShapeOutline
{
    public double Dpi { get; init; }
    public int Pen { get; init; }
    public float[]? Dash { get; init; }
    public double Angle { get; init; }
    public (int, int) Pivot { get; init; }
    public bool Ellipse { get; init; }
    public bool Hatch { get; init; }
    public int ArcThickness { get; init; }
    public IReadOnlyList<LineStroke> Strokes { get; init; } = [];
    public IReadOnlyList<Ring> Rings { get; init; } = [];

    /// <summary>
    /// The four sides of a ring, with a quarter arc at each rounded corner, clockwise from the
    /// top-left.
    /// </summary>
    public IEnumerable<PathSegment> GetRingSegments(Ring ring)
    {
        int r = ring.Radius, l = ring.Left, t = ring.Top, rt = ring.Right, b = ring.Bottom;
        yield return new PathSegment(l + r, t, rt - r, t);
        if (r > 0) yield return new PathSegment(rt - 2 * r, t, rt, t + 2 * r, true, 270, 90);
        yield return new PathSegment(rt, t + r, rt, b - r);
        if (r > 0) yield return new PathSegment(rt - 2 * r, b - 2 * r, rt, b, true, 0, 90);
        yield return new PathSegment(rt - r, b, l + r, b);
        if (r > 0) yield return new PathSegment(l, b - 2 * r, l + 2 * r, b, true, 90, 90);
        yield return new PathSegment(l, b - r, l, t + r);
        if (r > 0) yield return new PathSegment(l, t, l + 2 * r, t + 2 * r, true, 180, 90);
    }
}

internal static class ShapeOutlineFactory
{
    /// <summary>
    /// Outline of a line, rectangle or ellipse at the given device pixels per inch; null for other
    /// kinds or a line type that draws nothing.
    /// </summary>
    public static ShapeOutline? Create(ReportObject obj, double dpi)
    {
        if (obj.Kind is not (ReportObjectKind.Line or ReportObjectKind.Rectangle or ReportObjectKind.Ellipse))
        {
            return null;
        }

        int x1 = DimensionScaler.ToPixels(obj.X, dpi);
        int y1 = DimensionScaler.ToPixels(obj.Y, dpi);
        int x2 = DimensionScaler.ToPixels(obj.X + obj.Width, dpi);
        int y2 = DimensionScaler.ToPixels(obj.Y + obj.Height, dpi);
        int pen = obj.LineType == ReportLineTypes.NoLine || obj.StrokeWidth <= 0 ? 0 : DimensionScaler.ToPenPixels(obj.StrokeWidth, dpi);
        float[]? dash = DimensionScaler.GetDashPattern(obj);
        double angle = DimensionScaler.NormalizeRotation(obj.Rotation);
        // Double strokes are offset copies of the same shape.
        var offsets = LineGeometry.StrokeOffsets(obj).Select(o => (DimensionScaler.ToPixels(o.Item1, dpi), DimensionScaler.ToPixels(o.Item2, dpi))).ToList();
        if (obj.Kind == ReportObjectKind.Line)
        {
            return new ShapeOutline
            {
                Dpi = dpi, Pen = pen, Dash = dash, Angle = angle, Pivot = (x1, y2),
                ArcThickness = DimensionScaler.ToPixels(obj.LineThickness, dpi),
                Strokes = offsets.Select(o => new LineStroke(x1 + o.Item1, y1 + o.Item2, x2 + o.Item1, y2 + o.Item2)).ToList(),
            };
        }

        int left = Math.Min(x1, x2), top = Math.Min(y1, y2), right = Math.Max(x1, x2), bottom = Math.Max(y1, y2);
        int radius = obj.Kind == ReportObjectKind.Rectangle && obj.CornerRadius > 0
            ? Math.Min(DimensionScaler.ToPixels(obj.CornerRadius, dpi), Math.Min(right - left, bottom - top) / 2)
            : 0;
        var rings = offsets.Select((o, i) => new Ring(left + o.Item1, top + o.Item2, right - o.Item1, bottom - o.Item2, radius, i == offsets.Count - 1)).ToList();
        return new ShapeOutline
        {
            Dpi = dpi, Pen = pen, Dash = dash, Angle = angle, Pivot = (left, bottom),
            Ellipse = obj.Kind == ReportObjectKind.Ellipse,
            Hatch = HatchPattern.Applies(obj, obj.FillEnabled && ColorParser.Parse(obj.FillColor, SkiaSharp.SKColors.Transparent).Alpha > 0),
            Rings = rings,
        };
    }
}

/// <summary>
/// 8x8 grey hatch cells of a fill density given in percent (1 to 100), spread by an ordered
/// dither so that the ink is even over the cell.
/// </summary>
internal static class HatchPattern
{
    private static readonly int[] Order =
    [
        0, 32, 8, 40, 2, 34, 10, 42,
        48, 16, 56, 24, 50, 18, 58, 26,
        12, 44, 4, 36, 14, 46, 6, 38,
        60, 28, 52, 20, 62, 30, 54, 22,
        3, 35, 11, 43, 1, 33, 9, 41,
        51, 19, 59, 27, 49, 17, 57, 25,
        15, 47, 7, 39, 13, 45, 5, 37,
        63, 31, 55, 23, 61, 29, 53, 21,
    ];

    /// <summary>
    /// A hatch is drawn for a filled object whose style is the hatch style and whose density is in
    /// range; a visible fill colour turns the hatch into a plain fill instead.
    /// </summary>
    public static bool Applies(ReportObject obj, bool fillInkPresent)
        => obj.FillEnabled && obj.FillStyle == StringTable.Text44() && !fillInkPresent && Bits(obj.HatchDensity) != null;

    /// <summary>Set cells of the 8x8 pattern, row by row; null for a density out of range.</summary>
    public static bool[]? Bits(int density)
    {
        if (density <= 0 || density > 100)
        {
            return null;
        }

        int set = (int)Math.Round(density * 64 / 100.0, MidpointRounding.AwayFromZero);
        return Order.Select(rank => rank < set).ToArray();
    }

    /// <summary>Share of the cell that is inked, 0 to 1.</summary>
    public static double Fraction(int density) => Bits(density) is { } bits ? bits.Count(b => b) / 64.0 : 0;
}
