/*
 * Three status values, numbered 0 to 2: DxChannelValid first, then two other states.
 */
namespace Pelrira.BarCode.Skia
{
    internal enum DxChannelStatus
    {
        DxChannelValid,
        DxChannelUnsupportedChar,
        DxChannelCannotUnlatch
    }
}
