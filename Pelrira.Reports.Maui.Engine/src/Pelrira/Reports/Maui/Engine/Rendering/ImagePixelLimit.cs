using System;
using App.Text;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Rendering;

/// <summary>
/// Предел площади декодируемого изображения отчёта.
/// Проверка — по объявленному размеру без декодирования.
/// </summary>
public static class ImagePixelLimit {
    /// <summary>Предел — 40 Мпикс.</summary>
    public const long MaxPixels = 40_000_000;

    /// <summary>Размер изображения из байтов без декодирования; false — SKCodec не распознал.</summary>
    public static bool TryGetSize(byte[] bytes, out int width, out int height) {
        // The out values are 0 on every path that returns false.
        width = height = 0;
        if (bytes == null || bytes.Length == 0) return false;
        try {
            // SKCodec reads only the header here; no pixels are decoded.
            using var data = SKData.CreateCopy(bytes);
            using var codec = SKCodec.Create(data);
            if (codec == null) return false;
            width = codec.Info.Width;
            height = codec.Info.Height;
            // A codec that reports a zero or negative size counts as not recognised.
            return width > 0 && height > 0;
        }
        catch (Exception e) when (e is ArgumentException or InvalidOperationException)
        {
            // Повреждённый заголовок — изображение не распознано.
            return false;
        }
    }

    /// <summary>true — байты распознанного изображения превышают предел. Нераспознанные — false.</summary>
    public static bool Exceeds(byte[] bytes)
        => TryGetSize(bytes, out var w, out var h) && (long)w * h > MaxPixels;

    /// <summary>
    /// The limit is given in whole megapixels: 40,000,000 / 1,000,000 = 40.
    /// </summary>
    public static string Reason(int width, int height)
        => $"{StringTable.Text468()}{width}{StringTable.Text469()}{height}{StringTable.Text470()}{MaxPixels / 1_000_000}{StringTable.Text471()}";
}
