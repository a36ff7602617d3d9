/*
 * Choice of code set for encoding: AUTO, or one of the fixed sets A, B and C.
 */
namespace Postal.BarCode
{

    public enum CodeSet128
    {
        AUTO,
        CODE_A,
        CODE_B,
        CODE_C
    }
}
