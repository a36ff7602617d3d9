/*
 * Bit flags: four single-bit directions, DxDirNone as 0, and four combined values built by OR.
 */
namespace Pelrira.BarCode.Skia
{
    internal enum DxDirection
    {
        DxDirNone = 0,
        DxDirUp = 1,
        DxDirLeft = 2,
        DxDirDown = 4,
        DxDirRight = 8,
        DxDirHorizontal = DxDirLeft | DxDirRight,
        DxDirVertical = DxDirUp | DxDirDown,
        DxDirRightUp = DxDirRight | DxDirUp,
        DxDirLeftDown = DxDirLeft | DxDirDown
    }
}
