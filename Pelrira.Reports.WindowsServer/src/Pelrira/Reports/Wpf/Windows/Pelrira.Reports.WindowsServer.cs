/*
 * Draws report objects with GDI+, covering styled text stretched into its box and straight, arced
 * or doubled lines. Both Draw methods save the graphics state and fold the current page unit and
 * scale into a pixel-based world transform. They then lay the object out in pixels derived from
 * millimetres at the vertical DPI, and restore the state. DrawCore serves both the text Draw and
 * InkBoundsMm, which runs the same layout on a throwaway 1×1 bitmap and collects glyph path bounds
 * instead of painting. Colour strings are read as integer ARGB, hex or HTML colour names.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.WindowsServer;
using Color = System.Drawing.Color;
using FontStyle = System.Drawing.FontStyle;

namespace Pelrira.Reports.Wpf.Windows;

static class GdiArtTextRenderer {
    /// <summary>
    /// Returns the text's ink area in millimetres, measured from the object's own unrotated origin
    /// and always covering at least its box plus one pixel per side.
    /// </summary>
    internal static RectangleF InkBoundsMm(ReportObject item, float dpi) {
        using Bitmap bitmap = new Bitmap(1, 1);
        // DrawCore takes its millimetre-to-pixel factor from graphics.DpiY, so this resolution
        // sets the measuring scale.
        bitmap.SetResolution(dpi, dpi);
        using Graphics graphics = Graphics.FromImage(bitmap);
        graphics.PageUnit = GraphicsUnit.Pixel;
        ReportObject local = item.Clone(false);
        local.X = 0;
        local.Y = 0;
        local.Rotation = 0;
        // Seeding the union with the box keeps the result at least box-sized even when the ink is
        // smaller.
        RectangleF bounds = new RectangleF(0, 0, (float)item.Width * dpi / 25.4f, (float)item.Height * dpi / 25.4f);
        if (!string.IsNullOrEmpty(item.Text)) DrawCore(graphics, local, (path, pen) => {
            // At callback time graphics.Transform holds DrawCore's translation, scale and shear,
            // so these bounds are in bitmap pixels.
            RectangleF pathBounds = path.GetBounds(graphics.Transform, pen);
            bounds = RectangleF.Union(bounds, pathBounds);
        });
        bounds.Inflate(1f, 1f);
        // Converts back to millimetres; at 254 dpi one pixel is 0.1 mm.
        float inv = 25.4f / dpi;
        return new RectangleF(bounds.X * inv, bounds.Y * inv, bounds.Width * inv, bounds.Height * inv);
    }

    internal static void Draw(Graphics graphics, ReportObject item) {
        if (string.IsNullOrEmpty(item.Text)) {
            return;
        }

        // The finally block restores this state, undoing the page-unit change and every transform
        // DrawCore adds.
        GraphicsState state = graphics.Save();
        try {
            PointF[] unit = { new PointF(0, 0), new PointF(1, 0), new PointF(0, 1) };
            // Mapping the origin and both unit vectors from page to device space captures the
            // current page unit and scale as an affine matrix.
            graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, unit);
            using Matrix objectToWorld = new Matrix(
                unit[1].X - unit[0].X,
                unit[1].Y - unit[0].Y,
                unit[2].X - unit[0].X,
                unit[2].Y - unit[0].Y,
                unit[0].X,
                unit[0].Y);
            using Matrix current = graphics.Transform;
            current.Multiply(objectToWorld, MatrixOrder.Append);
            float[] e = current.Elements;
            // The linear part is divided by DpiY / 100 and the offset kept; at 200 dpi the divisor
            // is 2.
            float worldScale = graphics.DpiY / 100f;
            using Matrix pageTransform = new Matrix(e[0] / worldScale, e[1] / worldScale, e[2] / worldScale, e[3] / worldScale, e[4], e[5]);
            graphics.PageUnit = GraphicsUnit.Pixel;
            graphics.PageScale = 1f;
            graphics.Transform = pageTransform;
            DrawCore(graphics, item);
        } finally {
            graphics.Restore(state);
        }
    }

    private static void DrawCore(Graphics g, ReportObject item, Action<GraphicsPath, Pen>? measure = null) {
        // Inches per millimetre times DPI gives pixels per millimetre, about 11.81 at 300 dpi.
        float pixelsPerMm = 0.03937007874f * g.DpiY;
        float Pixel(double mm) => NearPixel((float)mm * pixelsPerMm);
        float X = Pixel(item.X), Y = Pixel(item.Y), width = Pixel(item.Width), height = Pixel(item.Height), outline = Pixel(item.TextOutlineWidth);
        float shadowX = Pixel(item.ArtTextShadowX), shadowY = Pixel(item.ArtTextShadowY), shadowOutline = Pixel(item.ArtTextShadowOutlineWidth);
        float shearX = (float)item.ArtTextShearX, shearY = (float)item.ArtTextShearY;

        using Matrix matrix = new Matrix();
        using GraphicsPath path = new GraphicsPath();
        // These transforms stay on g after DrawCore returns: Draw restores its saved state, and
        // InkBoundsMm discards its bitmap.
        g.TranslateTransform(X, Y);
        // Rotation pivots on the box's bottom-left corner (0, height).
        matrix.RotateAt((float)item.Rotation, new PointF(0, height));
        g.MultiplyTransform(matrix);
        matrix.Reset();

        if (item.ArtTextFlipVertical) {
            // Maps y to height - y, mirroring inside the box rather than above the origin; the
            // horizontal flip below does the same with width.
            using var flip = new Matrix(1, 0, 0, -1, 0, height);
            g.MultiplyTransform(flip);
        }
        if (item.ArtTextFlipHorizontal) {
            using var flip = new Matrix(-1, 0, 0, 1, width, 0);
            g.MultiplyTransform(flip);
        }

        Color background = item.FillEnabled ? Parse(item.FillColor, Color.Transparent) : Color.Transparent;
        if (background != Color.Transparent) {
            using SolidBrush fillBrush = new SolidBrush(background);
            g.FillRectangle(fillBrush, 0, 0, width, height);
        }

        FontFamily? family = null;
        Font? font = null;
        try {
            try {
                family = new FontFamily(item.FontFamily);
                // The em size equals DpiY, the same value AddString receives below; the absolute
                // size is scaled away when the layout is fitted to the box.
                font = new Font(family, g.DpiY, GraphicsUnit.World);
            } catch {
                using Font messageFont = new Font("ＭＳ 明朝", 12f, GraphicsUnit.Point);
                using SolidBrush messageBrush = new SolidBrush(Color.Black);
                // If the family or font cannot be created, a fixed message is drawn and layout
                // stops; the finally block still disposes whatever was created.
                g.DrawString("このフォントは対応していません。\nm(_ _)m", messageFont, messageBrush, 0, 0);
                return;
            }
            using StringFormat format = item.ArtTextVertical
                ? new StringFormat(StringFormatFlags.DirectionVertical)
                : new StringFormat();
            int style = item.ArtTextBold ? (int)FontStyle.Bold : (int)FontStyle.Regular;
            string source = item.Text;
            Point[] points = new Point[source.Length];
            SizeF[] sizes = new SizeF[source.Length];
            string[] characters = new string[source.Length];
            SizeF stringSize = SizeF.Empty;
            int separatorAfter = 0, overlap = 0;

            for (int index = 0; index < source.Length; index++) {
                // With ArtTextReverse characters are taken from the end, so "ABC" lays out as C,
                // B, A; each entry is one UTF-16 unit.
                characters[index] = source.Substring(item.ArtTextReverse ? source.Length - index - 1 : index, 1);
                sizes[index] = g.MeasureString(characters[index], font);
                int previousSeparatorAfter = separatorAfter;
                separatorAfter = 0;
                float separatorBasis = item.ArtTextVertical ? sizes[index].Height : sizes[index].Width;
                // For a separator character, BeforeRate% and AfterRate% of its own advance are
                // subtracted from its position and from the next one's; a 40-pixel separator with
                // BeforeRate 25 moves 10 pixels back.
                if (item.ArtTextDigitSeparatorOverlap && item.ArtTextDigitSeparatorCharacters.IndexOf(characters[index]) != -1) {
                    previousSeparatorAfter += (int)(separatorBasis * item.ArtTextDigitSeparatorBeforeRate / 100f);
                    separatorAfter = (int)(separatorBasis * item.ArtTextDigitSeparatorAfterRate / 100f);
                }

                if (!item.ArtTextVertical) {
                    // Each character starts where the run ends, pulled back by separator amounts
                    // and overlap; a 40-pixel first character with OverlapRate 10 gives overlap 4,
                    // so the second starts at 36.
                    points[index].X = (int)stringSize.Width - previousSeparatorAfter - overlap;
                    stringSize.Width = points[index].X + sizes[index].Width;
                    if (stringSize.Height < sizes[index].Height) {
                        stringSize.Height = sizes[index].Height;
                    }
                } else {
                    points[index].Y = (int)stringSize.Height - previousSeparatorAfter - overlap;
                    if (stringSize.Width < sizes[index].Width) {
                        stringSize.Width = sizes[index].Width;
                    }
                    stringSize.Height = points[index].Y + sizes[index].Height;
                }
                // Computed from this character for the next, so the first character never overlaps
                // anything.
                overlap = (int)(separatorBasis * item.ArtTextOverlapRate / 100f);
            }

            float fitWidth = stringSize.Width, fitHeight = stringSize.Height;
            if (item.ArtTextExpandForShadow) {
                fitWidth += Math.Abs(shadowX);
                fitHeight += Math.Abs(shadowY);
            }
            if (item.ArtTextExpandForShear) {
                fitWidth += Math.Abs(stringSize.Height * shearX);
                fitHeight += Math.Abs(stringSize.Width * shearY);
            }
            // Non-uniform scale stretches the layout to fill the box; a 200-pixel width with 100
            // pixels of text plus a 20-pixel shadow gives 200 / 120 ≈ 1.67.
            float scaleX = width / fitWidth, scaleY = height / fitHeight;
            g.ScaleTransform(scaleX, scaleY);
            // height / scaleY is the box height in layout units; a negative shear is offset by
            // that times the shear so slanted text stays inside the box.
            float negativeShearX = shearX < 0 ? -shearX * height / scaleY : 0;
            float negativeShearY = shearY < 0 ? -shearY * width / scaleX : 0;
            using Matrix shear = new Matrix(1, shearY, shearX, 1, negativeShearX, negativeShearY);
            g.MultiplyTransform(shear);

            if (shadowX != 0 || shadowY != 0) {
                // Applied after scale and shear, the offset scales with the text; the shadow is
                // painted first so the main text covers it, then the offset is removed.
                g.TranslateTransform(shadowX, shadowY);
                using SolidBrush shadowBrush = new SolidBrush(Parse(item.ArtTextShadowTextColor, Color.Gray));
                using Pen? shadowPen = outline > 0 ? new Pen(Parse(item.ArtTextShadowOutlineColor, Color.Black), shadowOutline) : null;
                if (shadowPen != null && shadowOutline == 0) {
                    shadowPen.Width = 0;
                    shadowPen.Color = Color.Transparent;
                }
                Draw(shadowBrush, shadowPen);
                g.TranslateTransform(-shadowX, -shadowY);
            }

            using SolidBrush brush = new SolidBrush(Parse(item.TextColor, Color.Black));
            using Pen? pen = outline > 0 ? new Pen(Parse(item.TextOutlineColor, Color.Black), outline) : null;
            Draw(brush, pen);

            // Each glyph is its own path; ArtTextOverlapFront reverses the order so earlier
            // characters paint last and sit on top.
            void Draw(Brush brush, Pen? pen) {
                for (int index = 0; index < source.Length; index++) {
                    int textIndex = item.ArtTextOverlapFront ? source.Length - index - 1 : index;
                    Point center = new Point((int)(points[textIndex].X + sizes[textIndex].Width / 2), (int)(points[textIndex].Y + sizes[textIndex].Height / 2));
                    // Rotation pivots on the glyph's measured centre and is undone afterwards by
                    // the opposite rotation, so it does not carry to the next glyph.
                    if (item.ArtTextCharacterAngle != 0) {
                        matrix.RotateAt((float)item.ArtTextCharacterAngle, center);
                        g.MultiplyTransform(matrix);
                        matrix.Reset();
                    }
                    path.AddString(characters[textIndex], family, style, g.DpiY, points[textIndex], format);
                    // In measuring mode the path and pen go to the callback and nothing is filled
                    // or outlined.
                    if (measure != null) {
                        measure(path, pen!);
                    } else {
                        g.FillPath(brush, path);
                    }
                    if (measure == null && pen != null) {
                        g.DrawPath(pen, path);
                    }
                    // Clearing keeps each glyph's fill, outline and bounds separate.
                    path.Reset();
                    if (item.ArtTextCharacterAngle != 0) {
                        matrix.RotateAt((float)(-item.ArtTextCharacterAngle), center);
                        g.MultiplyTransform(matrix);
                        matrix.Reset();
                    }
                }
            }
        } finally {
            font?.Dispose();
            family?.Dispose();
        }
    }

    /// <summary>
    /// Rounds to the nearest integer with ties toward zero: 2.5 gives 2, 2.6 gives 3, -2.5 gives
    /// -2, -2.7 gives -3.
    /// </summary>
    private static float NearPixel(float value) {
        int whole = (int)value;
        int neighbor = whole + (value < 0 ? -1 : 1);
        return value < 0 ? (value - whole >= neighbor - value ? whole : neighbor) : (value - whole <= neighbor - value ? whole : neighbor);
    }

    private static Color Parse(string value, Color fallback) {
        if (string.IsNullOrWhiteSpace(value)) return fallback;
        // Integer parsing runs first, so an all-digit eight-character value is read as a number,
        // not hex.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb)) return Color.FromArgb(argb);
        try {
            var hex = value[0] == '#' ? value.Substring(1) : value;
            // Eight hex digits, with or without '#', are read as AARRGGBB, alpha first.
            if (hex.Length == 8 && hex.All(Uri.IsHexDigit)) return Color.FromArgb(Convert.ToByte(hex[..2], 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16), Convert.ToByte(hex.Substring(6, 2), 16));
            return ColorTranslator.FromHtml(value);
        } catch {
            // Any parse failure, including an unrecognised name, yields the fallback.
            return fallback;
        }
    }
}

static class GdiLineRenderer {
    internal static void Draw(Graphics graphics, ReportObject item) {
        if (item.StrokeWidth <= 0) return;
        float pixelsPerMm = 0.03937007874f * graphics.DpiY;
        // Same nearest-pixel rounding as NearPixel, ties toward zero.
        float Pixel(double mm) {
            float value = (float)mm * pixelsPerMm;
            int whole = (int)value;
            int neighbor = whole + (value < 0 ? -1 : 1);
            return value < 0 ? (value - whole >= neighbor - value ? whole : neighbor) : (value - whole <= neighbor - value ? whole : neighbor);
        }

        // Same page-to-pixel rebuild as the text renderer, undone by the outer finally.
        GraphicsState state = graphics.Save();
        try {
            PointF[] unit = { new PointF(0, 0), new PointF(1, 0), new PointF(0, 1) };
            graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, unit);
            using Matrix linear = new Matrix(unit[1].X - unit[0].X, unit[1].Y - unit[0].Y,
                unit[2].X - unit[0].X, unit[2].Y - unit[0].Y, unit[0].X, unit[0].Y);
            using Matrix current = graphics.Transform;
            current.Multiply(linear, MatrixOrder.Append);
            float[] e = current.Elements;
            float worldScale = graphics.DpiY / 100f;
            using Matrix pageTransform = new Matrix(e[0] / worldScale, e[1] / worldScale, e[2] / worldScale, e[3] / worldScale, e[4], e[5]);
            graphics.PageUnit = GraphicsUnit.Pixel;
            graphics.PageScale = 1f;
            graphics.Transform = pageTransform;

            // Endpoints are opposite box corners, so a negative width or height points the line
            // left or up.
            float X1 = Pixel(item.X), Y1 = Pixel(item.Y), X2 = Pixel(item.X + item.Width), Y2 = Pixel(item.Y + item.Height), Z = 0;
            Pen pen = new Pen(ParseColor(item.StrokeColor), Pixel(item.StrokeWidth));
            // Stroke reads Z when called, so it sees the LineThickness set below: zero draws a
            // segment, anything else an arc bowed by Z pixels.
            void Stroke(float x1, float y1, float x2, float y2) {
                if (Z == 0) { graphics.DrawLine(pen, x1, y1, x2, y2); return; }
                CalcArc(x1, y1, x2, y2, Z, out float qx, out float qy, out float r, out float ast, out float aen, out _, out _);
                graphics.DrawArc(pen, qx, qy, r * 2, r * 2, ast, aen);
            }
            try {
                GdiPageRenderer.ApplyDashStyle(pen, item);
                if (pen.DashStyle != DashStyle.Solid) graphics.SmoothingMode = SmoothingMode.None;

                // Rotation pivots on (X1, Y2), then coordinates are rebased onto that pivot: (10,
                // 20)-(50, 60) becomes (0, -40)-(40, 0).
                if (item.Rotation != 0) {
                    graphics.TranslateTransform(X1, Y2);
                    graphics.RotateTransform((float)item.Rotation);
                    X2 -= X1; Y1 -= Y2; X1 = 0; Y2 = 0;
                }
                Z = Pixel(item.LineThickness);
                if (!LineGeometry.IsDouble(item)) {
                    Stroke(X1, Y1, X2, Y2);
                    return;
                }

                double diffX = X2 - X1, diffY = Y2 - Y1;
                double length = Math.Sqrt(diffX * diffX + diffY * diffY);
                // A zero-length line has no direction to offset along, so nothing is drawn.
                if (length == 0) return;
                // Unit normal times 1.5 pen widths; a horizontal line with a 2-pixel pen gets
                // copies 3 pixels above and below.
                float normalX = (float)(-diffY / length * pen.Width * 1.5), normalY = (float)(diffX / length * pen.Width * 1.5);
                Stroke(X1 - normalX, Y1 - normalY, X2 - normalX, Y2 - normalY);
                Stroke(X1 + normalX, Y1 + normalY, X2 + normalX, Y2 + normalY);
            } finally {
                pen.Dispose();
            }
        } finally {
            graphics.Restore(state);
        }
    }

    private static Color ParseColor(string value) {
        // Integer text is packed ARGB; "#RRGGBB" gets full alpha, while other hex lengths are used
        // as given.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb)) return Color.FromArgb(argb);
        if (value.StartsWith("#", StringComparison.Ordinal) && uint.TryParse(value[1..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgb))
            return Color.FromArgb(value.Length == 7 ? unchecked((int)(0xff000000 | rgb)) : unchecked((int)rgb));
        // Other forms go to ColorTranslator; failures are not caught here.
        return ColorTranslator.FromHtml(value);
    }

    /// <summary>
    /// Finds the circle through both endpoints and a point thick pixels off the chord midpoint,
    /// returning the bounding square's corner, radius, start angle and sweep in degrees for
    /// DrawArc.
    /// </summary>
    private static void CalcArc(float x1, float y1, float x3, float y3, float thick, out float qx, out float qy, out float r, out float ast, out float aen, out float x2, out float y2) {
        float rad = (float)Math.Atan2(y3 - y1, x3 - x1);
        // For a horizontal chord rad is 0, so the third point sits at the midpoint's x, thick
        // pixels higher (smaller y).
        x2 = (x1 + x3) / 2 - thick * (float)Math.Sin(-rad);
        y2 = (y1 + y3) / 2 - thick * (float)Math.Cos(rad);
        float xn, yn;
        // One chord vertical and the other horizontal means a right angle at point 2, so the
        // centre is the midpoint of points 1 and 3; the next branches avoid dividing by zero on
        // horizontal chords.
        if ((x1 == x2 && y2 == y3) || (x2 == x3 && y1 == y2)) {
            xn = (x1 + x3) / 2;
            yn = (y1 + y3) / 2;
        } else if (y1 == y2) {
            xn = (x1 + x2) / 2;
            float x23 = (x2 + x3) / 2, y23 = (y2 + y3) / 2, m3 = -1 * (x3 - x2) / (y3 - y2);
            yn = m3 * (xn - x23) + y23;
        } else if (y2 == y3) {
            xn = (x2 + x3) / 2;
            float x12 = (x1 + x2) / 2, y12 = (y1 + y2) / 2, m1 = -1 * (x2 - x1) / (y2 - y1);
            yn = m1 * (xn - x12) + y12;
        } else {
            float x12 = (x1 + x2) / 2, y12 = (y1 + y2) / 2, x23 = (x2 + x3) / 2, y23 = (y2 + y3) / 2;
            float m1 = -1 * (x2 - x1) / (y2 - y1), m3 = -1 * (x3 - x2) / (y3 - y2);
            // General case: intersect the perpendicular bisectors of chords 1–2 and 2–3, with
            // slopes m1 and m3.
            xn = (m1 * x12 - y12 - m3 * x23 + y23) / (m1 - m3);
            yn = m1 * (xn - x12) + y12;
        }
        r = (float)Math.Sqrt((x1 - xn) * (x1 - xn) + (y1 - yn) * (y1 - yn));
        qx = xn - r;
        qy = yn - r;
        float a1 = 0.0f, a3;
        // The sweep runs from point 1's angle to point 3's, kept within 0–360; start 90 and end
        // -90 give (360 - 180) % 360 = 180.
        ast = (float)Math.Atan2(y1 - yn, x1 - xn) * 180f / (float)Math.PI;
        a3 = (float)Math.Atan2(y3 - yn, x3 - xn) * 180f / (float)Math.PI;
        if ((ast < a1) && (a3 >= a1)) {
            aen = ((a3 - ast) % 360f);
        } else {
            aen = ((360f - (ast - a3)) % 360f);
        }
        // Negative thickness switches to the complementary arc, starting at point 3 and covering
        // the rest of the circle.
        if (thick < 0) {
            ast = (ast + aen) % 360f;
            aen = 360f - aen;
        }
    }
}
