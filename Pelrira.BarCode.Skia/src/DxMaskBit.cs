/*
 * Single-bit masks within one byte: DxMaskBit1 is the high bit 0x80, and DxMaskBit8 is the low bit
 * 0x01.
 */
namespace Pelrira.BarCode.Skia
{
    internal enum DxMaskBit
    {
        DxMaskBit8 = 0x01,
        DxMaskBit7 = 0x02,
        DxMaskBit6 = 0x04,
        DxMaskBit5 = 0x08,
        DxMaskBit4 = 0x10,
        DxMaskBit3 = 0x20,
        DxMaskBit2 = 0x40,
        DxMaskBit1 = 0x80
    }
}
