/*
 * Maps the running operating system to a FontPlatform. For each platform it supplies fallback
 * family names and the directories that FontCatalog scans. Current never yields Android, so the
 * Android lists are reached only when that value is passed in explicitly.
 */
#nullable enable

using Buffers;

namespace Pelrira.Reports.Maui.Engine.Fonts;

public static class FontPlatformPolicy
{
    public static FontPlatform Current =>
        Helpers.IsWindows() ? FontPlatform.Windows :
        Helpers.IsMacOS() ? FontPlatform.Apple :
        Helpers.IsLinux() ? FontPlatform.Linux :
        FontPlatform.Unknown;

    /// <summary>The first fallback family of the current platform.</summary>
    public static string FallbackFamilyName => GetFallbackFamilies(Current)[0];

    /// <summary>
    /// Every list has at least two names, so index 0 in FallbackFamilyName always exists.
    /// Unrecognized platforms get the default list.
    /// </summary>
    public static IReadOnlyList<string> GetFallbackFamilies(FontPlatform platform) => platform switch
    {
        FontPlatform.Windows => ["Segoe UI", "Tahoma", "Arial", "Calibri", "Ari" + "al"],
        FontPlatform.Android => ["DejaVu Sans", "Liberation Sans", "Noto Sans", "Roboto"],
        FontPlatform.Apple => ["Helvetica", "Helvetica Neue", "SF Pro Text", "Ari" + "al"],
        FontPlatform.Linux => ["DejaVu Sans", "Noto Sans", "Liberation Sans", "Ubuntu"],
        _ => ["Ari" + "al", "Liberation Sans"]
    };

    public static IReadOnlyList<string> GetSearchDirectories(FontPlatform platform)
    {
        var locations = platform switch
        {
            FontPlatform.Windows => new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts) },
            FontPlatform.Android => new[] { "/system/fonts", "/product/fonts", "/system_ext/fonts" },
            FontPlatform.Apple => new[] { "/System/Library/Fonts", "/Library/Fonts" },
            FontPlatform.Linux => new[] { "/usr/share/fonts", "/usr/local/share/fonts" },
            _ => Array.Empty<string>()
        };
        // Removing blank entries covers GetFolderPath returning an empty string when no fonts
        // folder is found. Duplicate paths are collapsed case-insensitively.
        return locations.Where(path => !string.IsNullOrWhiteSpace(path)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }
}

public sealed record FontResolutionWarning(string RequestedFamily, string ResolvedFamily, string Reason);
