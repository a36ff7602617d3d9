/*
 * Runs once when the module loads. Only on Linux, and only when the environment variable holds the
 * expected value, it installs a DLL import resolver on the SkiaSharp assembly that loads
 * Fontconfig from a per-runtime-identifier folder under the application base directory. Any failed
 * check writes one prefixed line to standard error and keeps default resolution.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace ReportImages;

/// <summary>
/// On Linux, when opted in through an environment variable, points SkiaSharp's
/// Fontconfig imports at a bundled native library.
/// </summary>
internal static class FontconfigSetup
{
    internal const string EnvironmentVariable = "PELRIRA_REPORTS_LINUX_FONTCONFIG";
    private const string FontconfigFolder = "skiasharp-fontconfig";

    [ModuleInitializer]
    internal static void Initialize()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ||
            global::System.Environment.GetEnvironmentVariable(EnvironmentVariable) != "linux-fontconfig")
        {
            return;
        }

        var path = global::System.IO.Path.Combine(
            AppContext.BaseDirectory, FontconfigFolder,
            RuntimeInformation.RuntimeIdentifier, "native", "libfontconfig.so");
        if (!global::System.IO.File.Exists(path))
        {
            Report($"prepared native fontconfig package is missing at '{path}'");
            return;
        }

        const string libraryName = "libfontconfig.so.1";
        // If the bare SONAME cannot load through the normal search, the method stops before a
        // resolver is installed.
        if (!NativeLibrary.TryLoad(libraryName, out _))
        {
            Report("fontconfig proof host cannot load its bare SONAME; platform Fontconfig remains for branch proof");
            return;
        }

        try
        {
            // An assembly accepts only one resolver, so a second call throws. Names other than the
            // SONAME return IntPtr.Zero and fall back to default resolution.
            NativeLibrary.SetDllImportResolver(
                typeof(SKObject).Assembly,
                (name, _, _) => name == libraryName ? NativeLibrary.Load(path) : IntPtr.Zero);
        }
        catch (InvalidOperationException)
        {
            Report("resolver for bare Fontconfig SONAME was already installed");
        }
    }

    private static void Report(string message)
        => global::System.Console.Error.WriteLine(EnvironmentVariable + ": " + message);
}
