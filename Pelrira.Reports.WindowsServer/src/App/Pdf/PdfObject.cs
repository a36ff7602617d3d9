using System;
using System.Collections.Generic;
using App.Pdf.Core;
using App.Pdf.Strings;

namespace App.Pdf {
  /// <summary>
  /// Manage the PDF object.
  /// </summary>
  /// <remarks>
  /// Provides a common base.
  /// </remarks>
  internal abstract class PdfObject {

    #region Public properties

    /// <summary>
    /// Obtains an object number.
    /// </summary>
    public int ObjectNumber {
      get {
        return objectNumber_;
      }
      set {
        objectNumber_=value;
      }
    }

    /// <summary>
    /// Gets a generation number.
    /// </summary>
    public int GenerationNumber {
      get {
        return generationNumber_;
      }
      set {
        generationNumber_=value;
      }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Returns the object number and the generation number.
    /// </summary>
    public String ReferenceString() {
      // Builds the reference text used when one object points to another.
      return String.Format( StringTable.GetString020(), ObjectNumber, GenerationNumber);
    }

    /// <summary>
    /// Writes the PDF compliant string to the stream.
    /// </summary>
    /// <remarks>
    /// It is based on the implementation of the derived class functionality.
    /// </remarks>
    public abstract void WriteTo( PdfStream stream );

    /// <summary>
    /// Write the opening of the PDF object.
    /// </summary>
    public virtual void WriteHeader( PdfStream stream ) {
      stream.WriteLineFormatted( StringTable.GetString021(), new Object[]{ ObjectNumber, GenerationNumber} );
    }

    /// <summary>
    /// Write the end of the PDF object.
    /// </summary>
    public virtual void WriteFooter(PdfStream stream) {
      stream.WriteLine(StringTable.GetString022());
    }
    #endregion

    #region Protected fields

    /// <summary>
    /// Object's number
    /// </summary>
    protected int objectNumber_;

    /// <summary>
    /// The object's generation number
    /// </summary>
    protected int generationNumber_;
    #endregion
  }

  /// <summary>
  /// A PDF name object, uniquely defined by an all major character string following the slash ( /).
  /// </summary>
  /// <remarks>
  /// It is not described as an actual instance. It is an object that is used for the preservation and comparison.
  /// </remarks>
  internal class PdfName {

    #region Public constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public PdfName(String name) {
      name_=name;
    }
    #endregion

    #region Public properties

    /// <summary>
    /// Name Object
    /// </summary>
    public String Value {
      get {
        return name_;
      }
    }

    #endregion

    #region Public methods
    
    /// <summary>
    /// Names compare by their text, so separate instances with the same name work as the same
    /// dictionary key.
    /// </summary>
    public override bool Equals(Object obj) {
      // Exact type match is required, so a subclass instance never equals a base instance.
      if (this==obj){return true;}
      if (obj==null || !GetType().Equals(obj.GetType())) return false;
      PdfName other=(PdfName) obj;
      return Value.Equals(other.Value);
    }

    public override int GetHashCode() {
      return Value.GetHashCode();
    }

    /// <summary>
    /// The display instance information in an appropriate format for the PDF.
    /// </summary>
    public override String ToString() {
      return StringTable.GetString023()+Value;
    }
    #endregion

    #region Private fields

    private String name_;
    #endregion
  }
  
  /// <summary>
  /// Specifying page
  /// </summary>
  /// <remarks>
  /// Manage PDF match the structure of the page object. Write the dictionary to describe a page's.
  /// </remarks>
  internal class PdfPage : PdfObject {

    #region Public constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public PdfPage(PdfDocument document, PdfRectangle mediabox) {
      document_=document;	// Document object
      mediabox_=mediabox;	// Size of the media page
      dict_.SetValue( PdfDictionary.TYPE, PAGE);	// Set Type value of the dictionary to Page.
    }
    #endregion

    #region Public properties

    /// <summary>
    /// The parent object (Page Tree)
    /// </summary>
    public PageTreeNode Parent {
      set {
        parent_=value;
      }
    }

    /// <summary>
    /// Size of the media page
    /// </summary>
    public PdfRectangle Mediabox {
      set {
        mediabox_=value;
      }
    }

    /// <summary>
    /// Dictionary to manage the page contents
    /// </summary>
    public PdfGraphics2D Contents {
      // The content stream and its resources are created and numbered on first access only.
      get {
        if( contents_==null){
          contents_=new PdfGraphics2D( document_, mediabox_);
          document_.Add( contents_);
          document_.Add( contents_.Resources);
        }
        return contents_;
      }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Write PDF format character string to the stream.
    /// </summary>
    public override void WriteTo(PdfStream stream) {
      if( parent_!=null){
        // Parent and Contents are set while writing, so the numbers assigned by the time of the
        // write are the ones used.
        dict_.SetValue( PARENT, parent_.ReferenceString());
      }

      dict_.SetValue( MEDIABOX, mediabox_);

      // Set up the dictionary only in the event SetContents.
      if( contents_!=null) {
        dict_.SetValue( CONTENTS, ((PdfObject)contents_).ReferenceString());
        dict_.SetValue( RESOURCES, ((PdfObject)contents_.Resources).ReferenceString());
      }

      WriteHeader( stream);
      dict_.WriteTo( stream);
      WriteFooter( stream);
    }
    #endregion

    #region Private fields
    private PageTreeNode parent_;
    private PdfDocument document_;
    private PdfGraphics2D contents_;
    private PdfDictionary dict_=new PdfDictionary();
    /// <summary>
    /// Pages are A4 unless a media box is given.
    /// </summary>
    private PdfRectangle mediabox_=MEDIA_A4;

    private static readonly PdfName PAGE=new PdfName( StringTable.GetString330());
    private static readonly PdfName PARENT=new PdfName( StringTable.GetString331());
    private static readonly PdfName MEDIABOX=new PdfName( StringTable.GetString332());
    private static readonly PdfName CONTENTS=new PdfName( StringTable.GetString333());
    private static readonly PdfName RESOURCES=new PdfName( StringTable.GetString334());
    #endregion

    #region Pagesize constants
    /// <summary>
    /// Sizes are in points (1/72 inch); A4 at 595 x 842 is about 210 x 297 mm.
    /// </summary>
    public static readonly PdfRectangle MEDIA_LETTER=new PdfRectangle( 0, 0, 283, 420);
    public static readonly PdfRectangle MEDIA_A3=new PdfRectangle( 0, 0, 842, 1191);
    public static readonly PdfRectangle MEDIA_A4=new PdfRectangle( 0, 0, 595, 842);
    public static readonly PdfRectangle MEDIA_A5=new PdfRectangle( 0, 0, 420, 595);
    public static readonly PdfRectangle MEDIA_B3=new PdfRectangle( 0, 0, 1032, 1460);
    public static readonly PdfRectangle MEDIA_B4=new PdfRectangle( 0, 0, 729, 1032);
    public static readonly PdfRectangle MEDIA_B5=new PdfRectangle( 0, 0, 516, 729);
    /// <summary>
    /// The landscape sizes swap width and height.
    /// </summary>
    public static readonly PdfRectangle MEDIA_LETTER_LANDSCAPE=new PdfRectangle( 0, 0, 420, 283);
    public static readonly PdfRectangle MEDIA_A3_LANDSCAPE=new PdfRectangle( 0, 0, 1191, 842);
    public static readonly PdfRectangle MEDIA_A4_LANDSCAPE=new PdfRectangle( 0, 0, 842, 595);
    public static readonly PdfRectangle MEDIA_A5_LANDSCAPE=new PdfRectangle( 0, 0, 595, 420);
    public static readonly PdfRectangle MEDIA_B3_LANDSCAPE=new PdfRectangle( 0, 0, 1460, 1032);
    public static readonly PdfRectangle MEDIA_B4_LANDSCAPE=new PdfRectangle( 0, 0, 1032, 729);
    public static readonly PdfRectangle MEDIA_B5_LANDSCAPE=new PdfRectangle( 0, 0, 729, 516);
    #endregion
  }
}
