using System.Collections.Concurrent;
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages;

internal static partial class BarcodeEncoder
{
    /// <summary>Kinds drawn from a traced module pattern laid out on device pixels.</summary>
    public static bool UsesBarcodeLayout(BarcodeKind kind) => IsSupportedKind(kind);

    public static BarcodeModuleSet? A(ReportObject obj) => GetPattern(obj);

    public static int A(float value) => CeilingSixteenth(value);

    public static ConcurrentDictionary<string, T> A<T>(ConcurrentDictionary<string, T> cache) => ClearIfOversized(cache);
}

/// <summary>
/// Bars of a postal or convenience barcode in whole device pixels, with the point the object
/// rotates about.
/// </summary>
internal sealed record BarcodeLayout2(double Dpi, int X, int Y, IReadOnlyList<(int Left, int Top, int Right, int Bottom)> Rects, double PivotX, double PivotY, double Angle);
