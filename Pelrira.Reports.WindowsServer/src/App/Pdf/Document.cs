using System;
using System.Collections;
using System.IO;
using App.Pdf.Core;
using App.Pdf.Strings;

namespace App.Pdf {
  /// <summary>
  /// Specifying a dictionary.
  /// </summary>
  internal class PdfDictionary : System.Collections.Hashtable {

    #region Public constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public PdfDictionary() {
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Set the value in the dictionary by the key name.
    /// </summary>
    /// <remarks>
    /// Add item if the dictionary does not have the specified key name.
    /// </remarks>
    public Object SetValue(Object key, Object value) {
      // Stays null when the key was absent, so callers can tell an insert from a replacement.
      Object previous=null;

      // Whether it has the key.
      if( ContainsKey( key)){
        previous=this[ key];
      }

      // Hashtable.Add throws on an existing key, so the old entry is removed first; Remove is
      // harmless when the key is missing.
      Remove( key);
      Add( key, value);

      return previous;
    }

    /// <summary>
    /// Write PDF format character string to the stream.
    /// </summary>
    /// <param name="stream">
    /// Stream to write
    /// </param>
    public virtual void WriteTo(PdfStream stream) {
      stream.WriteLine(ToString());
    }

    /// <summary>
    /// Return value to combine specified format.
    /// </summary>
    public override string ToString() {
      PdfStream stream=new PdfStream();
      stream.WriteLine(StringTable.GetString008());

      // Hashtable enumeration order is not defined, so entry order in the written dictionary can
      // vary between runs.
      IEnumerator keys=Keys.GetEnumerator();
      while( keys.MoveNext()) {
        Object key=keys.Current;
        // PdfName keys and other keys are written with different format strings.
        if( key is PdfName){
          stream.WriteLineFormatted(StringTable.GetString009(), new Object[]{ key.ToString(), this[key].ToString()});
        }else{
          stream.WriteLineFormatted(StringTable.GetString010(), new Object[]{ key.ToString(), this[key].ToString()});
        }
      }

      stream.WriteLine(StringTable.GetString011());

      // The text is read back with ToString after the stream is closed.
      stream.Close();

      return stream.ToString();
    }
    #endregion

    #region Public fields
    public static PdfName TYPE=new PdfName(StringTable.GetString012());
    #endregion
  }


  /// <summary>
  /// Specifying a document.
  /// </summary>
  internal class PdfDocument : ArrayList {
    /// <summary>
    /// Decides which of the two header lines Save writes first.
    /// </summary>
    private bool gdiTextTransparency_;
    internal int ImageCount;
    private ArrayList ImageLength;
    internal void EnableTextTransparency(){
      gdiTextTransparency_=true;
    }
    #region Public constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    public PdfDocument() {
      // Catalog and page tree are added first, so they receive object numbers 1 and 2.
      trailer_=new PdfTrailer();
      catalog_=new PdfCatalogReference(this);
      rootPages_=new PageTreeNode(this);
      Add( catalog_);
      Add( rootPages_);
      ImageCount=0;
      // Prefix for temporary image file names; the GUID keeps concurrent documents from using the
      // same files.
      ImageRepHead=StringTable.GetString013();
      ImageRepHead+=Guid.NewGuid().ToString();
      filename=StringTable.GetString003();
      ImageLength=new ArrayList();
    }
    #endregion

    #region Public properties

    /// <summary>
    /// Catalog object
    /// </summary>
    public PdfCatalogReference Catalog {
      get {
        return catalog_;
      }
    }

    /// <summary>
    /// Page object
    /// </summary>
    public PageTreeNode RootPages {
      get {
        return rootPages_;
      }
    }

    /// <summary>
    /// xref object
    /// </summary>
    public PdfArray2 Xref {
      get {
        return xref_;
      }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Create a new page.
    /// </summary>
    /// <param name="mediabox">
    /// PAGESIZEnamed constants
    /// </param>
    public PdfPage CreatePage(PdfRectangle mediabox) {
      return new PdfPage( this, mediabox);
    }

    /// <summary>
    /// Store the font.
    /// </summary>
    public void AddFont(PdfFont font) {
      // Descriptor and descendant fonts are added before the font itself, so they receive lower
      // object numbers.
      FontDescriptor2 descriptor=font.FontDescriptor;
      if( descriptor!=null){
        Add( descriptor);
      }
      
      ArrayList descendants=font.DescendantFonts;
      if( descendants.Count>0){
        foreach( Object descendant in descendants) {
          // A descendant with no Name is cast as CidFont2 and one with a Name as CidFont before
          // recursing.
          if( ((PdfFont)descendant).Name==null){
            AddFont( (PdfFont)((CidFont2)descendant));
          }else{
            AddFont( (PdfFont)((CidFont)descendant));
          }
        }
      }
      
      Add( font);
    }

    /// <summary>
    /// Add the object. Assign the object number.
    /// </summary>
    public override int Add(Object value) {
      //Add image
      int index;
      Object existing;
      // Image swapping runs only when filename differs from its initial value, the object's
      // ToString matches the image marker and the object is not already in the document.
      if (filename!=StringTable.GetString003()
        && value.ToString()==StringTable.GetString014()
        && IndexOf( value)==-1){
        ImageCount++;
        // The counter is incremented first, so temporary files are numbered from 1; Save rebuilds
        // the same names with i+1.
        String Img_cash_file_name=ImageRepHead+ImageCount.ToString(StringTable.GetString015());
        ((ImageXObject)value).ImageStream.Position=0;
        String tmpfile=System.IO.Path.GetTempPath();
        if (tmpfile.Substring(tmpfile.Length-1,1)!=StringTable.GetString016()){
          tmpfile+=StringTable.GetString016();
        }
        String file=tmpfile+Img_cash_file_name;
        // Any file left at this path is deleted before the image data is written.
        global::System.IO.File.Delete(file);
        FileStream fin=File.OpenWrite(file);
        byte[] buffer=new byte[65536];
        while(true){
          int readlen=((ImageXObject)value).ImageStream.Read(buffer, 0, 65536);
          if (readlen<=0) break;
          fin.Write(buffer, 0, readlen);
        }
        buffer=null;
        fin.Close();
        // The recorded length is the stream length minus 73 bytes; Save uses it to move later xref
        // offsets past image bytes it splices back in.
        ImageLength.Add(((ImageXObject)value).ImageStream.Length-73);
        ((ImageXObject)value).swap_img_size=((ImageXObject)value).ImageStream.Length-73;
        ((ImageXObject)value).ImageStream.SetLength(0);
        ((ImageXObject)value).ImageStream.WriteText(Img_cash_file_name);
      }
      // An object already in the list is not added again; the new value takes over the existing
      // object and generation numbers.
      index=IndexOf( value);
      if( index==-1){
        if( value is PdfObject){
          ((PdfObject)value).ObjectNumber=objectNumber_;
        }
        // The counter also advances for values that are not PdfObject, so such values still use up
        // a number.
        objectNumber_++;
        return base.Add( value);
      }
      existing=this[ index];
      if( existing is PdfObject) {
        int objectNumber=((PdfObject)existing).ObjectNumber;
        int generationNumber=((PdfObject)existing).GenerationNumber;
        ((PdfObject)value).ObjectNumber=objectNumber;
        ((PdfObject)value).GenerationNumber=generationNumber;
      }
      return index;
    }

    /// <summary>
    /// Store the page.
    /// </summary>
    public void AddPage(PdfPage page) {
      rootPages_.AddKid( page);
    }

    /// <summary>
    /// Save PDF as a file.
    /// </summary>
    public void Save(System.IO.Stream stream, String path) {
      xref_=new PdfArray2();
      // Entry zero is the free-list head with generation 65535, as PDF cross-reference tables
      // require.
      xref_.Add( new XrefEntry( 0, 65535, false));

      PdfStream pdf=new PdfStream();
      pdf.WriteLine(gdiTextTransparency_?StringTable.GetString018():StringTable.GetString017());
      pdf.WriteText(StringTable.GetString019());
      // Four bytes above 127 follow the header comment so file-transfer tools treat the file as
      // binary.
      pdf.WriteByte((byte)0xE2);
      pdf.WriteByte((byte)0xE3);
      pdf.WriteByte((byte)0xCF);
      pdf.WriteByte((byte)0xD3);
      pdf.WriteLine(StringTable.GetString003());

      // Get byte length up to Catalog at first and generate xref data.
      int imageIndex=0; // Index of the swapped out image.
      // Running total of image bytes swapped out earlier; it is added to each xref offset because
      // the in-memory stream holds only placeholder names for those images.
      int imageOffset=0; // Size of the swapped out images so far.
      foreach( Object item in this) {
        PdfObject pdfObject=(PdfObject)item;
        // Each offset is recorded before the object is written, so it points at the object's
        // header.
        xref_.Add( new XrefEntry( ((int)pdf.Length)+imageOffset, pdfObject.GenerationNumber, true));
        pdfObject.WriteTo( pdf);
        if (filename!=StringTable.GetString003()
        && item.ToString()==StringTable.GetString014()){
          imageOffset+=Convert.ToInt32(ImageLength[imageIndex]);
          imageIndex++;
        }

      }
      int img_size=0;
      if (filename!=StringTable.GetString003()){
        for (int i=0;i<ImageLength.Count;i++){
          img_size+=Convert.ToInt32(ImageLength[i]);
        }
      }      
      // Calculate byte length and set xref.
      trailer_.OffsetOfLastXref=((int)pdf.Length)+img_size;
      trailer_.Size=xref_.Count;

      // trailer <- Catalog
      // Catalog <- Catalog <- Page
      // Page    <- Page
      trailer_.Root=catalog_;

      // Write in xref section of PDF.
      xref_.WriteTo( pdf);

      // Write in trailer section of PDF.
      trailer_.WriteTo( pdf);

      // Write out PDF file.
      pdf.Position=0;
      byte[] buffer=new byte[65536];
      while(true){
        int readlen=pdf.Read(buffer, 0, 65536);
        if (readlen<=0) break;
        stream.Write(buffer, 0, readlen);
      }
      buffer=null;
      pdf.Close();
      //add img
      if (filename!=StringTable.GetString003() && path!=null && path!=StringTable.GetString003()){
        stream.Position=0;
        // The whole assembled PDF is read back into memory, then the target file is deleted and
        // written again.
        Byte[] byte_main_pdf=new Byte[stream.Length];
        stream.Read(byte_main_pdf, 0, (int)stream.Length);
        stream.Close();
        stream.Dispose();
        stream=null;
        File.Delete(path);
        stream=File.OpenWrite(path);
        int read_pdf_cnt=0;
        // Placeholders are searched from the start of the buffer, so each image name must be found
        // in the same order it was numbered.
        for (int i=0;i<ImageCount;i++){
          String Img_cash_file_name=ImageRepHead+(i+1).ToString(StringTable.GetString015());
          String tmpfile=System.IO.Path.GetTempPath();
          if (tmpfile.Substring(tmpfile.Length-1,1)!=StringTable.GetString016()){
            tmpfile+=StringTable.GetString016();
          }
          String file=tmpfile+Img_cash_file_name;
          FileStream in_f=File.OpenRead(file);
          Byte[] byte_img=new Byte[in_f.Length];
          in_f.Read(byte_img, 0, (int)in_f.Length);
          in_f.Close();
          File.Delete(file);  // Exist img files are removed.
          PdfStream f2=new PdfStream();
          f2.WriteText(Img_cash_file_name);
          f2.Position=0;
          Byte[] byte_img_repp=new Byte[f2.Length];
          f2.Read(byte_img_repp, 0, (int)f2.Length);
          int img_rep=LocalRep(byte_main_pdf, byte_img_repp);
          // The loop stops at the first name not found; the rest of the buffer, from the last copy
          // position on, is then written unchanged.
          if (img_rep<=0){
            break;
          }
          stream.Write(byte_main_pdf, read_pdf_cnt, img_rep-read_pdf_cnt); // Part before the image placeholder.
          stream.Write(byte_img, 0, byte_img.Length); // An image is written out in a PDF section..
          read_pdf_cnt=img_rep+(int)f2.Length; // Next read position is set.
        }
        stream.Write(byte_main_pdf, read_pdf_cnt, byte_main_pdf.Length-read_pdf_cnt); // Remaining is written out.
      }
      stream.Close();
    }

    /// <summary>
    /// Finds the first match of pattern; head gets the prefix plus the replacement and the return
    /// value is the part after the match. Returns null when there is no match.
    /// </summary>
    private Byte[] ReplaceByte(Byte[] source, Byte[] pattern, Byte[] replacement, ref Byte[] head){
      int local;
      int count;
      int count2;
      Byte[] temp=null;
      
      local=LocalRep(source, pattern);
      if (local<0) return null;
      //Index up to the new one-dimensional array from the beginning until it converts are copied.
      head=new Byte[local+replacement.Length];
      count=0;
      count2=0;
      for (int i=0;i<local;i++){
         head[i]=source[i]; // Copy in a new array up to the conversion part from the beginning of an array.
        count++;
        count2++;
      }
      // The new pattern is copied behind it.
      for(int i=0;i<replacement.Length;i++){
        head[count]=replacement[i];
        count++;
      }
      //count2 equivalent to the index in remains to be copied is calculated from an old pattern array.
      count2=count2+pattern.Length;
      // Create a new array to store the remaining unconverted part of the old array.
      temp=new Byte[source.Length-count2];
      int count3=0;
      //Copying old array remaining unconverted part of the new array.
      for(;count2<source.Length;count2++){
        temp[count3]=source[count2];
        count3++;
      }
      return temp;
    }

    /// <summary>
    /// Replaces every match again and again until the pattern no longer appears, rescanning from
    /// the start each time.
    /// </summary>
    private Byte[] ReplaceByte(Byte[] source, Byte[] pattern, Byte[] replacement){
      Byte[] res=source;
      while(LocalRep(res, pattern)>-1){
        /*
        For string replacement.Create a temporary array space for strings 
        to replace with the while statement.If replay replace the string with 
        remains are rerun and the temporary array.
        */

        //Create array for temporary storage.
        Byte[] temp=new Byte[res.Length+replacement.Length-pattern.Length];
        int local=LocalRep(res, pattern); // Update the conversion index.
        int count=0; // Index of the temporary storage array.
        int count2=0; // Index conversion source array.
        // From the beginning to the conversion index are copied to factory line.
        for(int i=0;i<local;i++){
          temp[i]=res[i];
          count++;
          count2++;
        }
        // Copy replaced string.
        for(int i=0;i<replacement.Length;i++){
          temp[count]=replacement[i];
          count++;
        }
        // count to the index of the array for storage.
        count2=count2+pattern.Length;
        // count2 conversion to the index of source array.
        while(count<temp.Length){
          temp[count]=res[count2];
          count++;
          count2++;
        }
        res=temp;
      }
      return res;
    }
        internal EmbeddedCidFont GetEmbeddedFont(string name){
          return (EmbeddedCidFont)embeddedFontCache_[name];
        }

        internal void CacheEmbeddedFont(string name, EmbeddedCidFont font){
          embeddedFontCache_[name]=font;
        }
        
        /// <summary>
        /// Returns the start index of the first match of pattern in source, or -1 when none is
        /// found.
        /// </summary>
        private int LocalRep(Byte[] source, Byte[] pattern)
        {
          int local=-1;
          int localstock=-1;
          int count=0;
          for(int i=0; i<source.Length; i++){
            // After a mismatch the byte is not checked again as a new start, so some overlapping
            // matches can be missed.
            if (source[i]==pattern[count]){
              if (count==0){
                localstock=i;
              }
              if (count==pattern.Length-1){
                return localstock;
              }
              count++;
            }else{
              localstock=-1;
              count=0;
            }
          }
          return local;
        }

    #endregion

    #region Private fields

    /// <summary>
    /// xref object
    /// </summary>
    private PdfArray2 xref_;

    /// <summary>
    /// trailer object
    /// </summary>
    private PdfTrailer trailer_;

    /// <summary>
    /// Document search start Catalogdictionary
    /// </summary>
    private PdfCatalogReference catalog_;

    /// <summary>
    /// Page object
    /// </summary>
    private PageTreeNode rootPages_;

    /// <summary>
    /// Number of the object to assign
    /// </summary>
    private int objectNumber_=1;

    private System.Collections.Hashtable embeddedFontCache_=new System.Collections.Hashtable();

    internal String ImageRepHead=StringTable.GetString003();
    internal String filename=StringTable.GetString003();
    #endregion
  }
}
