/*
 * Shapes shared by the barcode geometry code. They cover the traced module pattern, the scan state
 * for counting EAN and UPC bars, the rectangle wrapper read by ReadAttribute, and the final
 * layout.
 */
using System.Xml.Linq;
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages;

static partial class BarcodeEncoder
{
    /// <summary>
    /// Widths are in modules at half-module steps. Modules includes the trailing space.
    /// </summary>
    internal sealed record BarcodeModuleSet(BarcodeKind Kind, IReadOnlyList<(bool IsBar, float Width, bool Long)> Elements, float Modules);

    /// <summary>
    /// Passed by ref so CountModules and CountDigitBars share one cursor and count.
    /// </summary>
    struct ScanState
    {
        public bool[] row;
        public int cursor;
        public int count;
    }

    struct RectHolder
    {
        public XElement rect;
    }
}

internal sealed record BarcodeLayout(double Dpi, int X, int Y, int Width, int Height, float Module, IReadOnlyList<(float Start, float End, bool Long)> Bars, float End, float LongExtension, double Angle)
{
    /// <summary>
    /// Bar edges and the long-bar bottom are snapped with CeilingSixteenth for drawing.
    /// </summary>
    public IEnumerable<(int Start, int End, bool Long)> InkBars => Bars.Select(tmp => (BarcodeEncoder.CeilingSixteenth(tmp.Start), BarcodeEncoder.CeilingSixteenth(tmp.End), tmp.Long));

    public int LongBottom => BarcodeEncoder.CeilingSixteenth(Y + Height + LongExtension);
}
