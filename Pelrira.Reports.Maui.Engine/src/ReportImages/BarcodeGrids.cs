/*
 * Turns a two-dimensional barcode (QR, Data Matrix, PDF417) into a boolean module grid, and places
 * such a grid on pixel edges. GetGrid builds a cache key from the object's settings. On a miss, it
 * renders the barcode into an in-memory SVG under the shared library lock. RenderGrid then reads
 * back each rect and snaps it to whole modules. Results, including null failures, stay in a
 * process-wide dictionary. ComputeModuleEdges uses no cache: from grid dimensions and a target box
 * it returns module size and rounded boundary positions.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Xml.Linq;
using Pelrira.Reports.Maui.Engine.Barcodes;
using Pelrira.Reports.Maui.Engine.Core;
using SkiaSharp;

namespace ReportImages;

internal static class BarcodeGrids
{
    private static readonly ConcurrentDictionary<string, BarcodeGrid> Grids = new(StringComparer.Ordinal);

    public static bool IsMatrixKind(BarcodeKind kind) =>
        kind is BarcodeKind.QRCode or BarcodeKind.DataMatrix or BarcodeKind.Pdf417;

    public static BarcodeGrid? GetGrid(ReportObject obj)
    {
        // Linear kinds and empty text have no grid, and nothing is cached for them.
        if (!IsMatrixKind(obj.BarcodeKind) || string.IsNullOrEmpty(obj.Text))
        {
            return null;
        }

        // The aspect ratio is formatted invariantly, so the same object gives the same key under
        // any current culture.
        var key = string.Join(
            "|",
            obj.BarcodeKind,
            obj.Text,
            obj.BarcodeStringEncoding,
            obj.QrVersion,
            obj.QrErrorLevel,
            obj.DataMatrixCodeSize,
            obj.Pdf417SizeKind,
            obj.Pdf417Rows,
            obj.Pdf417Columns,
            obj.Pdf417ErrorLevel,
            obj.Pdf417AutoErrorLevel,
            obj.Pdf417AspectRatio.ToString(CultureInfo.InvariantCulture));

        // The factory runs inside LibraryLock, so renders are serialized. A null result is stored
        // like any other, so a failed render is not retried for the same key.
        return BarcodeEncoder.ClearIfOversized(Grids).GetOrAdd(key, _ =>
        {
            lock (BarcodeEncoder.LibraryLock)
            {
                return RenderGrid(obj);
            }
        });
    }

    private static BarcodeGrid? RenderGrid(ReportObject obj)
    {
        try
        {
            using var stream = new MemoryStream();
            float nativeModuleWidth;

            // The SVG is only complete in the stream once the canvas is disposed, which is why
            // parsing waits until after this block.
            using (var canvas = SKSvgCanvas.Create(SKRect.Create(200_000, 200_000), stream))
            {
                var renderer = PelriraBarcodeSkiaRenderer.DrawTwoDimensional(canvas, obj, 100_000);

                // The module width comes from a private renderer field read by reflection; if the
                // field is absent or null, no grid is produced.
                var field = renderer.GetType().GetField("_lastModuleWidth", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var native = field?.GetValue(renderer);
                if (native == null)
                {
                    return null;
                }

                nativeModuleWidth = Convert.ToSingle(native, CultureInfo.InvariantCulture);
            }

            // PDF417 rows are three modules tall, so each grid row is one PDF417 row. With a
            // module width of 2, a rect at y=12 falls in row 2.
            var widthForSqueeze = obj.BarcodeKind == BarcodeKind.Pdf417 ? nativeModuleWidth * 3 : nativeModuleWidth;
            // The negated comparison also rejects NaN, along with zero and negatives.
            if (!(nativeModuleWidth > 0))
            {
                return null;
            }

            stream.Position = 0;
            var svg = XDocument.Load(stream);

            var cols = 0;
            var rows = 0;

            var rects = new List<(int col, int row, int width, int height)>();
            foreach (var el in svg.Descendants().Where(e => e.Name.LocalName == "rect"))
            {
                var x = ParseDouble(el, "x");
                var y = ParseDouble(el, "y");
                var w = ParseDouble(el, "width");
                var h = ParseDouble(el, "height");

                // Rects at least 150,000 units wide span most of the 200,000-unit canvas and are
                // not treated as modules.
                if (w >= 150_000)
                {
                    continue;
                }

                // With module width 2, a rect at x=10 and width 4 becomes column 5, spanning
                // columns 5 and 6; cols and rows grow to the farthest edges seen.
                var col = (int)Math.Round(x / nativeModuleWidth);
                var row = (int)Math.Round(y / widthForSqueeze);
                var width = (int)Math.Round(w / nativeModuleWidth);
                var height = (int)Math.Round(h / widthForSqueeze);

                rects.Add((col, row, width, height));

                if (col + width > cols)
                {
                    cols = col + width;
                }

                if (row + height > rows)
                {
                    rows = row + height;
                }
            }

            if (rects.Count == 0)
            {
                return null;
            }

            var grid = new bool[rows][];
            for (var r = 0; r < rows; r++)
            {
                grid[r] = new bool[cols];
            }

            foreach (var rect in rects)
            {
                for (var r = rect.row; r < rect.row + rect.height; r++)
                {
                    for (var c = rect.col; c < rect.col + rect.width; c++)
                    {
                        grid[r][c] = true;
                    }
                }
            }

            return new BarcodeGrid(cols, rows, grid);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>
    /// A missing attribute counts as 0; a malformed value throws and is caught in RenderGrid.
    /// </summary>
    private static double ParseDouble(XElement element, string name) =>
        double.Parse(element.Attribute(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    public static (float ModuleWidth, float RowPitch, int[] ColumnEdges, int[] RowEdges) ComputeModuleEdges(
        BarcodeKind kind,
        int gridColumns,
        int gridRows,
        int x,
        int y,
        int width,
        int height,
        bool isDeviceSpace)
    {
        float moduleW;
        float moduleH;

        if (kind == BarcodeKind.Pdf417)
        {
            var matrixRows = gridRows * 3;
            moduleW = (float)width / gridColumns;
            if (isDeviceSpace)
            {
                moduleW = (int)moduleW;
            }

            // In device space the row pitch is three whole-pixel module widths. Otherwise it
            // reduces to height over grid rows, so the rows fill the box. For example, width 340
            // over 17 columns gives 20, and a pitch of 60.
            moduleH = isDeviceSpace ? (moduleW * 3f) : (float)height / matrixRows * 3f;
        }
        else
        {
            var rawW = (float)width / gridColumns;
            var rawH = (float)height / gridRows;

            // Truncating before taking the smaller side keeps modules square and whole: 105x84
            // over a 21x21 grid gives 5 and 4, so 4.
            if (isDeviceSpace)
            {
                rawW = (int)rawW;
                rawH = (int)rawH;
            }

            moduleW = Math.Min(rawW, rawH);
            moduleH = moduleW;
        }

        var columnEdges = new int[gridColumns + 1];
        var rowEdges = new int[gridRows + 1];

        // There are gridColumns+1 boundaries, rounded half to even: from x=10 with module 2.5 they
        // are 10, 12, 15, 18.
        for (var c = 0; c <= gridColumns; c++)
        {
            columnEdges[c] = (int)Math.Round((float)(x + (c * moduleW)), MidpointRounding.ToEven);
        }

        for (var r = 0; r <= gridRows; r++)
        {
            rowEdges[r] = (int)Math.Round((float)(y + (r * moduleH)), MidpointRounding.ToEven);
        }

        return (moduleW, moduleH, columnEdges, rowEdges);
    }

    /// <summary>
    /// Cells is indexed [row][column]; record equality compares that array by reference, not by
    /// content.
    /// </summary>
    internal sealed record BarcodeGrid : IEquatable<BarcodeGrid>
    {
        public BarcodeGrid(int columns, int rows, bool[][] cells)
        {
            Columns = columns;
            Rows = rows;
            Cells = cells;
        }

        public int Columns { get; init; }

        public int Rows { get; init; }

        public bool[][] Cells { get; init; }

        public void Deconstruct(out int columns, out int rows, out bool[][] cells)
        {
            columns = Columns;
            rows = Rows;
            cells = Cells;
        }
    }
}
