using Pelrira.Reports.Maui.Engine.Core;
using LineGeometry = Pelrira.Reports.Maui.Engine.Core.LineGeometry;

namespace Pelrira.Reports.Maui.Engine.Editing;

/// <summary>
/// Provides deterministic geometry and selection helpers for the designer.
/// </summary>
public static class DesignerGeometry
{
    /// <summary>
    /// Rotates <paramref name="x"/> and <paramref name="y"/> about a center point.
    /// </summary>
    /// <param name="x">The point's X coordinate.</param>
    /// <param name="y">The point's Y coordinate.</param>
    /// <param name="centerX">The rotation center's X coordinate.</param>
    /// <param name="centerY">The rotation center's Y coordinate.</param>
    /// <param name="degrees">The rotation angle in degrees.</param>
    /// <returns>The rotated point.</returns>
    public static DesignerPoint RotatePoint(double x, double y, double centerX, double centerY, double degrees)
    {
        // Angles within a millionth of a degree count as zero, so unrotated objects get their
        // exact input point back with no cos/sin rounding drift.
        if (Math.Abs(degrees) < 0.000001)
        {
            return new DesignerPoint(x, y);
        }

        var radians = double.DegreesToRadians(degrees);
        var cos = Math.Cos(radians);
        var sin = Math.Sin(radians);
        // Translate so the center is the origin, rotate with the standard 2D matrix, then
        // translate back. Example: (10, 0) about (0, 0) by 90 degrees gives about (0, 10), which
        // is clockwise on a Y-down canvas.
        var translatedX = x - centerX;
        var translatedY = y - centerY;

        return new DesignerPoint(
            centerX + translatedX * cos - translatedY * sin,
            centerY + translatedX * sin + translatedY * cos);
    }

    /// <summary>
    /// Transforms a designer-surface point into an object's unrotated local coordinates.
    /// </summary>
    /// <param name="x">The point's X coordinate.</param>
    /// <param name="y">The point's Y coordinate.</param>
    /// <param name="obj">The object whose rotation should be inverted.</param>
    /// <returns>The point in unrotated object coordinates.</returns>
    public static DesignerPoint InverseRotatePoint(double x, double y, ReportObject obj)
    {
        // The pivot is the bottom-left corner (X, Y + Height), the same origin that
        // GetRotatedCorners, GetRotationHandlePoint and AngleFromCenter use; changing it here
        // alone would make hit-testing disagree with what is drawn.
        return RotatePoint(x, y, obj.X, obj.Y + obj.Height, -obj.Rotation);
    }

    /// <summary>
    /// Rotates a width/height delta without applying translation.
    /// </summary>
    /// <param name="deltaX">The horizontal delta.</param>
    /// <param name="deltaY">The vertical delta.</param>
    /// <param name="degrees">The rotation angle in degrees.</param>
    /// <returns>The rotated delta.</returns>
    public static DesignerPoint RotateDelta(double deltaX, double deltaY, double degrees)
    {
        // Unlike RotatePoint, there is no near-zero shortcut, so a zero angle still passes through
        // cos/sin; that is harmless because cos(0) is exactly 1 and sin(0) is exactly 0.
        var radians = double.DegreesToRadians(degrees);
        return new DesignerPoint(
            deltaX * Math.Cos(radians) - deltaY * Math.Sin(radians),
            deltaX * Math.Sin(radians) + deltaY * Math.Cos(radians));
    }

    /// <summary>
    /// Returns an object's canvas corners after applying its 2D rotation.
    /// </summary>
    /// <param name="obj">The object to inspect.</param>
    /// <returns>Top-left, top-right, bottom-right, and bottom-left rotated corners.</returns>
    public static IReadOnlyList<DesignerPoint> GetRotatedCorners(ReportObject obj)
    {
        // Rotation origin is the bottom-left corner, not the center, so the bottom-left corner in
        // the list always stays fixed.
        var centerX = obj.X;
        var centerY = obj.Y + obj.Height;

        // Order is top-left, top-right, bottom-right, bottom-left; GetResizeHandlePoints indexes
        // by this order, and HasSeparatingAxis needs consecutive points to be edges.
        return
        [
            RotatePoint(obj.X, obj.Y, centerX, centerY, obj.Rotation),
            RotatePoint(obj.X + obj.Width, obj.Y, centerX, centerY, obj.Rotation),
            RotatePoint(obj.X + obj.Width, obj.Y + obj.Height, centerX, centerY, obj.Rotation),
            RotatePoint(obj.X, obj.Y + obj.Height, centerX, centerY, obj.Rotation)
        ];
    }

    /// <summary>
    /// Calculates the current visual position for each resize handle.
    /// </summary>
    /// <param name="obj">The object to inspect.</param>
    /// <returns>The rotated handle points keyed by handle.</returns>
    public static IReadOnlyDictionary<DesignerResizeHandle, DesignerPoint> GetResizeHandlePoints(ReportObject obj)
    {
        var corners = GetRotatedCorners(obj);

        // Edge handles are midpoints of adjacent rotated corners, so they follow the rotation
        // without being rotated on their own.
        return new Dictionary<DesignerResizeHandle, DesignerPoint>
        {
            [DesignerResizeHandle.TopLeft] = corners[0],
            [DesignerResizeHandle.Top] = Midpoint(corners[0], corners[1]),
            [DesignerResizeHandle.TopRight] = corners[1],
            [DesignerResizeHandle.Right] = Midpoint(corners[1], corners[2]),
            [DesignerResizeHandle.BottomRight] = corners[2],
            [DesignerResizeHandle.Bottom] = Midpoint(corners[2], corners[3]),
            [DesignerResizeHandle.BottomLeft] = corners[3],
            [DesignerResizeHandle.Left] = Midpoint(corners[3], corners[0])
        };
    }

    /// <summary>
    /// Calculates the rotation handle's visual position.
    /// </summary>
    /// <param name="obj">The object to inspect.</param>
    /// <param name="offset">The distance above the object's top edge before rotation.</param>
    /// <returns>The rotated rotation-handle point.</returns>
    public static DesignerPoint GetRotationHandlePoint(ReportObject obj, double offset)
    {
        var localCenterX = obj.X + obj.Width / 2;
        // Min handles a negative height, so the handle stays above whichever edge is visually on
        // top before rotation.
        var localY = Math.Min(obj.Y, obj.Y + obj.Height) - offset;
        return RotatePoint(localCenterX, localY, obj.X, obj.Y + obj.Height, obj.Rotation);
    }

    /// <summary>
    /// Determines whether a canvas point is inside an object's rotated visual bounds.
    /// </summary>
    /// <param name="obj">The object to test.</param>
    /// <param name="x">The point's X coordinate.</param>
    /// <param name="y">The point's Y coordinate.</param>
    /// <returns><see langword="true"/> when the point is inside the visual object bounds.</returns>
    public static bool ContainsPoint(ReportObject obj, double x, double y)
    {
        // Lines use their own hit test, and their rotation is not inverted here.
        if (obj.Kind == ReportObjectKind.Line)
        {
            return obj.Contains(x, y);
        }

        // Undo the rotation on the pointer instead of rotating the rectangle, so an axis-aligned
        // bounds check is enough.
        var localPoint = InverseRotatePoint(x, y, obj);
        var bounds = GetBounds(obj);
        return localPoint.X >= bounds.Left && localPoint.X <= bounds.Right &&
               localPoint.Y >= bounds.Top && localPoint.Y <= bounds.Bottom;
    }

    /// <summary>
    /// Moves all unlocked objects according to the selected direction and amount.
    /// </summary>
    /// <param name="objects">The objects to move.</param>
    /// <param name="direction">The movement direction.</param>
    /// <param name="amount">The positive distance to move in canvas units.</param>
    public static void Move(IEnumerable<ReportObject> objects, DesignerDirection direction, double amount)
    {
        // Only Left/Right change X and only Up/Down change Y; any other direction value leaves
        // that axis at zero.
        var deltaX = direction == DesignerDirection.Right
            ? amount
            : direction == DesignerDirection.Left
                ? -amount
                : 0;
        var deltaY = direction == DesignerDirection.Down
            ? amount
            : direction == DesignerDirection.Up
                ? -amount
                : 0;

        // Locked objects are skipped silently; the rest move by the same delta, so their relative
        // layout is kept.
        foreach (var obj in objects.Where(item => !item.Locked))
        {
            obj.X = RoundCoordinate(obj.X + deltaX);
            obj.Y = RoundCoordinate(obj.Y + deltaY);
        }
    }

    internal static double RoundCoordinate(double value)
    {
        // Non-finite values and very large magnitudes are returned as they are; for the rest, 9
        // decimals removes float noise such as 0.1 + 0.2 without a visible change.
        if (!double.IsFinite(value) || Math.Abs(value) >= 1_000_000_000)
        {
            return value;
        }

        return Math.Round(value, 9);
    }

    /// <summary>
    /// Resizes all unlocked objects according to the selected direction and amount.
    /// </summary>
    /// <param name="objects">The objects to resize.</param>
    /// <param name="direction">The grow or shrink direction.</param>
    /// <param name="amount">The positive amount to add or subtract.</param>
    public static void Resize(IEnumerable<ReportObject> objects, DesignerDirection direction, double amount)
    {
        // Left and Up shrink, while Right and Down grow. There is no lower clamp here, so a width
        // or height can go to zero or negative.
        foreach (var obj in objects.Where(item => !item.Locked))
        {
            if (direction == DesignerDirection.Left)
            {
                obj.Width = RoundCoordinate(obj.Width - amount);
            }

            if (direction == DesignerDirection.Right)
            {
                obj.Width = RoundCoordinate(obj.Width + amount);
            }

            if (direction == DesignerDirection.Up)
            {
                obj.Height = RoundCoordinate(obj.Height - amount);
            }

            if (direction == DesignerDirection.Down)
            {
                obj.Height = RoundCoordinate(obj.Height + amount);
            }
        }
    }

    /// <summary>
    /// Normalizes two drag endpoints into a left-to-right, top-to-bottom rectangle.
    /// </summary>
    /// <param name="x1">The first point's X coordinate.</param>
    /// <param name="y1">The first point's Y coordinate.</param>
    /// <param name="x2">The second point's X coordinate.</param>
    /// <param name="y2">The second point's Y coordinate.</param>
    /// <returns>The normalized bounds.</returns>
    public static DesignerBounds Normalize(double x1, double y1, double x2, double y2)
    {
        return new DesignerBounds(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2));
    }

    /// <summary>
    /// Returns the resize handle under the supplied point.
    /// </summary>
    /// <param name="x">The pointer's X coordinate.</param>
    /// <param name="y">The pointer's Y coordinate.</param>
    /// <param name="obj">The selected object.</param>
    /// <param name="radius">The handle hit radius in canvas units.</param>
    /// <returns>The resize handle under the pointer, or <see cref="DesignerResizeHandle.None"/>.</returns>
    public static DesignerResizeHandle HitResizeHandle(double x, double y, ReportObject obj, double radius = 3.5)
    {
        if (obj.Kind == ReportObjectKind.Line)
        {
            // Line handles are its two endpoints and the arc control point. They are checked in
            // this order, so an endpoint wins when it overlaps the arc point.
            if (IsNear(x, y, obj.X, obj.Y, radius))
            {
                return DesignerResizeHandle.TopLeft;
            }

            if (IsNear(x, y, obj.X + obj.Width, obj.Y + obj.Height, radius))
            {
                return DesignerResizeHandle.BottomRight;
            }

            var arcPoint = GetArcControlPoint(obj);
            return IsNear(x, y, arcPoint.X, arcPoint.Y, radius)
                ? DesignerResizeHandle.ArcMidpoint
                : DesignerResizeHandle.None;
        }

        // Dictionary order decides ties between overlapping handles on tiny objects; the first
        // match is returned.
        foreach (var (handle, point) in GetResizeHandlePoints(obj))
        {
            if (IsNear(x, y, point.X, point.Y, radius))
            {
                return handle;
            }
        }

        return DesignerResizeHandle.None;
    }

    /// <summary>
    /// Gets an object's canonical visual bounds.
    /// </summary>
    /// <param name="obj">The object to inspect.</param>
    /// <returns>The normalized object bounds.</returns>
    public static DesignerBounds GetBounds(ReportObject obj)
    {
        if (obj.Kind == ReportObjectKind.Line)
        {
            var (left, top, right, bottom) = LineGeometry.Bounds(obj);
            return new DesignerBounds(left, top, right, bottom);
        }

        return Normalize(obj.X, obj.Y, obj.X + obj.Width, obj.Y + obj.Height);
    }

    /// <summary>
    /// Determines whether two designer rectangles overlap.
    /// </summary>
    /// <param name="first">The first rectangle.</param>
    /// <param name="second">The second rectangle.</param>
    /// <returns><see langword="true"/> when the rectangles overlap.</returns>
    public static bool Intersects(DesignerBounds first, DesignerBounds second)
    {
        // Strict comparisons mean rectangles that only share an edge do not count as overlapping.
        return first.Left < second.Right && first.Right > second.Left &&
               first.Top < second.Bottom && first.Bottom > second.Top;
    }

    /// <summary>
    /// Determines whether a selection rectangle intersects an object's actual rotated visual geometry.
    /// </summary>
    /// <param name="selection">The marquee rectangle in canvas coordinates.</param>
    /// <param name="obj">The object to test.</param>
    /// <returns><see langword="true"/> when the marquee overlaps the object's visual shape.</returns>
    public static bool IntersectsRotated(DesignerBounds selection, ReportObject obj)
    {
        // Without rotation, a plain bounds overlap is used. Lines with rotation go through the
        // corner test, which uses X/Y/Width/Height, not the line's own bounds.
        if (Math.Abs(obj.Rotation) < 0.000001)
        {
            return Intersects(selection, GetBounds(obj));
        }

        var corners = GetRotatedCorners(obj);
        DesignerPoint[] selectionCorners =
        [
            new(selection.Left, selection.Top),
            new(selection.Right, selection.Top),
            new(selection.Right, selection.Bottom),
            new(selection.Left, selection.Bottom)
        ];

        // Separating axis test: two convex quadrilaterals overlap only if neither one's edge
        // normals separate their projections, so both directions are checked.
        return !HasSeparatingAxis(corners, selectionCorners) &&
               !HasSeparatingAxis(selectionCorners, corners);
    }

    /// <summary>
    /// Snaps a value to the nearest grid line when snapping is enabled.
    /// </summary>
    /// <param name="value">The value to snap.</param>
    /// <param name="enabled">Whether snapping is enabled.</param>
    /// <param name="gridSize">The positive grid size.</param>
    /// <returns>The original or snapped value.</returns>
    public static double Snap(double value, bool enabled, double gridSize)
    {
        // A zero or negative grid turns snapping off instead of dividing by zero.
        if (!enabled || gridSize <= 0)
        {
            return value;
        }

        // Floor rounds down, so the floor/ceiling pair is always the one on either side of the
        // value. Example: -7 with grid 10 gives floor -10 and ceiling 0, and the result is -10.
        // For positive values, 15 with grid 10 is a tie and goes to 10.
        var floor = Math.Floor(value / gridSize) * gridSize;
        var ceiling = floor + gridSize;
        return RoundCoordinate(value - floor <= ceiling - value ? floor : ceiling);
    }

    /// <summary>
    /// Calculates a pointer angle relative to an object's bottom-left rotation origin.
    /// </summary>
    /// <param name="x">The pointer's X coordinate.</param>
    /// <param name="y">The pointer's Y coordinate.</param>
    /// <param name="obj">The object being rotated.</param>
    /// <returns>The pointer angle in degrees.</returns>
    public static double AngleFromCenter(double x, double y, ReportObject obj)
    {
        var centerX = obj.X;
        var centerY = obj.Y + obj.Height;
        // Atan2 of the offset from the bottom-left origin, in degrees from -180 to 180. Because Y
        // points down, a positive angle is clockwise.
        return double.RadiansToDegrees(Math.Atan2(y - centerY, x - centerX));
    }

    /// <summary>
    /// Calculates a rotation, optionally snapping increments to 15 degrees.
    /// </summary>
    /// <param name="startRotation">The rotation when the drag began.</param>
    /// <param name="startAngle">The pointer angle when the drag began.</param>
    /// <param name="currentAngle">The current pointer angle.</param>
    /// <param name="snapTo15Degrees">Whether to snap the resulting rotation.</param>
    /// <returns>The calculated rotation.</returns>
    public static double RotationFromDrag(double startRotation, double startAngle, double currentAngle, bool snapTo15Degrees)
    {
        // Uses the angle difference since the drag began, not an absolute angle, so the object
        // does not jump to where the pointer is. There is no wrap, so the result can go past 360.
        var rotation = startRotation + currentAngle - startAngle;
        // Math.Round uses banker's rounding, so a halfway value such as 22.5 degrees (1.5 steps)
        // snaps to 30 and 7.5 degrees snaps to 0.
        return snapTo15Degrees ? Math.Round(rotation / 15) * 15 : rotation;
    }

    /// <summary>
    /// Calculates new bounds from an individual resize-handle drag.
    /// </summary>
    /// <param name="original">The original bounds.</param>
    /// <param name="handle">The active handle.</param>
    /// <param name="deltaX">The horizontal pointer movement.</param>
    /// <param name="deltaY">The vertical pointer movement.</param>
    /// <returns>The resized, unnormalized bounds.</returns>
    public static DesignerBounds Resize(DesignerBounds original, DesignerResizeHandle handle, double deltaX, double deltaY)
    {
        var left = original.Left;
        var top = original.Top;
        var right = original.Right;
        var bottom = original.Bottom;

        // Each handle moves only the edges it touches. Left/right and top/bottom are separate, so
        // corners change both axes and edge handles change one.
        if (handle is DesignerResizeHandle.TopLeft or DesignerResizeHandle.Left or DesignerResizeHandle.BottomLeft)
        {
            left += deltaX;
        }

        if (handle is DesignerResizeHandle.TopRight or DesignerResizeHandle.Right or DesignerResizeHandle.BottomRight)
        {
            right += deltaX;
        }

        if (handle is DesignerResizeHandle.TopLeft or DesignerResizeHandle.Top or DesignerResizeHandle.TopRight)
        {
            top += deltaY;
        }

        if (handle is DesignerResizeHandle.BottomLeft or DesignerResizeHandle.Bottom or DesignerResizeHandle.BottomRight)
        {
            bottom += deltaY;
        }

        return new DesignerBounds(left, top, right, bottom);
    }

    /// <summary>
    /// Calculates a local-coordinate resize from a drag on a rotated handle.
    /// </summary>
    /// <param name="obj">The object being resized.</param>
    /// <param name="handle">The active rotated handle.</param>
    /// <param name="worldDeltaX">The horizontal drag delta in world coordinates.</param>
    /// <param name="worldDeltaY">The vertical drag delta in world coordinates.</param>
    /// <param name="minimumSize">The minimum width and height in canvas units.</param>
    /// <returns>The resized, unnormalized bounds in unrotated object coordinates.</returns>
    public static DesignerBounds ResizeRotated(
        ReportObject obj,
        DesignerResizeHandle handle,
        double worldDeltaX,
        double worldDeltaY,
        double minimumSize = 0.1)
    {
        var bounds = GetBounds(obj);
        // The world drag is turned into object-local axes with the inverse rotation, so dragging a
        // rotated right handle along its edge direction changes width only.
        var local = RotateDelta(worldDeltaX, worldDeltaY, -obj.Rotation);
        var resized = Resize(bounds, handle, local.X, local.Y);
        var left = resized.Left;
        var top = resized.Top;
        var right = resized.Right;
        var bottom = resized.Bottom;
        // The far edge is pushed out to keep the minimum size, so the left/top edge stays fixed
        // even when the drag crossed over. These bounds are not normalized.
        if (right - left < minimumSize)
        {
            right = left + minimumSize;
        }
        if (bottom - top < minimumSize)
        {
            bottom = top + minimumSize;
        }
        return new DesignerBounds(left, top, right, bottom);
    }

    /// <summary>
    /// Normalizes drag coordinates, applies snapping, and enforces the minimum object size.
    /// </summary>
    /// <param name="bounds">The unnormalized bounds.</param>
    /// <param name="minimumSize">The minimum width and height in canvas units.</param>
    /// <param name="snapEnabled">Whether coordinates should snap to the grid.</param>
    /// <param name="gridSize">The positive grid size.</param>
    /// <returns>The normalized and constrained bounds.</returns>
    public static DesignerBounds NormalizeResize(
        DesignerBounds bounds,
        double minimumSize,
        bool snapEnabled,
        double gridSize)
    {
        // Normalize first so a drag that crossed an edge gives positive sizes before snapping.
        var normalized = Normalize(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
        // Only the origin and the size are snapped, not the right/bottom edge itself, so the far
        // edge lands on the grid only when the origin and size are both on it.
        var x = Snap(normalized.Left, snapEnabled, gridSize);
        var y = Snap(normalized.Top, snapEnabled, gridSize);

        // Snapping must never reduce a legal resize to an invalid zero-size object.
        var effectiveMinSize = snapEnabled && gridSize > 0
            ? Math.Max(minimumSize, gridSize)
            : minimumSize;
        // Example: minimum 0.1 and grid 10; a width of 4 snaps to 0 and is lifted to 10, so the
        // object is never narrower than one grid cell.
        var width = Math.Max(effectiveMinSize, Snap(normalized.Width, snapEnabled, gridSize));
        var height = Math.Max(effectiveMinSize, Snap(normalized.Height, snapEnabled, gridSize));

        return new DesignerBounds(x, y, x + width, y + height);
    }

    /// <summary>
    /// Applies endpoint-based editing for a line without breaking the existing rectangle model.
    /// </summary>
    /// <param name="line">The line being resized.</param>
    /// <param name="original">The original editor bounds.</param>
    /// <param name="handle">The active endpoint handle.</param>
    /// <param name="deltaX">The horizontal pointer movement.</param>
    /// <param name="deltaY">The vertical pointer movement.</param>
    /// <param name="snapEnabled">Whether coordinates should snap to the grid.</param>
    /// <param name="gridSize">The positive grid size.</param>
    public static void ResizeLineEndpoint(
        ReportObject line,
        DesignerBounds original,
        DesignerResizeHandle handle,
        double deltaX,
        double deltaY,
        bool snapEnabled,
        double gridSize)
    {
        if (handle == DesignerResizeHandle.ArcMidpoint)
        {
            // The control point is offset from the midpoint perpendicular to the line.
            var original_dx = original.Right - original.Left;
            // Example: the original span is 30 by 40, so the length is 50 and the unit normal is
            // (0.8, -0.6); a drag of (5, 0) adds 4 to LineThickness.
            var original_dy = original.Bottom - original.Top;
            var length = Math.Sqrt(original_dx * original_dx + original_dy * original_dy);
            // For a zero-length line there is no normal direction, so the drag is ignored instead
            // of dividing by zero.
            if (length > 0.000001)
            {
                // Project the drag onto the perpendicular direction for LineThickness.
                var perpChange = deltaX * original_dy / length - deltaY * original_dx / length;
                // LineThickness stores the signed bend offset used by GetArcControlPoint, so it
                // can go negative to bend to the other side.
                line.LineThickness += perpChange;
            }
            return;
        }

        if (handle == DesignerResizeHandle.TopLeft)
        {
            // Moving the start point keeps the original end point fixed by taking the width and
            // height from the original right/bottom edges.
            var x = Snap(original.Left + deltaX, snapEnabled, gridSize);
            var y = Snap(original.Top + deltaY, snapEnabled, gridSize);
            line.X = x;
            line.Y = y;
            line.Width = original.Right - x;
            line.Height = original.Bottom - y;
            return;
        }

        if (handle == DesignerResizeHandle.BottomRight)
        {
            // The end-point drag snaps the width and height, not the absolute end coordinate.
            line.Width = Snap(original.Width + deltaX, snapEnabled, gridSize);
            line.Height = Snap(original.Height + deltaY, snapEnabled, gridSize);
        }
    }

    /// <summary>
    /// Gets the control point used to render and hit-test an arc line's bend.
    /// </summary>
    /// <param name="line">The line whose arc control point should be calculated.</param>
    /// <returns>The visual control point, or the line's first endpoint for a degenerate line.</returns>
    public static DesignerPoint GetArcControlPoint(ReportObject line)
    {
        var x1 = line.X;
        var y1 = line.Y;
        var x2 = line.X + line.Width;
        var y2 = line.Y + line.Height;
        var dx = x2 - x1;
        var dy = y2 - y1;
        var length = Math.Sqrt(dx * dx + dy * dy);
        // A zero-length line has no normal, so the start point is used instead.
        if (length < 0.000001)
        {
            return new(x1, y1);
        }

        var midpointX = (x1 + x2) / 2;
        var midpointY = (y1 + y2) / 2;
        // The offset is along (dy, -dx)/length, the same normal used for the drag in
        // ResizeLineEndpoint, so dragging the handle follows the pointer.
        return new DesignerPoint(
            midpointX + line.LineThickness * dy / length,
            midpointY - line.LineThickness * dx / length);
    }

    private static bool IsNear(double x, double y, double pointX, double pointY, double radius)
    {
        // Square hit area (Chebyshev distance), not a circle: corners count out to radius on both
        // axes.
        return Math.Abs(x - pointX) <= radius && Math.Abs(y - pointY) <= radius;
    }

    private static DesignerPoint Midpoint(DesignerPoint first, DesignerPoint second)
    {
        return new DesignerPoint((first.X + second.X) / 2, (first.Y + second.Y) / 2);
    }

    private static bool HasSeparatingAxis(
        IReadOnlyList<DesignerPoint> first,
        IReadOnlyList<DesignerPoint> second)
    {
        for (var index = 0; index < first.Count; index++)
        {
            var next = (index + 1) % first.Count;
            // The edge normal is (-dy, dx). It is not normalized because only the order of
            // projections matters.
            var axisX = -(first[next].Y - first[index].Y);
            var axisY = first[next].X - first[index].X;
            var firstMinimum = double.PositiveInfinity;
            var firstMaximum = double.NegativeInfinity;
            var secondMinimum = double.PositiveInfinity;
            var secondMaximum = double.NegativeInfinity;

            foreach (var point in first)
            {
                var projection = point.X * axisX + point.Y * axisY;
                firstMinimum = Math.Min(firstMinimum, projection);
                firstMaximum = Math.Max(firstMaximum, projection);
            }

            foreach (var point in second)
            {
                var projection = point.X * axisX + point.Y * axisY;
                secondMinimum = Math.Min(secondMinimum, projection);
                secondMaximum = Math.Max(secondMaximum, projection);
            }

            // A gap on any single axis proves the shapes do not overlap; touching projections
            // count as overlapping.
            if (firstMaximum < secondMinimum || secondMaximum < firstMinimum)
            {
                return true;
            }
        }

        return false;
    }
}
