/*
 * Two formats, Matrix and Mosaic, with explicit values 0 and 1.
 */
namespace Pelrira.BarCode.Skia
{
    internal enum DxFormat
    {
        Matrix = 0,
        Mosaic = 1
    }
}
