/*
 * Defines a fixed CIDFontType2 descendant font for a Japanese gothic face with no font file
 * attached. The constructor fills a FontDescriptor2 with set metrics and a CidSystemInfo with
 * registry, ordering and supplement 1. It also sets a default width of 1000 and a two-entry W
 * array taken from the string table.
 */
using System;
using App.Pdf;
using App.Pdf.Core;
using App.Pdf.Strings;

namespace App.Pdf.StandardFonts {
  
  internal class HeiseiKakuGothicFont : CidFont {
    public HeiseiKakuGothicFont() {
      // Create a font dictionary.
      FontDescriptor2 descriptor=new FontDescriptor2();
      
      // Create a CID system information dictionary.
      CidSystemInfo systemInfo=new CidSystemInfo();

      Name=new PdfName( StringTable.GetString456());
      SubType=PdfFont.CIDFONTTYPE2;
      BaseFont=HEISEIKAKUGOTHIC_W5;
      FontDescriptor=descriptor;
      CIDSystemInfo=systemInfo;
      // DW 1000 applies to every CID that the W array does not list.
      DW=1000;
      PdfArray widths=new PdfArray();
      widths.Add( StringTable.GetString457());
      widths.Add( StringTable.GetString458());
      W=widths;

      // Ascent 856 and Descent -146 equal the top and bottom of the bounding box set below.
      descriptor.Ascent=856;
      descriptor.CapHeight=703;
      descriptor.Descent=-146;
      descriptor.Flags=4; // Symbolic font flag
      descriptor.FontBBox=new PdfRectangle(-14, -146, 1022, 856);
      descriptor.FontName=BaseFont;
      descriptor.ItalicAngle=0;
      descriptor.StemV=100;
      descriptor.XHeight=503;
      descriptor.AvgWidth=1036;
      descriptor.MaxWidth=1036;
      descriptor.Lang=new PdfName( StringTable.GetString459());
      // This is the same registry string that EmbeddedCidFont uses.
      systemInfo.SetRegistry( StringTable.GetString429());
      systemInfo.SetOrdering(StringTable.GetString460());
      systemInfo.SetSupplement( 1); // Specify supplement. This value must be set in minimum.
    }

    #region Private fields

    private static readonly PdfName HEISEIKAKUGOTHIC_W5=new PdfName( StringTable.GetString454());
    #endregion
  }
}
