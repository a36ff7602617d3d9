/*
 * Small guard and math helpers, plus thin wrappers over file writing and moving.
 */
using App.Pdf.Strings;

namespace App.Pdf;

internal static class Helpers
{
    internal static T RequireNonNull<T>(T value, string paramName) where T : class => !(value is null) ? value : throw new ArgumentNullException(paramName);
    /// <summary>
    /// Null, empty and whitespace-only strings all fail; the exception message comes from the
    /// string table, and the parameter name is passed through.
    /// </summary>
    internal static string RequireNonBlank(string value, string paramName) => !string.IsNullOrWhiteSpace(value) ? value : throw new ArgumentException(StringTable.GetString194(), paramName);
    internal static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    internal static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    /// <summary>
    /// Clamps to the max bound first, so if min is greater than max the result is max.
    /// </summary>
    internal static double Clamp(double value, double min, double max) => Math.Min(max, Math.Max(min, value));
    internal static int Clamp(int value, int min, int max) => Math.Min(max, Math.Max(min, value));
    internal static float Clamp(float value, float min, float max) => Math.Min(max, Math.Max(min, value));
    internal static float SqrtSingle(float value) => (float)Math.Sqrt(value);
    internal static Task WriteBytesAsync(string path, byte[] bytes, CancellationToken cancellationToken) => File.WriteAllBytesAsync(path, bytes, cancellationToken);
    /// <summary>
    /// Replaces any existing file at the destination instead of throwing.
    /// </summary>
    internal static void MoveFileOverwrite(string source, string destination) => File.Move(source, destination, overwrite: true);
}
