/*
 * Four edges as distinct single bits, so they can be OR-combined into masks.
 */
namespace Pelrira.BarCode.Skia
{
    internal enum DxEdge
    {
        DxEdgeTop = 0x01,
        DxEdgeBottom = 0x02,
        DxEdgeLeft = 0x04,
        DxEdgeRight = 0x08
    }
}
