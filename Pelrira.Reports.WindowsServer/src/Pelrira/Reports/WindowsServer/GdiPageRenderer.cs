using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using App.Pdf;
using App.Pdf.Strings;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Rendering;
using ReportImages;
using SkiaSharp;

namespace Pelrira.Reports.WindowsServer;

/// <summary>
/// Draws report pages and single report objects with System.Drawing, through the GDI renderers of
/// App.Pdf (text, lines, art text) and the barcode raster. The Graphics it draws on counts in
/// hundredths of an inch, as a printer page does; every renderer converts millimetres to the
/// device pixels of that Graphics itself.
/// </summary>
public sealed class GdiPageRenderer
{
    private const float MmPerInch = 25.4f;

    /// <summary>
    /// A raster of one object and where it lies, in millimetres from the object's origin.
    /// Disposing it disposes the bitmap.
    /// </summary>
    public sealed class ObjectRaster : IDisposable
    {
        internal ObjectRaster(Bitmap bitmap, RectangleF localBoundsMm)
        {
            Bitmap = bitmap;
            LocalBoundsMm = localBoundsMm;
        }

        public Bitmap Bitmap { get; }
        public RectangleF LocalBoundsMm { get; }
        public void Dispose() => Bitmap.Dispose();
    }

    /// <summary>
    /// The whole page on white at the given resolution, with the trial mark while the engine is in
    /// trial. Objects that fail to draw are skipped, as on the vector page.
    /// </summary>
    public Bitmap RenderDocumentFlagged(ReportDocument page, float dpi)
    {
        var bitmap = CreateBitmap(page.WidthMm, page.HeightMm, dpi);
        try
        {
            using var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.White);
            graphics.ScaleTransform(dpi / 100f, dpi / 100f);
            DrawPage(graphics, page);
            return bitmap;
        }
        catch
        {
            bitmap.Dispose();
            throw;
        }
    }

    /// <summary>
    /// The object drawn at the origin without rotation, on a transparent bitmap covering rectMm,
    /// which is given in millimetres from the object's origin. Callers place and rotate it.
    /// </summary>
    public Bitmap RenderOriginBitmap(ReportObject item, float dpi, RectangleF rectMm)
    {
        var bitmap = CreateBitmap(rectMm.Width, rectMm.Height, dpi);
        try
        {
            using var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.Transparent);
            graphics.ScaleTransform(dpi / 100f, dpi / 100f);
            // Millimetres to hundredths of an inch, so the area's corner lands on the bitmap's.
            graphics.TranslateTransform(-rectMm.X * 100f / MmPerInch, -rectMm.Y * 100f / MmPerInch);
            DrawObject(graphics, AtOrigin(item));
            return bitmap;
        }
        catch
        {
            bitmap.Dispose();
            throw;
        }
    }

    /// <summary>The object's own box, drawn at the origin without rotation.</summary>
    public Bitmap RenderObjectBitmap(ReportObject item, float dpi)
        => RenderOriginBitmap(item, dpi, new RectangleF((float)Math.Min(0d, item.Width), (float)Math.Min(0d, item.Height), (float)Math.Abs(item.Width), (float)Math.Abs(item.Height)));

    /// <summary>
    /// An image object drawn at its own laid-out size rather than clipped to its box; clip, in
    /// millimetres from the object's origin, limits the raster (the page, for the exporter).
    /// </summary>
    public ObjectRaster RenderAutoImageBitmap(ReportObject item, float dpi, RectangleF? clip)
    {
        var origin = AtOrigin(item);
        var bounds = ImageBoundsMm(origin) ?? new RectangleF(0f, 0f, (float)item.Width, (float)item.Height);
        if (clip is { } limit)
        {
            bounds = RectangleF.Intersect(bounds, limit);
        }

        var bitmap = CreateBitmap(bounds.Width, bounds.Height, dpi);
        try
        {
            using var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.Transparent);
            graphics.ScaleTransform(dpi / 100f, dpi / 100f);
            graphics.TranslateTransform(-bounds.X * 100f / MmPerInch, -bounds.Y * 100f / MmPerInch);
            var state = EnterPixelSpace(graphics);
            try
            {
                DrawImage(graphics, origin, clip);
            }
            finally
            {
                graphics.Restore(state);
            }

            return new ObjectRaster(bitmap, bounds);
        }
        catch
        {
            bitmap.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Draws the page's visible objects and the trial mark while the engine is in trial, on a
    /// Graphics counting in hundredths of an inch. Objects that fail to draw are skipped.
    /// </summary>
    public static void DrawPage(Graphics graphics, ReportDocument page)
    {
        foreach (var item in ReportRepeatLayout.Enumerate(page.Objects).Where(item => item.Visible && IsRenderable(item)))
        {
            try
            {
                DrawObject(graphics, item);
            }
            catch (Exception ex) when (IsRenderingException(ex))
            {
                // Objects that cannot be rendered are skipped.
            }
        }

        TrialMarkRenderer.DrawTrialMarkGdi(graphics, page.WidthMm, page.HeightMm);
    }

    /// <summary>
    /// Draws one object, in millimetres, on a Graphics counting in hundredths of an inch.
    /// </summary>
    public static void DrawObject(Graphics graphics, ReportObject item)
    {
        switch (item.Kind)
        {
            case ReportObjectKind.Text:
                TextRenderer.DrawWithPageTransform(graphics, item);
                break;
            case ReportObjectKind.Line:
                LineRenderer.DrawStrokedLine(graphics, item);
                break;
            case ReportObjectKind.Rectangle:
                DrawRectangle(graphics, item);
                break;
            case ReportObjectKind.Ellipse:
                DrawShape(graphics, item);
                break;
            case ReportObjectKind.ArtText:
                ArtTextRenderer.DrawArtText(graphics, item);
                break;
            case ReportObjectKind.Barcode:
                DrawBarcode(graphics, item);
                break;
            case ReportObjectKind.Image:
                var state = EnterPixelSpace(graphics);
                try
                {
                    var pixelsPerMm = graphics.DpiY / MmPerInch;
                    var box = new RectangleF(0f, 0f, (float)item.Width, (float)item.Height);
                    using var rotation = Rotation(item, pixelsPerMm);
                    graphics.MultiplyTransform(rotation);
                    DrawImage(graphics, item, box);
                }
                finally
                {
                    graphics.Restore(state);
                }

                break;
        }
    }

    /// <summary>Draws a rectangle object: fill or hatch, then its single or double stroke.</summary>
    public static void DrawRectangle(Graphics graphics, ReportObject item) => DrawShape(graphics, item);

    private static void DrawShape(Graphics graphics, ReportObject item)
    {
        var state = EnterPixelSpace(graphics);
        try
        {
            var pixelsPerMm = graphics.DpiY / MmPerInch;
            var bounds = new RectangleF((float)item.X * pixelsPerMm, (float)item.Y * pixelsPerMm, (float)item.Width * pixelsPerMm, (float)item.Height * pixelsPerMm);
            using var rotation = Rotation(item, pixelsPerMm);
            graphics.MultiplyTransform(rotation);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var (layer, layerBounds, fillLayer) in EnumerateStrokeLayers(item, bounds, pixelsPerMm))
            {
                using var path = item.Kind == ReportObjectKind.Ellipse ? new GraphicsPath() : BuildRoundedPath(layer, layerBounds, pixelsPerMm);
                if (item.Kind == ReportObjectKind.Ellipse)
                {
                    path.AddEllipse(layerBounds);
                }

                if (fillLayer && item.FillEnabled)
                {
                    var fillColor = WindowsServerPdfExporter.ParseWebColor(item.FillColor, Color.Transparent);
                    if (HatchPattern.Applies(item, fillColor.A > 0))
                    {
                        using var hatch = new HatchBrush(ToHatchStyle(item.HatchDensity), Color.FromArgb(255, 128, 128, 128), Color.Transparent);
                        graphics.FillPath(hatch, path);
                    }
                    else if (fillColor.A > 0)
                    {
                        using var brush = new SolidBrush(fillColor);
                        graphics.FillPath(brush, path);
                    }
                }

                if (item.StrokeWidth > 0)
                {
                    using var pen = new Pen(WindowsServerPdfExporter.ParseWebColor(item.StrokeColor, Color.Black), (float)item.StrokeWidth * pixelsPerMm);
                    ApplyStrokeStyle(pen, item);
                    graphics.DrawPath(pen, path);
                }
            }
        }
        finally
        {
            graphics.Restore(state);
        }
    }

    private static void DrawBarcode(Graphics graphics, ReportObject item)
    {
        var state = EnterPixelSpace(graphics);
        try
        {
            var pixelsPerMm = graphics.DpiY / MmPerInch;
            using var raster = BarcodeObjectRaster.Render(item, Helpers.Clamp(graphics.DpiY, 72f, 600f));
            var bounds = raster.LocalBoundsMm;
            var height = (float)BarcodeObjectRaster.GetHeightMm(item);
            // As on the PDF page, the barcode turns around its bottom-left corner.
            graphics.TranslateTransform((float)item.X * pixelsPerMm, ((float)item.Y + height) * pixelsPerMm);
            graphics.RotateTransform((float)item.Rotation);
            graphics.DrawImage(raster.Bitmap, bounds.X * pixelsPerMm, (bounds.Y - height) * pixelsPerMm, bounds.Width * pixelsPerMm, bounds.Height * pixelsPerMm);
        }
        finally
        {
            graphics.Restore(state);
        }
    }

    /// <summary>
    /// Draws an image object in device pixels at its place, clipped to clipMm (millimetres from
    /// the object's origin) when given. An object without an image draws nothing.
    /// </summary>
    private static void DrawImage(Graphics graphics, ReportObject item, RectangleF? clipMm)
    {
        var pixelsPerMm = graphics.DpiY / MmPerInch;
        float x = (float)item.X * pixelsPerMm, y = (float)item.Y * pixelsPerMm;
        var box = new RectangleF(x, y, (float)item.Width * pixelsPerMm, (float)item.Height * pixelsPerMm);
        if (IsLineImage(item))
        {
            if (item.StrokeWidth > 0)
            {
                using var linePen = new Pen(WindowsServerPdfExporter.ParseWebColor(item.StrokeColor, Color.Black), (float)item.StrokeWidth * pixelsPerMm);
                ApplyStrokeStyle(linePen, item);
                graphics.DrawLine(linePen, box.Left, box.Top, box.Right, box.Bottom);
            }

            return;
        }

        var bytes = ImageRenderer.ReadImageBytes(item);
        if (bytes is null)
        {
            return;
        }

        using var stream = new MemoryStream(bytes);
        using var image = Image.FromStream(stream);
        var bounds = ImageBoundsMm(item, image.Width, image.Height, out var flipH, out var flipV);
        var fillColor = WindowsServerPdfExporter.ParseWebColor(item.FillColor, Color.Transparent);
        if (item.FillEnabled && fillColor.A > 0)
        {
            using var fill = new SolidBrush(fillColor);
            graphics.FillRectangle(fill, Normalize(box));
        }

        var target = new RectangleF(x + bounds.X * pixelsPerMm, y + bounds.Y * pixelsPerMm, bounds.Width * pixelsPerMm, bounds.Height * pixelsPerMm);
        var clipState = graphics.Save();
        try
        {
            if (clipMm is { } clip)
            {
                graphics.SetClip(Normalize(new RectangleF(x + clip.X * pixelsPerMm, y + clip.Y * pixelsPerMm, clip.Width * pixelsPerMm, clip.Height * pixelsPerMm)), CombineMode.Intersect);
            }

            // A flipped image is mirrored about the centre of the place it is drawn in.
            var place = Normalize(target);
            graphics.TranslateTransform(place.X + place.Width / 2, place.Y + place.Height / 2);
            graphics.ScaleTransform(flipH ? -1f : 1f, flipV ? -1f : 1f);
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(image, -place.Width / 2, -place.Height / 2, place.Width, place.Height);
        }
        finally
        {
            graphics.Restore(clipState);
        }

        var strokeColor = WindowsServerPdfExporter.ParseWebColor(item.StrokeColor, Color.Black);
        if (item.StrokeWidth > 0 && strokeColor.A > 0)
        {
            using var pen = new Pen(strokeColor, (float)item.StrokeWidth * pixelsPerMm);
            ApplyStrokeStyle(pen, item);
            var frame = Normalize(target);
            graphics.DrawRectangle(pen, frame.X, frame.Y, frame.Width, frame.Height);
        }
    }

    /// <summary>
    /// Where the engine lays the image out, in millimetres from the object's origin; null when the
    /// object has no readable image.
    /// </summary>
    private static RectangleF? ImageBoundsMm(ReportObject item)
    {
        if (!ImageRenderer.TryGetImageSize(item, out var width, out var height))
        {
            return null;
        }

        var bounds = ImageBoundsMm(item, width, height, out _, out _);
        return Normalize(bounds);
    }

    private static RectangleF ImageBoundsMm(ReportObject item, int imageWidth, int imageHeight, out bool flipH, out bool flipV)
    {
        // The engine lays images out in points; its result is brought back to millimetres.
        const float pointsPerMm = 72f / MmPerInch;
        var rect = ImageRenderer.ComputeImageBoundsFlipped(item, imageWidth, imageHeight, 0f, 0f, (float)item.Width * pointsPerMm, (float)item.Height * pointsPerMm, SKMatrix.Identity, out flipH, out flipV);
        return new RectangleF(rect.Left / pointsPerMm, rect.Top / pointsPerMm, rect.Width / pointsPerMm, rect.Height / pointsPerMm);
    }

    /// <summary>Objects the engine's own page painter would draw: finite sizes, and text with a font size.</summary>
    public static bool IsRenderable(ReportObject item) => SkiaPagePainter.IsRenderable(item);

    /// <summary>
    /// Failures that skip one object rather than the page, as in the engine's page painter:
    /// anything but running out of memory, cancellation and an unreadable image.
    /// </summary>
    public static bool IsRenderingException(Exception exception)
        => BarcodeTextReader.IsRecoverable(exception) && exception is not ImageIOException;

    /// <summary>
    /// The strokes of a shape: the shape itself, or for a double line one layer outside and one
    /// inside (bounds and corner radius moved by the offsets of <see cref="LineGeometry"/>). Only
    /// the outermost layer carries the fill.
    /// </summary>
    public static IEnumerable<(ReportObject Layer, RectangleF Bounds, bool Fill)> EnumerateStrokeLayers(ReportObject item, RectangleF bounds, float unitsPerMm)
    {
        var first = true;
        foreach (var (offset, _) in LineGeometry.StrokeOffsets(item))
        {
            var layer = item;
            if (offset != 0d)
            {
                layer = item.Clone(false);
                layer.CornerRadius = item.CornerRadius > 0 ? Math.Max(0d, item.CornerRadius - offset) : 0d;
            }

            var inset = (float)offset * unitsPerMm;
            yield return (layer, RectangleF.FromLTRB(bounds.Left + inset, bounds.Top + inset, bounds.Right - inset, bounds.Bottom - inset), first);
            first = false;
        }
    }

    /// <summary>
    /// The outline of a rectangle with the object's corner radius (millimetres, at most half the
    /// shorter side) on the corners it rounds.
    /// </summary>
    public static GraphicsPath BuildRoundedPath(ReportObject item, RectangleF bounds, float unitsPerMm)
    {
        var rect = Normalize(bounds);
        var path = new GraphicsPath();
        var radius = Math.Min((float)Math.Max(0d, item.CornerRadius) * unitsPerMm, Math.Min(rect.Width, rect.Height) / 2);
        if (radius <= 0)
        {
            path.AddRectangle(rect);
            return path;
        }

        var diameter = radius * 2;
        path.StartFigure();
        if (item.RoundTopLeft) path.AddArc(rect.Left, rect.Top, diameter, diameter, 180, 90);
        else path.AddLine(rect.Left, rect.Top, rect.Left, rect.Top);
        if (item.RoundTopRight) path.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270, 90);
        else path.AddLine(rect.Right, rect.Top, rect.Right, rect.Top);
        if (item.RoundBottomRight) path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
        else path.AddLine(rect.Right, rect.Bottom, rect.Right, rect.Bottom);
        if (item.RoundBottomLeft) path.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90, 90);
        else path.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Bottom);
        path.CloseFigure();
        return path;
    }

    /// <summary>
    /// The GDI+ percent hatch nearest below a fill density in percent, so 35 gives 30 %. Densities
    /// under 5 take the lightest and those over 90 the darkest.
    /// </summary>
    public static HatchStyle ToHatchStyle(int density) => density switch
    {
        < 10 => HatchStyle.Percent05,
        < 20 => HatchStyle.Percent10,
        < 25 => HatchStyle.Percent20,
        < 30 => HatchStyle.Percent25,
        < 40 => HatchStyle.Percent30,
        < 50 => HatchStyle.Percent40,
        < 60 => HatchStyle.Percent50,
        < 70 => HatchStyle.Percent60,
        < 75 => HatchStyle.Percent70,
        < 80 => HatchStyle.Percent75,
        < 90 => HatchStyle.Percent80,
        _ => HatchStyle.Percent90
    };

    /// <summary>
    /// Numbers separated by commas, semicolons or white space, read in the invariant culture; null
    /// for an empty list or one that does not read as finite numbers.
    /// </summary>
    public static float[]? ParseNumberList(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        var parts = value.Split([',', ';', ' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
        var numbers = new float[parts.Length];
        for (var i = 0; i < parts.Length; i++)
        {
            if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]) || !Helpers.IsFinite(numbers[i]))
            {
                return null;
            }
        }

        return numbers.Length == 0 ? null : numbers;
    }

    /// <summary>A number list a pen can dash with: at least two entries, all above zero.</summary>
    public static float[]? ParseDashPattern(string? value)
        => ParseNumberList(value) is { Length: >= 2 } pattern && pattern.All(length => length > 0f) ? pattern : null;

    /// <summary>
    /// Sets the pen's dash from the object's stroke style; a dash list of its own is used when the
    /// style asks for it or when it reads as a pattern.
    /// </summary>
    public static void ApplyStrokeStyle(Pen pen, ReportObject item)
    {
        pen.DashStyle = item.StrokeStyle == StringTable.GetString058() ? DashStyle.Dash
            : item.StrokeStyle == StringTable.GetString059() ? DashStyle.Dot
            : item.StrokeStyle == StringTable.GetString060() ? DashStyle.DashDot
            : item.StrokeStyle == StringTable.GetString061() ? DashStyle.DashDotDot
            : DashStyle.Solid;
        var pattern = ParseDashPattern(item.StrokeDashPattern);
        if (pattern != null)
        {
            pen.DashPattern = pattern;
        }
        else if (item.StrokeStyle == StringTable.GetString062())
        {
            pen.DashStyle = DashStyle.Solid;
        }
    }

    /// <summary>An image object with exactly one zero side and none negative: it draws as a line.</summary>
    public static bool IsLineImage(ReportObject item)
        => item.Kind == ReportObjectKind.Image && (item.Width == 0 ^ item.Height == 0) && item.Width >= 0 && item.Height >= 0;

    /// <summary>
    /// The area an object with a negative side covers, in millimetres from its origin: its box
    /// from the far corner, widened by half the stroke and 0.2 mm.
    /// </summary>
    public static RectangleF OverlayRenderBounds(ReportObject item)
    {
        var margin = (float)(Math.Max(0d, item.StrokeWidth) * (LineGeometry.IsDouble(item) ? 1.5 : 0.5) + 0.2);
        var box = new RectangleF((float)Math.Min(0d, item.Width), (float)Math.Min(0d, item.Height), (float)Math.Abs(item.Width), (float)Math.Abs(item.Height));
        box.Inflate(margin, margin);
        return box;
    }

    /// <summary>The layout of the object's text: alignment, line alignment and vertical writing.</summary>
    public static StringFormat CreateStringFormat(ReportObject item)
    {
        var format = new StringFormat();
        Align(format, item);
        return format;
    }

    private static void Align(StringFormat format, ReportObject item)
    {
        format.Alignment = item.HorizontalAlignment == StringTable.GetString064() ? StringAlignment.Center
            : item.HorizontalAlignment == StringTable.GetString066() ? StringAlignment.Far
            : StringAlignment.Near;
        format.LineAlignment = item.VerticalAlignment == StringTable.GetString064() || item.VerticalAlignment == StringTable.GetString065() ? StringAlignment.Center
            : item.VerticalAlignment == StringTable.GetString063() ? StringAlignment.Far
            : StringAlignment.Near;
        if (item.TextVertical)
        {
            format.FormatFlags |= StringFormatFlags.DirectionVertical;
        }
    }

    /// <summary>
    /// Folds the page unit and scale into the transform so that one unit is one device pixel, the
    /// same normalisation the text, line and art text renderers make. Restore the returned state.
    /// </summary>
    private static GraphicsState EnterPixelSpace(Graphics graphics)
    {
        var state = graphics.Save();
        var points = new[] { new PointF(0, 0), new PointF(1, 0), new PointF(0, 1) };
        graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, points);
        using var pageMatrix = new Matrix(points[1].X - points[0].X, points[1].Y - points[0].Y, points[2].X - points[0].X, points[2].Y - points[0].Y, points[0].X, points[0].Y);
        using var transform = graphics.Transform;
        transform.Multiply(pageMatrix, MatrixOrder.Append);
        var elements = transform.Elements;
        var scale = graphics.DpiY / 100f;
        using var normalized = new Matrix(elements[0] / scale, elements[1] / scale, elements[2] / scale, elements[3] / scale, elements[4], elements[5]);
        graphics.PageUnit = GraphicsUnit.Pixel;
        graphics.PageScale = 1;
        graphics.Transform = normalized;
        return state;
    }

    /// <summary>The object's rotation about its bottom-left corner, in device pixels.</summary>
    private static Matrix Rotation(ReportObject item, float pixelsPerMm)
    {
        var matrix = new Matrix();
        matrix.RotateAt((float)item.Rotation, new PointF((float)item.X * pixelsPerMm, (float)(item.Y + item.Height) * pixelsPerMm));
        return matrix;
    }

    private static ReportObject AtOrigin(ReportObject item)
    {
        var clone = item.Clone(false);
        clone.X = 0;
        clone.Y = 0;
        clone.Rotation = 0;
        return clone;
    }

    /// <summary>A bitmap of the given millimetres at the given resolution, at least one pixel a side.</summary>
    private static Bitmap CreateBitmap(double widthMm, double heightMm, float dpi)
    {
        var width = Math.Max(1, checked((int)Math.Ceiling(widthMm * dpi / MmPerInch)));
        var height = Math.Max(1, checked((int)Math.Ceiling(heightMm * dpi / MmPerInch)));
        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        bitmap.SetResolution(dpi, dpi);
        return bitmap;
    }

    private static RectangleF Normalize(RectangleF rect)
        => RectangleF.FromLTRB(Math.Min(rect.Left, rect.Right), Math.Min(rect.Top, rect.Bottom), Math.Max(rect.Left, rect.Right), Math.Max(rect.Top, rect.Bottom));
}
