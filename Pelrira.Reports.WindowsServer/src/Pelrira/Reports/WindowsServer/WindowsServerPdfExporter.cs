/*
 * Converts a list of report pages into one PDF written to a stream or returned as a byte array.
 * Each page either has its objects drawn as vector PDF content through PdfGraphics2D, or is drawn
 * as a single raster image. Inside a page, DrawContent sends each visible object to DrawObject.
 * DrawObject picks a vector path (shapes, lines, text) or a bitmap path (DrawObjectRaster) from
 * the object's kind, rotation and size signs. The currentPageMm field is shared state: DrawContent
 * sets it, and DrawObject and the auto-size image branch read it. Millimetres become PDF points
 * through Mm, and colour strings are turned into colours by ParseWebColor.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Reflection;
using System.Text;
using App.Pdf;
using App.Pdf.Core;
using App.Pdf.Strings;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Licensing;
using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.Wpf.Windows;

namespace Pelrira.Reports.WindowsServer;

/// <summary>
/// Holds one GdiPageRenderer and the current page size, so a single instance carries per-render
/// state between its methods.
/// </summary>
public sealed class WindowsServerPdfExporter
{
    /// <summary>
    /// Equals 72 / 25.4, the same factor Mm applies, in the form the GdiPageRenderer path builders
    /// take.
    /// </summary>
    private const float PointsPerMm = 2.8346457f;

    /// <summary>
    /// Reflection handles to two non-public PdfGraphics2D fields, looked up by a name from the
    /// string table; either is null when no such field exists, and ResetFontCache then skips it.
    /// </summary>
    private static readonly FieldInfo? PageEnglishFonts = typeof(PdfGraphics2D).GetField(StringTable.GetString200(), BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo? PageJapaneseFonts = typeof(PdfGraphics2D).GetField(StringTable.GetString201(), BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// Rasterises whole pages in image mode and single objects whenever DrawObjectRaster needs a
    /// bitmap.
    /// </summary>
    private readonly GdiPageRenderer renderer = new();

    /// <summary>
    /// Read by RenderCoreInner to decide whether to use an ImageSpooler and which writer to use;
    /// this is separate from the swapPdfImage argument that chooses raster page drawing.
    /// </summary>
    public bool SwapPdfImage { get; set; }

    public string EmailOfLicenseHolder => ReportsProductInfo.GetLicenseEmailAddr();

    /// <summary>
    /// Page size in millimetres, set by DrawContent; it stays null until a vector page is drawn,
    /// and while null the oversized-bitmap check and the auto-image page bounds are skipped.
    /// </summary>
    private SizeF? currentPageMm;

    /// <summary>
    /// Registers the code-page encodings provider once per process, so legacy code-page encodings
    /// can be resolved on .NET Core.
    /// </summary>
    static WindowsServerPdfExporter()
        => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public byte[] Render(IReadOnlyList<ReportDocument> pages, PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
        => RenderCore(pages, swapPdfImage: false, options, cancellationToken);

    public byte[] RenderImagePdf(IReadOnlyList<ReportDocument> pages, PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
        => RenderCore(pages, swapPdfImage: true, options, cancellationToken);

    public void Render(IReadOnlyList<ReportDocument> pages, Stream stream, PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
        => RenderCore(pages, stream, swapPdfImage: false, options, cancellationToken);

    public void RenderImagePdf(IReadOnlyList<ReportDocument> pages, Stream stream, PdfRenderOptions? options = null, CancellationToken cancellationToken = default)
        => RenderCore(pages, stream, swapPdfImage: true, options, cancellationToken);

    /// <summary>
    /// Buffers the whole PDF in memory, then copies it out; the copy doubles the peak memory, so it
    /// has its own OutOfMemoryException handling.
    /// </summary>
    private byte[] RenderCore(IReadOnlyList<ReportDocument> pages, bool swapPdfImage, PdfRenderOptions? options, CancellationToken cancellationToken)
    {
        using var stream = new MemoryStream();
        RenderCore(pages, stream, swapPdfImage, options, cancellationToken);
        try
        {
            return stream.ToArray();
        }
        catch (OutOfMemoryException ex)
        {
            // Converts the failure into an InsufficientMemoryException that carries the page count
            // and keeps the original exception as its inner exception.
            throw OutOfMemory(pages.Count, ex);
        }
    }

    /// <summary>
    /// Checks its arguments before any drawing starts: null pages or stream and an empty page list
    /// all throw. A missing options object becomes the default PdfRenderOptions.
    /// </summary>
    private void RenderCore(IReadOnlyList<ReportDocument> pages, Stream stream, bool swapPdfImage, PdfRenderOptions? options, CancellationToken cancellationToken)
    {
        Helpers.RequireNonNull(pages, StringTable.GetString202());
        Helpers.RequireNonNull(stream, StringTable.GetString203());
        if (pages.Count == 0)
        {
            throw new InvalidOperationException(StringTable.GetString204());
        }
        options ??= new PdfRenderOptions();

        try
        {
            RenderCoreInner(pages, stream, swapPdfImage, options, cancellationToken);
        }
        catch (OutOfMemoryException ex)
        {
            throw OutOfMemory(pages.Count, ex);
        }
    }

    /// <summary>
    /// Builds the message from two string-table fragments with the page count between them, for
    /// example fragment + "12" + fragment for a 12-page job.
    /// </summary>
    private static InsufficientMemoryException OutOfMemory(int pageCount, OutOfMemoryException ex)
        => new($"{StringTable.GetString205()}{pageCount}{StringTable.GetString206()}", ex);

    /// <summary>
    /// Builds the PdfDocument one page at a time, then subsets fonts and saves. The page list
    /// gathers every page's graphics, so FontSubsetter sees the text of the whole document at once.
    /// </summary>
    private void RenderCoreInner(IReadOnlyList<ReportDocument> pages, Stream stream, bool swapPdfImage, PdfRenderOptions options, CancellationToken cancellationToken)
    {
        var document = new PdfDocument();
        var page = new List<PdfGraphics2D>(pages.Count);
        // Disposed when the method exits, after the final save, so spilled image streams stay
        // available while the document is written.
        using var imageSpooler = SwapPdfImage ? new ImageSpooler() : null;
        for (var index = 0; index < pages.Count; index++)
        {
            // Cancellation is checked only between pages; a page already being drawn always runs
            // to the end.
            cancellationToken.ThrowIfCancellationRequested();
            PageLayoutPreparer.Prepare(pages[index]);
            // PageLayoutPreparer runs on the caller's page first. PrepareDocument may then return
            // a clone, and that result is what is drawn.
            var renderPage = PrepareDocument(pages[index]);
            var widthPt = (float)Mm(renderPage.WidthMm);
            var heightPt = (float)Mm(renderPage.HeightMm);
            // The page box is sized in points, for example 210 x 297 mm gives about 595.3 x 841.9
            // pt.
            var sourcePage = document.CreatePage(new PdfRectangle(0f, 0f, widthPt, heightPt));
            document.AddPage(sourcePage);
            page.Add(sourcePage.Contents);
            if (swapPdfImage)
            {
                DrawRasterPage(sourcePage.Contents, renderPage, options.RasterDpi);
            }
            else if (!ReportsProductInfo.IsTrial)
            {
                DrawContent(sourcePage.Contents, renderPage);
            }
            else
            {
                sourcePage.Contents.ReferenceString();
                try
                {
                    DrawContent(sourcePage.Contents, renderPage);
                }
                finally
                {
                    sourcePage.Contents.RestoreState();
                }

                TrialMarkRenderer.DrawTrialMarkPdf(sourcePage.Contents, renderPage.WidthMm, renderPage.HeightMm);
            }
            // Runs after every page, whatever the drawing path, so the two reflected fields start
            // each page null.
            ResetFontCache(sourcePage.Contents);
            imageSpooler?.SpillImageStreams(document);
            // Reports pages completed against the total, so a 3-page job calls back with 1/3, 2/3
            // and 3/3.
            options.Progress?.Invoke(index + 1, pages.Count);
        }

        FontSubsetter.SubsetFonts(document, page);
        // Uses the instance property, not the swapPdfImage argument, so the image methods still
        // use Save unless SwapPdfImage is also set.
        if (SwapPdfImage)
        {
            PdfWriter.WritePdf(document, stream);
            return;
        }

        document.Save(stream, null);
    }

    /// <summary>
    /// Returns the same instance when no object repeats. Otherwise it clones the page and clears
    /// the repeat layout of the clone's repeating objects.
    /// </summary>
    internal static ReportDocument PrepareDocument(ReportDocument page)
    {
        if (!page.Objects.Any(HasRepeat))
        {
            return page;
        }

        var clone = page.Clone();
        foreach (ReportObject item in clone.Objects.Where(HasRepeat))
        {
            ReportRepeatLayout.Clear(item);
        }
        return clone;
    }

    /// <summary>
    /// Any one of the three settings makes an object count as repeating, for example RepeatCountX =
    /// 2 with RepeatCount = 0.
    /// </summary>
    private static bool HasRepeat(ReportObject item)
        => item.RepeatCount > 0 || item.RepeatCountX > 0 || item.RepeatBothDirections;

    /// <summary>
    /// Clears both reflected fields on the given graphics; a field that was not found is skipped
    /// because of the null-conditional call.
    /// </summary>
    private static void ResetFontCache(PdfGraphics2D graphics)
    {
        PageEnglishFonts?.SetValue(graphics, null);
        PageJapaneseFonts?.SetValue(graphics, null);
    }

    /// <summary>
    /// A DPI of zero or below falls back to 300, and the result is clamped to 96–600, so 1000
    /// becomes 600 and 50 becomes 96.
    /// </summary>
    private void DrawRasterPage(PdfGraphics2D graphics, ReportDocument page, float pdfRasterDpi)
    {
        var targetDpi = Helpers.Clamp(pdfRasterDpi <= 0f ? 300f : pdfRasterDpi, 96f, 600f);
        using var raster = renderer.RenderDocumentFlagged(page, targetDpi);
        // Stretches the page bitmap over the full page in points, whatever DPI it was rendered at.
        graphics.DrawImage(raster, 0f, 0f, (float)Mm(page.WidthMm), (float)Mm(page.HeightMm), true);
    }

    /// <summary>
    /// Splits the human-readable text strip off a 600 dpi barcode bitmap for the listed symbologies
    /// only. It returns null (textTopMm 0) when text is hidden, the height is not positive, or the
    /// cut falls outside the bitmap.
    /// </summary>
    private static Bitmap? SplitBarcodeText(BarcodeObjectRaster raster, ReportObject item, out double textTopMm)
    {
        textTopMm = 0d;
        if (!item.BarcodeTextVisible || item.Height <= 0d
            || item.BarcodeKind is not (BarcodeKind.Code39 or BarcodeKind.ITF or BarcodeKind.QRCode or BarcodeKind.UPC_E or BarcodeKind.UCCEAN128 or BarcodeKind.GS1_128))
        {
            return null;
        }

        // Rounds the cut row up. For example, Height 10 mm and LocalBoundsMm.Y −1 mm give 11 mm ×
        // 600 / 25.4 ≈ 259.8, so row 260.
        var textTop = (int)Math.Ceiling((item.Height - raster.LocalBoundsMm.Y) * 600d / 25.4);
        if (textTop <= 0 || textTop >= raster.Bitmap.Height)
        {
            return null;
        }

        var textRectangle = new Rectangle(0, textTop, raster.Bitmap.Width, raster.Bitmap.Height - textTop);
        var text = raster.Bitmap.Clone(textRectangle, PixelFormat.Format32bppArgb);
        // Converts the cut row back to millimetres: −1 + 260 × 25.4 / 600 ≈ 10.007 mm.
        textTopMm = raster.LocalBoundsMm.Y + textTop * 25.4 / 600d;
        using var mask = Graphics.FromImage(raster.Bitmap);
        // SourceCopy writes transparent pixels over the strip; a normal blended fill with a
        // transparent brush would leave the pixels as they were. The caller's bars bitmap ends up
        // with no text, and the returned clone is the caller's to dispose.
        mask.CompositingMode = CompositingMode.SourceCopy;
        using var clearBrush = new SolidBrush(Color.Transparent);
        mask.FillRectangle(clearBrush, textRectangle);
        return text;
    }

    private void DrawContent(PdfGraphics2D graphics, ReportDocument page)
    {
        // Must be set before the loop, because DrawObject and the auto-size image branch read it
        // for every object.
        currentPageMm = new SizeF((float)page.WidthMm, (float)page.HeightMm);
        graphics.HonorSourceFontStyle = true;
        // ReportRepeatLayout.Enumerate supplies the objects to draw, filtered to visible ones that
        // GdiPageRenderer reports as renderable.
        foreach (var item in ReportRepeatLayout.Enumerate(page.Objects).Where(item => item.Visible && GdiPageRenderer.IsRenderable(item)))
        {
            try
            {
                DrawObject(graphics, item);
            }
            catch (Exception ex) when (GdiPageRenderer.IsRenderingException(ex))
            {
                // Objects that cannot be rendered are skipped.
            }
        }
    }

    /// <summary>
    /// Sends one object to a drawing path. The branch order matters: oversized bitmaps first, then
    /// empty text, rotated text, elastic or justified text, lines, shapes, raster kinds, and last
    /// the plain vector fill, stroke and text.
    /// </summary>
    private void DrawObject(PdfGraphics2D graphics, ReportObject item)
    {
        // When TryDrawOversized handles the object, the area it reports is scaled by 0.12 and
        // adjusted by AddInset and ShrinkByEpsilon before the image is drawn.
        if (currentPageMm is { } currentPage && BitmapSupport.TryDrawOversized(item, currentPage, (bitmap, area) => graphics.DrawImage(bitmap, UnitConversion.AddInset(area.X * 0.12f), UnitConversion.AddInset(area.Y * 0.12f), UnitConversion.ShrinkByEpsilon(area.Width * 0.12f), UnitConversion.ShrinkByEpsilon(area.Height * 0.12f), true)))
        {
            return;
        }
        if (item.Kind == ReportObjectKind.Text
            && string.IsNullOrEmpty(item.Text))
        {
            return;
        }
        // Text with a negative width or height gets no text layout from this method; it is drawn
        // only as a bitmap or as fill and stroke.
        var absoluteTextBounds = item.Kind == ReportObjectKind.Text && (item.Width < 0 || item.Height < 0);
        // Rotated plain text is drawn in two passes: first the object as a bitmap, then an
        // unrotated copy with no stroke or fill and the string-table text colour, rotated about
        // the bottom-left corner (X, Y + Height).
        if (item.Kind == ReportObjectKind.Text && !absoluteTextBounds && Math.Abs(item.Rotation) > 0.001 && !TextRenderer.IsElasticAllowed(item) && !item.Justify)
        {
            DrawObjectRaster(graphics, item);
            var textObject = item.Clone(false);
            // Rotation 0 keeps the recursive call from entering this branch again; that call takes
            // the vector path for unrotated text.
            textObject.Rotation = 0;
            textObject.TextColor = StringTable.GetString207();
            textObject.StrokeWidth = 0;
            textObject.FillEnabled = false;
            graphics.ReferenceString();
            try
            {
                graphics.RotateAround((float)item.Rotation, (float)Mm(item.X), (float)Mm(item.Y + item.Height));
                DrawObject(graphics, textObject);
            }
            finally
            {
                graphics.RestoreState();
            }
            return;
        }
        // Elastic or justified text is left entirely to ReportObjectRenderer, rotation included.
        if (item.Kind == ReportObjectKind.Text && !absoluteTextBounds && (TextRenderer.IsElasticAllowed(item) || item.Justify))
        {
            ReportObjectRenderer.Draw(graphics, item);
            return;
        }
        if (item.Kind == ReportObjectKind.Line)
        {
            DrawLine(graphics, item);
            return;
        }
        if (item.Kind is ReportObjectKind.Rectangle or ReportObjectKind.Ellipse)
        {
            DrawShape(graphics, item);
            return;
        }

        var x = (float)Mm(item.X);
        var y = (float)Mm(item.Y);
        var w = (float)Mm(item.Width);
        var h = (float)Mm(item.Height);
        // Any rotation left at this point, image, barcode and art text kinds, and vertical text on
        // non-text kinds all take the bitmap path. Rotated text that reaches here is only text
        // with negative bounds.
        if (Math.Abs(item.Rotation) > 0.001
            || item.Kind is ReportObjectKind.Image or ReportObjectKind.Barcode or ReportObjectKind.ArtText
            || item.TextVertical && item.Kind != ReportObjectKind.Text)
        {
            DrawObjectRaster(graphics, item);
            return;
        }

        // The pen is never thinner than 0.01 pt, so a zero stroke width still gives a valid pen.
        using var pen = new Pen(ParseWebColor(item.StrokeColor, Color.Black), Math.Max(0.01f, (float)Mm(item.StrokeWidth)));
        // Maps the stroke style string to a GDI dash style by comparing it to fixed string-table
        // entries; any other value gives a solid line.
        pen.DashStyle = item.StrokeStyle == StringTable.GetString058() ? DashStyle.Dash
            : item.StrokeStyle == StringTable.GetString059() ? DashStyle.Dot
            : item.StrokeStyle == StringTable.GetString060() ? DashStyle.DashDot
            : item.StrokeStyle == StringTable.GetString061() ? DashStyle.DashDotDot
            : DashStyle.Solid;
        PenFactory.ApplyDashScaling(pen, item);
        using var brush = new SolidBrush(ParseWebColor(item.FillColor, Color.Transparent));
        switch (item.Kind)
        {
            case ReportObjectKind.Text:
                if (item.FillEnabled)
                {
                    graphics.FillRectangle(brush, x, y, w, h);
                }

                // Skips the outline when the stroke colour is fully transparent. A partly
                // transparent colour sets the graphics-state alpha inside its own state bracket,
                // so the alpha does not carry over to the text.
                if (item.StrokeWidth > 0 && pen.Color.A > 0)
                {
                    using var strokePen = CreatePen(item, (float)Mm(item.StrokeWidth));
                    using var strokePath = new GraphicsPath();
                    strokePath.AddPolygon(new[] { new PointF(x, y), new PointF(x + w, y), new PointF(x + w, y + h), new PointF(x, y + h) });
                    graphics.ReferenceString();
                    try
                    {
                        if (strokePen.Color.A < 255)
                        {
                            graphics.SetExtGState(strokePen.Color.A);
                        }

                        graphics.StrokeClosedPath(strokePen, strokePath);
                    }
                    finally
                    {
                        graphics.RestoreState();
                    }
                }
                // Text with negative bounds keeps its fill and outline, but its text is not laid
                // out here.
                if (!absoluteTextBounds)
                {
                    DrawObjectText(graphics, item, x, y, w, h);
                }
                break;
            case ReportObjectKind.Line:
                if (item.StrokeWidth > 0)
                {
                    graphics.StrokeLine(pen, x, y, x + w, y + h);
                }
                break;
            case ReportObjectKind.Rectangle:
                if (item.FillEnabled)
                {
                    graphics.FillRectangle(brush, x, y, w, h);
                }

                if (item.StrokeWidth > 0)
                {
                    graphics.StrokeRectangle(pen, x, y, w, h);
                }

                break;
            case ReportObjectKind.Ellipse:
                if (item.FillEnabled)
                {
                    graphics.FillRectangleSaved(brush, x, y, w, h);
                }

                if (item.StrokeWidth > 0)
                {
                    graphics.StrokeRectangleSaved(pen, x, y, w, h);
                }

                break;
            // Any other kind gets only a fill and text, with no outline.
            default:
                if (item.FillEnabled)
                {
                    graphics.FillRectangle(brush, x, y, w, h);
                }

                DrawObjectText(graphics, item, x, y, w, h);
                break;
        }
    }

    /// <summary>
    /// Double-stroke rectangles are drawn one stroke layer at a time; every layer's path is rotated
    /// about the bottom-left of the item bounds, and only layers marked as fill layers receive the
    /// fill.
    /// </summary>
    private static void DrawShape(PdfGraphics2D graphics, ReportObject item)
    {
        var bounds = new RectangleF((float)Mm(item.X), (float)Mm(item.Y), (float)Mm(item.Width), (float)Mm(item.Height));
        if (item.Kind == ReportObjectKind.Rectangle && Pelrira.Reports.Maui.Engine.Core.LineGeometry.IsDouble(item) && item.StrokeWidth > 0)
        {
            foreach (var (layerObject, layerBounds, fillLayer) in GdiPageRenderer.EnumerateStrokeLayers(item, bounds, PointsPerMm))
            {
                using var layerPath = GdiPageRenderer.BuildRoundedPath(layerObject, layerBounds, PointsPerMm);
                if (item.Rotation != 0)
                {
                    using var rotation = new Matrix();
                    rotation.RotateAt((float)item.Rotation, new PointF(bounds.Left, bounds.Bottom));
                    layerPath.Transform(rotation);
                }

                graphics.ReferenceString();
                try
                {
                    if (fillLayer && item.FillEnabled)
                    {
                        FillShape(graphics, item, layerPath);
                    }

                    using var layerPen = CreatePen(item, (float)Mm(item.StrokeWidth));
                    // The alpha is set for every layer, including 255, so every layer's stroke
                    // uses its own pen alpha rather than one left over from earlier drawing.
                    graphics.SetExtGState(layerPen.Color.A);
                    graphics.StrokeClosedPath(layerPen, layerPath);
                }
                finally
                {
                    graphics.RestoreState();
                }
            }

            return;
        }

        // Rectangles get a rounded path from BuildRoundedPath; ellipses start from an empty path
        // and then have the ellipse added.
        using var path = item.Kind == ReportObjectKind.Rectangle ? GdiPageRenderer.BuildRoundedPath(item, bounds, PointsPerMm) : new GraphicsPath();
        if (item.Kind == ReportObjectKind.Ellipse)
        {
            path.AddEllipse(bounds);
        }

        // The pivot is (Left, Bottom) of the bounds in points, which matches the bottom-left pivot
        // used by the bitmap paths.
        if (item.Rotation != 0)
        {
            using var rotation = new Matrix();
            rotation.RotateAt((float)item.Rotation, new PointF(bounds.Left, bounds.Bottom));
            path.Transform(rotation);
        }

        graphics.ReferenceString();
        try
        {
            if (item.FillEnabled)
            {
                FillShape(graphics, item, path);
            }

            if (item.StrokeWidth > 0)
            {
                using var pen = CreatePen(item, (float)Mm(item.StrokeWidth));
                graphics.SetExtGState(pen.Color.A);
                graphics.StrokeClosedPath(pen, path);
            }
        }
        finally
        {
            graphics.RestoreState();
        }
    }

    /// <summary>
    /// A hatch fill takes priority: it uses mid-grey lines on a transparent background and ignores
    /// the fill colour's own alpha, though that alpha is passed to Applies. Otherwise a fully
    /// transparent colour draws nothing.
    /// </summary>
    private static void FillShape(PdfGraphics2D graphics, ReportObject item, GraphicsPath path)
    {
        var fillColor = ParseWebColor(item.FillColor, Color.Transparent);
        if (ReportImages.HatchPattern.Applies(item, fillColor.A > 0))
        {
            using var hatchBrush = new HatchBrush(GdiPageRenderer.ToHatchStyle(item.HatchDensity), Color.FromArgb(255, 128, 128, 128), Color.Transparent);
            using var flattened = (GraphicsPath)path.Clone();
            // FillHatchPolygon takes points, not curves, so a copy of the path is flattened to
            // line segments at 0.01 tolerance; the caller's path is left unflattened.
            flattened.Flatten(null, 0.01f);
            graphics.FillHatchPolygon(hatchBrush, flattened.PathPoints);
            return;
        }

        if (fillColor.A == 0)
        {
            return;
        }

        using var brush = new SolidBrush(fillColor);
        graphics.SetExtGState(brush.Color.A);
        graphics.FillPath(brush, path);
    }

    private static Pen CreatePen(ReportObject item, float width)
        => PenFactory.CreatePen(ParseWebColor(item.StrokeColor, Color.Black), item, width);

    /// <summary>
    /// Draws a line or arc as one stroked path. A zero stroke width, or zero width together with
    /// zero height, draws nothing.
    /// </summary>
    private static void DrawLine(PdfGraphics2D graphics, ReportObject item)
    {
        double centerX = 0, centerY = 0, radius = 0, startDeg = 0, sweepDeg = 0;
        if (item.StrokeWidth <= 0 || item is { Width: 0, Height: 0 })
        {
            return;
        }

        using var pen = new Pen(ParseWebColor(item.StrokeColor, Color.Black), (float)Mm(item.StrokeWidth));
        pen.DashStyle = item.StrokeStyle == StringTable.GetString058() ? DashStyle.Dash
            : item.StrokeStyle == StringTable.GetString059() ? DashStyle.Dot
            : item.StrokeStyle == StringTable.GetString060() ? DashStyle.DashDot
            : item.StrokeStyle == StringTable.GetString061() ? DashStyle.DashDotDot
            : DashStyle.Solid;
        // A parsed dash list replaces the preset dash style when the style string equals the
        // string-table entry, or when the first two values are both positive, as in "3,2".
        var dashPattern = GdiPageRenderer.ParseNumberList(item.StrokeDashPattern);
        if (dashPattern != null
            && (item.StrokeStyle == StringTable.GetString062() || dashPattern.Length >= 2 && dashPattern[0] > 0f && dashPattern[1] > 0f))
        {
            pen.DashPattern = dashPattern;
        }

        PenFactory.ApplyDashScaling(pen, item);
        using var path = new GraphicsPath();
        // StrokeOffsets returns one offset per stroke; each offset starts its own figure, so two
        // offsets give two parallel lines or arcs in the same path.
        foreach (var (offsetX, offsetY) in Pelrira.Reports.Maui.Engine.Core.LineGeometry.StrokeOffsets(item))
        {
            path.StartFigure();
            // TryGetArc decides per figure between an arc, placed by its centre and radius in
            // millimetres, and a straight line from (X, Y) to (X + Width, Y + Height).
            if (item.TryGetArc(out centerX, out centerY, out radius, out startDeg, out sweepDeg))
            {
                path.AddArc((float)Mm(centerX + offsetX - radius), (float)Mm(centerY + offsetY - radius), (float)Mm(radius * 2), (float)Mm(radius * 2), (float)startDeg, (float)sweepDeg);
            }
            else
            {
                path.AddLine((float)Mm(item.X + offsetX), (float)Mm(item.Y + offsetY), (float)Mm(item.X + item.Width + offsetX), (float)Mm(item.Y + item.Height + offsetY));
            }
        }

        if (item.Rotation != 0)
        {
            using var rotation = new Matrix();
            // The line rotates about (X, Y + Height) in points, the same corner the other paths
            // use.
            rotation.RotateAt((float)item.Rotation, new PointF((float)Mm(item.X), (float)Mm(item.Y + item.Height)));
            path.Transform(rotation);
        }

        graphics.StrokePath(pen, path);
    }

    /// <summary>
    /// Builds a point-sized font of at least 1 pt, with the string-table family as a fallback when
    /// none is set, and combines bold, italic, underline and strikeout flags. It then draws through
    /// GdiPdfOrdinaryText unless custom layout is needed.
    /// </summary>
    private static void DrawObjectText(PdfGraphics2D graphics, ReportObject item, float x, float y, float width, float height)
    {
        var fontStyle = (item.FontBold ? FontStyle.Bold : FontStyle.Regular) | (item.FontItalic ? FontStyle.Italic : FontStyle.Regular) | (item.FontUnderline ? FontStyle.Underline : FontStyle.Regular) | (item.FontStrikeout ? FontStyle.Strikeout : FontStyle.Regular);
        using var font = new Font(string.IsNullOrWhiteSpace(item.FontFamily) ? StringTable.GetString057() : item.FontFamily, (float)Math.Max(1d, item.FontSizePt), fontStyle, GraphicsUnit.Point);
        using var brush = new SolidBrush(ParseWebColor(item.TextColor, Color.Black));
        if (NeedsCustomTextLayout(item))
        {
            DrawCustomObjectText(graphics, item, x, y, width, height);
            return;
        }

        // The PDF font names are set on the graphics just before the draw call; the same pair is
        // set again on every other text path.
        graphics.PdfFontName = item.PdfFontFamily;
        graphics.PdfDefaultFontName = item.FontFamily;
        GdiPdfOrdinaryText.Draw(graphics, item, TextRenderer.NormalizeText(item.Text), font, brush, new RectangleF(x, y, width, height));
    }

    /// <summary>
    /// Custom layout is used for auto-wrap or clipped text, and for vertical text only when a PDF
    /// font family is given.
    /// </summary>
    internal static bool NeedsCustomTextLayout(ReportObject item)
        => item.PdfAutoWrap || item.PdfClipOverflow || item.TextVertical && !string.IsNullOrWhiteSpace(item.PdfFontFamily);

    /// <summary>
    /// Vertical text goes to DrawVerticalText. Horizontal text is drawn in the rectangle with a
    /// StringFormat built from the item's alignment and its wrap and clip flags.
    /// </summary>
    private static void DrawCustomObjectText(PdfGraphics2D graphics, ReportObject item, float x, float y, float width, float height)
    {
        var fontStyle = (item.FontBold ? FontStyle.Bold : FontStyle.Regular) | (item.FontItalic ? FontStyle.Italic : FontStyle.Regular) | (item.FontUnderline ? FontStyle.Underline : FontStyle.Regular) | (item.FontStrikeout ? FontStyle.Strikeout : FontStyle.Regular);
        using var font = new Font(string.IsNullOrWhiteSpace(item.FontFamily) ? StringTable.GetString057() : item.FontFamily, (float)Math.Max(1d, item.FontSizePt), fontStyle, GraphicsUnit.Point);
        using var brush = new SolidBrush(ParseWebColor(item.TextColor, Color.Black));
        if (item.TextVertical)
        {
            graphics.PdfFontName = item.PdfFontFamily;
            graphics.PdfDefaultFontName = item.FontFamily;
            DrawVerticalText(graphics, item, TextRenderer.NormalizeText(item.Text), font, brush, x, y, width, height);
            return;
        }

        using var format = new StringFormat();
        format.Alignment = item.HorizontalAlignment == StringTable.GetString064() ? StringAlignment.Center
            : item.HorizontalAlignment == StringTable.GetString066() ? StringAlignment.Far
            : StringAlignment.Near;
        // Two string-table values both centre the text vertically, one value aligns it to the far
        // edge, and anything else aligns it to the top.
        format.LineAlignment = item.VerticalAlignment == StringTable.GetString064() || item.VerticalAlignment == StringTable.GetString065() ? StringAlignment.Center
            : item.VerticalAlignment == StringTable.GetString063() ? StringAlignment.Far
            : StringAlignment.Near;
        // Clipped text is trimmed with an ellipsis, and text without auto-wrap stays on one line.
        format.Trimming = item.PdfClipOverflow ? StringTrimming.EllipsisCharacter : StringTrimming.None;
        format.FormatFlags = item.PdfAutoWrap ? default(StringFormatFlags) : StringFormatFlags.NoWrap;
        graphics.PdfFontName = item.PdfFontFamily;
        graphics.PdfDefaultFontName = item.FontFamily;
        graphics.DrawTextInRectangle(TextRenderer.NormalizeText(item.Text), font, brush, new RectangleF(x, y, width, height), format, item.PdfAutoWrap, item.PdfClipOverflow);
    }

    /// <summary>
    /// Lays text down a column one cell at a time. Along the column, the position comes from
    /// HorizontalAlignment; across the column, from VerticalAlignment.
    /// </summary>
    private static void DrawVerticalText(PdfGraphics2D graphics, ReportObject item, string value, Font font, Brush brush, float left, float top, float width, float height)
    {
        var charSize = font.SizeInPoints;
        var valueJustified = item.JustifyExcludedCharacters ?? StringTable.GetString003();
        var valueWithEndSpaces = item.AutoJustifyEnds ? StringTable.GetString069() + value + StringTable.GetString069() : value;

        var chars = new List<string>();

        // Splits the text into cells, keeping surrogate pairs whole. A character from the excluded
        // set is appended to the previous cell when that cell also starts with an excluded
        // character, so a run of them shares one cell.
        for(int i1 = 0 ; i1 < valueWithEndSpaces.Length; ++i1)
        {
            var length = char.IsHighSurrogate(valueWithEndSpaces[i1]) && i1 + 1 < valueWithEndSpaces.Length && char.IsLowSurrogate(valueWithEndSpaces[i1 + 1]) ? 2 : 1;
            var one = valueWithEndSpaces.Substring(i1, length);
            i1 += length - 1;
            if(valueJustified.IndexOf(one, StringComparison.Ordinal) != -1 && chars.Count > 0)
            {
                var last = chars[chars.Count-1];
                var lastOne = last.Substring(0, char.IsHighSurrogate(last[0]) && last.Length > 1 ? 2 : 1);

                if(valueJustified.IndexOf(lastOne, StringComparison.Ordinal)!=-1)
                {
                    chars[chars.Count-1] = last + one;
                    continue;
                }
            }

            chars.Add( one);
        }

        if(chars.Count==0)
        {
            return;
        }

        // Column length: the width of the initial string-table entry plus each cell's width once.
        // The loop adds the initial string and cells 0..n−2, and the line after it adds the last
        // cell.
        float tot = 0;
        string prevCharStr = StringTable.GetString070();

        for(int i=0; i < chars.Count; ++i)
        {
            if(i > 0)
            {
                prevCharStr = chars[i - 1];
            }
            tot += Width(prevCharStr);
        }
        tot += Width(chars[^1]);

        float endSpace = 0;

        // The end padding is the width of one string-table entry times EndSpaceCount, and it is
        // added once at each end.
        if(item.EndSpaceCount > 0)
        {
            endSpace = Width(StringTable.GetString025()) * item.EndSpaceCount;
            tot += endSpace * 2;
        }

        // Cells are separated by 0.14173228 × font size. For three full-width cells at 10 pt, the
        // total is 30 + 2 × 1.417 ≈ 32.83 pt.
        float space = chars.Count > 1 ? 0.14173228f * charSize : 0;
        float totalHeight = tot + space * (chars.Count - 1);
        var baseline = top;

        if(item.HorizontalAlignment == StringTable.GetString064())
        {
            baseline += (height - totalHeight) / 2;
        }
        else if (item.HorizontalAlignment == StringTable.GetString066())
        {
            baseline += height - totalHeight;
        }

        graphics.ReferenceString();
        try
        {
            float currentCharPos = 0;

            // Each cell starts after the end padding, the widths of all earlier cells and i gaps.
            // For full-width cells at 10 pt, cell 2 starts at 2 × 10 + 2 × 1.417 below the
            // baseline top.
            for(int i=0; i < chars.Count; ++i)
            {
                var one = chars[i];
                currentCharPos = i == 0 ? endSpace : currentCharPos + Width(chars[i - 1]);

            var charBase =  baseline + i * space + currentCharPos;
            // Characters listed in three string-table entries get a translate or a 90° turn about
            // their cell centre before drawing. The exact inverse is applied after drawing, so the
            // transform is back in place for the next cell.
            if(StringTable.GetString208().IndexOf(one, StringComparison.Ordinal) >= 0)
            {
                graphics.Translate(charSize / 1.4f, -(charSize / 1.4f));
            }

            if(StringTable.GetString209().IndexOf(one, StringComparison.Ordinal) >= 0)
            {
                graphics.RotateAround(90f, left + charSize * 1.2f / 2, charBase + charSize/2);
            }

            if(StringTable.GetString210().IndexOf(one, StringComparison.Ordinal) >= 0)
            {
                graphics.Translate(charSize / 4, -(charSize / 4));
            }

            // Across the column, a centred cell starts at left + width/2 − size/2 and a
            // far-aligned cell at left + width − size.
            var cl = left;

            if (item.VerticalAlignment == StringTable.GetString065() || item.VerticalAlignment == StringTable.GetString064())
            {
                cl += width / 2 - charSize / 2;
            }
            if (item.VerticalAlignment == StringTable.GetString063())
            {
                cl += width - charSize;
            }

            graphics.DrawTextLines(one, font, brush, cl, charBase);

            if(StringTable.GetString208().IndexOf(one, StringComparison.Ordinal) >= 0)
            {
                graphics.Translate(-(charSize / 1.4f), charSize / 1.4f);
            }

            if(StringTable.GetString209().IndexOf(one, StringComparison.Ordinal) >= 0)
            {
                graphics.RotateAround(-90f, left + charSize * 1.2f / 2, charBase + charSize/2);
            }

            if(StringTable.GetString210().IndexOf(one, StringComparison.Ordinal) >= 0)
            {
                graphics.Translate(-(charSize / 4), charSize / 4);
            }
            }
        }
        finally
        {
            graphics.RestoreState();
        }

        // Counts ASCII (up to U+007F) and halfwidth katakana (U+FF61–U+FF9F) as half a font size,
        // and every other character or surrogate pair as a full size. At 10 pt, "A" counts 5 and a
        // CJK ideograph 10.
        float Width(string one)
        {
            float total = 0;

            for (int i2 = 0; i2 < one.Length; ++i2)
            {
                if (char.IsHighSurrogate(one[i2]) && i2 + 1 < one.Length && char.IsLowSurrogate(one[i2 + 1]))
                {
                    total += charSize;
                    i2++;
                    continue;
                }

                var c = one[i2];
                var halfWidth = c is <= '\u007F' or >= '\uFF61' and <= '\uFF9F';
                total += halfWidth ? charSize / 2 : charSize;
            }

            return total;
        }
    }

    /// <summary>
    /// Draws an object as a bitmap. Each kind has its own branch with its own DPI, and every branch
    /// brackets its transforms with ReferenceString/RestoreState. A rotated object is translated to
    /// its bottom-left corner (X, Y + Height) and rotated, and its local offsets are then shifted
    /// up by the height.
    /// </summary>
    private void DrawObjectRaster(PdfGraphics2D graphics, ReportObject item)
    {
        // Art text is rendered at 300 dpi over the bounds from MeasureBounds, and that rectangle's
        // offset positions the bitmap relative to the item.
        if (item.Kind == ReportObjectKind.ArtText)
        {
            var artRect = ArtTextRenderer.MeasureBounds(item, 300f);
            using var artBitmap = renderer.RenderOriginBitmap(item, 300f, artRect);
            graphics.ReferenceString();
            try
            {
                var x = (float)Mm(item.X);
                var y = (float)Mm(item.Y);
                var bottomY = (float)Mm(item.Height);
                var renderX = (float)Mm(artRect.X);
                var renderY = (float)Mm(artRect.Y);
                var renderWidth = (float)Mm(artRect.Width);
                var renderHeight = (float)Mm(artRect.Height);
                if (Math.Abs(item.Rotation) > 0.001)
                {
                    graphics.Translate(x, y + bottomY);
                    graphics.Rotate((float)item.Rotation);
                    graphics.DrawImage(artBitmap, renderX, renderY - bottomY, renderWidth, renderHeight, true);
                    return;
                }

                graphics.DrawImage(artBitmap, x + renderX, y + renderY, renderWidth, renderHeight, true);
                return;
            }
            finally
            {
                graphics.RestoreState();
            }
        }
        // Double-stroke rectangles use RectangleObjectRaster at 300 dpi; LocalBoundsMm gives the
        // bitmap's offset and size relative to the item.
        if (item.Kind == ReportObjectKind.Rectangle && Pelrira.Reports.Maui.Engine.Core.LineGeometry.IsDouble(item))
        {
            using var marker = RectangleObjectRaster.Render(item, 300f);
            var localBounds = marker.LocalBoundsMm;
            graphics.ReferenceString();
            try
            {
                var x = (float)Mm(item.X);
                var y = (float)Mm(item.Y);
                var bottomY = (float)Mm(item.Height);
                if (Math.Abs(item.Rotation) > 0.001)
                {
                    graphics.Translate(x, y + bottomY);
                    graphics.Rotate((float)item.Rotation);
                    graphics.DrawImage(marker.Bitmap, (float)Mm(localBounds.X), (float)Mm(localBounds.Y) - bottomY, (float)Mm(localBounds.Width), (float)Mm(localBounds.Height), true);
                    return;
                }

                graphics.DrawImage(marker.Bitmap, x + (float)Mm(localBounds.X), y + (float)Mm(localBounds.Y), (float)Mm(localBounds.Width), (float)Mm(localBounds.Height), true);
                return;
            }
            finally
            {
                graphics.RestoreState();
            }
        }
        if (item.Kind == ReportObjectKind.Barcode)
        {
            // A 0.49 margin is used only for these symbologies and only when the barcode is not
            // rotated; every other case uses 0.
            var margin = item.BarcodeKind is BarcodeKind.Code128 or BarcodeKind.Code93 or BarcodeKind.NW7 or BarcodeKind.JAN13 or BarcodeKind.JAN8 or BarcodeKind.UPC_A;
            using var raster = BarcodeObjectRaster.Render(item, 600f, 0.75f, margin && Math.Abs(item.Rotation) <= 0.001 ? 0.49f : 0f, 0f);
            var localBounds = raster.LocalBoundsMm;
            graphics.ReferenceString();
            try
            {
                var x = (float)Mm(item.X);
                var y = (float)Mm(item.Y);
                var barcodeHeight = (float)Mm(BarcodeObjectRaster.GetHeightMm(item));
                // Exact right-angle turns, such as 90, 180 or 270 degrees, get grid snapping;
                // other rotations use the plain rotated draw below.
                if (Math.Abs(Math.IEEERemainder(item.Rotation, 90d)) <= 0.001 && Math.Abs(item.Rotation) > 0.001)
                {
                    var radians = item.Rotation * Math.PI / 180d;
                    var cos = Math.Round(Math.Cos(radians));
                    var sin = Math.Round(Math.Sin(radians));
                    var localX = Mm(localBounds.X);
                    var localY = Mm(localBounds.Y) - barcodeHeight;
                    // Rotates the bitmap's local top-left, taken relative to the barcode's bottom
                    // edge, by the rounded cos and sin to find where it lands on the page. For
                    // 90°, cos 0 and sin 1 give (x − localY, y + height + localX).
                    var originX = x + localX * cos - localY * sin;
                    var originY = y + barcodeHeight + localX * sin + localY * cos;
                    var snappedX = UnitConversion.RoundToDpiGrid(originX);
                    var snappedY = UnitConversion.RoundToDpiGrid(originY);
                    // Projects the snap displacement onto the rotated local vertical axis (−sin,
                    // cos). The text strip is moved by that amount only, so it follows the bars'
                    // snap along that axis.
                    var shift = -(snappedX - originX) * sin + (snappedY - originY) * cos;
                    // Removes the text rows from the bars bitmap before it is drawn. The strip is
                    // drawn separately and disposed in the finally block.
                    var textBitmap = SplitBarcodeText(raster, item, out var textTopMm);
                    try
                    {
                        if (textBitmap != null)
                        {
                            graphics.ReferenceString();
                            try
                            {
                                graphics.Translate((float)(x - shift * sin), (float)(y + barcodeHeight + shift * cos));
                                graphics.Rotate((float)item.Rotation);
                                graphics.DrawImage(textBitmap, (float)Mm(localBounds.X), (float)Mm(textTopMm) - barcodeHeight, (float)Mm(localBounds.Width), (float)Mm(textBitmap.Height * 25.4 / 600d), true);
                            }
                            finally
                            {
                                graphics.RestoreState();
                            }
                        }

                        // The bars are drawn from the snapped origin at local (0, 0), because the
                        // snapped point already includes the local offset.
                        graphics.Translate((float)snappedX, (float)snappedY);
                        graphics.Rotate((float)item.Rotation);
                        graphics.DrawImage(raster.Bitmap, UnitConversion.AddInset(0f), UnitConversion.AddInset(0f), UnitConversion.ShrinkByEpsilon((float)Mm(localBounds.Width)), UnitConversion.ShrinkByEpsilon((float)Mm(localBounds.Height)), true);
                        return;
                    }
                    finally
                    {
                        textBitmap?.Dispose();
                    }
                }
                if (Math.Abs(item.Rotation) > 0.001)
                {
                    graphics.Translate(x, y + barcodeHeight);
                    graphics.Rotate((float)item.Rotation);
                    graphics.DrawImage(raster.Bitmap, (float)Mm(localBounds.X), (float)Mm(localBounds.Y) - barcodeHeight, (float)Mm(localBounds.Width), (float)Mm(localBounds.Height), true);
                    return;
                }

                // Unrotated barcodes are snapped to the 600 dpi grid in points. For example,
                // 100.05 pt × 600 / 72 = 833.75, which rounds to 834, or 100.08 pt.
                var pixelSnappedX = (float)(Math.Round(Mm(item.X) * 600 / 72) * 72 / 600);
                var pixelSnappedY = (float)(Math.Round(Mm(item.Y) * 600 / 72) * 72 / 600);
                graphics.DrawImage(raster.Bitmap, UnitConversion.AddInset(pixelSnappedX + (float)Mm(localBounds.X)), pixelSnappedY + (float)Mm(localBounds.Y), UnitConversion.ShrinkByEpsilon((float)Mm(localBounds.Width)), (float)Mm(localBounds.Height), true);
                return;
            }
            finally
            {
                graphics.RestoreState();
            }
        }
        // Auto-size images are rendered at 96 dpi without stroke or fill, limited to the page
        // rectangle in item-local millimetres. The fill is drawn behind the image and the outline
        // around the image's own bounds, not the item's bounds.
        if (item.Kind == ReportObjectKind.Image && string.Equals(item.ImageSizeMode, StringTable.GetString149(), StringComparison.OrdinalIgnoreCase))
        {
            var exportImageItem = item.Clone(false);
            exportImageItem.StrokeWidth = 0;
            exportImageItem.FillEnabled = false;
            using var full = renderer.RenderAutoImageBitmap(exportImageItem, 96f, currentPageMm is { } page ? new RectangleF((float)-item.X, (float)-item.Y, page.Width, page.Height) : null);
            var sourceRect = full.LocalBoundsMm;

            graphics.ReferenceString();
            try
            {
                var x = (float)Mm(item.X);
                var y = (float)Mm(item.Y);
                var w = (float)Mm(item.Width);
                var h = (float)Mm(item.Height);
                var drawX = x;
                var drawY = y;
                if (Math.Abs(item.Rotation) > 0.001)
                {
                    graphics.Translate(x, y + h);
                    graphics.Rotate((float)item.Rotation);
                    drawX = 0;
                    drawY = -h;
                }

                var fillColor = ParseWebColor(item.FillColor, Color.Transparent);
                if (item.FillEnabled && fillColor.A > 0)
                {
                    graphics.ReferenceString();
                    try
                    {
                        using var fillBrush = new SolidBrush(fillColor);
                        using var fillPath = new GraphicsPath();
                        fillPath.AddPolygon(new[] { new PointF(drawX, drawY), new PointF(drawX + w, drawY), new PointF(drawX + w, drawY + h), new PointF(drawX, drawY + h) });
                        graphics.SetExtGState(fillColor.A);
                        graphics.FillPath(fillBrush, fillPath);
                    }
                    finally
                    {
                        graphics.RestoreState();
                    }
                }
                var imageX = drawX + (float)Mm(sourceRect.Left);
                var imageY = drawY + (float)Mm(sourceRect.Top);
                var imageWidth = (float)Mm(sourceRect.Width);
                var imageHeight = (float)Mm(sourceRect.Height);
                graphics.DrawImage(full.Bitmap, imageX, imageY, imageWidth, imageHeight, true);
                var strokeColor = ParseWebColor(item.StrokeColor, Color.Black);
                if (item.StrokeWidth > 0 && strokeColor.A > 0)
                {
                    using var pen = new Pen(strokeColor, (float)Mm(item.StrokeWidth));
                    GdiPageRenderer.ApplyStrokeStyle(pen, item);
                    using var strokePath = new GraphicsPath();
                    strokePath.AddPolygon(new[] { new PointF(imageX, imageY), new PointF(imageX + imageWidth, imageY), new PointF(imageX + imageWidth, imageY + imageHeight), new PointF(imageX, imageY + imageHeight) });
                    graphics.ReferenceString();
                    try
                    {
                        graphics.SetExtGState(strokeColor.A);
                        graphics.StrokeClosedPath(pen, strokePath);
                    }
                    finally
                    {
                        graphics.RestoreState();
                    }
                }
                return;
            }
            finally
            {
                graphics.RestoreState();
            }
        }
        // Images with exactly one zero dimension and neither negative are treated as lines. They
        // are stroked only with a positive stroke width, the string-table size mode and
        // IsLineImage; in every other case they draw nothing.
        if (item.Kind == ReportObjectKind.Image && (item.Width == 0 ^ item.Height == 0) && item.Width >= 0 && item.Height >= 0 && !string.Equals(item.ImageSizeMode, StringTable.GetString149(), StringComparison.OrdinalIgnoreCase))
        {
            if (item.StrokeWidth > 0 && string.Equals(item.ImageSizeMode, StringTable.GetString211(), StringComparison.OrdinalIgnoreCase) && GdiPageRenderer.IsLineImage(item))
            {
                var lineX = (float)Mm(item.X);
                var lineY = (float)Mm(item.Y);
                var lineW = (float)Mm(item.Width);
                var lineH = (float)Mm(item.Height);
                using var pen = CreatePen(item, (float)Mm(item.StrokeWidth));
                using var path = new GraphicsPath();
                path.AddLine(lineX, lineY, lineX + lineW, lineY + lineH);
                if (Math.Abs(item.Rotation) > 0.001)
                {
                    using var rotation = new Matrix();
                    rotation.RotateAt((float)item.Rotation, new PointF(lineX, lineY + lineH));
                    path.Transform(rotation);
                }

                graphics.ReferenceString();
                try
                {
                    graphics.SetExtGState(pen.Color.A);
                    graphics.StrokeClosedPath(pen, path);
                }
                finally
                {
                    graphics.RestoreState();
                }
            }
            return;
        }

        // Images with a negative dimension are rendered at 300 dpi over OverlayRenderBounds and
        // placed by that rectangle's offset.
        if (item.Kind == ReportObjectKind.Image && (item.Width < 0 || item.Height < 0))
        {
            var fullPageRect = GdiPageRenderer.OverlayRenderBounds(item);
            using var full = renderer.RenderOriginBitmap(item, 300f, fullPageRect);

            graphics.ReferenceString();
            try
            {
                var x = (float)Mm(item.X);
                var y = (float)Mm(item.Y);
                var h = (float)Mm(item.Height);
                var renderX = (float)Mm(fullPageRect.X);
                var renderY = (float)Mm(fullPageRect.Y);
                var renderWidth = (float)Mm(fullPageRect.Width);
                var renderHeight = (float)Mm(fullPageRect.Height);

                if (Math.Abs(item.Rotation) > 0.001)
                {
                    graphics.Translate(x, y + h);
                    graphics.Rotate((float)item.Rotation);
                    graphics.DrawImage(full, renderX, renderY - h, renderWidth, renderHeight, true);
                    return;
                }

                graphics.DrawImage(full, x + renderX, y + renderY, renderWidth, renderHeight, true);
                return;
            }
            finally
            {
                graphics.RestoreState();
            }
        }

        // Other objects with a negative dimension are rendered at 600 dpi and drawn with the
        // signed width and height as given.
        if (item.Width < 0 || item.Height < 0)
        {
            using var objectBitmap = renderer.RenderObjectBitmap(item, 600f);
            graphics.ReferenceString();
            try
            {
                var x = (float)Mm(item.X);
                var y = (float)Mm(item.Y);
                var w = (float)Mm(item.Width);
                var h = (float)Mm(item.Height);
                if (Math.Abs(item.Rotation) > 0.001)
                {
                    graphics.Translate(x, y + h);
                    graphics.Rotate((float)item.Rotation);
                    graphics.DrawImage(objectBitmap, 0f, -h, w, h, true);
                    return;
                }

                graphics.DrawImage(objectBitmap, x, y, w, h, true);
                return;
            }
            finally
            {
                graphics.RestoreState();
            }
        }

        // Pads the bitmap on every side by half the stroke width (1.5× for double strokes) plus
        // 0.2 mm, rounded up to whole 600 dpi pixels. For a 1 mm stroke: 0.7 mm gives 16.5 px,
        // rounded to 17 px, or 0.7197 mm.
        var strokePaddingMm = (float)(Math.Max(0d, item.StrokeWidth) * (Pelrira.Reports.Maui.Engine.Core.LineGeometry.IsDouble(item) ? 1.5 : 0.5) + 0.2);
        strokePaddingMm = (float)(Math.Ceiling(strokePaddingMm / 25.4 * 600d) * 25.4 / 600d);
        // Each side is at least 0.1 mm before padding and is rounded up to whole pixels. For
        // example, 50 + 2 × 0.7197 = 51.44 mm gives 1215.1 px, rounded to 1216 px, or 51.477 mm.
        var totalWidthMm = (float)(Math.Ceiling((Math.Max(0.1, Math.Abs(item.Width)) + 2f * strokePaddingMm) / 25.4 * 600d) * 25.4 / 600d);
        var totalHeightMm = (float)(Math.Ceiling((Math.Max(0.1, Math.Abs(item.Height)) + 2f * strokePaddingMm) / 25.4 * 600d) * 25.4 / 600d);
        using var pngRaster = renderer.RenderOriginBitmap(item, 600f, new RectangleF(-strokePaddingMm, -strokePaddingMm, totalWidthMm, totalHeightMm));
        graphics.ReferenceString();
        try
        {
            var x = (float)Mm(item.X);
            var y = (float)Mm(item.Y);
            var h = (float)Mm(item.Height);
            var stroke = (float)Mm(strokePaddingMm);
            var strokeW = (float)Mm(totalWidthMm);
            var strokeH = (float)Mm(totalHeightMm);

            if (Math.Abs(item.Rotation) > 0.001)
            {
                graphics.Translate(x, y + h);
                graphics.Rotate((float)item.Rotation);
                // The padding shifts the bitmap up and left, so the object's own edge falls at its
                // unpadded position.
                graphics.DrawImage(pngRaster, -stroke, -h - stroke, strokeW, strokeH, true);
                return;
            }

            graphics.DrawImage(pngRaster, x - stroke, y - stroke, strokeW, strokeH, true);
        }
        finally
        {
            graphics.RestoreState();
        }
    }

    /// <summary>
    /// Converts millimetres to PDF points, so 25.4 mm gives 72 pt and 10 mm gives about 28.35 pt.
    /// </summary>
    private static double Mm(double value) => value / 25.4 * 72.0;

    /// <summary>
    /// Tries the formats in order: blank returns the fallback; a decimal integer is read as packed
    /// ARGB (−16777216 is opaque black); 8 hex digits, with an optional leading '#', are read as
    /// AARRGGBB (#80FF0000 is half-transparent red); anything else goes to
    /// ColorTranslator.FromHtml.
    /// </summary>
    internal static Color ParseWebColor(string value, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }

        // An eight-digit decimal string is taken by this branch before the hex check, so
        // "12345678" becomes ARGB 0x00BC614E, which has alpha 0.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var argb))
        {
            return Color.FromArgb(argb);
        }

        try
        {
            var trimmed = value[0] == '#' ? value[1..] : value;
            if (trimmed.Length == 8 && trimmed.All(Uri.IsHexDigit))
            {
                return Color.FromArgb(
                    Convert.ToByte(trimmed[..2], 16),
                    Convert.ToByte(trimmed[2..4], 16),
                    Convert.ToByte(trimmed[4..6], 16),
                    Convert.ToByte(trimmed[6..8], 16));
            }

            return ColorTranslator.FromHtml(value);
        }
        catch
        {
            return fallback;
        }
    }
}
