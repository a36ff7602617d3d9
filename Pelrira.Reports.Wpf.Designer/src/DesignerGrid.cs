/*
 * Supplies the designer's grid visuals in WPF device-independent units converted from millimetres.
 * It builds a page-sized brush with minor lines every `GridMm` and major lines every 10 mm. It
 * also provides a snapped drag calculation and a dashed outline for image objects.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.Reports.Wpf.Windows;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>WPF-rendered WYSIWYG grid aligned exactly with MAUI logical millimeter-based grid.</summary>
public static class DesignerGrid
{
    public const double MajorMm = 10; public static readonly System.Windows.Media.Color MinorColor = Colors.AntiqueWhite; public static readonly System.Windows.Media.Color MajorColor = Colors.LightBlue;
    /// <summary>Reproduces the MAUI object/handle drag transform while using WPF logical coordinates.</summary>
    public static double DragDestination(double origin, double start, double end, bool snapEnabled, double gridSize) =>
        DesignerGeometry.Snap(origin, snapEnabled, gridSize) + DesignerGeometry.Snap(end, snapEnabled, gridSize) - DesignerGeometry.Snap(start, snapEnabled, gridSize);
    /// <summary>
    /// A zero or negative `GridMm` also hides the grid, which keeps `Lines` from looping forever
    /// with a pitch that never advances.
    /// </summary>
    public static bool Visible(ReportDocument document) => document.ShowGrid && document.GridMm > 0;
    public static Brush CreateBrush(ReportDocument document)
    {
        // A hidden grid still returns a brush, so callers can assign the result unconditionally.
        if (Visible(document) is false) return Brushes.Transparent;
        var width = WpfUnitConverter.MmToDip(document.WidthMm); var height = WpfUnitConverter.MmToDip(document.HeightMm);
        var drawing = new DrawingGroup();
        // The minor lines go in first, so the major lines draw over them where the two coincide.
        drawing.Children.Add(Lines(width, height, WpfUnitConverter.MmToDip(document.GridMm), MinorColor));
        drawing.Children.Add(Lines(width, height, WpfUnitConverter.MmToDip(MajorMm), MajorColor));
        // The viewbox and viewport are both the absolute page rectangle with no tiling, so the
        // drawing maps onto the page at 1:1.
        return new DrawingBrush(drawing) { TileMode = TileMode.None, Viewbox = new Rect(0, 0, width, height), ViewboxUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, width, height), ViewportUnits = BrushMappingMode.Absolute, Stretch = Stretch.Fill };
    }
    /// <summary>Dashed, hit-transparent frame around an image object.</summary>
    public static FrameworkElement? ImageFrame(ReportObject item)
    {
        if (item.Kind is not ReportObjectKind.Image) return null;
        // Absolute sizes keep the rectangle valid for negative widths or heights; it takes no
        // hits, so clicks pass through to the object.
        var frame = new System.Windows.Shapes.Rectangle { Width = WpfUnitConverter.MmToDip(Math.Abs(item.Width)), Height = WpfUnitConverter.MmToDip(Math.Abs(item.Height)), Stroke = Brushes.LimeGreen, StrokeThickness = 1, StrokeDashArray = [1, 1], IsHitTestVisible = false, Focusable = false };
        // The smaller of the two edges is the visual left: X 30 with Width −10 gives 20 mm.
        Canvas.SetLeft(frame, WpfUnitConverter.MmToDip(Math.Min(item.X, item.X + item.Width)));
        Canvas.SetTop(frame, WpfUnitConverter.MmToDip(Math.Min(item.Y, item.Y + item.Height)));
        return frame;
    }
    static GeometryDrawing Lines(double width, double height, double pitch, Color color)
    {
        var geometry = new StreamGeometry();
        using (var context = geometry.Open())
        {
            // Lines start at 0 and stop before the far edge: a width of 100 with a pitch of 25
            // draws at 0, 25, 50 and 75 only.
            for (var x = 0d; x < width; x += pitch) { context.BeginFigure(new Point(x, 0), false, false); context.LineTo(new Point(x, height), true, false); }
            for (var y = 0d; y < height; y += pitch) { context.BeginFigure(new Point(0, y), false, false); context.LineTo(new Point(width, y), true, false); }
        }
        geometry.Freeze();
        // The geometry and pen are frozen, so the drawing can be shared and rendered without
        // change notification.
        var pen = new Pen(new SolidColorBrush(color), 1); pen.Freeze();
        return new GeometryDrawing(null, pen, geometry);
    }
}
