/*
 * Three states, Good, Bad and End, numbered 0 to 2 in declaration order.
 */
namespace Pelrira.BarCode.Skia
{
    internal enum DxRange
    {
        DxRangeGood,
        DxRangeBad,
        DxRangeEnd
    }
}
