/*
 * Rounds or nudges coordinate values by small fixed amounts.
 */
namespace App.Pdf;

internal static class UnitConversion
{
    internal const float Inset = 1e-4f;
    /// <summary>
    /// Snaps to multiples of 0.12: 1.0 gives 8.33 steps, rounds to 8, returns 0.96.
    /// </summary>
    internal static double RoundToDpiGrid(double value) => Math.Round((value * 600) / 72) * 72 / 600;
    internal static float AddInset(float value) => value + Inset;
    internal static float ShrinkByEpsilon(float value) => value - 0.0002f;
}
