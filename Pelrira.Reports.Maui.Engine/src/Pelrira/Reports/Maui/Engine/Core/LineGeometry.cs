namespace Pelrira.Reports.Maui.Engine.Core;

/// <summary>
/// Geometry of lines (straight or arced through <see cref="ReportObject.TryGetArc"/>) and of the
/// strokes of single and double lines.
/// </summary>
public static class LineGeometry
{
    /// <summary>A double line is drawn as two strokes, one stroke width either side of the path.</summary>
    public static bool IsDouble(ReportObject item) => item.LineType == ReportLineType.Double;

    /// <summary>
    /// Offsets of each stroke from the object's own path: one zero offset for a single line, two
    /// for a double line. Lines are offset across their direction; shapes outward and inward.
    /// </summary>
    public static IReadOnlyList<(double, double)> StrokeOffsets(ReportObject item)
    {
        if (!IsDouble(item))
        {
            return [(0d, 0d)];
        }

        var gap = Math.Max(0d, item.StrokeWidth);
        if (item.Kind != ReportObjectKind.Line)
        {
            return [(-gap, -gap), (gap, gap)];
        }

        var length = Math.Sqrt(item.Width * item.Width + item.Height * item.Height);
        if (length < double.Epsilon)
        {
            return [(0d, 0d)];
        }

        var normalX = -item.Height / length * gap;
        var normalY = item.Width / length * gap;
        return [(normalX, normalY), (-normalX, -normalY)];
    }

    /// <summary>Normalized bounds of a line; an arc's bounds include its extreme points.</summary>
    public static (double Left, double Top, double Right, double Bottom) Bounds(ReportObject item)
    {
        var left = Math.Min(item.X, item.X + item.Width);
        var right = Math.Max(item.X, item.X + item.Width);
        var top = Math.Min(item.Y, item.Y + item.Height);
        var bottom = Math.Max(item.Y, item.Y + item.Height);
        if (item.TryGetArc(out var centerX, out var centerY, out var radius, out var startAngle, out var sweepAngle))
        {
            // The circle's extreme points at 0, 90, 180 and 270 degrees widen the box when the
            // sweep passes them.
            for (var angle = 0; angle < 360; angle += 90)
            {
                if (OnSweep(angle, startAngle, sweepAngle))
                {
                    var x = centerX + radius * Math.Cos(angle * Math.PI / 180);
                    var y = centerY + radius * Math.Sin(angle * Math.PI / 180);
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            }
        }

        return (left, top, right, bottom);
    }

    /// <summary>Hit test of a point against the line or arc, within the given distance.</summary>
    public static bool Contains(ReportObject item, double x, double y, double tolerance)
    {
        foreach (var (offsetX, offsetY) in StrokeOffsets(item))
        {
            var px = x - offsetX;
            var py = y - offsetY;
            if (item.TryGetArc(out var centerX, out var centerY, out var radius, out var startAngle, out var sweepAngle))
            {
                var distance = Math.Abs(Math.Sqrt(Math.Pow(px - centerX, 2) + Math.Pow(py - centerY, 2)) - radius);
                var angle = Math.Atan2(py - centerY, px - centerX) * 180 / Math.PI;
                if (distance <= tolerance && OnSweep(angle, startAngle, sweepAngle))
                {
                    return true;
                }

                continue;
            }

            if (DistanceToSegment(px, py, item.X, item.Y, item.X + item.Width, item.Y + item.Height) <= tolerance)
            {
                return true;
            }
        }

        return false;
    }

    private static bool OnSweep(double angle, double startAngle, double sweepAngle)
    {
        var fromStart = ((angle - startAngle) % 360 + 360) % 360;
        return sweepAngle >= 0 ? fromStart <= sweepAngle : 360 - fromStart <= -sweepAngle || fromStart == 0;
    }

    private static double DistanceToSegment(double x, double y, double x1, double y1, double x2, double y2)
    {
        var dx = x2 - x1;
        var dy = y2 - y1;
        if (Math.Abs(dx) < double.Epsilon && Math.Abs(dy) < double.Epsilon)
        {
            return Math.Sqrt(Math.Pow(x - x1, 2) + Math.Pow(y - y1, 2));
        }

        var t = Math.Clamp(((x - x1) * dx + (y - y1) * dy) / (dx * dx + dy * dy), 0, 1);
        return Math.Sqrt(Math.Pow(x - (x1 + t * dx), 2) + Math.Pow(y - (y1 + t * dy), 2));
    }
}
