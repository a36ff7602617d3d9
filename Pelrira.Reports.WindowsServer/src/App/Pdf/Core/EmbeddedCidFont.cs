using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using App.Pdf;
using App.Pdf.Strings;

namespace App.Pdf.Core {

  /// <summary>
  /// Apply subset to a font
  /// </summary>
  internal class EmbeddedCidFont : PdfFont {

    #region Public methods
    
    /// <summary>
    /// The font creates an instance of Type0 font file lump as the target subset.
    /// </summary>
    /// <remarks>
    /// Returns nil if the specified font file could not be found.
    /// </remarks>
    internal static EmbeddedCidFont MeasureText(String fontName) {
      // A font file on disk is used before the copy built into the assembly.
      string path=FindFontFile(fontName);
      if( path!=null) {
        return new EmbeddedCidFont( new TrueTypeFont( path));
      }

      Byte[] data=ReadFontResource(fontName);
      if( data!=null){
        return new EmbeddedCidFont( new TrueTypeFont( data));
      }

      return null;
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Locate the font's search system installed find a font file to embed.
    /// </summary>
    private static String FindFontFile(String fontName) {
      String fileNames=(String)fontFileMap_[ fontName];
      if( fileNames==null) {
        return null;
      }

      // Map values hold candidate file names separated by '|', tried in order.
      String[] candidates=fileNames.Split( '|');
      String assemblyDirectory=Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location);
      string windowsDirectory=System.Environment.GetEnvironmentVariable( StringTable.GetString432());
      if( windowsDirectory==null){
        windowsDirectory=StringTable.GetString433();
      }
      // When the environment variable is missing, a fixed default directory is used.
      String systemFontDirectory=Path.Combine( windowsDirectory, StringTable.GetString434());

      foreach( String candidate in candidates) {
        String fileName=candidate.Trim();
        if( fileName.Length==0){
          continue;
        }

        // If there is a font directory to the flow destination assembly.
        String path=Path.Combine( Path.Combine( assemblyDirectory, StringTable.GetString434()), fileName);  
        if( File.Exists( path)){
          return path;
        }
        // If a font file is found found immediately.
        path=Path.Combine( assemblyDirectory, fileName);
        if( File.Exists( path)){
          return path;
        }
        // Check whether the destination path when installing Windows be NULL beginning.
        if( systemFontDirectory!=null && systemFontDirectory.Length>0) {
          // If a font file is found found immediately. 
          // Font file directory of inserted destination Assembly installed in the system comes to be here.
          path=Path.Combine( systemFontDirectory, fileName);
          if( File.Exists( path)){
            return path;
          }
          // Change the font file extension from ttc to ttf if when not found. 
          // Font file directory of inserted destination Assembly installed in the system comes to be here.
          string changedFileName=Path.ChangeExtension( fileName, StringTable.GetString435());
          path=Path.Combine( systemFontDirectory, changedFileName);
          if( File.Exists( path)){
            return path;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Reading of font files built in the library.
    /// </summary>
    /// <remarks>
    /// Returns nil There is no font file.
    /// </remarks>
    private static Byte[] ReadFontResource(String fontName) {
      String resourceName=(String)fontResourceMap_[ fontName];
      if( String.IsNullOrEmpty( resourceName)) {
        return null;
      }
      Stream resource=System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream( resourceName);
      if( resource==null) {
        return null;
      }
      try{
        // Read runs in a loop because a stream may return fewer bytes than asked for; a short
        // stream leaves the tail of the buffer zero.
        Byte[] data=new Byte[ resource.Length];
        int offset=0, remaining=data.Length;
        while( remaining>0) {
          int length=resource.Read( data, offset, remaining);
          if( length<=0){
            break;
          }
          offset+=length;
          remaining-=length;
        }
        return data;
      } finally{
        resource.Close();
      }
    }
    #endregion

    #region Special methods

    /// <summary>
    /// Specify DescendantFonts. Create subset based on the specified font.
    /// </summary>
    /// <remarks>
    /// No meaning, and exceptions outside setting To DescendantFont arguments Type0FONT class CIDFONTTYPE2 class.
    /// </remarks>
    public override CidFont DescendantFont {
      set {
        // If it is not a CIDFONTTYPE2 arguments exception will occur at least.
        base.DescendantFont=value;

        // The CID font is kept here so the metric and registration members can reach it directly.
        descendantFont_=value;
      }
    }
    #endregion

    #region Protected methods

    public override int Ascent {
      get {
        return descendantFont_.Ascent;
      }
    }
    public override int Descent {
      get {
        return descendantFont_.Descent;
      }
    }
    #endregion

    #region Protected methods

    /// <summary>
    /// Get the glyph width by matching glyph index.
    /// </summary>
    public override int CharWidth(Char character) {
      return parser_.GetCharWidth( (int)character);
    }

    /// <summary>
    /// Glyph width is acquired based on the specified glyph index.
    /// </summary>
    protected override int CodePointWidth(int codePoint) {
      return parser_.GetCharWidth( codePoint);
    }
    #endregion

    #region Internal methods

    /// <summary>
    /// Add the + glyph subset only to the document a font program data (subset basic information).
    /// </summary>
    internal void RegisterObjects(PdfDocument document) {
      // Font program, CMap and CID-to-GID stream are added before the font, so the descriptor can
      // point to an object number that is already set.
      document.Add( fontFileStream_);
      descendantFont_.FontDescriptor.FontFile2=fontFileStream_;

      document.Add( toUnicodeCMap_);
      document.Add( cidToGidStream_);
      descendantFont_.SetCidToGidMap( cidToGidStream_);
      ToUnicodeObject=toUnicodeCMap_;

      // The map and widths keep growing after this point, so EncodeText calls made later still
      // change these same objects.
      document.AddFont( this);
    }

    /// <summary>
    /// Convert a string to be rendered in the PDF-compliant string and add CID in the subset of glyph.
    /// </summary>
    /// <remarks>
    /// If a character exception occurs that does not exist on the font.
    /// </remarks>
    internal String EncodeText( String text) {

      // Get UCS-4 character code sequence.
      ArrayList codePoints=new ArrayList();
      for( int index=0; index<text.Length; index++) {
        int codePoint=text[ index];
        // A surrogate pair becomes one code point; a lone surrogate throws.
        if( Char.IsHighSurrogate( text[ index]) && index+1<text.Length && Char.IsLowSurrogate( text[ index+1])){
          codePoint=Char.ConvertToUtf32( text[ index], text[ ++index]);
        }else if( Char.IsSurrogate( text[ index])){
          throw new ArgumentException( StringTable.GetString436());
        }

        // Check whether the glyph corresponding to the code is defined in the font.
        if( parser_.GetGlyphId( codePoint)==0){
          throw new ArgumentException( StringTable.GetString301()+parser_.PostScriptName+StringTable.GetString437()+codePoint.ToString( StringTable.GetString404())+StringTable.GetString438());
        }
        codePoints.Add( codePoint);
      }

      StringBuilder builder=new StringBuilder();
      foreach( int code in codePoints) {
        
        // Get CID allocated to the character.
        Object cidObject=unicodeToCid_[ code];
        int cid;
        if( cidObject==null) {
          // CIDs are handed out in order of first use; CID 0 is reserved because the list starts
          // with glyph 0.
          cid=cidToGid_.Count;

          // There is an exception if the font file is more than 65,536 glyphs.
          if( cid>65535) {
            throw new InvalidOperationException( StringTable.GetString439());
          }

          // Glyph index corresponds to fonts
          int glyphId=parser_.GetGlyphId( code);

          // Newly act as a dictionary.
          unicodeToCid_[ code]=cid; // Dictionary of CID Unicode value
          cidToUnicode_[ cid]=code; // Dictionary for Unicode values CID
          cidToGid_.Add( glyphId); // Dictionary to glyph index of the font from CID
          
          // CID match the glyph width. (Array A)
          cidWidths_.Add( cid);
          PdfArray width=new PdfArray();
          width.Add( parser_.GetGlyphWidth1000( glyphId));
          cidWidths_.Add( width);
        }else{
          cid=(int)cidObject;
        }

        // Copy CID to a string
        builder.Append( cid.ToString( StringTable.GetString054()));
      }

      // Combine those that act as CID2GID.
      Byte[] map=new Byte[ cidToGid_.Count*2];
      for( int i=0; i<cidToGid_.Count; i++) {
        int glyphId=(int)cidToGid_[ i];
        map[ i*2]=(Byte)( glyphId>>8);
        map[ i*2+1]=(Byte)glyphId;
      }
      cidToGidStream_.SetData( map);

      return builder.ToString();
    }
    #endregion

    #region Private constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <remarks>
    /// Forbid the use of constructor in the form of a default.
    /// </remarks>
    private EmbeddedCidFont( TrueTypeFont parser) {
      parser_=parser;
      // The static counter gives each instance a distinct resource name suffix.
      int index=nextIndex_++;

      // Generates font-independent definition which should be specified despite being subject to generation of the subset.
      String postScriptName=parser_.PostScriptName;
      // The whole font file is stored as the font program; only the CID maps are subset.
      fontFileStream_=new CompressedStream(parser_.FontData);
      toUnicodeCMap_=new ToUnicodeCMap(cidToUnicode_, true);

      // CID 0 maps to glyph 0, the missing-glyph entry.
      cidToGid_.Add( 0);
      cidToGidStream_=new CompressedStream(new Byte[ 2]);

      FontDescriptor2 descriptor=new FontDescriptor2();
      descriptor.FontName=new PdfName( postScriptName);
      descriptor.Flags=parser_.GetPdfFlags();
      descriptor.FontBBox=new PdfRectangle( parser_.ScaleRawWidth( (int)parser_.XMin), parser_.ScaleRawWidth( (int)parser_.YMin), parser_.ScaleRawWidth( (int)parser_.XMax), parser_.ScaleRawWidth( (int)parser_.YMax));
      descriptor.ItalicAngle=parser_.ItalicAngle;
      descriptor.Ascent=parser_.ScaleRawWidth( parser_.Ascent);
      descriptor.CapHeight=parser_.ScaleRawWidth( parser_.CapHeight);
      descriptor.Descent=parser_.ScaleRawWidth( parser_.Descent);
      descriptor.StemV=parser_.StemV;

      CidFont cidFont=new CidFont();
      cidFont.SubType=PdfFont.CIDFONTTYPE2;
      cidFont.Name=new PdfName( StringTable.GetString428()+index.ToString());
      cidFont.BaseFont=new PdfName( postScriptName);
      cidFont.FontDescriptor=descriptor;
      CidSystemInfo systemInfo=new CidSystemInfo();
      systemInfo.SetRegistry( StringTable.GetString429());
      systemInfo.SetOrdering(StringTable.GetString430());
      systemInfo.SetSupplement( 0);
      cidFont.CIDSystemInfo=systemInfo;
      // Glyphs not listed in W use a width of 1000.
      cidFont.DW=1000; // Default glyph width
      cidFont.W=cidWidths_;
      descendantFont_=cidFont;

      SubType=PdfFont.TYPE0;
      Name=new PdfName( StringTable.GetString220()+index.ToString());
      BaseFont=new PdfName( postScriptName);
      EncodingName=new PdfName( StringTable.GetString431());
      DescendantFont=cidFont;
      Size=12; // Default font size
    }
    #endregion

    #region Private fields

    /// <summary>
    /// Index of the next object
    /// </summary>
    private static int nextIndex_=1;

    /// <summary>
    /// Reference table associating the font file name to the font file
    /// </summary>
    private static Hashtable fontFileMap_=new Hashtable();

    /// <summary>
    /// Table of fonts referenced by the name to store a reference to the font file built into the library.
    /// </summary>
    private static Hashtable fontResourceMap_=new Hashtable();

    /// <summary>
    /// UCS-4 to CID dictionary
    /// </summary>
    /// <remarks>
    /// "Unicode" key to UCS-4 stores Integer values CID.
    /// </remarks>
    private Hashtable unicodeToCid_=new Hashtable();

    /// <summary>
    /// Dictionary CID to UCS-4
    /// </summary>
    /// <remarks>
    /// "Unicode" to store UCS-4 as a key to CID.
    /// </remarks>
    private Hashtable cidToUnicode_=new Hashtable();

    /// <summary>
    /// CID dictionary to glyph index
    /// </summary>
    /// <remarks>
    /// Index specify CID adopted glyph index. As a result could not defer CID2GID basis.
    /// </remarks>
    private ArrayList cidToGid_=new ArrayList();

    /// <summary>
    /// Manage the CID associated with the width of each glyph
    /// </summary>
    private PdfArray cidWidths_=new PdfArray();

    /// <summary>
    /// The font file parser
    /// </summary>
    private TrueTypeFont parser_;

    /// <summary>
    /// Character Identifiers for TrueType Font.
    /// </summary>
    private CidFont descendantFont_;

    /// <summary>
    /// Font file data
    /// </summary>
    private CompressedStream fontFileStream_;

    /// <summary>
    /// To Unicode Character Map
    /// </summary>
    private ToUnicodeCMap toUnicodeCMap_;

    /// <summary>
    /// CID2GID
    /// </summary>
    private CompressedStream cidToGidStream_;
    #endregion

    #region Internal fields

    /// <summary>
    /// Font file data
    /// </summary>
    internal CompressedStream FontFileStream {
      get { 
        return fontFileStream_;
      }
    }

    /// <summary>
    /// toUnicode CMap. Directories whether it is necessary to specify Unicode values.
    /// </summary>
    internal ToUnicodeCMap ToUnicodeCMapObject {
      get { 
        return toUnicodeCMap_;
      }
    }

    /// <summary>
    /// Parser of the font file
    /// </summary>
    internal TrueTypeFont Parser {
      get {
        return parser_;
      }
    }
    #endregion

    /// <summary>
    /// Reference table which associates commercial font file name
    /// </summary>
    static EmbeddedCidFont() {
      fontFileMap_[ StringTable.GetString085()]=StringTable.GetString418();
      fontFileMap_[ StringTable.GetString281()]=StringTable.GetString419();
      fontFileMap_[ StringTable.GetString084()]=StringTable.GetString420();
      fontFileMap_[ StringTable.GetString283()]=StringTable.GetString421();
      fontFileMap_[ StringTable.GetString285()]=StringTable.GetString422();

      fontResourceMap_[ StringTable.GetString085()]=StringTable.GetString423();
      fontResourceMap_[ StringTable.GetString281()]=StringTable.GetString424();
      fontResourceMap_[ StringTable.GetString084()]=StringTable.GetString425();
      fontResourceMap_[ StringTable.GetString283()]=StringTable.GetString426();
      fontResourceMap_[ StringTable.GetString285()]=StringTable.GetString427();
    }
  }
}
