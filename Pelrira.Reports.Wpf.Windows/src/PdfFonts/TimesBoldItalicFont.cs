/*
 * Defines the bold italic Type1 variant with fixed metrics: subtype and base name first, then a
 * descriptor whose FontName is read from BaseFont once that has been set.
 */
using App.Resources;
using Helpers;
using Pdf.Core;

namespace PdfFonts
{
    internal class TimesBoldItalicFont : StandardFont
    {
        /// <summary>
        /// Created once and shared by every instance.
        /// </summary>
        private static PdfName TIMES_ROMAN_BOLD_ITALIC = new PdfName(ResourceStrings.Text552());

        public TimesBoldItalicFont()
        {
            PdfFontDescriptor descriptor = new PdfFontDescriptor();
            this.SubType = PdfFont.TYPE1;
            this.BaseFont = TIMES_ROMAN_BOLD_ITALIC;
            this.FontDescriptor = descriptor;

            descriptor.FontName = BaseFont;
            descriptor.Flags = 32;
            // A nonzero angle, -16, with weight 700 separates this variant from the upright bold
            // one.
            descriptor.ItalicAngle = -16;
            descriptor.Ascent = 891;
            descriptor.Descent = -216;
            descriptor.CapHeight = 667;
            descriptor.AvgWidth = 412;
            descriptor.MaxWidth = 1948;
            descriptor.FontWeight = 700;
            descriptor.XHeight = 250;
            descriptor.Leading = 42;
            descriptor.StemV = 41;

            // Box width 1401 - (-547) = 1948 equals MaxWidth, and edge -216 matches Descent.
            descriptor.FontBBox = new PdfRectangle(-547, -216, 1401, 677);
        }
    }
}
