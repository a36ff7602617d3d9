/*
 * Defines the italic Type1 variant: the constructor sets the subtype and base name, then fills a
 * descriptor whose FontName repeats BaseFont after its assignment.
 */
using App.Resources;
using Helpers;
using Pdf.Core;

namespace PdfFonts
{
    internal class TimesItalicFont : StandardFont
    {
        /// <summary>
        /// Created once and shared by every instance.
        /// </summary>
        private static PdfName TIMES_ROMAN_ITALIC = new PdfName(ResourceStrings.Text551());

        public TimesItalicFont()
        {
            PdfFontDescriptor descriptor = new PdfFontDescriptor();
            this.SubType = PdfFont.TYPE1;
            this.BaseFont = TIMES_ROMAN_ITALIC;
            this.FontDescriptor = descriptor;

            descriptor.FontName = BaseFont;
            descriptor.Flags = 32;
            // Angle -16 with weight 400 marks this as the regular-weight slanted variant.
            descriptor.ItalicAngle = -16;
            descriptor.Ascent = 891;
            descriptor.Descent = -216;
            descriptor.CapHeight = 694;
            descriptor.AvgWidth = 402;
            descriptor.MaxWidth = 1831;
            descriptor.FontWeight = 400;
            descriptor.XHeight = 250;
            descriptor.Leading = 42;
            descriptor.StemV = 40;

            // Box width 1333 - (-498) = 1831 equals MaxWidth; edge -216 matches Descent and 694
            // matches CapHeight.
            descriptor.FontBBox = new PdfRectangle(-498, -216, 1333, 694);
        }
    }
}
