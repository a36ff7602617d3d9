/*
 * Builds GDI+ pens for PDF stroking. Create sets the dash style only for a positive width.
 * QuantizeDashPitch then rescales the dash pattern so its pitch follows the stroke width rounded
 * to whole 600 dpi pixels, with a minimum of one pixel.
 */
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Pdf;
using Pelrira.Reports.WindowsServer;

namespace Pelrira.Reports.Wpf.Windows;

internal static class GdiPdfPen
{
  internal static void QuantizeDashPitch(Pen pen, ReportObject item)
  {
    if (pen.Width <= 0 || pen.DashStyle == DashStyle.Solid)
      return;
    // 線幅を600dpiの画素へ丸め（最小1画素）、実際の線幅との比で間隔を直す。
    float pixels = (float)item.StrokeWidth * 23.622047f;
    float whole = (float)Math.Truncate(pixels);
    float quantized = Math.Max(1f, whole + (pixels - whole > 0.5f ? 1 : 0));
    // For example, 0.3 mm gives 7.09 px, which rounds to 7 px, or 0.84 pt; a 0.85 pt pen then gets
    // a ratio of about 0.988.
    float ratio = quantized * 0.12f / pen.Width;
    float offset = pen.DashOffset;
    pen.DashPattern = pen.DashPattern.Select(value => value * ratio).ToArray();
    pen.DashOffset = offset * ratio;
  }

  internal static Pen Create(Color color, ReportObject item, float widthPoints)
  {
    var pen = new Pen(color, widthPoints);
    if (widthPoints > 0)
      GdiPageRenderer.ApplyDashStyle(pen, item);
    QuantizeDashPitch(pen, item);
    return pen;
  }
}
