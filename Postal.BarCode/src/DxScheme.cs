/*
 * Encoding scheme choices: the two negative values leave the pick automatic (fast or best), and 0
 * to 6 name a fixed scheme.
 */
namespace Postal.BarCode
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
