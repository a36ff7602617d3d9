/*
 * Encoding schemes: two negative automatic modes, then seven fixed schemes numbered 0 to 6.
 */
namespace Pelrira.BarCode.Skia
{
    public enum DxScheme
    {
        DxSchemeAutoFast = -2,
        DxSchemeAutoBest = -1,
        DxSchemeAscii = 0,
        DxSchemeC40 = 1,
        DxSchemeText = 2,
        DxSchemeX12 = 3,
        DxSchemeEdifact = 4,
        DxSchemeBase256 = 5,
        DxSchemeAsciiGS1 = 6
    }
}
