/*
 * Builds a catalog of installed fonts. It walks font directories, loads each .ttf, .ttc or .otf
 * file with SkiaSharp and keeps one file per family name. DiscoverSystemFonts asks
 * FontPlatformPolicy for the current platform's directories and hands them to Discover. A
 * directory or file that fails to read does not stop the scan; the failure is recorded as text in
 * the result's diagnostics, next to the fonts found.
 */
#nullable enable

namespace Pelrira.Reports.Maui.Engine.Fonts;

public sealed record DiscoveredFont(string FamilyName, string FilePath);

public sealed record FontCatalogResult(
    IReadOnlyList<DiscoveredFont> Fonts,
    IReadOnlyList<string> Diagnostics);

public static class FontCatalog
{
    static readonly HashSet<string> Extensions =
        new(StringComparer.OrdinalIgnoreCase) { ".ttf", ".ttc", ".otf" };

    public static FontCatalogResult DiscoverSystemFonts() =>
        Discover(FontPlatformPolicy.GetSearchDirectories(FontPlatformPolicy.Current));

    public static FontCatalogResult Discover(IEnumerable<string> directories)
    {
        ArgumentNullException.ThrowIfNull(directories);
        var diagnostics = new List<string>();
        var files = new List<string>();

        // Missing directories are dropped, and directories that differ only in case are searched
        // once. Each search also covers all subdirectories.
        foreach (var directory in directories.Where(System.IO.Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            try
            {
                files.AddRange(System.IO.Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories)
                    .Where(path => Extensions.Contains(System.IO.Path.GetExtension(path))));
            }
            catch (Exception inspectionFailure) when (inspectionFailure is IOException or UnauthorizedAccessException)
            {
                diagnostics.Add("Font catalog search failed for '" + directory + "': " + inspectionFailure.Message);
            }
        }

        var byFamily = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Sorting the paths first makes the choice repeatable. When two files report the same
        // family, the file whose path sorts first case-insensitively is kept, e.g. /a/x.ttf wins
        // over /b/y.ttf.
        foreach (var file in files.OrderBy(path => path, StringComparer.OrdinalIgnoreCase))
        {
            try
            {
                using var typeface = SkiaSharp.SKTypeface.FromFile(file);
                if (typeface is null || string.IsNullOrWhiteSpace(typeface.FamilyName))
                {
                    diagnostics.Add("Font discovery found no family name in '" + file + "'.");
                    continue;
                }
                if (!byFamily.ContainsKey(typeface.FamilyName)) byFamily.Add(typeface.FamilyName, file);
            }
            catch (Exception metadataFailure) when (metadataFailure is IOException or UnauthorizedAccessException or ArgumentException)
            {
                diagnostics.Add("Font discovery skipped '" + file + "': " + metadataFailure.Message);
            }
        }

        // Family names are compared case-insensitively both for deduplication and for this output
        // order.
        var fonts = byFamily
            .OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
            .Select(pair => new DiscoveredFont(pair.Key, pair.Value))
            .ToArray();
        return new FontCatalogResult(fonts, diagnostics);
    }
}
