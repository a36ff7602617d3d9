using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.Reports.Maui.Engine.Rendering;
using SkiaSharp;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow
{
    /// <summary>
    /// Rasters follow the device pixels of the current zoom, kept between 48 and 288 DPI so a
    /// page-sized object stays within the raster cache.
    /// </summary>
    private double CanvasRasterDpi => Math.Clamp(96 * zoom * (canvasPixelsPerDip > 0 ? canvasPixelsPerDip : 1), 48, 288);

    /// <summary>
    /// Rebuilds the canvas from the document: page size and grid, one raster element per object
    /// (image objects through their clip raster), hatch overlays and image frames, repeat guides,
    /// selection outlines and handles, rulers, the object selector, the inspector's objects and the
    /// property grid.
    /// </summary>
    private void Render()
    {
        updatingUi = true;
        try
        {
            var width = MmToDip(document.WidthMm);
            var height = MmToDip(document.HeightMm);
            Page.Width = width;
            Page.Height = height;
            DesignCanvas.Width = width;
            DesignCanvas.Height = height;
            DesignCanvas.Background = CreateGridBrush();
            DesignCanvas.Children.Clear();
            repeatGuideVisuals.Clear();
            var dpi = CanvasRasterDpi;
            canvasRastersInUse = new HashSet<string>(StringComparer.Ordinal);
            try
            {
                foreach (var item in document.Objects)
                {
                    var element = CreateObjectElement(item, dpi);
                    element.Tag = item;
                    element.MouseLeftButtonDown += OnObjectClick;
                    element.MouseRightButtonDown += OnObjectRightClick;
                    AutomationProperties.SetName(element, item.Name);
                    DesignCanvas.Children.Add(element);
                    if (HatchFill(item) is { } hatch)
                        DesignCanvas.Children.Add(new Rectangle { Tag = item, Width = MmToDip(Math.Abs(item.Width)), Height = MmToDip(Math.Abs(item.Height)), Fill = hatch, IsHitTestVisible = false });
                    if (DesignerGrid.ImageFrame(item) is { } frame)
                        DesignCanvas.Children.Add(frame);
                }
                TrimCanvasRasterCache();
            }
            finally
            {
                canvasRastersInUse = null;
            }
            renderedCanvasRasterDpi = dpi;
            UpdateInteractiveObjectVisuals();
            foreach (var item in selection)
                AddSelection(item);
            RenderRulers();
            ObjectSelector.ItemsSource = document.Objects
                .Select(item => string.IsNullOrWhiteSpace(item.Name) ? item.Kind.ToString() : item.Name)
                .Prepend(document.Title)
                .ToArray();
            ObjectSelector.SelectedIndex = selected is null ? 0 : document.Objects.IndexOf(selected) + 1;
            // The inspector is rebuilt only when its objects change; edits and geometry changes
            // refresh it themselves.
            var inspected = ReferenceEquals(propertyTarget, document) ? null : selection.ToArray();
            if (!ReferenceEquals(PropertyInspector.SelectedObject, propertyTarget)
                || !(PropertyInspector.SelectedObjects?.Cast<object>() ?? []).SequenceEqual(inspected ?? []))
            {
                PropertyInspector.SelectedObjects = inspected;
                PropertyInspector.SelectedObject = propertyTarget;
            }
            DataContext = Properties(propertyTarget);
        }
        finally
        {
            updatingUi = false;
        }
    }

    private FrameworkElement CreateObjectElement(ReportObject item, double dpi)
    {
        var width = MmToDip(item.Width);
        var height = MmToDip(item.Height);
        Geometry hit = item.Kind == ReportObjectKind.Line
            ? new System.Windows.Media.LineGeometry(new Point(0, 0), new Point(width, height))
            : new RectangleGeometry(new Rect(new Point(0, 0), new Point(width, height)));
        var pen = item.Kind == ReportObjectKind.Line ? new Pen(Brushes.Black, 6) : null;
        Rect bounds;
        ImageSource? source = null;
        try
        {
            if (item.Kind == ReportObjectKind.Image)
            {
                // Image objects use the clip raster, which holds its own bounds at 144 DPI.
                var clip = DesignerClipImageRaster.Render(DesignerImageSourceSnapshot.Capture(item, DesignerClipImageRaster.CheckEncodedLength));
                source = clip.Source;
                bounds = clip.LocalBounds;
            }
            else
            {
                // The key holds every serialized property and the DPI, so any edit or zoom change
                // draws the object again.
                var key = dpi.ToString("R", CultureInfo.InvariantCulture) + JsonSerializer.Serialize(item);
                canvasRastersInUse!.Add(key);
                (int X, int Y, float Resolution) placement = default;
                if (!renderedObjectCache.TryGetValue(key, out var cached) || renderedObjectPlacement is null || !renderedObjectPlacement.TryGetValue(key, out placement))
                {
                    var raster = RasterizeObject(item, dpi);
                    cached = raster.Source;
                    placement = (raster.Left, raster.Top, raster.Dpi);
                    CacheRenderedObject(key, cached, placement);
                }
                source = cached;
                bounds = new Rect(placement.X * 96 / placement.Resolution, placement.Y * 96 / placement.Resolution,
                    cached.PixelWidth * 96 / placement.Resolution, cached.PixelHeight * 96 / placement.Resolution);
            }
        }
        catch (Exception error) when (error is DesignerClipAllocationException or InvalidDataException or IOException)
        {
            // An object that cannot be drawn keeps its place and stays selectable.
            bounds = hit.Bounds;
        }
        return new DesignerGdiObjectElement
        {
            Source = source,
            LocalBounds = bounds,
            HitGeometry = hit,
            HitPen = pen,
            Width = Math.Abs(width),
            Height = Math.Abs(height),
            Cursor = ThemeArrow
        };
    }

    /// <summary>
    /// Draws one object, moved to the origin and without its repeats, with the engine's page painter
    /// into a transparent bitmap that covers its rotated corners plus a margin for strokes and
    /// shadows. Left and Top are the bitmap's pixel offset from the object's origin.
    /// </summary>
    private static DesignerCanvasRaster RasterizeObject(ReportObject item, double dpi)
    {
        var single = item.Clone();
        single.X = 0;
        single.Y = 0;
        ReportRepeatLayout.Clear(single);
        var corners = DesignerGeometry.GetRotatedCorners(single);
        var margin = 2 + Math.Abs(single.StrokeWidth) + Math.Abs(single.TextOutlineWidth) + Math.Abs(single.ArtTextShadowX) + Math.Abs(single.ArtTextShadowY);
        var pixelsPerMm = dpi / 25.4;
        var left = (int)Math.Floor((corners.Min(point => point.X) - margin) * pixelsPerMm);
        var top = (int)Math.Floor((corners.Min(point => point.Y) - margin) * pixelsPerMm);
        var right = (int)Math.Ceiling((corners.Max(point => point.X) + margin) * pixelsPerMm);
        var bottom = (int)Math.Ceiling((corners.Max(point => point.Y) + margin) * pixelsPerMm);
        using var bitmap = new SKBitmap(Math.Max(1, right - left), Math.Max(1, bottom - top), SKColorType.Bgra8888, SKAlphaType.Premul);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Transparent);
            canvas.Translate(-left, -top);
            // The painter draws in points.
            canvas.Scale((float)(dpi / 72));
            SkiaPagePainter.DrawPageLicensed(canvas, new ReportDocument { Objects = [single] }, new PdfRenderOptions(), System.Threading.CancellationToken.None, null);
        }
        var pixels = BitmapSource.Create(bitmap.Width, bitmap.Height, dpi, dpi, PixelFormats.Pbgra32, null, bitmap.GetPixelSpan().ToArray(), bitmap.RowBytes);
        pixels.Freeze();
        return new DesignerCanvasRaster(pixels, left, top, (float)dpi);
    }

    /// <summary>
    /// When the document shows repeat objects, outlines every repeated copy of each object; the
    /// copies of selected objects are drawn stronger. Called again whenever objects move.
    /// </summary>
    private void RefreshRepeatGuides()
    {
        foreach (var guide in repeatGuideVisuals)
            DesignCanvas.Children.Remove(guide);
        repeatGuideVisuals.Clear();
        if (!document.DisplayRepeatObjects)
            return;
        foreach (var item in document.Objects)
        {
            // The first copy lies on the object itself.
            foreach (var copy in ReportRepeatLayout.Enumerate([item]).Skip(1))
            {
                var outline = new Polygon
                {
                    Points = new PointCollection(DesignerGeometry.GetRotatedCorners(copy).Select(point => new Point(MmToDip(point.X), MmToDip(point.Y)))),
                    Stroke = Brushes.Gray,
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection { 2, 2 },
                    Opacity = selection.Contains(item) ? 0.9 : 0.5,
                    IsHitTestVisible = false
                };
                repeatGuideVisuals.Add(outline);
                DesignCanvas.Children.Add(outline);
            }
        }
    }

    /// <summary>
    /// Deletes the selected objects that may change, as one undo step; locked objects, or all
    /// objects while the document is locked, stay.
    /// </summary>
    private void DeleteSelection()
    {
        var removable = selection.Where(CanEditItem).ToArray();
        if (removable.Length == 0)
            return;
        history.Capture(document);
        foreach (var item in removable)
            ReportDocumentEditor.Delete(document, item);
        selection.Clear();
        selected = null;
        propertyTarget = document;
        dirty = true;
        Render();
    }

    /// <summary>
    /// A 32×32 circular-arrow cursor with its hot spot in the centre, drawn with WPF and wrapped as a
    /// one-image .cur file holding a PNG.
    /// </summary>
    private static Cursor CreateRotationCursor()
    {
        var visual = new DrawingVisual();
        using (var context = visual.RenderOpen())
        {
            var outline = Geometry.Parse("M 26 16 A 10 10 0 1 1 20.5 7.6 M 21 2 V 8 H 15");
            context.DrawGeometry(null, new Pen(Brushes.White, 4), outline);
            context.DrawGeometry(null, new Pen(Brushes.Black, 2), outline);
        }
        var bitmap = new RenderTargetBitmap(32, 32, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var png = new MemoryStream();
        encoder.Save(png);
        var file = new MemoryStream();
        var writer = new BinaryWriter(file);
        // Header: reserved, type 2 (cursor), one image; then the entry: size, colours, reserved,
        // hot spot, data length and the data offset (6 + 16 bytes).
        writer.Write((short)0); writer.Write((short)2); writer.Write((short)1);
        writer.Write((byte)32); writer.Write((byte)32); writer.Write((byte)0); writer.Write((byte)0);
        writer.Write((short)16); writer.Write((short)16);
        writer.Write((int)png.Length); writer.Write(22);
        writer.Write(png.ToArray());
        writer.Flush();
        file.Position = 0;
        return new Cursor(file);
    }

    /// <summary>
    /// Ends a canvas gesture on mouse-up: a creation drag adds the active tool's object, a rubber
    /// band selects the objects it touches, and a move or rotation becomes one undo step when it
    /// changed something.
    /// </summary>
    private void OnCanvasRelease(object sender, MouseButtonEventArgs e)
    {
        if (!dragging)
            return;
        var end = e.GetPosition(DesignCanvas);
        // The flag is cleared before the capture is released, so the lost-capture handler does
        // not treat the release as a cancel.
        dragging = false;
        DesignCanvas.ReleaseMouseCapture();
        e.Handled = true;
        if (activeTool is not null)
        {
            // TryCommitActiveTool records its own undo step, so the gesture snapshot is dropped.
            pointerGestureSnapshot = null;
            if (creationPointerMoved && TryCommitActiveTool(dragStart, end))
            {
                activeTool = null;
                DesignCanvas.Cursor = ThemeArrow;
            }
            creationGuide = null;
            AutomationProperties.SetHelpText(DesignCanvas, string.Empty);
            Render();
            return;
        }
        if (rubberSelecting)
        {
            rubberSelecting = false;
            rubberBand = null;
            pointerGestureSnapshot = null;
            var band = DesignerGeometry.Normalize(DipToMm(dragStart.X), DipToMm(dragStart.Y), DipToMm(end.X), DipToMm(end.Y));
            // A click without a drag only clears the selection.
            if (band.Width > 0 || band.Height > 0)
                selection.AddRange(document.Objects.Where(item => !selection.Contains(item) && DesignerGeometry.IntersectsRotated(band, item)));
            selected = selection.LastOrDefault();
            propertyTarget = (object?)selected ?? document;
            Render();
            return;
        }
        rotating = false;
        DesignCanvas.Cursor = rotationTool ? RotationCursor : ThemeArrow;
        if (pointerGestureChanged)
            CommitPointerGestureHistory();
        else
            pointerGestureSnapshot = null;
        Render();
    }
}
