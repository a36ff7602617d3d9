/*
 * Builds an ImagePlacement in page pixels for a report object at a given dpi. The first overload
 * reads the image's pixel size through ImageRenderer and returns a placement without an image if
 * the size cannot be read. The second overload converts the object rectangle, then sizes the image
 * according to ImageSizeMode and aligns it within the frame according to ImagePosition. It also
 * turns ImageReverse into flip flags and copies the fill, stroke, dash and rotation.
 */
using System;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages;

/// <summary>
/// Построение <see cref="ImagePlacement"/> по объекту отчёта: размер и выравнивание
/// изображения в рамке, зеркало, фон, штрих и поворот.
/// </summary>
internal static class ImagePlacementFactory {
    /// <summary>Кадр объекта; без распознанного изображения — кадр без изображения.</summary>
    public static ImagePlacement Create(ReportObject obj, double dpi) {
        if (!ImageRenderer.TryGetImageSize(obj, out var pixelWidth, out var pixelHeight))
            return new ImagePlacement { Dpi = dpi, HasImage = false };
        return Create(obj, pixelWidth, pixelHeight, dpi);
    }
    /// <summary>Кадр объекта по уже известному размеру изображения в пикселях.</summary>
    public static ImagePlacement Create(ReportObject obj, int pixelWidth, int pixelHeight, double dpi) {
        var x = GeometryHelper.ToPixels(obj.X, dpi);
        var y = GeometryHelper.ToPixels(obj.Y, dpi);
        var w = GeometryHelper.ToPixels(obj.Width, dpi);
        var h = GeometryHelper.ToPixels(obj.Height, dpi);
        float imageWidth;
        float imageHeight;
        if (obj.ImageSizeMode.Equals(StringTable.Text78(), StringComparison.OrdinalIgnoreCase)) {
            // This mode treats the image as 96 pixels per inch: 25.4 / 96 per pixel, so 96 px
            // becomes 25.4 before conversion.
            imageWidth = GeometryHelper.ToPixels(pixelWidth * 25.4f / 96f, dpi);
            imageHeight = GeometryHelper.ToPixels(pixelHeight * 25.4f / 96f, dpi);
        } else if (obj.ImageSizeMode.Equals(StringTable.Text79(), StringComparison.OrdinalIgnoreCase)) {
            // This mode stretches the image to the frame on both axes.
            imageWidth = w;
            imageHeight = h;
        } else { // вписать с сохранением пропорций
            // The two aspect ratios are compared by cross-multiplying, which avoids dividing by
            // the element size.
            // Compared unsigned; each side keeps the sign of its own frame side.
            var scaledHeight = Math.Abs((float)w * pixelHeight);
            var scaledWidth = Math.Abs((float)h * pixelWidth);
            // Example: a 200 x 100 frame with a 400 x 100 image gives 20000 < 40000, so the width
            // fills and the height is 20000 / 400 = 50.
            if (scaledHeight < scaledWidth) {
                imageHeight = (h < 0 ? -scaledHeight : scaledHeight) / pixelWidth;
                imageWidth = w;
            } else {
                imageHeight = h;
                imageWidth = (w < 0 ? -scaledWidth : scaledWidth) / pixelHeight;
            }
        }
        // The default alignment is top-left; each branch below moves the image to the right,
        // centre or bottom within the frame.
        float imageX = x;
        float imageY = y;
        var position = obj.ImagePosition;
        if (position == StringTable.Text83() || position == StringTable.Text87()) {
            imageX = imageX + w - imageWidth;
        } else if (position == StringTable.Text64() || position == StringTable.Text88()) {
            imageX += (w - imageWidth) / 2f;
            imageY += (h - imageHeight) / 2f;
        } else if (position == StringTable.Text84() || position == StringTable.Text89()) {
            imageY = imageY + h - imageHeight;
        } else if (position == StringTable.Text85() || position == StringTable.Text90()) {
            imageX = imageX + w - imageWidth;
            imageY = imageY + h - imageHeight;
        }
        var reverse = obj.ImageReverse;
        // Six values set both flips, four more set only X and four only Y, and any other value
        // leaves the image unmirrored.
        var both = reverse == StringTable.Text105() || reverse == StringTable.Text106() || reverse == StringTable.Text99()
            || reverse == StringTable.Text467() || reverse == StringTable.Text102() || reverse == StringTable.Text96();
        var flipX = both || reverse == StringTable.Text97() || reverse == StringTable.Text103() || reverse == StringTable.Text100() || reverse == StringTable.Text94();
        var flipY = both || reverse == StringTable.Text98() || reverse == StringTable.Text104() || reverse == StringTable.Text101() || reverse == StringTable.Text95();
        // Background requires both an enabled fill and a parsed colour with non-zero alpha. Pen is
        // zero when StrokeWidth is not positive. Pivot is the point (x, y + h) of the object
        // rectangle.
        var geom = new ImagePlacement {
            Dpi = dpi,
            HasImage = true,
            ImageWidth = pixelWidth,
            ImageHeight = pixelHeight,
            FrameLeft = Math.Min(x, x + w), FrameTop = Math.Min(y, y + h), FrameRight = Math.Max(x, x + w), FrameBottom = Math.Max(y, y + h),
            X = imageX, Y = imageY, Width = imageWidth, Height = imageHeight,
            FlipX = flipX, FlipY = flipY,
            Background = obj.FillEnabled && ColorParser.Parse(obj.FillColor, SkiaSharp.SKColors.Transparent).Alpha > 0,
            Pen = obj.StrokeWidth > 0 ? GeometryHelper.PenPixels(obj.StrokeWidth, dpi) : 0,
            Dash = GeometryHelper.GetDash(obj),
            Pivot = (x, y + h),
            Angle = GeometryHelper.NormalizeAngle(obj.Rotation)
        };
        return geom;
    }
}
