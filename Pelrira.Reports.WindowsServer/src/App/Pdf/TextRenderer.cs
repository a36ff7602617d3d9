/*
 * Draws one report object's text, with optional fill and border, onto a GDI+ Graphics.
 * DrawWithPageTransform folds the page-unit mapping into the world transform, switches to pixel
 * units, calls DrawTextCore and then restores the saved state. DrawTextCore converts the object's
 * box to device pixels and rotates about the box's bottom-left corner. It then paints fill and
 * border and takes one of three text paths: elastic text stretched as a path to fill the box,
 * piece-by-piece justification through JustifyLines, or a plain aligned DrawString.
 */
using App.Pdf.Strings;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.WindowsServer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;

namespace App.Pdf;

internal static class TextRenderer
{
    private const string HalfWidth = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~｡｢｣､･";
    private const string Kana = "ｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜｦﾝｧｨｩｪｫｬｭｮｯｰﾞﾟ";

    internal static void DrawWithPageTransform(Graphics graphics, ReportObject reportObject)
    {
        // Returns before touching the Graphics when the text is null or empty, so such objects get
        // no fill or border either.
        if (string.IsNullOrEmpty(reportObject.Text)) return;

        var state = graphics.Save();
        try
        {
            // Mapping the origin and the two unit points from page to device space gives the
            // page-to-device transform. The differences from the origin form its linear part, and
            // the origin's image is its offset.
            var points = new[]
            {
                new PointF(0, 0),
                new PointF(1, 0),
                new PointF(0, 1)
            };
            graphics.TransformPoints(
                CoordinateSpace.Device,
                CoordinateSpace.Page,
                points);
            using var m = new Matrix(
                points[1].X - points[0].X,
                points[1].Y - points[0].Y,
                points[2].X - points[0].X,
                points[2].Y - points[0].Y,
                points[0].X,
                points[0].Y);
            // Graphics.Transform returns a copy, so appending m gives world-to-device without
            // changing the Graphics until the new matrix is assigned below.
            using var im = graphics.Transform;
            im.Multiply(m, MatrixOrder.Append);
            var elm = im.Elements;
            // Only the four linear elements are divided by DpiY/100, e.g. by 3 at 300 dpi, while
            // the offset stays in device pixels. The pixel page unit and scale 1 set next leave
            // this world transform as the only mapping.
            var scale = graphics.DpiY / 100;
            using var newM = new Matrix(
                elm[0] / scale,
                elm[1] / scale,
                elm[2] / scale,
                elm[3] / scale,
                elm[4],
                elm[5]);
            graphics.PageUnit = GraphicsUnit.Pixel;
            graphics.PageScale = 1;
            graphics.Transform = newM;
            DrawTextCore(graphics, reportObject);
        }
        finally
        {
            // Restoring in finally undoes the unit, scale and transform changes, including the
            // rotation and scaling DrawTextCore adds, even if drawing throws.
            graphics.Restore(state);
        }
    }
    private static void DrawTextCore(Graphics graphics, ReportObject reportObject)
    {
        var text = NormalizeText(reportObject.Text!);
        // Each value is converted to device pixels and rounded, e.g. 10 mm at 300 dpi is 118.11
        // and becomes 118.
        var x = ToPixels(reportObject.X, ref graphics);
        var y = ToPixels(reportObject.Y, ref graphics);
        var width = ToPixels(reportObject.Width, ref graphics);
        var height = ToPixels(reportObject.Height, ref graphics);

        using var matrix = new System.Drawing.Drawing2D.Matrix();
        // Rotating about the box's bottom-left corner before any drawing turns fill, border and
        // text together.
        matrix.RotateAt((float)reportObject.Rotation, new PointF(x, y + height));
        graphics.MultiplyTransform(matrix);

        var style = FontStyle.Regular;
        style |= reportObject.FontBold ? FontStyle.Bold : 0;
        style |= reportObject.FontItalic ? FontStyle.Italic : 0;
        style |= reportObject.FontUnderline ? FontStyle.Underline : 0;
        style |= reportObject.FontStrikeout ? FontStyle.Strikeout : 0;

        using var font = new Font(
            string.IsNullOrWhiteSpace(reportObject.FontFamily) ? StringTable.GetString057() : reportObject.FontFamily,
            (float)Math.Max(1, reportObject.FontSizePt),
            style);
        using var brush = new SolidBrush(
            ParseGdiColor(reportObject.TextColor, Color.Black));
        if (reportObject.FillEnabled)
        {
            using var fillBrush = new SolidBrush(
                ParseGdiColor(reportObject.FillColor, Color.Transparent));
            graphics.FillRectangle(fillBrush, x, y, width, height);
        }
        if (reportObject.StrokeWidth > 0)
        {
            using var pen = new Pen(
                ParseGdiColor(reportObject.StrokeColor, Color.Black),
                ToPixels(reportObject.StrokeWidth, ref graphics));
            var strokeStyle = reportObject.StrokeStyle;
            pen.DashStyle =
                strokeStyle == StringTable.GetString058() ? DashStyle.Dash :
                strokeStyle == StringTable.GetString059() ? DashStyle.Dot :
                strokeStyle == StringTable.GetString060() ? DashStyle.DashDot :
                strokeStyle == StringTable.GetString061() ? DashStyle.DashDotDot :
                DashStyle.Solid;
            // Because && binds tighter than ||, the pattern is used when it is non-null and the
            // style matches that string-table value. It is also used, for any style, when its
            // first two entries are both positive.
            var dashPattern = GdiPageRenderer.ParseNumberList(reportObject.StrokeDashPattern);
            if (dashPattern != null && 
                reportObject.StrokeStyle == StringTable.GetString062() || 
                dashPattern?.Length > 1 && dashPattern[0] > 0 && dashPattern[1] > 0)
            {
                pen.DashPattern = dashPattern;
            }
            graphics.DrawRectangle(pen, x, y, width, height);
        }
        // Elastic text is stretched as a path to the box. The early return for a box or
        // measurement with no size leaves only the fill and border drawn.
        if (IsElasticAllowed(reportObject))
        {
            // Measuring at 50 world units matches the 50 em size passed to AddString below, so
            // size1 is the path's own extent.
            using var font2 = new Font(font.Name, 50, font.Style, GraphicsUnit.World);
            var size1 = graphics.MeasureString(
                text, font2);
            if (width <= 0 || height <= 0 || 
                size1.Width <= 0 || 
                size1.Height <= 0)
            {
                return;
            }
            // The font's line height in device pixels, the units of the box.
            var fontLineHeight = font.GetHeight(graphics.DpiY);
            if (reportObject.FixedFontHeight)
            {
                var verticalAlignment = reportObject.VerticalAlignment;
                // With the default prepend order, this offset ends up applied after the scaling
                // below, so it stays in pixels. Bottom alignment moves the single line to the
                // box's bottom, and middle alignment moves it halfway.
                graphics.TranslateTransform(
                    0,
                    verticalAlignment == StringTable.GetString063() ? height - fontLineHeight :
                    verticalAlignment == StringTable.GetString064() ||
                    verticalAlignment == StringTable.GetString065() ? (height - fontLineHeight) / 2 :
                    0);
            }
            // Dividing box width by measured width stretches the 50-unit string across the box,
            // e.g. 200 px over 100 gives sx 2. Vertically it fills either the whole box or one
            // font line.
            var sx = width / size1.Width;
            var sy = (reportObject.FixedFontHeight ? fontLineHeight : height) / size1.Height;
            graphics.ScaleTransform(sx, sy);
            // The translation is divided by sx and sy because this matrix is applied before the
            // scale, which lands the text at x, y in pixels. Vertical text is stretched
            // text.Length times across and shrunk by the same factor down, e.g. 4 and 0.25 for
            // four characters, since size1 was measured as one horizontal line.
            var matrix2 = reportObject.TextVertical ?
                new System.Drawing.Drawing2D.Matrix(
                    text.Length, 0, 0, 1f / text.Length, x / sx, y / sy) :
                new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, x / sx, y / sy);
            try
            {
                graphics.MultiplyTransform(matrix2);
                using var format = new StringFormat
                {
                    FormatFlags = reportObject.TextVertical ? 
                    StringFormatFlags.DirectionVertical:
                    0,
                };
                using var path = new GraphicsPath();
                path.AddString(
                    text, font.FontFamily, (int)font.Style, 50, new System.Drawing.Point(), format);
                graphics.FillPath(brush, path);
                if (reportObject.TextOutlineWidth > 0)
                {
                    // The outline width is used as given, without the millimetre conversion, and
                    // is scaled along with the path.
                    using var outlineTextPen = new Pen(
                        ParseGdiColor(reportObject.TextOutlineColor, Color.Black),
                        (float)reportObject.TextOutlineWidth);
                    graphics.DrawPath(outlineTextPen, path);
                }
            }
            finally
            {
                matrix2.Dispose();
            }
            return;
        }
        // Justified text is placed piece by piece through JustifyLines and skips the StringFormat
        // layout below.
        if (reportObject.Justify)
        {
            JustifyCharacters(
                graphics, reportObject,
                font, brush,
                x, y, width, height);
            return;
        }
        var horizontalAlignment = reportObject.HorizontalAlignment;
        using var format0 = new StringFormat
        {
            Alignment =
                horizontalAlignment == StringTable.GetString064() ? StringAlignment.Center :
                horizontalAlignment == StringTable.GetString066() ? StringAlignment.Far :
                StringAlignment.Near,
            LineAlignment = ConvToLineAlignment(reportObject)
        };
        format0.FormatFlags = reportObject.TextVertical ? 
            StringFormatFlags.DirectionVertical : 0;
        // Right-aligned horizontal text ending with that suffix gets MeasureTrailingSpaces, so
        // GDI+ keeps trailing spaces in the layout instead of ignoring them at the right edge.
        if (!reportObject.TextVertical &&
            reportObject.HorizontalAlignment == StringTable.GetString066() &&
            text.EndsWith(StringTable.GetString025()))
        {
            format0.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        }
        graphics.DrawString(
            text,
            font,
            brush,
            new RectangleF(x, y, width, height),
            format0);
    }

    private static void JustifyCharacters(
        Graphics graphics, ReportObject reportObject,
        Font font, Brush brush,
        float x, float y, float width, float height)
    {
        // The callback draws at a point and passes a format only when JustifyLines supplies one,
        // for middle or bottom alignment or vertical text.
        JustifyLines(
            graphics, reportObject, font, x, y, width, height,
            (text, x2, y2, format) =>
        {
            if (format is null)
            {
                graphics.DrawString(text, font, brush, x2, y2);
            }
            else
            {
                graphics.DrawString(text, font, brush, x2, y2, format);
            }
        });
    }

    internal static bool IsElasticAllowed(ReportObject reportObject)
    {
        // Code page 932 (Shift_JIS) needs the code-pages provider on .NET, so it is registered on
        // every call before the byte count below.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Returns true only when Elastic is set, the text is non-empty and the text exceeds each
        // positive threshold. E.g. ElasticOverCharacters 10 with 8 UTF-16 units gives false, and
        // with 12 gives true. The byte limit works the same way, with half-width characters
        // counting one byte and full-width ones two.
        if (reportObject.Elastic &&
            !string.IsNullOrEmpty(reportObject.Text))
        {
            if (reportObject.ElasticOverCharacters > 0 &&
                reportObject.ElasticOverCharacters >= reportObject.Text.Length)
            {
                return false;
            }
            if (reportObject.ElasticOverBytes > 0 &&
                reportObject.ElasticOverBytes >=
                Encoding.GetEncoding(932).GetByteCount(reportObject.Text))
            {
                return false;
            }
            return true;
        }
        return false;
    }

    internal static string NormalizeText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            // Null becomes an empty string, and empty text is returned as is.
            return text ?? string.Empty;
        }
        try
        {
            // Composes to NFC so combining marks merge with their base characters. Text that
            // cannot be normalized, such as text with a lone surrogate, throws ArgumentException
            // and is returned unchanged.
            return text.IsNormalized(NormalizationForm.FormC)
                ? text
                : text.Normalize(NormalizationForm.FormC);
        }
        catch (ArgumentException)
        {
            return text;
        }
    }

    /// <summary>
    /// Splits the text into pieces and spreads them evenly across the box width, or its height for
    /// vertical text, calling draw once per piece with a position and an optional format.
    /// </summary>
    internal static void JustifyLines(
        Graphics graphics, ReportObject reportObject, Font font,
        float x, float y, float width, float height,
        Action<string, float, float, StringFormat?> draw)
    {
        // Characters in this string are not spread apart from each other; neighbouring ones are
        // merged into one piece. The two flags choose which string-table sets join, and the
        // caller's own characters are appended.
        var excludedCharacters = (reportObject.JustifyHalfWidth ?
                StringTable.GetString003() : StringTable.GetString067()) +
            (reportObject.JustifyHalfWidthKana ? StringTable.GetString003() : StringTable.GetString068()) +
            reportObject.JustifyExcludedCharacters;
        // em is the font size in device pixels, e.g. 12 pt at 300 dpi is 50.
        var em = font.SizeInPoints / 72f * graphics.DpiY;
        float MeasureText(string value)
        {
            var offset = 0f;
            for (var index = 0; index < value.Length; index++)
            {
                var character = value[index];
                // ASCII and half-width katakana (U+FF61 to U+FF9F) count half an em and everything
                // else a full em. So 'A' plus one full-width character measures 25 + 50 = 75 at 12
                // pt and 300 dpi, and a surrogate pair counts once.
                offset += character is <= (char)127 or
                    >= (char)0xFF61 and <= (char)0xFF9F ? (em / 2f) : em;
                if (char.IsHighSurrogate(character) &&
                    index + 1 < value.Length &&
                    char.IsLowSurrogate(value[index + 1]))
                {
                    index++;
                }
            }
            return offset;
        }

        // With AutoJustifyEnds the text is wrapped in that string-table value on both sides before
        // splitting.
        var sourceText = NormalizeText(reportObject.AutoJustifyEnds ?
            StringTable.GetString069() +
                    reportObject.Text +
                    StringTable.GetString069() :
            reportObject.Text!);
        var charas = new List<string>();
        // Each step takes one character, or two for a surrogate pair. A character joins the
        // previous piece when both it and that piece's first character are excluded, so if A and B
        // are excluded, ABc becomes AB and c.
        for (var index = 0; index < sourceText.Length;)
        {
            var length = char.IsHighSurrogate(sourceText[index]) &&
                index + 1 < sourceText.Length &&
                char.IsLowSurrogate(sourceText[index + 1]) ? 2 : 1;
            var value = sourceText.Substring(index, length);
            index += length;
            var previousFirst = charas.Count == 0 ?
                StringTable.GetString003() :
                charas[^1].Substring(
                    0, char.IsHighSurrogate(charas[^1][0]) &&
                    charas[^1].Length > 1 &&
                    char.IsLowSurrogate(charas[^1][1]) ? 2 : 1);
            if (excludedCharacters.Contains(value, StringComparison.Ordinal) &&
                charas.Count > 0 && excludedCharacters.Contains(previousFirst, StringComparison.Ordinal))
            {
                charas[^1] += value;
            }
            else
            {
                charas.Add(value);
            }
        }
        // The natural width is every piece plus one string-table value, plus EndSpaceCount copies
        // of the suffix at each end.
        var width2 = MeasureText(StringTable.GetString070()) +
            charas.Sum(MeasureText);
        var width3 = MeasureText(StringTable.GetString025()) * reportObject.EndSpaceCount;
        width2 += width3 * 2;
        var length2 = reportObject.TextVertical ? height : width;
        // The leftover length is shared across the gaps, e.g. 300 px available and 200 used by
        // three pieces gives 50 per gap before the two DpiY and em corrections. A single piece
        // gets no gap.
        var offset2 = charas.Count > 1 ?
            (length2 - width2 - 0.0023622047f * graphics.DpiY / 6f * em) /
                (charas.Count - 1) +
            (em - 0.03937008f * graphics.DpiY / 6f) /
                (charas.Count - 1) :
            0f;
        using var baseFormat = new StringFormat
        {
            LineAlignment = ConvToLineAlignment(reportObject),
        };
        // offset1 starts after the leading end spacing and grows by each earlier piece's width, so
        // each piece sits at that sum plus index gaps from the box start.
        var offset1 = width3;
        for (var index = 0; index < charas.Count; index++)
        {
            if (index > 0)
            {
                offset1 += MeasureText(charas[index - 1]);
            }
            var verticalAlignment = reportObject.VerticalAlignment;
            var isMiddle = verticalAlignment == StringTable.GetString064() ||
                verticalAlignment == StringTable.GetString065();
            var isBottom = verticalAlignment == StringTable.GetString063();
            // Vertical pieces advance down the box and are placed across it at its left edge,
            // middle or right edge according to the vertical alignment.
            if (reportObject.TextVertical)
            {
                draw.Invoke(
                    charas[index],
                    x + (isMiddle ? width / 2 :
                        isBottom ? width : 0),
                    y + index * offset2 + offset1,
                    baseFormat);
                continue;
            }
            // Middle and bottom alignment anchor the piece at the box's middle or bottom using
            // baseFormat's line alignment. Otherwise the piece is drawn from the top with no
            // format.
            if (isMiddle || isBottom)
            {
                draw.Invoke(
                    charas[index],
                    x + index * offset2 + offset1,
                    y + (isBottom ? height : height / 2),
                    baseFormat);
            }
            else
            {
                draw.Invoke(
                    charas[index],
                    x + index * offset2 + offset1,
                    y, null);
            }
        }
    }

    /// <summary>
    /// Uses the same alignment strings as the elastic offset, giving Center or Far. Any other
    /// value, including null, gives Near.
    /// </summary>
    private static StringAlignment ConvToLineAlignment(
        ReportObject reportObject)
    {
        var verticalAlignment = reportObject.VerticalAlignment;
        if (verticalAlignment == StringTable.GetString064() ||
            verticalAlignment == StringTable.GetString065())
        {
            return StringAlignment.Center;
        }
        if (verticalAlignment == StringTable.GetString063())
        {
            return StringAlignment.Far;
        }
        return StringAlignment.Near;
    }

    /// <summary>
    /// Rounds to the nearest whole number with ties toward zero: 2.5 gives 2, 2.6 gives 3, -2.5
    /// gives -2 and -2.7 gives -3.
    /// </summary>
    private static float ToPixels(float mm)
    {
        var truncated = (int)mm;
        var next = truncated + (mm < 0 ? -1 : 1);
        return mm < 0 ?
            (mm - truncated >= next - mm ? truncated : next) :
            (mm - truncated <= next - mm ? truncated : next);
    }

    private static Color ParseGdiColor(string? value, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }
        // A decimal integer is read as packed ARGB with alpha in the top byte, e.g. -16777216 is
        // opaque black. Because this check runs first, eight plain decimal digits without '#' are
        // never read as hex.
        if (int.TryParse(value, NumberStyles.Integer,
            CultureInfo.InvariantCulture, out var rgb))
        {
            return Color.FromArgb(rgb);
        }
        // Eight hex digits after any leading '#' are read as AARRGGBB, e.g. #FF0000FF is opaque
        // blue. Anything else goes to ColorTranslator.FromHtml.
        var hex = value.TrimStart('#');
        if (hex.Length == 8 && hex.All(Uri.IsHexDigit) &&
            Convert.ToUInt32(hex, 16) is var rgb3)
        {
            return Color.FromArgb((int)rgb3);
        }
        return ColorTranslator.FromHtml(value);
    }

    /// <summary>
    /// Converts millimetres to inches and then to pixels at DpiY before rounding; DpiY is used for
    /// horizontal values too.
    /// </summary>
    private static float ToPixels(double mm, ref Graphics graphics) =>
        ToPixels((float)mm * (0.03937008f * graphics.DpiY));
}
