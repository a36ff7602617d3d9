/*
 * Defines bold, italic and bold-italic Type1 fonts whose metrics are fixed numbers rather than
 * read from a font file. Each constructor makes a descriptor, sets the subtype and base font,
 * links the descriptor to the font, then fills in its metrics. The three differ only in base font
 * name, italic angle, descent, weight, widths, stem and bounding box.
 */
namespace PdfFonts
{
    using App.Resources;
    using Helpers;
    using Pdf.Core;

    internal class ArialBoldFont : SimpleFont
    {
        public ArialBoldFont()
        {
            PdfFontDescriptor descriptor = new PdfFontDescriptor();
            SubType = PdfFont.TYPE1;
            BaseFont = ARIAL_BOLD;
            FontDescriptor = descriptor;
            // Copies the base font name, so it must come after BaseFont is assigned; swapping the
            // two lines would copy whatever BaseFont held before.
            descriptor.FontName = BaseFont;
            descriptor.Flags = 32;
            descriptor.ItalicAngle = 0;
            descriptor.Ascent = 905;
            descriptor.Descent = -210;
            descriptor.CapHeight = 728;
            descriptor.AvgWidth = 479;
            descriptor.MaxWidth = 2628;
            descriptor.FontWeight = 700;
            descriptor.XHeight = 250;
            descriptor.Leading = 33;
            descriptor.StemV = 47;
            // The box's second and fourth values repeat Descent (-210) and CapHeight (728), so
            // keep them in step if either changes.
            descriptor.FontBBox = new PdfRectangle(-628, -210, 2000, 728);
        }

        private static PdfName ARIAL_BOLD = new PdfName(ResourceStrings.Text546());
    }

    internal class ArialItalicFont : SimpleFont
    {
        public ArialItalicFont()
        {
            PdfFontDescriptor descriptor = new PdfFontDescriptor();
            SubType = PdfFont.TYPE1;
            BaseFont = ARIAL_ITALIC;
            FontDescriptor = descriptor;
            descriptor.FontName = BaseFont;
            descriptor.Flags = 32;
            // Negative angle, as in the bold-italic font, while the upright bold font uses 0;
            // weight is 400 here against 700 for the bold ones.
            descriptor.ItalicAngle = -12;
            descriptor.Ascent = 905;
            descriptor.Descent = -208;
            descriptor.CapHeight = 728;
            descriptor.AvgWidth = 441;
            descriptor.MaxWidth = 1876;
            descriptor.FontWeight = 400;
            descriptor.XHeight = 250;
            descriptor.Leading = 33;
            descriptor.StemV = 44;
            descriptor.FontBBox = new PdfRectangle(-517, -208, 1359, 728);
        }

        private static PdfName ARIAL_ITALIC = new PdfName(ResourceStrings.Text547());
    }

    internal class ArialBoldItalicFont : SimpleFont
    {
        public ArialBoldItalicFont()
        {
            PdfFontDescriptor descriptor = new PdfFontDescriptor();
            SubType = PdfFont.TYPE1;
            BaseFont = ARIAL_BOLD_ITALIC;
            FontDescriptor = descriptor;
            descriptor.FontName = BaseFont;
            descriptor.Flags = 32;
            descriptor.ItalicAngle = -12;
            descriptor.Ascent = 905;
            descriptor.Descent = -210;
            descriptor.CapHeight = 728;
            descriptor.AvgWidth = 479;
            descriptor.MaxWidth = 1950;
            descriptor.FontWeight = 700;
            descriptor.XHeight = 250;
            descriptor.Leading = 33;
            descriptor.StemV = 47;
            descriptor.FontBBox = new PdfRectangle(-560, -210, 1390, 728);
        }

        private static PdfName ARIAL_BOLD_ITALIC = new PdfName(ResourceStrings.Text560());
    }
}
