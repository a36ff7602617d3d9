/*
 * Draws a report text object into PDF content through GDI+ shapes. Millimetre positions are
 * rounded to 600 dpi pixels and multiplied by 0.12 (72/600) to get points; the 1×1 bitmap at 600
 * dpi only supplies a Graphics for measuring. Draw saves the content state, rotates around the
 * box's bottom-left corner and fills and strokes the box. It may clip, then draws text either
 * stretched to the box as glyph paths or as justified runs laid out by
 * GdiTextLayoutRenderer.VisitJustifiedRuns, and restores the state in finally.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Pdf;

namespace Pelrira.Reports.Wpf.Windows;

/// <summary>様式を変えずにTextLayout.csの各出力方式を GDI+ / PDF に複写する。</summary>
internal static class GdiPdfTextLayoutRenderer
{
  internal static void Draw(Pelrira.Reports.Pdf.Contents contents, ReportObject o)
  {
    // Rounds mm×600/25.4 to the nearest pixel, with halves going toward zero: 10 mm gives 236.22
    // and then 236, 2.5 gives 2, and −2.5 gives −2.
    static float Pixel(double mm)
    {
      float value = (float)mm * 23.622047f;
      int floor = (int)value;
      int ceiling = floor + (value < 0 ? -1 : 1);
      return value < 0 ? value - floor >= ceiling - value ? floor : ceiling : value - floor <= ceiling - value ? floor : ceiling;
    }
    if (string.IsNullOrEmpty(o.Text))
      return;
    string drawText = GdiTextLayoutRenderer.NormalizeForDrawing(o.Text);
    using var bitmap = new Bitmap(1, 1);
    bitmap.SetResolution(600f, 600f);
    using var g = Graphics.FromImage(bitmap);
    g.PageUnit = GraphicsUnit.Pixel;
    g.TextRenderingHint = TextRenderingHint.SystemDefault;
    float x = Pixel(o.X), y = Pixel(o.Y), w = Pixel(o.Width), h = Pixel(o.Height);
    var style = (o.FontBold ? FontStyle.Bold : FontStyle.Regular) |
      (o.FontItalic ? FontStyle.Italic : FontStyle.Regular) |
      (o.FontUnderline ? FontStyle.Underline : FontStyle.Regular) |
      (o.FontStrikeout ? FontStyle.Strikeout : FontStyle.Regular);
    using var font = new Font(string.IsNullOrWhiteSpace(o.FontFamily) ? "Yu Gothic UI" : o.FontFamily!, (float)Math.Max(1, o.FontSizePt), style);
    using var brush = new SolidBrush(Parse(o.TextColor, Color.Black));
    contents.StateSave();
    try
    {
      if (o.Rotation != 0)
        contents.Rotate((float)o.Rotation, x * 0.12f, (y + h) * 0.12f);
      if (o.FillEnabled)
      {
        using var fill = new SolidBrush(Parse(o.FillColor, Color.Transparent));
        contents.SetGdiTextOpacity(fill.Color.A);
        contents.FillRectangle(fill, x * 0.12f, y * 0.12f,
          w * 0.12f, h * 0.12f);
      }
      if (o.StrokeWidth > 0)
      {
        using var pen = GdiPdfPen.Create(Parse(o.StrokeColor, Color.Black), o, (float)(o.StrokeWidth * 72 / 25.4));
        contents.SetGdiTextOpacity(pen.Color.A);
        using var path = new GraphicsPath();
        path.AddRectangle(new RectangleF(x * 0.12f, y * 0.12f, w * 0.12f, h * 0.12f));
        contents.DrawGdiImageFrame(pen, path);
      }
      // テキストだけを矩形でクリップする（枠線の内側へ食い込ませない）。
      if (o.PdfClipOverflow)
        contents.ClipGdiRectangle(new RectangleF(x * 0.12f, y * 0.12f, w * 0.12f, h * 0.12f));
      contents.SetGdiTextOpacity(brush.Color.A);
      if (GdiTextLayoutRenderer.IsElastic(o))
      {
        // Elastic text is measured at a 50-unit em, and a glyph path is built at the same em. The
        // path is scaled to fill w by h, or w by one line height when FixedFontHeight is set.
        if (w <= 0 || h <= 0) return;
        using var measure = new Font(font.Name, 50F, font.Style, GraphicsUnit.World);
        var size = g.MeasureString(drawText, measure);
        if (size.Width <= 0 || size.Height <= 0) return;
        float lineHeight = font.GetHeight(g);
        // With FixedFontHeight the single line is placed within h by VerticalAlignment; otherwise
        // it starts at the top.
        float top = o.FixedFontHeight ? o.VerticalAlignment switch
        { "Bottom" => h - lineHeight, "Middle" or "Center" => (h - lineHeight) / 2, _ => 0 } : 0;
        float scaleX = w / size.Width;
        float scaleY = (o.FixedFontHeight ? lineHeight : h) / size.Height;
        // Vertical text stacks along y, so the extent is redistributed by the character count, the
        // same way the GDI+ renderer's vertical matrix does it.
        if (o.TextVertical) { scaleX *= drawText.Length; scaleY /= drawText.Length; }
        using var baselinePath = new GraphicsPath();
        using (var format = new StringFormat { FormatFlags = o.TextVertical ? StringFormatFlags.DirectionVertical : 0 })
          baselinePath.AddString(drawText, font.FontFamily, (int)font.Style, 50, new Point(0, 0), format);
        // The path is in 600 dpi pixels; this turns it into points before the box translation and
        // the stretch.
        using var pdfToLogicalPoint = new Matrix(0.12f, 0, 0, 0.12f, 0, 0);
        baselinePath.Transform(pdfToLogicalPoint);
        contents.TranslateTransform(x * 0.12f, (y + top) * 0.12f);
        contents.ScaleTransform(scaleX, scaleY);
        contents.FillGdiGlyphPath(brush, baselinePath);
        if (o.TextOutlineWidth > 0)
          using (var outline = new Pen(Parse(o.TextOutlineColor, Color.Black), (float)o.TextOutlineWidth * 0.12f))
          { contents.SetGdiTextOpacity(outline.Color.A); contents.StrokeGdiGlyphPath(outline, baselinePath); }
        // Line breaks are removed from vertical text before it goes to GdiPdfSearchText.
        GdiPdfSearchText.Write(contents, o.TextVertical ? drawText.Replace("\r", "").Replace("\n", "") : drawText, font, 6f, o.TextVertical ? 3f : 0, 0, o.TextVertical);
        return;
      }
      if (o.Justify)
      {
        // A 100-point font drawn under a pdfScale transform reproduces the real size; for example,
        // 10.5 pt gives a pdfScale of 0.105.
        contents.PdfFontName = o.PdfFontFamily;
        contents.PdfDefaultFontName = o.FontFamily;
        using var pdfFont = new Font(font.FontFamily, 100, font.Style, GraphicsUnit.Point);
        float pdfScale = font.SizeInPoints / 100;
        GdiTextLayoutRenderer.VisitJustifiedRuns(g, o, font, x, y, w, h, (text, px, py, format) =>
        {
          if (text.Length > 0 && text.All(c => c == '\t')) return;
          // pdfSize is the cell ascent in 600 dpi pixels, so py + pdfSize is the baseline. Runs
          // arrive anchored at the middle or bottom for those alignments, so py is moved back to
          // the line top.
          float size = font.GetHeight(g), pdfSize = font.SizeInPoints / 72f * 600f * font.FontFamily.GetCellAscent(style) / font.FontFamily.GetEmHeight(style);
          py -= format?.LineAlignment switch { StringAlignment.Center => size / 2, StringAlignment.Far => size, _ => 0F };
          float offset = 1 + (int)(pdfFont.Size / 10);
          if (!GdiPdfTextLayer.CanUseWriterFont(contents, pdfFont, text))
          {
            // 埋め込み不能な字形だけグリフ経路にする。
            using var path = new GraphicsPath();
            using (var parentFormat = format == null ? new StringFormat() : (StringFormat)format.Clone())
              path.AddString(text, font.FontFamily, (int)font.Style, font.SizeInPoints / 72f * 600f, new PointF(px, py + format?.LineAlignment switch { StringAlignment.Center => size / 2, StringAlignment.Far => size, _ => 0 }), parentFormat);
            using (var scale = new Matrix(0.12f, 0, 0, 0.12f, 0, 0))
            { path.Transform(scale); contents.FillGdiGlyphPath(brush, path); }
            // The run also goes to GdiPdfTextLayer at its baseline in points.
            GdiPdfTextLayer.Write(contents, new System.Collections.Generic.List<GdiPdfTextLayer.Piece> { new GdiPdfTextLayer.Piece(text, px * 0.12f + font.SizeInPoints / 6, (py + pdfSize) * 0.12f, 0) }, font.SizeInPoints, false);
            return;
          }
          contents.StateSave();
          try
          {
            // Coordinates are divided by pdfScale because the scale is already in the transform.
            contents.ScaleTransform(pdfScale, pdfScale);
            contents.DrawString(text, pdfFont, brush, (px * 0.12f + font.SizeInPoints / 6) / pdfScale - offset,
              (py + pdfSize) * 0.12f / pdfScale - pdfFont.Size + offset);
          }
          finally { contents.StateLoad(); }
        });
        return;
      }
    }
    finally { contents.StateLoad(); }
  }

  /// <summary>
  /// Accepts a decimal ARGB integer. It also accepts eight hex digits read as AARRGGBB, with or
  /// without '#', such as #80FF0000 for semi-transparent red; anything else goes to
  /// ColorTranslator.FromHtml. Only null yields the fallback.
  /// </summary>
  static Color Parse(string? value, Color fallback)
  {
    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var color))
      return Color.FromArgb(color);
    // An unset colour gives the fallback.
    if (value == null) return fallback;
    var h = value.TrimStart('#');
    if (h.Length == 8 && h.All(Uri.IsHexDigit)) return Color.FromArgb((int)Convert.ToUInt32(h, 16));
    return ColorTranslator.FromHtml(value);
  }
}
