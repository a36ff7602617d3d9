/*
 * Draws the trial watermark text in red when ReportsProductInfo.IsTrial is set, at the position
 * and size given by ReportsTrialMark.Geometry. It has two paths: a filled GDI+ path, or text in a
 * PDF page's content. The GDI+ path scales the geometry by 100/96 and the PDF path by 0.75. Each
 * path undoes its graphics-state changes in a finally block, even when drawing throws.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using App.Pdf.Strings;
using Pelrira.Reports.Maui.Engine.Licensing;

namespace App.Pdf;

/// <summary>
/// Draws the diagonal trial watermark, on GDI+ graphics or on a PDF page. Nothing is drawn on a
/// licensed install.
/// </summary>
static class TrialMarkRenderer
{
    /// <summary>Fills the watermark text as a red path on GDI+ graphics.</summary>
    internal static void DrawTrialMarkGdi(Graphics base_graphics, double pageWidthPt, double pageHeightPt)
    {
        if (!ReportsProductInfo.IsTrial) {
            return;
        }

        TrialMarkGeometry geometry = ReportsTrialMark.Geometry(pageWidthPt, pageHeightPt);
        GraphicsState state = base_graphics.Save();

        try {
            base_graphics.CompositingMode = CompositingMode.SourceOver;

            using FontFamily family = StringTable.GetString228().Length > 0 ? new FontFamily(StringTable.GetString228()) : FontFamily.GenericSansSerif;
            // The font size and position are scaled by 100/96, so a geometry font size of 48 gives
            // 50.
            float size = (float)(geometry.FontSize * 100.0 / 96.0);
            // The ascent is in the same units as size. Subtracting it from the baseline makes the
            // top of the line box, where AddString places the text, land so the baseline falls at
            // geometry.Baseline.
            float lineAscent = size * family.GetCellAscent(FontStyle.Regular) / family.GetEmHeight(FontStyle.Regular);
            using GraphicsPath path = new GraphicsPath();
            using StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
            path.AddString(StringTable.GetString229(), family, (int)FontStyle.Regular, size,
                new PointF((float)(geometry.X * 100.0 / 96.0), (float)(geometry.Baseline * 100.0 / 96.0) - lineAscent),
                format);
            using SolidBrush brush = new SolidBrush(Color.Red);
            base_graphics.FillPath(brush, path);
        } finally {
            base_graphics.Restore(state);
        }
    }

    /// <summary>Writes the watermark text in red into the PDF page content.</summary>
    internal static void DrawTrialMarkPdf(PdfGraphics2D content, double pageWidthPt, double pageHeightPt)
    {
        if (!ReportsProductInfo.IsTrial) {
            return;
        }

        TrialMarkGeometry geometry = ReportsTrialMark.Geometry(pageWidthPt, pageHeightPt);
        // The geometry is scaled by 0.75, so a font size of 48 gives 36.
        float size = (float)(geometry.FontSize * 0.75);
        content.ReferenceString();

        try {
            content.PdfFontName = StringTable.GetString228();
            content.SetExtGState(255);

            // An 18-point font is drawn and scaled up to the wanted size, so size 36 gives a scale
            // of 2. The origin is divided by the scale because it is given in the scaled space.
            float scale = size / 18.0f;
            content.Scale(scale, scale);
            using System.Drawing.Font font = new System.Drawing.Font(StringTable.GetString228(), 18.0f, FontStyle.Regular, GraphicsUnit.Point);
            using SolidBrush brush = new SolidBrush(Color.Red);
            // In scaled units, x is moved 2 to the left and y is reduced by 16. For example, X =
            // 400 with scale 2 gives 400 × 0.75 / 2 − 2 = 148.
            content.DrawTextLines(StringTable.GetString229(), font, brush,
                (float)(geometry.X * 0.75) / scale - 1.0f - 1.0f,
                (float)(geometry.Baseline * 0.75) / scale - 18.0f + 1f + 1f);
        } finally {
            // The font name is cleared before the state is restored, so later drawing on this page
            // does not use the watermark font.
            content.PdfFontName = null;
            content.RestoreState();
        }
    }
}
