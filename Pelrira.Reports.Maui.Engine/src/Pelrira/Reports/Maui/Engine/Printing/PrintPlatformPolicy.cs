/*
 * Chooses print capabilities per platform and rasterizes a report page to PNG with SkiaSharp.
 * RenderWithBackground inserts the page background as an image object ahead of the page's other
 * objects and then calls RenderPage, which forwards to RenderPageCore. RenderPageCore sizes the
 * bitmap with Pixel, collects text and image diagnostics, draws the page through SkiaPagePainter
 * while a static stroke flag is set, and returns the PNG bytes along with the deduplicated
 * messages.
 */
using App.Text;
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Fonts;
using Pelrira.Reports.Maui.Engine.Rendering;
using ReportImages;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Printing;

/// <summary>Per-platform print capability matrix.</summary>
public static class PrintPlatformPolicy
{
    /// <summary>Returns the current host migration platform.</summary>
    public static PrintPlatform Current => Helpers.IsWindows() ? PrintPlatform.Windows : PrintPlatform.Other;

    /// <summary>Returns the verified Release 1 capability matrix for a platform.</summary>
    public static PrintPlatformCapabilities GetCapabilities(PrintPlatform platform)
        => platform == PrintPlatform.Windows
            ? new(platform, "WinExe visual-tree HardCopy is the zero-subsystem-penalty path", true, true, true, true, StringTable.PrintNoteWindows())
            : platform == PrintPlatform.Android
                ? new(platform, "spooled PDF through native PrintManager/PrintHelper", false, false, false, true, StringTable.PrintNoteSpooled())
                : platform == PrintPlatform.IOS
                    ? new(platform, "spooled PDF through native UIPrintInteractionController", false, false, false, true, StringTable.PrintNoteSpooled())
                    : platform == PrintPlatform.MacCatalyst
                        ? new(platform, "spooled PDF managed by the host operating system", false, false, false, true, StringTable.PrintNoteSpooled())
                        : new(platform, "preview/PDF primary; spool when host printer available", false, false, false, true, StringTable.PrintNoteDefault());
}

/// <summary>SkiaSharp preview and direct pixel render path.</summary>
public sealed class SkiaPreviewRenderer
{
    /// <summary>Renders the page with its background image drawn beneath all other objects.</summary>
    internal PreviewPageImage RenderWithBackground(ReportDocument page, double dpi = 144)
    {
        // The background object is inserted into the clone's Objects, and only the clone is
        // rendered.
        ReportDocument backgroundOnly = page.Clone();
        // A non-blank path or a non-blank Base64 payload is enough to add the object; a width or
        // height of zero or less falls back to the full page size, with no stroke and no fill.
        if (!string.IsNullOrWhiteSpace(page.BackgroundImagePath) || !string.IsNullOrWhiteSpace(page.BackgroundImageDataBase64))
            backgroundOnly.Objects.Insert(0, new()
            {
                Name = StringTable.BackgroundImageObjectName(),
                Kind = ReportObjectKind.Image,
                X = page.BackgroundX,
                Y = page.BackgroundY,
                Width = page.BackgroundWidth > 0 ? page.BackgroundWidth : page.WidthMm,
                Height = page.BackgroundHeight > 0 ? page.BackgroundHeight : page.HeightMm,
                ImagePath = page.BackgroundImagePath,
                ImageDataBase64 = page.BackgroundImageDataBase64,
                ImageSizeMode = page.BackgroundImageSizeMode,
                ImagePosition = page.BackgroundImagePosition,
                StrokeWidth = 0,
                FillEnabled = false
            });
        // Passing null options means RenderPageCore creates a fresh PdfRenderOptions with its own
        // font warning list.
        return RenderPage(backgroundOnly, 1, dpi, null);
    }

    public PreviewPageImage RenderPage(ReportDocument page, int pageNumber = 1, double dpi = 144, PdfRenderOptions options = null)
        => RenderPageCore(page, pageNumber, dpi, options, CancellationToken.None);

    /// <summary>
    /// Cancellation is checked before allocating the bitmap, per object in each diagnostic pass,
    /// and before and after drawing.
    /// </summary>
    internal PreviewPageImage RenderPageCore(ReportDocument page, int pageNumber, double dpi, PdfRenderOptions options, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(page);
        // NaN is not rejected here, because NaN <= 0 is false.
        if (dpi <= 0) throw new ArgumentOutOfRangeException(nameof(dpi), dpi, "DPI must be greater than zero.");
        cancellationToken.ThrowIfCancellationRequested();
        int pixelWidth = Pixel(page, true, dpi), pixelHeight = Pixel(page, false, dpi);
        using SKBitmap bitmap = new(pixelWidth, pixelHeight, false);
        using SKCanvas canvas = new(bitmap);
        PdfRenderOptions renderOptions = options ?? new();
        int warningStart = renderOptions.Fonts.Warnings.Count;
        var diagnostics = new List<string>();
        foreach (ReportObject obj in page.Objects.Where(item => item.Visible && item.Kind == ReportObjectKind.Text))
        {
            cancellationToken.ThrowIfCancellationRequested();
            diagnostics.AddRange(TextLayoutEngine.Analyze(obj.Text).Diagnostics.Select(x => $"{obj.Name}: {x}"));
            using SKTypeface typeface = renderOptions.Fonts.Resolve(obj.FontFamily);
            // Measurement only feeds diagnostics: text wraps at the object's width converted to
            // points, and its result is not drawn.
            TextMetrics m = TextLayoutEngine.Measure(obj.Text, typeface, (float)obj.FontSizePt, (float)UnitConverter.MmToPoint(obj.Width), true);
            if (m.MissingGlyphCount > 0) diagnostics.Add($"{obj.Name}: {m.MissingGlyphCount} missing glyph(s), resolved font {typeface.FamilyName}");
        }
        foreach (ReportObject obj in page.Objects.Where(item => item.Visible && item.Kind == ReportObjectKind.Image))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Image objects with nothing drawable add a message and no placeholder.
            if (!ImageRenderer.HasDrawableImage(obj))
                diagnostics.Add($"{obj.Name}: compatibility barcode rendering is unavailable and no placeholder was drawn");
        }
        canvas.Clear(SKColors.White);
        cancellationToken.ThrowIfCancellationRequested();
        // Drawing coordinates are in points, so scaling by dpi/72 maps them to pixels; at 144 dpi
        // the scale is 2.
        canvas.Scale((float)(dpi / 72.0));
        // This flag is static and shared with every other caller of SkiaPagePainter; the finally
        // block resets it even if DrawPage throws or is cancelled.
        SkiaPagePainter.MinimumDevicePixelStroke = true;
        try
        {
            SkiaPagePainter.DrawPage(canvas, page, renderOptions, cancellationToken);
        }
        finally
        {
            SkiaPagePainter.MinimumDevicePixelStroke = false;
        }
        cancellationToken.ThrowIfCancellationRequested();
        using SKImage image = SKImage.FromBitmap(bitmap);
        using SKData data = image.Encode(SKEncodedImageFormat.Png, 100);
        // Font fallback messages come before the object diagnostics, and an exact ordinal
        // duplicate is kept only once.
        string[] all = renderOptions.Fonts.Warnings.Skip(warningStart)
            .Select(x => $"Requested font '{x.RequestedFamily}' resolved as '{x.ResolvedFamily}'")
            .Concat(diagnostics)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        return new(pageNumber, data.ToArray(), pixelWidth, pixelHeight, all);
    }

    /// <summary>
    /// Page size is taken from the Paper table in hundredths of an inch, the same unit the Custom
    /// arm computes from millimetres. WidthMm and HeightMm affect the result only for Custom; for
    /// the other kinds they are used only in the finiteness check. Unknown kinds use the same size
    /// as A4Portrait.
    /// </summary>
    private static int Pixel(ReportDocument c, bool width, double dpi)
    {
        if (!Helpers.IsFinite(UnitConverter.MmToPixel(width ? c.WidthMm : c.HeightMm, dpi)))
            throw new ArgumentOutOfRangeException(StringTable.Text57(), StringTable.PagePixelSizeOutOfRange());
        (double w, double h) = c.Paper switch
        {
            PaperKind.PostcardPortrait => (394, 583),
            PaperKind.PostcardLandscape => (583, 394),
            PaperKind.A5Portrait => (583, 827),
            PaperKind.A5Landscape => (827, 583),
            PaperKind.B5Portrait => (717, 1012),
            PaperKind.B5Landscape => (1012, 717),
            PaperKind.A4Portrait => (827, 1169),
            PaperKind.A4Landscape => (1169, 827),
            PaperKind.B4Portrait => (1012, 1433),
            PaperKind.B4Landscape => (1433, 1012),
            PaperKind.A3Portrait => (1169, 1654),
            PaperKind.A3Landscape => (1654, 1169),
            PaperKind.Custom => (Math.Truncate(c.WidthMm / 25.4 * 100), Math.Truncate(c.HeightMm / 25.4 * 100)),
            _ => (827, 1169)
        };
        // For example, A4Portrait at 144 dpi gives floor(827 × 144 / 100) = 1190 pixels wide and
        // floor(1169 × 144 / 100) = 1683 pixels high. Results below 1 become 1, and a value too
        // large for int is rethrown as an OverflowException with a page-size message.
        try { return Math.Max(1, checked((int)Math.Floor((width ? w : h) * dpi / 100.0))); } catch (OverflowException exception) { throw new OverflowException(StringTable.PagePixelSizeOverflow(), exception); }
    }
}
