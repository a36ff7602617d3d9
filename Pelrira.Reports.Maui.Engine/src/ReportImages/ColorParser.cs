/*
 * Turns a colour setting into an SKColor by trying formats in a fixed order, returning the
 * fallback for blank or unrecognised text.
 */
using SkiaSharp;
using System.Drawing;
using System.Globalization;

namespace ReportImages;

internal static class ColorParser
{
    public static SKColor Parse(string value, SKColor fallback)
    {
        if (string.IsNullOrWhiteSpace(value)) return fallback;
        var text = value.Trim();
        // A plain integer is packed ARGB whose bits are kept when negative, so -16777216 gives
        // opaque black; digit-only hex strings are therefore taken here first.
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var argb))
            return new SKColor(unchecked((uint)argb));
        // Three comma-separated bytes give an opaque colour; any part above 255 fails this branch.
        var parts = text.Split(',');
        if (parts.Length == 3 &&
            byte.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) &&
            byte.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var g) &&
            byte.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var b))
            return new SKColor(r, g, b);
        if (SKColor.TryParse(text, out var skColor)) return skColor;
        // Eight hex digits not accepted earlier are split as AARRGGBB, so 80FF0000 is
        // half-transparent red.
        if (text.Length == 8 && uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var aarrggbb))
            return new SKColor(
                (byte)((aarrggbb >> 16) & 0xFF),
                (byte)((aarrggbb >> 8) & 0xFF),
                (byte)(aarrggbb & 0xFF),
                (byte)((aarrggbb >> 24) & 0xFF));
        if (text.Length == 6 && uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rrggbb))
            return new SKColor((byte)((rrggbb >> 16) & 0xFF), (byte)((rrggbb >> 8) & 0xFF), (byte)(rrggbb & 0xFF));
        // A known System.Drawing name such as Red is used with its own alpha; any other name
        // yields the fallback.
        var drawingColor = Color.FromName(text);
        return drawingColor.IsKnownColor ? new SKColor(drawingColor.R, drawingColor.G, drawingColor.B, drawingColor.A) : fallback;
    }
}
