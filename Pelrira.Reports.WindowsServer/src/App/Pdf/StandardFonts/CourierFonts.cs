/*
 * Four standard Type1 font definitions with Courier-style names. Each is a CidFont2 whose
 * constructor builds a FontDescriptor2 with fixed metrics and attaches it, with no font file
 * involved. The four differ only in base font name, weight (400 or 700), italic angle (0 or -12),
 * descent, cap height, maximum width and bounding box. AvgWidth is 600, Ascent 833, XHeight 250
 * and StemV 60 in all of them.
 */
using System;
using App.Pdf;
using App.Pdf.Core;
using App.Pdf.Strings;

namespace App.Pdf.StandardFonts {

  internal class CourierFont : CidFont2 {
    public CourierFont() {

      FontDescriptor2 descriptor=new FontDescriptor2();
      SubType=PdfFont.TYPE1;
      BaseFont=COURIER;
      // BaseFont must already be set before this point, because the descriptor's FontName is
      // copied from it afterwards; reversing the order would copy whatever BaseFont held before.
      FontDescriptor=descriptor;

      // Specify font values required at least.
      descriptor.FontName=BaseFont;
      // Flags 32 sets only the Nonsymbolic bit of the PDF font flags.
      descriptor.Flags=32;
      descriptor.ItalicAngle=0;
      descriptor.Ascent=833;
      descriptor.Descent=-188;
      descriptor.CapHeight=613;
      descriptor.AvgWidth=600;
      descriptor.MaxWidth=744;
      descriptor.FontWeight=400;
      descriptor.XHeight=250;
      descriptor.StemV=60;
      // Corners are left, bottom, right, top; the bottom -188 equals Descent and the top 613
      // equals CapHeight.
      descriptor.FontBBox=new PdfRectangle( -122, -188, 623, 613);
    }

    #region Private fields

    /// <summary>
    /// The name text comes from the string table; the object is static, so every instance shares
    /// it.
    /// </summary>
    private static PdfName COURIER=new PdfName( StringTable.GetString294());
    #endregion
  }
  
  internal class CourierBoldFont : CidFont2 {
    public CourierBoldFont() {

      FontDescriptor2 descriptor=new FontDescriptor2();
      SubType=PdfFont.TYPE1;
      BaseFont=COURIER_BOLD;
      FontDescriptor=descriptor;

      // Specify font values required at least.
      descriptor.FontName=BaseFont;
      descriptor.Flags=32;
      descriptor.ItalicAngle=0;
      descriptor.Ascent=833;
      // The bold face descends to -209 instead of -188, and its bounding box bottom follows that
      // value.
      descriptor.Descent=-209;
      descriptor.CapHeight=633;
      descriptor.AvgWidth=600;
      descriptor.MaxWidth=894;
      descriptor.FontWeight=700;
      descriptor.XHeight=250;
      descriptor.StemV=60;
      descriptor.FontBBox=new PdfRectangle( -192, -209, 702, 633);
    }

    #region Private fields

    private static PdfName COURIER_BOLD=new PdfName( StringTable.GetString448());
    #endregion
  }

  internal class CourierItalicFont : CidFont2 {
    public CourierItalicFont() {

      FontDescriptor2 descriptor=new FontDescriptor2();
      SubType=PdfFont.TYPE1;
      BaseFont=COURIER_ITALIC;
      FontDescriptor=descriptor;

      // Specify font values required at least.
      descriptor.FontName=BaseFont;
      descriptor.Flags=32;
      // Only the angle differs from the upright face in the vertical metrics; Ascent, Descent and
      // CapHeight stay the same.
      descriptor.ItalicAngle=-12;
      descriptor.Ascent=833;
      descriptor.Descent=-188;
      descriptor.CapHeight=613;
      descriptor.AvgWidth=600;
      descriptor.MaxWidth=868;
      descriptor.FontWeight=400;
      descriptor.XHeight=250;
      descriptor.StemV=60;
      descriptor.FontBBox=new PdfRectangle( -67, -188, 800, 613);
    }

    #region Private fields

    private static PdfName COURIER_ITALIC=new PdfName( StringTable.GetString449());
    #endregion
  }
  
  internal class CourierBoldItalicFont : CidFont2 {
    public CourierBoldItalicFont() {

      FontDescriptor2 descriptor=new FontDescriptor2();
      SubType=PdfFont.TYPE1;
      BaseFont=COURIER_BOLD_ITALIC;
      FontDescriptor=descriptor;

      // Specify font values required at least.
      descriptor.FontName=BaseFont;
      descriptor.Flags=32;
      descriptor.ItalicAngle=-12;
      descriptor.Ascent=833;
      descriptor.Descent=-209;
      descriptor.CapHeight=633;
      descriptor.AvgWidth=600;
      descriptor.MaxWidth=942;
      descriptor.FontWeight=700;
      descriptor.XHeight=250;
      descriptor.StemV=60;
      descriptor.FontBBox=new PdfRectangle( -103, -209, 839, 633);
    }

    #region Private fields

    private static PdfName COURIER_BOLD_ITALIC=new PdfName( StringTable.GetString450());
    #endregion
  }
}
