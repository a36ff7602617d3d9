/*
 * No flip is 0; X and Y are separate bits, 1 and 2.
 */
namespace Pelrira.BarCode.Skia
{
    internal enum DxFlip
    {
        DxFlipNone = 0,
        DxFlipX = 1,
        DxFlipY = 2
    }
}
