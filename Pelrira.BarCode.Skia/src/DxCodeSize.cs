/*
 * Symbol sizes named by their two dimensions: the three negative values are automatic choices, 0
 * to 23 are square sizes from 10x10 up to 144x144, and 24 to 29 are rectangular sizes from 8x18 to
 * 16x48.
 */
namespace Pelrira.BarCode.Skia
{
    public enum DxCodeSize
    {
        DxSzRectAuto = -3,
        DxSzAuto = -2,
        DxSzShapeAuto = -1,
        DxSz10x10 = 0,
        DxSz12x12 = 1,
        DxSz14x14 = 2,
        DxSz16x16 = 3,
        DxSz18x18 = 4,
        DxSz20x20 = 5,
        DxSz22x22 = 6,
        DxSz24x24 = 7,
        DxSz26x26 = 8,
        DxSz32x32 = 9,
        DxSz36x36 = 10,
        DxSz40x40 = 11,
        DxSz44x44 = 12,
        DxSz48x48 = 13,
        DxSz52x52 = 14,
        DxSz64x64 = 15,
        DxSz72x72 = 16,
        DxSz80x80 = 17,
        DxSz88x88 = 18,
        DxSz96x96 = 19,
        DxSz104x104 = 20,
        DxSz120x120 = 21,
        DxSz132x132 = 22,
        DxSz144x144 = 23,
        DxSz8x18 = 24,
        DxSz8x32 = 25,
        DxSz12x26 = 26,
        DxSz12x36 = 27,
        DxSz16x36 = 28,
        DxSz16x48 = 29
    }
}
