using System;
using App.Pdf.Strings;

namespace App.Pdf {

  /// <summary>
  /// Font descriptor dictionary
  /// </summary>
  internal class FontDescriptor2 : PdfObject {

    #region Public constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    public FontDescriptor2() {
      // Every descriptor gets its Type entry at construction, before any other field is set.
      dict_.SetValue( PdfDictionary.TYPE, FONTDESCRIPTOR);
    }
    #endregion

    #region Public properties
    
    /// <summary>
    /// Maximum height above the baseline reached by glyphs in the font.
    /// </summary>
    public int Ascent {
      get {
        // Values are stored as strings and parsed back, so reading before the setter runs fails on
        // a missing key.
        return Convert.ToInt32( dict_[ ASCENT].ToString());
      }

      set {
        dict_.SetValue( ASCENT, value.ToString());
      }
    }

    /// <summary>
    /// Height of Latin capital letters.
    /// </summary>
    public int CapHeight {
      set {
        dict_.SetValue( CAPHEIGHT, value.ToString());
      }
    }

    /// <summary>
    /// Maximum depth below the baseline reached by glyphs in the font.
    /// </summary>
    public int Descent {
      get {
        return Convert.ToInt32( dict_[ DESCENT].ToString());
      }

      set {
        dict_.SetValue( DESCENT, value.ToString());
      }
    }

    /// <summary>
    /// Characteristics of the font.
    /// </summary>
    public int Flags {
      set {
        dict_.SetValue( FLAGS, value.ToString());
      }
    }

    /// <summary>
    /// The font's bounding box, a rectangle large that no glyph in the font extends beyond. This should be the union of all glyphs' bounding boxes.
    /// </summary>
    public PdfRectangle FontBBox {
      set {
        dict_.SetValue( FONTBBOX, value);
      }
    }

    /// <summary>
    /// The PostScript name of the font. This name should be the BaseFont name in the font dictionary that refers to this FontDescriptor.
    /// </summary>
    public PdfName FontName {
      set {
        dict_.SetValue( FONTNAME, value);
      }
    }

    /// <summary>
    /// Angle, in degrees counterclockwise from the vertical, of the dominant vertical strokes of the font. For example, the 9-o'clock position is 90 degrees, and the 3-o'clock position is -90 degrees. The value is negative for fonts that slope to the right, as almost all italic fonts do
    /// </summary>
    public int ItalicAngle {
      set {
        dict_.SetValue( ITALICANGLE, value.ToString());
      }
    }

    /// <summary>
    /// The thickness, measured horizontally, of the dominant vertical stems of glyphs in the font
    /// </summary>
    public int StemV {
      set {
        dict_.SetValue( STEMV, value.ToString());
      }
    }

    /// <summary>
    /// The average width of glyphs in the font.
    /// </summary>
    public int AvgWidth {
      set {
        dict_.SetValue( AVGWIDTH, value.ToString());
      }
    }

    /// <summary>
    /// (PDF 1.4) The spacing between baselines of consecutive lines of text. Default value: 0.
    /// </summary>
    public int Leading {
      set {
        dict_.SetValue( LEADING, value.ToString());
      }
    }

    /// <summary>
    /// The maximum width of glyphs in the font.
    /// </summary>
    public int MaxWidth {
      set {
        dict_.SetValue( MAXWIDTH, value.ToString());
      }
    }

    /// <summary>
    /// The width to use for character codes whose widths are not specified in a font dictionary's Widths array. This has a predictable effect only if all such codes map to glyphs whose actual widths are the same as the value of the MissingWidth entry. (PDF 1.1)
    /// </summary>
    public int MissingWidth {
      set {
        dict_.SetValue( MISSINGWIDTH, value.ToString());
      }
    }

    /// <summary>
    /// The thickness, measured vertically, of the dominant horizontal stems of glyphs in the font. Default value: 0.
    /// </summary>
    public int StemH {
      set {
        dict_.SetValue( STEMH, value.ToString());
      }
    }

    /// <summary>
    /// The vertical coordinate of the top of flat non curved letters, measured from the baseline.
    /// </summary>
    public int XHeight {
      set {
        dict_.SetValue( XHEIGHT, value.ToString());
      }
    }

    /// <summary>
    /// The weight (thickness) component of the fully-qualified font name or font specifier.
    /// </summary>
    public int FontWeight {
      set {
        dict_.SetValue( FONTWEIGHT, value.ToString());
      }
    }

    /// <summary>
    /// A describing rule for associating character collections with font's glyphs.
    /// </summary>
    public PdfName Lang {
      set {
        dict_.SetValue( LANG, value);
      }
    }

    /// <summary>
    /// A stream containing a TrueType font program.
    /// </summary>
    public CompressedStream FontFile2 {
      set {
        // Stores an indirect reference, so the stream must have its object number before this
        // setter runs.
        dict_.SetValue( FONTFILE2, value.ReferenceString());
      }
    }
    #endregion

    #region Public methods
    
    /// <summary>
    /// Display the contents of the draped in an appropriate format for the PDF.
    /// </summary>
    public override String ToString() {
      PdfStream stream=new PdfStream();
      stream.WriteLineFormatted( StringTable.GetString021(), new Object[]{ ObjectNumber, GenerationNumber});
      dict_.WriteTo( stream);

      stream.WriteLine(StringTable.GetString022());

      return stream.ToString();
    }

    /// <summary>
    /// PDF-compliant string of dictionaries describing a font descriptor of the font write to the stream.
    /// </summary>
    public override void WriteTo(PdfStream stream) {
      // Writes an indirect object; ToString gives the same text.
      WriteHeader( stream);
      dict_.WriteTo( stream);
      WriteFooter( stream);
    }
    #endregion

    #region Private fields

    private static readonly PdfName FONTDESCRIPTOR=new PdfName( StringTable.GetString308());
    private static readonly PdfName ASCENT=new PdfName( StringTable.GetString309());
    private static readonly PdfName CAPHEIGHT=new PdfName( StringTable.GetString310());
    private static readonly PdfName DESCENT=new PdfName( StringTable.GetString311());
    private static readonly PdfName FLAGS=new PdfName( StringTable.GetString312());
    private static readonly PdfName FONTBBOX=new PdfName( StringTable.GetString313());
    private static readonly PdfName FONTNAME=new PdfName( StringTable.GetString314());
    private static readonly PdfName ITALICANGLE=new PdfName( StringTable.GetString315());
    private static readonly PdfName STEMV=new PdfName( StringTable.GetString316());
    private static readonly PdfName AVGWIDTH=new PdfName( StringTable.GetString317());
    private static readonly PdfName FONTFILE=new PdfName( StringTable.GetString318());
    private static readonly PdfName FONTFILE2=new PdfName( StringTable.GetString319());
    private static readonly PdfName FONTFILE3=new PdfName( StringTable.GetString320());
    private static readonly PdfName LEADING=new PdfName( StringTable.GetString321());
    private static readonly PdfName MAXWIDTH=new PdfName( StringTable.GetString322());
    private static readonly PdfName MISSINGWIDTH=new PdfName( StringTable.GetString323());
    private static readonly PdfName STEMH=new PdfName( StringTable.GetString324());
    private static readonly PdfName XHEIGHT=new PdfName( StringTable.GetString325());
    private static readonly PdfName FONTWEIGHT=new PdfName( StringTable.GetString326());
    private static readonly PdfName LANG=new PdfName( StringTable.GetString327());
    private static readonly PdfName FD=new PdfName( StringTable.GetString328());
    private static readonly PdfName CIDSET=new PdfName( StringTable.GetString329());

    private PdfDictionary dict_=new PdfDictionary();
    #endregion
  }
}
