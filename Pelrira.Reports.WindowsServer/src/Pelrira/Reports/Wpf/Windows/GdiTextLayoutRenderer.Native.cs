/*
 * Draws a report text object directly on a GDI+ Graphics. Draw rebuilds the transform so DrawCore
 * can work in pixels at the Graphics' vertical DPI. DrawCore rotates, fills and strokes the box,
 * then draws the text stretched as a glyph path, as justified runs, or with a plain aligned
 * DrawString. IsElastic, NormalizeForDrawing and VisitJustifiedRuns are also called by the PDF
 * renderer, so both outputs lay out text the same way.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.WindowsServer;

namespace Pelrira.Reports.Wpf.Windows;

/// <summary>GDI+ canvas TextLayout のネイティブ描画。</summary>
internal static class GdiTextLayoutRenderer
{
  /// <summary>
  /// Printable ASCII and half-width CJK punctuation stay grouped in one justified run unless
  /// JustifyHalfWidth is set; the half-width katakana below are handled the same way unless
  /// JustifyHalfWidthKana is set.
  /// </summary>
  const string HalfWidth =
    " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~" +
    "｡｢｣､･";
  const string Kana =
    "ｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜｦﾝｧｨｩｪｫｬｭｮｯｰﾞﾟ";

  internal static void Draw(Graphics g, ReportObject item)
  {
    if (string.IsNullOrEmpty(item.Text))
      return;

    var original = g.Save();
    try
    {
      // Mapping three page points to device space gives the page-to-device affine matrix. That
      // matrix is appended to the world transform to give world-to-device.
      var origin = new[]
      {
        new PointF(0, 0),
        new PointF(1, 0),
        new PointF(0, 1)
      };
      g.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, origin);
      using var logicalMap = new Matrix(
        origin[1].X - origin[0].X,
        origin[1].Y - origin[0].Y,
        origin[2].X - origin[0].X,
        origin[2].Y - origin[0].Y,
        origin[0].X,
        origin[0].Y);
      using var deviceMap = g.Transform!;
      deviceMap.Multiply(logicalMap, MatrixOrder.Append);
      var e = deviceMap.Elements;
      // Dividing the linear part by DpiY/100 makes a DrawCore pixel land where a hundredth of an
      // inch would under the old mapping: 25.4 mm gives DpiY pixels, which is 100 units. The
      // translation is kept as it is.
      float scale = g.DpiY / 100f;
      using var standard = new Matrix(
        e[0] / scale,
        e[1] / scale,
        e[2] / scale,
        e[3] / scale,
        e[4],
        e[5]);
      g.PageUnit = GraphicsUnit.Pixel;
      g.PageScale = 1f;
      g.Transform = standard;
      DrawCore(g, item);
    }
    finally { g.Restore(original); }
  }

  static void DrawCore(Graphics g, ReportObject o)
  {
    float Pixel(double mm) => Near((float)mm * (0.03937008f * g.DpiY));
    string text = NormalizeForDrawing(o.Text);
    float x = Pixel(o.X), y = Pixel(o.Y), w = Pixel(o.Width), h = Pixel(o.Height);
    using var rotation = new Matrix();
    rotation.RotateAt((float)o.Rotation, new PointF(x, y + h));
    g.MultiplyTransform(rotation);
    var style = (o.FontBold ? FontStyle.Bold : FontStyle.Regular) |
      (o.FontItalic ? FontStyle.Italic : FontStyle.Regular) |
      (o.FontUnderline ? FontStyle.Underline : FontStyle.Regular) |
      (o.FontStrikeout ? FontStyle.Strikeout : FontStyle.Regular);
    using var font = new Font(string.IsNullOrWhiteSpace(o.FontFamily) ? "Yu Gothic UI" : o.FontFamily!, (float)Math.Max(1, o.FontSizePt), style);
    using var brush = new SolidBrush(ColorOf(o.TextColor, Color.Black));
    if (o.FillEnabled)
    {
      using var fill = new SolidBrush(ColorOf(o.FillColor, Color.Transparent));
      g.FillRectangle(fill, x, y, w, h);
    }
    if (o.StrokeWidth > 0)
    {
      using var pen = new Pen(ColorOf(o.StrokeColor, Color.Black), Pixel(o.StrokeWidth))
      {
        DashStyle = o.StrokeStyle switch
        {
          "Dash" => DashStyle.Dash,
          "Dot" => DashStyle.Dot,
          "DashDot" => DashStyle.DashDot,
          "DashDotDot" => DashStyle.DashDotDot,
          _ => DashStyle.Solid
        }
      };
      // An explicit dash pattern replaces the style for Custom, or for any style whose pattern
      // starts with a positive dash and a positive gap.
      var pattern = GdiPageRenderer.ParseDashPattern(o.StrokeDashPattern);
      if (pattern != null && (o.StrokeStyle == "Custom" || (pattern.Length >= 2 && pattern[0] > 0 && pattern[1] > 0)))
        pen.DashPattern = pattern;
      g.DrawRectangle(pen, x, y, w, h);
    }
    if (IsElastic(o))
    {
      using var measure = new Font(font.Name, 50F, font.Style, GraphicsUnit.World);
      var size = g.MeasureString(text, measure);
      if (w <= 0 || h <= 0 || size.Width <= 0 || size.Height <= 0) return;
      float height = font.GetHeight(g.DpiY);
      if (o.FixedFontHeight)
        g.TranslateTransform(0, o.VerticalAlignment is "Bottom" ? h - height : o.VerticalAlignment is "Center" or "Middle" ? (h - height) / 2 : 0);
      float scaleX = w / size.Width;
      float scaleY = (o.FixedFontHeight ? height : h) / size.Height;
      g.ScaleTransform(scaleX, scaleY);
      // MultiplyTransform prepends, so this translation is read in scaled space and is divided by
      // the scale. For example, x = 100 with scaleX 0.5 becomes 200 and lands back at 100.
      using var matrix = o.TextVertical ? new Matrix(text.Length, 0, 0, 1F / text.Length, x / scaleX, y / scaleY) : new Matrix(1, 0, 0, 1, x / scaleX, y / scaleY);
      g.MultiplyTransform(matrix);
      using var pathFormat = new StringFormat { FormatFlags = o.TextVertical ? StringFormatFlags.DirectionVertical : 0 };
      using var path = new GraphicsPath();
      path.AddString(text, font.FontFamily, (int)font.Style, 50, new Point(0, 0), pathFormat);
      g.FillPath(brush, path);
      if (o.TextOutlineWidth > 0)
        using (var pen = new Pen(ColorOf(o.TextOutlineColor, Color.Black), (float)o.TextOutlineWidth))
          g.DrawPath(pen, path);
      return;
    }
    if (o.Justify)
    {
      DrawJustified(g, o, font, brush, x, y, w, h);
      return;
    }
    using var format = new StringFormat
    {
      Alignment = o.HorizontalAlignment switch { "Center" => StringAlignment.Center, "Right" => StringAlignment.Far, _ => StringAlignment.Near },
      LineAlignment = Vertical(o),
      FormatFlags = o.TextVertical ? StringFormatFlags.DirectionVertical : 0
    };
    // Right-aligned horizontal text keeps its trailing spaces in the measured width; the flags
    // replaced here are zero for horizontal text.
    if (!o.TextVertical && o.HorizontalAlignment == "Right" && text.EndsWith(" "))
      format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
    g.DrawString(text, font, brush, new RectangleF(x, y, w, h), format);
  }

  static void DrawJustified(Graphics g, ReportObject o, Font font, Brush brush, float x, float y, float width, float height)
  {
    VisitJustifiedRuns(g, o, font, x, y, width, height, (text, px, py, format) =>
    {
      if (format == null) g.DrawString(text, font, brush, px, py);
      else g.DrawString(text, font, brush, px, py, format);
    });
  }

  /// <summary>
  /// Text is elastic only when the flag is set and the text exceeds each positive threshold. It
  /// needs more characters than ElasticOverCharacters and more Shift_JIS bytes than
  /// ElasticOverBytes; code page 932 needs the code-pages provider. For example, "ABあ" is 3
  /// characters and 4 bytes.
  /// </summary>
  internal static bool IsElastic(ReportObject o)
  {
    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    return o.Elastic && !string.IsNullOrEmpty(o.Text) &&
      ((o.ElasticOverCharacters <= 0 || o.ElasticOverCharacters < o.Text.Length) &&
       (o.ElasticOverBytes <= 0 || o.ElasticOverBytes < Encoding.GetEncoding(932).GetByteCount(o.Text)));
  }

  /// <summary>
  /// Returns the NFC form. Null gives an empty string, and text that Normalize rejects with
  /// ArgumentException, such as a lone surrogate, comes back unchanged.
  /// </summary>
  internal static string NormalizeForDrawing(string? text)
  {
    if (string.IsNullOrEmpty(text))
      return text ?? string.Empty;
    try
    {
      return text.IsNormalized(NormalizationForm.FormC)
        ? text
        : text.Normalize(NormalizationForm.FormC);
    }
    catch (ArgumentException) { return text; }
  }

  /// <summary>
  /// Splits the text into runs and hands each run and its position to draw. A run is one character
  /// or surrogate pair, except that a non-justified character joins the previous run when that
  /// run's first unit is also non-justified. With half-width characters unjustified, "ABあC" gives
  /// AB, あ and C.
  /// </summary>
  internal static void VisitJustifiedRuns(Graphics g, ReportObject o, Font font, float x, float y, float width, float height, Action<string, float, float, StringFormat?> draw)
  {
    var plain = (o.JustifyHalfWidth ? "" : HalfWidth) + (o.JustifyHalfWidthKana ? "" : Kana) + o.JustifyExcludedCharacters;
    var text = NormalizeForDrawing(o.AutoJustifyEnds ? "\u3000" + o.Text + "\u3000" : o.Text);
    var chars = new List<string>();
    for (int i = 0; i < text.Length;)
    {
      int n = char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]) ? 2 : 1;
      var s = text.Substring(i, n);
      i += n;
      var previous = chars.Count == 0 ? "" : chars[^1][..(char.IsHighSurrogate(chars[^1][0]) && chars[^1].Length > 1 && char.IsLowSurrogate(chars[^1][1]) ? 2 : 1)];
      if (plain.Contains(s, StringComparison.Ordinal) && chars.Count > 0 && plain.Contains(previous, StringComparison.Ordinal))
        chars[^1] += s;
      else chars.Add(s);
    }
    // pt is the em in pixels at DpiY. Cb estimates a run's advance as half an em for ASCII and
    // U+FF61–FF9F and a full em otherwise, counting a surrogate pair once.
    float pt = font.SizeInPoints / 72f * g.DpiY;
    float Cb(string s)
    {
      float sum = 0;
      for (int k = 0; k < s.Length; k++)
      {
        char c = s[k];
        sum += c <= 127 || (c >= 0xFF61 && c <= 0xFF9F) ? pt / 2 : pt;
        if (char.IsHighSurrogate(c) && k + 1 < s.Length && char.IsLowSurrogate(s[k + 1]))
          k++;
      }
      return sum;
    }
    // The total adds one extra full-width character and EndSpaceCount half-em spaces at each end.
    // Offset spreads what is left of the box over the gaps between runs; a single run gets no
    // offset.
    float total = Cb("あ") + chars.Sum(Cb);
    float end = Cb(" ") * o.EndSpaceCount;
    total += end * 2;
    float area = o.TextVertical ? height : width;
    float offset = chars.Count <= 1 ? 0 : (area - total - 0.0023622047f * g.DpiY / 6 * pt) / (chars.Count - 1) + (pt - 0.03937008f * g.DpiY / 6) / (chars.Count - 1);
    using var format = new StringFormat { LineAlignment = Vertical(o) };
    // Each run starts after the leading end spaces, the widths of the earlier runs and i gaps.
    // Top-aligned horizontal runs pass no format.
    float position = end;
    for (int i = 0; i < chars.Count; i++)
    {
      if (i > 0)
        position += Cb(chars[i - 1]);
      if (o.TextVertical)
        draw(chars[i], x + (o.VerticalAlignment is "Center" or "Middle" ? width / 2 : o.VerticalAlignment == "Bottom" ? width : 0), y + i * offset + position, format);
      else if (o.VerticalAlignment is "Center" or "Middle" or "Bottom")
        draw(chars[i], x + i * offset + position, y + (o.VerticalAlignment == "Bottom" ? height : height / 2), format);
      else draw(chars[i], x + i * offset + position, y, null);
    }
  }

  static StringAlignment Vertical(ReportObject o) => o.VerticalAlignment switch { "Center" or "Middle" => StringAlignment.Center, "Bottom" => StringAlignment.Far, _ => StringAlignment.Near };
  /// <summary>
  /// Rounds to the nearest integer with halves going toward zero: 2.5 gives 2 and −2.7 gives −3.
  /// </summary>
  static float Near(float v) { int f = (int)v; int c = f + (v < 0 ? -1 : 1); return v < 0 ? v - f >= c - v ? f : c : v - f <= c - v ? f : c; }
  /// <summary>
  /// Blank or null gives the fallback; otherwise the value is read as a decimal ARGB integer, as
  /// AARRGGBB hex, or through ColorTranslator.FromHtml.
  /// </summary>
  static Color ColorOf(string? value, Color fallback)
  {
    if (string.IsNullOrWhiteSpace(value)) return fallback;
    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int color)) return Color.FromArgb(color);
    var h = value.TrimStart('#');
    if (h.Length == 8 && h.All(Uri.IsHexDigit)) return Color.FromArgb((int)Convert.ToUInt32(h, 16));
    return ColorTranslator.FromHtml(value);
  }
}
