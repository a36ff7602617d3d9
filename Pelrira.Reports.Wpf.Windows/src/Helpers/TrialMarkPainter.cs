/*
 * Draws a red trial-mark string on a page only when ReportsProductInfo.IsTrial is set, either
 * through GDI+ or onto a PdfCanvas. Both paths take position and size from
 * ReportsTrialMark.Geometry and wrap their changes in save and restore, so the caller's drawing
 * state comes back unchanged.
 */
namespace Helpers;

using global::Pelrira.Reports.Maui.Engine.Licensing;
using global::App.Resources;

using System.Drawing;
using System.Drawing.Drawing2D;

internal static class TrialMarkPainter
{
    internal static void DrawTrialMarkGdi(Graphics graphics, double pageWidth, double pageHeight)
    {
        if (!ReportsProductInfo.IsTrial)
            return;

        TrialMarkGeometry geometry = ReportsTrialMark.Geometry(pageWidth, pageHeight);
        GraphicsState state = graphics.Save();
        try
        {
            graphics.CompositingMode = CompositingMode.SourceOver;
            using var family = new FontFamily(ResourceStrings.Text303());
            // Geometry values are scaled by 100/96 here, so a FontSize of 48 gives an emSize of
            // 50.
            float emSize = (float)(geometry.FontSize * 100.0 / 96.0);
            // Cell ascent over em height, times emSize, is the distance from the layout top to the
            // baseline; AddString places the layout top at the given point, so subtracting it puts
            // the baseline at geometry.Baseline.
            float baseline = emSize * family.GetCellAscent(FontStyle.Regular)
                / family.GetEmHeight(FontStyle.Regular);
            using var path = new GraphicsPath();
            using var format = (StringFormat)StringFormat.GenericTypographic.Clone();
            path.AddString(
                ResourceStrings.Text304(),
                family,
                (int)FontStyle.Regular,
                emSize,
                new PointF((float)(geometry.X * 100.0 / 96.0),
                    (float)(geometry.Baseline * 100.0 / 96.0) - baseline),
                format);
            using var brush = new SolidBrush(Color.Red);
            graphics.FillPath(brush, path);
        }
        finally
        {
            graphics.Restore(state);
        }
    }

    internal static void DrawTrialMarkPdf(PdfCanvas canvas, double pageWidth, double pageHeight)
    {
        if (!ReportsProductInfo.IsTrial)
            return;

        TrialMarkGeometry geometry = ReportsTrialMark.Geometry(pageWidth, pageHeight);
        // 0.75 is 72/96, so a FontSize of 32 becomes 24.
        var fontSizePt = (float)(geometry.FontSize * 0.75);
        canvas.Save();
        try
        {
            canvas.PdfFontName = ResourceStrings.Text303();
            canvas.SelectFont(255);
            // The font stays at 18pt and the canvas is scaled instead, so 24pt gives a scale of
            // 1.333; the coordinates below are divided by scale so the scaling maps them back to
            // the geometry position.
            float scale = fontSizePt / 18.0f;
            canvas.Scale(scale, scale);
            using var font = new Font(ResourceStrings.Text303(), 18f, FontStyle.Regular, GraphicsUnit.Point);
            using var brush = new SolidBrush(Color.Red);
            canvas.DrawString(ResourceStrings.Text304(), font, brush,
                (float)(geometry.X * 0.75) / scale - 1f - 1f,
                (float)(geometry.Baseline * 0.75) / scale - 18f + 1f + 1f);
        }
        finally
        {
            canvas.PdfFontName = null;
            canvas.Restore();
        }
    }
}
