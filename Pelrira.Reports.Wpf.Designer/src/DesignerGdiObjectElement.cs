using System.Windows;
using System.Windows.Media;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>Pixel-aligned WPF presentation of one native visible text, barcode, or clip-image object.</summary>
sealed class DesignerGdiObjectElement : FrameworkElement
{
    internal ImageSource? Source { get; init; }
    internal Rect LocalBounds { get; init; }
    /// <summary>Native-device presentation outline supplied by the owning raster variant.</summary>
    internal Geometry? HitGeometry { get; init; }
    /// <summary>Native-device stroke only for explicit omitted presentation fill and computed stroke extent.</summary>
    internal Pen? HitPen { get; init; }

    /// <summary>Draws reported bounds; clipped raster content remains smaller inside them.</summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
        // Nothing is drawn until a source is supplied.
        if (Source is null) return;
        var transformed = false;
        var matrix = RenderTransform?.Value ?? Matrix.Identity;
        // Pushes the inverse of the render transform, taken about RenderTransformOrigin, so the
        // image itself is drawn untransformed. A singular matrix has no inverse, so the image is
        // then drawn as is.
        if (!matrix.IsIdentity)
        {
            var origin = new Point(RenderTransformOrigin.X * RenderSize.Width, RenderTransformOrigin.Y * RenderSize.Height);
            var local = Matrix.Identity;
            local.Translate(-origin.X, -origin.Y); local.Append(matrix); local.Translate(origin.X, origin.Y);
            if (local.HasInverse)
            {
                local.Invert();
                drawingContext.PushTransform(new MatrixTransform(local));
                transformed = true;
            }
        }
        drawingContext.DrawImage(Source, LocalBounds);
        if (transformed) drawingContext.Pop();
    }
    /// <summary>Uses native-pixel presentation outline instead of the enlarged partial raster bitmap.</summary>
    protected override HitTestResult? HitTestCore(PointHitTestParameters hitTestParameters)
    {
        var point = hitTestParameters.HitPoint;
        // Without an outline the whole element box is hit. With a pen, only the stroke band
        // counts, not the interior.
        if ((HitGeometry is null ? new Rect(0, 0, ActualWidth, ActualHeight).Contains(point) : HitPen is null ? HitGeometry.FillContains(point) : HitGeometry.StrokeContains(HitPen, point)) is false) return null;
        return new PointHitTestResult(this, point);
    }
    /// <summary>Preserves WPF bounds-candidate cancellation while targeting only drawn native content.</summary>
    protected override GeometryHitTestResult? HitTestCore(GeometryHitTestParameters hitTestParameters)
    {
        // Follows the same rules as the point test: stroke tests use the widened outline.
        var geometry = HitGeometry ?? new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
        var result = HitPen is null ? geometry.FillContainsWithDetail(hitTestParameters.HitGeometry) : geometry.GetWidenedPathGeometry(HitPen).FillContainsWithDetail(hitTestParameters.HitGeometry);
        // Returning null for Empty lets WPF drop this element as a candidate.
        return result == IntersectionDetail.Empty ? null : new GeometryHitTestResult(this, result);
    }
}
