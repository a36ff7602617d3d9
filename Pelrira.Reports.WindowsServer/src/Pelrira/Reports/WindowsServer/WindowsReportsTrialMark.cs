/*
 * Draws a red "SAMPLE" mark, once through GDI+ and once into PDF content, only while the product
 * reports trial mode. Both paths start from the same geometry for the page size in millimetres and
 * restore the drawing state they change.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Pelrira.Reports.Maui.Engine.Licensing;
using Pelrira.Reports.Pdf;

namespace Pelrira.Reports.WindowsServer;

internal static class WindowsReportsTrialMark
{
    internal static void DrawGdi(Graphics graphics, double widthMm, double heightMm)
    {
        if (!ReportsProductInfo.IsTrial)
            return;

        var mark = ReportsTrialMark.Geometry(widthMm, heightMm);
        var state = graphics.Save();
        try
        {
            graphics.CompositingMode = CompositingMode.SourceOver;
            using var family = new FontFamily("Arial");
            // Size and position are scaled by 100/96; the cell ascent is subtracted because
            // AddString places the top of the text at the given point, which puts the baseline on
            // mark.Baseline.
            var emSize = (float)(mark.FontSize * 100.0 / 96.0);
            var ascent = emSize * family.GetCellAscent(FontStyle.Regular) / family.GetEmHeight(FontStyle.Regular);
            using var path = new GraphicsPath();
            using var format = (StringFormat)StringFormat.GenericTypographic.Clone();
            path.AddString("SAMPLE", family, 0, emSize, new PointF((float)(mark.X * 100.0 / 96.0), (float)(mark.Baseline * 100.0 / 96.0) - ascent), format);
            using var brush = new SolidBrush(Color.Red);
            graphics.FillPath(brush, path);
        }
        finally
        {
            graphics.Restore(state);
        }
    }

    internal static void DrawPdf(Contents contents, double widthMm, double heightMm)
    {
        if (!ReportsProductInfo.IsTrial)
            return;

        // Render the PDF-sized copy of the same vector mark, scaled by 0.75.
        var mark = ReportsTrialMark.Geometry(widthMm, heightMm);
        var fontSize = (float)(mark.FontSize * 0.75);
        contents.StateSave();
        try
        {
            contents.PdfFontName = "Arial";
            contents.SetGdiTextOpacity(255);
            // Text is drawn with an 18-point font under a scale transform, so positions are
            // divided by the scale: a font size of 48 gives 36 and a scale of 2, and an X of 100
            // becomes 75 / 2 - 2 = 35.5.
            var glyphScale = fontSize / 18f;
            contents.ScaleTransform(glyphScale, glyphScale);
            using var font = new Font("Arial", 18f, FontStyle.Regular, GraphicsUnit.Point);
            using var brush = new SolidBrush(Color.Red);
            contents.DrawString("SAMPLE", font, brush,
                (float)(mark.X * 0.75) / glyphScale - 1f - 1f,
                (float)(mark.Baseline * 0.75) / glyphScale - 18f + 1f + 1f);
        }
        finally
        {
            // Runs even when drawing throws, so the font name is cleared and the saved state
            // popped in every case.
            contents.PdfFontName = null;
            contents.StateLoad();
        }
    }
}
