/*
 * Draws a report line object with GDI+ as a straight segment or a circular arc, either single or
 * doubled. DrawStrokedLine folds the transform into device pixels the same way DrawArtText does
 * and turns the item's millimetre box into two endpoints. It then sends each segment to
 * DrawSegment, which draws a straight line or asks ComputeArc for the circle through both
 * endpoints and a bulge point. The caller's Graphics state is saved and restored around all of it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using App.Pdf.Strings;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.WindowsServer;

namespace App.Pdf;

/// <summary>
/// GDI で線を描画する。
/// 直線、円弧、二重線。
/// </summary>
internal static class LineRenderer
{
    /// <summary>
    /// The endpoints are the box corners (X, Y) and (X + Width, Y + Height) in pixels.
    /// LineThickness becomes the arc bulge, where zero means a straight line.
    /// </summary>
    internal static void DrawStrokedLine(Graphics graphics, ReportObject line)
    {
        // A non-positive stroke width draws nothing.
        if (line.StrokeWidth <= 0) return;

        GraphicsState state = graphics.Save();
        try
        {
            PointF[] points =
            [
            new(0, 0),
            new(1, 0),
            new(0, 1)
            ];
            // Folds page-to-device into the world transform and divides its linear part by DpiY /
            // 100, so the pixel coordinates below land at the caller's placement.
            graphics.TransformPoints( System.Drawing.Drawing2D.CoordinateSpace.Device, System.Drawing.Drawing2D.CoordinateSpace.Page, points );
            using Matrix itemMatrix = new(points[1].X - points[0].X, points[1].Y - points[0].Y, points[2].X - points[0].X, points[2].Y - points[0].Y, points[0].X, points[0].Y);
            using Matrix ctm = graphics.Transform;
            ctm.Multiply( itemMatrix, System.Drawing.Drawing2D.MatrixOrder.Append );
            float[] elements = ctm.Elements;
            float render = graphics.DpiY / 100F;
            using Matrix normalized = new(elements[0] / render, elements[1] / render, elements[2] / render, elements[3] / render, elements[4], elements[5]);
            graphics.PageUnit = GraphicsUnit.Pixel;
            graphics.PageScale = 1;
            graphics.Transform = normalized;
            float x1 = ToPixels( line.X, graphics ), y1 = ToPixels( line.Y, graphics );
            float x2 = ToPixels( line.X + line.Width, graphics ), y2 = ToPixels( line.Y + line.Height, graphics );

            using Pen pen = new(ParseColor( line.StrokeColor ), ToPixels( line.StrokeWidth, graphics ));
            GdiPageRenderer.ApplyStrokeStyle( pen, line );
            // Dashed styles set by ApplyStrokeStyle are drawn without anti-aliasing.
            if (pen.DashStyle != System.Drawing.Drawing2D.DashStyle.Solid)
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            if (line.Rotation != 0)
            {
                // Rotation pivots on (x1, y2), and the endpoints become relative to that point.
                // Example: (10, 20)–(50, 60) becomes (0, −40)–(40, 0), rotated about (10, 60).
                graphics.TranslateTransform( x1, y2 );
                graphics.RotateTransform( (float)line.Rotation );
                x2 -= x1; y1 -= y2;
                x1 = 0; y2 = 0;
            }

            float sagitta = ToPixels( line.LineThickness, graphics );
            if (!LineGeometry.IsDouble( line ))
            {
                DrawSegment( x1, y1, x2, y2, graphics, sagitta, pen );
                return;
            }

            // A double line is two copies shifted along the unit normal (−dy, dx) / len by 1.5 pen
            // widths each way. A horizontal 100 px line with a 2 px pen gets copies 3 px above and
            // below; a zero-length double line draws nothing.
            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt( dx * dx + dy * dy );
            if (len == 0) return;

            float ox = (float)(-dy / len * pen.Width * 1.5);
            float oy = (float)(dx / len * pen.Width * 1.5);
            DrawSegment( x1 - ox, y1 - oy, x2 - ox, y2 - oy, graphics, sagitta, pen );
            DrawSegment( x1 + ox, y1 + oy, x2 + ox, y2 + oy, graphics, sagitta, pen );
        }
        finally
        {
            graphics.Restore( state );
        }
    }

    /// <summary>
    /// A decimal integer is used as ARGB. Text starting with the table prefix has everything after
    /// its first character read as hex; a seven-character value is forced opaque with 0xFF000000,
    /// so six digits become 0xFFRRGGBB as FromArgb reads them. Anything else goes to
    /// ColorTranslator.FromHtml, with no fallback.
    /// </summary>
    private static Color ParseColor(string value)
    {
        if (int.TryParse( value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb )) return Color.FromArgb( argb );
        if (value.StartsWith( StringTable.GetString148(), StringComparison.Ordinal ) &&
            uint.TryParse( value[1..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint bgra ))
        {
            return Color.FromArgb( unchecked((int)(value.Length == 7 ? bgra | 0xFF000000 : bgra)) );
        }

        return ColorTranslator.FromHtml( value );
    }

    /// <summary>両端が方向ベクトル上にある円弧端点へ合わせた bulge を外接円へ変換する。</summary>
    private static void ComputeArc(float x1, float y1, float x2, float y2, float sagitta, out float centerX, out float centerY, out float radius, out float startAngle, out float sweepAngle, out float bvx, out float bvy)
    {
        float startX = x1;
        float startY = y1;
        float endX = x2;
        float endY = y2;

        // 弦長は不変。弦から外側への中点距離を指定矢高にスケールする。
        float angle = (float)Math.Atan2( (double)endY - startY, (double)endX - startX );
        // The bulge point sits sagitta pixels from the chord midpoint, perpendicular to the chord;
        // the chord (0, 0)–(100, 0) with sagitta 10 gives (50, −10).
        bvx = (startX + endX) / 2 - (sagitta * (float)Math.Sin( -angle ));
        bvy = (startY + endY) / 2 - (sagitta * (float)Math.Cos( angle ));
        float x_c;
        float y_c;
        // The center is where the perpendicular bisectors of start–bulge and bulge–end meet. A
        // right angle at the bulge puts the center at the chord midpoint, and a horizontal side
        // fixes x_c at its midpoint. In the example m1 = 5 and m2 = −5, giving center (50, 120).
        if ((startX == bvx && bvy == endY) || (bvx == endX && startY == bvy))
        {
            x_c = (startX + endX) / 2;
            y_c = (startY + endY) / 2;
        }
        else if (startY == bvy)
        {
            x_c = (startX + bvx) / 2;
            float h = (bvx + endX) / 2;
            float k = (bvy + endY) / 2;
            float m = -1 * (endX - bvx) / (endY - bvy);
            y_c = (m * (x_c - h)) + k;
        }
        else if (bvy == endY)
        {
            x_c = (bvx + endX) / 2;
            float h = (startX + bvx) / 2;
            float k = (startY + bvy) / 2;
            float m = -1 * (bvx - startX) / (bvy - startY);
            y_c = (m * (x_c - h)) + k;
        }
        else
        {
            float h1 = (startX + bvx) / 2;
            float k1 = (startY + bvy) / 2;
            float h2 = (bvx + endX) / 2;
            float k2 = (bvy + endY) / 2;
            float m1 = -1 * (bvx - startX) / (bvy - startY);
            float m2 = -1 * (endX - bvx) / (endY - bvy);
            x_c = (m1 * h1 - k1 - m2 * h2 + k2) / (m1 - m2);
            y_c = (m1 * (x_c - h1)) + k1;
        }

        // The radius is 130 in the example; centerX and centerY are the top-left of the bounding
        // square that DrawArc takes.
        radius = (float)Math.Sqrt( ((startX - x_c) * (startX - x_c)) + ((startY - y_c) * (startY - y_c)) );
        centerX = x_c - radius;
        centerY = y_c - radius;

        float startRelX = startX - x_c;
        float startRelY = startY - y_c;
        float endRelX = endX - x_c;
        float endRelY = endY - y_c;
        // Angles are in degrees from Atan2, and the sweep from start to end on the increasing side
        // falls in [0, 360). In the example the start is ≈ −112.6°, the end ≈ −67.4° and the sweep
        // ≈ 45.2°.
        startAngle = (float)Math.Atan2( startRelY, startRelX ) * 180 / (float)Math.PI;
        float endAngle = (float)Math.Atan2( endRelY, endRelX ) * 180 / (float)Math.PI;
        float sweep = endAngle < 0 && startAngle >= 0
            ? (360 + endAngle - startAngle) % 360
            : (360 - (startAngle - endAngle)) % 360;

        // A negative sagitta starts at the end angle and sweeps the complement: start 0°, end 90°
        // becomes start 90°, sweep 270°.
        if (sagitta < 0)
        {
            startAngle = (startAngle + sweep) % 360;
            sweep = 360 - sweep;
        }

        sweepAngle = sweep;
    }

    /// <summary>
    /// Uses the same millimetre-to-pixel conversion and half-toward-zero rounding as
    /// ArtTextRenderer.ToPixels.
    /// </summary>
    private static float ToPixels(double value, Graphics graphics)
    {
        float pixels = (float)value * (0.03937008F * graphics.DpiY);
        int whole = (int)pixels;
        int counterpart = whole + (pixels < 0 ? -1 : 1);
        return pixels < 0
            ? pixels - whole >= counterpart - pixels ? whole : counterpart
            : pixels - whole <= counterpart - pixels ? whole : counterpart;
    }

    private static void DrawSegment(float px1, float py1, float px2, float py2, Graphics gfx, float sagitta, Pen pen)
    {
        // A zero sagitta draws a straight line; otherwise the arc of the computed circle is drawn
        // from its bounding square.
        if (sagitta == 0)
        {
            gfx.DrawLine( pen, px1, py1, px2, py2 );
            return;
        }

        ComputeArc( px1, py1, px2, py2, sagitta, out float cx, out float cy, out float r, out float sa, out float sw, out float bvx, out float bvy );
        gfx.DrawArc( pen, cx, cy, r * 2, r * 2, sa, sw );
    }
}
