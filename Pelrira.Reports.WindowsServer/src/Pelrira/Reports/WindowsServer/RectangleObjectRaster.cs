/*
 * Draws one rectangle object at the origin without rotation into a transparent premultiplied ARGB
 * bitmap, using the page renderer's rectangle drawing. The bitmap covers the rectangle plus a
 * border wide enough for the stroke, and the bounds report that border as a negative origin in
 * millimetres. The caller owns the result and must dispose it.
 */
using System.Drawing;
using System.Drawing.Imaging;
using App.Pdf;
using App.Pdf.Strings;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.WindowsServer;

/// <summary>
/// Transparent standalone raster for a rectangle. It reuses
/// GdiPageRenderer.DrawRectangle on the same kind of canvas as page output.
/// </summary>
public sealed class RectangleObjectRaster : IDisposable
{
    public Bitmap Bitmap { get; }
    /// <summary>Outer local bounds including the stroke margin; origin may be negative.</summary>
    public RectangleF LocalBoundsMm { get; }
    private RectangleObjectRaster(Bitmap bitmap, RectangleF localBoundsMm) { Bitmap = bitmap; LocalBoundsMm = localBoundsMm; }
    public void Dispose() => Bitmap.Dispose();

    public static RectangleObjectRaster Render(ReportObject item, float dpi = 144f)
    {
        if (item.Kind != ReportObjectKind.Rectangle) throw new ArgumentException(StringTable.GetString198(), StringTable.GetString158());
        if (!Helpers.IsFinite(dpi) || dpi < 72 || dpi > 600) throw new ArgumentOutOfRangeException(StringTable.GetString159());
        // Half the stroke width, or 1.5 times it for double lines, plus one pixel in mm: a 0.5 mm
        // single stroke at 144 dpi gives 0.426 mm, which is 2.42 px, so the border is 3 pixels.
        var stroke = Math.Max(0, item.StrokeWidth) * (LineGeometry.IsDouble(item) ? 1.5 : 0.5) + 25.4 / dpi;
        var border = checked((int)Math.Ceiling((stroke) * dpi / 25.4));
        // Sizes below 0.1 mm, negative ones included, are drawn as 0.1 mm.
        var widthPixel = checked((int)Math.Ceiling(Math.Max(0.1, item.Width) * dpi / 25.4) + 2 * border);
        var heightPixel = checked((int)Math.Ceiling(Math.Max(0.1, item.Height) * dpi / 25.4) + 2 * border);
        const int maximumPixelsPerDimension = 16384;
        const long maximumPixels = 16777216L;
        if (widthPixel > maximumPixelsPerDimension || heightPixel > maximumPixelsPerDimension || (long)widthPixel * heightPixel > maximumPixels) throw new ArgumentException(StringTable.GetString199());
        var bitmap = new Bitmap(widthPixel, heightPixel, PixelFormat.Format32bppPArgb);
        try
        {
            bitmap.SetResolution(dpi, dpi);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Transparent);
                // The pixel offset goes in before the scale; dpi/100 makes one unit a hundredth of
                // an inch.
                g.TranslateTransform(border, border);
                g.ScaleTransform(dpi / 100f, dpi / 100f);
                // The clone keeps the caller's position and rotation unchanged while the rectangle
                // is drawn at the origin.
                var authored = item.Clone(false);
                authored.X = 0;
                authored.Y = 0;
                authored.Rotation = 0;
                GdiPageRenderer.DrawRectangle(g, authored);
            }
            var scale = 25.4f / dpi;
            return new RectangleObjectRaster(bitmap, new RectangleF(-border * scale, -border * scale, widthPixel * scale, heightPixel * scale));
        }
        catch { bitmap.Dispose(); throw; }
    }
}
