/*
 * Defines the regular upright Type1 variant: subtype and base name are set first, then a
 * descriptor takes fixed metrics and copies BaseFont as its FontName.
 */
using App.Resources;
using Helpers;
using Pdf.Core;

namespace PdfFonts
{
    internal class TimesRomanFont : StandardFont
    {
        /// <summary>
        /// Created once and shared by every instance.
        /// </summary>
        private static PdfName TIMES_ROMAN = new PdfName(ResourceStrings.Text549());

        public TimesRomanFont()
        {
            PdfFontDescriptor descriptor = new PdfFontDescriptor();
            this.SubType = PdfFont.TYPE1;
            this.BaseFont = TIMES_ROMAN;
            this.FontDescriptor = descriptor;

            descriptor.FontName = BaseFont;
            descriptor.Flags = 32;
            // Angle 0 with weight 400 marks the upright regular-weight variant.
            descriptor.ItalicAngle = 0;
            descriptor.Ascent = 891;
            descriptor.Descent = -216;
            descriptor.CapHeight = 693;
            descriptor.AvgWidth = 401;
            descriptor.MaxWidth = 2568;
            descriptor.FontWeight = 400;
            descriptor.XHeight = 250;
            descriptor.Leading = 42;
            descriptor.StemV = 40;

            // Box width 2000 - (-568) = 2568 equals MaxWidth; edge -216 matches Descent and 693
            // matches CapHeight.
            descriptor.FontBBox = new PdfRectangle(-568, -216, 2000, 693);
        }
    }
}
