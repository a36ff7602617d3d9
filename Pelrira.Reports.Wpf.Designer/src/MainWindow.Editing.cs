/*
 * Handles the designer window's editing interactions. It draws millimetre rulers and pans the
 * scroll view. It also names new and pasted objects, draws selection outlines and resize thumbs,
 * applies thumb drags to the report object, restores undo/redo snapshots and routes keyboard
 * shortcuts to commands. Panning keeps its state in panning, panStart and the two saved offsets
 * between press, move and release. A resize keeps its state in a ResizeTag: DragStarted snapshots
 * the item and the whole document, DragDelta mutates the item from that snapshot, and
 * DragCompleted pushes the snapshot into history only if the pointer actually moved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pelrira.PropertyInspector.Wpf;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.Reports.Maui.Engine.Rendering;
using System.Printing;
using Pelrira.Reports.Wpf.Windows;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using SkiaSharp;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow : Window
{
    /// <summary>
    /// Rebuilds both rulers from scratch, so children are cleared first or every render would stack
    /// duplicate ticks. Ticks fall every 5 mm, and every 10 mm tick is major: it starts at 8
    /// instead of 14, so it is longer. Only the horizontal ruler gets text labels.
    /// </summary>
    private void RenderRulers()
    {
        HorizontalRuler.Children.Clear();
        VerticalRuler.Children.Clear();
        // The ruler length follows the page element so that ticks line up with the page drawn
        // beside it.
        HorizontalRuler.Width = Page.Width;
        VerticalRuler.Height = Page.Height;
        for (var mm = 0d; mm <= document.WidthMm; mm += 5)
        {
            var x = MmToDip(mm);
            // mm only takes multiples of 5, so the int cast is exact: 20 gives 0 (major), 15 gives
            // 5 (minor).
            var major = (int)mm % 10 == 0;
            HorizontalRuler.Children.Add(new Line { X1 = x, X2 = x, Y1 = major ? 8 : 14, Y2 = 24, Stroke = Brushes.SlateGray, StrokeThickness = 1 });
            if (major)
            {
                var label = new TextBlock { Text = mm.ToString(Localization.StringTable.GetString353()), FontSize = 8, Foreground = Brushes.SlateGray };
                Canvas.SetLeft(label, x + 2);
                Canvas.SetTop(label, 0);
                HorizontalRuler.Children.Add(label);
            }
        }
        for (var mm = 0d; mm <= document.HeightMm; mm += 5)
        {
            var y = MmToDip(mm);
            var major = (int)mm % 10 == 0;
            VerticalRuler.Children.Add(new Line { X1 = major ? 8 : 14, X2 = 24, Y1 = y, Y2 = y, Stroke = Brushes.SlateGray, StrokeThickness = 1 });
        }
    }

    /// <summary>
    /// Begins a pan on a middle-button press or any press while Space is held. It records the
    /// pointer in window coordinates and the scroll offsets at that moment. Mouse capture keeps
    /// move and release events arriving even when the pointer leaves the scroll viewer.
    /// </summary>
    private void OnPanStart(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Middle || Keyboard.IsKeyDown(Key.Space))
        {
            panning = true;
            panStart = e.GetPosition(this);
            panHorizontal = DesignerScroll.HorizontalOffset;
            panVertical = DesignerScroll.VerticalOffset;
            DesignerScroll.CaptureMouse();
            e.Handled = true;
        }
    }

    private void OnPanMove(object sender, MouseEventArgs e)
    {
        if (!panning) return;
        // The position is taken relative to the window, not the scrolled content, so it stays
        // stable while the content moves under it.
        var pos = e.GetPosition(this);
        // New offset = offset at press minus pointer travel, so the page follows the hand: a press
        // at offset 100 and a 30 dip drag to the right gives 70.
        DesignerScroll.ScrollToHorizontalOffset(panHorizontal - (pos.X - panStart.X));
        DesignerScroll.ScrollToVerticalOffset(panVertical - (pos.Y - panStart.Y));
        e.Handled = true;
    }

    private void OnPanEnd(object sender, MouseButtonEventArgs e)
    {
        if (!panning) return;
        panning = false;
        DesignerScroll.ReleaseMouseCapture();
        e.Handled = true;
    }

    /// <summary>
    /// Probes prefix1, prefix2, … and returns the first name no object uses. Gaps are reused: if
    /// only prefix2 exists, the result is prefix1. Each probe scans every object.
    /// </summary>
    private string NextName(string prefix)
    {
        var number = 1;
        while (document.Objects.Any(item => item.Name == prefix + number))
        {
            number++;
        }
        return prefix + number;
    }

    /// <summary>
    /// Unlike NextName, returns one past the highest numeric suffix found for the kind's prefix, so
    /// gaps are not reused. For example, with names prefix1, prefix4 and prefixA, highest ends at 4
    /// and the result is prefix5. With no matches, the result ends in 1. Kinds not listed share a
    /// fallback prefix.
    /// </summary>
    internal static string PasteName(IEnumerable<string> names, ReportObjectKind kind)
    {
        var prefix = kind switch
        {
            ReportObjectKind.Text => Localization.StringTable.GetString356(),
            ReportObjectKind.Barcode => Localization.StringTable.GetString357(),
            ReportObjectKind.Image => Localization.StringTable.GetString299(),
            ReportObjectKind.Rectangle => Localization.StringTable.GetString294(),
            ReportObjectKind.ArtText => Localization.StringTable.GetString301(),
            ReportObjectKind.Line => Localization.StringTable.GetString358(),
            _ => Localization.StringTable.GetString261()
        };
        var highest = 0;
        foreach (var name in names)
        {
            // Null names are skipped. The prefix match is ordinal, and the rest of the name must
            // parse wholly as an int; negative suffixes parse but never exceed highest.
            if (name is not null
                && name.StartsWith(prefix, StringComparison.Ordinal)
                && int.TryParse(name[prefix.Length..], out var number)
                && number > highest)
            {
                highest = number;
            }
        }
        return prefix + (highest + 1).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Draws the selection outline for one selected object and, when it is the only selection and
    /// neither it nor the document is locked, its eight resize thumbs. Line objects take a separate
    /// path because they are outlined by their bounds and edited by endpoints.
    /// </summary>
    private void AddSelection(ReportObject item)
    {
        if (item.Kind == ReportObjectKind.Line)
        {
            AddLineSelection(item);
            return;
        }
        var corners = DesignerGeometry.GetRotatedCorners(item);
        // The outline follows the rotated corners converted from mm to dip. Hit testing is off so
        // clicks pass through to the object beneath, and the maximum z-index keeps the outline
        // above every object.
        var polygon = new Polygon
        {
            Points = new PointCollection(corners.Select(point => new Point(MmToDip(point.X), MmToDip(point.Y)))),
            Stroke = new SolidColorBrush(Color.FromRgb(21, 112, 239)),
            StrokeThickness = 1.5,
            StrokeDashArray = new DoubleCollection { 3, 2 },
            Fill = Brushes.Transparent,
            IsHitTestVisible = false
        };
        AutomationProperties.SetAutomationId(polygon, Localization.StringTable.GetString359());
        AutomationProperties.SetName(polygon, item.Name + Localization.StringTable.GetString360());
        Panel.SetZIndex(polygon, int.MaxValue);
        DesignCanvas.Children.Add(polygon);
        if (selection.Count != 1 || item.Locked || document.ObjectsLocked) return;
        // Handle positions come from the rotated geometry, so thumbs sit on the rotated edges;
        // each gets the cursor matching its drag axis.
        var points = DesignerGeometry.GetResizeHandlePoints(item);
        AddHandle(item, DesignerResizeHandle.TopLeft, points[DesignerResizeHandle.TopLeft], ThemeSizeNWSE);
        AddHandle(item, DesignerResizeHandle.TopRight, points[DesignerResizeHandle.TopRight], ThemeSizeNESW);
        AddHandle(item, DesignerResizeHandle.BottomRight, points[DesignerResizeHandle.BottomRight], ThemeSizeNWSE);
        AddHandle(item, DesignerResizeHandle.BottomLeft, points[DesignerResizeHandle.BottomLeft], ThemeSizeNESW);
        AddHandle(item, DesignerResizeHandle.Top, points[DesignerResizeHandle.Top], ThemeSizeNS);
        AddHandle(item, DesignerResizeHandle.Bottom, points[DesignerResizeHandle.Bottom], ThemeSizeNS);
        AddHandle(item, DesignerResizeHandle.Left, points[DesignerResizeHandle.Left], ThemeSizeWE);
        AddHandle(item, DesignerResizeHandle.Right, points[DesignerResizeHandle.Right], ThemeSizeWE);
    }

    /// <summary>
    /// Outlines a line object with a dashed rectangle around LineGeometry.Bounds. The first point
    /// is repeated because a Polyline does not close itself. The editable form gets three thumbs:
    /// the two endpoints at (X, Y) and (X+Width, Y+Height) plus the arc control point.
    /// </summary>
    private void AddLineSelection(ReportObject item)
    {
        var bounds = Pelrira.Reports.Maui.Engine.Core.LineGeometry.Bounds(item);
        var points = new PointCollection
        {
            new(MmToDip(bounds.Left), MmToDip(bounds.Top)),
            new(MmToDip(bounds.Right), MmToDip(bounds.Top)),
            new(MmToDip(bounds.Right), MmToDip(bounds.Bottom)),
            new(MmToDip(bounds.Left), MmToDip(bounds.Bottom)),
            new(MmToDip(bounds.Left), MmToDip(bounds.Top))
        };
        var outline = new Polyline
        {
            Points = points,
            Stroke = new SolidColorBrush(Color.FromRgb(21, 112, 239)),
            StrokeThickness = 1.5,
            StrokeDashArray = new DoubleCollection { 3, 2 },
            IsHitTestVisible = false
        };
        AutomationProperties.SetAutomationId(outline, Localization.StringTable.GetString359());
        AutomationProperties.SetName(outline, item.Name + Localization.StringTable.GetString360());
        Panel.SetZIndex(outline, int.MaxValue);
        DesignCanvas.Children.Add(outline);
        if (selection.Count != 1 || item.Locked || document.ObjectsLocked) return;
        AddHandle(item, DesignerResizeHandle.TopLeft, new DesignerPoint(item.X, item.Y), ThemeCross);
        AddHandle(item, DesignerResizeHandle.BottomRight, new DesignerPoint(item.X + item.Width, item.Y + item.Height), ThemeCross);
        AddHandle(item, DesignerResizeHandle.ArcMidpoint, DesignerGeometry.GetArcControlPoint(item), ThemeCross);
    }

    /// <summary>
    /// Creates one 9×9 thumb centred on the given mm point; the 4.5 offset is half its size. The
    /// ResizeTag in Tag carries the item and handle through the drag events.
    /// </summary>
    private void AddHandle(ReportObject item, DesignerResizeHandle handle, DesignerPoint point, Cursor cursor)
    {
        var thumb = new Thumb
        {
            Width = 9,
            Height = 9,
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(Color.FromRgb(21, 112, 239)),
            BorderThickness = new Thickness(1.5),
            Cursor = cursor,
            Tag = new ResizeTag(item, handle)
        };
        AutomationProperties.SetAutomationId(thumb, $"{Localization.StringTable.GetString361()}{handle}");
        AutomationProperties.SetName(thumb, $"{item.Name}{Localization.StringTable.GetString188()}{handle}{Localization.StringTable.GetString362()}");
        Canvas.SetLeft(thumb, MmToDip(point.X) - 4.5);
        Canvas.SetTop(thumb, MmToDip(point.Y) - 4.5);
        Panel.SetZIndex(thumb, int.MaxValue);
        DesignCanvas.Children.Add(thumb);
        // Snapshots everything a drag needs before any delta changes the item: an item clone to
        // recompute from, a document clone for undo, the selected ids, the dirty flag and the
        // pointer start in canvas coordinates.
        thumb.DragStarted += (_, _) =>
        {
            var tag = (ResizeTag)thumb.Tag;
            tag.Original = tag.Item.Clone(false);
            tag.DocumentSnapshot = document.Clone();
            tag.SelectionIds = selection.Select(selectedItem => selectedItem.Id).ToArray();
            tag.DirtyStart = dirty;
            tag.TotalHorizontalDip = 0;
            tag.TotalVerticalDip = 0;
            tag.PointerStart = Mouse.GetPosition(DesignCanvas);
            activeResize = tag;
        };
        thumb.DragDelta += OnResizeDelta;
        // A drag counts as a change only if the pointer moved more than 0.001 dip on either axis.
        // A plain click on a thumb then adds no history entry and leaves dirty untouched, but
        // still re-renders. The pre-drag document clone is what goes into history, so undo returns
        // to the state before the drag.
        thumb.DragCompleted += (_, _) =>
        {
            var tag = activeResize;
            var commitResize = tag is not null && (Math.Abs(tag.TotalHorizontalDip) > 0.001d || Math.Abs(tag.TotalVerticalDip) > 0.001d);
            if (commitResize && activeResize?.DocumentSnapshot is { } originalDocument) history.Capture(originalDocument);
            activeResize = null;
            if (commitResize) dirty = true;
            Render();
            if (commitResize) RefreshInspectorAfterGeometryChange();
        };
    }

    /// <summary>
    /// Recomputes the item from the original snapshot on every delta, using the total pointer
    /// travel since the drag began rather than the per-event change, so rounding and snapping never
    /// accumulate. A pointer now at x=130 after starting at x=100 gives TotalHorizontalDip 30
    /// whatever events came between.
    /// </summary>
    private void OnResizeDelta(object sender, DragDeltaEventArgs e)
    {
        double bounded(double dip) => DesignerGeometry.Snap(DipToMm(dip), document.SnapToGrid, document.GridMm);
        var tag = (ResizeTag)((Thumb)sender).Tag;
        var point = Mouse.GetPosition(DesignCanvas);
        tag.TotalHorizontalDip = point.X - tag.PointerStart.X;
        tag.TotalVerticalDip = point.Y - tag.PointerStart.Y;

        // Falls back to a clone of the current item if DragStarted did not set an original.
        var original = tag.Original ?? tag.Item.Clone(false);
        if (tag.Item.Kind == ReportObjectKind.Line)
        {
            // A line's geometry is reset to the snapshot first, because ResizeLineEndpoint works
            // on the item in place relative to the original bounds.
            tag.Item.X = original.X;
            tag.Item.Y = original.Y;
            tag.Item.Width = original.Width;
            tag.Item.Height = original.Height;
            tag.Item.LineThickness = original.LineThickness;
            DesignerGeometry.ResizeLineEndpoint(tag.Item, new DesignerBounds(original.X, original.Y, original.X + original.Width, original.Y + original.Height), tag.Handle, DipToMm(tag.TotalHorizontalDip), DipToMm(tag.TotalVerticalDip), document.SnapToGrid, document.GridMm);
            return;
        }
        // Both the current and the start pointer positions are snapped in mm before subtracting,
        // so the delta moves in grid steps when snapping is on. The rotated resize result is then
        // normalised with the same grid settings.
        var bounds = DesignerGeometry.NormalizeResize(
            DesignerGeometry.ResizeRotated(original, tag.Handle, bounded(point.X) - bounded(tag.PointerStart.X), bounded(point.Y) - bounded(tag.PointerStart.Y), 0.5),
            0.5,
            document.SnapToGrid,
            document.GridMm);
        tag.Item.X = bounds.Left;
        tag.Item.Y = bounds.Top;
        tag.Item.Width = bounds.Width;
        tag.Item.Height = bounds.Height;
    }

    /// <summary>
    /// The history receives the current document and only reports success with a restored document;
    /// nothing changes otherwise. Redo behaves the same.
    /// </summary>
    private void Undo()
    {
        if (history.TryUndo(document, out var restored)) ApplyHistoryRestore(restored);
    }

    private void Redo()
    {
        if (history.TryRedo(document, out var restored)) ApplyHistoryRestore(restored);
    }

    /// <summary>
    /// Swaps in a restored document and rebuilds the selection by Id, since the restored objects
    /// are different instances. Ids absent from the restored document drop out of the selection,
    /// and the property target falls back to the document when none remain.
    /// </summary>
    private void ApplyHistoryRestore(ReportDocument restored)
    {
        var selectedIds = selection.Select(item => item.Id).ToHashSet(StringComparer.Ordinal);
        document = restored;
        selection.Clear();
        selection.AddRange(document.Objects.Where(item => selectedIds.Contains(item.Id)));
        selected = selection.LastOrDefault();
        propertyTarget = selected ?? (object)document;
        dirty = true;
        // Inspector edit tracking is reset and history capture from the inspector stays suppressed
        // until the dispatcher reaches ContextIdle. Inspector updates caused by this render are
        // then not recorded as new edits.
        inspectorEditFingerprint = null;
        inspectorHistoryPrecaptured = false;
        suppressInspectorHistoryCapture = true;
        Render();
        // Asks WPF to re-evaluate command CanExecute states, since undo and redo availability has
        // changed.
        CommandManager.InvalidateRequerySuggested();
        Dispatcher.BeginInvoke((Func<bool>)(() => suppressInspectorHistoryCapture = false), System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    /// <summary>
    /// Runs in the preview phase, so shortcuts are seen before the focused control. It is async
    /// void because New, Open and Save are awaited. e.Handled is set before any await, because the
    /// event's routing finishes once the first await yields.
    /// </summary>
    private async void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            // While the property inspector has keyboard focus, Escape is left for the inspector.
            if (PropertyInspector.IsKeyboardFocusWithin) return;
            CancelPointerInteraction(true);
            DesignCanvas.ReleaseMouseCapture();
            e.Handled = true;
            return;
        }
        var modifiers = Keyboard.Modifiers;
        if (modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.W)
        {
            e.Handled = true;
            Close();
            return;
        }
        // Ctrl or Shift with an arrow key is swallowed while the toolbox has keyboard focus, so it
        // neither reaches the toolbox nor moves the selection.
        if ((modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0 && e.Key is Key.Left or Key.Right or Key.Up or Key.Down && IsToolboxKeyboardFocus())
        {
            e.Handled = true;
            return;
        }
        // Special keys become named strings for DesignerShortcut.Resolve; every other key uses its
        // enum name.
        var keyName = e.Key switch
        {
            Key.Delete => Localization.StringTable.GetString538(),
            Key.F1 => Localization.StringTable.GetString539(),
            Key.F2 => Localization.StringTable.GetString540(),
            Key.Left => Localization.StringTable.GetString473(),
            Key.Right => Localization.StringTable.GetString474(),
            Key.Up => Localization.StringTable.GetString541(),
            Key.Down => Localization.StringTable.GetString542(),
            Key.PageUp => Localization.StringTable.GetString543(),
            Key.PageDown => Localization.StringTable.GetString544(),
            _ => e.Key.ToString()
        };
        var command = DesignerShortcut.Resolve(keyName, modifiers.HasFlag(ModifierKeys.Control), modifiers.HasFlag(ModifierKeys.Shift));
        if (command == DesignerCommand.None) return;
        // While the inspector has focus, only file, print and help shortcuts pass; editing and
        // arrow commands would otherwise steal keystrokes meant for inspector fields.
        if (PropertyInspector.IsKeyboardFocusWithin && command is not (DesignerCommand.Help or DesignerCommand.New or DesignerCommand.Open or DesignerCommand.Save or DesignerCommand.SaveAs or DesignerCommand.Print)) return;
        e.Handled = true;
        switch (command)
        {
            case DesignerCommand.Help: ShowDesignerHelp(); break;
            case DesignerCommand.EditText: EditSelectedText(); break;
            case DesignerCommand.Delete: DeleteSelection(); break;
            case DesignerCommand.Undo: Undo(); break;
            case DesignerCommand.Redo: Redo(); break;
            // Copy runs before delete so the clipboard holds the objects being removed.
            case DesignerCommand.Cut: CopySelection(); DeleteSelection(); break;
            case DesignerCommand.Copy: CopySelection(); break;
            case DesignerCommand.Paste: PasteSelection(); break;
            // Select All makes the last object in document order the primary selection and
            // property target, or the document itself when there are no objects.
            case DesignerCommand.SelectAll:
                selection.Clear();
                selection.AddRange(document.Objects);
                selected = selection.LastOrDefault();
                propertyTarget = selected ?? (object)document;
                Render();
                break;
            case DesignerCommand.New: await NewDocumentAsync(); break;
            case DesignerCommand.Open: await OpenAsync(); break;
            case DesignerCommand.Save: await SaveAsync(false); break;
            case DesignerCommand.SaveAs: OnSaveAs(this, new RoutedEventArgs()); break;
            case DesignerCommand.Print: OnPrint(this, new RoutedEventArgs()); break;
            case DesignerCommand.MoveLeft: ChangeSelectionByKeyboard(DesignerDirection.Left, false); break;
            case DesignerCommand.MoveRight: ChangeSelectionByKeyboard(DesignerDirection.Right, false); break;
            case DesignerCommand.MoveUp: ChangeSelectionByKeyboard(DesignerDirection.Up, false); break;
            case DesignerCommand.MoveDown: ChangeSelectionByKeyboard(DesignerDirection.Down, false); break;
            case DesignerCommand.ResizeLeft: ChangeSelectionByKeyboard(DesignerDirection.Left, true); break;
            case DesignerCommand.ResizeRight: ChangeSelectionByKeyboard(DesignerDirection.Right, true); break;
            case DesignerCommand.ResizeUp: ChangeSelectionByKeyboard(DesignerDirection.Up, true); break;
            case DesignerCommand.ResizeDown: ChangeSelectionByKeyboard(DesignerDirection.Down, true); break;
            // Arrow scroll commands move the view in fixed 48 dip steps, while page commands use
            // the scroll viewer's own page size.
            case DesignerCommand.ScrollLeft: DesignerScroll.ScrollToHorizontalOffset(DesignerScroll.HorizontalOffset - 48); break;
            case DesignerCommand.ScrollRight: DesignerScroll.ScrollToHorizontalOffset(DesignerScroll.HorizontalOffset + 48); break;
            case DesignerCommand.ScrollUp: DesignerScroll.ScrollToVerticalOffset(DesignerScroll.VerticalOffset - 48); break;
            case DesignerCommand.ScrollDown: DesignerScroll.ScrollToVerticalOffset(DesignerScroll.VerticalOffset + 48); break;
            case DesignerCommand.PageUp: DesignerScroll.PageUp(); break;
            case DesignerCommand.PageDown: DesignerScroll.PageDown(); break;
        }
    }
}
