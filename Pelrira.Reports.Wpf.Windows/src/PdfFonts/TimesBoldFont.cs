/*
 * Defines a Type1 font with fixed metrics: the constructor sets the subtype and base name, then
 * fills a descriptor. FontName is read from BaseFont after that is assigned, so both carry the
 * same static name.
 */
using App.Resources;
using Helpers;
using Pdf.Core;

namespace PdfFonts
{
    internal class TimesBoldFont : StandardFont
    {
        /// <summary>
        /// Created once and shared by every instance.
        /// </summary>
        private static PdfName TIMES_ROMAN_BOLD = new PdfName(ResourceStrings.Text550());

        public TimesBoldFont()
        {
            PdfFontDescriptor descriptor = new PdfFontDescriptor();
            this.SubType = PdfFont.TYPE1;
            this.BaseFont = TIMES_ROMAN_BOLD;
            this.FontDescriptor = descriptor;

            descriptor.FontName = BaseFont;
            descriptor.Flags = 32;
            descriptor.ItalicAngle = 0;
            descriptor.Ascent = 891;
            descriptor.Descent = -216;
            descriptor.CapHeight = 677;
            descriptor.AvgWidth = 427;
            descriptor.MaxWidth = 2558;
            descriptor.FontWeight = 700;
            descriptor.XHeight = 250;
            descriptor.Leading = 42;
            descriptor.StemV = 42;

            // Box width 2000 - (-558) = 2558 equals MaxWidth; edge -216 matches Descent and 677
            // matches CapHeight.
            descriptor.FontBBox = new PdfRectangle(-558, -216, 2000, 677);
        }
    }
}
