/*
 * Stateless argument guards, finiteness checks, clamping and file-writing helpers; each method
 * stands alone, so no call order matters.
 */
namespace Helpers;

using global::App.Resources;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal static class CoreHelpers
{
    /// <summary>
    /// Returns the same reference when it is non-null, so callers can guard inline; null throws
    /// ArgumentNullException naming paramName.
    /// </summary>
    internal static T RequireNotNull<T>(T value, string paramName) where T : class
    {
        T? result = value;
        if (result is null)
        {
            throw new ArgumentNullException(paramName);
        }

        return result;
    }

    /// <summary>
    /// Empty or whitespace-only text throws ArgumentException with a resource message; any other
    /// string is returned unchanged.
    /// </summary>
    internal static string RequireNonBlank(string value, string paramName)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        throw new ArgumentException(ResourceStrings.Text305(), paramName);
    }

    internal static bool IsFinite(double value)
    {
        return !double.IsNaN(value) && !double.IsInfinity(value);
    }

    internal static bool IsFinite(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    /// <summary>
    /// Max runs before Min, so Clamp(15, 0, 10) gives 10, and an inverted range such as Clamp(5,
    /// 10, 0) yields max, 0.
    /// </summary>
    internal static double Clamp(double value, double min, double max)
    {
        return Math.Min(max, Math.Max(min, value));
    }

    internal static int Clamp(int value, int min, int max)
    {
        return Math.Min(max, Math.Max(min, value));
    }

    internal static float Clamp(float value, float min, float max)
    {
        return Math.Min(max, Math.Max(min, value));
    }

    internal static float Sqrt(float value)
    {
        return (float)Math.Sqrt(value);
    }

    /// <summary>
    /// Cancellation is checked only before the synchronous write, and the returned task is already
    /// complete.
    /// </summary>
    internal static Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        File.WriteAllBytes(path, bytes);
        return Task.CompletedTask;
    }

    /// <summary>
    /// An existing destination is overwritten by File.Replace with no backup; otherwise the source
    /// is moved there.
    /// </summary>
    internal static void ReplaceFile(string sourcePath, string destinationPath)
    {
        if (File.Exists(destinationPath))
        {
            File.Replace(sourcePath, destinationPath, null);
        }
        else
        {
            File.Move(sourcePath, destinationPath);
        }
    }
}
