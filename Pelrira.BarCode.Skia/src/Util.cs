using System;
using SkiaSharp;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// Drawing helpers shared by the barcode classes: the no-blur block around the bars, the trial
    /// marks and SVG colour text.
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// Size of the 1-D trial text.
        /// </summary>
        private const float TrialTextSize = 12.0f;

        /// <summary>
        /// The trial text, made from the two trial characters of ProductInfo. It is drawn while
        /// ProductInfo.isLicensed() is false, which it always is in this build.
        /// </summary>
        private static string TrialText()
        {
            return new string(new char[] { (char)ProductInfo.GetTrialChar1(), (char)ProductInfo.GetTrialChar2() });
        }

        /// <summary>
        /// Marks the start of bar drawing that must keep hard pixel edges. MauiGraphics paints
        /// rectangles and text with antialiasing off already (its paints never turn it on), so
        /// there is no state to switch here.
        /// </summary>
        internal static void BeginNoBlur(MauiGraphics g)
        {
        }

        /// <summary>
        /// The end of a BeginNoBlur block; nothing to restore.
        /// </summary>
        internal static void EndNoBlur(MauiGraphics g)
        {
        }

        /// <summary>
        /// The 1-D trial text in red with its top left at (x, y).
        /// </summary>
        internal static void DrawRedText(MauiGraphics g, float x, float y)
        {
            if (ProductInfo.isLicensed()) return;
            g.DrawString(TrialText(), new PelriraFont { Name = "Roboto-Regular", Size = TrialTextSize, Style = FontStyle.Bold }, SKColors.Red, x, y);
        }

        /// <summary>
        /// The large, faint 2-D trial mark over the symbol area.
        /// </summary>
        internal static void DrawTrialMark2D(MauiGraphics g, float x, float y, float width, float height)
        {
            if (ProductInfo.isLicensed()) return;
            g.DrawTrialMark2D(TrialText(), x, y, width, height);
        }

        /// <summary>
        /// Text size at which the trial mark fills 80 % of the area's width without passing 80 %
        /// of its height, and at least minSize. widthPerUnit is the text width per unit of size.
        /// E.g. 100 by 100 with 1.2 per unit gives 66.7.
        /// </summary>
        internal static float TrialMark2DEmSize(float width, float height, float widthPerUnit, float minSize)
        {
            float size = Math.Min(width * 0.8f / widthPerUnit, height * 0.8f);
            return size < minSize ? minSize : size;
        }

        /// <summary>
        /// "#rrggbb" for an SVG fill, or "none" for a fully transparent colour.
        /// </summary>
        internal static string ColorToSvgString(SKColor color)
        {
            if (color.Alpha == 0) return "none";
            return string.Format("#{0:x2}{1:x2}{2:x2}", color.Red, color.Green, color.Blue);
        }

        /// <summary>
        /// The 1-D trial text as an SVG text element with its baseline at (x, y).
        /// </summary>
        internal static string GetTrialTextSvgElement(float x, float y)
        {
            if (ProductInfo.isLicensed()) return string.Empty;
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "  <text x=\"{0}\" y=\"{1}\" font-family=\"Roboto\" font-size=\"{2}\" font-weight=\"bold\" fill=\"#ff0000\">{3}</text>\n",
                x, y, TrialTextSize, System.Security.SecurityElement.Escape(TrialText()));
        }

        /// <summary>
        /// The 2-D trial mark as an SVG text element centred on the symbol area.
        /// </summary>
        internal static string GetTrialTextSvgElement2D(float x, float y, float width, float height)
        {
            if (ProductInfo.isLicensed()) return string.Empty;
            string text = TrialText();
            float size;
            using (var font = new SKFont())
            {
                // Measured at 100 with the default face to get the width per unit of size.
                font.Size = 100f;
                size = TrialMark2DEmSize(width, height, font.MeasureText(text) / 100f, 8f);
            }
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "  <text x=\"{0}\" y=\"{1}\" font-family=\"Roboto\" font-size=\"{2}\" font-weight=\"bold\" fill=\"#ff0000\" fill-opacity=\"0.3\" text-anchor=\"middle\" dominant-baseline=\"central\">{3}</text>\n",
                x + width / 2, y + height / 2, size, System.Security.SecurityElement.Escape(text));
        }
    }
}
