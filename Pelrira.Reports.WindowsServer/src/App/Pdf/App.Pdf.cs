/*
 * Models the objects of a PDF file and serializes each into a PdfStream: the page tree, arrays, a
 * simple font encoding, fonts (twelve standard fonts and two CJK fonts), Flate-compressed streams,
 * image XObjects with an optional grayscale alpha mask, and rectangles. Each object class keeps a
 * PdfDictionary and fills in its derived keys (counts, lengths, kids, descendant fonts, mask
 * references) inside WriteTo, so values changed after construction still appear in the output.
 * WriteTo always writes the object header, then the dictionary and any stream body, then the
 * footer. Objects refer to each other through reference strings, not nesting. PdfStream is the
 * byte sink for all of this. It holds data in memory or sends it to a file, and it encodes all
 * text with code page 932.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using App.Pdf.StandardFonts;
using App.Pdf.Core;
using App.Pdf.Strings;
using DrawImage = System.Drawing.Image;
#pragma warning disable CA1416 // Validate platform compatibility (System.Drawing usage)
using System.Drawing;
using System.Drawing.Imaging;

namespace App.Pdf
{
    // PDF page-tree node（/Type/Pages /Kids /Count）。
    internal class PageTreeNode : PdfObject
    {
        /// <summary>
        /// Pages passed to AddKid are registered with this document before they are linked into
        /// this node.
        /// </summary>
        private PdfDocument document_;
        private PdfDictionary dict_ = new PdfDictionary();
        /// <summary>
        /// Holds the children in insertion order. WriteTo accepts both PdfPage and nested
        /// PageTreeNode entries, but AddKid only ever appends pages.
        /// </summary>
        private System.Collections.ArrayList kidsList_ = new System.Collections.ArrayList();
        public PageTreeNode(PdfDocument document)
        {
            document_ = document;
            dict_.SetValue(PdfDictionary.TYPE, PAGES);
        }
        /// <summary>
        /// Counts only the direct PdfPage children and does not descend into nested nodes. For
        /// example, two pages plus one nested node give 2.
        /// </summary>
        public int Count
        {
            get
            {
                int iCount = 0;
                foreach (object obj in kidsList_)
                {
                    if (obj is PdfPage)
                    {
                        iCount = iCount + 1;
                    }
                }
                return iCount;
            }
        }
        /// <summary>
        /// Registers the page with the document, sets its parent back-link, then appends it. Adding
        /// the same page twice lists it twice in Kids and counts it twice.
        /// </summary>
        public void AddKid(PdfPage page)
        {
            document_.Add(page);
            page.Parent = this;
            kidsList_.Add(page);
        }
        /// <summary>
        /// Count and Kids are rebuilt on every write, so pages added after construction are
        /// included. Kids stores the array's rendered text, not the array object.
        /// </summary>
        public override void WriteTo(PdfStream writer)
        {
            dict_.SetValue(COUNT, Count.ToString());
            PdfArray kids = new PdfArray();
            // Only the two known child types are turned into references; any other entry would be
            // skipped silently.
            foreach (object obj in kidsList_)
            {
                if (obj is PageTreeNode)
                {
                    kids.Add(((PageTreeNode)obj).ReferenceString());
                }
                else if (obj is PdfPage)
                {
                    kids.Add(((PdfPage)obj).ReferenceString());
                }
            }
            dict_.SetValue(KIDS, kids.ToString());
            // Header, dictionary and footer must be written in this order to form one complete
            // indirect object.
            WriteHeader(writer);
            dict_.WriteTo(writer);
            WriteFooter(writer);
        }
        /// <summary>
        /// The key and value names are built once per type from the string table and shared by all
        /// instances.
        /// </summary>
        private static PdfName PAGES = new PdfName( StringTable.GetString231() );
        private static PdfName COUNT = new PdfName( StringTable.GetString335() );
        private static PdfName KIDS = new PdfName( StringTable.GetString336() );
    }

    /// <summary>
    /// An ArrayList that renders itself as PDF array text. Each element is written with its own
    /// ToString, so nested arrays, names and rectangles render recursively.
    /// </summary>
    internal class PdfArray : System.Collections.ArrayList
    {
        public PdfArray()
        {
        }
        public override string ToString()
        {
            // A temporary memory-backed PdfStream is used, so the text is encoded and then decoded
            // again with code page 932.
            PdfStream stream = new PdfStream();
            stream.WriteText(StringTable.GetString024());
            foreach (Object value2 in this)
            {
                // The separator follows every element, including the last one. An empty array
                // renders as just the opening and closing strings.
                stream.WriteText(value2.ToString() + StringTable.GetString025());
            }
            stream.WriteText(StringTable.GetString026());
            return stream.ToString();
        }
    }

    // Type1/TrueType フォントの PDF エンコーディング辞書。
    internal class SimpleFontEncoding : PdfDictionary
    {
        /// <summary>
        /// The dictionary keys for the encoding type and for its differences array.
        /// </summary>
        private static PdfName ENCODING = new PdfName( StringTable.GetString338() );
        private static PdfName DIFFERENCES = new PdfName( StringTable.GetString337() );
        /// <summary>
        /// firstChar_ starts at 0x00FF and lastChar_ at 0. Nothing here assigns them after that, so
        /// with these values ResetWidths adds no width entries, and PdfFont.WriteTo copies 255 and
        /// 0 into FirstChar and LastChar.
        /// </summary>
        private int lastChar_;
        protected PdfDocument document_;
        private int firstChar_ = 0x00FF;
        /// <summary>
        /// charProcs_ and widths_ are the live objects that the PdfFont.Encoding setter links into
        /// the font dictionary, so later changes to them show up in the font.
        /// </summary>
        private PdfDictionary charProcs_ = new PdfDictionary();
        private PdfArray widths_ = new PdfArray();
        private PdfArray differences_ = new PdfArray();

        /// <summary>
        /// The same differences_ instance is stored in the dictionary, so clearing or filling it
        /// later changes what gets written.
        /// </summary>
        public SimpleFontEncoding(PdfDocument document)
        {
            document_ = document;
            SetValue(TYPE, ENCODING);
            Differences = differences_;
        }
        /// <summary>
        /// Setter only. It replaces the Differences entry in this dictionary.
        /// </summary>
        public PdfArray Differences
        {
            set { SetValue(DIFFERENCES, value); }
        }
        public PdfDictionary CharProcs
        {
            get { return charProcs_; }
        }
        public PdfArray Widths
        {
            get { return widths_; }
        }
        public int FirstChar
        {
            get { return firstChar_; }
        }
        public int LastChar
        {
            get { return lastChar_; }
        }
        /// <summary>
        /// Empties differences and widths, then adds one default width entry for each code from
        /// FirstChar to LastChar inclusive. For example, FirstChar 32 and LastChar 126 give 95
        /// entries.
        /// </summary>
        public void ResetWidths()
        {
            differences_.Clear();
            widths_.Clear();
            for (int key = firstChar_; key <= lastChar_; ++key)
            {
                this.widths_.Add(StringTable.GetString106());
            }
        }
    }

    // 標準フォント一覧。
    internal class StandardFonts2
    {
        /// <summary>
        /// Twelve font instances are built once for each StandardFonts2 object. Their positions
        /// match the index constants below and the nested class's base-name and descendant tables.
        /// </summary>
        private PdfFont[] fonts_ = new PdfFont[] {
            new StandardTrueTypeFont(StandardTrueTypeFont.Arial),
            new StandardTrueTypeFont(StandardTrueTypeFont.ArialBold),
            new StandardTrueTypeFont(StandardTrueTypeFont.ArialItalic),
            new StandardTrueTypeFont(StandardTrueTypeFont.ArialBoldItalic),
            new StandardTrueTypeFont(StandardTrueTypeFont.TimesRoman),
            new StandardTrueTypeFont(StandardTrueTypeFont.TimesRomanBold),
            new StandardTrueTypeFont(StandardTrueTypeFont.TimesRomanItalic),
            new StandardTrueTypeFont(StandardTrueTypeFont.TimesRomanBoldItalic),
            new StandardTrueTypeFont(StandardTrueTypeFont.Courier),
            new StandardTrueTypeFont(StandardTrueTypeFont.CourierBold),
            new StandardTrueTypeFont(StandardTrueTypeFont.CourierItalic),
            new StandardTrueTypeFont(StandardTrueTypeFont.CourierBoldItalic),
        };
        /// <summary>
        /// Public indexes for the indexer. They have the same values as the constants inside
        /// StandardTrueTypeFont.
        /// </summary>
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

        public StandardFonts2()
        {
        }
        /// <summary>
        /// Returns the shared instance stored in the table, so changes made through it affect every
        /// later lookup. An index outside 0–11 throws IndexOutOfRangeException.
        /// </summary>
        public PdfFont this[int index]
        {
            get { return fonts_[index]; }
        }

        /// <summary>
        /// A standard font whose metrics come from its TrueType descendant font.
        /// </summary>
        private class StandardTrueTypeFont : PdfFont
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
            /// PostScript base names, in the same order as the index constants.
            /// </summary>
            private static string[] baseFontName_ = new string[] {
                StringTable.GetString228(),
                StringTable.GetString441(),
                StringTable.GetString442(),
                StringTable.GetString443(),
                StringTable.GetString444(),
                StringTable.GetString445(),
                StringTable.GetString446(),
                StringTable.GetString447(),
                StringTable.GetString294(),
                StringTable.GetString448(),
                StringTable.GetString449(),
                StringTable.GetString450(),
            };
            /// <summary>
            /// Kept so that Ascent and Descent can read the descendant font's metrics directly.
            /// </summary>
            private CidFont2 descendantFont_;
            /// <summary>
            /// The ttFont_ field initializer runs before this constructor body, so ttFont_[index]
            /// is already filled here. The resource name is a prefix plus index+1, so index 0 ends
            /// in "1". Every instance builds all twelve descendant objects but keeps only one.
            /// </summary>
            public StandardTrueTypeFont(int index)
            {
                SubType = TYPE1;
                Name = new PdfName( StringTable.GetString271() + (index + 1).ToString() );
                BaseFont = new PdfName(baseFontName_[index]);
                EncodingName = new PdfName( StringTable.GetString440() );
                DescendantFontTTF = ttFont_[index];
                Size = 12;
            }
            private CidFont2[] ttFont_ = new CidFont2[] {
                    new ArialFont(),
                    new ArialBoldFont(),
                    new ArialItalicFont(),
                    new ArialBoldItalicFont(),
                    new TimesRomanFont(),
                    new TimesBoldFont(),
                    new TimesItalicFont(),
                    new TimesBoldItalicFont(),
                    new CourierFont(),
                    new CourierBoldFont(),
                    new CourierItalicFont(),
                    new CourierBoldItalicFont(),
                };
            /// <summary>
            /// Adds the font to the base class's descendant list and also records it for the metric
            /// getters.
            /// </summary>
            public override CidFont2 DescendantFontTTF
            {
                set { base.DescendantFontTTF = value; descendantFont_ = value; }
            }
            /// <summary>
            /// Ascent and Descent come from the descendant font. Before a descendant is assigned,
            /// reading them would dereference null.
            /// </summary>
            override public int Ascent
            {
                get { return descendantFont_.Ascent; }
            }
            override public int Descent
            {
                get { return descendantFont_.Descent; }
            }
            /// <summary>
            /// Printable ASCII (U+0020–U+007E) and halfwidth katakana (U+FF66–U+FF9F) are 500 wide;
            /// every other char is 1000. For example, 'A' is 500, a tab is 1000, and each half of a
            /// surrogate pair is 1000.
            /// </summary>
            override public int CharWidth(char c)
            {
                if ('\u0020' <= c  &&  c <= '\u007E')
                    return 500;
                if ('\uFF66' <= c  &&  c <= '\uFF9F')
                    return 500;
                return 1000;
            }
        }
    }

    // PDF フォントオブジェクト（Type1/TrueType/Type0）。
    internal class PdfFont : PdfObject
    {
        // Type1 フォント種別
        public static readonly PdfName TYPE0 = new PdfName( StringTable.GetString339() );
        /// <summary>
        /// The subtype names are public so that subclasses and callers can assign SubType. The key
        /// names below stay private.
        /// </summary>
        public static readonly PdfName TYPE1 = new PdfName( StringTable.GetString340() );
        public static readonly PdfName MMTYPE1 = new PdfName( StringTable.GetString341() );
        public static readonly PdfName TRUETYPE = new PdfName( StringTable.GetString342() );
        public static readonly PdfName CIDFONTTYPE0 = new PdfName( StringTable.GetString343() );
        public static readonly PdfName CIDFONTTYPE2 = new PdfName( StringTable.GetString344() );
        private static PdfName SUBTYPE = new PdfName( StringTable.GetString345() );
        private static PdfName FONTNAME = new PdfName( StringTable.GetString346() );
        private static PdfName BASEFONT = new PdfName( StringTable.GetString347() );
        private static PdfName FIRSTCHAR = new PdfName( StringTable.GetString348() );
        private static PdfName LASTCHAR = new PdfName( StringTable.GetString349() );
        private static PdfName WIDTHS = new PdfName( StringTable.GetString350() );
        private static PdfName FONTDESCRIPTOR = new PdfName( StringTable.GetString308() );
        private static PdfName ENCODING = new PdfName( StringTable.GetString338() );
        private static PdfName TOUNICODE = new PdfName( StringTable.GetString351() );
        private static PdfName DESCENDANTFONTS = new PdfName( StringTable.GetString352() );
        private static PdfName CHARPROCS = new PdfName( StringTable.GetString353() );
        private static PdfName FONTBBOX = new PdfName( StringTable.GetString313() );
        private static PdfName FONTMATRIX = new PdfName( StringTable.GetString354() );
        private static PdfName FONT = new PdfName( StringTable.GetString355() );

        /// <summary>
        /// Written only as a reference string in WriteTo, so the descriptor object itself has to be
        /// written separately.
        /// </summary>
        private FontDescriptor2 fontDescriptor_;
        private SimpleFontEncoding encoding_;
        protected PdfDictionary dict_ = new PdfDictionary();
        /// <summary>
        /// Both descendant setters append to this one list. WriteTo turns it into the
        /// DescendantFonts array.
        /// </summary>
        private System.Collections.ArrayList descendantFontList_ = new System.Collections.ArrayList();
        private System.Collections.ArrayList descendantFontListTTF_ = new System.Collections.ArrayList();
        /// <summary>
        /// Default size 12. It is held only in this field and never placed in the dictionary.
        /// </summary>
        private int size_ = 12;

        // コンストラクタ
        public PdfFont()
        {
            dict_.SetValue(PdfDictionary.TYPE, FONT);
        }
        // フォントサブタイプ
        public PdfName SubType
        {
            get { return (PdfName)dict_[SUBTYPE]; }
            set { dict_.SetValue(SUBTYPE, value); }
        }
        // フォントリソース名
        public PdfName Name
        {
            get { return (PdfName)dict_[FONTNAME]; }
            set { dict_.SetValue(FONTNAME, value); }
        }
        // フォント名(PostScript名)
        public PdfName BaseFont
        {
            get { return (PdfName)dict_[BASEFONT]; }
            set { dict_.SetValue(BASEFONT, value); }
        }
        // 先頭文字コード
        public int FirstChar
        {
            // The value is stored in the dictionary as a decimal string and parsed back with
            // Convert.ToInt32.
            get { return Convert.ToInt32(dict_[FIRSTCHAR]); }
            set { dict_.SetValue(FIRSTCHAR, value.ToString()); }
        }
        // 末尾文字コード
        public int LastChar
        {
            get { return Convert.ToInt32(dict_[LASTCHAR]); }
            set { dict_.SetValue(LASTCHAR, value.ToString()); }
        }
        // 文字コードの幅
        public PdfArray Widths
        {
            // Returns whatever object sits under the Widths key. The Encoding setter places the
            // encoding's live widths array here.
            get { return (PdfArray)dict_[WIDTHS]; }
            set { dict_.SetValue(WIDTHS, value); }
        }
        // フォント属性情報
        public FontDescriptor2 FontDescriptor
        {
            get { return fontDescriptor_; }
            set { fontDescriptor_ = value; }
        }
        // エンコーディング名
        public PdfName EncodingName
        {
            get { return (PdfName)dict_[ENCODING]; }
            set { dict_.SetValue(ENCODING, value); }
        }
        // エンコーディング
        public SimpleFontEncoding Encoding
        {
            // Stores the encoding object itself under the Encoding key, which replaces any
            // EncodingName value, and links in its CharProcs and Widths. Passing null throws
            // NullReferenceException when CharProcs is read, after the field and the Encoding key
            // have already been set.
            get { return encoding_; }
            set
            {
                encoding_ = value;
                dict_.SetValue(ENCODING, value);
                dict_.SetValue(CHARPROCS, value.CharProcs);
                Widths = value.Widths;
            }
        }
        // フォントサイズ(PDF ドキュメント内部処理で保持していないようだ)
        public int Size
        {
            get { return size_; }
            set { size_ = value; }
        }
        // CIDFontType0 : Type1, CIDFontType2 : TrueType
        public virtual CidFont DescendantFont
        {
            set { descendantFontList_.Add(value); }
        }
        // Descendant Font List
        public System.Collections.ArrayList DescendantFonts
        {
            get { return descendantFontList_; }
        }
        /// <summary>
        /// Shares the same list as DescendantFont, so the two kinds are written together in
        /// assignment order.
        /// </summary>
        public virtual CidFont2 DescendantFontTTF
        {
            set { descendantFontList_.Add(value); }
        }

        /// <summary>
        /// Only the CMap's reference string is stored, so the CMap object has to be written as its
        /// own object.
        /// </summary>
        public ToUnicodeCMap ToUnicodeObject
        {
            set { dict_.SetValue(TOUNICODE, value.ReferenceString()); }
        }
        public PdfRectangle FontBBox
        {
            set { dict_.SetValue(FONTBBOX, value); }
        }
        public PdfArray FontMatrix
        {
            set { dict_.SetValue(FONTMATRIX, value); }
        }
        /// <summary>
        /// The base class reports zero metrics. The font subclasses in this file override them with
        /// their descendant's values.
        /// </summary>
        public virtual int Ascent
        {
            get { return 0; }
        }
        public virtual int Descent
        {
            get { return 0; }
        }
        public override string ToString()
        {
            return base.ToString();
        }
        /// <summary>
        /// Two fonts are equal when they have the same runtime type and equal Names; two fonts with
        /// no Name also count as equal.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            if (this == obj) return true;
            if (obj == null || !obj.GetType().Equals(GetType())) return false;
            PdfFont f = (PdfFont)obj;
            if (Name == null && f.Name == null) return true;
            if (Name == null && f.Name != null) return false;
            if (Name != null && f.Name == null) return false;
            return Name.Equals(f.Name);
        }
        /// <summary>
        /// Hashes by Name to stay consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// Sums CharWidth over the UTF-16 units. A high surrogate followed by a low surrogate is
        /// measured once through CodePointWidth, and i skips the low half. For example, with the
        /// standard fonts "A" plus one emoji gives 500 + 1000 + 1000 = 2500. A lone surrogate is
        /// measured as a single char.
        /// </summary>
        public int MeasureText(string s)
        {
            int width = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (char.IsHighSurrogate(s[i]))
                {
                    if (i + 1 < s.Length)
                    {
                        if (char.IsLowSurrogate(s[i + 1]))
                        {
                            width += CodePointWidth(char.ConvertToUtf32(s[i], s[++i]));
                            continue;
                        }
                    }
                }
                width += CharWidth(s[i]);
            }
            return width;
        }
        // サロゲートペアの幅（上位・下位それぞれの文字幅の合計）
        protected virtual int CodePointWidth(int utf32)
        {
            string text = char.ConvertFromUtf32(utf32);
            return CharWidth(text[0]) + CharWidth(text[1]);
        }
        /// <summary>
        /// The base width is 0, so MeasureText on a plain PdfFont always returns 0.
        /// </summary>
        public virtual int CharWidth(char c)
        {
            return 0;
        }
        /// <summary>
        /// The derived keys are filled only at write time: the descriptor reference, the
        /// DescendantFonts array, and FirstChar and LastChar copied from the encoding, which
        /// overwrites any values set directly.
        /// </summary>
        public override void WriteTo( PdfStream writer )
        {
            if ( fontDescriptor_ != null )
                dict_ .SetValue( FONTDESCRIPTOR, fontDescriptor_ .ReferenceString() );
            if ( descendantFontList_ .Count > 0 )
            {
                PdfArray desendant = new PdfArray();
                foreach ( Object o in descendantFontList_ )
                {
                    // The cast used for the reference depends on whether the descendant has a
                    // Name: a null Name takes the CidFont2 path, otherwise the CidFont path.
                    if ( ((PdfFont)o) .Name == null )
                        desendant .Add( ((CidFont2)o) .ReferenceString() );
                    else
                        desendant .Add( ((CidFont)o) .ReferenceString() );
                }
                dict_ .SetValue( DESCENDANTFONTS, desendant );
            }
            if ( encoding_ != null)
            {
                FirstChar = encoding_ .FirstChar;
                LastChar = encoding_ .LastChar;
            }
            WriteHeader( writer );
            dict_ .WriteTo( writer );
            WriteFooter( writer );
        }
    }

    // FlateDecode で圧縮した PDF ストリーム。
    internal class CompressedStream : PdfObject
    {
        private static PdfName LENGTH = new PdfName( StringTable.GetString305() );
        private static PdfName LENGTH1 = new PdfName( StringTable.GetString356() );
        private static PdfName FILTER = new PdfName( StringTable.GetString306() );
        private static PdfName FLATEDECODE = new PdfName( StringTable.GetString307() );
        /// <summary>
        /// Holds only the compressed bytes. The uncompressed input is not kept.
        /// </summary>
        private byte[] compressedData_;
        private PdfDictionary dict_ = new PdfDictionary();

        internal CompressedStream(byte[] data)
        {
            SetData(data);
        }

        /// <summary>
        /// Compresses the data, then sets Length to the compressed size, Length1 to the original
        /// size, and the Flate filter. For example, 1000 input bytes compressing to 300 give Length
        /// 300 and Length1 1000. Calling it again replaces all three values.
        /// </summary>
        internal void SetData(byte[] data)
        {
            int length = data.Length;
            compressedData_ = Compressor.Compress(data);
            dict_.SetValue(LENGTH, compressedData_.Length.ToString());
            dict_.SetValue(LENGTH1, length.ToString());
            dict_.SetValue(FILTER, FLATEDECODE);
        }

        /// <summary>
        /// Writes the header, dictionary, stream-start line, raw compressed bytes, two closing
        /// lines and the footer. Length covers only the raw bytes, not the line breaks around them.
        /// </summary>
        public override void WriteTo(PdfStream writer)
        {
            WriteHeader(writer);

            dict_.WriteTo(writer);
            writer.WriteLine( StringTable.GetString212() );
            writer.Write(compressedData_, 0, compressedData_.Length);
            writer.WriteLine( StringTable.GetString003() );
            writer.WriteLine( StringTable.GetString298() );
            WriteFooter(writer);
        }

    }

    // PDF 画像 XObject（ImageStream / SMask）。
    internal class ImageXObject : PdfObject
    {
        private static PdfName SUBTYPE = new PdfName( StringTable.GetString345() );
        private static PdfName WIDTH = new PdfName( StringTable.GetString361() );
        private static PdfName HEIGHT = new PdfName( StringTable.GetString362() );
        private static PdfName COLORSPACE = new PdfName( StringTable.GetString363() );
        private static PdfName BITSPERCOMPONENT = new PdfName( StringTable.GetString364() );
        private static PdfName LENGTH = new PdfName( StringTable.GetString305() );
        private static PdfName FILTER = new PdfName( StringTable.GetString306() );
        private static PdfName XOBJECT = new PdfName( StringTable.GetString365() );
        private static PdfName IMAGE = new PdfName( StringTable.GetString366() );
        private static PdfName Separation = new PdfName( StringTable.GetString367() );
        private static PdfName CALGRAY = new PdfName( StringTable.GetString368() );
        private static PdfName DEVICEGRAY = new PdfName( StringTable.GetString369() );
        private static PdfName DEVICERGB = new PdfName( StringTable.GetString370() );
        private static PdfName FLATEDECODE = new PdfName( StringTable.GetString307() );
        private static PdfName DCTDECODE = new PdfName( StringTable.GetString371() );

        /// <summary>
        /// The compressed sample data that WriteTo copies out. Each Set*Image method replaces it
        /// with a fresh stream.
        /// </summary>
        private PdfStream stream_;
        private PdfName name_;
        /// <summary>
        /// Added to the stream length when WriteTo sets Length. The constructor sets it to zero,
        /// and nothing else shown here changes it.
        /// </summary>
        internal long swap_img_size;
        public PdfStream AlphaMaskStream
        {
            get { return alphaMaskStream_; }
            set { alphaMaskStream_ = value; }
        }
        public PdfDictionary AlphaMaskDict
        {
            get { return alphaMaskDict_; }
            set { alphaMaskDict_ = value; }
        }
        /// <summary>
        /// Filled by BuildAlphaMask. CreateAlphaImage copies them into a separate mask image.
        /// </summary>
        private PdfStream alphaMaskStream_;
        private PdfDictionary alphaMaskDict_;
        private bool hasAlphaMask_;
        public bool HasAlphaMask {
            get { return hasAlphaMask_; }
            set { hasAlphaMask_ = value; }
        }
        /// <summary>
        /// Internal so that CreateAlphaImage can fill the dictionary of another instance.
        /// </summary>
        internal PdfDictionary dict_ = new PdfDictionary();
        /// <summary>
        /// Both default to 1, but the Width and Height keys exist in the dictionary only after the
        /// setters run.
        /// </summary>
        private int width_ = 1;
        private int height_ = 1;
        internal PdfStream ImageStream;
        /// <summary>
        /// Zero means no mask is linked. It must be positive for WriteTo to emit the mask
        /// reference.
        /// </summary>
        private int alphaMaskObjectNumber_;

        public ImageXObject()
        {
            stream_ = new PdfStream();
            dict_.SetValue(PdfDictionary.TYPE, XOBJECT);
            dict_.SetValue(SUBTYPE, IMAGE);
            hasAlphaMask_ = false;
            swap_img_size = 0;
        }
        public PdfName Name
        {
            get { return name_; }
            set { name_ = value; }
        }
        /// <summary>
        /// Width and Height keep the field and the dictionary entry in step.
        /// </summary>
        public int Width
        {
            get { return width_; }
            set
            {
                width_ = value;
                dict_.SetValue(WIDTH, value.ToString());
            }
        }
        public int Height
        {
            get { return height_; }
            set
            {
                height_ = value;
                dict_.SetValue(HEIGHT, value.ToString());
            }
        }
        /// <summary>
        /// Images are equal by Name, so an image without a Name equals only itself.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            if (this == obj) return true;
            if (obj == null || Name == null || !GetType().Equals(obj.GetType())) return false;
            ImageXObject i = (ImageXObject)obj;
            return Name.Equals(i.Name);
        }
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        /// <summary>
        /// The mask reference is added only when four conditions hold: the image has a mask, the
        /// object number is positive, the mask stream exists, and it is non-empty. Length is the
        /// stream size plus swap_img_size. Any exception is printed to the console and swallowed,
        /// so the writer may be left holding a partial object.
        /// </summary>
        public override void WriteTo( PdfStream writer )
        {
            try
            {
            if (hasAlphaMask_ && alphaMaskObjectNumber_ > 0 && alphaMaskStream_ != null && alphaMaskStream_.Length > 0)
            {
                dict_.SetValue( new PdfName( StringTable.GetString357() ), alphaMaskObjectNumber_.ToString() + StringTable.GetString358() );
            }
            dict_.SetValue(LENGTH, (stream_.Length + swap_img_size).ToString());
            WriteHeader(writer);
            writer.WriteLine(dict_.ToString());
            writer.WriteLine( StringTable.GetString212() );
            // Rewinds first so the whole buffer is copied whatever the stream's current position
            // is, which also makes repeated writes produce the same bytes.
            stream_.Position = 0;
            byte[] buff = new byte[stream_.Length];
            stream_.Read(buff, 0, buff.Length);
            writer.Write(buff, 0, buff.Length);
            writer.WriteLine( StringTable.GetString298() );
            WriteFooter(writer);
            }
            catch ( System.Exception e )
            {
                System.Console.WriteLine( e.Message );
                System.Console.WriteLine( e.StackTrace );
            }
        }
        /// <summary>
        /// Stores the image as RGB samples. Width and Height are set first so the dictionary
        /// matches the locked bitmap.
        /// </summary>
        public void SetImage(System.Drawing.Image image)
        {
            if (image.Width < 0 || image.Height < 0)
            {
                throw new System.ArgumentException( StringTable.GetString359() );
            }
            Width = image.Width;
            Height = image.Height;
            dict_.SetValue(COLORSPACE, DEVICERGB);
            dict_.SetValue(BITSPERCOMPONENT, StringTable.GetString360() );
            dict_.SetValue(FILTER, FLATEDECODE);
            stream_ = new PdfStream();
            PdfStream _stream = new PdfStream();
            // Copying into a new Bitmap and locking it as 24bpp gives one known layout whatever
            // the source format is.
            Bitmap bitmap = new Bitmap(image);
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0,
                            bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                                                       PixelFormat.Format24bppRgb);
            int width = data.Width;
            int height = data.Height;
            // Rows are padded up to Stride. For example, width 5 gives 15 pixel bytes, a Stride of
            // 16, and 1 byte skipped per row.
            int offset = data.Stride - width * 3;
            unsafe
            {
                byte* ptrData = (byte*)data.Scan0.ToPointer();
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // GDI+ stores 24bpp pixels as blue, green, red, so the bytes at offsets 2,
                        // 1 and 0 are written to get red, green, blue order.
                        _stream.WriteByte(*(ptrData + 2));
                        _stream.WriteByte(*(ptrData + 1));
                        _stream.WriteByte(*(ptrData + 0));
                        ptrData += 3;
                    }
                    ptrData += offset;
                }
            }
            bitmap.UnlockBits(data);
            bitmap.Dispose();
            bitmap = null;
            // Compresses the samples, copies them into stream_, and closes it. For a memory-backed
            // stream, Close only rewinds it, so the data stays readable through ImageStream and
            // WriteTo.
            _stream = Compressor.CompressStream(_stream);
            _stream.WriteTo(stream_);
            _stream .Close();
            _stream .Dispose();
            _stream = null;
            stream_ .Close();

            ImageStream = stream_;
        }
        /// <summary>
        /// The object number written into the image dictionary as the alpha-mask reference. It has
        /// to be set before WriteTo for the reference to appear.
        /// </summary>
        public void SetAlphaMaskObjectNumber(int number)
        {
            alphaMaskObjectNumber_ = number;
        }
        /// <summary>
        /// Returns the stored alpha-mask object number, which is zero until
        /// SetAlphaMaskObjectNumber is called.
        /// </summary>
        public int ReferenceString()
        {
            return alphaMaskObjectNumber_;
        }
        /// <summary>
        /// Color data first, then the mask. Both read the same source image, and BuildAlphaMask
        /// sets HasAlphaMask.
        /// </summary>
        public void SetImageWithAlpha(System.Drawing.Image image)
        {
            SetImage(image);
            BuildAlphaMask(image);
        }
        /// <summary>
        /// Produces one 8-bit gray byte per pixel: 0 for transparent and up to 255 for opaque. If
        /// no pixel turns out to be transparent, it keeps no mask data and clears HasAlphaMask.
        /// </summary>
        private void BuildAlphaMask(System.Drawing.Image image)
        {
            Boolean isImadDetected = false;
            alphaMaskDict_ = new PdfDictionary();
            alphaMaskStream_ = new PdfStream();
            PdfStream _stream = new PdfStream();
            // An indexed image is cloned as it is, so its palette and index bytes are kept.
            Bitmap bitmap = image.PixelFormat == PixelFormat.Format8bppIndexed ? (Bitmap)image.Clone() : new Bitmap(image);
            // The mask dictionary is filled before the pixels are scanned, so it stays populated
            // even when the image turns out to be opaque.
            alphaMaskDict_.SetValue(COLORSPACE, DEVICEGRAY);
            alphaMaskDict_.SetValue(BITSPERCOMPONENT, 8);
            alphaMaskDict_.SetValue(FILTER, FLATEDECODE);
            alphaMaskDict_.SetValue(WIDTH, bitmap.Width);
            alphaMaskDict_.SetValue(HEIGHT, bitmap.Height);
            // For an indexed image, the first palette entry with alpha below 255 becomes the
            // transparent index. If there is none but the image flags report alpha or
            // translucency, index 0 is used. Any other partly transparent entries are treated as
            // opaque.
            if (image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                ColorPalette pal = bitmap.Palette;
                int transparentPaletteIndex = -1;
                for (int i = 0; i < pal.Entries.Length; ++i)
                {
                    if (pal.Entries[i].A < 255)
                    {
                        transparentPaletteIndex = i;
                        isImadDetected = true;
                        break;
                    }
                }
                if (!isImadDetected)
                {
                    ImageFlags flgs = (ImageFlags)image.Flags;
                    isImadDetected = ((flgs & ImageFlags.HasTranslucent) == ImageFlags.HasTranslucent) ||
                        ((flgs & ImageFlags.HasAlpha) == ImageFlags.HasAlpha);
                    if (isImadDetected)
                    {
                        transparentPaletteIndex = 0;
                    }
                }
                BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0,
                                          bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                                                           PixelFormat.Format8bppIndexed);
                int width = data.Width;
                int height = data.Height;
                // An indexed pixel is one byte, so the row padding is Stride minus width.
                int offset = data.Stride - width;
                unsafe
                {
                    byte* ptrData = (byte*)data.Scan0.ToPointer();
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // A pixel gets 0 when its index equals the transparent index and 255
                            // otherwise. For example, if palette entry 3 has alpha 0, index-3
                            // pixels become 0.
                            byte b3 = (*ptrData == transparentPaletteIndex) ? (byte)0 : (byte)255;
                            _stream.WriteByte(b3);
                            ptrData++;
                        }
                        ptrData += offset;
                    }
                }
                bitmap.UnlockBits(data);
            }
            else
            {
                // Every other format is read as 32bpp ARGB. In memory each pixel is blue, green,
                // red, alpha, so byte 3 is the alpha value and is written directly.
                BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0,
                                         bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                                         PixelFormat.Format32bppArgb);
                int width = data.Width;
                int height = data.Height;
                int offset = data.Stride - width * 4;
                unsafe
                {
                    byte* ptrData = (byte*)data.Scan0.ToPointer();
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            byte _alphaPixel = ptrData[3];
                            if (_alphaPixel < 255)
                            {
                                isImadDetected = true;
                            }
                            _stream.WriteByte(_alphaPixel);
                            ptrData += 4;
                        }
                        ptrData += offset;
                    }
                }
                bitmap.UnlockBits(data);
            }
            bitmap.Dispose();
            // For a fully opaque image the collected bytes are discarded and HasAlphaMask is
            // cleared. alphaMaskStream_ stays as an empty stream, so WriteTo and CreateAlphaImage
            // skip it.
            if (!isImadDetected)
            {
                _stream.Close();
                _stream .Dispose();
                hasAlphaMask_ = false;
                return;
            }
            // alphaMaskStream_ is not rewound here, so its readers set Position to 0 themselves.
            _stream = Compressor.CompressStream(_stream);
            _stream.WriteTo(alphaMaskStream_);
            _stream.Close();
            _stream.Dispose();
            _stream = null;
            HasAlphaMask = true;
        }

        /// <summary>
        /// Returns null when there is no mask. Otherwise it builds a new image of the same size
        /// that carries the mask dictionary entries and a copy of the compressed mask bytes. Length
        /// set here is replaced by the new image's own WriteTo.
        /// </summary>
        public ImageXObject CreateAlphaImage()
        {
            if (!this.hasAlphaMask_ || alphaMaskStream_ == null)
            {
                return null;
            }
            ImageXObject alphaPdfImage = new ImageXObject();
            alphaPdfImage.Width = this.Width;
            alphaPdfImage.Height = this.Height;
            alphaPdfImage.dict_.SetValue(PdfDictionary.TYPE, XOBJECT);
            alphaPdfImage.dict_.SetValue(SUBTYPE, IMAGE);
            alphaPdfImage.dict_.SetValue(LENGTH, (int)alphaMaskStream_.Length);
            if (alphaMaskDict_ != null)
            {
                foreach (DictionaryEntry entry in alphaMaskDict_)
                {
                    alphaPdfImage.dict_.SetValue((PdfName)entry.Key, entry.Value);
                }
            }
            alphaPdfImage.stream_ = new PdfStream();
            alphaMaskStream_.Position = 0;
            byte[] buff = new byte[alphaMaskStream_.Length];
            alphaMaskStream_.Read(buff, 0, buff.Length);
            alphaPdfImage.stream_.Write(buff, 0, buff.Length);
            // Close on the memory-backed stream rewinds it, so the copied bytes are readable from
            // the start.
            alphaPdfImage.stream_.Close();
            alphaPdfImage.ImageStream = alphaPdfImage.stream_;
            return alphaPdfImage;
        }

        /// <summary>
        /// Stores one gray byte per pixel: black when the red channel is 0, white otherwise. The
        /// bytes go through strings decoded from code page 932 and are written with WriteText,
        /// which encodes them again. Unlike SetImage, this method does not assign ImageStream.
        /// </summary>
        public void SetGrayImage(System.Drawing.Image image)
        {
            if (image.Width < 0 || image.Height < 0)
            {
                throw new System.ArgumentException( StringTable.GetString359() );
            }
            Width = image.Width;
            Height = image.Height;
            dict_.SetValue(COLORSPACE, DEVICEGRAY);
            dict_.SetValue(BITSPERCOMPONENT, StringTable.GetString360() );
            dict_.SetValue(FILTER, FLATEDECODE);
            stream_ = new PdfStream();
            PdfStream _stream = new PdfStream();
            byte[] white = new byte[] { 0xff };
            byte[] black = new byte[] { 0x00 };
            string ws = System.Text.Encoding.GetEncoding(932).GetString(white);
            string bs = System.Text.Encoding.GetEncoding(932).GetString(black);
            Bitmap bitmap = new Bitmap(image);
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0,
                            bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                                                       PixelFormat.Format24bppRgb);
            int width = data.Width;
            // Each 24bpp pixel takes three bytes, so this is the padding skipped at the end of
            // each row.
            int offset = data.Stride - width * 3;
            unsafe
            {
                byte* ptrData = (byte*)data.Scan0.ToPointer();
                // Every pixel row is read in turn, skipping the row padding after each.
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (*(ptrData + 2) == 0) _stream.WriteText(bs);
                        else _stream.WriteText(ws);
                        ptrData += 3;
                    }
                    ptrData += offset;
                }
            }
            bitmap.UnlockBits(data);
            bitmap.Dispose();
            bitmap = null;
            _stream = Compressor.CompressStream(_stream);
            _stream.WriteTo(stream_);
            _stream.Close();
            _stream.Dispose();
            _stream = null;
            stream_ .Close();
        }

        /// <summary>
        /// Stores one gray byte per pixel taken from the blue byte. Any nonzero value is raised to
        /// 255, so the output holds only 0 and 255. This method does not assign ImageStream either.
        /// </summary>
        public void SetMonochromeImage(System.Drawing.Image image)
        {
            if (image.Width < 0 || image.Height < 0)
            {
                throw new System.ArgumentException( StringTable.GetString359() );
            }
            Width = image.Width;
            Height = image.Height;
            dict_.SetValue(COLORSPACE, DEVICEGRAY);
            dict_.SetValue(BITSPERCOMPONENT, StringTable.GetString360() );
            dict_.SetValue(FILTER, FLATEDECODE);
            stream_ = new PdfStream();
            PdfStream _stream = new PdfStream();
            byte[] white = new byte[] { 0xff };
            byte[] black = new byte[] { 0x00 };
            string ws = System.Text.Encoding.GetEncoding(932).GetString(white);
            string bs = System.Text.Encoding.GetEncoding(932).GetString(black);
            Bitmap bitmap = new Bitmap(image);
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0,
                            bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                                                       PixelFormat.Format24bppRgb);
            int width = data.Width;
            int height = data.Height;
            int offset = data.Stride - width * 3;
            unsafe
            {
                byte* ptrData = (byte*)data.Scan0.ToPointer();
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (*(ptrData + 0) != 0)
                        {
                            *(ptrData + 0) = 255;
                        }
                        _stream.WriteByte(*(ptrData + 0));
                        ptrData += 3;
                    }
                    ptrData += offset;
                }
            }
            bitmap.UnlockBits(data);
            bitmap.Dispose();
            _stream = Compressor.CompressStream(_stream);
            _stream.WriteTo(stream_);
            _stream .Close();
            stream_ .Close();
        }
    }

    // PDF フォントオブジェクト（Type0/CID フォント）一覧。
    internal class CjkFonts
    {
        /// <summary>
        /// Public indexes for the indexer. They have the same values as CjkFont's constants.
        /// </summary>
        public static readonly int HeiseiMinchoW3 = 0;
        public static readonly int HeiseiKakuGothicW5 = 1;
        /// <summary>
        /// Two font instances are built once for each CjkFonts object, in index order.
        /// </summary>
        private PdfFont[] fonts_ = new PdfFont[] {
                new CjkFont(  CjkFont.HeiseiMinchoW3 ),
                new CjkFont(  CjkFont.HeiseiKakuGothicW5 ),
        };
        public CjkFonts()
        {
        }
        public PdfFont this[int index]
        {
            get { return fonts_[index]; }
        }

        /// <summary>
        /// A Type0 font whose metrics come from its CID descendant font.
        /// </summary>
        private class CjkFont : PdfFont
        {
            public static readonly int HeiseiMinchoW3 = 0;
            public static readonly int HeiseiKakuGothicW5 = 1;
            private static string[] baseFontName_ = new string[] {StringTable.GetString453(),StringTable.GetString454()};
            private CidFont descendantFont_;
            /// <summary>
            /// The cidFont_ field initializer runs before this body, so the descendant is available
            /// here. The name is a prefix plus index+1.
            /// </summary>
            public CjkFont(int index)
            {
                SubType = TYPE0;
                Name = new PdfName( StringTable.GetString451() + (index + 1).ToString() );
                BaseFont = new PdfName(baseFontName_[index]);
                EncodingName = new PdfName( StringTable.GetString452() );
                DescendantFont = cidFont_[index];
                Size = 12;
            }
            /// <summary>
            /// Every instance builds both CID fonts but keeps only the one at its index.
            /// </summary>
            private CidFont[] cidFont_ = new CidFont[] {
                    new HeiseiMinchoFont(),
                    new HeiseiKakuGothicFont(),
                };
            /// <summary>
            /// Appends to the base descendant list and records the font for Ascent and Descent.
            /// </summary>
            public override CidFont DescendantFont
            {
                set { base.DescendantFont = value; descendantFont_ = value; }
            }
            override public int Ascent
            {
                get { return descendantFont_.Ascent; }
            }
            override public int Descent
            {
                get { return descendantFont_.Descent; }
            }
            /// <summary>
            /// Uses the same width rule as the standard fonts: 500 for printable ASCII and
            /// halfwidth katakana, 1000 for everything else.
            /// </summary>
            override public int CharWidth(char c)
            {
                if ('\u0020' <= c  &&  c <= '\u007E')
                    return 500;
                if ('\uFF66' <= c  &&  c <= '\uFF9F')
                    return 500;
                return 1000;
            }
        }
    }

    // PDF ストリームを扱う MemoryStream 拡張（テキスト読書き・FileStream バックエンド切替）。
    internal class PdfStream : MemoryStream
    {
        /// <summary>
        /// When null, data goes into the inherited memory buffer. Otherwise the overridden writes
        /// go to this file. Length, Position and Read are not overridden, so they always refer to
        /// the memory buffer.
        /// </summary>
        private System.IO.FileStream stream_;

        public PdfStream()
        {
            stream_ = null;
        }
        /// <summary>
        /// File.Create creates the file or truncates an existing one, and all later writes go to
        /// it.
        /// </summary>
        public PdfStream(string path)
        {
            stream_ = File.Create(path);
        }
        /// <summary>
        /// Sends the bytes to the file when one is open, and to the memory buffer otherwise.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (stream_ == null) base.Write(buffer, offset, count);
            else stream_.Write(buffer, offset, count);
        }
        /// <summary>
        /// Encodes the text with code page 932. ASCII takes one byte per char, while most Japanese
        /// characters take two.
        /// </summary>
        public void WriteText(string text)
        {
            byte[] buff = System.Text.Encoding.GetEncoding(932).GetBytes(text);
            if (stream_ == null) Write(buff, 0, buff.Length);
            else stream_.Write(buff, 0, buff.Length);
        }
        /// <summary>
        /// Both WriteFormatted overloads format the text with string.Format, then encode it with
        /// code page 932.
        /// </summary>
        public void WriteFormatted(string format, object o)
        {
            if (stream_ == null)
            {
                WriteText(string.Format(format, o));
                return;
            }
            byte[] buff = System.Text.Encoding.GetEncoding(932).GetBytes(string.Format(format, o));
            stream_.Write(buff, 0, buff.Length);
        }
        public void WriteFormatted(string format, params Object[] values)
        {
            if (stream_ == null)
            {
                WriteText(string.Format(format, values));
                return;
            }
            byte[] buff = System.Text.Encoding.GetEncoding(932).GetBytes(string.Format(format, values));
            stream_.Write(buff, 0, buff.Length);
        }
        /// <summary>
        /// Appends Environment.NewLine, which is two bytes on Windows and one elsewhere.
        /// </summary>
        public void WriteLine(string text)
        {
            if (stream_ == null) WriteText(text + Environment.NewLine);
            else
            {
                byte[] buff = System.Text.Encoding.GetEncoding(932).GetBytes(text + Environment.NewLine);
                stream_.Write(buff, 0, buff.Length);
            }
        }
        public void WriteLineFormatted(string format, object o)
        {
            if (stream_ == null)
            {
                WriteLine(string.Format(format, o));
                return;
            }
            byte[] buff = System.Text.Encoding.GetEncoding(932).GetBytes(string.Format(format, o) + Environment.NewLine);
            stream_.Write(buff, 0, buff.Length);
        }
        public void WriteLineFormatted(string format, params Object[] values)
        {
            if (stream_ == null)
            {
                WriteLine(string.Format(format, values));
                return;
            }
            byte[] buff = System.Text.Encoding.GetEncoding(932).GetBytes(string.Format(format, values) + Environment.NewLine);
            stream_.Write(buff, 0, buff.Length);
        }
        /// <summary>
        /// A memory-backed stream is not released on Close; it is only rewound so its contents can
        /// be read again. A file-backed stream closes its file.
        /// </summary>
        public override void Close()
        {
            if (stream_ == null) Position = 0;
            else
            {
                stream_.Close();
                stream_.Dispose();
            }
        }
        /// <summary>
        /// Decodes the full contents from the start with code page 932. Position ends at the end of
        /// the data, so a later write appends to it.
        /// </summary>
        public override string ToString()
        {
            if (stream_ == null)
            {
                Position = 0;
                byte[] buf = new byte[Length];
                Read(buf, 0, buf.Length);
                return System.Text.Encoding.GetEncoding(932).GetString(buf);
            }
            else
            {
                stream_.Position = 0;
                byte[] buf = new byte[stream_.Length];
                stream_.Read(buf, 0, buf.Length);
                return System.Text.Encoding.GetEncoding(932).GetString(buf);
            }
        }
    }

    // PDF 座標矩形（Left/Top/Right/Bottom を配列保持）。
    internal class PdfRectangle : PdfArray
    {
        /// <summary>
        /// The coordinates are kept as floats. The array items are built only when ToString runs.
        /// </summary>
        private float left_;
        private float top_;
        private float right_;
        private float bottom_;

        public PdfRectangle(int left, int top, int right, int bottom)
        {
            left_ = left;
            top_ = top;
            right_ = right;
            bottom_ = bottom;
        }
        public PdfRectangle(System.Single left, System.Single top, System.Single right, System.Single bottom)
        {
            left_ = left;
            top_ = top;
            right_ = right;
            bottom_ = bottom;
        }
        /// <summary>
        /// Left, Top, Right and Bottom truncate toward zero, so 10.7 gives 10 and -0.5 gives 0.
        /// </summary>
        public int Left
        {
            get { return (int)left_; }
        }
        public int Top
        {
            get { return (int)top_; }
        }
        public int Right
        {
            get { return (int)right_; }
        }
        public int Bottom
        {
            get { return (int)bottom_; }
        }
        /// <summary>
        /// These keep the fractional part that the int properties drop.
        /// </summary>
        internal float PhysicalBottom
        {
            get { return bottom_; }
        }
        internal float PhysicalWidth
        {
            get { return right_ - left_; }
        }
        public int Width
        {
            get { return (int)(right_ - left_); }
        }
        /// <summary>
        /// Bottom minus top, so the result is positive only when bottom is greater than top. For
        /// example, top 0 and bottom 842 give 842.
        /// </summary>
        public int Height
        {
            get { return (int)(bottom_ - top_); }
        }
        /// <summary>
        /// Clears and re-adds the four values in left, top, right, bottom order on every call.
        /// Repeated calls therefore do not pile up entries, and any items added directly are
        /// discarded.
        /// </summary>
        public override string ToString()
        {
            this.Clear();
            this.Add(left_);
            this.Add(top_);
            this.Add(right_);
            this.Add(bottom_);
            return base.ToString();
        }
    }
}
