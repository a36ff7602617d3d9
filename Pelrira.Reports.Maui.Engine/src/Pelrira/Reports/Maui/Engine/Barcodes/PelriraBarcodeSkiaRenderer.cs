using Pelrira.BarCode.Skia;
using Pelrira.Reports.Maui.Engine.Core;
using ReportImages;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Barcodes;

/// <summary>
/// Draws a report barcode object: through the barcode library's symbol classes where it has one,
/// otherwise through the engine's own encoders (GS1-128, PDF417, GS1 DataBar Limited/Expanded).
/// Coordinates are in points; <c>scale</c> is points per 600 dpi dot, the unit of the bar
/// adjustments.
/// </summary>
public static class PelriraBarcodeSkiaRenderer
{
    /// <summary>
    /// The library's symbol object for a linear barcode kind, drawing into the canvas, with the
    /// object's text font and start/stop setting. Kinds the library has no class for throw.
    /// </summary>
    public static IBarCodeSkia CreateBarcode(SKCanvas canvas, ReportObject obj)
    {
        IBarCodeSkia barcode = obj.BarcodeKind switch
        {
            BarcodeKind.JAN13 => new JAN13(canvas),
            BarcodeKind.JAN8 => new JAN8(canvas),
            BarcodeKind.UPC_A => new UPC_A(canvas),
            BarcodeKind.UPC_E => new UPC_E(canvas),
            BarcodeKind.ITF => new ITF(canvas),
            BarcodeKind.Matrix2of5 => new Matrix2of5(canvas),
            BarcodeKind.NEC2of5 => new NEC2of5(canvas),
            BarcodeKind.NW7 => new NW7(canvas),
            BarcodeKind.Code39 => new Code39(canvas),
            BarcodeKind.Code93 => new Code93(canvas),
            BarcodeKind.Code128 => new Code128(canvas) { CodeSet = CodeSet(obj) },
            BarcodeKind.DataBarOmnidirectional => new GS1_DataBar_14(canvas) { SymbolType = GS1_DataBar_14.DatabarType.OMNIDIRECTIONAL },
            BarcodeKind.DataBarStacked => new GS1_DataBar_14(canvas) { SymbolType = GS1_DataBar_14.DatabarType.STACKED },
            BarcodeKind.DataBarStackedOmnidirectional => new GS1_DataBar_14(canvas) { SymbolType = GS1_DataBar_14.DatabarType.STACKED_OMNIDIRECTIONAL },
            _ => throw new NotSupportedException(obj.BarcodeKind.ToString()),
        };
        barcode.TextWrite = obj.BarcodeTextVisible;
        barcode.TextKintou = obj.BarcodeTextJustify;
        barcode.TextFont = new PelriraFont { Name = obj.BarcodeTextFontFamily, Size = (float)obj.BarcodeTextFontSizePt };
        barcode.RotateAngle = 0f;
        switch (barcode)
        {
            case Code39 code39: code39.DispStartStopCode = obj.BarcodeStartStopCode; break;
            case NW7 nw7: nw7.DispStartStopCode = obj.BarcodeStartStopCode; break;
        }

        return barcode;
    }

    /// <summary>Draws the barcode in the box x, y, width, height (points).</summary>
    public static void Draw(SKCanvas canvas, ReportObject obj, float x, float y, float width, float height, float scale, float lineWidth = 0.75f, float dotsPerPoint = 0f)
    {
        if (!(width > 0f) || !(height > 0f)) throw new ArgumentOutOfRangeException(nameof(width));
        if (string.IsNullOrEmpty(obj.Text)) throw new ArgumentException(nameof(obj.Text));
        // Adjustments are in 600 dpi dots; on a device they snap to whole device pixels.
        float Adjust(int dots)
        {
            var points = dots * scale;
            return dotsPerPoint > 0f ? MathF.Round(points * dotsPerPoint) / dotsPerPoint : points;
        }

        switch (obj.BarcodeKind)
        {
            case BarcodeKind.QRCode:
                new QRCode(canvas) { ErrorCorrect = obj.QrErrorLevel, Version = obj.QrVersion, StringEncoding = Encoding(obj), KuroBarChousei = Adjust(obj.BarcodeBlackBarAdjustment) }
                    .Draw(obj.Text, x, y, Math.Min(width, height), Math.Min(width, height));
                return;
            case BarcodeKind.DataMatrix:
                new DataMatrix(canvas) { StringEncoding = Encoding(obj), KuroBarChousei = Adjust(obj.BarcodeBlackBarAdjustment) }
                    .Draw(obj.Text, x, y, Math.Min(width, height), Math.Min(width, height));
                return;
            case BarcodeKind.PostalCustomer:
                new YubinCustomer(canvas) { RotateAngle = 0f }.Draw(obj.Text, x, y, (float)obj.PostalCustomerPoint);
                return;
            case BarcodeKind.Pdf417:
                DrawMatrix(canvas, Gs1Encoder.EncodePdf417(obj), x, y, width, height);
                return;
            case BarcodeKind.UCCEAN128:
            case BarcodeKind.GS1_128:
            case BarcodeKind.Convenience:
                DrawRows(canvas, obj, [Gs1Encoder.EncodeCode128(obj)], x, y, width, height);
                return;
            case BarcodeKind.DataBarLimited:
            case BarcodeKind.DataBarExpanded:
            case BarcodeKind.DataBarExpandedStacked:
                DrawRows(canvas, obj, DataBarEncoder.Encode(obj.BarcodeKind, obj.Text), x, y, width, height);
                return;
        }

        var barcode = CreateBarcode(canvas, obj);
        barcode.KuroBarChousei = Adjust(obj.BarcodeBlackBarAdjustment);
        barcode.ShiroBarChousei = Adjust(obj.BarcodeWhiteBarAdjustment);
        barcode.Draw(obj.Text, x, y, width, BarHeight(obj, height));
    }

    /// <summary>Draws with bars snapped to whole device pixels at dotsPerPoint.</summary>
    public static void DrawWithDotsPerPoint(SKCanvas canvas, ReportObject obj, float x, float y, float width, float height, float scale, float lineWidth, float dotsPerPoint)
        => Draw(canvas, obj, x, y, width, height, scale, lineWidth, dotsPerPoint);

    /// <summary>Draws the bars of a pixel layout, then the text under them.</summary>
    internal static void DrawWithLayout(SKCanvas canvas, ReportObject obj, float x, float y, float width, float height, float scale, float lineWidth, BarcodeLayout layout)
    {
        var unit = (float)(72.0 / layout.Dpi);
        using var paint = BarPaint();
        foreach (var bar in layout.InkBars)
        {
            var bottom = bar.Long ? layout.LongBottom : layout.Y + layout.Height;
            canvas.DrawRect(new SKRect(bar.Start * unit, layout.Y * unit, Math.Max(bar.End * unit, bar.Start * unit + lineWidth * scale), bottom * unit), paint);
        }

        DrawText(canvas, obj, x, y + height, width);
    }

    /// <summary>Draws the rows of a GS1 DataBar pixel layout, then the text under them.</summary>
    internal static void DrawWithDataBar(SKCanvas canvas, ReportObject obj, float x, float y, float width, float height, float scale, float lineWidth, DataBarLayout layout)
    {
        var unit = FillPixelRects(canvas, layout.Dpi, layout.Bars);
        // The text sits right under the bars, in the line the layout leaves below them.
        DrawText(canvas, obj, x, (layout.Y + layout.Height) * unit, width);
    }

    /// <summary>Fills the dark cells of a module grid layout.</summary>
    internal static void DrawCellGrid(SKCanvas canvas, CellLayout layout) => FillPixelRects(canvas, layout.Dpi, layout.Cells);

    /// <summary>Fills the bars of a postal or convenience layout, then the text under them.</summary>
    internal static void DrawCellGridWithText(SKCanvas canvas, ReportObject obj, BarcodeLayout2 layout, float x, float y, float width, float height)
    {
        FillPixelRects(canvas, layout.Dpi, layout.Rects);
        if (obj.BarcodeKind == BarcodeKind.Convenience)
        {
            DrawText(canvas, obj, x, y + height, width);
        }
    }

    /// <summary>
    /// Draws a two-dimensional symbol with its top-left at the origin and the given side, and
    /// returns the object that drew it.
    /// </summary>
    public static object DrawTwoDimensional(SKCanvas canvas, ReportObject obj, float size)
    {
        switch (obj.BarcodeKind)
        {
            case BarcodeKind.QRCode:
                var qr = new QRCode(canvas) { ErrorCorrect = obj.QrErrorLevel, Version = obj.QrVersion, StringEncoding = Encoding(obj) };
                qr.Draw(obj.Text, 0f, 0f, size, size);
                return qr;
            case BarcodeKind.DataMatrix:
                var dm = new DataMatrix(canvas) { StringEncoding = Encoding(obj) };
                dm.Draw(obj.Text, 0f, 0f, size, size);
                return dm;
            default:
                var matrix = Gs1Encoder.EncodePdf417(obj);
                DrawMatrix(canvas, matrix, 0f, 0f, size, size * matrix.Height / matrix.Width);
                return matrix;
        }
    }

    /// <summary>Width in modules of the GS1-128 symbol for the data; 0 when it cannot be encoded.</summary>
    public static int MeasureGs1Width(string data)
    {
        try
        {
            return Gs1Encoder.EncodeGs1(data).Length;
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or InvalidOperationException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Appends the GS1 modulo-10 check digit to 43-digit convenience store data; other data is
    /// returned unchanged.
    /// </summary>
    public static string AppendGs1CheckDigit(string text)
    {
        var digits = new string(text.Where(char.IsAsciiDigit).ToArray());
        if (digits.Length != 43 || digits.Length + text.Count(c => c is '(' or ')') != text.Length) return text;
        return text + Gs1Encoder.CheckDigit(digits);
    }

    /// <summary>
    /// The object's Code 128 code set ("CodeA", "CodeB", "CodeC") when its text can be written in
    /// that set alone (C: an even number of digits; A: no lower case; B: printable ASCII), else
    /// automatic switching.
    /// </summary>
    private static CodeSet128 CodeSet(ReportObject obj)
    {
        var text = obj.Text ?? string.Empty;
        return obj.BarcodeCodeSet?.Replace("_", "").ToUpperInvariant() switch
        {
            "CODEA" when text.All(c => c < 96) => CodeSet128.CODE_A,
            "CODEB" when text.All(c => c is >= ' ' and < (char)127) => CodeSet128.CODE_B,
            "CODEC" when text.Length % 2 == 0 && text.All(char.IsAsciiDigit) => CodeSet128.CODE_C,
            _ => CodeSet128.AUTO,
        };
    }

    static PelriraBarcodeSkiaRenderer() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

    /// <summary>
    /// The .NET name of the object's text encoding ("SJIS" is Shift_JIS); names .NET does not
    /// know, such as "UTF8", are UTF-8.
    /// </summary>
    private static string Encoding(ReportObject obj)
    {
        var name = obj.BarcodeStringEncoding;
        if (string.Equals(name, "SJIS", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "ShiftJIS", StringComparison.OrdinalIgnoreCase)) name = "shift_jis";
        try
        {
            return string.IsNullOrEmpty(name) ? "utf-8" : System.Text.Encoding.GetEncoding(name).WebName;
        }
        catch (ArgumentException)
        {
            return "utf-8";
        }
    }

    private static SKPaint BarPaint() => new() { Color = SKColors.Black, Style = SKPaintStyle.Fill, IsAntialias = false };

    /// <summary>Fills rectangles given in device pixels at dpi; returns the points per pixel.</summary>
    private static float FillPixelRects(SKCanvas canvas, double dpi, IEnumerable<(int Left, int Top, int Right, int Bottom)> rects)
    {
        var unit = (float)(72.0 / dpi);
        using var paint = BarPaint();
        foreach (var (left, top, right, bottom) in rects)
        {
            canvas.DrawRect(new SKRect(left * unit, top * unit, right * unit, bottom * unit), paint);
        }

        return unit;
    }

    /// <summary>Bar height: the box less one text line when the text is shown.</summary>
    private static float BarHeight(ReportObject obj, float height)
        => obj.BarcodeTextVisible ? Math.Max(height - (float)obj.BarcodeTextFontSizePt * 1.2f, height / 2f) : height;

    /// <summary>Stacks rows of dark/light modules in the box, stretched to its width.</summary>
    private static void DrawRows(SKCanvas canvas, ReportObject obj, bool[][] rows, float x, float y, float width, float height)
    {
        var barHeight = BarHeight(obj, height);
        var module = width / rows.Max(r => r.Length);
        var rowHeight = barHeight / rows.Length;
        using var paint = BarPaint();
        for (var r = 0; r < rows.Length; r++)
        {
            var row = rows[r];
            for (var i = 0; i < row.Length;)
            {
                if (!row[i]) { i++; continue; }
                var start = i;
                while (i < row.Length && row[i]) i++;
                canvas.DrawRect(SKRect.Create(x + start * module, y + r * rowHeight, (i - start) * module, rowHeight), paint);
            }
        }

        if (obj.BarcodeTextVisible)
        {
            DrawText(canvas, obj, x, y + barHeight, width);
        }
    }

    private static void DrawMatrix(SKCanvas canvas, ZXing.Common.BitMatrix matrix, float x, float y, float width, float height)
    {
        var cellWidth = width / matrix.Width;
        var cellHeight = height / matrix.Height;
        using var paint = BarPaint();
        for (var row = 0; row < matrix.Height; row++)
        {
            for (var column = 0; column < matrix.Width;)
            {
                if (!matrix[column, row]) { column++; continue; }
                var start = column;
                while (column < matrix.Width && matrix[column, row]) column++;
                canvas.DrawRect(SKRect.Create(x + start * cellWidth, y + row * cellHeight, (column - start) * cellWidth, cellHeight), paint);
            }
        }
    }

    /// <summary>The human-readable text centred under the bars.</summary>
    private static void DrawText(SKCanvas canvas, ReportObject obj, float x, float top, float width)
    {
        if (!obj.BarcodeTextVisible || !(obj.BarcodeTextFontSizePt > 0)) return;
        using var typeface = SKTypeface.FromFamilyName(obj.BarcodeTextFontFamily) ?? SKTypeface.Default;
        using var font = new SKFont(typeface, (float)obj.BarcodeTextFontSizePt);
        using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
        var text = obj.Text;
        var textWidth = font.MeasureText(text);
        canvas.DrawText(text, x + (width - textWidth) / 2f, top - font.Metrics.Ascent, SKTextAlign.Left, font, paint);
    }
}
