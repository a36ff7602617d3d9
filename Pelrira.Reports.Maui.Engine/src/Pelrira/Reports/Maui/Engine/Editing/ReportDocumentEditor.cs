/*
 * Edits a report document's object list and the geometry of its objects in place: adding,
 * deleting, reordering, aligning, resizing and cloning for paste. Each alignment and sizing
 * operation has two overloads. The target-based overload reads the given objects and changes only
 * the target, using raw X, Y, Width and Height. The selection overload needs at least two objects
 * and changes every one of them. It first normalizes each object to its real edges, because a
 * negative Width or Height puts X or Y on the far edge, and it keeps each object's sign when
 * writing back.
 */
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

public static class ReportDocumentEditor
{
    public static void Add(ReportDocument document, ReportObject obj)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(obj);

        document.Objects.Add(obj);
    }

    /// <summary>
    /// Returns the index next to the removed object, or -1 if it was not in the list. Example: with
    /// three objects, deleting index 2 leaves Count 2, so the result is Math.Min(2, 1) = 1.
    /// Deleting the only object gives Math.Min(0, -1) = -1.
    /// </summary>
    public static int Delete(ReportDocument document, ReportObject obj)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(obj);

        var index = document.Objects.IndexOf(obj);
        if (index < 0)
        {
            return -1;
        }

        document.Objects.RemoveAt(index);
        return Math.Min(index, document.Objects.Count - 1);
    }

    public static void BringFront(ReportDocument document, ReportObject obj)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(obj);
        // Remove returns false when the object is not in the list, so a foreign object is never
        // appended. Removing first also prevents a duplicate entry.
        if (!document.Objects.Remove(obj))
        {
            return;
        }

        document.Objects.Add(obj);
    }

    public static void SendBack(ReportDocument document, ReportObject obj)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(obj);
        // As in BringFront, removal must succeed before the object is reinserted at index 0.
        if (!document.Objects.Remove(obj))
        {
            return;
        }

        document.Objects.Insert(0, obj);
    }

    public static void AlignLeft(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        // Assigns the raw minimum X without Snap and without correcting for negative widths.
        target.X = list.Min(static y => y.X);
    }

    public static void AlignLeft(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        // Fewer than two objects have nothing to align against, so the selection is left
        // unchanged.
        if (selectedObjects.Count < 2)
        {
            return;
        }

        // Left is the real left edge even when Width is negative, so mirrored objects align by
        // what is visible.
        var left = selectedObjects.Min(Left);
        foreach (var obj in selectedObjects)
        {
            SetLeft(obj, left);
        }
    }

    public static void AlignTop(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        target.Y = list.Min(static y => y.Y);
    }

    public static void AlignTop(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        var top = selectedObjects.Min(Top);
        foreach (var obj in selectedObjects)
        {
            SetTop(obj, top);
        }
    }

    public static void AlignRight(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        // Puts the target's right side on the rightmost X + Width of the list. Example: edges at
        // 50 and 80 with target Width 20 give X = 60.
        var right = list.Max(static y => y.X + y.Width);
        target.X = Snap(right - target.Width);
    }

    public static void AlignRight(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        var right = selectedObjects.Max(Right);
        foreach (var obj in selectedObjects)
        {
            SetRight(obj, right);
        }
    }

    public static void AlignBottom(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        // Same rule as AlignRight, applied vertically to Y + Height.
        var bottom = list.Max(static y => y.Y + y.Height);
        target.Y = Snap(bottom - target.Height);
    }

    public static void AlignBottom(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        var bottom = selectedObjects.Max(Bottom);
        foreach (var obj in selectedObjects)
        {
            SetBottom(obj, bottom);
        }
    }

    public static void AlignCenter(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        var left = list.Min(static y => y.X);
        var right = list.Max(static y => y.X + y.Width);
        // Centers the target inside the list's horizontal bounding box. Example: left 0, right
        // 100, target Width 20 gives X = 0 + (100 - 0 - 20) / 2 = 40.
        target.X = Snap(left + (right - left - target.Width) / 2d);
    }

    public static void AlignCenter(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        // The reference is the topmost object, ties broken by the leftmost, not the bounding box
        // center. Every object is then centered on that object's horizontal center.
        var center = CenterX(selectedObjects.OrderBy(Top).ThenBy(Left).First());
        foreach (var obj in selectedObjects)
        {
            SetCenterX(obj, center);
        }
    }

    public static void AlignMiddle(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        var top = list.Min(static y => y.Y);
        var bottom = list.Max(static y => y.Y + y.Height);
        target.Y = Snap(top + (bottom - top - target.Height) / 2d);
    }

    public static void AlignMiddle(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        // The reference is the leftmost object, ties broken by the topmost, and every object takes
        // its vertical center.
        var center = CenterY(selectedObjects.OrderBy(Left).ThenBy(Top).First());
        foreach (var obj in selectedObjects)
        {
            SetCenterY(obj, center);
        }
    }

    public static void MatchMaxWidth(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        target.Width = list.Max(static y => y.Width);
    }

    public static void MatchMaxWidth(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        // Takes magnitudes so a mirrored object counts by its real size. Example: widths -30 and
        // 20 give 30, and SetWidth then yields -30 and 30.
        var width = selectedObjects.Max(static y => Math.Abs(y.Width));
        foreach (var obj in selectedObjects)
        {
            SetWidth(obj, width);
        }
    }

    public static void MatchMaxHeight(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        target.Height = list.Max(static y => y.Height);
    }

    public static void MatchMaxHeight(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        var height = selectedObjects.Max(static y => Math.Abs(y.Height));
        foreach (var obj in selectedObjects)
        {
            SetHeight(obj, height);
        }
    }

    public static void MatchMinWidth(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        target.Width = list.Min(static y => y.Width);
    }

    public static void MatchMinWidth(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        // The smallest magnitude is used, and each object keeps its own sign through SetWidth.
        var width = selectedObjects.Min(static y => Math.Abs(y.Width));
        foreach (var obj in selectedObjects)
        {
            SetWidth(obj, width);
        }
    }

    public static void MatchMinHeight(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        var list = objects.ToList();
        if (list.Count == 0)
        {
            return;
        }

        target.Height = list.Min(static y => y.Height);
    }

    public static void MatchMinHeight(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        var height = selectedObjects.Min(static y => Math.Abs(y.Height));
        foreach (var obj in selectedObjects)
        {
            SetHeight(obj, height);
        }
    }

    public static void MatchBiggestArea(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        // Orders by the signed product, so a negative extent ranks below every positive area.
        // OrderByDescending is stable, so among equal areas the earliest object wins.
        // FirstOrDefault makes an empty sequence leave the target unchanged.
        var biggest = objects.OrderByDescending(static y => y.Width * y.Height).FirstOrDefault();
        if (biggest is null)
        {
            return;
        }

        target.Width = biggest.Width;
        target.Height = biggest.Height;
    }

    public static void MatchBiggestArea(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        // Ranks by the absolute area, but copies the winner's width and height as magnitudes. Each
        // object's own signs are kept.
        var biggest = selectedObjects.OrderByDescending(AbsoluteArea).First();
        foreach (var obj in selectedObjects)
        {
            SetWidth(obj, Math.Abs(biggest.Width));
            SetHeight(obj, Math.Abs(biggest.Height));
        }
    }

    public static void MatchSmallestArea(IEnumerable<ReportObject> objects, ReportObject target)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(target);
        // Signed product again, so a mirrored object with negative area is chosen before any
        // positive one.
        var smallest = objects.OrderBy(static y => y.Width * y.Height).FirstOrDefault();
        if (smallest is null)
        {
            return;
        }

        target.Width = smallest.Width;
        target.Height = smallest.Height;
    }

    public static void MatchSmallestArea(IReadOnlyCollection<ReportObject> selectedObjects)
    {
        if (selectedObjects.Count < 2)
        {
            return;
        }

        var smallest = selectedObjects.OrderBy(AbsoluteArea).First();
        foreach (var obj in selectedObjects)
        {
            SetWidth(obj, Math.Abs(smallest.Width));
            SetHeight(obj, Math.Abs(smallest.Height));
        }
    }

    /// <summary>
    /// Kaynak nesneyi derin klonlar, adına yapıştırma son ekini ekler ve konumunu
    /// <paramref name="offsetMm"/> kadar aşağı sağa kaydırır.
    /// </summary>
    public static ReportObject CloneForPaste(ReportObject source, double offsetMm = 5d)
    {
        ArgumentNullException.ThrowIfNull(source);
        // Clone(true) is cast to ReportObject, and the clone is not added to any document. The
        // caller must pass it to Add.
        var clone = (ReportObject)source.Clone(true);
        // Appends the StringTable entry to the source name.
        clone.Name = source.Name + StringTable.Text1391();
        clone.X = clone.X + offsetMm;
        clone.Y = clone.Y + offsetMm;
        return clone;
    }

    /// <summary>
    /// <see cref="CloneForPaste"/>'in toplu karşılığıdır; her nesnenin adını, türüne göre
    /// belirlenen ön ekle <paramref name="nextName"/> üzerinden üretir ve konumunu
    /// <paramref name="offsetMm"/> kadar kaydırır.
    /// </summary>
    public static IReadOnlyList<ReportObject> CloneManyForPaste(
        IEnumerable<ReportObject> sourceObjects,
        Func<string, string> nextName,
        double offsetMm = 5d)
    {
        ArgumentNullException.ThrowIfNull(sourceObjects);
        ArgumentNullException.ThrowIfNull(nextName);

        var clones = new List<ReportObject>();
        foreach (var source in sourceObjects)
        {
            // Each clone is independent of the document until the caller adds it. The returned
            // list keeps the source order.
            var clone = (ReportObject)source.Clone(true);
            // nextName is called once per source, in sequence order, with the prefix for that
            // source's kind. Example: two Text sources give two calls with the Text prefix.
            clone.Name = nextName(KindPrefix(source.Kind));
            clone.X += offsetMm;
            clone.Y += offsetMm;
            clones.Add(clone);
        }

        return clones;
    }

    /// <summary>
    /// Kinds that are not listed fall back to the default StringTable entry.
    /// </summary>
    private static string KindPrefix(ReportObjectKind kind) => kind switch
    {
        ReportObjectKind.Text => StringTable.Text1138(),
        ReportObjectKind.Line => StringTable.Text1143(),
        ReportObjectKind.Rectangle => StringTable.Text1144(),
        ReportObjectKind.Ellipse => StringTable.Text1145(),
        ReportObjectKind.Image => StringTable.Text6(),
        ReportObjectKind.Barcode => StringTable.Text260(),
        ReportObjectKind.ArtText => StringTable.Text1148(),
        _ => StringTable.Text1392(),
    };

    /// <summary>
    /// With Width -10 at X 15 the edges are 15 and 5, so Left returns 5. Top, Right and Bottom
    /// apply the same min/max rule.
    /// </summary>
    private static double Left(ReportObject obj) => Math.Min(obj.X, obj.X + obj.Width);

    private static double Top(ReportObject obj) => Math.Min(obj.Y, obj.Y + obj.Height);

    private static double Right(ReportObject obj) => Math.Max(obj.X, obj.X + obj.Width);

    private static double Bottom(ReportObject obj) => Math.Max(obj.Y, obj.Y + obj.Height);

    /// <summary>
    /// Rounds to six decimals to drop floating-point noise from the subtractions and halvings.
    /// Adding 0d turns a -0.0 result into +0.0.
    /// </summary>
    private static double Snap(double value) => Math.Round(value, 6) + 0d;

    /// <summary>
    /// Keeps the sign of Width. When Width is negative, X is the right edge, so X = left - Width.
    /// Example: Width -10 and left 5 give X 15, and X + Width = 5.
    /// </summary>
    private static void SetLeft(ReportObject obj, double left)
    {
        if (obj.Width >= 0)
        {
            obj.X = Snap(left);
        }
        else
        {
            obj.X = Snap(left - obj.Width);
        }
    }

    private static void SetTop(ReportObject obj, double top)
    {
        if (obj.Height >= 0)
        {
            obj.Y = Snap(top);
        }
        else
        {
            obj.Y = Snap(top - obj.Height);
        }
    }

    /// <summary>
    /// For a negative Width, X itself is the right edge, so it is set directly. Otherwise X is set
    /// to right minus Width.
    /// </summary>
    private static void SetRight(ReportObject obj, double right)
    {
        if (obj.Width >= 0)
        {
            obj.X = Snap(right - obj.Width);
        }
        else
        {
            obj.X = Snap(right);
        }
    }

    /// <summary>
    /// Mirrors SetRight vertically: a negative Height means Y is already the bottom edge.
    /// </summary>
    private static void SetBottom(ReportObject obj, double bottom)
    {
        if (obj.Height >= 0)
        {
            obj.Y = Snap(bottom - obj.Height);
        }
        else
        {
            obj.Y = Snap(bottom);
        }
    }

    private static double CenterX(ReportObject obj) => Left(obj) + (Right(obj) - Left(obj)) / 2d;

    private static double CenterY(ReportObject obj) => Top(obj) + (Bottom(obj) - Top(obj)) / 2d;

    private static double AbsoluteArea(ReportObject obj) => Math.Abs(obj.Width * obj.Height);

    /// <summary>
    /// Converts the center to a left edge using the magnitude, then lets SetLeft handle the sign.
    /// Example: center 50 and Width -20 give left 40, and X = 40 - (-20) = 60.
    /// </summary>
    private static void SetCenterX(ReportObject obj, double centerX)
    {
        var width = Math.Abs(obj.Width);
        SetLeft(obj, centerX - width / 2d);
    }

    private static void SetCenterY(ReportObject obj, double centerY)
    {
        var height = Math.Abs(obj.Height);
        SetTop(obj, centerY - height / 2d);
    }

    /// <summary>
    /// Writes the magnitude back with the object's existing sign, so a mirrored object stays
    /// mirrored. A zero width counts as non-negative.
    /// </summary>
    private static void SetWidth(ReportObject obj, double width) => obj.Width = obj.Width < 0 ? -width : width;

    private static void SetHeight(ReportObject obj, double height) => obj.Height = obj.Height < 0 ? -height : height;
}
