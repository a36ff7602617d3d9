/*
 * Draws one report object's box and text onto a PdfCanvas by measuring text with GDI+ at 600 dpi
 * and converting every coordinate to points with the factor 0.12 (72/600). PaintReportObject
 * converts the object's millimetre geometry to 600 dpi units. It then paints the optional fill and
 * stroke. For text it takes one of two routes: elastic text is stretched to fit the box, and
 * justified text is drawn line by line through a callback that ReportTextPainter invokes.
 * StrokeHelper builds the border pen and rescales its dash pattern. ObjectPageRaster owns a bitmap
 * together with its pixel offset and dpi.
 */
using App.Resources;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Wpf.Windows;
using Pdf.Core;
using SkiaSharp;
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;

namespace Helpers
{
    internal static class ReportPainter
    {
        internal static void PaintReportObject(PdfCanvas contents, ReportObject reportObject)
        {
            if (string.IsNullOrEmpty(reportObject.Text))
                return;
            var text = ReportTextPainter.NormalizeText(reportObject.Text);
            // A 1x1 bitmap at 600 dpi exists only to supply a Graphics whose pixel units match the
            // 600 dpi box coordinates used for measuring.
            using var bitmap = new System.Drawing.Bitmap(1, 1);
            bitmap.SetResolution(600, 600);
            using var g = System.Drawing.Graphics.FromImage(bitmap);
            g.PageUnit = System.Drawing.GraphicsUnit.Pixel;
            g.TextRenderingHint = TextRenderingHint.SystemDefault;
            // Box edges are converted from millimetres to 600 dpi units here; each later use
            // multiplies by 0.12 to get points.
            var left = ToHundredthsMm(reportObject.X);
            var top = ToHundredthsMm(reportObject.Y);
            var width = ToHundredthsMm(reportObject.Width);
            var height = ToHundredthsMm(reportObject.Height);
            var style = (reportObject.FontBold ? System.Drawing.FontStyle.Bold : 0) |
                (reportObject.FontItalic ? System.Drawing.FontStyle.Italic : 0) |
                (reportObject.FontUnderline ? System.Drawing.FontStyle.Underline : 0) |
                (reportObject.FontStrikeout ? System.Drawing.FontStyle.Strikeout : 0);
            // Font size is clamped to at least 1 point, so a zero or negative size still yields a
            // usable font.
            using var font = new System.Drawing.Font(string.IsNullOrWhiteSpace(reportObject.FontFamily) ? "MS Sans Serif" : reportObject.FontFamily,
                (Single)Math.Max(1, reportObject.FontSizePt), style);
            using var brush = new System.Drawing.SolidBrush(ParseColor(reportObject.TextColor));
            // Every exit path, including the early returns, reaches the finally block, so
            // rotation, translation and scaling never leak past this object.
            contents.Save();
            try
            {
                // The rotation pivot is the box's bottom-left corner, given in points.
                if(reportObject.Rotation!=0)
                    contents.RotateAround((Single)reportObject.Rotation,left*0.12f,(top+height)*0.12f);
                if(reportObject.FillEnabled)
                    using(var fill=new System.Drawing.SolidBrush(ParseColor(reportObject.FillColor))) {
                        // Each paint operation is preceded by a SelectFont call carrying the alpha
                        // of that operation's colour.
                        contents.SelectFont(fill.Color.A);
                        contents.FillRectangle(fill,left*0.12f,top*0.12f,width*0.12f,height*0.12f);
                    }
                if(reportObject.StrokeWidth>0)
                    using(var pen=StrokeHelper.CreatePen(ParseColor(reportObject.StrokeColor),reportObject,(Single)(reportObject.StrokeWidth*72/25.4))) {
                        contents.SelectFont(pen.Color.A);
                        using var path=new System.Drawing.Drawing2D.GraphicsPath();
                        path.AddRectangle(new System.Drawing.RectangleF(left*0.12f,top*0.12f,width*0.12f,height*0.12f));
                        contents.DrawClosedPath(pen,path);
                    }
                if (reportObject.PdfClipOverflow) contents.FillRectangleArea(new System.Drawing.RectangleF(left * 0.12f, top * 0.12f, width * 0.12f, height * 0.12f));
                contents.SelectFont(brush.Color.A);
                // Elastic text is built as a glyph outline and scaled so it fills the box, so the
                // font size only sets the glyph shapes.
                if (ReportTextPainter.IsElasticOverflowing(reportObject))
                {
                    // An empty box or unmeasurable text returns here to avoid division by zero or
                    // infinite scale factors.
                    if (width <= 0 || height <= 0) return;
                    // Measuring at a 50-unit world size matches the em size used for the path
                    // below, so the ratios computed next apply to that path.
                    using var refFont = new System.Drawing.Font(font.Name, 50, font.Style, System.Drawing.GraphicsUnit.World);
                    var measured = g.MeasureString(text, refFont);
                    if (measured.Width <= 0 || measured.Height <= 0) return;
                    // The font's line height in the 600 dpi drawing units of the box.
                    var refTextHeight = font.GetHeight(g);
                    // The vertical offset applies only with FixedFontHeight: one alignment value
                    // moves the text down by the full spare height, two others by half, and any
                    // other value leaves it at the top; for example, height 300 and line height
                    // 100 give 200 or 100.
                    var verticalSpace=reportObject.FixedFontHeight ? (reportObject.VerticalAlignment==ResourceStrings.Text112() ? height-refTextHeight : reportObject.VerticalAlignment==ResourceStrings.Text111() || reportObject.VerticalAlignment==ResourceStrings.Text73() ? (height-refTextHeight)/2 : 0) : 0;
                    // Example: a 472-unit (20 mm) box and a measured width of 236 give scaleX 2.
                    var scaleX = width / measured.Width;
                    var scaleY = (reportObject.FixedFontHeight ? refTextHeight : height) / measured.Height;
                    // Vertical text stacks the characters, so the horizontal scale is multiplied
                    // by the character count and the vertical scale is divided by it.
                    if (reportObject.TextVertical) {scaleX*=text.Length; scaleY/=text.Length;}
                    using var path = new System.Drawing.Drawing2D.GraphicsPath();
                    using var format = new System.Drawing.StringFormat { FormatFlags=reportObject.TextVertical ? System.Drawing.StringFormatFlags.DirectionVertical : 0 };
                    path.AddString(text, font.FontFamily, (Int32)font.Style, 50, new System.Drawing.Point(0, 0), format);
                    // The path is made at the origin and converted to points here, so the
                    // Translate and Scale that follow alone place it in the box.
                    using var matrix = new System.Drawing.Drawing2D.Matrix(0.12f, 0, 0, 0.12f, 0, 0);
                    path.Transform(matrix);
                    contents.Translate(left * 0.12f, (top+verticalSpace) * 0.12f);
                    contents.Scale(scaleX, scaleY);
                    contents.FillPathWithRule(brush, path);
                    if(reportObject.TextOutlineWidth>0)
                    using(var pen=new System.Drawing.Pen(ParseColor(reportObject.TextOutlineColor),(Single)reportObject.TextOutlineWidth*0.12f)) {
                        contents.SelectFont(pen.Color.A);
                        contents.StrokeAndFillPath(pen,path);
                    }
                    LineDrawer.DrawTextLine(contents, reportObject.TextVertical ? text.Replace(ResourceStrings.Text4(),string.Empty).Replace(ResourceStrings.Text5(),string.Empty) : text,
                        font, 6f,
                        reportObject.TextVertical ? 3f : 0, 0, reportObject.TextVertical);
                    // Returning here keeps elastic text from also passing through the justified
                    // route.
                    return;
                }
                if (reportObject.Justify)
                {
                    // The canvas records both font names before any line is drawn through the
                    // callback.
                    contents.PdfFontName = reportObject.PdfFontFamily;
                    contents.PdfDefaultFontName = reportObject.FontFamily;
                    // A 100-point reference font is drawn under a canvas scale of pdfScale, which
                    // gives the real size.
                    using var pdfFont = new System.Drawing.Font(font.FontFamily, 100f, font.Style, System.Drawing.GraphicsUnit.Point);
                    Single pdfScale;
                    // Called by DrawJustifiedLines once per line with 600 dpi coordinates. It
                    // writes real PDF text when TrySelectFont succeeds, and otherwise fills a
                    // glyph outline.
                    void DrawPdfText(String value, Single lineLeft, Single lineTop, System.Drawing.StringFormat format) {
                        // Lines made only of tabs produce no output, but an empty string still
                        // goes on.
                        if(value.Length>0 && value.All(character => character == '\t')) return;
                        var lineHeight = font.GetHeight(g);
                        // The ascent in 600 dpi units: size/72×600 scaled by cell ascent over em
                        // height; at 12 pt that is 100 units times the ascent ratio.
                        var baselineOffset = font.SizeInPoints / 72f * 600f * font.FontFamily.GetCellAscent(style) / font.FontFamily.GetEmHeight(style);
                        // The top is pulled up by half the line height for Center or the full
                        // height for Far; a null format shifts nothing.
                        lineTop-=format?.LineAlignment switch
                        {
                            System.Drawing.StringAlignment.Center => lineHeight / 2,
                            System.Drawing.StringAlignment.Far => lineHeight,
                            _ => 0
                        };
                        // With the 100-point reference font this is 1 + 10 = 11.
                        var padding = 1 + (Int32)(pdfFont.Size / 10);
                        if (!PdfTextWriter.TrySelectFont(contents, pdfFont, value))
                        {
                            using var path = new System.Drawing.Drawing2D.GraphicsPath();
                            // The format is cloned so the using block disposes only its own copy
                            // and never the caller's.
                            using var stringFormat = format == null ? new System.Drawing.StringFormat() : (System.Drawing.StringFormat)format.Clone();
                            path.AddString(value, font.FontFamily, (Int32)font.Style,
                                (font.SizeInPoints / 72f) * 600,
                                new System.Drawing.PointF(lineLeft, lineTop + (format?.LineAlignment switch
                                {
                                    System.Drawing.StringAlignment.Center => lineHeight / 2,
                                    System.Drawing.StringAlignment.Far => lineHeight,
                                    _ => 0
                                })), stringFormat);
                            using var matrix = new System.Drawing.Drawing2D.Matrix(.12f, 0, 0, .12f, 0, 0);
                            path.Transform(matrix);
                            contents.FillPathWithRule(brush, path);
                            // After the outline, the line is also passed to WriteGlyphs as a
                            // single run placed at the baseline.
                            PdfTextWriter.WriteGlyphs(contents,
                                new SingleItemList<PdfTextWriter.GlyphRun>(new PdfTextWriter.GlyphRun(value, lineLeft * 0.12f + font.SizeInPoints / 6,
                                (lineTop + baselineOffset) * 0.12f, 0f)), font.SizeInPoints, false);
                            return;
                        }
                        contents.Save();
                        try {
                            // Coordinates inside this scaled space are divided by pdfScale, so the
                            // text lands at the unscaled point position.
                            contents.Scale(pdfScale,pdfScale);
                            contents.DrawString(value, pdfFont, brush,
                            (lineLeft * 0.12f + font.SizeInPoints / 6) / pdfScale - padding,
                            (lineTop + baselineOffset) * 0.12f / pdfScale - pdfFont.Size + padding);
                        }
                        finally { contents.Restore(); }
                    }
                    // pdfScale must be set before DrawJustifiedLines can invoke the callback that
                    // reads it; a 12-point font gives 0.12.
                    pdfScale = font.SizeInPoints / 100f;
                    ReportTextPainter.DrawJustifiedLines(g, reportObject, font, left, top, width, height, DrawPdfText);
                    return;
                }
                // Text that is neither elastic nor justified gets no text drawing here, only the
                // fill and stroke above.
                return;
            }
            finally { contents.Restore(); }
        }
        /// <summary>
        /// An integer string becomes a 32-bit ARGB value, so "255" gives blue with alpha 0. Eight
        /// hex digits, with or without '#', are read as AARRGGBB, for example "#FF0000FF" is opaque
        /// blue. Anything else goes to ColorTranslator.FromHtml.
        /// </summary>
        private static System.Drawing.Color ParseColor(String value)
        {
            if (Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var delphiColor))
                return System.Drawing.Color.FromArgb(delphiColor);
            var hex = value.TrimStart('#');
            if (hex.Length == 8 && hex.All(Uri.IsHexDigit))
                return System.Drawing.Color.FromArgb((Int32)Convert.ToUInt32(hex, 16));
            return System.Drawing.ColorTranslator.FromHtml(value);
        }
        /// <summary>
        /// Multiplies by 23.622047 (600/25.4), turning millimetres into 600 dpi units, then rounds
        /// to the nearest integer with halves going toward zero: 10 mm gives 236.22 and then 236,
        /// and -2.5 gives -2.
        /// </summary>
        internal static Single ToHundredthsMm(Double millimetres)
        {
            var value = (Single)millimetres * 23.622047f;
            var truncated = (Int32)value;
            var away = truncated + (value < 0 ? -1 : 1);
            return value < 0 ? (value - truncated >= away - value ? truncated : away) : (value - truncated <= away - value ? truncated : away);
        }
    }
    /// <summary>
    /// CreatePen applies ApplyStrokeStyle first and ApplyDashScale second, so a dash pattern is set
    /// before it is rescaled.
    /// </summary>
    internal static class StrokeHelper
    {
        /// <summary>
        /// Solid or zero-width pens return unchanged. Otherwise the stroke width is rounded to
        /// whole 600 dpi units (minimum 1) and converted to points, and the dash pattern and offset
        /// are scaled by its ratio to the pen width. For example, 0.5 mm gives 12 units and 1.44
        /// pt, against a pen of 1.417 pt, so the ratio is about 1.016.
        /// </summary>
        internal static void ApplyDashScale(System.Drawing.Pen pen, ReportObject reportObject)
        {
            if(pen.Width<=0 || pen.DashStyle==System.Drawing.Drawing2D.DashStyle.Solid) return;
            var drawingUnits=(Single)reportObject.StrokeWidth*23.622047f;
            var truncated=Math.Truncate(drawingUnits);
            var width=Math.Max(1,(Single)truncated+(drawingUnits-truncated>0.5?1:0));
            var ratio=width*.12f/pen.Width;
            var offset=pen.DashOffset;
            pen.DashPattern=pen.DashPattern.Select(length=>length*ratio).ToArray();
            pen.DashOffset=offset*ratio;
        }
        internal static System.Drawing.Pen CreatePen(System.Drawing.Color color,ReportObject reportObject,Single width)
        {
            var pen=new System.Drawing.Pen(color,width);
            if(width>0) GdiPageRenderer.ApplyStrokeStyle(pen,reportObject);
            ApplyDashScale(pen,reportObject);
            return pen;
        }
    }
}

namespace Pelrira.Reports.Wpf.Windows
{
    /// <summary>
    /// Owns the bitmap it wraps: Dispose releases it, so callers must not use Bitmap afterwards.
    /// </summary>
    public sealed class ObjectPageRaster : IDisposable
    {
        internal ObjectPageRaster(System.Drawing.Bitmap bitmap, Int32 pixelLeft, Int32 pixelTop, Single dpi)
        { Bitmap = bitmap; PixelLeft = pixelLeft; PixelTop = pixelTop; Dpi = dpi; }
        public System.Drawing.Bitmap Bitmap { get; } public Int32 PixelLeft { get; } public Int32 PixelTop { get; } public Single Dpi { get; }
        public void Dispose() => Bitmap.Dispose();
    }
}
