/*
 * Defines four fixed-metric font variants: regular, bold, italic and bold italic. Each constructor
 * creates a descriptor, links it to the font and fills it with hard-coded metrics. Only the name,
 * weight, widths, stem, angle, descent and bounding box differ between them.
 */
using System;
using App.Pdf;
using App.Pdf.Core;
using App.Pdf.Strings;

namespace App.Pdf.StandardFonts
{
    internal class ArialFont : CidFont2
    {
        private static PdfName ARIAL = new PdfName(StringTable.GetString228());
        
        public ArialFont()
        {
            FontDescriptor2 i = new FontDescriptor2();
            SubType = PdfFont.TYPE1;
            BaseFont = ARIAL;
            FontDescriptor = i;
            // BaseFont must already be assigned, because FontName copies its current value.
            i.FontName = BaseFont;
            i.Flags = 32;
            i.ItalicAngle = 0;
            i.Ascent = 905;
            i.Descent = -210;
            i.CapHeight = 728;
            i.AvgWidth = 441;
            i.MaxWidth = 2665;
            i.FontWeight = 400;
            i.XHeight = 250; 
            i.Leading = 33;
            i.StemV = 44;
            // The box's bottom and top repeat Descent and CapHeight; the other variants follow the
            // same pattern, so change these values together.
            i.FontBBox = new PdfRectangle(-665, -210, 2000, 728);
        }
    }
    
    internal class ArialBoldFont : CidFont2
    {
        private static PdfName ARIAL_BOLD = new PdfName(StringTable.GetString441());
        
        public ArialBoldFont()
        {
            // Differs from the regular variant in average and maximum width, weight 700, StemV and
            // bounding box; the vertical metrics are unchanged.
            FontDescriptor2 i = new FontDescriptor2();
            SubType = PdfFont.TYPE1;
            BaseFont = ARIAL_BOLD;
            FontDescriptor = i;
            i.FontName = BaseFont;
            i.Flags = 32;
            i.ItalicAngle = 0;
            i.Ascent = 905;
            i.Descent = -210;
            i.CapHeight = 728;
            i.AvgWidth = 479;
            i.MaxWidth = 2628;
            i.FontWeight = 700;
            i.XHeight = 250;
            i.Leading = 33;
            i.StemV = 47;
            i.FontBBox = new PdfRectangle(-628, -210, 2000, 728);
        }
    }
    
    internal class ArialItalicFont : CidFont2
    {
        private static PdfName ARIAL_ITALIC = new PdfName(StringTable.GetString442());
        
        public ArialItalicFont()
        {
            // Italic variants set a -12 angle, and this one also lowers Descent and the box bottom
            // to -208.
            FontDescriptor2 i = new FontDescriptor2();
            SubType = PdfFont.TYPE1;
            BaseFont = ARIAL_ITALIC;
            FontDescriptor = i;
            i.FontName = BaseFont;
            i.Flags = 32;
            i.ItalicAngle = -12;
            i.Ascent = 905;
            i.Descent = -208;
            i.CapHeight = 728;
            i.AvgWidth = 441;
            i.MaxWidth = 1876;
            i.FontWeight = 400;
            i.XHeight = 250;
            i.Leading = 33;
            i.StemV = 44;
            i.FontBBox = new PdfRectangle(-517, -208, 1359, 728);
        }
    }
    
    internal class ArialBoldItalicFont : CidFont2
    {
        private static PdfName ARIAL_BOLD_ITALIC = new PdfName(StringTable.GetString455());
        
        public ArialBoldItalicFont()
        {
            // Combines the bold widths, weight and stem with the italic angle, and keeps the
            // regular Descent of -210.
            FontDescriptor2 i = new FontDescriptor2();
            SubType = PdfFont.TYPE1;
            BaseFont = ARIAL_BOLD_ITALIC;
            FontDescriptor = i;
            i.FontName = BaseFont;
            i.Flags = 32;
            i.ItalicAngle = -12;
            i.Ascent = 905;
            i.Descent = -210;
            i.CapHeight = 728;
            i.AvgWidth = 479;
            i.MaxWidth = 1950;
            i.FontWeight = 700;
            i.XHeight = 250;
            i.Leading = 33;
            i.StemV = 47;
            i.FontBBox = new PdfRectangle(-560, -210, 1390, 728);
        }
    }
}
