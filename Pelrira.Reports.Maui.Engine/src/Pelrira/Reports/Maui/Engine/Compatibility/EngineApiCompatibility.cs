namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>
/// Returns the complete .NET framework-to-MAUI engine API compatibility map.
/// </summary>
public static class EngineApiCompatibility
{
    /// <summary>
    /// Gets the immutable compatibility entries covered by the engine.
    /// </summary>
    public static IReadOnlyList<ApiCompatibilityEntry> Entries { get; } =
    [
        new("System.Drawing.Rectangle", "Microsoft.Maui.Graphics.RectF", ApiCompatibilityStatus.Replaced, "SkiaSharp rectangle geometry replaces GDI+ rectangle structs."),
        new("System.Drawing.Graphics", "Microsoft.Maui.Graphics.ICanvas", ApiCompatibilityStatus.PlatformLayer, "GDI+ graphics contracts move to SkiaSharp and MAUI canvas abstractions."),
        new("System.Drawing.ContentAlignment", "Microsoft.Maui.Graphics.TextAlignment", ApiCompatibilityStatus.Compatible, "Text alignment enums have matching alignment names."),
        new("System.Drawing.Size", "Microsoft.Maui.Graphics.SizeF", ApiCompatibilityStatus.Replaced, "Integer sizes are represented as floating point SkiaSharp sizes."),
        new("System.Drawing.Font", "Microsoft.Maui.Graphics.TextStyle", ApiCompatibilityStatus.Renamed, "Font state is expressed as a renderer-neutral text style."),
        new("System.Drawing.FontStyle", "Microsoft.Maui.Graphics.FontAttributes", ApiCompatibilityStatus.Renamed, "Font styles use MAUI's flags enumeration."),
        new("System.Drawing.PointF", "System.Drawing.PointF", ApiCompatibilityStatus.Compatible, "PointF has matching public value members."),
        new("System.Drawing.SizeF", "System.Drawing.SizeF", ApiCompatibilityStatus.Compatible, "SizeF has matching public value members."),
        new("System.Drawing.Color", "System.Drawing.Color", ApiCompatibilityStatus.Compatible, "Colors share the same ARGB channel names."),
        new("System.Drawing.StringAlignment", "Microsoft.Maui.Graphics.TextAlignment", ApiCompatibilityStatus.Compatible, "String alignment maps to matching text alignment values."),
        new("System.Drawing.GraphicsUnit", "System.Drawing.GraphicsUnit", ApiCompatibilityStatus.Compatible, "Graphics units keep their established member names."),
        new("System.Drawing.StringFormat", "Microsoft.Maui.Graphics.TextStyle", ApiCompatibilityStatus.Renamed, "String formatting becomes a portable text style."),
        new("System.Drawing.Brush", "Microsoft.Maui.Graphics.Paint", ApiCompatibilityStatus.Renamed, "Brushes become renderer-neutral paint descriptors."),
        new("System.Drawing.Image", "Microsoft.Maui.Graphics.IImage", ApiCompatibilityStatus.Replaced, "SkiaSharp images or MAUI image abstractions replace GDI+ images."),
        new("System.Drawing.Pen", "Microsoft.Maui.Graphics.Paint", ApiCompatibilityStatus.Renamed, "Pens become stroke settings on paint descriptors."),
        new("System.Drawing.Imaging.ImageFormat", "SkiaSharp.SKEncodedImageFormat", ApiCompatibilityStatus.PlatformLayer, "Native image encoding uses SkiaSharp encoded image formats."),
        new("System.Drawing.Imaging.Encoder", "SkiaSharp.SKEncodedImageFormat", ApiCompatibilityStatus.PlatformLayer, "Encoder settings pass through SKEncodedImageFormat and quality parameters."),
        new("PelriraBarcode.Barcode", "Pelrira.BarCode.Skia", ApiCompatibilityStatus.PlatformLayer, "Barcode rendering uses the SkiaSharp barcode package."),
        new("System.Drawing.Drawing2D.GraphicsPath", "Microsoft.Maui.Graphics.PathF", ApiCompatibilityStatus.Replaced, "Path geometry uses SkiaSharp path primitives."),
        new("System.Drawing.Imaging.ImageCodecInfo", "SkiaSharp.SKEncodedImageFormat", ApiCompatibilityStatus.Replaced, "Codec lookup becomes SkiaSharp encoded image format selection."),
        new("System.Drawing.Printing.StandardPrintController", "PlatformPrintService", ApiCompatibilityStatus.PlatformLayer, "Native print integration is provided by platform services outside the pure engine."),
        new("System.Drawing.Printing.PrintDocument", "Unsupported", ApiCompatibilityStatus.IntentionallyRemoved, "MAUI apps do not expose a .NET desktop PrintDocument model."),
        new("System.Drawing.Printing.PaperSize", "Microsoft.Maui.Graphics.SizeF", ApiCompatibilityStatus.Replaced, "Paper dimensions are represented as floating point sizes."),
        new("PelriraBarcode.EncodingType", "Pelrira.BarCode.Skia", ApiCompatibilityStatus.PlatformLayer, "Encoding values pass through the SkiaSharp barcode package."),
        new("PelriraBarcode.RightLeftAlignment", "Pelrira.BarCode.Skia.RightLeftAlignment", ApiCompatibilityStatus.Compatible, "Barcode alignment values pass through the SkiaSharp barcode package."),
        new("System.Windows.Forms.Form", "Microsoft.Maui.Controls.ContentPage", ApiCompatibilityStatus.IntentionallyRemoved, "MAUI controls replace Windows Forms types."),
        new("System.Drawing.KnownColor", "System.Drawing.KnownColor", ApiCompatibilityStatus.Compatible, "Known colors are mapped by the cross-platform color catalog."),
        new("System.Windows.Forms.UserControl", "Microsoft.Maui.Controls.ContentView", ApiCompatibilityStatus.IntentionallyRemoved, "Reusable MAUI view composition uses content views.")
    ];
}
