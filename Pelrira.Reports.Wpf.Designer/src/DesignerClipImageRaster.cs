/*
 * Renders one report object through Skia at 144 DPI and hands the result to WPF as a frozen
 * `BitmapSource`, together with its placement in 96 DPI device-independent units. `Render` first
 * checks that the geometry survives conversion to float, then tries to open the snapshot's encoded
 * bytes with `SKCodec`. When there are no bytes or no codec, it returns a transparent 1x1 bitmap
 * stretched over the object's box. Otherwise it finds the drawn bounds, widens them for stroke and
 * fill, snaps them outward to whole pixels, checks the memory budget, paints a one-object document
 * and copies the pixels out. `CheckBudget` runs before every allocation and throws
 * `DesignerClipAllocationException` when a limit is exceeded.
 */
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Rendering;
using SkiaSharp;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>Pixel-exact 144 DPI raster for a stroke-expanded clip; not an optimized alpha shape mask.</summary>
sealed record DesignerClipImageRaster(BitmapSource Source, Rect LocalBounds)
{
    /// <summary>
    /// 144 DPI is two pixels per point, matching the `Scale(2, 2)` used for drawing; encoded input
    /// is capped at 32 MiB.
    /// </summary>
    internal const double Dpi = 144; internal const long MaxEncodedBytes = 32L * 1024 * 1024;
    /// <summary>
    /// Four bytes per Pbgra32 pixel, computed in long; for example, 100x50 pixels retain 20,000
    /// bytes.
    /// </summary>
    internal long RetainedPixelBytes => (long)Source.PixelWidth * Source.PixelHeight * 4L;
    /// <summary>
    /// Negative lengths are rejected along with lengths above `MaxEncodedBytes`.
    /// </summary>
    internal static void CheckEncodedLength(long bytes)
    { if (bytes < 0 || bytes > MaxEncodedBytes) throw new DesignerClipAllocationException("Clip path data exceeds the supported embedded image limit."); }
    /// <summary>
    /// Output and source sizes are in pixels; the same rules apply to both.
    /// </summary>
    internal static void CheckBudget(double width, double height, double sourceWidth, double sourceHeight, long encodedBytes)
    {
        CheckEncodedLength(encodedBytes);
        if (!double.IsFinite(width) || !double.IsFinite(height) || !double.IsFinite(sourceWidth) || !double.IsFinite(sourceHeight) || width < 1 || height < 1 || sourceWidth < 1 || sourceHeight < 1) throw new DesignerClipAllocationException("Clip output or source dimensions are invalid.");
        // Each side may be at most 16384 and each area at most 16,777,216 pixels. The estimate
        // counts eight output-sized and four source-sized 4-byte buffers plus the encoded bytes.
        // For example, a 2000x2000 output and a 1000x1000 source give 128,000,000 + 16,000,000
        // bytes, under 512 MiB.
        if (width > 16384 || height > 16384 || sourceWidth > 16384 || sourceHeight > 16384 || width * height > 16777216 || sourceWidth * sourceHeight > 16777216 || 8 * width * height * 4 + 4 * sourceWidth * sourceHeight * 4 + encodedBytes > 512.0 * 1048576)
            throw new DesignerClipAllocationException($"Clip raster would retain more than 144 DPI 512 MiB budget (output {width}x{height}, source {sourceWidth}x{sourceHeight}).");
    }
    internal static DesignerClipImageRaster Render(DesignerImageSourceSnapshot snapshot)
    {
        var item = snapshot.RenderObject;
        // Skia works in float, so a double that overflows when cast would break the drawing maths.
        foreach (var value in new[] { item.Width, item.Height, item.StrokeWidth })
            if (!double.IsFinite(value) || !float.IsFinite((float)value)) throw new DesignerClipAllocationException("Clip geometry is not finite within renderer precision.");
        var bytes = snapshot.EncodedBytes;
        // Null or empty bytes give no data, and bytes no codec recognises give a null codec; both
        // take the placeholder path.
        using var data = bytes is { Length: > 0 } ? SKData.CreateCopy(bytes) : null;
        using var codec = data is null ? null : SKCodec.Create(data);
        if (codec is null)
        {
            // Millimetres to 144 DPI pixels with a 0.1 mm floor, used only for the budget check;
            // 25.4 mm gives 144 px.
            var w = Math.Ceiling(Math.Max(.1, Math.Abs(item.Width)) / 25.4 * Dpi);
            var h = Math.Ceiling(Math.Max(.1, Math.Abs(item.Height)) / 25.4 * Dpi);
            CheckBudget(w, h, 1, 1, snapshot.EncodedBytes?.Length ?? 0);
            var emptyPixels = BitmapSource.Create(1, 1, Dpi, Dpi, System.Windows.Media.PixelFormats.Pbgra32, null, new byte[4], 4);
            emptyPixels.Freeze();
            // Bounds use absolute sizes converted to DIP and are at least 1; for example, 25.4 mm
            // becomes 96 DIP.
            return new(emptyPixels, new Rect(0, 0, Math.Max(1, Math.Abs(item.Width) * 96 / 25.4), Math.Max(1, Math.Abs(item.Height) * 96 / 25.4)));
        }
        var info = codec.Info;
        var encodedBytes = snapshot.EncodedBytes!.Length;
        const double ppi = 144;
        // The source dimensions are checked with a 1x1 placeholder output, so an oversized source
        // fails before any bounds work.
        CheckBudget(1, 1, info.Width, info.Height, encodedBytes);
        // The object size in points, kept signed; the fill extension below uses its sign.
        var gdw = (float)UnitConverter.MmToPoint(item.Width); var gdh = (float)UnitConverter.MmToPoint(item.Height);
        SKRect rect;
        // Bounds come back in points, because they are doubled below to reach pixels.
        try { rect = ReportImages.ImageRenderer.ComputeImageBounds(item, info.Width, info.Height, 0, 0, gdw, gdh, SKMatrix.CreateScale(2, 2)); }
        catch (InvalidOperationException ex) { throw new DesignerClipAllocationException("Clip geometry cannot be resolved from the source: " + ex.Message); }
        // Half the stroke width in points pads each side, but only for a positive width and a
        // visible stroke colour, which defaults to black.
        var pad = item.StrokeWidth > 0 && Color(item.StrokeColor, SKColors.Black).Alpha > 0 ? UnitConverter.MmToPoint(item.StrokeWidth) / 2 : 0d;
        var left = rect.Left - pad; var top = rect.Top - pad; var right = rect.Right + pad; var bottom = rect.Bottom + pad;
        // A visible fill widens the bounds to the full object box from 0 to the signed size,
        // whichever way it extends.
        if (item.FillEnabled && Color(item.FillColor, SKColors.Transparent).Alpha > 0) { left = Math.Min(left, Math.Min(0, gdw)); top = Math.Min(top, Math.Min(0, gdh)); right = Math.Max(right, Math.Max(0, gdw)); bottom = Math.Max(bottom, Math.Max(0, gdh)); }
        // Points become pixels rounded outward, plus a 2 px margin: left 10.3 pt gives 18 and
        // right 50.1 pt gives 103, so the bitmap is 85 px wide.
        left = Math.Floor(left * 2) - 2; top = Math.Floor(top * 2) - 2; right = Math.Ceiling(right * 2) + 2; bottom = Math.Ceiling(bottom * 2) + 2;
        CheckBudget(right - left, bottom - top, info.Width, info.Height, encodedBytes);
        if (!float.IsFinite((float)left) || !float.IsFinite((float)top)) throw new DesignerClipAllocationException("Clip source bounds exceed renderer coordinate precision.");
        using var canvasImage = new SKBitmap((int)(right - left), (int)(bottom - top), SKColorType.Bgra8888, SKAlphaType.Premul);
        // Translate comes before Scale, so a point p lands on pixel 2p − left, which puts the
        // padded bounds at the bitmap origin.
        using (var canvas = new SKCanvas(canvasImage)) { canvas.Clear(SKColors.Transparent); canvas.Translate((float)-left, (float)-top); canvas.Scale(2, 2);
            SkiaPagePainter.DrawPageLicensed(canvas, new ReportDocument { Objects = [item] }, new PdfRenderOptions(), System.Threading.CancellationToken.None, null);
        }
        // Bgra8888 premultiplied has the same byte layout as Pbgra32, so the pixel span copies
        // across directly with Skia's row stride.
        var pixels = BitmapSource.Create(canvasImage.Width, canvasImage.Height, Dpi, Dpi, System.Windows.Media.PixelFormats.Pbgra32, null, canvasImage.GetPixelSpan().ToArray(), canvasImage.RowBytes);
        pixels.Freeze();
        // Pixels return to DIP at 96/144: left 18 px becomes 12 DIP, and a width of 85 px becomes
        // about 56.67 DIP.
        return new(pixels, new(left * 96 / ppi, top * 96 / ppi, canvasImage.Width * 96d / ppi, canvasImage.Height * 96d / ppi));
    }
    /// <summary>
    /// Unparseable or missing colour text takes the given fallback.
    /// </summary>
    static SKColor Color(string? value, SKColor fallback) => ReportImages.ColorParser.Parse(value, fallback);
}
