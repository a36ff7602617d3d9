/*
 * Checks report images by decoding their bytes with SkiaSharp and turning each failure into a
 * reason string. ResolveImageError picks the source for an image, in the order embedded base64,
 * then HTTP URL, then local path, and passes the bytes to ProbeImage. Two of the reason strings
 * ProbeImage returns also satisfy IsPlaceholderImage, and callers throw an ImageIOException when
 * they see one. Every other reason is either thrown or yielded as a warning by the document-level
 * walkers. The class keeps no state between calls.
 */
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Rendering;

namespace ReportImages;

internal static class ImageValidator
{
    internal static bool IsPlaceholderImage(string? value)
    {
        return value != null && (value.StartsWith("data:", StringComparison.Ordinal) || value.StartsWith("http://", StringComparison.Ordinal) || value == "@/PELRIRABarcode/dibImageNotAvailable.jpg" || value == "@/PELRIRAReports/ImageHandler.ashx?imageID=666");
    }

    /// <summary>
    /// Only the skipped flag from ImageDataEncoder.A is used here and the returned array is
    /// discarded. The warning is logged before probing, so an oversized image can log and then
    /// throw.
    /// </summary>
    public static void ThrowForInvalidImage(byte[] image, ReportObject reportObject)
    {
        ImageDataEncoder.A(image, out bool skipped);
        if (skipped) System.Diagnostics.Trace.TraceWarning("Pelrira Reports: image field {" + reportObject.Name + "}: This image contains more than 40,152,960 pixels and was skipped.");

        if (!IsPlaceholderImage(ProbeImage(image))) return;
        // ShortImageName can return an empty string, for example for a data: path, so the message
        // may show empty quotes.
        string placeholder = string.IsNullOrWhiteSpace(reportObject.ImagePath)
            ? "the desktop placeholder could not be decoded"
            : ShortImageName(reportObject.ImagePath);
        throw new ImageIOException(
            $"Pelrira Reports: image '{reportObject.Name}' is unavailable and its desktop placeholder '{placeholder}' is missing or invalid.");
    }

    /// <summary>
    /// Empty input and any recognised signature count as decodable without calling the codec. A
    /// truncated PNG therefore returns false even though ProbeImage would reject it.
    /// </summary>
    public static bool IsUndecodable(byte[] image)
    {
        if (image.Length == 0) return false;
        if (HasRasterSignature(image)) return false;
        if (HasTiffOrMetafileSignature(image)) return false;
        using SkiaSharp.SKData data = SkiaSharp.SKData.CreateCopy(image);
        using SkiaSharp.SKCodec? codec = SkiaSharp.SKCodec.Create(data);
        return codec == null;
    }

    /// <summary>
    /// Stops at the first failing visible image, so later problems are not reported. With
    /// embeddedOnly set, only objects that carry base64 data are checked. The same message is used
    /// for the InvalidDataException and for its inner ImageIOException.
    /// </summary>
    internal static void ThrowForInvalidImages(ReportDocument document, string? sourcePath, bool embeddedOnly = false)
    {
        foreach (var x in document.Objects)
        {
            if (x.Kind != ReportObjectKind.Image || !x.Visible) continue;
            if (embeddedOnly && string.IsNullOrWhiteSpace(x.ImageDataBase64)) continue;
            if (!IsPlaceholderImage(ResolveImageError(x.ImageDataBase64, x.ImagePath))) continue;

            string r = string.IsNullOrWhiteSpace(x.ImagePath)
                ? "the desktop placeholder could not be decoded"
                : ShortImageName(x.ImagePath);
            string source = sourcePath == null
                ? "the render source"
                : "Font Smoothing data source '" + Path.GetFileName(sourcePath) + "'";
            string message = $"{source}: image '{x.Name}' is unavailable and its desktop placeholder '{r}' is missing or invalid.";
            throw new InvalidDataException(message, new ImageIOException(message));
        }
    }

    /// <summary>
    /// This is a lazy iterator, so nothing runs until it is enumerated. A placeholder failure
    /// throws partway through, after earlier warnings have already been yielded. An object can
    /// yield both an oversize warning and a failure message. The background image is checked last,
    /// with no visibility check and no throw.
    /// </summary>
    internal static IEnumerable<string> EnumerateImageIssues(ReportDocument document)
    {
        foreach (ReportObject x in document.Objects)
        {
            if (x.Kind != ReportObjectKind.Image || !x.Visible) continue;
            string? failure = ResolveImageError(x.ImageDataBase64, x.ImagePath);
            if (IsPlaceholderImage(failure))
            {
                string placeholder = string.IsNullOrWhiteSpace(x.ImagePath)
                    ? "the desktop placeholder could not be decoded"
                    : ShortImageName(x.ImagePath);
                throw new ImageIOException(
                    $"Pelrira Reports: image '{x.Name}' is unavailable and its desktop placeholder '{placeholder}' is missing or invalid.");
            }
            if (IsOversized(x.ImageDataBase64, x.ImagePath))
                yield return "Pelrira Reports: image field {" + x.Name + "}: This image contains more than 40,152,960 pixels and was skipped.";
            if (failure != null) yield return BuildImageMessage(x.Name, failure, x.ImagePath);
        }
        string? background = ResolveImageError(document.BackgroundImageDataBase64, document.BackgroundImagePath);
        if (IsOversized(document.BackgroundImageDataBase64, document.BackgroundImagePath))
            yield return "Pelrira Reports: page background image contains more than 40,152,960 pixels and was skipped.";
        if (background != null) yield return BuildImageMessage("background image", background, document.BackgroundImagePath);
    }

    /// <summary>
    /// The src suffix is added only when the reason is the dib sentinel. For example, that reason
    /// with source "C:\img\a.png" gives " (src=a.png)."
    /// </summary>
    internal static string BuildImageMessage(string field, string reason, string? source = null)
    {
        string location = reason == "@/PELRIRABarcode/dibImageNotAvailable.jpg" ? ShortImageName(source) : "";
        return $"Pelrira Reports: image field {{{field}}} could not be used: {reason}" +
            (location.Length == 0 ? "" : " (src=" + location + ")") + ".";
    }

    /// <summary>
    /// Worked example: "C:\imgs\.\logo.png#f" becomes "C:/imgs/./logo.png", the fragment is
    /// dropped, then the "/." segment is removed to give "C:/imgs/logo.png", and the last segment
    /// "logo.png" is kept. Names containing ':' or '@', and ".well-known", give an empty string.
    /// </summary>
    private static string ShortImageName(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) ||
            path.Trim().StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            return "";
        string normalized = System.Text.RegularExpressions.Regex.Replace(
                System.Text.RegularExpressions.Regex.Replace(path.Trim().Replace('\\', '/'), "#.*$", ""), @"/\.(?=/|$)", "");
        string value = normalized[(normalized.LastIndexOf('/') + 1)..];
        value = new(value.Where(c => !char.IsControl(c)).ToArray());
        if (value.IndexOf(':') >= 0 || value.IndexOf('@') >= 0 || value == ".well-known") return "";
        return value[..Math.Min(80, value.Length)];
    }

    /// <summary>
    /// Returns null when there is no source or the image probes cleanly. Embedded data takes
    /// precedence over the path. The characters '-' and '_' are removed, not translated, before
    /// base64 decoding.
    /// </summary>
    internal static string? ResolveImageError(string? imageData, string? imagePath)
    {
        if (!string.IsNullOrWhiteSpace(imageData))
        {
            byte[] data;
            try { data = Convert.FromBase64String(imageData.Replace("-", "").Replace("_", "")); }
            catch (FormatException) { return "the base64 image data is malformed"; }
            return ProbeImage(data);
        }
        if (string.IsNullOrWhiteSpace(imagePath)) return null;
        if (ImageUrlFetcher.IsHttpUrl(imagePath))
        {
            try { return ProbeImage(ImageUrlFetcher.FetchDesktop(imagePath)); }
            catch (ImageUrlException x) { return x.Message; }
        }
        if (!LocalImagePathPolicy.TryResolve(imagePath, null, out string full, out bool exists))
            return exists ? "the serialized local image path escapes the configured image root" : "the local image was not found";
        try { return ProbeImage(File.ReadAllBytes(full)); }
        catch (Exception x) when (x is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        { return "the local image file could not be read"; }
    }

    /// <summary>
    /// A temporary ReportObject lets ImageRenderer load the bytes the same way rendering does. Read
    /// failures of the listed kinds return false, so they are reported only through
    /// ResolveImageError; other exception types propagate.
    /// </summary>
    private static bool IsOversized(string? imageData, string? imagePath)
    {
        try
        {
            byte[]? image = ImageRenderer.ReadImageBytes(new ReportObject { ImageDataBase64 = imageData ?? "", ImagePath = imagePath ?? "" }, null);
            if (image == null) return false;
            ImageDataEncoder.A(image, out bool skipped);
            return skipped;
        }
        catch (Exception x) when (x is FormatException or IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return false;
        }
    }

    private static string? ProbeImage(byte[] image)
    {
        // The array returned by A replaces the input for every later check.
        image = ImageDataEncoder.A(image, out bool skipped);
        if (image.Length == 0) return "@/PELRIRAReports/ImageHandler.ashx?imageID=666";
        using SkiaSharp.SKData data = SkiaSharp.SKData.CreateCopy(image);
        using SkiaSharp.SKCodec? codec = SkiaSharp.SKCodec.Create(data);
        // If no codec can be created, TIFF and metafile data is accepted undecoded (null). A
        // recognised raster header that will not decode gets the dib sentinel, and anything else
        // is "unsupported image format".
        if (codec == null)
            return HasTiffOrMetafileSignature(image) ? null
                : HasRasterSignature(image) ? "@/PELRIRABarcode/dibImageNotAvailable.jpg" : "unsupported image format";
        SkiaSharp.SKImageInfo info = codec.Info;
        if (info.Width <= 0 || info.Height <= 0) return "@/PELRIRABarcode/dibImageNotAvailable.jpg";
        // The cast to long keeps the product from overflowing int: 50000 x 50000 is 2,500,000,000,
        // which is above int.MaxValue.
        if ((long)info.Width * info.Height > 40000000L)
            return ImagePixelLimit.Reason(info.Width, info.Height);

        using SkiaSharp.SKBitmap raster = new(new SkiaSharp.SKImageInfo(info.Width, info.Height,
            SkiaSharp.SKColorType.Rgba8888, SkiaSharp.SKAlphaType.Premul));
        // A full decode into an RGBA8888 premultiplied bitmap catches corrupt data that header
        // parsing alone would miss.
        return codec.GetPixels(raster.Info, raster.GetPixels()) == SkiaSharp.SKCodecResult.Success ? null : "@/PELRIRABarcode/dibImageNotAvailable.jpg";
    }

    /// <summary>
    /// Matches the PNG 8-byte signature, JPEG FF D8 FF, "GIF8" (which requires 6 bytes but tests
    /// 4), BMP "BM", and WebP "RIFF" then "WEBP" at bytes 8 to 11, skipping the size field.
    /// </summary>
    private static bool HasRasterSignature(byte[] aa)
    {
        return (aa.Length >= 8 && aa[0] == 0x89 && aa[1] == (byte)'P' && aa[2] == (byte)'N' && aa[3] == (byte)'G' && aa[4] == 0x0D && aa[5] == 0x0A && aa[6] == 0x1A && aa[7] == 0x0A) ||
            (aa.Length >= 3 && aa[0] == 0xFF && aa[1] == 0xD8 && aa[2] == 0xFF) ||
            (aa.Length >= 6 && aa[0] == (byte)'G' && aa[1] == (byte)'I' && aa[2] == (byte)'F' && aa[3] == (byte)'8') ||
            (aa.Length >= 2 && aa[0] == (byte)'B' && aa[1] == (byte)'M') ||
            (aa.Length >= 12 && aa[0] == (byte)'R' && aa[1] == (byte)'I' && aa[2] == (byte)'F' &&
                aa[3] == (byte)'F' && aa[8] == (byte)'W' && aa[9] == (byte)'E' && aa[10] == (byte)'B' && aa[11] == (byte)'P');
    }

    /// <summary>
    /// Matches TIFF little-endian "II" 42 0 and big-endian "MM" 0 42, EMF (record type 1 with "
    /// EMF" at offset 40), and placeable WMF D7 CD C6 9A.
    /// </summary>
    private static bool HasTiffOrMetafileSignature(byte[] aa)
    {
        return (aa.Length >= 4 &&
            ((aa[0] == (byte)'I' && aa[1] == (byte)'I' && aa[2] == 42 && aa[3] == 0) ||
            (aa[0] == (byte)'M' && aa[1] == (byte)'M' && aa[2] == 0 && aa[3] == 42)) ||
            (aa.Length >= 44 && aa[0] == 1 && aa[1] == 0 && aa[2] == 0 && aa[3] == 0 &&
                aa[40] == 32 && aa[41] == (byte)'E' && aa[42] == (byte)'M' && aa[43] == (byte)'F') ||
            (aa.Length >= 4 && aa[0] == 0xD7 && aa[1] == 0xCD && aa[2] == 0xC6 && aa[3] == 0x9A));
    }
}
