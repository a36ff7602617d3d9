/*
 * Builds a CIDFontType2 descendant for a Japanese mincho face the same way as the gothic font. It
 * shares that font's W entries, language name, registry and ordering strings, and differs only in
 * name, metrics, stem width and flags.
 */
using System;
using App.Pdf;
using App.Pdf.Core;
using App.Pdf.Strings;

namespace App.Pdf.StandardFonts {
  
  internal class HeiseiMinchoFont : CidFont {
    public HeiseiMinchoFont() {
      // Create a font dictionary.
      FontDescriptor2 descriptor=new FontDescriptor2();

      // Create a CID system information dictionary.
      CidSystemInfo systemInfo=new CidSystemInfo();

      Name=new PdfName( StringTable.GetString461());
      SubType=PdfFont.CIDFONTTYPE2;
      BaseFont=HEISEIMINCHO_W3;
      FontDescriptor=descriptor;
      CIDSystemInfo=systemInfo;
      DW=1000;
      PdfArray widths=new PdfArray();
      widths.Add( StringTable.GetString457());
      widths.Add( StringTable.GetString458());
      // These are the same two width entries as the gothic font, so both report identical widths
      // for the CIDs listed.
      W=widths;

      // Ascent 857 and Descent -143 span 857+143=1000 units, the same as DW.
      descriptor.Ascent=857;
      descriptor.CapHeight=715;
      descriptor.Descent=-143;
      descriptor.Flags=6; // Serif and symbolic font flags
      descriptor.FontBBox=new PdfRectangle(-99, -143, 1020, 857);
      descriptor.FontName=BaseFont;
      descriptor.ItalicAngle=0;
      // StemV is 48, against the gothic font's 100.
      descriptor.StemV=48;
      descriptor.XHeight=497;
      descriptor.AvgWidth=1099;
      descriptor.MaxWidth=1099;
      descriptor.Lang=new PdfName( StringTable.GetString459());
      systemInfo.SetRegistry( StringTable.GetString429());
      systemInfo.SetOrdering(StringTable.GetString460());
      systemInfo.SetSupplement( 1); // Specify supplement. This value must be set in minimum.
    }

    #region Private fields

    /// <summary>
    /// Static and read-only, so every instance shares one name object; the constructor copies it
    /// into the descriptor's FontName.
    /// </summary>
    private static readonly PdfName HEISEIMINCHO_W3=new PdfName( StringTable.GetString453());
    #endregion
  }
}
