/*
 * Draws one ReportObject's text, fill and border onto a GDI+ Graphics. DrawReportObject saves the
 * graphics state and rebuilds the transform so drawing happens in device pixels. It then hands off
 * to DrawNormalized, which converts the object's coordinates with the Dot helper and draws in one
 * of three modes: stretched elastic text, justified pieces, or plain DrawString.
 * DrawJustifiedLines is internal and takes a draw callback, so the same layout can feed other
 * callers. The state is restored in a finally block, so the caller's transform and page settings
 * survive exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;
using App.Resources;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Wpf.Windows;

namespace Helpers
{
    internal static class ReportTextPainter
    {
        /// <summary>
        /// Entry point. Returns without touching the graphics when the text is null or empty, so an
        /// empty object draws no fill or border either.
        /// </summary>
        internal static void DrawReportObject(Graphics graphics, ReportObject obj)
        {
            if (string.IsNullOrEmpty(obj.Text)) return;
            // The state is saved before PageUnit, PageScale and Transform are changed, and it is
            // restored in the finally block.
            var state = graphics.Save();
            try
            {
                // Mapping the origin and the two unit vectors from page to device space gives the
                // page-to-device affine matrix, which the next constructor reads back from the
                // three transformed points.
                var source = new[] { new PointF(0, 0), new PointF(1, 0), new PointF(0, 1) };
                graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, source);
                using (var change = new Matrix(source[1].X - source[0].X,
                    source[1].Y - source[0].Y,
                    source[2].X - source[0].X,
                    source[2].Y - source[0].Y,
                    source[0].X,
                    source[0].Y))
                using (var transform = graphics.Transform)
                {
                    // Appending that matrix to the world transform yields one matrix that goes
                    // straight from world coordinates to device pixels.
                    transform.Multiply(change, MatrixOrder.Append);
                    var elements = transform.Elements;
                    // The linear part is divided by DpiY/100 and the translation is left as it is;
                    // at 96 DPI the scale is 0.96.
                    var scale = graphics.DpiY / 100.0F;
                    using (var normalized = new Matrix(elements[0] / scale, elements[1] / scale,
                        elements[2] / scale, elements[3] / scale, elements[4], elements[5]))
                    {
                        // With pixel units and scale 1 the page transform is the identity, so the
                        // normalized matrix alone places everything.
                        graphics.PageUnit = GraphicsUnit.Pixel;
                        graphics.PageScale = 1.0F;
                        graphics.Transform = normalized;
                        DrawNormalized(graphics, obj);
                    }
                }
            }
            finally { graphics.Restore(state); }
        }

        private static void DrawNormalized(Graphics graphics, ReportObject obj)
        {
            // Dot multiplies a value by 0.03937008 × DpiY and rounds half toward zero; for
            // example, 10 at 96 DPI gives 37.795…, which becomes 38.
            float Dot(double value) => RoundHalfTowardZero((float)value * (0.03937008F * graphics.DpiY));

            var text = NormalizeText(obj.Text);
            var x = Dot(obj.X);
            var y = Dot(obj.Y);
            var width = Dot(obj.Width);
            var height = Dot(obj.Height);
            using (var rotate = new Matrix())
            {
                // Rotates about the bottom-left corner of the box. Fill, border and text are all
                // drawn after this point, so they all turn together.
                rotate.RotateAt((float)obj.Rotation, new PointF(x, y + height));
                graphics.MultiplyTransform(rotate);
            }
            var style = (obj.FontBold ? FontStyle.Bold : FontStyle.Regular)
                | (obj.FontItalic ? FontStyle.Italic : FontStyle.Regular)
                | (obj.FontUnderline ? FontStyle.Underline : FontStyle.Regular)
                | (obj.FontStrikeout ? FontStyle.Strikeout : FontStyle.Regular);
            // A blank family name falls back to ResourceStrings.Text108, and the size is clamped
            // to at least 1 point.
            using (var font = new Font(String.IsNullOrWhiteSpace(obj.FontFamily) ? ResourceStrings.Text108() : obj.FontFamily,
                (float)Math.Max(1D, obj.FontSizePt), style))
            using (var brush = new SolidBrush(ParseColor(obj.TextColor, Color.Black)))
            {
                // Fill and border are drawn before the text so that the text paints over them.
                if (obj.FillEnabled)
                    using (var fill = new SolidBrush(ParseColor(obj.FillColor, Color.Transparent)))
                        graphics.FillRectangle(fill, x, y, width, height);
                if (obj.StrokeWidth > 0D)
                    using (var pen = new Pen(ParseColor(obj.StrokeColor, Color.Black), Dot(obj.StrokeWidth)))
                    {
                        var strokeStyle = obj.StrokeStyle;
                        // The named styles map to GDI dash styles, and any other value draws a
                        // solid line.
                        pen.DashStyle = strokeStyle == ResourceStrings.Text113() ? DashStyle.Dash
                            : strokeStyle == ResourceStrings.Text114() ? DashStyle.Dot
                            : strokeStyle == ResourceStrings.Text115() ? DashStyle.DashDot
                            : strokeStyle == ResourceStrings.Text116() ? DashStyle.DashDotDot
                            : DashStyle.Solid;
                        var pattern = GdiPageRenderer.ParseDashPattern(obj.StrokeDashPattern);
                        // A parsed pattern replaces the dash style when the style equals Text117,
                        // or when the pattern's first two entries are both positive.
                        if (pattern != null && (obj.StrokeStyle == ResourceStrings.Text117()
                            || (pattern.Length >= 2 && pattern[0] > 0 && pattern[1] > 0)))
                            pen.DashPattern = pattern;
                        graphics.DrawRectangle(pen, x, y, width, height);
                    }
                // Elastic text is stretched to fill the box instead of wrapping, and this branch
                // returns before the justified and plain paths.
                if (IsElasticOverflowing(obj))
                {
                    // The text is measured at a fixed 50-unit world size, the same em size
                    // AddString uses below, so the ratios of box to measured size are exact scale
                    // factors.
                    using (var fixedFont = new Font(font.Name, 50F, font.Style, GraphicsUnit.World))
                    {
                        var size = graphics.MeasureString(text, fixedFont);
                        // Stops drawing when the box or the measured text is empty, which also
                        // avoids dividing by zero below.
                        if (width <= 0 || height <= 0 || size.Width <= 0 || size.Height <= 0) return;
                        var targetHeight = font.GetHeight(graphics.DpiY);
                        // With FixedFontHeight the glyphs keep the font's real height and are
                        // shifted down within the box according to the vertical alignment.
                        if (obj.FixedFontHeight)
                        {
                            var alignment = obj.VerticalAlignment;
                            graphics.TranslateTransform(0, alignment == ResourceStrings.Text112() ? height - targetHeight
                                : alignment == ResourceStrings.Text73() || alignment == ResourceStrings.Text111() ? (height - targetHeight) / 2
                                : 0);
                        }
                        // For example, a 200-pixel-wide box and a measured width of 400 give
                        // scaleX = 0.5.
                        var scaleX = width / size.Width;
                        var scaleY = (obj.FixedFontHeight ? targetHeight : height) / size.Height;
                        graphics.ScaleTransform(scaleX, scaleY);
                        // MultiplyTransform prepends, so this matrix runs before the scale. Its
                        // translation is therefore divided by the scale factors so it lands at x,
                        // y after scaling. For vertical text, x is stretched and y is shrunk by
                        // the character count.
                        using (var layout = obj.TextVertical
                            ? new Matrix(text.Length, 0, 0, 1.0F / text.Length, x / scaleX, y / scaleY)
                            : new Matrix(1, 0, 0, 1, x / scaleX, y / scaleY))
                        {
                            graphics.MultiplyTransform(layout);
                            using (var format = new StringFormat { FormatFlags = obj.TextVertical ? StringFormatFlags.DirectionVertical : 0 })
                            using (var path = new GraphicsPath())
                            {
                                path.AddString(text, font.FontFamily, (int)font.Style, 50, new Point(0, 0), format);
                                graphics.FillPath(brush, path);
                                // The outline is drawn over the filled glyph path, and its width
                                // is also scaled by the transform.
                                if (obj.TextOutlineWidth > 0)
                                    using (var outline = new Pen(ParseColor(obj.TextOutlineColor, Color.Black), (float)obj.TextOutlineWidth))
                                        graphics.DrawPath(outline, path);
                            }
                        }
                    }
                    return;
                }
                // Justified text skips alignment and wrapping; it places each piece itself.
                if (obj.Justify)
                {
                    DrawJustify(graphics, obj, font, brush, x, y, width, height);
                    return;
                }
                var horizontal = obj.HorizontalAlignment;
                using (var format = new StringFormat
                {
                    Alignment = horizontal == ResourceStrings.Text73() ? StringAlignment.Center
                        : horizontal == ResourceStrings.Text109() ? StringAlignment.Far
                        : StringAlignment.Near,
                    LineAlignment = VerticalAlignment(obj),
                    FormatFlags = obj.TextVertical ? StringFormatFlags.DirectionVertical : 0
                })
                {
                    // For right-aligned horizontal text ending in Text27, the flags are replaced
                    // with MeasureTrailingSpaces so that trailing string is measured instead of
                    // dropped.
                    if (!obj.TextVertical && obj.HorizontalAlignment == ResourceStrings.Text109()
                        && text.EndsWith(ResourceStrings.Text27()))
                        format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
                    graphics.DrawString(text, font, brush, new RectangleF(x, y, width, height), format);
                }
            }
        }

        private static void DrawJustify(Graphics graphics, ReportObject obj, Font font, Brush brush,
            float x, float y, float width, float height)
        {
            // A null format means the top-aligned horizontal case, so the overload without a
            // format is used.
            DrawJustifiedLines(graphics, obj, font, x, y, width, height, (justifiedText, left, top, format) =>
            {
                if (format == null) graphics.DrawString(justifiedText, font, brush, left, top);
                else graphics.DrawString(justifiedText, font, brush, left, top, format);
            });
        }

        /// <summary>
        /// An elastic object overflows when it has text and it exceeds both limits. A limit of zero
        /// or less counts as exceeded; for example, a character limit of 10 with 12 characters
        /// passes that test.
        /// </summary>
        internal static bool IsElasticOverflowing(ReportObject obj)
        {
            // Registering the code pages provider is needed before GetEncoding(932) works on .NET
            // Core. It runs on each call.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return obj.Elastic
                && !string.IsNullOrEmpty(obj.Text)
                && (obj.ElasticOverCharacters <= 0 || obj.ElasticOverCharacters < obj.Text.Length)
                && (obj.ElasticOverBytes <= 0 || obj.ElasticOverBytes < Encoding.GetEncoding(932).GetByteCount(obj.Text));
        }

        /// <summary>
        /// Returns an empty string for null. Text that cannot be normalized, such as text with
        /// unpaired surrogates, is returned unchanged.
        /// </summary>
        internal static string NormalizeText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            try
            {
                return text.IsNormalized(NormalizationForm.FormC) ? text : text.Normalize(NormalizationForm.FormC);
            }
            catch (ArgumentException)
            {
                return text;
            }
        }

        internal static void DrawJustifiedLines(Graphics graphics, ReportObject obj, Font font, float x, float y, float width, float height,
            Action<string, float, float, StringFormat> draw)
        {
            // The set of characters that stick together is built from resource strings and the
            // object's excluded characters.
            var halfWidthCharacters = (obj.JustifyHalfWidth ? ResourceStrings.Text3() : ResourceStrings.Text198())
                + (obj.JustifyHalfWidthKana ? ResourceStrings.Text3() : ResourceStrings.Text199()) + obj.JustifyExcludedCharacters;
            var rawText = NormalizeText(obj.AutoJustifyEnds ? ResourceStrings.Text200() + obj.Text + ResourceStrings.Text200() : obj.Text);
            var pieces = new List<string>();
            // Splits the text into one piece per code point, keeping surrogate pairs together. A
            // character is appended to the previous piece when both it and that piece's first code
            // point are in the set. For example, if a and b are both in the set, "ab" stays one
            // piece.
            for (var index = 0; index < rawText.Length;)
            {
                var length = char.IsHighSurrogate(rawText[index]) && index + 1 < rawText.Length
                    && char.IsLowSurrogate(rawText[index + 1]) ? 2 : 1;
                var current = rawText.Substring(index, length);
                index += length;
                var last = pieces.Count == 0 ? null : pieces[pieces.Count - 1];
                var previous = last == null ? ResourceStrings.Text3()
                    : last.Substring(0, char.IsHighSurrogate(last[0])
                        && last.Length > 1 && char.IsLowSurrogate(last[1]) ? 2 : 1);
                if (halfWidthCharacters.AsSpan().Contains(current.AsSpan(), StringComparison.Ordinal) && pieces.Count > 0
                    && halfWidthCharacters.AsSpan().Contains(previous.AsSpan(), StringComparison.Ordinal)) pieces[pieces.Count - 1] += current;
                else pieces.Add(current);
            }
            // The em size in pixels; 12 pt at 96 DPI gives 16.
            var pieceSize = font.SizeInPoints / 72F * graphics.DpiY;
            // Estimates width without font metrics. Characters up to 127 or in 0xFF61–0xFF9F count
            // as half a piece, others count as a full piece, and a surrogate pair counts once. At
            // 16 px, "Ab" plus one other character measures 8 + 8 + 16 = 32.
            float measure(string value)
            {
                var number = 0F;
                for (var cursor = 0; cursor < value.Length; cursor++)
                {
                    var character = value[cursor];
                    number += character <= 127 || (character >= 0xFF61 && character <= 0xFF9F) ? pieceSize / 2 : pieceSize;
                    if (char.IsHighSurrogate(character) && cursor + 1 < value.Length && char.IsLowSurrogate(value[cursor + 1])) cursor++;
                }
                return number;
            }
            var contentWidth = measure(ResourceStrings.Text201()) + pieces.Sum(measure);
            // Padding of EndSpaceCount copies of Text27 is added at both ends of the content.
            var pieceWidth = measure(ResourceStrings.Text27()) * obj.EndSpaceCount;
            contentWidth += pieceWidth * 2;
            var extent = obj.TextVertical ? height : width;
            // The leftover extent is shared across the gaps between pieces. A single piece gets
            // spacing 0, which avoids dividing by zero.
            var spacing = pieces.Count > 1 ? (extent - contentWidth - 0.0023622047F * graphics.DpiY / 6 * pieceSize) / (pieces.Count - 1)
                + (pieceSize - 0.03937008F * graphics.DpiY / 6) / (pieces.Count - 1) : 0;
            using (var format = new StringFormat { LineAlignment = VerticalAlignment(obj) })
            {
                // Each piece starts after the end padding and the measured widths of all earlier
                // pieces, plus index × spacing.
                var offset = pieceWidth;
                for (var index = 0; index < pieces.Count; index++)
                {
                    if (index > 0) offset += measure(pieces[index - 1]);
                    var alignment = obj.VerticalAlignment;
                    var centered = alignment == ResourceStrings.Text73() || alignment == ResourceStrings.Text111();
                    // Vertical text advances along y, with x set by the alignment. Horizontal text
                    // advances along x, and for centered or bottom alignment y is set to the box
                    // middle or bottom.
                    if (obj.TextVertical)
                        draw(pieces[index], x + (centered ? width / 2 : alignment == ResourceStrings.Text112() ? width : 0),
                            y + index * spacing + offset, format);
                    else if (centered || alignment == ResourceStrings.Text112())
                        draw(pieces[index], x + index * spacing + offset,
                            y + (alignment == ResourceStrings.Text112() ? height : height / 2), format);
                    else
                        draw(pieces[index], x + index * spacing + offset, y, null);
                }
            }
        }

        /// <summary>
        /// Text73 and Text111 both map to centering, Text112 maps to the far edge, and anything
        /// else, including null, maps to near.
        /// </summary>
        private static StringAlignment VerticalAlignment(ReportObject obj)
        {
            var alignment = obj.VerticalAlignment;
            if (alignment == ResourceStrings.Text73() || alignment == ResourceStrings.Text111()) return StringAlignment.Center;
            if (alignment == ResourceStrings.Text112()) return StringAlignment.Far;
            return StringAlignment.Near;
        }

        /// <summary>
        /// Halves round toward zero: 2.5 gives 2 and 2.7 gives 3, while -2.5 gives -2 and -2.7
        /// gives -3.
        /// </summary>
        private static float RoundHalfTowardZero(float value)
        {
            var truncated = (int)value;
            var next = truncated + (value < 0 ? -1 : 1);
            return value < 0
                ? (value - truncated >= next - value ? truncated : next)
                : (value - truncated <= next - value ? truncated : next);
        }

        /// <summary>
        /// Decimal integers are tried first and read as packed ARGB values. Next, eight hex digits
        /// with an optional leading # are read as AARRGGBB, so "#80FF0000" is half-transparent red.
        /// Any other text goes to ColorTranslator.FromHtml.
        /// </summary>
        private static Color ParseColor(string value, Color fallback)
        {
            if (string.IsNullOrWhiteSpace(value)) return fallback;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                return Color.FromArgb(number);
            var rgba = value.TrimStart('#');
            if (rgba.Length == 8 && rgba.All(Uri.IsHexDigit)) return Color.FromArgb((int)Convert.ToUInt32(rgba, 16));
            return ColorTranslator.FromHtml(value);
        }
    }
}
