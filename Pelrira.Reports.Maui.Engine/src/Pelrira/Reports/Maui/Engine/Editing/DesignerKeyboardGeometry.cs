/*
 * Applies one keyboard nudge to a set of report objects, moving or resizing each one in a
 * direction by one step. Objects that are locked are skipped, and nothing changes at all while the
 * whole document is locked. The step is the grid size when snapping is on and the grid is
 * positive; otherwise it is a fixed small amount that differs between moving and resizing. After a
 * snapped move, positions are rounded to grid lines. After a resize, objects other than lines are
 * held to a minimum size.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

public static class DesignerKeyboardGeometry
{
    public static void Change(ReportDocument document, IEnumerable<ReportObject> objects, DesignerDirection direction, bool resize)
    {
        var snap = document.SnapToGrid && document.GridMm > 0;
        var amount = snap ? document.GridMm : resize ? .26458333333333334 : .1;
        // A document-wide lock filters out every object, so the geometry calls below then receive
        // an empty array.
        var editable = objects.Where(item => !item.Locked && !document.ObjectsLocked).ToArray();
        if (resize)
        {
            DesignerGeometry.Resize(editable, direction, amount);
        }
        else
        {
            DesignerGeometry.Move(editable, direction, amount);
            if (snap)
            {
                // Rounds to the nearest grid line, with ties going to the lower one. With a grid
                // of 5, 12.5 gives 10 and 12.6 gives 15; -8 gives -10.
                double snapped(double value)
                {
                    var low = Math.Floor(value / amount) * amount;
                    return DesignerGeometry.RoundCoordinate(value - low <= low + amount - value ? low : low + amount);
                }
                foreach (var item in editable)
                {
                    if (item.Kind == ReportObjectKind.Line)
                    {
                        // For a line, both ends are snapped. The far end is computed from the old
                        // X plus Width, so it must be taken before X and Y are overwritten, and
                        // the size is then rebuilt from the snapped ends.
                        var right = snapped(item.X + item.Width);
                        var bottom = snapped(item.Y + item.Height);
                        item.X = snapped(item.X);
                        item.Y = snapped(item.Y);
                        item.Width = DesignerGeometry.RoundCoordinate(right - item.X);
                        item.Height = DesignerGeometry.RoundCoordinate(bottom - item.Y);
                    }
                    else { item.X = snapped(item.X); item.Y = snapped(item.Y); }
                }
            }
        }
        if (resize) foreach (var item in editable.Where(item => item.Kind != ReportObjectKind.Line))
        {
            // A resize can shrink a box to zero or below, so the floor is one grid step when
            // snapping and 1 otherwise. Lines are left out because their Width and Height are
            // signed offsets and may be negative.
            item.Width = Math.Max(snap ? amount : 1, item.Width);
            item.Height = Math.Max(snap ? amount : 1, item.Height);
        }
    }
}
