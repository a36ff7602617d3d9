/*
 * An immutable positional record holding a grid's placement: dpi, pixel bounds, grid size, module
 * and row pitch, edge lists, cell tuples and angle.
 */
namespace ReportImages;

internal sealed record CellLayout(
    double Dpi,
    int X,
    int Y,
    int Width,
    int Height,
    int Columns,
    int Rows,
    float Module,
    float RowPitch,
    IReadOnlyList<int> ColumnEdges,
    IReadOnlyList<int> RowEdges,
    IReadOnlyList<(int, int, int, int)> Cells,
    double Angle);
