using System.Drawing;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.WindowsServer;
using ReportImages;

namespace App.Pdf;

internal static class BitmapSupport
{
    private const long MaximumEncodedBytes = 32L << 20;
    private const long MaximumBmpBytes = 67174400L;
    private static bool IsBmpSignature(byte[] bytes) => bytes.Length >= 2 && bytes[0] == 0x42 && bytes[1] == 0x4D;

    private static float MmToPixel600(float mm)
    {
        var pixels = mm * 23.622047f;
        var whole = (float)Math.Truncate(pixels);
        // Rounds half away from zero; 1 mm is 23.62 pixels at 600 dpi, which gives 24.
        return Math.Abs(pixels - whole) > 0.5f ? whole + Math.Sign(pixels) : whole;
    }

    /// <summary>
    /// An image object whose data is larger than the encoded limit, or a BMP larger than the BMP
    /// limit, is not embedded as it is: the part of the page it covers is drawn at 600 dpi and
    /// handed to draw with that area in 600 dpi pixels of the page. Returns false for every other
    /// object, which is then drawn the usual way.
    /// </summary>
    internal static bool TryDrawOversized(ReportObject item, SizeF pageMm, Action<Bitmap, RectangleF> draw)
    {
        if (item.Kind != ReportObjectKind.Image || ImageRenderer.ReadImageBytes(item) is not { } bytes
            || bytes.LongLength <= MaximumEncodedBytes && !(IsBmpSignature(bytes) && bytes.LongLength > MaximumBmpBytes))
        {
            return false;
        }

        // The object's box turned about its bottom-left corner, cut to the page.
        var corners = new[] { new PointF((float)item.X, (float)item.Y), new PointF((float)(item.X + item.Width), (float)item.Y), new PointF((float)item.X, (float)(item.Y + item.Height)), new PointF((float)(item.X + item.Width), (float)(item.Y + item.Height)) };
        using (var rotation = new System.Drawing.Drawing2D.Matrix())
        {
            rotation.RotateAt((float)item.Rotation, new PointF((float)item.X, (float)(item.Y + item.Height)));
            rotation.TransformPoints(corners);
        }
        var covered = RectangleF.Intersect(RectangleF.FromLTRB(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Max(p => p.X), corners.Max(p => p.Y)), new RectangleF(0f, 0f, pageMm.Width, pageMm.Height));
        if (covered.Width <= 0 || covered.Height <= 0)
        {
            return true;
        }

        var area = RectangleF.FromLTRB(MmToPixel600(covered.Left), MmToPixel600(covered.Top), MmToPixel600(covered.Right), MmToPixel600(covered.Bottom));
        using var bitmap = new Bitmap(Math.Max(1, (int)area.Width), Math.Max(1, (int)area.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        bitmap.SetResolution(600f, 600f);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.Clear(Color.Transparent);
            // Hundredths of an inch, with the area's corner on the bitmap's.
            graphics.ScaleTransform(6f, 6f);
            graphics.TranslateTransform(-area.X / 6f, -area.Y / 6f);
            GdiPageRenderer.DrawObject(graphics, item);
        }
        draw(bitmap, area);
        return true;
    }
}
