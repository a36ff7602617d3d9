using Pelrira.Reports.Maui.Engine.Core;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Barcodes;

/// <summary>Pixel layout of the linear kinds drawn from traced module patterns.</summary>
internal static class BarcodeLayoutFactory
{
    public static BarcodeLayout? Create(ReportObject obj, double dpi) => BarcodeLayouts.ComputeLayout(obj, dpi);
}

/// <summary>The module grid kinds: QR code, DataMatrix and PDF417.</summary>
internal static class CellBarcodeEncoder
{
    public static bool IsCellBarcode(BarcodeKind kind) => BarcodeGrids.IsMatrixKind(kind);
}

/// <summary>Places a module grid on whole device pixels.</summary>
internal static class CellLayoutFactory
{
    /// <summary>Null when the symbol has no traced grid.</summary>
    public static CellLayout? Create(ReportObject obj, double dpi)
    {
        var grid = BarcodeGrids.GetGrid(obj);
        if (grid is null || grid.Columns == 0 || grid.Rows == 0)
        {
            return null;
        }

        var x = DimensionScaler.ToPixels(obj.X, dpi);
        var y = DimensionScaler.ToPixels(obj.Y, dpi);
        var width = DimensionScaler.ToPixels(obj.Width, dpi);
        var height = DimensionScaler.ToPixels(obj.Height, dpi);
        var (module, rowPitch, columnEdges, rowEdges) = BarcodeGrids.ComputeModuleEdges(obj.BarcodeKind, grid.Columns, grid.Rows, x, y, width, height, true);
        var cells = new List<(int, int, int, int)>();
        for (var r = 0; r < grid.Rows; r++)
        {
            for (var c = 0; c < grid.Columns; c++)
            {
                if (grid.Cells[r][c])
                {
                    cells.Add((columnEdges[c], rowEdges[r], columnEdges[c + 1], rowEdges[r + 1]));
                }
            }
        }

        return new CellLayout(dpi, x, y, width, height, grid.Columns, grid.Rows, module, rowPitch, columnEdges, rowEdges, cells, DimensionScaler.NormalizeRotation(obj.Rotation));
    }
}

/// <summary>Bars of a GS1 DataBar symbol in whole device pixels, row by row.</summary>
internal sealed record DataBarLayout(double Dpi, int X, int Y, int Height, IReadOnlyList<(int Left, int Top, int Right, int Bottom)> Bars, double Angle);

internal static class DataBarLayoutFactory
{
    /// <summary>
    /// Stretches the symbol's rows over the object's width; the rows share the bar height, which
    /// leaves one text line below when the text is shown. Null for a box with no pixels.
    /// </summary>
    public static DataBarLayout? Create(ReportObject obj, double dpi)
    {
        var rows = DataBarEncoder.Encode(obj.BarcodeKind, obj.Text);
        var x = DimensionScaler.ToPixels(obj.X, dpi);
        var y = DimensionScaler.ToPixels(obj.Y, dpi);
        var width = DimensionScaler.ToPixels(obj.Width, dpi);
        var height = DimensionScaler.ToPixels(obj.Height, dpi);
        if (width <= 0 || height <= 0)
        {
            return null;
        }

        var barHeight = obj.BarcodeTextVisible
            ? Math.Max(height - DimensionScaler.ToPixels(obj.BarcodeTextFontSizePt * 1.2 * 25.4 / 72.0, dpi), height / 2)
            : height;
        var module = (double)width / rows.Max(r => r.Length);
        var bars = new List<(int, int, int, int)>();
        for (var r = 0; r < rows.Length; r++)
        {
            int top = y + barHeight * r / rows.Length, bottom = y + barHeight * (r + 1) / rows.Length;
            for (var i = 0; i < rows[r].Length;)
            {
                if (!rows[r][i]) { i++; continue; }
                var start = i;
                while (i < rows[r].Length && rows[r][i]) i++;
                bars.Add((x + (int)Math.Round(start * module), top, x + (int)Math.Round(i * module), bottom));
            }
        }

        return new DataBarLayout(dpi, x, y, barHeight, bars, DimensionScaler.NormalizeRotation(obj.Rotation));
    }
}
