/*
 * Draws one barcode report object with the Skia barcode renderer onto a transparent SKBitmap that
 * has a text reserve on every side. While any ink reaches the right or bottom reserve strip, it
 * grows the bitmap and draws again. The finished bitmap goes through PNG into a System.Drawing
 * Bitmap, returned with its bounds in millimetres relative to the object's origin. IsInputError
 * separates exceptions caused by the object's data from other failures. Each raster owns its
 * Bitmap, and Dispose releases it.
 */
using System.Drawing;
using System.Reflection;
using App.Pdf.Strings;
using Pelrira.BarCode.Skia;
using Pelrira.Reports.Maui.Engine.Barcodes;
using Pelrira.Reports.Maui.Engine.Core;
using SkiaSharp;

namespace Pelrira.Reports.WindowsServer;

/// <summary>
/// Rasterizes a single barcode object onto a transparent Bitmap,
/// reusing <see cref="PelriraBarcodeSkiaRenderer"/>.
/// </summary>
public sealed class BarcodeObjectRaster : IDisposable
{
    public Bitmap Bitmap { get; }
    /// <summary>
    /// The origin is negative by the text reserve, so the object's own top-left sits at (0,0).
    /// </summary>
    public RectangleF LocalBoundsMm { get; }
    private BarcodeObjectRaster(Bitmap bitmap, RectangleF localBoundsMm) { Bitmap = bitmap; LocalBoundsMm = localBoundsMm; }
    public void Dispose() => Bitmap.Dispose();

    /// <summary>
    /// PostalCustomer height comes from the postal customer point value rather than the stored height; a
    /// value of 10 gives the 3.6 mm full bar.
    /// </summary>
    internal static double GetHeightMm(ReportObject item) => item.Kind == ReportObjectKind.Barcode && item.BarcodeKind == BarcodeKind.PostalCustomer
        ? 3.6 * item.PostalCustomerPoint / 10d
        : item.Height;

    /// <param name="item">A Barcode object.</param>
    /// <param name="dpi">
    /// Rasterization resolution for the bitmap.
    /// Must be in [72, 600].
    /// </param>
    public static BarcodeObjectRaster Render(ReportObject item, float dpi = 144f)
        => Render(item, dpi, 72f / dpi);

    /// <summary>
    /// Draws with no sub-pixel phase offset.
    /// </summary>
    public static BarcodeObjectRaster Render(ReportObject item, float dpi, float zeroWidthModulePt)
        => Render(item, dpi, zeroWidthModulePt, 0f, 0f);

    /// <summary>
    /// phaseX and phaseY shift the drawing by pixel fractions; a nonzero phaseX also snaps the
    /// width to whole pixels and hardens edges.
    /// </summary>
    public static BarcodeObjectRaster Render(ReportObject item, float dpi, float zeroWidthModulePt, float phaseX, float phaseY)
    {
        if (item.Kind != ReportObjectKind.Barcode) throw new ArgumentException(StringTable.GetString195(), StringTable.GetString158());
        if (float.IsNaN(dpi) || dpi < 72f || dpi > 600f) throw new ArgumentOutOfRangeException(StringTable.GetString159());
        if (phaseX != 0f)
        {
            // Works on a clone so the caller's object keeps its width.
            item = item.Clone(false);
            // Rounds the width up to whole pixels: 30 mm at 144 dpi is 170.08 px, so 171 px, or
            // 30.1625 mm; the 1e-6 keeps exact pixel counts from going up.
            item.Width = Math.Ceiling(item.Width * dpi / 25.4 - 1e-6) * 25.4 / dpi;
        }
        // Three times the text font size in pixels, and at least 8: an 8 pt font at 144 dpi gives
        // 48.
        var textReserve = Math.Max(8, (int)Math.Ceiling(item.BarcodeTextFontSizePt * dpi / 72d * 3));
        // checked turns huge sizes into OverflowException; Abs lets negative sizes still size the
        // bitmap.
        var designWidth = checked((int)Math.Ceiling(Math.Abs(item.Width) * dpi / 25.4));
        var designHeight = checked((int)Math.Ceiling(Math.Abs(item.Height) * dpi / 25.4));
        // QRCode is drawn square, using the shorter side of the design box.
        var foregroundWidth = item.BarcodeKind == BarcodeKind.QRCode ? Math.Min(designWidth, designHeight) : designWidth;
        var foregroundHeight = item.BarcodeKind == BarcodeKind.QRCode ? Math.Min(designWidth, designHeight) : designHeight;
        var width = checked(Math.Max(1, foregroundWidth) + 2 * textReserve);
        var height = checked(Math.Max(1, foregroundHeight) + 2 * textReserve);
        const int maximumPixelsPerDimension = 16384;
        const long maximumPixels = 16777216L;
        // Ends only by return or throw; each pass rebuilds the bitmap at the enlarged size.
        for (;;)
        {
            // Checked on every pass, so repeated growth stops with an ArgumentException.
            if (width > maximumPixelsPerDimension || height > maximumPixelsPerDimension || (long)width * height > maximumPixels) throw new ArgumentException(StringTable.GetString196());
            using var bitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using (var g = new SKCanvas(bitmap))
            {
                g.Clear(SKColors.Transparent);
                // Pixel offset first, then the scale, so drawing units are points starting at the
                // reserve corner.
                g.Translate(textReserve + phaseX, textReserve + phaseY);
                g.Scale(dpi / 72f);
                PelriraBarcodeSkiaRenderer.Draw(g, item, 0, 0, (float)(item.Width * 72d / 25.4), (float)(item.Height * 72d / 25.4), 0.12f, zeroWidthModulePt, dpi / 72f);
                g.Flush();
                // Alpha below 128 becomes transparent and anything else fully opaque, so shifted
                // bars get hard edges.
                if (phaseX != 0f) for (var y = 0; y < height; y++) for (var x = 0; x < width; x++)
                {
                    var ink = bitmap.GetPixel(x, y); if (ink.Alpha > 0 && ink.Alpha < byte.MaxValue) bitmap.SetPixel(x, y, ink.Alpha < 128 ? SKColors.Transparent : ink.WithAlpha(byte.MaxValue));
                }
                // Ink in the right or bottom reserve strip means the drawing may have been cut
                // off.
                var expandRight = BarcodeFramePadding(bitmap, Math.Max(0, width - textReserve), 0, width, height);
                var expandBottom = BarcodeFramePadding(bitmap, 0, Math.Max(0, height - textReserve), width, height);
                if (expandRight || expandBottom)
                {
                    // Grows by the larger of twice the reserve or half the size: width 267 with
                    // reserve 48 becomes 400.
                    if (expandRight) width = checked(width + Math.Max(textReserve * 2, width / 2));
                    if (expandBottom) height = checked(height + Math.Max(textReserve * 2, height / 2));
                    continue;
                }
                // The PNG round trip yields a GDI+ image; new Bitmap copies it, so the stream and
                // source can be disposed.
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                using (var stream = new MemoryStream(data.ToArray()))
                using (var source = Image.FromStream(stream))
                {
                    var raster = new Bitmap(source);
                    raster.SetResolution(dpi, dpi);
                    var scale = 25.4f / dpi;
                    // Pixels to millimetres at 25.4/dpi each.
                    return new BarcodeObjectRaster(raster, new RectangleF(-textReserve * scale, -textReserve * scale, width * scale, height * scale));
                }
            }
        }
    }

    /// <summary>
    /// Distinguishes caller contract failures from implementation
    /// faults when the shared renderer throws.
    /// </summary>
    public static bool IsInputError(Exception exception)
    {
        // These kinds never count as input errors.
        if (exception is null or OutOfMemoryException or OperationCanceledException) return false;
        var barcode = typeof(Code128).Assembly;
        var throwSite = exception.TargetSite?.DeclaringType;
        // An argument error thrown directly from a method of the Skia renderer.
        if (exception is ArgumentException && throwSite == typeof(PelriraBarcodeSkiaRenderer)) return true;
        if (exception is ApplicationException && exception.GetType().Namespace == StringTable.GetString197() && exception.GetType().Assembly == barcode) return true;
        // A plain Exception counts only when it was thrown inside the assembly that holds Code128.
        if (exception.GetType() == typeof(Exception)) return throwSite?.Assembly == barcode;
        return false;
    }

    /// <summary>
    /// True at the first pixel with any alpha inside [left,right) by [top,bottom); false if the
    /// whole strip is empty.
    /// </summary>
    private static bool BarcodeFramePadding(SKBitmap bitmap, int left, int top, int right, int bottom)
    {
        for (var y = top; y < bottom; y++) for (var x = left; x < right; x++) if (bitmap.GetPixel(x, y).Alpha != 0) return true;
        return false;
    }
}
