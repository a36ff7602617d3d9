/*
 * Holds the page-pixel geometry of one report image and converts it to millimetres with PixelMm =
 * 25.4 / Dpi. The geometry covers the image box (X, Y, Width, Height, which may be negative), the
 * object frame, mirroring, pen and rotation. Left, Top, Right and Bottom normalise negative sizes,
 * so every rectangle returned is ordered min to max. BuildOutline and BuildDashPaths pass the
 * mirrored box corners to GeometryHelper. GetInkBoxes merges the frame, content and stroke
 * extents, rotates them about Pivot and clips them to the page. Without an image, GetFrameMm and
 * GetInkBoxes return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;
using SkiaSharp;

namespace ReportImages;

/// <summary>
/// Кадр отрисовки одного изображения отчёта: рамка, габарит, контур и штрих
/// в пикселях страницы с переводом в миллиметры через <see cref="Dpi"/>.
/// </summary>
internal sealed class ImagePlacement
{
    /// <summary>
    /// ContentOutline places the far content edge at InkReach of a scaled pixel past the start of
    /// the last image pixel; the literal 0.4529411764705882 used there equals 1 - InkReach.
    /// </summary>
    public const double InkReach = 0.5470588235294118;

    public float X { get; init; }
    public float Y { get; init; }
    public float Width { get; init; }
    public float Height { get; init; }
    public bool FlipX { get; init; }
    public bool FlipY { get; init; }
    public bool Background { get; init; }
    public int Pen { get; init; }
    public float[]? Dash { get; init; }
    /// <summary>
    /// Rotation centre in page pixels; GetInkBoxes rotates every collected point about it by Angle
    /// degrees.
    /// </summary>
    public (int X, int Y) Pivot { get; init; }
    public double Angle { get; init; }
    /// <summary>
    /// Every millimetre conversion divides by Dpi; a zero value makes PixelMm infinite.
    /// </summary>
    public required double Dpi { get; init; }
    /// <summary>Есть ли декодированное изображение; без него геометрии нет.</summary>
    public required bool HasImage { get; init; }
    /// <summary>
    /// ContentOutline and MapToMm divide by these, so they must be non-zero whenever HasImage is
    /// true.
    /// </summary>
    public int ImageWidth { get; init; }
    public int ImageHeight { get; init; }
    /// <summary>
    /// The frame edges are expected already ordered; the factory stores min and max of each side.
    /// </summary>
    public int FrameLeft { get; init; }
    public int FrameTop { get; init; }
    public int FrameRight { get; init; }
    public int FrameBottom { get; init; }

    /// <summary>Размер пикселя в мм.</summary>
    public double PixelMm => 25.4 / Dpi;

    /// <summary>
    /// Рамка объекта в миллиметрах страницы. null — нет фона, рамка пуста или нет изображения.
    /// </summary>
    public double[]? GetFrameMm()
    {
        // A frame with zero width or zero height gives null instead of a degenerate rectangle.
        if (!HasImage || !Background || FrameLeft == FrameRight || FrameTop == FrameBottom)
            return null;
        return [FrameLeft * PixelMm, FrameTop * PixelMm, FrameRight * PixelMm, FrameBottom * PixelMm];
    }

    /// <summary>Габарит изображения в миллиметрах страницы.</summary>
    public double[] GetBoundsMm() => [Left * PixelMm, Top * PixelMm, Right * PixelMm, Bottom * PixelMm];

    /// <summary>Положение k-й границы пикселя изображения по оси в мм страницы с учётом зеркала.</summary>
    public double MapToMm(bool columns, int k) {
        // When columns is true the vertical axis is used: Top, Bottom, ImageHeight and FlipY.
        var lo = columns ? Top : Left;
        var span = columns ? Bottom - Top : Right - Left;
        var dim = columns ? (double)ImageHeight : ImageWidth;
        // Mirroring comes from the flag or from a negative size; XOR makes the two cancel.
        // Example: Left 100, Right 300, dim 4, k 1 gives 150 px, or 250 px when mirrored, then
        // times PixelMm.
        var flip = columns ? (FlipY ^ (Height < 0f)) : (FlipX ^ (Width < 0f));
        return (flip ? lo + span - k * span / dim : lo + k * span / dim) * PixelMm;
    }

    /// <summary>
    /// Example: X 100 and Width -40 give Left 60 and Right 100.
    /// </summary>
    private double Left => Math.Min(X, X + Width);
    private double Top => Math.Min(Y, Y + Height);
    private double Right => Math.Max(X, X + Width);
    private double Bottom => Math.Max(Y, Y + Height);

    /// <summary>Контур габарита с учётом зеркала по осям.</summary>
    public List<OutlinePoint> BuildOutline()
    {
        var x0 = Math.Min(X, X + Width);
        var y0 = Math.Min(Y, Y + Height);
        var x1 = x0 + Math.Abs(Width);
        var y1 = y0 + Math.Abs(Height);
        // A mirrored axis swaps the start and end corners, and the edge labels below are swapped
        // to match.
        var (a, b) = FlipX ? (x1, x0) : (x0, x1);
        var (c, d) = FlipY ? (y1, y0) : (y0, y1);
        var uw = FlipX ? StringTable.Text464() : StringTable.Text463();
        var ue = FlipX ? StringTable.Text463() : StringTable.Text464();
        var un = FlipY ? StringTable.Text466() : StringTable.Text465();
        var us = FlipY ? StringTable.Text465() : StringTable.Text466();
        return GeometryHelper.OutlineKeys(a, c, b, d, uw, un, ue, us);
    }

    /// <summary>Штрихи контура габарита.</summary>
    public Dictionary<string, List<(int, int)>> BuildDashPaths()
        => GeometryHelper.PenKeys(BuildOutline(), Dash, Pen);

    /// <summary>Габарит в пикселях страницы.</summary>
    public (int X1, int Y1, int X2, int Y2) GetPixelBounds()
        => (GeometryHelper.Px(Left), GeometryHelper.Px(Top), (int)Math.Floor(Right + 1e-9), (int)Math.Floor(Bottom + 1e-9));

    /// <summary>
    /// Охват всего, что рисуется (фон, содержимое, штрих), в миллиметрах страницы
    /// с учётом поворота вокруг <see cref="Pivot"/> и обрезкой по размеру страницы.
    /// null — нет изображения или охват пуст.
    /// </summary>
    public double[]? GetInkBoxes(double designWMm, double designHMm, bool intaglio)
    {
        if (!HasImage) return null;
        // boxes holds one pixel rectangle per outline for the unrotated case; points keeps the raw
        // corners for the rotated case.
        var boxes = new List<(double X1, double Y1, double X2, double Y2)>();
        var points = new List<(double X, double Y)>();
        void AddOutline(IEnumerable<(double X, double Y)> outline, (double X1, double Y1, double X2, double Y2)? pixels = null)
        {
            var keys = outline.ToList();
            points.AddRange(keys);
            // Without explicit pixels, the box is the pixel-rounded extremes of the outline.
            boxes.Add(pixels ?? (GeometryHelper.Px(keys.Min(p => p.X)), GeometryHelper.Px(keys.Min(p => p.Y)), GeometryHelper.Px(keys.Max(p => p.X)), (double)GeometryHelper.Px(keys.Max(p => p.Y))));
        }
        // Uses the same condition as GetFrameMm, so the frame counts only when a background is
        // actually drawn.
        if (Background && FrameLeft != FrameRight && FrameTop != FrameBottom)
            AddOutline(new[] { ((double)FrameLeft, (double)FrameTop), (FrameRight, FrameTop), (FrameRight, FrameBottom), (FrameLeft, FrameBottom) });
        if (intaglio) {
            var content = ContentOutline();
            var pixels = GetPixelBounds();
            var minX = content.Min(p => p.X);
            var minY = content.Min(p => p.Y);
            var maxX = content.Max(p => p.X);
            var maxY = content.Max(p => p.Y);
            // The content edge moves inward only when the content starts strictly inside the box,
            // for example after mirroring. minX 10.3 gives column 11. The 1e-9 keeps values such
            // as 9.9999999999 from flooring down to 9.
            var left = minX > Left + 1e-9 ? Math.Max(pixels.X1, (int)Math.Floor(minX + 1e-9) + 1) : pixels.X1;
            var top = minY > Top + 1e-9 ? Math.Max(pixels.Y1, (int)Math.Floor(minY + 1e-9) + 1) : pixels.Y1;
            // The right and bottom edges are clamped to GetPixelBounds, so the content box never
            // exceeds the image box.
            AddOutline(content, ((double)left, (double)top, (double)Math.Min(pixels.X2, GeometryHelper.Px(maxX)), (double)Math.Min(pixels.Y2, GeometryHelper.Px(maxY))));
        }
        // The stroke is centred on the box edge, so it widens the box by half the pen on each
        // side: Pen 3 gives 1.5.
        if (Pen > 0) {
            var e = Pen / 2.0;
            AddOutline(new[] { (Left - e, Top - e), (Right + e, Top - e), (Right + e, Bottom + e), (Left - e, Bottom + e) });
        }
        // With no drawn frame, no intaglio and no pen, nothing is drawn and the result is null.
        if (boxes.Count == 0) return null;
        double px0, py0, px1, py1;
        // Only the unrotated path uses the clamped per-outline boxes; the rotated path uses the
        // unclamped points.
        if (Angle == 0d) {
            px0 = boxes.Min(b => b.X1); py0 = boxes.Min(b => b.Y1);
            px1 = boxes.Max(b => b.X2); py1 = boxes.Max(b => b.Y2);
        } else { // охват после поворота вокруг Pivot
            // This is the standard rotation about Pivot: at 90 degrees, the point (Pivot.X + 1,
            // Pivot.Y) maps to (Pivot.X, Pivot.Y + 1).
            var cos = Math.Cos(Angle * Math.PI / 180); var sin = Math.Sin(Angle * Math.PI / 180);
            var rot = points.Select(p => (
                Pivot.X + (p.X - Pivot.X) * cos - (p.Y - Pivot.Y) * sin,
                Pivot.Y + (p.X - Pivot.X) * sin + (p.Y - Pivot.Y) * cos)).ToList();
            px0 = GeometryHelper.Px(rot.Min(p => p.Item1)); py0 = GeometryHelper.Px(rot.Min(p => p.Item2));
            px1 = GeometryHelper.Px(rot.Max(p => p.Item1)); py1 = GeometryHelper.Px(rot.Max(p => p.Item2));
        }
        px0 = Math.Max(0, px0); py0 = Math.Max(0, py0);
        // The page size in pixels is rounded up: 210 mm at 96 dpi is 793.7, giving 794.
        px1 = Math.Min(Math.Ceiling(designWMm * Dpi / 25.4), px1); py1 = Math.Min(Math.Ceiling(designHMm * Dpi / 25.4), py1);
        // Clipping can leave the extent empty, for example when it lies entirely off the page;
        // this returns null.
        return px0 >= px1 || py0 >= py1 ? null : [px0 * PixelMm, py0 * PixelMm, px1 * PixelMm, py1 * PixelMm];
    }

    /// <summary>Контур содержимого изображения внутри габарита с учётом зеркала.</summary>
    private List<(double X, double Y)> ContentOutline()
    {
        var x0 = Left; var y0 = Top; var x1 = Right; var y1 = Bottom;
        // uw and uh are page pixels per image pixel along each axis.
        var uw = (x1 - x0) / ImageWidth; var uh = (y1 - y0) / ImageHeight;
        // Only when one image pixel spans more than one page pixel is the far edge pulled in from
        // the box edge.
        var wide = uw > 1d; var tall = uh > 1d;
        var cx1 = wide ? x0 + (ImageWidth - 1 + InkReach) * uw : x1;
        var cy1 = tall ? y0 + (ImageHeight - 1 + InkReach) * uh : y1;
        var pts = new List<(double X, double Y)> { ((double)x0, (double)y0), (cx1, y0) };
        // The curve runs from t 0, where i = InkReach and j = 0, to t 40, where i = 0 and j =
        // InkReach. It therefore starts at (cx1, start of the last row) and ends at (start of the
        // last column, cy1).
        if (wide && tall)
            for (var t = 0; t <= 40; t++) { var i = InkReach * (1 - (double)t / 40); var j = 1 - 0.4529411764705882 / (1 - i);
                pts.Add(((double)x0 + (ImageWidth - 1 + i) * uw, (double)y0 + (ImageHeight - 1 + j) * uh)); }
        else
            pts.Add((cx1, cy1));
        // The points run top-left, top-right, then the corner or curve, then bottom-left.
        pts.Add(((double)x0, cy1));
        // Mirroring reflects each point about the box centre, using x0 + x1 - x.
        if (FlipX ^ (Width < 0f)) pts = pts.Select(p => (x0 + x1 - p.X, p.Y)).ToList();
        if (FlipY ^ (Height < 0f)) pts = pts.Select(p => (p.X, y0 + y1 - p.Y)).ToList();
        return pts;
    }
}
