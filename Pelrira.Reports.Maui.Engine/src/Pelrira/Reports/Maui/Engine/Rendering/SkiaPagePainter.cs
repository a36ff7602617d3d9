/*
 * Paints one report page onto a SkiaSharp canvas, converting each report object from millimetres
 * to points and drawing text, lines, shapes, barcodes, images and art text. Draw and DrawPage
 * enter through DrawPageLicensed, which calls DrawObjects and, when ReportsProductInfo.IsTrial is
 * set, adds a trial mark afterwards. DrawObjects records the page matrix in a thread-static field,
 * skips hidden or out-of-range objects and hands each one to DrawObject. DrawObject builds the
 * paints and any pixel-grid layout (shape outline, barcode, image placement), applies at most one
 * rotation inside a canvas save/restore, and dispatches on the object kind. Thread-static flags
 * switch hatch tiles, dashed-shape paths and a one-device-pixel minimum stroke per thread.
 */
using System.Linq;
using System.Runtime.InteropServices;
using SkiaSharp;
using ReportImages;
using Pelrira.Reports.Maui.Engine.Barcodes;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Fonts;
using Pelrira.Reports.Maui.Engine.Licensing;

namespace Pelrira.Reports.Maui.Engine.Rendering;

public static class SkiaPagePainter
{
    /// <summary>
    /// Largest absolute coordinate or size, in millimetres, that IsDrawableMm accepts; objects
    /// beyond it are skipped rather than drawn.
    /// </summary>
    internal const double MaxDrawableMm = 1000000.0;

    /// <summary>
    /// Canvas total matrix captured by DrawObjects before any object is drawn; DrawHatch uses it to
    /// anchor hatch tiles to the page instead of the rotated object. It is per thread, so
    /// concurrent renders on different threads do not share it.
    /// </summary>
    [ThreadStatic]
    private static SKMatrix pageMatrix;

    /// <summary>
    /// When set on the current thread, DrawHatch builds its tile as a BGRA image of gray pixels
    /// instead of an alpha mask tinted gray.
    /// </summary>
    [ThreadStatic]
    internal static bool HatchAsColorImage;

    /// <summary>
    /// When set on the current thread, dashed rectangles and ovals are drawn through an SKPath
    /// instead of DrawRect or DrawOval.
    /// </summary>
    [ThreadStatic]
    internal static bool DashedShapesAsPaths;

    /// <summary>
    /// When set on the current thread, stroke widths and barcode bar widths are raised to at least
    /// one device pixel under the current canvas matrix.
    /// </summary>
    [ThreadStatic]
    internal static bool MinimumDevicePixelStroke;

    public static void Draw(SKCanvas canvas, ReportDocument document, PdfRenderOptions options)
    {
        DrawPage(canvas, document, options, CancellationToken.None);
    }

    internal static void DrawPage(
        SKCanvas canvas,
        ReportDocument document,
        PdfRenderOptions options,
        CancellationToken cancellationToken) => DrawPageLicensed(canvas, document, options, cancellationToken, null);

    /// <summary>
    /// A null fonts set makes DrawText and DrawArtText fetch typefaces from options.Fonts and
    /// dispose them after each object.
    /// </summary>
    internal static void DrawPageLicensed(
        SKCanvas canvas,
        ReportDocument document,
        PdfRenderOptions options,
        CancellationToken cancellationToken,
        FontResolver.ScopedTypefaces fonts)
    {
        if (!ReportsProductInfo.IsTrial)
        {
            DrawObjects(canvas, document, options, cancellationToken, fonts);
            return;
        }

        // The save/restore guarantees the trial mark starts from the caller's canvas state even if
        // drawing objects left transforms behind; an exception from DrawObjects propagates before
        // the mark is drawn.
        int state = canvas.Save();
        try
        {
            DrawObjects(canvas, document, options, cancellationToken, fonts);
        }
        finally
        {
            canvas.RestoreToCount(state);
        }

        // A cancellation that arrives after the last object stops the page here, so no trial mark
        // is drawn on a cancelled page.
        cancellationToken.ThrowIfCancellationRequested();
        ReportsTrialMark.DrawTrialMark(canvas, document.WidthMm, document.HeightMm);
    }

    internal static void DrawObjects(
        SKCanvas canvas,
        ReportDocument document,
        PdfRenderOptions options,
        CancellationToken cancellationToken = default,
        FontResolver.ScopedTypefaces fonts = null)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Runs before the page matrix is captured and before any drawing, so an exception it
        // throws leaves the canvas untouched.
        global::Buffers.DocumentLimiter.ValidateLongLines(document);
        // Captured before any per-object save/rotation, so it holds the page transform that
        // DrawHatch later combines with the inverted object transform.
        pageMatrix = canvas.TotalMatrix;
        foreach (ReportObject item in ReportRepeatLayout.Enumerate(document.Objects))
        {
            // Checked once per object, so cancellation takes effect between objects but not in the
            // middle of one.
            cancellationToken.ThrowIfCancellationRequested();
            if (!item.Visible || !IsRenderable(item))
            {
                continue;
            }

            try
            {
                // Exceptions that BarcodeTextReader.IsRecoverable accepts are swallowed so one bad
                // object does not stop the rest of the page; an ImageIOException is excluded and
                // always propagates.
                DrawObject(canvas, item, options, fonts);
            }
            catch (Exception ex) when (BarcodeTextReader.IsRecoverable(ex) && ex is not ImageIOException)
            {
            }
        }
    }

    /// <summary>
    /// Rejects an object when any position or size is NaN, infinite or beyond MaxDrawableMm, when
    /// stroke, line thickness, rotation or font size is non-finite, or when a text object has a
    /// font size of zero or less.
    /// </summary>
    internal static bool IsRenderable(ReportObject obj) =>
        IsDrawableMm(obj.X) && IsDrawableMm(obj.Y) && IsDrawableMm(obj.Width) && IsDrawableMm(obj.Height) &&
        IsFinite(obj.StrokeWidth) && IsFinite(obj.LineThickness) &&
        IsFinite(obj.Rotation) &&
        IsFinite(obj.FontSizePt) && (obj.Kind != ReportObjectKind.Text || obj.FontSizePt > 0);

    /// <summary>
    /// Converts the object's geometry to points, builds stroke and fill paints, asks the factories
    /// for a pixel-grid layout, applies one rotation and draws by kind. All canvas transforms are
    /// undone by RestoreToCount in the finally block, so no object's rotation leaks into the next.
    /// </summary>
    private static void DrawObject(SKCanvas canvas, ReportObject obj, PdfRenderOptions options, FontResolver.ScopedTypefaces fonts)
    {
        float x = (float)UnitConverter.MmToPoint(obj.X);
        float y = (float)UnitConverter.MmToPoint(obj.Y);
        float width = (float)UnitConverter.MmToPoint(obj.Width);
        float height = (float)UnitConverter.MmToPoint(obj.Height);
        // The stroke width passes through ApplyMinimumStroke before it is stored in the paint, so
        // the text frame and plain rectangle strokes use the widened value.
        float strokeWidth = ApplyMinimumStroke(canvas, (float)UnitConverter.MmToPoint(obj.StrokeWidth));
        using (SKPaint strokePaint = new SKPaint())
        {
            strokePaint.Color = ParseColor(obj.StrokeColor, SKColors.Black);
            strokePaint.IsAntialias = true;
            strokePaint.Style = SKPaintStyle.Stroke;
            strokePaint.StrokeWidth = strokeWidth;
            strokePaint.PathEffect = CreateStrokeDash(obj, strokeWidth);
            using (SKPaint fillPaint = new SKPaint())
            {
                // A disabled fill yields a transparent paint, and DrawShape skips filling when
                // alpha is zero.
                fillPaint.Color = obj.FillEnabled ? ParseColor(obj.FillColor, SKColors.Transparent) : SKColors.Transparent;
                fillPaint.IsAntialias = true;
                fillPaint.Style = SKPaintStyle.Fill;
                // For this fill style with a visible fill colour, the object is replaced by
                // Clone(false) with FillStyle set to another string-table value, so
                // ShapeOutlineFactory below sees the replaced style.
                if (obj.FillEnabled && obj.FillStyle == global::App.Text.StringTable.Text44() && fillPaint.Color.Alpha > 0)
                {
                    obj = obj.Clone(false);
                    obj.FillStyle = global::App.Text.StringTable.Text108();
                }

                // The outline is laid out on a pixel grid at the canvas's pixels-per-point;
                // outlineScale turns those pixels back into points, for example Dpi 300 gives
                // 72/300 = 0.24 points per pixel.
                ShapeOutline outline = ShapeOutlineFactory.Create(obj, SkiaFieldRenderer.GetPixelsPerPoint(canvas));
                float outlineScale = outline == null ? 0f : (float)(72.0 / outline.Dpi);
                // With an outline, the pen width and dash come from the pixel-grid layout and
                // replace the millimetre-based stroke and dash set above; the earlier path effect
                // is disposed first.
                if (outline != null)
                {
                    strokePaint.StrokeWidth = outline.Pen * outlineScale;
                    strokePaint.PathEffect?.Dispose();
                    strokePaint.PathEffect = CreateOutlineDash(outline, outlineScale);
                }

                // Each barcode layout is built only when the kind matches and RenderBarcodeText
                // returns null for the object; for a non-null result no layout is built and
                // DrawBarcode also returns early. RenderBarcodeText is called once per candidate
                // layout.
                BarcodeLayout barcodeLayout = obj.Kind == ReportObjectKind.Barcode && BarcodeEncoder.UsesBarcodeLayout(obj.BarcodeKind) && obj.Width > 0.0 && obj.Height > 0.0 && BarcodeTextReader.RenderBarcodeText(obj, x, y, width, height, 0.12f) == null
                    ? BarcodeLayoutFactory.Create(obj, SkiaFieldRenderer.GetPixelsPerPoint(canvas))
                    : null;
                BarcodeLayout2 postalLayout = obj.Kind == ReportObjectKind.Barcode && BarcodeLayoutBuilder.IsPostalOrConvenience(obj.BarcodeKind) && BarcodeTextReader.RenderBarcodeText(obj, x, y, width, height, 0.12f) == null
                    ? BarcodeLayoutBuilder.CreateBarcodeLayout(obj, SkiaFieldRenderer.GetPixelsPerPoint(canvas))
                    : null;
                DataBarLayout dataBarLayout = obj.Kind == ReportObjectKind.Barcode && DataBarEncoder.IsDataBar(obj.BarcodeKind) && obj.Width > 0.0 && obj.Height > 0.0 && BarcodeTextReader.RenderBarcodeText(obj, x, y, width, height, 0.12f) == null
                    ? DataBarLayoutFactory.Create(obj, SkiaFieldRenderer.GetPixelsPerPoint(canvas))
                    : null;
                CellLayout cellLayout = obj.Kind == ReportObjectKind.Barcode && CellBarcodeEncoder.IsCellBarcode(obj.BarcodeKind) && obj.Width > 0.0 && obj.Height > 0.0 && BarcodeTextReader.RenderBarcodeText(obj, x, y, width, height, 0.12f) == null
                    ? CellLayoutFactory.Create(obj, SkiaFieldRenderer.GetPixelsPerPoint(canvas))
                    : null;

                // Everything between Save and RestoreToCount, rotations included, is local to this
                // object.
                int state = canvas.Save();
                try
                {
                    // Only one rotation is applied, chosen in this order: image placement, outline
                    // (except lines), barcode, postal, DataBar, cell layout, then the object's own
                    // Rotation. The layout pivots are in grid pixels with a +0.5 shift to the
                    // pixel centre, scaled to points.
                    ImagePlacement placement = obj.Kind == ReportObjectKind.Image ? ImagePlacementFactory.Create(obj, SkiaFieldRenderer.GetPixelsPerPoint(canvas)) : null;
                    if (placement != null)
                    {
                        float scale = (float)(72.0 / placement.Dpi);
                        if (placement.HasImage && placement.Angle != 0.0)
                        {
                            canvas.RotateDegrees((float)placement.Angle, (placement.Pivot.Item1 + 0.5f) * scale, (placement.Pivot.Item2 + 0.5f) * scale);
                        }
                    }
                    else if (outline != null && obj.Kind != ReportObjectKind.Line)
                    {
                        // Ellipses always pivot on pixel centres; rectangles pivot half a pixel in
                        // only for odd pens, matching the stroke offset used in DrawShape.
                        float pivotOffset = (outline.Ellipse ? 0.5f : ((outline.Pen & 1) / 2f));
                        if (outline.Angle != 0.0)
                        {
                            canvas.RotateDegrees((float)outline.Angle, (outline.Pivot.Item1 + pivotOffset) * outlineScale, (outline.Pivot.Item2 + pivotOffset) * outlineScale);
                        }
                    }
                    else if (barcodeLayout != null)
                    {
                        float scale = (float)(72.0 / barcodeLayout.Dpi);
                        if (barcodeLayout.Angle != 0.0)
                        {
                            canvas.RotateDegrees((float)barcodeLayout.Angle, (barcodeLayout.X + 0.5f) * scale, (barcodeLayout.Y + barcodeLayout.Height + 0.5f) * scale);
                        }
                    }
                    else if (postalLayout != null)
                    {
                        float scale = (float)(72.0 / postalLayout.Dpi);
                        if (postalLayout.Angle != 0.0)
                        {
                            canvas.RotateDegrees((float)postalLayout.Angle, (float)(postalLayout.PivotX + 0.5) * scale, (float)(postalLayout.PivotY + 0.5) * scale);
                        }
                    }
                    else if (dataBarLayout != null)
                    {
                        float scale = (float)(72.0 / dataBarLayout.Dpi);
                        if (dataBarLayout.Angle != 0.0)
                        {
                            canvas.RotateDegrees((float)dataBarLayout.Angle, (dataBarLayout.X + 0.5f) * scale, (dataBarLayout.Y + dataBarLayout.Height + 0.5f) * scale);
                        }
                    }
                    else if (cellLayout != null)
                    {
                        float scale = (float)(72.0 / cellLayout.Dpi);
                        if (cellLayout.Angle != 0.0)
                        {
                            // A rotation that is a multiple of 90 degrees (IEEE remainder within
                            // 1e-9) pivots on the pixel corner; any other angle pivots on the
                            // pixel centre and then shifts the content by the same half pixel.
                            float pivot = System.Math.Abs(System.Math.IEEERemainder(cellLayout.Angle, 90.0)) < 1E-09
                                ? 0f
                                : 0.5f;
                            canvas.RotateDegrees((float)cellLayout.Angle, (cellLayout.X + pivot) * scale, (cellLayout.Y + cellLayout.Height + pivot) * scale);
                            if (pivot != 0f)
                            {
                                canvas.Translate(pivot * scale, pivot * scale);
                            }
                        }
                    }
                    else if (System.Math.Abs(obj.Rotation) > 0.001)
                    {
                        // Without a layout, rotation turns about the object's bottom-left corner;
                        // for a customer postal barcode the pivot height comes from
                        // PostalCustomerPoint instead, e.g. 10 gives 3.6 mm = 3.6*72/25.4 ≈ 10.2
                        // points below y.
                        float pivotY = obj.Kind == ReportObjectKind.Barcode && obj.BarcodeKind == BarcodeKind.PostalCustomer
                            ? (float)(3.6 * obj.PostalCustomerPoint / 10.0 * 72.0 / 25.4)
                            : height;
                        canvas.RotateDegrees((float)obj.Rotation, x, y + pivotY);
                    }

                    switch (obj.Kind)
                    {
                        case ReportObjectKind.Text:
                            // Empty text draws nothing at all, not even the fill or frame.
                            if (!string.IsNullOrEmpty(obj.Text))
                            {
                                if (obj.FillEnabled)
                                {
                                    using (SKPaint backgroundPaint = new SKPaint())
                                    {
                                        backgroundPaint.Color = ParseColor(obj.FillColor, SKColors.Transparent);
                                        backgroundPaint.IsAntialias = true;
                                        canvas.DrawRect(x, y, width, height, backgroundPaint);
                                    }
                                }

                                float[] dashSource;
                                // The dashed frame is used only when the stroke is positive, a
                                // path effect exists, both sides are non-zero, and DimensionScaler
                                // yields both a dash pattern and a normalized dash; otherwise a
                                // solid or plain-dashed rectangle stroke is drawn instead.
                                if (strokeWidth > 0f && strokePaint.PathEffect != null && width != 0f && height != 0f && (dashSource = DimensionScaler.GetDashPattern(obj)) != null && DimensionScaler.NormalizeDash(dashSource) is { } dash)
                                {
                                    double pixelsPerPoint = SkiaFieldRenderer.GetPixelsPerPoint(canvas);
                                    float px = (float)(72.0 / pixelsPerPoint);
                                    int pen = DimensionScaler.ToPenPixels(obj.StrokeWidth, pixelsPerPoint);
                                    int left = DimensionScaler.ToPixels(obj.X, pixelsPerPoint);
                                    int top = DimensionScaler.ToPixels(obj.Y, pixelsPerPoint);
                                    int pixelWidth = DimensionScaler.ToPixels(obj.Width, pixelsPerPoint);
                                    int pixelHeight = DimensionScaler.ToPixels(obj.Height, pixelsPerPoint);
                                    // Odd pen widths are offset by half a pixel so the stroke
                                    // covers whole device pixels; e.g. pen 3 gives offset 0.5, pen
                                    // 2 gives 0.
                                    float offset = (pen & 1) / 2f;
                                    using (SKPaint dashPaint = strokePaint.Clone())
                                    {
                                        dashPaint.StrokeWidth = pen * px;
                                        using SKPathEffect effect = SKPathEffect.CreateDash(dash.Item1.Select(p => p * pen * px).ToArray(), dash.Item2 * pen * px);
                                        dashPaint.PathEffect = effect;
                                        using SKPath path = new SKPath();
                                        bool first = true;
                                        // The four frame edges come from string-table values
                                        // passed to EnumerateFrameSegments; the first segment
                                        // starts the path and each segment then extends it.
                                        foreach (PathSegment segment in DimensionScaler.EnumerateFrameSegments(left, top, left + pixelWidth, top + pixelHeight, global::App.Text.StringTable.Text463(), global::App.Text.StringTable.Text465(), global::App.Text.StringTable.Text464(), global::App.Text.StringTable.Text466()))
                                        {
                                            if (first)
                                            {
                                                path.MoveTo((float)(segment.X1 + offset) * px, (float)(segment.Y1 + offset) * px);
                                                first = false;
                                            }
                                            path.LineTo((float)(segment.X2 + offset) * px, (float)(segment.Y2 + offset) * px);
                                        }
                                        canvas.DrawPath(path, dashPaint);
                                    }
                                }
                                else if (strokeWidth > 0f)
                                {
                                    DrawRectStroke(canvas, SKRect.Create(x, y, width, height), strokePaint);
                                }

                                // Text draws only for non-negative sizes, while the background and
                                // frame above are drawn for any size.
                                if (width >= 0f && height >= 0f)
                                {
                                    DrawText(canvas, obj, x, y, width, height, options, fonts);
                                }
                            }
                            break;
                        case ReportObjectKind.Line:
                            // Line objects draw only from the outline; no rotation was applied for
                            // them above, so the outline strokes are taken to hold the final
                            // geometry.
                            DrawLineShape(canvas, outline, outlineScale, strokePaint);
                            break;
                        case ReportObjectKind.Rectangle:
                        case ReportObjectKind.Ellipse:
                            DrawShape(canvas, obj, outline, outlineScale, fillPaint, strokePaint);
                            break;
                        case ReportObjectKind.Barcode:
                            // The first non-null layout wins in the order cell, postal, DataBar,
                            // general; with none, DrawBarcode handles the object directly.
                            if (cellLayout != null)
                            {
                                PelriraBarcodeSkiaRenderer.DrawCellGrid(canvas, cellLayout);
                            }
                            else if (postalLayout != null)
                            {
                                PelriraBarcodeSkiaRenderer.DrawCellGridWithText(canvas, obj, postalLayout, x, y, width, height);
                            }
                            else if (dataBarLayout != null)
                            {
                                PelriraBarcodeSkiaRenderer.DrawWithDataBar(canvas, obj, x, y, width, height, 0.12f, 0.75f, dataBarLayout);
                            }
                            else if (barcodeLayout != null)
                            {
                                PelriraBarcodeSkiaRenderer.DrawWithLayout(canvas, obj, x, y, width, height, 0.12f, 0.75f, barcodeLayout);
                            }
                            else
                            {
                                DrawBarcode(canvas, obj, x, y, width, height);
                            }

                            break;
                        case ReportObjectKind.Image:
                            DrawImage(canvas, obj, placement);
                            break;
                        case ReportObjectKind.ArtText:
                            DrawArtText(canvas, obj, x, y, width, height, options, fonts);
                            break;
                    }
                }
                finally
                {
                    canvas.RestoreToCount(state);
                }
            }
        }
    }

    /// <summary>
    /// A scoped font set owns its typefaces, so they are not disposed here; a typeface from
    /// options.Fonts is disposed by the using after the text is drawn.
    /// </summary>
    private static void DrawText(SKCanvas canvas, ReportObject obj, float x, float y, float width, float height, PdfRenderOptions options, FontResolver.ScopedTypefaces fonts)
    {
        if (fonts != null)
        {
            SkiaFieldRenderer.Draw(
                canvas,
                obj,
                x,
                y,
                width,
                height,
                fonts.GetTypeface(obj.FontFamily, obj.FontBold, obj.FontItalic));
            return;
        }

        using SKTypeface typeface = options.Fonts.GetTypeface(obj.FontFamily, obj.FontBold, obj.FontItalic);
        SkiaFieldRenderer.Draw(canvas, obj, x, y, width, height, typeface);
    }

    /// <summary>
    /// Art text is skipped for empty text or a non-positive box and always uses the family's
    /// regular style, ignoring bold and italic.
    /// </summary>
    private static void DrawArtText(SKCanvas canvas, ReportObject obj, float x, float y, float width, float height, PdfRenderOptions options, FontResolver.ScopedTypefaces fonts)
    {
        if (string.IsNullOrEmpty(obj.Text) || width <= 0f || height <= 0f)
        {
            return;
        }

        if (fonts != null)
        {
            SkiaArtTextRenderer.Draw(canvas, obj, x, y, width, height, fonts.GetTypeface(obj.FontFamily, false, false));
            return;
        }

        using SKTypeface typeface = options.Fonts.GetTypeface(obj.FontFamily, false, false);
        SkiaArtTextRenderer.Draw(canvas, obj, x, y, width, height, typeface);
    }

    /// <summary>
    /// Returns null for a solid or zero-width pen or when NormalizeDash rejects the pattern.
    /// Intervals and phase are in pen widths, so each is multiplied by Pen * unit; e.g. pen 2 at
    /// 0.24 points per pixel turns interval 3 into 1.44 points.
    /// </summary>
    private static SKPathEffect CreateOutlineDash(ShapeOutline outline, float unit)
    {
        if (outline.Dash == null || outline.Pen <= 0)
        {
            return null;
        }

        if (DimensionScaler.NormalizeDash(outline.Dash) is not { } dash)
        {
            return null;
        }

        float scale = outline.Pen * unit;
        return SKPathEffect.CreateDash(
            dash.Item1.Select(p => p * scale).ToArray(),
            dash.Item2 * scale);
    }

    /// <summary>
    /// Returns the shift that puts the stroke's leading edge on a whole pixel. Value 10, pen 3:
    /// start 8.5, ceiling 9, shift 0.5, so the line sits at 10.5 and covers 9 to 12. Pen 2: start
    /// 9, shift 0. The 1e-9 keeps an exact integer start from being pushed up a whole pixel.
    /// </summary>
    private static double SnapOffset(double value, int pen)
    {
        double start = value - pen / 2.0;
        return System.Math.Ceiling(start - 1E-09) - start;
    }

    /// <summary>
    /// Only the coordinate across the line is snapped: y for a horizontal line (y1 == y2), x for
    /// anything else. extendEnd adds one pixel to the larger end along the line, e.g. x 5 to 10
    /// becomes 5 to 11.
    /// </summary>
    private static void DrawSnappedLine(SKCanvas canvas, double x1, double y1, double x2, double y2, int pen, float scale, bool extendEnd, SKPaint paint)
    {
        if (y1 == y2)
        {
            double offset = SnapOffset(y1, pen);
            y1 += offset;
            y2 += offset;
            if (extendEnd)
            {
                if (x2 >= x1) x2++; else x1++;
            }
        }
        else
        {
            double offset = SnapOffset(x1, pen);
            x1 += offset;
            x2 += offset;
            if (extendEnd)
            {
                if (y2 >= y1) y2++; else y1++;
            }
        }

        canvas.DrawLine(
            (float)(x1 * scale), (float)(y1 * scale),
            (float)(x2 * scale), (float)(y2 * scale),
            paint);
    }

    /// <summary>
    /// Draws nothing for a zero or negative pen; otherwise each stroke is drawn as an arc, a
    /// snapped axis-aligned line, or a diagonal line through pixel centres.
    /// </summary>
    private static void DrawLineShape(SKCanvas canvas, ShapeOutline outline, float scale, SKPaint paint)
    {
        if (outline.Pen <= 0)
        {
            return;
        }

        foreach (LineStroke stroke in outline.Strokes)
        {
            if (outline.ArcThickness != 0)
            {
                // Strokes for which TryGetArc fails are skipped without drawing anything.
                if (DimensionScaler.TryGetArc(stroke.X1, stroke.Y1, stroke.X2, stroke.Y2, (double)outline.ArcThickness, out double centerX, out double centerY, out double radius, out double startAngle, out double sweepAngle))
                {
                    using SKPath path = new SKPath();
                    // A negative sweep is turned into the same arc swept forward, e.g. start 30,
                    // sweep -60 becomes start -30, sweep 60.
                    if (sweepAngle < 0.0)
                    {
                        startAngle += sweepAngle;
                        sweepAngle = -sweepAngle;
                    }

                    path.AddArc(
                        new SKRect(
                            (float)((centerX - radius + 0.5) * scale),
                            (float)((centerY - radius + 0.5) * scale),
                            (float)((centerX + radius + 0.5) * scale),
                            (float)((centerY + radius + 0.5) * scale)),
                        (float)startAngle,
                        (float)sweepAngle);
                    canvas.DrawPath(path, paint);
                }
            }
            else if (stroke.X1 == stroke.X2 || stroke.Y1 == stroke.Y2)
            {
                // The end is extended by a pixel only for a single, solid, one-pixel stroke.
                DrawSnappedLine(canvas, stroke.X1, stroke.Y1, stroke.X2, stroke.Y2, outline.Pen, scale, outline.Pen == 1 && outline.Strokes.Count == 1 && outline.Dash == null, paint);
            }
            else
            {
                canvas.DrawLine(
                    (float)((stroke.X1 + 0.5) * scale),
                    (float)((stroke.Y1 + 0.5) * scale),
                    (float)((stroke.X2 + 0.5) * scale),
                    (float)((stroke.Y2 + 0.5) * scale),
                    paint);
            }
        }
    }

    /// <summary>
    /// For each ring, inner non-flat rings are filled and optionally hatched first, then the ring's
    /// outline is stroked over them. Rings with a zero pen or no size are not stroked, and flat
    /// rings are stroked as a snapped line.
    /// </summary>
    private static void DrawShape(SKCanvas canvas, ReportObject obj, ShapeOutline outline, float scale, SKPaint fillPaint, SKPaint strokePaint)
    {
        foreach (Ring ring in outline.Rings)
        {
            if (ring.Inner && !ring.Flat)
            {
                // Ellipse fills are shifted to pixel centres; rectangle fills stay on pixel edges.
                float fillOffset = outline.Ellipse ? 0.5f : 0f;
                SKRect fillRect = new SKRect((ring.Left + fillOffset) * scale, (ring.Top + fillOffset) * scale, (ring.Right + fillOffset) * scale, (ring.Bottom + fillOffset) * scale);
                // The path is built even when the fill is transparent, because the hatch below is
                // clipped to it.
                using (SKPath fillPath = CreateShapePath(obj, outline, ring, fillRect, scale))
                {
                    if (fillPaint.Color.Alpha > 0)
                    {
                        if (outline.Ellipse)
                        {
                            canvas.DrawOval(fillRect, fillPaint);
                        }
                        else if (ring.Radius <= 0)
                        {
                            canvas.DrawRect(fillRect, fillPaint);
                        }
                        else
                        {
                            canvas.DrawPath(fillPath, fillPaint);
                        }
                    }

                    if (outline.Hatch)
                    {
                        DrawHatch(canvas, fillPath, obj.HatchDensity, 0.12f);
                    }
                }
            }

            // A ring collapsed to a single point is never stroked, even when the pen is positive.
            if (outline.Pen <= 0 || (ring.Left == ring.Right && ring.Top == ring.Bottom))
            {
                continue;
            }

            if (ring.Flat)
            {
                DrawSnappedLine(canvas, ring.Left, ring.Top, ring.Right, ring.Bottom, outline.Pen, scale, false, strokePaint);
                continue;
            }

            // Same offset rule as the rotation pivot: 0.5 for ellipses, half a pixel for odd pens
            // on rectangles.
            float offset = outline.Ellipse ? 0.5f : ((outline.Pen & 1) / 2f);
            SKRect strokeRect = new SKRect((ring.Left + offset) * scale, (ring.Top + offset) * scale, (ring.Right + offset) * scale, (ring.Bottom + offset) * scale);
            if (outline.Ellipse)
            {
                DrawOvalStroke(canvas, strokeRect, strokePaint);
                continue;
            }

            // Dashed strokes go through the ring's segment path only while the corner radius fits
            // the ring (twice the radius no larger than the shorter side); larger radii fall
            // through to the plain rounded path.
            if (strokePaint.PathEffect != null && ring.Radius * 2 <= System.Math.Min(ring.Right - ring.Left, ring.Bottom - ring.Top))
            {
                using SKPath ringPath = BuildRingPath(outline, ring, offset, scale);
                canvas.DrawPath(ringPath, strokePaint);
                continue;
            }

            if (ring.Radius <= 0)
            {
                DrawRectStroke(canvas, strokeRect, strokePaint);
            }
            else
            {
                using SKPath shapePath = CreateShapePath(obj, outline, ring, strokeRect, scale);
                canvas.DrawPath(shapePath, strokePaint);
            }
        }
    }

    /// <summary>
    /// Chains the ring's segments into one path: arcs join from the current point (forceMoveTo
    /// false), the first straight segment opens the path, and zero-length straight segments are
    /// skipped. The caller owns and disposes the returned path.
    /// </summary>
    private static SKPath BuildRingPath(ShapeOutline outline, Ring ring, float offset, float scale)
    {
        SKPath path = new SKPath();
        bool first = true;
        foreach (PathSegment segment in outline.GetRingSegments(ring))
        {
            if (segment.IsArc)
            {
                path.ArcTo(
                    new SKRect((float)(segment.X1 + offset) * scale, (float)(segment.Y1 + offset) * scale, (float)(segment.X2 + offset) * scale, (float)(segment.Y2 + offset) * scale),
                    (float)segment.StartAngle,
                    (float)segment.Sweep,
                    false);
                continue;
            }

            if (first)
            {
                path.MoveTo((float)(segment.X1 + offset) * scale, (float)(segment.Y1 + offset) * scale);
                first = false;
            }

            if (segment.Length > 0.0)
            {
                path.LineTo((float)(segment.X2 + offset) * scale, (float)(segment.Y2 + offset) * scale);
            }
        }

        return path;
    }

    /// <summary>
    /// Rounded rectangles (non-ellipse with positive radius) use CreateRoundedRectPath with the
    /// radius scaled to points; otherwise the path is a clockwise oval or rectangle on rect.
    /// </summary>
    private static SKPath CreateShapePath(ReportObject obj, ShapeOutline outline, Ring ring, SKRect rect, float scale)
    {
        if (!outline.Ellipse && ring.Radius > 0)
        {
            return CreateRoundedRectPath(obj, rect.Left, rect.Top, rect.Width, rect.Height, ring.Radius * scale);
        }

        SKPath path = new SKPath();
        if (outline.Ellipse)
        {
            path.AddOval(rect, SKPathDirection.Clockwise);
        }
        else
        {
            path.AddRect(rect, SKPathDirection.Clockwise);
        }

        return path;
    }

    /// <summary>The dash of the object's line style in multiples of the pitch; null for a solid line.</summary>
    internal static float[] StrokeDashPattern(ReportObject obj, out bool snapPitch)
    {
        string style = obj.StrokeStyle;
        float[] pattern;
        if (style == global::App.Text.StringTable.Text109())
        {
            pattern = new float[] { 3f, 1f };
        }
        else if (style == global::App.Text.StringTable.Text110())
        {
            pattern = new float[] { 1f, 1f };
        }
        else if (style == global::App.Text.StringTable.Text111())
        {
            pattern = new float[] { 3f, 1f, 1f, 1f };
        }
        else if (style == global::App.Text.StringTable.Text112())
        {
            pattern = new float[] { 3f, 1f, 1f, 1f, 1f, 1f };
        }
        else if (style == global::App.Text.StringTable.Text113())
        {
            pattern = ParseDashPattern(obj.StrokeDashPattern);
        }
        else
        {
            pattern = null;
        }

        snapPitch = style == global::App.Text.StringTable.Text109() || style == global::App.Text.StringTable.Text111();
        float[] custom = ParseDashPattern(obj.StrokeDashPattern);
        if (custom != null && custom.Length >= 2 && custom[0] > 0f && custom[1] > 0f)
        {
            pattern = custom;
            snapPitch = false;
        }

        return pattern;
    }

    /// <summary>
    /// Each pattern entry is multiplied by the pitch. The pitch is the stroke width unless the
    /// style snaps and dots ≥ 1.5; e.g. StrokeWidth 0.2 gives dots 4.724, rounded up to 5 since the
    /// fraction exceeds 0.5, so pitch 5 * 0.12 = 0.6. Returns null for a solid style or a
    /// non-positive stroke.
    /// </summary>
    private static SKPathEffect CreateStrokeDash(ReportObject obj, float strokeWidth)
    {
        float[] pattern = StrokeDashPattern(obj, out bool snapPitch);
        float dots = (float)obj.StrokeWidth * 23.622047f;
        float wholeDots = (float)System.Math.Truncate((double)dots);
        float pitch = snapPitch && dots >= 1.5f
            ? (wholeDots + (dots - wholeDots > 0.5f ? 1 : 0)) * 0.12f
            : strokeWidth;
        if (!(strokeWidth <= 0f) && pattern != null)
        {
            return SKPathEffect.CreateDash(pattern.Select(p => p * pitch).ToArray(), 0f);
        }

        return null;
    }

    /// <summary>
    /// Values may be separated by commas, spaces or semicolons and are parsed with the invariant
    /// culture; any unparseable entry makes the whole pattern null.
    /// </summary>
    private static float[] ParseDashPattern(string text)
    {
        string[] parts = text.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
        float[] values = new float[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            if (!float.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out values[i]))
            {
                return null;
            }
        }

        return PositiveDash(values);
    }

    /// <summary>
    /// Drops zero and negative entries, returns null if none remain, and doubles an odd-length list
    /// so it has an on/off pair count, e.g. {3, 1, 2} becomes {3, 1, 2, 3, 1, 2}.
    /// </summary>
    internal static float[] PositiveDash(float[] values)
    {
        float[] positive = values.Where(v => v > 0f).ToArray();
        if (positive.Length == 0)
        {
            return null;
        }

        if (positive.Length % 2 != 0)
        {
            return positive.Concat(positive).ToArray();
        }

        return positive;
    }

    /// <summary>
    /// The scale is the length of the transformed x unit vector, so the minimum width is one device
    /// pixel; e.g. scale 4 raises 0.1 to 0.25. A flag off, a non-positive width or a zero scale
    /// returns the width unchanged.
    /// </summary>
    private static float ApplyMinimumStroke(SKCanvas canvas, float width)
    {
        if (!MinimumDevicePixelStroke || width <= 0f)
        {
            return width;
        }

        SKMatrix matrix = canvas.TotalMatrix;
        float scale = (float)System.Math.Sqrt((double)(matrix.ScaleX * matrix.ScaleX + matrix.SkewY * matrix.SkewY));
        if (!(scale > 0f))
        {
            return width;
        }

        return System.Math.Max(width, 1f / scale);
    }

    private static void DrawRectStroke(SKCanvas canvas, SKRect rect, SKPaint paint)
    {
        if (TryDrawDegenerateRect(canvas, rect, paint))
        {
            return;
        }

        if (!DashedShapesAsPaths || paint.PathEffect == null)
        {
            canvas.DrawRect(rect, paint);
            return;
        }

        using SKPath path = new SKPath();
        path.AddRect(rect, SKPathDirection.Clockwise);
        canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// Returns false for a rectangle with area; for zero width and height it draws nothing but
    /// still returns true; for one zero side it draws a single line along the rectangle.
    /// </summary>
    internal static bool TryDrawDegenerateRect(SKCanvas canvas, SKRect rect, SKPaint paint)
    {
        if (rect.Width != 0f && rect.Height != 0f)
        {
            return false;
        }

        if (rect.Width == 0f && rect.Height == 0f)
        {
            return true;
        }

        canvas.DrawLine(rect.Left, rect.Top, rect.Right, rect.Bottom, paint);
        return true;
    }

    private static void DrawOvalStroke(SKCanvas canvas, SKRect rect, SKPaint paint)
    {
        if (TryDrawDegenerateRect(canvas, rect, paint))
        {
            return;
        }

        if (!DashedShapesAsPaths || paint.PathEffect == null)
        {
            canvas.DrawOval(rect, paint);
            return;
        }

        using SKPath path = new SKPath();
        path.AddOval(rect, SKPathDirection.Clockwise);
        canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// Fills the path with an 8×8 tile from HatchPattern.Bits, each tile cell being cellSize points
    /// in page space. A null bit table draws no hatch.
    /// </summary>
    private static void DrawHatch(SKCanvas canvas, SKPath path, int density, float cellSize)
    {
        bool[] bits = HatchPattern.Bits(density);
        if (bits == null)
        {
            return;
        }

        SKColor gray = new SKColor(128, 128, 128);
        using SKBitmap bitmap = HatchAsColorImage
            ? new SKBitmap(8, 8, SKColorType.Bgra8888, SKAlphaType.Premul)
            : new SKBitmap(new SKImageInfo(8, 8, SKColorType.Alpha8, SKAlphaType.Premul));
        // The colour tile holds gray pixels painted with a black paint; the Alpha8 tile is a mask
        // that takes its gray from the paint colour.
        if (HatchAsColorImage)
        {
            for (int i = 0; i < 64; i++)
            {
                bitmap.SetPixel(i % 8, i / 8, bits[i] ? gray : SKColors.Transparent);
            }
        }
        else
        {
            byte[] alpha = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                alpha[i] = bits[i] ? (byte)255 : (byte)0;
            }

            // Alpha8 rows are 8 bytes here, so the 64 bytes are copied in one block and the bitmap
            // is told its pixels changed.
            Marshal.Copy(alpha, 0, bitmap.GetPixels(), 64);
            bitmap.NotifyPixelsChanged();
        }

        using SKImage image = SKImage.FromBitmap(bitmap);
        // A zero page matrix means DrawObjects did not run on this thread, so identity is used
        // instead.
        SKMatrix page = pageMatrix.ScaleX == 0f && pageMatrix.ScaleY == 0f ? SKMatrix.Identity : pageMatrix;
        if (!canvas.TotalMatrix.TryInvert(out SKMatrix inverse))
        {
            return;
        }

        // Mapping tile space through the cell scale, the page matrix and then the inverse of the
        // current transform keeps the hatch aligned to the page grid, unrotated even when the
        // object is rotated.
        SKMatrix localMatrix = SKMatrix.Concat(SKMatrix.Concat(inverse, page), SKMatrix.CreateScale(cellSize, cellSize));
        // Nearest sampling is used when one cell covers at least about one device pixel (cellSize
        // times the page scale, from the determinant's root); smaller cells use linear filtering
        // with mipmaps to avoid aliasing.
        SKSamplingOptions sampling = cellSize * System.Math.Sqrt(System.Math.Abs(page.ScaleX * page.ScaleY - page.SkewX * page.SkewY)) >= 0.999
            ? new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None)
            : new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);
        using SKShader shader = SKShader.CreateImage(image, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, sampling, localMatrix);
        using SKPaint paint = new SKPaint
        {
            Shader = shader,
            Color = HatchAsColorImage ? SKColors.Black : gray,
            IsAntialias = true,
            Style = SKPaintStyle.Fill
        };
        canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// When the radius is more than half the shorter side, corners are drawn as arcs joined
    /// directly to each other and the path uses even-odd fill; otherwise each side is shortened by
    /// the radius at rounded corners and joined by quarter arcs, with square corners drawn as plain
    /// lines.
    /// </summary>
    private static SKPath CreateRoundedRectPath(ReportObject obj, float left, float top, float width, float height, float radius)
    {
        if (radius > System.Math.Min(System.Math.Abs(width), System.Math.Abs(height)) / 2f)
        {
            SKPath evenOddPath = new SKPath { FillType = SKPathFillType.EvenOdd };
            if (obj.RoundTopLeft)
            {
                evenOddPath.MoveTo(left, top + radius);
                evenOddPath.ArcTo(new SKRect(left, top, left + 2f * radius, top + 2f * radius), 180f, 90f, false);
            }
            else
            {
                evenOddPath.MoveTo(left, top);
            }

            if (obj.RoundTopRight)
            {
                evenOddPath.ArcTo(new SKRect(left + width - 2f * radius, top, left + width, top + 2f * radius), 270f, 90f, false);
            }
            else
            {
                evenOddPath.LineTo(left + width, top);
            }

            if (obj.RoundBottomRight)
            {
                evenOddPath.ArcTo(new SKRect(left + width - 2f * radius, top + height - 2f * radius, left + width, top + height), 0f, 90f, false);
            }
            else
            {
                evenOddPath.LineTo(left + width, top + height);
            }

            if (obj.RoundBottomLeft)
            {
                evenOddPath.ArcTo(new SKRect(left, top + height - 2f * radius, left + 2f * radius, top + height), 90f, 90f, false);
            }
            else
            {
                evenOddPath.LineTo(left, top + height);
            }

            evenOddPath.Close();
            return evenOddPath;
        }

        float right = left + width;
        float bottom = top + height;
        SKPath path = new SKPath();
        path.MoveTo(left + (obj.RoundTopLeft ? radius : 0f), top);
        path.LineTo(right - (obj.RoundTopRight ? radius : 0f), top);
        if (obj.RoundTopRight)
        {
            path.ArcTo(new SKRect(right - 2f * radius, top, right, top + 2f * radius), 270f, 90f, false);
        }
        else
        {
            path.LineTo(right, top);
        }

        path.LineTo(right, bottom - (obj.RoundBottomRight ? radius : 0f));
        if (obj.RoundBottomRight)
        {
            path.ArcTo(new SKRect(right - 2f * radius, bottom - 2f * radius, right, bottom), 0f, 90f, false);
        }
        else
        {
            path.LineTo(right, bottom);
        }

        path.LineTo(left + (obj.RoundBottomLeft ? radius : 0f), bottom);
        if (obj.RoundBottomLeft)
        {
            path.ArcTo(new SKRect(left, bottom - 2f * radius, left + 2f * radius, bottom), 90f, 90f, false);
        }
        else
        {
            path.LineTo(left, bottom);
        }

        path.LineTo(left, top + (obj.RoundTopLeft ? radius : 0f));
        if (obj.RoundTopLeft)
        {
            path.ArcTo(new SKRect(left, top, left + 2f * radius, top + 2f * radius), 180f, 90f, false);
        }
        else
        {
            path.LineTo(left, top);
        }

        path.Close();
        return path;
    }

    /// <summary>
    /// With MinimumDevicePixelStroke and a non-zero scale, bars are one device pixel wide, and the
    /// origin is rounded to a whole device pixel when the matrix is a pure scale or a quarter-turn;
    /// otherwise bars are 0.75 points wide.
    /// </summary>
    private static void DrawBarcode(SKCanvas canvas, ReportObject obj, float x, float y, float width, float height)
    {
        if (BarcodeTextReader.RenderBarcodeText(obj, x, y, width, height, 0.12f) != null)
        {
            return;
        }

        float lineWidth = 0.75f;
        if (MinimumDevicePixelStroke)
        {
            SKMatrix matrix = canvas.TotalMatrix;
            float scale = (float)System.Math.Sqrt((double)(matrix.ScaleX * matrix.ScaleX + matrix.SkewY * matrix.SkewY));
            if (scale > 0f)
            {
                lineWidth = 1f / scale;
                // Axis-aligned means either both diagonal terms or both skew terms are near zero,
                // so rounding one point to the device grid keeps every bar edge on it.
                bool axisAligned = (System.Math.Abs(matrix.ScaleX) < 0.001f && System.Math.Abs(matrix.ScaleY) < 0.001f)
                    || (System.Math.Abs(matrix.SkewX) < 0.001f && System.Math.Abs(matrix.SkewY) < 0.001f);
                if (axisAligned && matrix.TryInvert(out SKMatrix inverse))
                {
                    SKPoint device = matrix.MapPoint(x, y);
                    SKPoint snapped = inverse.MapPoint((float)System.Math.Round((double)device.X), (float)System.Math.Round((double)device.Y));
                    x = snapped.X;
                    y = snapped.Y;
                }

                PelriraBarcodeSkiaRenderer.DrawWithDotsPerPoint(canvas, obj, x, y, width, height, 0.12f, lineWidth, scale);
                return;
            }
        }

        PelriraBarcodeSkiaRenderer.Draw(canvas, obj, x, y, width, height, 0.12f, lineWidth);
    }

    /// <summary>
    /// Draws the optional background, the image in its normalized rectangle, then a frame with the
    /// pen; the frame is skipped when DrawImageInRect returns false or the pen is zero or less.
    /// </summary>
    private static void DrawImage(SKCanvas canvas, ReportObject obj, ImagePlacement placement)
    {
        if (!placement.HasImage)
        {
            return;
        }

        float unit = (float)(72.0 / placement.Dpi);

        if (placement.Background && placement.FrameLeft != placement.FrameRight && placement.FrameTop != placement.FrameBottom)
        {
            using SKPaint backgroundPaint = new SKPaint
            {
                Color = ParseColor(obj.FillColor, SKColors.Transparent),
                Style = SKPaintStyle.Fill
            };
            canvas.DrawRect(
                new SKRect(placement.FrameLeft * unit, placement.FrameTop * unit, placement.FrameRight * unit, placement.FrameBottom * unit),
                backgroundPaint);
        }

        // A negative width or height is normalized to a positive rectangle; the sign is passed to
        // DrawImageInRect as horizontal and vertical flip flags.
        float left = System.Math.Min(placement.X, placement.X + placement.Width);
        float top = System.Math.Min(placement.Y, placement.Y + placement.Height);
        float width = System.Math.Abs(placement.Width);
        float height = System.Math.Abs(placement.Height);

        SKRect imageRect = SKRect.Create((left + 0.5f) * unit, (top + 0.5f) * unit, width * unit, height * unit);
        var (boundsLeft, boundsTop, boundsRight, boundsBottom) = placement.GetPixelBounds();
        SKRect boundsRect = new SKRect(boundsLeft * unit, boundsTop * unit, boundsRight * unit, boundsBottom * unit);
        if (!ImageRenderer.DrawImageInRect(canvas, obj, imageRect, placement.Width < 0f, placement.Height < 0f, boundsRect, unit))
        {
            return;
        }

        if (placement.Pen <= 0)
        {
            return;
        }

        using SKPaint framePaint = new SKPaint
        {
            Color = ParseColor(obj.StrokeColor, SKColors.Black),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = placement.Pen * unit
        };
        // The dash is scaled by pen times unit as in CreateOutlineDash; the effect is disposed at
        // the end of this block after the frame is drawn.
        using (SKPathEffect? dashEffect = placement.Dash != null && DimensionScaler.NormalizeDash(placement.Dash) is { } dash
            ? SKPathEffect.CreateDash(dash.Item1.Select(p => p * placement.Pen * unit).ToArray(), dash.Item2 * placement.Pen * unit)
            : null)
        {
            framePaint.PathEffect = dashEffect;
            double right = left + width;
            double bottom = top + height;
            // Each frame edge is snapped with SnapOffset so the pen covers whole pixels, the same
            // rule as DrawSnappedLine.
            SKRect frame = new SKRect(
                (float)((left + SnapOffset(left, placement.Pen)) * unit),
                (float)((top + SnapOffset(top, placement.Pen)) * unit),
                (float)((right + SnapOffset(right, placement.Pen)) * unit),
                (float)((bottom + SnapOffset(bottom, placement.Pen)) * unit));
            if (TryDrawDegenerateRect(canvas, frame, framePaint))
            {
                return;
            }

            // Solid frames are drawn as one rectangle; dashed frames follow BuildOutline with
            // every point snapped so the dash runs along the placement's own outline.
            if (dashEffect == null)
            {
                canvas.DrawRect(frame, framePaint);
                return;
            }

            using SKPath path = new SKPath();
            bool first = true;
            foreach (PathSegment segment in placement.BuildOutline())
            {
                if (first)
                {
                    path.MoveTo(
                        (float)((segment.X1 + SnapOffset(segment.X1, placement.Pen)) * unit),
                        (float)((segment.Y1 + SnapOffset(segment.Y1, placement.Pen)) * unit));
                    first = false;
                }

                path.LineTo(
                    (float)((segment.X2 + SnapOffset(segment.X2, placement.Pen)) * unit),
                    (float)((segment.Y2 + SnapOffset(segment.Y2, placement.Pen)) * unit));
            }
            canvas.DrawPath(path, framePaint);
        }
    }

    private static SKColor ParseColor(string text, SKColor fallback)
    {
        return ColorParser.Parse(text, fallback);
    }

    /// <summary>
    /// NaN and both infinities are rejected; every other double, including very large values,
    /// passes.
    /// </summary>
    internal static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

    internal static bool IsDrawableMm(double value) => IsFinite(value) && Math.Abs(value) <= MaxDrawableMm;
}
