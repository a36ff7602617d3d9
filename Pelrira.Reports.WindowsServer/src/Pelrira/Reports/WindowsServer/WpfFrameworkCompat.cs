/*
 * Small guard, clamping and file helpers for the report server code, each wrapping a single
 * framework call or expression.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrira.Reports.WindowsServer;

static class WpfFrameworkCompat {
    internal static T NotNull<T>(T? value, string name) where T : class =>
        value ?? throw new ArgumentNullException(name);
    internal static string NotBlank(string? value, string name) =>
        string.IsNullOrWhiteSpace(value) ? throw new ArgumentException("Value must not be empty.", name) : value;
    internal static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    internal static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    /// <summary>
    /// When min exceeds max the result is max: Clamp(5, 10, 3) takes Max(10, 5) = 10, then Min(3,
    /// 10) = 3.
    /// </summary>
    internal static double Clamp(double value, double min, double max) => Math.Min(max, Math.Max(min, value));
    internal static int Clamp(int value, int min, int max) => Math.Min(max, Math.Max(min, value));
    internal static float Clamp(float value, float min, float max) => Math.Min(max, Math.Max(min, value));
    internal static float Sqrt(float value) => (float)Math.Sqrt(value);
    internal static Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken token) => File.WriteAllBytesAsync(path, bytes, token);
    /// <summary>
    /// The true argument lets the move replace an existing target instead of failing.
    /// </summary>
    internal static void MoveOverwrite(string source, string target) => File.Move(source, target, true);
}
