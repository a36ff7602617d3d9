/*
 * Turns a report object's image data into a Skia image and draws it into a box on a canvas. Bytes
 * come from embedded base64, a URL, a local file or a base64 string in the path or text, are
 * validated and checked against a pixel limit, then decoded. The box comes from the size mode
 * (keep pixel size, uniform fit or stretch) and a position; negative box sizes become mirror
 * flips. Draw applies the flips and the reverse setting, then either draws directly or, when
 * upscaling, pads the image by one transparent pixel and may pre-rasterize it for PDF output.
 * Every public entry point decodes the image again and disposes it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Rendering;
using SkiaSharp;

namespace ReportImages;

internal static class ImageRenderer
{
    /// <summary>
    /// Used in the keep-size mode, where each image pixel becomes 0.75 units, so a 200-pixel-wide
    /// image is drawn 150 units wide.
    /// </summary>
    internal const double ClipPointsPerPixel = 0.75;

    /// <summary>
    /// Decodes the whole image only to test it. It is false when there are no bytes or the pixel
    /// limit is exceeded, and it can throw for invalid or undecodable data.
    /// </summary>
    public static bool HasDrawableImage(ReportObject obj)
    {
        using var image = GetImage(obj);
        return image is not null;
    }

    public static bool DrawImage(SKCanvas canvas, ReportObject obj, float left, float top, float width, float height)
        => DrawImageAt(canvas, obj, left, top, width, height, out _);

    /// <summary>
    /// Both sizes are 0 when no image is available, and the result is false for an image with a
    /// zero dimension.
    /// </summary>
    internal static bool TryGetImageSize(ReportObject obj, out int width, out int height)
    {
        using var image = GetImage(obj);
        width = image?.Width ?? 0;
        height = image?.Height ?? 0;
        return image is not null && width > 0 && height > 0;
    }

    /// <summary>
    /// Here the caller supplies the final rect and flips. True means an image exists, even when an
    /// empty clip or rect means nothing is drawn.
    /// </summary>
    internal static bool DrawImageInRect(SKCanvas canvas, ReportObject obj, SKRect rect, bool flipH, bool flipV, SKRect clip, float scale)
    {
        using var image = GetImage(obj);
        if (image is null)
        {
            return false;
        }

        if (clip.Width <= 0 || clip.Height <= 0 || rect.Width <= 0 || rect.Height <= 0)
        {
            return true;
        }

        Draw(canvas, obj, image, rect, flipH, flipV, clip, scale);
        return true;
    }

    /// <summary>
    /// Computes the rect from the size mode and position against the canvas's current matrix. That
    /// rect is returned so callers know where the image landed.
    /// </summary>
    public static bool DrawImageAt(
        SKCanvas canvas,
        ReportObject obj,
        float left,
        float top,
        float width,
        float height,
        out SKRect drawnRect)
    {
        using var image = GetImage(obj);
        if (image is null)
        {
            drawnRect = SKRect.Empty;
            return false;
        }

        var rect = ComputeImageBoundsFlipped(
            obj,
            image.Width,
            image.Height,
            left,
            top,
            width,
            height,
            canvas.TotalMatrix,
            out var flipH,
            out var flipV);

        Draw(canvas, obj, image, rect, flipH, flipV);
        drawnRect = rect;
        return true;
    }

    private static void Draw(
        SKCanvas canvas,
        ReportObject obj,
        SKImage image,
        SKRect rect,
        bool flipH,
        bool flipV,
        SKRect? clip = null,
        float scale = 1.0f)
    {
        // Clip and mirror transforms are pushed on a saved layer and undone in finally, even if
        // drawing throws.
        var state = canvas.Save();
        try
        {
            if (clip is { } imageClip)
            {
                canvas.ClipRect(imageClip);
            }

            // Mirroring about the rect centre keeps the image inside the same rect.
            if (flipH)
            {
                canvas.Scale(-1, 1, rect.MidX, rect.MidY);
            }

            if (flipV)
            {
                canvas.Scale(1, -1, rect.MidX, rect.MidY);
            }

            // Reverse mirrors stack on the flips from negative box sizes, so a negative width
            // combined with a horizontal reverse cancels out to an unmirrored image.
            var reverse = NormalizeImageReverse(obj.ImageReverse);
            if (reverse == StringTable.Text94() || reverse == StringTable.Text96())
            {
                canvas.Scale(-1, 1, rect.MidX, rect.MidY);
            }

            if (reverse == StringTable.Text95() || reverse == StringTable.Text96())
            {
                canvas.Scale(1, -1, rect.MidX, rect.MidY);
            }

            using var paint = new SKPaint { IsAntialias = true };
            var scaleX = rect.Width / image.Width;
            var scaleY = rect.Height / image.Height;
            // The caller's scale only counts for the clipped raster path, where it makes the
            // upscale test compare against output pixels.
            var drawnScale = !clip.HasValue || SkiaFieldRenderer.SvgOutput || SkiaFieldRenderer.PdfOutput
                ? 1 : scale;

            // Upscaling case. For example, a 10-pixel-wide image in a 40-unit rect gives scaleX 4,
            // which is above 1.
            if (scaleX / drawnScale > 1 || scaleY / drawnScale > 1)
            {
                // One extra transparent column and row are added. With drawRect shifted left and
                // up by half a scaled pixel and widened by one pixel's worth, linear filtering
                // places sample centres on pixel centres and fades the far edges into
                // transparency.
                using var cell = new SKBitmap(image.Width + 1, image.Height + 1, SKColorType.Rgba8888, SKAlphaType.Premul);
                cell.Erase(SKColors.Transparent);

                using (var scratch = new SKCanvas(cell))
                {
                    scratch.DrawImage(image, 0, 0);
                }

                using var cellImage = SKImage.FromBitmap(cell);
                // Without a caller clip, the shifted and enlarged drawRect would spill outside
                // rect, so it is clipped here.
                if (clip is null)
                {
                    canvas.ClipRect(rect);
                }

                var drawRect = SKRect.Create(
                    rect.Left - scaleX / 2,
                    rect.Top - scaleY / 2,
                    (image.Width + 1) * scaleX,
                    (image.Height + 1) * scaleY);

                var matrix = canvas.TotalMatrix;
                // Device size is the rect size times the length of the matrix's transformed axis
                // times the oversampling factor. For example, width 40 with ScaleX 1 and SkewY 0
                // gives ceil(333.33) = 334 pixels.
                const double devicePixelOversampling = 8.333333333333334;
                var deviceWidth = (long)Math.Ceiling(
                    rect.Width *
                    Math.Sqrt(matrix.ScaleX * matrix.ScaleX + matrix.SkewY * matrix.SkewY) * devicePixelOversampling);
                var deviceHeight = (long)Math.Ceiling(
                    rect.Height *
                    Math.Sqrt(matrix.SkewX * matrix.SkewX + matrix.ScaleY * matrix.ScaleY) * devicePixelOversampling);
                // PDF output only, and only if the raster stays within 40 million pixels.
                // Otherwise the padded image goes straight to the canvas.
                if (SkiaFieldRenderer.PdfOutput &&
                    deviceWidth > 0 &&
                    deviceHeight > 0 &&
                    deviceWidth * deviceHeight <= 40_000_000 &&
                    rect.Width > 0 &&
                    rect.Height > 0)
                {
                    var output = new SKImageInfo((int)deviceWidth, (int)deviceHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
                    using var surface = SKSurface.Create(output);
                    surface.Canvas.Clear(SKColors.Transparent);
                    // Maps rect onto the whole surface, so drawRect lands in the same relative
                    // place it would on the main canvas.
                    surface.Canvas.Scale(deviceWidth / rect.Width, deviceHeight / rect.Height);
                    surface.Canvas.Translate(-rect.Left, -rect.Top);
                    surface.Canvas.DrawImage(cellImage, drawRect, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
                    using var image2 = surface.Snapshot();
                    // The baked raster already holds the upscaled result, so it is drawn into rect
                    // without mipmaps.
                    canvas.DrawImage(image2, rect, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None), paint);
                }
                else
                {
                    canvas.DrawImage(cellImage, drawRect, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
                }
            }
            else
            {
                // Raster output with a caller clip shifts the image by half a scaled pixel while
                // keeping its size. SVG, PDF and unclipped draws use rect as is.
                if (clip.HasValue && !SkiaFieldRenderer.SvgOutput && !SkiaFieldRenderer.PdfOutput)
                {
                    canvas.DrawImage(
                        image,
                        SKRect.Create(rect.Left - scaleX / 2, rect.Top - scaleY / 2, rect.Width, rect.Height),
                        new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear),
                        paint);
                }
                else
                {
                    canvas.DrawImage(image, rect, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
                }
            }
        }
        finally
        {
            canvas.RestoreToCount(state);
        }
    }

    internal static SKRect ComputeImageBounds(
        ReportObject obj,
        int imageWidth,
        int imageHeight,
        float left,
        float top,
        float width,
        float height,
        SKMatrix matrix)
        => ComputeImageBoundsFlipped(obj, imageWidth, imageHeight, left, top, width, height, matrix, out _, out _);

    /// <summary>
    /// Negative width or height marks a mirrored box. For example, stretch mode with left 100 and
    /// width -50 gives a drawn width of -50, MakeRect yields 50 to 100, and flipH is true.
    /// </summary>
    internal static SKRect ComputeImageBoundsFlipped(
        ReportObject obj,
        int imageWidth,
        int imageHeight,
        float left,
        float top,
        float width,
        float height,
        SKMatrix matrix,
        out bool flipH,
        out bool flipV)
    {
        flipH = flipV = false;
        var keepImageSize =
            obj.ImageSizeMode.Equals(StringTable.Text78(), StringComparison.OrdinalIgnoreCase);
        // Outside keep-size mode, a negative box keeps its signs through sizing and positioning,
        // and the signs set the flips.
        if (!keepImageSize && (width < 0 || height < 0))
        {
            var (partialWidth, partialHeight) = GetDrawnSize(
                obj.ImageSizeMode, imageWidth, imageHeight, width, height, 1, 1);
            var (partialLeft, partialTop) = GetDrawnPosition(
                obj.ImagePosition, left, top, width, height, partialWidth, partialHeight);

            flipH = partialWidth < 0;
            flipV = partialHeight < 0;
            return MakeRect(partialLeft, partialTop, partialWidth, partialHeight);
        }

        // In every other case the box is normalized first, so sizing sees positive extents and
        // both flips stay false.
        var rectangle = MakeRect(left, top, width, height);
        var (drawnWidth, drawnHeight) = GetDrawnSize(
            obj.ImageSizeMode,
            imageWidth,
            imageHeight,
            rectangle.Width,
            rectangle.Height,
            1,
            1);

        // Keep-size with a negative box aligns against the raw signed box rather than the
        // normalized one.
        float drawnLeft, drawnTop;
        (drawnLeft, drawnTop) = keepImageSize && (width < 0 || height < 0)
            ? GetDrawnPosition(
                obj.ImagePosition,
                left,
                top,
                width,
                height,
                drawnWidth,
                drawnHeight)
            : GetDrawnPosition(
                obj.ImagePosition,
                rectangle,
                drawnWidth,
                drawnHeight);
        var normalized = new SKRect(
            drawnLeft,
            drawnTop,
            drawnLeft + drawnWidth,
            drawnTop + drawnHeight);
        // Keep-size must produce a finite, positive rect, otherwise it throws. A zero-pixel-wide
        // image, for example, gives width 0.
        if (keepImageSize &&
            (!Buffers.Helpers.IsFinite(normalized.Left) ||
             !Buffers.Helpers.IsFinite(normalized.Top) ||
             !Buffers.Helpers.IsFinite(normalized.Right) ||
             !Buffers.Helpers.IsFinite(normalized.Bottom) ||
             !Buffers.Helpers.IsFinite(normalized.Width) ||
             !Buffers.Helpers.IsFinite(normalized.Height) ||
             normalized.Width <= 0 ||
             normalized.Height <= 0))
        {
            throw new InvalidOperationException(StringTable.Text618());
        }

        return normalized;
    }

    /// <summary>
    /// Order matters: read bytes, validate (may throw), apply the pixel limit (returns null),
    /// prepare the encoding, then decode (failure throws). The caller owns and disposes the
    /// returned image.
    /// </summary>
    private static SKImage? GetImage(ReportObject obj)
    {
        var bytes = ReadImageBytes(obj);
        if (bytes is null) return null;

        ImageValidator.ThrowForInvalidImage(bytes, obj);
        if (ImagePixelLimit.Exceeds(bytes))
        {
            return null;
        }

        using var data = SKData.CreateCopy(ImageDataEncoder.Prepare(bytes, out _));
        return SKImage.FromEncodedData(data)
            ?? throw new ImageIOException(
                StringTable.Text476() + obj.Name + StringTable.Text619());
    }

    /// <summary>
    /// Sources are tried in order: ImageDataBase64, then ImagePath, or Text when ImagePath is
    /// blank. That value is treated as an HTTP URL, then a local path allowed by the policy, then
    /// base64. The optional callback receives byte counts and is passed through to base64 decoding
    /// as well.
    /// </summary>
    internal static byte[]? ReadImageBytes(ReportObject obj, Action<long>? originalSizeLimit = null)
    {
        byte[]? bytes = null;

        if (!string.IsNullOrWhiteSpace(obj.ImageDataBase64))
        {
            // Embedded data that is not valid base64 throws instead of falling back to the path or
            // text.
            bytes = DecodeBase64Bytes(obj.ImageDataBase64, originalSizeLimit)
                ?? throw new ImageIOException(
                    StringTable.Text476() + obj.Name + StringTable.Text620());
        }

        if (bytes is null)
        {
            var p = string.IsNullOrWhiteSpace(obj.ImagePath) ? obj.Text : obj.ImagePath;
            if (Pelrira.Reports.Maui.Engine.Data.ImageUrlFetcher.IsHttpUrl(p))
            {
                try
                {
                    bytes = Pelrira.Reports.Maui.Engine.Data.ImageUrlFetcher.FetchDesktop(p);
                }
                catch (Pelrira.Reports.Maui.Engine.Data.ImageUrlException)
                {
                    // A failed fetch means no image rather than an error. For URLs, the callback
                    // sees the size once, after the full download.
                    return null;
                }
                originalSizeLimit?.Invoke(bytes.Length);
                return bytes;
            }
            var path = Pelrira.Reports.Maui.Engine.Data.LocalImagePathPolicy
                .TryResolve(p, null, out var resolvedPath, out var escapesReportFolder) ? resolvedPath : null;
            if (path is not null)
            {
                if (originalSizeLimit is null)
                {
                    bytes = System.IO.File.ReadAllBytes(path);
                }
                else
                {
                    using var stream = System.IO.File.OpenRead(path);
                    // The callback first gets the file length, then the running total before each
                    // chunk is kept. A 200,000-byte file reports 200000, then 81920, 163840 and
                    // 200000.
                    originalSizeLimit(stream.Length);
                    using var memory = new System.IO.MemoryStream();
                    var buffer = new byte[81920];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        originalSizeLimit(memory.Length + read);
                        memory.Write(buffer, 0, read);
                    }

                    bytes = memory.ToArray();
                }
            }
            else if (!escapesReportFolder && !string.IsNullOrWhiteSpace(p))
            {
                bytes = DecodeBase64Bytes(p, originalSizeLimit);
            }
        }

        return bytes;
    }

    /// <summary>
    /// With a callback, the text is checked strictly before decoding: whitespace is ignored, at
    /// most two trailing '=' are allowed, and the length must be a multiple of 4. The callback gets
    /// the decoded size, so "QUI=" reports 4 / 4 * 3 - 1 = 2 bytes. An empty string reports 0 and
    /// decodes to an empty array.
    /// </summary>
    private static byte[]? DecodeBase64Bytes(string value, Action<long>? originalSizeLimit = null)
    {
        if (originalSizeLimit is not null)
        {
            long significant = 0;
            var padding = 0;
            foreach (var character in value)
            {
                if (char.IsWhiteSpace(character))
                {
                    continue;
                }

                significant++;
                if (character == '=') { if (++padding > 2) return null; continue; }
                bool valid = (character is >= 'A' and <= 'Z') ||
                    (character is >= 'a' and <= 'z') ||
                    (character is >= '0' and <= '9') ||
                    character is '+' or '/';
                if (padding > 0 || !valid)
                {
                    return null;
                }
            }
            if (significant % 4 != 0 || (significant == 0 && padding > 0)) return null;
            originalSizeLimit(significant / 4 * 3 - padding);
        }
        try
        {
            return Convert.FromBase64String(string.Concat(value.Where(character => !char.IsWhiteSpace(character))));
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// Keep-size mode gives pixels times 0.75 divided by the scales, which are 1 at every call
    /// here. The Text80 mode fits uniformly by the smaller ratio and keeps signs, so a 200×100
    /// image in 50×50 gets scale 0.25 and becomes 50×25. Any other mode fills the box.
    /// </summary>
    private static (float Width, float Height) GetDrawnSize(
        string mode,
        int imageWidth,
        int imageHeight,
        float width,
        float height,
        double scaleX,
        double scaleY)
    {
        if (mode.Equals(StringTable.Text78(), StringComparison.OrdinalIgnoreCase))
        {
            return ((float)(imageWidth * ClipPointsPerPixel / scaleX),
                    (float)(imageHeight * ClipPointsPerPixel / scaleY));
        }

        if (!mode.Equals(StringTable.Text80(), StringComparison.OrdinalIgnoreCase))
        {
            return (width, height);
        }

        var scale = Math.Min(Math.Abs(width) / imageWidth, Math.Abs(height) / imageHeight);
        return (imageWidth * scale * (width < 0 ? -1 : 1), imageHeight * scale * (height < 0 ? -1 : 1));
    }

    /// <summary>
    /// Aligns the drawn size inside a normalized rect: top-right, centre, bottom-left or
    /// bottom-right for the paired strings, and top-left otherwise.
    /// </summary>
    private static (float Left, float Top) GetDrawnPosition(
        string position,
        SKRect rect,
        float width,
        float height)
    {
        if (position == StringTable.Text83() || position == StringTable.Text87())
        {
            return (rect.Right - width, rect.Top);
        }

        if (position == StringTable.Text64() || position == StringTable.Text88())
        {
            return (rect.Left + (rect.Width - width) / 2, rect.Top + (rect.Height - height) / 2);
        }

        if (position == StringTable.Text84() || position == StringTable.Text89())
        {
            return (rect.Left, rect.Bottom - height);
        }

        if (position == StringTable.Text85() || position == StringTable.Text90())
        {
            return (rect.Right - width, rect.Bottom - height);
        }

        return (rect.Left, rect.Top);
    }

    /// <summary>
    /// Same alignments on a signed box. For example, left 100, width -50 and drawnWidth -50
    /// right-aligned give 100 - 50 + 50 = 100.
    /// </summary>
    private static (float Left, float Top) GetDrawnPosition(
        string position,
        float left,
        float top,
        float width,
        float height,
        float drawnWidth,
        float drawnHeight)
    {
        if (position == StringTable.Text83() || position == StringTable.Text87())
        {
            return (left + width - drawnWidth, top);
        }

        if (position == StringTable.Text64() || position == StringTable.Text88())
        {
            return (left + (width - drawnWidth) / 2, top + (height - drawnHeight) / 2);
        }

        if (position == StringTable.Text84() || position == StringTable.Text89())
        {
            return (left, top + height - drawnHeight);
        }

        if (position == StringTable.Text85() || position == StringTable.Text90())
        {
            return (left + width - drawnWidth, top + height - drawnHeight);
        }

        return (left, top);
    }

    /// <summary>
    /// Folds several spellings into three values that Draw acts on (Text94 horizontal, Text95
    /// vertical, Text96 both). Anything else becomes Text92, which Draw does not mirror.
    /// </summary>
    private static string NormalizeImageReverse(string? value)
    {
        if (value == StringTable.Text94() ||
            value == StringTable.Text97() ||
            value == StringTable.Text103() ||
            value == StringTable.Text100())
        {
            return StringTable.Text94();
        }

        if (value == StringTable.Text95() ||
            value == StringTable.Text98() ||
            value == StringTable.Text104() ||
            value == StringTable.Text101())
        {
            return StringTable.Text95();
        }

        if (value == StringTable.Text96() ||
            value == StringTable.Text102() ||
            value == StringTable.Text99() ||
            value == StringTable.Text467() ||
            value == StringTable.Text105() ||
            value == StringTable.Text106())
        {
            return StringTable.Text96();
        }

        return StringTable.Text92();
    }

    /// <summary>
    /// Orders each edge pair so negative extents still give a valid rect. For example, left 100
    /// with width -50 becomes 50 to 100.
    /// </summary>
    internal static SKRect MakeRect(float left, float top, float width, float height)
        => new(
            Math.Min(left, left + width),
            Math.Min(top, top + height),
            Math.Max(left, left + width),
            Math.Max(top, top + height));
}
