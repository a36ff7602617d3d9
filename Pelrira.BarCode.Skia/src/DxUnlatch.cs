/*
 * Two unlatch kinds, Explicit and Implicit, as 0 and 1 in declaration order.
 */
namespace Pelrira.BarCode.Skia
{
    internal enum DxUnlatch
    {
        Explicit,
        Implicit
    }
}
