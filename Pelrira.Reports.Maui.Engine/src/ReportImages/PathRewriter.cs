/*
 * Converts image path references in report documents between absolute paths and paths relative to
 * a report's folder. On load, ResolveDocumentPaths turns accepted relative paths into absolute
 * ones and records the raw and resolved text on the document and on each image object. Later,
 * CloneWithRelativePaths and RebasePrintDataDocument work on clones and pass each path through
 * ResolveCore and ResolveReference, which use those recorded pairs to give the raw text back or to
 * recompute a path relative to a target folder. Print data values of two StringTable types are
 * rebased as well, but only when the referenced file exists. IsSafeRelativePath decides which
 * paths are rewritten at all, and MakeRelativePath builds every relative result.
 */
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using System.Linq;

namespace ReportImages;

internal static class PathRewriter
{
    /// <summary>
    /// Path.GetFullPath runs first, so a relative report path is taken from the current working
    /// directory before its folder is used.
    /// </summary>
    internal static void ResolveDocumentPathsFromFile(ReportDocument document, string reportPath)
    {
        ResolveDocumentPaths(document, Path.GetDirectoryName(Path.GetFullPath(reportPath)));
    }

    internal static void ResolveDocumentPaths(ReportDocument document, string sourceDirectory)
    {
        // Each path is rewritten in place, and the Source and Resolved fields record the pair that
        // ResolveReference later compares against.
        var backgroundImagePath = document.BackgroundImagePath;
        ResolveRelativePath(ref backgroundImagePath, out var rawBackgroundImagePath, sourceDirectory);
        document.BackgroundImagePath = backgroundImagePath;
        document.SourceBackgroundImagePath = rawBackgroundImagePath;
        // Resolved is set only when a rewrite took place; a null raw means the path was absolute,
        // empty or rejected, so it is left as it was.
        document.ResolvedBackgroundImagePath = rawBackgroundImagePath is null ? null : backgroundImagePath;

        foreach (var reportObject in document.Objects.Where(static item => item.Kind == ReportObjectKind.Image))
        {
            var imagePath = reportObject.ImagePath;
            ResolveRelativePath(ref imagePath, out var rawImagePath, sourceDirectory);
            reportObject.ImagePath = imagePath;
            reportObject.SourceImagePath = rawImagePath;
            reportObject.ResolvedImagePath = rawImagePath is null ? null : imagePath;
        }
    }

    /// <summary>
    /// The source keeps its absolute paths. With no source folder, only paths that still match
    /// their recorded value or that are already relative get changed. For example, "img/x.png"
    /// loaded from /r/a.rpt and saved to /r/b.rpt becomes "img/x.png" again, as long as
    /// MakeRelativePath accepts it.
    /// </summary>
    internal static ReportDocument CloneWithRelativePaths(ReportDocument source, string? targetPath)
    {
        var target = source.Clone();
        var targetDirectory = targetPath is null ? null : Path.GetDirectoryName(Path.GetFullPath(targetPath));

        ResolveCore(target, targetDirectory, sourceDirectory: null);
        return target;
    }

    internal static PrintDataDocument RebasePrintDataDocument(PrintDataDocument source, string? targetDirectory)
    {
        // Keyed by reference, so a definition shared by the document and several pages is cloned
        // and rewritten once and stays shared in the result. The lookup is a linear scan.
        var definitions = new List<KeyValuePair<ReportDocument, ReportDocument>>();
        ReportDocument? RewriteDocument(ReportDocument? document)
        {
            if (document is null)
            {
                return null;
            }

            foreach (var existing in definitions)
            {
                if (ReferenceEquals(existing.Key, document))
                {
                    return existing.Value;
                }
            }

            var cloned = document.Clone();
            ResolveCore(cloned, targetDirectory, source.SourceDirectory);
            definitions.Add(new(document, cloned));
            return cloned;
        }

        // SourceDirectory moves to the target folder when one is given, so the rewritten relative
        // values resolve from the new location.
        return new()
        {
            SourceDirectory = targetDirectory ?? source.SourceDirectory,
            Format = source.Format,
            ExtensionData = source.ExtensionData,
            SourceShape = source.SourceShape,
            Version = source.Version,
            LegacyXmlBase64 = source.LegacyXmlBase64,
            Definition = RewriteDocument(source.Definition),
            Pages = source.Pages.Select(page => new PrintDataPage
            {
                ExtensionData = page.ExtensionData,
                SourceShape = page.SourceShape,
                Index = page.Index,
                Definition = RewriteDocument(page.Definition),
                Values = page.Values.Select(value => RewriteValue(value)).ToList(),
                DynamicAttributes = page.DynamicAttributes,
                PrintAttributes = page.PrintAttributes
            }).ToList()
        };

        PrintDataValue RewriteValue(PrintDataValue value)
        {
            // Values of other types, or with an empty value, are returned as the same instance.
            if (!IsPathBearingAsset(value))
            {
                return value;
            }

            return new()
            {
                SourceShape = value.SourceShape,
                Name = value.Name,
                Type = value.Type,
                Index = value.Index,
                IndexX = value.IndexX,
                IndexY = value.IndexY,
                Drawing = value.Drawing,
                Value = ResolveExternalReference(value.Value, source.SourceDirectory, targetDirectory)
            };
        }
    }

    private static bool IsPathBearingAsset(PrintDataValue value)
        => (value.Type == App.Text.StringTable.Text6()
                || value.Type == App.Text.StringTable.Text7())
            && !string.IsNullOrEmpty(value.Value);

    /// <summary>
    /// Rewrites a print value only if it is an accepted relative path, the source folder is known
    /// and the combined file exists. In every other case the original string is returned.
    /// </summary>
    private static string ResolveExternalReference(string value, string? sourceDirectory, string? targetDirectory)
    {
        if (!IsSafeRelativePath(value) || string.IsNullOrEmpty(sourceDirectory))
        {
            return value;
        }

        string sourcePath;
        try
        {
            sourcePath = Path.GetFullPath(Path.Combine(sourceDirectory, value));
            if (!File.Exists(sourcePath))
            {
                return value;
            }
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return value;
        }

        string? resolved;
        if (targetDirectory is not null)
        {
            resolved = MakeRelativePath(sourcePath, targetDirectory);
            if (resolved is null)
            {
                return value;
            }
        }
        else
        {
            // With no target folder, the relative text is kept and only its separators are
            // normalized.
            resolved = value.Replace('\\', '/');
        }

        return resolved;
    }

    /// <summary>
    /// Path.GetFullPath here is not guarded, so a path that Combine or GetFullPath rejects throws
    /// to the caller.
    /// </summary>
    private static void ResolveRelativePath(ref string? path, out string? raw, string sourceDirectory)
    {
        raw = null;
        if (!IsSafeRelativePath(path))
        {
            return;
        }

        raw = path;
        path = Path.GetFullPath(Path.Combine(sourceDirectory, path));
    }

    /// <summary>
    /// Rewrites in place without touching the Source or Resolved fields. A null or empty folder
    /// leaves the document unchanged.
    /// </summary>
    internal static void ResolveRelativeImagePaths(ReportDocument document, string? sourceDirectory)
    {
        if (string.IsNullOrEmpty(sourceDirectory))
        {
            return;
        }

        document.BackgroundImagePath = ResolveExternalReference(document.BackgroundImagePath, sourceDirectory);
        foreach (var reportObject in document.Objects.Where(static item => item.Kind == ReportObjectKind.Image))
        {
            reportObject.ImagePath = ResolveExternalReference(reportObject.ImagePath, sourceDirectory);
        }
    }

    /// <summary>
    /// Unlike the three-argument overload, this does no existence check. On rejection or an
    /// exception it returns the same instance, and ResolveReference checks for that by reference.
    /// </summary>
    private static string ResolveExternalReference(string value, string sourceDirectory)
    {
        if (!IsSafeRelativePath(value))
        {
            return value;
        }

        try
        {
            return Path.GetFullPath(Path.Combine(sourceDirectory, value));
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return value;
        }
    }

    private static void ResolveCore(ReportDocument document, string? targetDirectory, string? sourceDirectory)
    {
        // Passes in the raw and resolved pair recorded at load, so unedited paths can be told
        // apart from edited ones.
        document.BackgroundImagePath = ResolveReference(
            document.BackgroundImagePath,
            document.SourceBackgroundImagePath,
            document.ResolvedBackgroundImagePath,
            sourceDirectory,
            targetDirectory);

        foreach (var reportObject in document.Objects.Where(static item => item.Kind == ReportObjectKind.Image))
        {
            reportObject.ImagePath = ResolveReference(
                reportObject.ImagePath,
                reportObject.SourceImagePath,
                reportObject.ResolvedImagePath,
                sourceDirectory,
                targetDirectory);
        }
    }

    private static string? ResolveReference(
        string? current,
        string? raw,
        string? resolved,
        string? sourceDirectory,
        string? targetDirectory)
    {
        // Null, empty or whitespace paths are passed through unchanged.
        if (string.IsNullOrWhiteSpace(current))
        {
            return current;
        }

        string? artifactPath;
        // The current path still equals the absolute value recorded at load (ignoring case), so
        // the raw text is authoritative. With no target the raw text comes back; otherwise the
        // absolute path is made relative to the target.
        if (!string.IsNullOrWhiteSpace(raw) && string.Equals(current, resolved, StringComparison.OrdinalIgnoreCase))
        {
            if (targetDirectory is null)
            {
                return raw.Replace('\\', '/');
            }

            artifactPath = current;
        }
        else if (IsSafeRelativePath(current) && !string.IsNullOrEmpty(sourceDirectory))
        {
            if (targetDirectory is null)
            {
                return current.Replace('\\', '/');
            }

            var absolutePath = ResolveExternalReference(current, sourceDirectory);
            // Getting the same instance back means the path could not be resolved, so it is kept
            // as it is.
            if (ReferenceEquals(absolutePath, current))
            {
                return current;
            }

            artifactPath = absolutePath;
        }
        else
        {
            // Absolute or rejected paths are kept as they are, and accepted relative paths only
            // get forward slashes.
            return IsSafeRelativePath(current)
                ? current.Replace('\\', '/')
                : current;
        }

        // If the target is on another scheme or host, or the result is rejected, the path is
        // returned unchanged.
        return MakeRelativePath(artifactPath, targetDirectory) ?? current;
    }

    internal static string? MakeRelativePath(string path, string root)
    {
        // The trailing separator makes MakeRelativeUri treat the root as a folder. Without it, the
        // last segment would be dropped as if it were a file name.
        var fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var rootUri = new Uri(fullRoot + Path.DirectorySeparatorChar);
        var pathUri = new Uri(Path.GetFullPath(path));

        // Paths on a different scheme or host, such as another UNC server, have no relative form.
        if (!string.Equals(rootUri.Scheme, pathUri.Scheme, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(rootUri.Host, pathUri.Host, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // MakeRelativeUri percent-escapes characters such as a space (%20), so the result is
        // unescaped before the checks.
        var relative = Uri.UnescapeDataString(rootUri.MakeRelativeUri(pathUri).ToString()).Replace('\\', '/');
        return !Path.IsPathRooted(relative) && !relative.Contains(App.Text.StringTable.Text10())
            ? relative
            : null;
    }

    /// <summary>
    /// Accepts only non-blank paths of at most 1024 characters that are not rooted, do not start
    /// with the Text8 string (ignoring case) and do not contain the Text9 string (ordinal). A null
    /// argument fails the first test.
    /// </summary>
    internal static bool IsSafeRelativePath(string path)
        => !string.IsNullOrWhiteSpace(path)
            && path.Length <= 1024
            && !Path.IsPathRooted(path)
            && !path.StartsWith(App.Text.StringTable.Text8(), StringComparison.OrdinalIgnoreCase)
            && path.IndexOf(App.Text.StringTable.Text9(), StringComparison.Ordinal) < 0;
}
