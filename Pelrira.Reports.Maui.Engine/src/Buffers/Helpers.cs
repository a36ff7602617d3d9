/*
 * Static helpers for argument guards, finite-number checks and clamping, hashing and decoding
 * bytes, platform detection, text splitting and replacement, file replacement, cancellable awaits
 * and email parsing. The methods are independent of one another and share no state, so they can be
 * called in any order.
 */
using System.Globalization;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Buffers;

/// <summary>
/// Provides shared guard, math, platform, text, file and task helpers.
/// </summary>
internal static class Helpers
{
    public static void ThrowIfNull(object? value, string? paramName = null)
    {
        if (value == null)
        {
            throw new ArgumentNullException(paramName);
        }
    }

    public static void ThrowIfNullOrWhiteSpace(string? value, string? paramName = null)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", paramName);
        }
    }

    public static bool IsFinite(double value) =>
        !double.IsNaN(value) && !double.IsInfinity(value);

    public static bool IsFinite(float value) =>
        !float.IsNaN(value) && !float.IsInfinity(value);

    /// <summary>
    /// Max is applied before Min, so when min exceeds max the result is max: Clamp(5, 10, 3) gives
    /// Max(5,10)=10, then Min(10,3)=3.
    /// </summary>
    public static double Clamp(double value, double min, double max) =>
        Math.Min(Math.Max(value, min), max);

    public static int Clamp(int value, int min, int max) =>
        Math.Min(Math.Max(value, min), max);

    public static float SquareRoot(float value) =>
        (float)Math.Sqrt(value);

    public static string DecodeLatin1(byte[] bytes) =>
        Encoding.GetEncoding(28591).GetString(bytes);

    public static string Sha256Hex(byte[] bytes)
    {
        using SHA256 sha = SHA256.Create();
        // BitConverter yields uppercase pairs joined by dashes, so stripping them leaves 64
        // uppercase hex characters.
        return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", string.Empty);
    }

    public static bool IsWindows() =>
        RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

    public static bool IsLinux() =>
        RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

    public static bool IsMacOS() =>
        RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

    /// <summary>
    /// Splits into text elements, so a surrogate pair or base-plus-combining sequence stays one
    /// entry; null gives an empty list.
    /// </summary>
    public static IReadOnlyList<string> SplitTextElements(string? value)
    {
        List<string> elements = [];
        TextElementEnumerator enumerator = StringInfo.GetTextElementEnumerator(value ?? string.Empty);

        while (enumerator.MoveNext())
        {
            elements.Add(enumerator.GetTextElement());
        }

        return elements;
    }

    public static int FirstCodePoint(string? text) =>
        string.IsNullOrEmpty(text) ? 0 : char.ConvertToUtf32(text, 0);

    public static string ReplaceAll(string value, string oldValue, string newValue, StringComparison comparison)
    {
        if (comparison == StringComparison.Ordinal)
        {
            return value.Replace(oldValue, newValue);
        }

        // An empty search value would match at every position, so non-ordinal calls return the
        // input unchanged.
        if (string.IsNullOrEmpty(oldValue))
        {
            return value;
        }

        int start = 0;
        StringBuilder builder = new();

        // Example with OrdinalIgnoreCase, "aXbx", "x" → "-": matches at 1 and 3 produce "a-" then
        // "b-", and the final search from 4 fails, giving "a-b-".
        while (true)
        {
            int index = value.IndexOf(oldValue, start, comparison);

            if (index < 0)
            {
                builder.Append(value, start, value.Length - start);
                return builder.ToString();
            }

            builder.Append(value, start, index - start).Append(newValue);
            // Resuming after the match keeps inserted text from being searched again.
            start = index + oldValue.Length;
        }
    }

    public static void ReplaceFile(string sourcePath, string destinationPath)
    {
        // File.Replace needs an existing destination, so a missing one falls back to a plain move.
        if (File.Exists(destinationPath))
        {
            File.Replace(sourcePath, destinationPath, null);
            return;
        }

        File.Move(sourcePath, destinationPath);
    }

    public static async Task<T> WithCancellation<T>(Task<T> task, CancellationToken cancellationToken)
    {
        TaskCompletionSource<bool> cancelled = new();

        using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
        {
            Task completed = await Task.WhenAny(task, cancelled.Task).ConfigureAwait(false);

            // On cancellation this stops waiting, but the original task is not stopped and keeps
            // running.
            if (completed != task)
            {
                throw new OperationCanceledException(cancellationToken);
            }
        }

        // Awaiting the finished task rethrows its own exception rather than an AggregateException.
        return await task.ConfigureAwait(false);
    }

    public static bool TryParseEmail(string? value, out MailAddress? address)
    {
        try
        {
            address = new MailAddress(value!);
            return true;
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException)
        {
            address = null;
            return false;
        }
    }
}
