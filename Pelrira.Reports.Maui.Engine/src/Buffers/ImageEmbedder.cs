using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Buffers;

/// <summary>
/// Replaces file-based image references with embedded Base64 image data.
/// </summary>
internal static class ImageEmbedder
{
    /// <summary>
    /// Embeds the image referenced by the named path property of an object or document.
    /// </summary>
    /// <param name="target">The report object or report document.</param>
    /// <param name="propertyName">The name of the image path property.</param>
    /// <returns><see langword="true"/> when the image was embedded.</returns>
    internal static bool EmbedImage(object target, string propertyName)
    {
        if (target is ReportObject obj)
        {
            // Only the image-path property of Image objects can be embedded; any other property or
            // object kind is a no-op.
            if (propertyName != StringTable.ImagePathKey() || obj.Kind != ReportObjectKind.Image)
            {
                return false;
            }

            if (!TryReadBase64(obj.ImagePath, out var imageData))
            {
                return false;
            }

            // Once the data is embedded, every path field is cleared so the document does not keep
            // referring to the file.
            obj.ImageDataBase64 = imageData;
            obj.ImagePath = string.Empty;
            obj.SourceImagePath = null;
            obj.ResolvedImagePath = null;
            return true;
        }

        if (target is ReportDocument document && propertyName == StringTable.BackgroundImagePathKey())
        {
            if (!TryReadBase64(document.BackgroundImagePath, out var backgroundData))
            {
                return false;
            }

            document.BackgroundImageDataBase64 = backgroundData;
            document.BackgroundImagePath = string.Empty;
            document.SourceBackgroundImagePath = null;
            document.ResolvedBackgroundImagePath = null;
            return true;
        }

        return false;
    }

    private static bool TryReadBase64(string? path, out string base64)
    {
        base64 = string.Empty;
        // Only absolute paths are read, so a relative path does not depend on the process working
        // directory.
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathRooted(path))
        {
            return false;
        }

        try
        {
            if (!File.Exists(path))
            {
                return false;
            }

            var bytes = File.ReadAllBytes(path);
            // An empty file gives false, so a reference is never swapped for empty data.
            if (bytes.Length == 0)
            {
                return false;
            }

            base64 = Convert.ToBase64String(bytes);
            return true;
        }
        catch (Exception exception) when (exception is IOException
                                              or UnauthorizedAccessException
                                              or ArgumentException
                                              or NotSupportedException)
        {
            return false;
        }
    }
}
