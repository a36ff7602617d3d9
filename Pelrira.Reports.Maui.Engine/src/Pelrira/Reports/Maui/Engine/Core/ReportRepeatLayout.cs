/*
 * Enumerate checks the total expanded count eagerly, then returns the lazy Expand iterator. Expand
 * passes plain objects through unchanged and emits positioned clones for repeated ones. Each clone
 * has its repeat settings cleared, so it is never expanded again.
 */
namespace Pelrira.Reports.Maui.Engine.Core;

/// <summary>
/// Expands Athena repeat definitions into rendered page positions.
/// </summary>
public static class ReportRepeatLayout
{
    internal const int PageObjectLimit = 100_000;
    internal const string PageLimitMessage = "反復オブジェクトが1ページの上限100000個を超えています。";

    /// <summary>
    /// Not an iterator itself, so the limit check throws at call time, before anything is produced.
    /// Counting in long avoids overflow: e.g. RepeatCount 400 with RepeatCountX 300 in both
    /// directions adds 120,000 and throws.
    /// </summary>
    public static IEnumerable<ReportObject> Enumerate(IEnumerable<ReportObject> objects)
    {
        // Materialize once for the preflight and expansion iterator.
        var source = objects as IReadOnlyList<ReportObject> ?? objects.ToList();
        long total = 0;
        foreach (var item in source)
        {
            long copies = Math.Max(1, item.RepeatCount);
            long cross = item.RepeatBothDirections ? Math.Max(1, item.RepeatCountX) : 1;
            total += copies * cross;
            if (total > PageObjectLimit)
            {
                throw new InvalidDataException(PageLimitMessage);
            }
        }
        return Expand(source);
    }

    private static IEnumerable<ReportObject> Expand(IReadOnlyList<ReportObject> objects)
    {
        foreach (var item in objects)
        {
            var copies = Math.Max(1, item.RepeatCount);
            var cross = item.RepeatBothDirections ? Math.Max(1, item.RepeatCountX) : 1;
            if (copies == 1 && cross == 1)
            {
                // Non-repeating objects are yielded as the same instance, not a clone.
                yield return item;
                continue;
            }
            for (var row = 0; row < copies; row++)
            {
                for (var column = 0; column < cross; column++)
                {
                    var copy = item.Clone();
                    // E.g. RepeatCount 3 without both directions, with intervals 2 and 5, gives
                    // offsets (0,0), (2,5) and (4,10).
                    copy.X += item.RepeatIntervalX * (item.RepeatBothDirections ? column : row);
                    copy.Y += item.RepeatIntervalY * row;
                    Clear(copy);
                    yield return copy;
                }
            }
        }
    }

    public static void Clear(ReportObject item)
    {
        item.RepeatCount = 0;
        item.RepeatCountX = 0;
        item.RepeatBothDirections = false;
    }
}
