/*
 * Code set choice: AUTO is 0, then CODE_A, CODE_B and CODE_C as 1 to 3.
 */
namespace Pelrira.BarCode.Skia
{
    public enum CodeSet128
    {
        AUTO = 0,
        CODE_A,
        CODE_B,
        CODE_C
    }
}
