/*
 * Builds PDF object model pieces: pages and a flat page tree, an array's text form, a font
 * encoding dictionary, tables of preset standard and CJK fonts, a generic font dictionary, a data
 * stream object, and image objects made from System.Drawing images with an optional alpha mask.
 * Each object keeps a PdfDictionary that its setters fill and that its Write method completes and
 * emits between calls to a(writer) and B(writer), so every setter must run before Write.
 * PageTree.AddPage registers a page with the PdfDocument and links it back as its parent. Fonts
 * report glyph widths through GetCharWidth, which MeasureText sums over a string.
 */
using System.Collections;
using App.Resources;
using Pdf.Core;
namespace Helpers
{
    /// <summary>
    /// Page object holding its dictionary, an optional parent tree, a media box and a canvas that
    /// is created on first use.
    /// </summary>
    internal class Page2 : PdfObject
    {
        private static PdfName PAGE = new PdfName(ResourceStrings.Text409());
        private static PdfName PARENT = new PdfName(ResourceStrings.Text410());
        private static PdfName MEDIABOX = new PdfName(ResourceStrings.Text411());
        private static PdfName CONTENTS = new PdfName(ResourceStrings.Text412());
        private static PdfName RESOURCES = new PdfName(ResourceStrings.Text413());
        private PageTree parent_;
        private PdfDocument document_;
        private PdfCanvas contents_;
        private PdfDictionary dict_ = new PdfDictionary();
        /// <summary>
        /// The constructor always overwrites this default, so MEDIA_A4 is only the value before
        /// construction finishes.
        /// </summary>
        private PdfRectangle mediabox_ = MEDIA_A4;
        /// <summary>
        /// Each rectangle runs from the origin to width and height; every _LANDSCAPE constant swaps
        /// the pair of its portrait form, e.g. A4 595×842 becomes 842×595.
        /// </summary>
        public static readonly PdfRectangle MEDIA_LETTER = new PdfRectangle(0, 0, 283, 420);
        public static readonly PdfRectangle MEDIA_A3 = new PdfRectangle(0, 0, 842, 1191);
        public static readonly PdfRectangle MEDIA_A4 = new PdfRectangle(0, 0, 595, 842);
        public static readonly PdfRectangle MEDIA_A5 = new PdfRectangle(0, 0, 420, 595);
        public static readonly PdfRectangle MEDIA_B3 = new PdfRectangle(0, 0, 1032, 1460);
        public static readonly PdfRectangle MEDIA_B4 = new PdfRectangle(0, 0, 729, 1032);
        public static readonly PdfRectangle MEDIA_B5 = new PdfRectangle(0, 0, 516, 729);
        public static readonly PdfRectangle MEDIA_LETTER_LANDSCAPE = new PdfRectangle(0, 0, 420, 283);
        public static readonly PdfRectangle MEDIA_A3_LANDSCAPE = new PdfRectangle(0, 0, 1191, 842);
        public static readonly PdfRectangle MEDIA_A4_LANDSCAPE = new PdfRectangle(0, 0, 842, 595);
        public static readonly PdfRectangle MEDIA_A5_LANDSCAPE = new PdfRectangle(0, 0, 595, 420);
        public static readonly PdfRectangle MEDIA_B3_LANDSCAPE = new PdfRectangle(0, 0, 1460, 1032);
        public static readonly PdfRectangle MEDIA_B4_LANDSCAPE = new PdfRectangle(0, 0, 1032, 729);
        public static readonly PdfRectangle MEDIA_B5_LANDSCAPE = new PdfRectangle(0, 0, 729, 516);
        /// <summary>
        /// The media box given here is used twice: for the MEDIABOX entry at Write and for the
        /// canvas size at the first read of Contents.
        /// </summary>
        public Page2(PdfDocument document, PdfRectangle mediabox)
            : base()
        {
            document_ = document;
            mediabox_ = mediabox;
            dict_.A(PdfDictionary.TYPE, PAGE);
        }
        public PageTree Parent
        {
            set
            {
                parent_ = value;
            }
        }
        /// <summary>
        /// A new box changes the MEDIABOX entry written later, but a canvas already created by
        /// Contents keeps the size it was built with.
        /// </summary>
        public PdfRectangle Mediabox
        {
            set
            {
                mediabox_ = value;
            }
        }
        /// <summary>
        /// The first read creates the canvas from the current mediabox_ and registers the canvas
        /// and then its Resources with the document; later reads return that same canvas. Only a
        /// page whose Contents was read gets CONTENTS and RESOURCES entries in Write.
        /// </summary>
        public PdfCanvas Contents
        {
            get
            {
                if (contents_ == null)
                {
                    contents_ = new PdfCanvas(document_, mediabox_);
                    document_.Add(contents_);
                    document_.Add(contents_.Resources);
                }
                return contents_;
            }
        }
        /// <summary>
        /// Entries are filled at write time, so Parent, Mediabox and Contents must be settled
        /// before this runs; PARENT is left out when no PageTree adopted the page.
        /// </summary>
        public override void Write(PdfWriter writer)
        {
            if (parent_ != null)
            {
                dict_.A(PARENT, parent_.A());
            }
            dict_.A(MEDIABOX, mediabox_);
            if (contents_ != null)
            {
                dict_.A(CONTENTS, ((PdfObject)contents_).A());
                dict_.A(RESOURCES, ((PdfObject)contents_.Resources).A());
            }
            // Same framing as the other objects here: a(writer), the dictionary, then B(writer).
            a(writer);
            dict_.A(writer);
            B(writer);
        }
    }
}
namespace Helpers
{
    /// <summary>
    /// Page tree node with TYPE PAGES whose kids are collected through AddPage and listed in KIDS
    /// at write time.
    /// </summary>
    internal class PageTree : PdfObject
    {
        private static PdfName PAGES = new PdfName(ResourceStrings.Text311());
        private static PdfName COUNT = new PdfName(ResourceStrings.Text414());
        private static PdfName KIDS = new PdfName(ResourceStrings.Text415());
        private PdfDocument document_;
        private PdfDictionary dict_ = new PdfDictionary();
        /// <summary>
        /// Kids stay in insertion order, which is the order written to KIDS.
        /// </summary>
        private ArrayList kidsList_ = new ArrayList();
        public PageTree(PdfDocument document)
            : base()
        {
            document_ = document;
            dict_.A(PdfDictionary.TYPE, PAGES);
        }
        /// <summary>
        /// Only Page2 entries are counted; a PageTree entry in the list adds nothing, e.g. three
        /// pages and one subtree give 3.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                foreach (object o in kidsList_)
                {
                    if (o is Page2)
                    {
                        ++count;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// Registers the page with the document, makes this tree its parent so the page writes a
        /// PARENT entry, then appends it to the kids.
        /// </summary>
        public void AddPage(Page2 page)
        {
            document_.Add(page);
            page.Parent = this;
            kidsList_.Add(page);
        }
        /// <summary>
        /// COUNT and KIDS are computed from kidsList_ on each call; entries that are neither
        /// PageTree nor Page2 are skipped.
        /// </summary>
        public override void Write(PdfWriter writer)
        {
            dict_.A(COUNT, Count.ToString());
            PdfArray kids = new PdfArray();
            foreach (object o in kidsList_)
            {
                if (o is PageTree)
                {
                    kids.Add(((PageTree)o).A());
                }
                else
                {
                    if (o is Page2)
                    {
                        kids.Add(((Page2)o).A());
                    }
                }
            }
            // KIDS stores the PdfArray's text form from its ToString, not the array object.
            dict_.A(KIDS, kids.ToString());
            a(writer);
            dict_.A(writer);
            B(writer);
        }
    }
}
namespace Pdf.Core
{
    using System.Text;
    /// <summary>
    /// ArrayList whose ToString gives the text form used when an array is written inside a
    /// dictionary.
    /// </summary>
    internal class PdfArray : ArrayList
    {
        public PdfArray()
            : base()
        {
        }
        /// <summary>
        /// Builds the text in a PdfWriter: Text26, then each element's ToString followed by Text27,
        /// then Text28. The separator also follows the last element, so two elements give open, e1,
        /// sep, e2, sep, close; an empty array gives just open and close.
        /// </summary>
        public override string ToString()
        {
            PdfWriter buffer = new PdfWriter();
            buffer.WriteText(ResourceStrings.Text26());
            foreach (object o in this)
            {
                buffer.WriteText(o.ToString() + ResourceStrings.Text27());
            }
            buffer.WriteText(ResourceStrings.Text28());
            return buffer.ToString();
        }
    }
}
namespace Helpers
{
    /// <summary>
    /// Encoding dictionary that is itself a PdfDictionary: TYPE is ENCODING and DIFFERENCES is
    /// bound to differences_ in the constructor.
    /// </summary>
    internal class FontEncoding : PdfDictionary
    {
        private static PdfName DIFFERENCES = new PdfName(ResourceStrings.Text416());
        private static PdfName ENCODING = new PdfName(ResourceStrings.Text417());
        /// <summary>
        /// Starting at 255 and 0 makes the range empty; nothing in this class changes either value.
        /// </summary>
        private int firstChar_ = 255;
        private int lastChar_ = 0;
        protected PdfDocument document_;
        /// <summary>
        /// CharProcs and Widths are handed out by reference; PdfFont.Encoding links them into the
        /// font dictionary.
        /// </summary>
        private PdfDictionary charProcs_ = new PdfDictionary();
        private PdfArray widths_ = new PdfArray();
        private PdfArray differences_ = new PdfArray();
        public FontEncoding(PdfDocument document)
            : base()
        {
            document_ = document;
            A(PdfDictionary.TYPE, ENCODING);
            Differences = differences_;
        }
        public PdfArray Differences
        {
            set
            {
                A(DIFFERENCES, value);
            }
        }
        public PdfDictionary CharProcs
        {
            get
            {
                return charProcs_;
            }
        }
        public PdfArray Widths
        {
            get
            {
                return widths_;
            }
        }
        public int FirstChar
        {
            get
            {
                return firstChar_;
            }
        }
        public int LastChar
        {
            get
            {
                return lastChar_;
            }
        }
        /// <summary>
        /// Clears differences_ (the array bound to DIFFERENCES) and widths_, then adds one Text157
        /// entry per code from FirstChar to LastChar inclusive, e.g. 32 to 126 gives 95 entries.
        /// With the initial 255 and 0 the loop adds none.
        /// </summary>
        public void ResetWidths()
        {
            differences_.Clear();
            widths_.Clear();
            for (int i = firstChar_; i <= lastChar_; i++)
            {
                widths_.Add(ResourceStrings.Text157());
            }
        }
    }
}
namespace Pdf.Core
{
    /// <summary>
    /// Table of the twelve preset Type1 fonts, read through the indexer with the constants below.
    /// </summary>
    internal class StandardFonts
    {
        public static readonly int Arial = 0;
        public static readonly int ArialBold = 1;
        public static readonly int ArialItalic = 2;
        public static readonly int ArialBoldItalic = 3;
        public static readonly int TimesRoman = 4;
        public static readonly int TimesRomanBold = 5;
        public static readonly int TimesRomanItalic = 6;
        public static readonly int TimesRomanBoldItalic = 7;
        public static readonly int Courier = 8;
        public static readonly int CourierBold = 9;
        public static readonly int CourierItalic = 10;
        public static readonly int CourierBoldItalic = 11;
        /// <summary>
        /// Each StandardFonts instance builds its own twelve fonts in constant order; an index
        /// outside 0 to 11 throws IndexOutOfRangeException.
        /// </summary>
        private global::Helpers.PdfFont[] fonts_ = new global::Helpers.PdfFont[]{ new StandardFont(StandardFont.Arial), new StandardFont(StandardFont.ArialBold), new StandardFont(StandardFont.ArialItalic), new StandardFont(StandardFont.ArialBoldItalic), new StandardFont(StandardFont.TimesRoman), new StandardFont(StandardFont.TimesRomanBold), new StandardFont(StandardFont.TimesRomanItalic), new StandardFont(StandardFont.TimesRomanBoldItalic), new StandardFont(StandardFont.Courier), new StandardFont(StandardFont.CourierBold), new StandardFont(StandardFont.CourierItalic), new StandardFont(StandardFont.CourierBoldItalic) };
        public StandardFonts()
            : base()
        {
        }
        public global::Helpers.PdfFont this[int n]
        {
            get
            {
                return fonts_[n];
            }
        }
        /// <summary>
        /// Preset font whose dictionary values come from parallel arrays indexed by the constructor
        /// argument.
        /// </summary>
        private class StandardFont : global::Helpers.PdfFont
        {
            public static readonly int Arial = 0;
            public static readonly int ArialBold = 1;
            public static readonly int ArialItalic = 2;
            public static readonly int ArialBoldItalic = 3;
            public static readonly int TimesRoman = 4;
            public static readonly int TimesRomanBold = 5;
            public static readonly int TimesRomanItalic = 6;
            public static readonly int TimesRomanBoldItalic = 7;
            public static readonly int Courier = 8;
            public static readonly int CourierBold = 9;
            public static readonly int CourierItalic = 10;
            public static readonly int CourierBoldItalic = 11;
            private global::PdfFonts.h descendantFont_;
            /// <summary>
            /// As an instance field this array is built for every font; the constructor keeps only
            /// entry n. Its order must match the constants and baseFontName_.
            /// </summary>
            private global::PdfFonts.h[] ttFont_ = new global::PdfFonts.h[]{ new global::PdfFonts.L(), new global::PdfFonts.ArialBoldFont(), new global::PdfFonts.ArialItalicFont(), new global::PdfFonts.ArialBoldItalicFont(), new global::PdfFonts.TimesRomanFont(), new global::PdfFonts.TimesBoldFont(), new global::PdfFonts.TimesItalicFont(), new global::PdfFonts.TimesBoldItalicFont(), new global::PdfFonts.N(), new global::PdfFonts.n(), new global::PdfFonts.O(), new global::PdfFonts.o() };
            private static string[] baseFontName_ = new string[]{ ResourceStrings.Text303(), ResourceStrings.Text546(), ResourceStrings.Text547(), ResourceStrings.Text548(), ResourceStrings.Text549(), ResourceStrings.Text550(), ResourceStrings.Text551(), ResourceStrings.Text552(), ResourceStrings.Text373(), ResourceStrings.Text553(), ResourceStrings.Text554(), ResourceStrings.Text555() };
            /// <summary>
            /// n picks the base font name and descendant; Name is Text350 plus n+1, e.g.
            /// CourierBold (9) gets the suffix 10. SubType TYPE1, a fixed encoding name and Size 12
            /// are the same for all twelve.
            /// </summary>
            public StandardFont(int n)
                : base()
            {
                SubType = TYPE1;
                Name = new PdfName(ResourceStrings.Text350() + (n + 1).ToString());
                BaseFont = new PdfName(baseFontName_[n]);
                EncodingName = new PdfName(ResourceStrings.Text545());
                DescendantFontTTF = ttFont_[n];
                Size = 12;
            }
            /// <summary>
            /// Passes the value to the base, which appends it to the descendant list written by
            /// Write, and keeps it for Ascent and Descent.
            /// </summary>
            public override global::PdfFonts.h DescendantFontTTF
            {
                set
                {
                    base.DescendantFontTTF = value;
                    descendantFont_ = value;
                }
            }
            public override int Ascent
            {
                get
                {
                    return descendantFont_.Ascent;
                }
            }
            public override int Descent
            {
                get
                {
                    return descendantFont_.Descent;
                }
            }
            /// <summary>
            /// Fixed width rule: printable ASCII from space to tilde and the code points U+FF66 to
            /// U+FF9F give 500, everything else 1000. For example 'A' gives 500 and a kanji gives
            /// 1000.
            /// </summary>
            public override int GetCharWidth(char c)
            {
                if (' ' <= c && c <= '~')
                {
                    return 500;
                }
                if (65382 <= c && c <= 65439)
                {
                    return 500;
                }
                return 1000;
            }
        }
    }
}
namespace Helpers
{
    /// <summary>
    /// Font dictionary base: setters write straight into dict_, while the font descriptor, encoding
    /// and descendant fonts are kept in fields and turned into entries by Write.
    /// </summary>
    internal class PdfFont : PdfObject
    {
        public static readonly PdfName TYPE0 = new PdfName(ResourceStrings.Text418());
        public static readonly PdfName TYPE1 = new PdfName(ResourceStrings.Text419());
        public static readonly PdfName MMTYPE1 = new PdfName(ResourceStrings.Text420());
        public static readonly PdfName TRUETYPE = new PdfName(ResourceStrings.Text421());
        public static readonly PdfName CIDFONTTYPE0 = new PdfName(ResourceStrings.Text422());
        public static readonly PdfName CIDFONTTYPE2 = new PdfName(ResourceStrings.Text423());
        private static PdfName SUBTYPE = new PdfName(ResourceStrings.Text424());
        private static PdfName FONTNAME = new PdfName(ResourceStrings.Text425());
        private static PdfName BASEFONT = new PdfName(ResourceStrings.Text426());
        private static PdfName FIRSTCHAR = new PdfName(ResourceStrings.Text427());
        private static PdfName LASTCHAR = new PdfName(ResourceStrings.Text428());
        private static PdfName WIDTHS = new PdfName(ResourceStrings.Text429());
        private static PdfName FONTDESCRIPTOR = new PdfName(ResourceStrings.Text387());
        private static PdfName ENCODING = new PdfName(ResourceStrings.Text417());
        private static PdfName TOUNICODE = new PdfName(ResourceStrings.Text430());
        private static PdfName DESCENDANTFONTS = new PdfName(ResourceStrings.Text431());
        private static PdfName CHARPROCS = new PdfName(ResourceStrings.Text432());
        private static PdfName FONTBBOX = new PdfName(ResourceStrings.Text392());
        private static PdfName FONTMATRIX = new PdfName(ResourceStrings.Text433());
        private static PdfName FONT = new PdfName(ResourceStrings.Text434());
        private m fontDescriptor_;
        private FontEncoding encoding_;
        /// <summary>
        /// Protected so subclasses can add entries; every property below reads or writes this one
        /// dictionary.
        /// </summary>
        protected PdfDictionary dict_ = new PdfDictionary();
        private ArrayList descendantFontList_ = new ArrayList();
        private ArrayList descendantFontListTTF_ = new ArrayList();
        /// <summary>
        /// Size is kept only in this field and never becomes a dictionary entry.
        /// </summary>
        private int size_ = 12;
        public PdfFont()
            : base()
        {
            dict_.A(PdfDictionary.TYPE, FONT);
        }
        public PdfName SubType
        {
            get
            {
                return (PdfName)dict_[SUBTYPE];
            }
            set
            {
                dict_.A(SUBTYPE, value);
            }
        }
        public PdfName Name
        {
            get
            {
                return (PdfName)dict_[FONTNAME];
            }
            set
            {
                dict_.A(FONTNAME, value);
            }
        }
        public PdfName BaseFont
        {
            get
            {
                return (PdfName)dict_[BASEFONT];
            }
            set
            {
                dict_.A(BASEFONT, value);
            }
        }
        /// <summary>
        /// Stored as a string and read back with Convert.ToInt32; Write overwrites it from the
        /// encoding when one is set.
        /// </summary>
        public int FirstChar
        {
            get
            {
                return System.Convert.ToInt32(dict_[FIRSTCHAR]);
            }
            set
            {
                dict_.A(FIRSTCHAR, value.ToString());
            }
        }
        public int LastChar
        {
            get
            {
                return System.Convert.ToInt32(dict_[LASTCHAR]);
            }
            set
            {
                dict_.A(LASTCHAR, value.ToString());
            }
        }
        public PdfArray Widths
        {
            get
            {
                return (PdfArray)dict_[WIDTHS];
            }
            set
            {
                dict_.A(WIDTHS, value);
            }
        }
        public m FontDescriptor
        {
            get
            {
                return fontDescriptor_;
            }
            set
            {
                fontDescriptor_ = value;
            }
        }
        /// <summary>
        /// EncodingName and Encoding share the ENCODING key, so whichever was set last is written.
        /// </summary>
        public PdfName EncodingName
        {
            get
            {
                return (PdfName)dict_[ENCODING];
            }
            set
            {
                dict_.A(ENCODING, value);
            }
        }
        /// <summary>
        /// Keeps the encoding for FirstChar and LastChar at write time, stores it under ENCODING,
        /// adds its CharProcs, and makes the font's Widths entry the encoding's own widths array.
        /// </summary>
        public FontEncoding Encoding
        {
            get
            {
                return encoding_;
            }
            set
            {
                encoding_ = value;
                dict_.A(ENCODING, value);
                dict_.A(CHARPROCS, value.CharProcs);
                Widths = value.Widths;
            }
        }
        public int Size
        {
            get
            {
                return size_;
            }
            set
            {
                size_ = value;
            }
        }
        /// <summary>
        /// DescendantFont and DescendantFontTTF both append to descendantFontList_; each set adds
        /// another entry, so setting the same font twice lists it twice.
        /// </summary>
        public virtual global::PdfFonts.CidFont DescendantFont
        {
            set
            {
                descendantFontList_.Add(value);
            }
        }
        public ArrayList DescendantFonts
        {
            get
            {
                return descendantFontList_;
            }
        }
        public virtual global::PdfFonts.h DescendantFontTTF
        {
            set
            {
                descendantFontList_.Add(value);
            }
        }
        public PdfToUnicodeCMap ToUnicodeObject
        {
            set
            {
                dict_.A(TOUNICODE, value.A());
            }
        }
        public PdfRectangle FontBBox
        {
            set
            {
                dict_.A(FONTBBOX, value);
            }
        }
        public PdfArray FontMatrix
        {
            set
            {
                dict_.A(FONTMATRIX, value);
            }
        }
        /// <summary>
        /// Default of 0; the preset fonts in this document override Ascent and Descent with their
        /// descendant font's values.
        /// </summary>
        public virtual int Ascent
        {
            get
            {
                return 0;
            }
        }
        public virtual int Descent
        {
            get
            {
                return 0;
            }
        }
        public override string ToString()
        {
            return base.ToString();
        }
        /// <summary>
        /// Equal only for the same runtime type, not a subclass; two fonts with no Name are equal,
        /// one unnamed and one named are not, otherwise the Names decide.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((object)this == obj)
            {
                return true;
            }
            if (obj == null || !obj.GetType().Equals(GetType()))
            {
                return false;
            }
            PdfFont other = (PdfFont)obj;
            if (Name == null && other.Name == null)
            {
                return true;
            }
            if (Name == null && other.Name != null)
            {
                return false;
            }
            if (Name != null && other.Name == null)
            {
                return false;
            }
            return Name.Equals(other.Name);
        }
        /// <summary>
        /// Matches Equals for named fonts; Name must be set before a font is hashed.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        /// <summary>
        /// Sums widths one UTF-16 unit at a time, except that a high surrogate followed by a low
        /// surrogate is measured once through MeasureCodePoint and both are skipped. Text must not
        /// be null. With the preset fonts, 'a' plus an emoji gives 500 + 1000 + 1000 = 2500; a lone
        /// surrogate goes to GetCharWidth alone.
        /// </summary>
        public int MeasureText(string text)
        {
            int width = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    width += MeasureCodePoint(char.ConvertToUtf32(text[i], text[i + 1]));
                    i++;
                }
                else
                {
                    width += GetCharWidth(text[i]);
                }
            }
            return width;
        }
        /// <summary>
        /// Default splits the code point back into its two UTF-16 units and adds their widths, so
        /// it equals measuring each unit; subclasses can override to measure the pair as one.
        /// </summary>
        protected virtual int MeasureCodePoint(int codePoint)
        {
            string pair = char.ConvertFromUtf32(codePoint);
            return GetCharWidth(pair[0]) + GetCharWidth(pair[1]);
        }
        /// <summary>
        /// Default width 0, so the base class measures every string as 0.
        /// </summary>
        public virtual int GetCharWidth(char c)
        {
            return 0;
        }
        /// <summary>
        /// FONTDESCRIPTOR, DESCENDANTFONTS, FIRSTCHAR and LASTCHAR are derived here, so the
        /// descriptor, descendants and encoding must be set before Write.
        /// </summary>
        public override void Write(PdfWriter writer)
        {
            if (fontDescriptor_ != null)
            {
                dict_.A(FONTDESCRIPTOR, fontDescriptor_.A());
            }
            if (descendantFontList_.Count > 0)
            {
                PdfArray fonts = new PdfArray();
                foreach (object o in descendantFontList_)
                {
                    // Every list entry is cast to PdfFont to read its Name; entries with no Name
                    // go through the h cast, named ones through the CidFont cast.
                    if (((PdfFont)o).Name == null)
                    {
                        fonts.Add(((global::PdfFonts.h)o).A());
                    }
                    else
                    {
                        fonts.Add(((global::PdfFonts.CidFont)o).A());
                    }
                }
                dict_.A(DESCENDANTFONTS, fonts);
            }
            if (encoding_ != null)
            {
                FirstChar = encoding_.FirstChar;
                LastChar = encoding_.LastChar;
            }
            a(writer);
            dict_.A(writer);
            B(writer);
        }
    }
}
namespace Helpers
{
    /// <summary>
    /// Stream object that holds data passed through FlateCompressor.A along with LENGTH, LENGTH1
    /// and FILTER entries.
    /// </summary>
    internal class CidGidMapSource : PdfObject
    {
        private static PdfName LENGTH = new PdfName(ResourceStrings.Text384());
        private static PdfName LENGTH1 = new PdfName(ResourceStrings.Text435());
        private static PdfName FILTER = new PdfName(ResourceStrings.Text385());
        private static PdfName FLATEDECODE = new PdfName(ResourceStrings.Text386());
        private byte[] compressedData_;
        private PdfDictionary dict_ = new PdfDictionary();
        internal CidGidMapSource(byte[] data)
            : base()
        {
            SetData(data);
        }
        /// <summary>
        /// Reads the input length before the conversion so LENGTH1 records the input size and
        /// LENGTH the converted size, e.g. 1000 input bytes that become 300 give LENGTH 300 and
        /// LENGTH1 1000. Calling it again replaces the data and all three entries.
        /// </summary>
        internal void SetData(byte[] data)
        {
            int length1 = data.Length;
            compressedData_ = FlateCompressor.A(data);
            dict_.A(LENGTH, compressedData_.Length.ToString());
            dict_.A(LENGTH1, length1.ToString());
            dict_.A(FILTER, FLATEDECODE);
        }
        /// <summary>
        /// Writes the dictionary, a Text302 line, the raw bytes, then Text3 and Text377 lines,
        /// inside the a and B framing.
        /// </summary>
        public override void Write(PdfWriter writer)
        {
            a(writer);
            dict_.A(writer);
            writer.WriteLine(ResourceStrings.Text302());
            writer.Write(compressedData_, 0, compressedData_.Length);
            writer.WriteLine(ResourceStrings.Text3());
            writer.WriteLine(ResourceStrings.Text377());
            B(writer);
        }
    }
}
namespace Helpers
{
    using System.Drawing;
    using System.Drawing.Imaging;
    /// <summary>
    /// Image object that turns a System.Drawing image into a byte stream with its dictionary, and
    /// can build a separate grey mask image from the image's transparency.
    /// </summary>
    internal class PdfImage : PdfObject
    {
        private static PdfName SUBTYPE = new PdfName(ResourceStrings.Text424());
        private static PdfName WIDTH = new PdfName(ResourceStrings.Text440());
        private static PdfName HEIGHT = new PdfName(ResourceStrings.Text441());
        private static PdfName COLORSPACE = new PdfName(ResourceStrings.Text442());
        private static PdfName BITSPERCOMPONENT = new PdfName(ResourceStrings.Text443());
        private static PdfName LENGTH = new PdfName(ResourceStrings.Text384());
        private static PdfName FILTER = new PdfName(ResourceStrings.Text385());
        private static PdfName XOBJECT = new PdfName(ResourceStrings.Text444());
        private static PdfName IMAGE = new PdfName(ResourceStrings.Text445());
        private static PdfName Separation = new PdfName(ResourceStrings.Text446());
        private static PdfName CALGRAY = new PdfName(ResourceStrings.Text447());
        private static PdfName DEVICEGRAY = new PdfName(ResourceStrings.Text448());
        private static PdfName DEVICERGB = new PdfName(ResourceStrings.Text449());
        private static PdfName FLATEDECODE = new PdfName(ResourceStrings.Text386());
        private static PdfName DCTDECODE = new PdfName(ResourceStrings.Text450());
        /// <summary>
        /// Holds the image bytes that Write emits; each Set method replaces it with a new writer.
        /// </summary>
        private PdfWriter stream_;
        private PdfName name_;
        /// <summary>
        /// Added to the stream length in LENGTH; it starts at 0 and nothing in this class changes
        /// it.
        /// </summary>
        internal long swap_img_size;
        private PdfWriter alphaMaskStream_;
        private PdfDictionary alphaMaskDict_;
        private bool hasAlphaMask_;
        internal PdfWriter ImageStream;
        /// <summary>
        /// Zero, the starting value, means Write adds no mask reference.
        /// </summary>
        private int alphaMaskObjectNumber_;
        internal PdfDictionary dict_ = new PdfDictionary();
        /// <summary>
        /// Defaults of 1 exist only in the fields; no WIDTH or HEIGHT entry exists until the
        /// setters run.
        /// </summary>
        private int width_ = 1;
        private int height_ = 1;
        public PdfWriter AlphaMaskStream
        {
            get
            {
                return alphaMaskStream_;
            }
            set
            {
                alphaMaskStream_ = value;
            }
        }
        public PdfDictionary AlphaMaskDict
        {
            get
            {
                return alphaMaskDict_;
            }
            set
            {
                alphaMaskDict_ = value;
            }
        }
        public bool HasAlphaMask
        {
            get
            {
                return hasAlphaMask_;
            }
            set
            {
                hasAlphaMask_ = value;
            }
        }
        public PdfImage()
            : base()
        {
            stream_ = new PdfWriter();
            dict_.A(PdfDictionary.TYPE, XOBJECT);
            dict_.A(SUBTYPE, IMAGE);
            hasAlphaMask_ = false;
            swap_img_size = 0L;
        }
        public PdfName Name
        {
            get
            {
                return name_;
            }
            set
            {
                name_ = value;
            }
        }
        /// <summary>
        /// Width and Height update both the field and the dictionary entry, so the two stay in
        /// step.
        /// </summary>
        public int Width
        {
            get
            {
                return width_;
            }
            set
            {
                width_ = value;
                dict_.A(WIDTH, value.ToString());
            }
        }
        public int Height
        {
            get
            {
                return height_;
            }
            set
            {
                height_ = value;
                dict_.A(HEIGHT, value.ToString());
            }
        }
        /// <summary>
        /// An unnamed image equals only itself, and other images must have the exact same type and
        /// an equal Name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj == null || Name == null
                 || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            PdfImage pdfImage = (PdfImage)obj;
            return Name.Equals(pdfImage.Name);
        }
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        /// <summary>
        /// Call SetImage or a gray variant first, and SetAlphaMaskObjectNumber too when a mask
        /// reference is wanted.
        /// </summary>
        public override void Write(PdfWriter writer)
        {
            try
            {
                // The mask reference is added only when all four hold: a mask was built, its
                // object number is positive, and its stream exists and is not empty.
                if (HasAlphaMask && alphaMaskObjectNumber_ > 0 && alphaMaskStream_ != null && alphaMaskStream_.Length > 0)
                {
                    dict_.A(new PdfName(ResourceStrings.Text436()), alphaMaskObjectNumber_.ToString() + ResourceStrings.Text437());
                }
                // LENGTH is stream_.Length plus swap_img_size, taken at write time.
                dict_.A(LENGTH, (stream_.Length + swap_img_size).ToString());
                a(writer);
                // The dictionary is written through its ToString and WriteLine here, where the
                // other objects call dict_.A(writer).
                writer.WriteLine(dict_.ToString());
                writer.WriteLine(ResourceStrings.Text302());
                // Rewinds first so all of stream_ is read, whatever its position was.
                stream_.Position = 0;
                byte[] buf = new byte[stream_.Length];
                stream_.Read(buf, 0, buf.Length);
                writer.Write(buf, 0, buf.Length);
                writer.WriteLine(ResourceStrings.Text377());
                B(writer);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
            }
        }
        /// <summary>
        /// Emits three bytes per pixel, row by row from the top, and sets DEVICERGB, a
        /// BITSPERCOMPONENT value and FLATEDECODE.
        /// </summary>
        public unsafe void SetImage(Image img)
        {
            // Only negative sizes are rejected; a zero size passes and gives an empty pixel
            // stream.
            if (img.Width < 0 || img.Height < 0)
            {
                throw new System.ArgumentException(ResourceStrings.Text438());
            }
            Width = img.Width;
            Height = img.Height;
            dict_.A(COLORSPACE, DEVICERGB);
            dict_.A(BITSPERCOMPONENT, ResourceStrings.Text439());
            dict_.A(FILTER, FLATEDECODE);
            stream_ = new PdfWriter();
            PdfWriter b = new PdfWriter();
            // Works on a copy, and LockBits with Format24bppRgb gives three bytes per pixel
            // whatever img's own format is.
            Bitmap bmpPict = new Bitmap(img);
            BitmapData imageLockBitmap = bmpPict.LockBits(new Rectangle(0, 0, bmpPict.Width, bmpPict.Height),
                    ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            int imageWidth = imageLockBitmap.Width;
            int imageHeight = imageLockBitmap.Height;
            // Rows are padded to a multiple of four bytes, so the gap is skipped after each row,
            // e.g. width 5 gives 15 data bytes, stride 16 and an offset of 1.
            int imageStrideOffset = imageLockBitmap.Stride - imageWidth * 3;
            byte* imagePtr = (byte*)imageLockBitmap.Scan0;
            for (int yAxis = 0; yAxis < imageHeight; yAxis++)
            {
                for (int xAxis = 0; xAxis < imageWidth; xAxis++)
                {
                    // In memory a 24bpp pixel is stored blue, green, red, so bytes 2, 1, 0 are
                    // written as red, green, blue.
                    b.WriteByte(imagePtr[2]);
                    b.WriteByte(imagePtr[1]);
                    b.WriteByte(imagePtr[0]);
                    imagePtr += 3;
                }
                imagePtr += imageStrideOffset;
            }
            bmpPict.UnlockBits(imageLockBitmap);
            bmpPict.Dispose();
            bmpPict = null;
            // The result of FlateCompressor.A replaces b and is copied into stream_, which
            // ImageStream then exposes.
            b = FlateCompressor.A(b);
            b.WriteTo(stream_);
            b.Close();
            b.Dispose();
            b = null;
            stream_.Close();
            ImageStream = stream_;
        }
        public void SetAlphaMaskObjectNumber(int n)
        {
            alphaMaskObjectNumber_ = n;
        }
        public int GetAlphaMaskObjectNumber()
        {
            return alphaMaskObjectNumber_;
        }
        /// <summary>
        /// SetImage must run first, since it sets Width and Height; BuildAlphaMask then sets
        /// HasAlphaMask.
        /// </summary>
        public void SetImageWithAlphaMask(Image img)
        {
            SetImage(img);
            BuildAlphaMask(img);
        }
        /// <summary>
        /// Builds an 8-bit grey mask whose dictionary is alphaMaskDict_ and whose bytes are
        /// alphaMaskStream_, keeping them only when some pixel is not fully opaque.
        /// </summary>
        private unsafe void BuildAlphaMask(Image img)
        {
            bool somean = false;
            alphaMaskDict_ = new PdfDictionary();
            alphaMaskStream_ = new PdfWriter();
            PdfWriter b = new PdfWriter();
            // An indexed image is cloned as it is, so its palette and index bytes are kept.
            Bitmap bmpPict = img.PixelFormat == PixelFormat.Format8bppIndexed ? (Bitmap)img.Clone() : new Bitmap(img);
            alphaMaskDict_.A(COLORSPACE, DEVICEGRAY);
            alphaMaskDict_.A(BITSPERCOMPONENT, 8);
            alphaMaskDict_.A(FILTER, FLATEDECODE);
            alphaMaskDict_.A(WIDTH, bmpPict.Width);
            alphaMaskDict_.A(HEIGHT, bmpPict.Height);
            // Indexed images mark one palette index as transparent; all others get a 32bpp copy
            // and keep their alpha byte.
            if (img.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                ColorPalette colorPallette = bmpPict.Palette;
                int index = -1;
                // The first palette entry with alpha below 255 is the transparent index; later
                // translucent entries are ignored.
                for (int i = 0; i < colorPallette.Entries.Length; i++)
                {
                    if (colorPallette.Entries[i].A < 255)
                    {
                        index = i;
                        somean = true;
                        break;
                    }
                }
                // With no translucent entry, the HasTranslucent or HasAlpha image flags still turn
                // on the mask, with palette index 0 treated as transparent.
                if (!somean)
                {
                    ImageFlags imgflags = (ImageFlags)img.Flags;
                    somean = (imgflags & ImageFlags.HasTranslucent) == ImageFlags.HasTranslucent || (imgflags & ImageFlags.HasAlpha) == ImageFlags.HasAlpha;
                    if (somean)
                    {
                        index = 0;
                    }
                }
                BitmapData imageLockBitmap = bmpPict.LockBits(new Rectangle(0, 0, bmpPict.Width,
                        bmpPict.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                int imageWidth = imageLockBitmap.Width;
                int imageHeight = imageLockBitmap.Height;
                // One byte per pixel here, so the row padding is stride minus width.
                int imageStrideOffset = imageLockBitmap.Stride - imageWidth;
                byte* imagePtr = (byte*)imageLockBitmap.Scan0;
                for (int yAxis = 0; yAxis < imageHeight; yAxis++)
                {
                    for (int xAxis = 0; xAxis < imageWidth; xAxis++)
                    {
                        // Pixels holding the transparent index become 0 and all others 255, e.g.
                        // with index 3 a pixel of value 3 gives 0; this branch yields only 0 or
                        // 255.
                        byte outByte = ((* imagePtr) == index) ? (byte)0 : (byte)255;
                        b.WriteByte(outByte);
                        imagePtr += 1;
                    }
                    imagePtr += imageStrideOffset;
                }
                bmpPict.UnlockBits(imageLockBitmap);
            }
            else
            {
                // In memory each 32bpp ARGB pixel is stored blue, green, red, alpha, so byte 3 is
                // the alpha.
                BitmapData imageLockBitmap = bmpPict.LockBits(new Rectangle(0, 0, bmpPict.Width,
                        bmpPict.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                int imageWidth = imageLockBitmap.Width;
                int imageHeight = imageLockBitmap.Height;
                int imageStrideOffset = imageLockBitmap.Stride - imageWidth * 4;
                byte* imagePtr = (byte*)imageLockBitmap.Scan0;
                for (int yAxis = 0; yAxis < imageHeight; yAxis++)
                {
                    for (int xAxis = 0; xAxis < imageWidth; xAxis++)
                    {
                        // Alpha is copied as is, so partial transparency keeps its level, e.g. 128
                        // stays 128.
                        byte trans = imagePtr[3];
                        if (trans < 255)
                        {
                            somean = true;
                        }
                        b.WriteByte(trans);
                        imagePtr += 4;
                    }
                    imagePtr += imageStrideOffset;
                }
                bmpPict.UnlockBits(imageLockBitmap);
            }
            bmpPict.Dispose();
            // With every pixel opaque the bytes are dropped and HasAlphaMask is false;
            // alphaMaskDict_ stays filled and alphaMaskStream_ stays an empty writer.
            if (!somean)
            {
                b.Close();
                b.Dispose();
                HasAlphaMask = false;
                return;
            }
            b = FlateCompressor.A(b);
            b.WriteTo(alphaMaskStream_);
            b.Close();
            b.Dispose();
            HasAlphaMask = true;
        }
        /// <summary>
        /// Returns null unless BuildAlphaMask kept a mask; otherwise a new image carrying the mask
        /// dictionary entries and a copy of the mask bytes.
        /// </summary>
        public PdfImage CreateAlphaMaskImage()
        {
            if (!HasAlphaMask || alphaMaskStream_ == null)
            {
                return null;
            }
            PdfImage alphaImage = new PdfImage();
            alphaImage.Width = Width;
            alphaImage.Height = Height;
            alphaImage.dict_.A(PdfDictionary.TYPE, XOBJECT);
            alphaImage.dict_.A(SUBTYPE, IMAGE);
            // This LENGTH is replaced when the new image is written, by its stream length plus its
            // swap_img_size of 0.
            alphaImage.dict_.A(LENGTH, (int)alphaMaskStream_.Length);
            if (alphaMaskDict_ != null)
            {
                // Mask entries are copied last, so on a shared key such as WIDTH or HEIGHT the
                // mask dictionary's value wins.
                foreach (System.Collections.DictionaryEntry de in alphaMaskDict_)
                {
                    alphaImage.dict_.A((PdfName)de.Key, de.Value);
                }
            }
            alphaImage.stream_ = new PdfWriter();
            alphaMaskStream_.Position = 0;
            byte[] buf = new byte[alphaMaskStream_.Length];
            alphaMaskStream_.Read(buf, 0, buf.Length);
            alphaImage.stream_.Write(buf, 0, buf.Length);
            alphaImage.stream_.Close();
            alphaImage.ImageStream = alphaImage.stream_;
            return alphaImage;
        }
        /// <summary>
        /// Produces a grey image in which every row repeats the top row of img.
        /// </summary>
        public unsafe void SetRowRepeatedGrayImage(Image img)
        {
            if (img.Width < 0 || img.Height < 0)
            {
                throw new System.ArgumentException(ResourceStrings.Text438());
            }
            Width = img.Width;
            Height = img.Height;
            dict_.A(COLORSPACE, DEVICEGRAY);
            dict_.A(BITSPERCOMPONENT, ResourceStrings.Text439());
            dict_.A(FILTER, FLATEDECODE);
            stream_ = new PdfWriter();
            PdfWriter b = new PdfWriter();
            PdfWriter d = new PdfWriter();
            byte[] whiteByte = new byte[] { 0xFF };
            byte[] blankByte = new byte[] { 0x00 };
            // Both texts are built from the single bytes 0xFF and 0x00 through code page 932 and
            // written with WriteText.
            string white = System.Text.Encoding.GetEncoding(932).GetString(whiteByte);
            string black = System.Text.Encoding.GetEncoding(932).GetString(blankByte);
            Bitmap bmpPict = new Bitmap(img);
            BitmapData imageLockBitmap = bmpPict.LockBits(new Rectangle(0, 0, bmpPict.Width, bmpPict.Height),
                    ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            int imageWidth = imageLockBitmap.Width;
            byte* imagePtr = (byte*)imageLockBitmap.Scan0;
            // Only the top row is read, so the stride never matters; a pixel whose byte 2 (red in
            // blue-green-red order) is 0 gives the black text, any other the white.
            for (int xAxis = 0; xAxis < imageWidth; xAxis++)
            {
                if (imagePtr[2] == 0)
                {
                    d.WriteText(black);
                }
                else
                {
                    d.WriteText(white);
                }
                imagePtr += 3;
            }
            bmpPict.UnlockBits(imageLockBitmap);
            bmpPict.Dispose();
            bmpPict = null;
            // The row text is written once per image row, e.g. a 4×3 image writes its 4-pixel top
            // row three times.
            for (int yAxis = 0; yAxis < img.Height; yAxis++)
            {
                b.WriteText(d.ToString());
            }
            b = FlateCompressor.A(b);
            b.WriteTo(stream_);
            b.Close();
            b.Dispose();
            b = null;
            d.Close();
            d.Dispose();
            d = null;
            // ImageStream is not assigned here, unlike in SetImage.
            stream_.Close();
        }
        /// <summary>
        /// Emits one byte per pixel taken from byte 0 of each 24bpp pixel, the blue byte in memory,
        /// with any nonzero value raised to 0xFF; e.g. 0x10 gives 0xFF and 0x00 stays 0x00.
        /// </summary>
        public unsafe void SetGrayImage(Image img)
        {
            if (img.Width < 0 || img.Height < 0)
            {
                throw new System.ArgumentException(ResourceStrings.Text438());
            }
            Width = img.Width;
            Height = img.Height;
            dict_.A(COLORSPACE, DEVICEGRAY);
            dict_.A(BITSPERCOMPONENT, ResourceStrings.Text439());
            dict_.A(FILTER, FLATEDECODE);
            stream_ = new PdfWriter();
            PdfWriter b = new PdfWriter();
            byte[] whiteByte = new byte[] { 0xff };
            byte[] blankByte = new byte[] { 0x00 };
            string white = System.Text.Encoding.GetEncoding(932).GetString(whiteByte);
            string black = System.Text.Encoding.GetEncoding(932).GetString(blankByte);
            Bitmap bmpPict = new Bitmap(img);
            BitmapData imageLockBitmap = bmpPict.LockBits(new Rectangle(0, 0, bmpPict.Width, bmpPict.Height),
                    ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            int imageWidth = imageLockBitmap.Width;
            int imageHeight = imageLockBitmap.Height;
            int imageStrideOffset = imageLockBitmap.Stride - imageWidth * 3;
            byte* imagePtr = (byte*)imageLockBitmap.Scan0;
            for (int yAxis = 0; yAxis < imageHeight; yAxis++)
            {
                for (int xAxis = 0; xAxis < imageWidth; xAxis++)
                {
                    // The raised value is written into the locked buffer of the copy bmpPict,
                    // never into img.
                    if ((* imagePtr) != 0) (*imagePtr) = 0xff;
                    b.WriteByte(*imagePtr);
                    imagePtr += 3;
                }
                imagePtr += imageStrideOffset;
            }
            bmpPict.UnlockBits(imageLockBitmap);
            bmpPict.Dispose();
            b = FlateCompressor.A(b);
            b.WriteTo(stream_);
            b.Close();
            b=null;
            stream_.Close();
            bmpPict = null;
        }
    }
}
namespace Pdf.Core
{
    /// <summary>
    /// Table of the two preset Type0 CJK fonts, read through the indexer with the constants below.
    /// </summary>
    internal class CjkFonts
    {
        public static readonly int HeiseiMinchoW3 = 0;
        public static readonly int HeiseiKakuGothicW5 = 1;
        /// <summary>
        /// Each CjkFonts instance builds its own two fonts; an index other than 0 or 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private global::Helpers.PdfFont[] fonts_ = new global::Helpers.PdfFont[] { new CjkFont(CjkFont.HeiseiMinchoW3), new CjkFont(CjkFont.HeiseiKakuGothicW5) };
        public CjkFonts()
            : base()
        {
        }
        public global::Helpers.PdfFont this[int n]
        {
            get
            {
                return fonts_[n];
            }
        }
        private class CjkFont : global::Helpers.PdfFont
        {
            public static readonly int HeiseiMinchoW3 = 0;
            public static readonly int HeiseiKakuGothicW5 = 1;
            private global::PdfFonts.CidFont descendantFont_;
            /// <summary>
            /// Instance field, so each font builds both entries and the constructor keeps entry n;
            /// the order must match the constants and baseFontName_.
            /// </summary>
            private global::PdfFonts.CidFont[] cidFont_ = new global::PdfFonts.CidFont[]{ new global::PdfFonts.p(), new global::PdfFonts.P() };
            private static string[] baseFontName_ = new string[]{ ResourceStrings.Text558(), ResourceStrings.Text559() };
            /// <summary>
            /// Name is Text556 plus n+1, e.g. HeiseiKakuGothicW5 (1) gets the suffix 2; SubType
            /// TYPE0, a fixed encoding name and Size 12 are the same for both.
            /// </summary>
            public CjkFont(int n)
                : base()
            {
                SubType = TYPE0;
                Name = new PdfName(ResourceStrings.Text556() + (n + 1).ToString());
                BaseFont = new PdfName(baseFontName_[n]);
                EncodingName = new PdfName(ResourceStrings.Text557());
                DescendantFont = cidFont_[n];
                Size = 12;
            }
            /// <summary>
            /// Passes the value to the base, which lists it as a descendant for Write, and keeps it
            /// for Ascent and Descent.
            /// </summary>
            public override global::PdfFonts.CidFont DescendantFont
            {
                set
                {
                    base.DescendantFont = value;
                    descendantFont_ = value;
                }
            }
            public override int Ascent
            {
                get
                {
                    return descendantFont_.Ascent;
                }
            }
            public override int Descent
            {
                get
                {
                    return descendantFont_.Descent;
                }
            }
            /// <summary>
            /// The same width rule as StandardFont: 500 for space to tilde and U+FF66 to U+FF9F,
            /// 1000 for everything else.
            /// </summary>
            public override int GetCharWidth(char c)
            {
                if (' ' <= c && c <= '~')
                {
                    return 500;
                }
                if (65382 <= c && c <= 65439)
                {
                    return 500;
                }
                return 1000;
            }
        }
    }
}
