/*
 * Translates GDI+-style drawing calls for text, lines, rectangles, ellipses, arcs, paths, hatches
 * and images into a PDF page content stream held in a PdfWriter. The fonts, images, patterns and
 * opacity states it uses are registered in a PdfResources set and in the owning PdfDocument.
 * Drawing funnels into small emitters such as MoveTo, BezierTo, ConcatenateMatrix and SaveState,
 * which first call EndText so that a text block opened by SetFont is closed before other
 * operators. Callers work in a top-left, y-down system set by the constructor's flip, and text
 * blocks and images flip back against mediabox_.Bottom. WriteObject comes last: it compresses the
 * stream and emits it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;
using System.Globalization;
using App.Resources;
using Pdf.Core;
using PdfFonts;

namespace Helpers
{
    /// <summary>
    /// A page content stream object: it owns the operator text in stream_ until WriteObject
    /// compresses and emits it, and it shares fonts and image objects with document_.
    /// </summary>
    internal class PdfCanvas : PdfObject
    {
        /// <summary>
        /// Owning document. It receives fonts, images and alpha masks as they are used and is asked
        /// to enable transparency. It stays null after the parameterless constructor.
        /// </summary>
        PdfDocument document_;

        /// <summary>
        /// Stream dictionary. It is only filled in WriteObject, with the filter and the compressed
        /// length, and is then written ahead of the stream bytes.
        /// </summary>
        PdfDictionary dict_ = new PdfDictionary();

        /// <summary>
        /// Page box. Bottom anchors text and image placement, PhysicalBottom the initial flip and
        /// hatch patterns, and PhysicalWidth the width of the text clip.
        /// </summary>
        PdfRectangle mediabox_;

        /// <summary>
        /// Uncompressed operator text accumulated by the emitters; WriteObject replaces it with its
        /// compressed form.
        /// </summary>
        PdfWriter stream_;

        /// <summary>
        /// Fonts, images, hatch patterns and opacity states referenced from the stream, exposed
        /// through Resources.
        /// </summary>
        PdfResources resources_ = new PdfResources();

        /// <summary>
        /// True between SetFont opening a text block and EndText closing it. The path and state
        /// emitters call EndText first, so their operators are not written inside a text block.
        /// </summary>
        bool isTextState_;

        /// <summary>
        /// Cached stroke colour as 0 to 1 RGB in the first three slots; the fourth slot is never
        /// written.
        /// </summary>
        float[] foregroundColor_ = new float[4];

        /// <summary>
        /// Cached fill colour, same layout. SetFont and ApplyFontStyleEmulation also read it
        /// directly to colour text.
        /// </summary>
        float[] backgroundColor_ = new float[4];

        /// <summary>
        /// Prebuilt stroke-colour line written by OutlinePath. SetForeground rebuilds it only when
        /// a component changes.
        /// </summary>
        string foregroundProcedure_ = ResourceStrings.Text3();

        /// <summary>
        /// Prebuilt fill-colour line written by FillPath and FillPathWithRule; rebuilt by
        /// SetBackground.
        /// </summary>
        string backgroundProcedure_ = ResourceStrings.Text3();

        /// <summary>
        /// Font name set through PdfFontName. When non-empty, GetPdfFont resolves it first and
        /// skips the encodability fallback.
        /// </summary>
        string pdfFontName_;

        /// <summary>
        /// Key and value names that WriteObject puts into dict_.
        /// </summary>
        static PdfName LENGTH = new PdfName(ResourceStrings.Text384());
        static PdfName FILTER = new PdfName(ResourceStrings.Text385());
        static PdfName FLATEDECODE = new PdfName(ResourceStrings.Text386());
        
        /// <summary>
        /// Font tables indexed by CjkFonts and StandardFonts constants; each canvas holds its own
        /// instances.
        /// </summary>
        CjkFonts japaneseFont_ = new CjkFonts();

        StandardFonts englishFont_ = new StandardFonts();

        #region Constructors

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        internal PdfCanvas()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="document">Pdf文書</param>
        /// <param name="mediabox">Mediabox</param>
        internal PdfCanvas(PdfDocument document,PdfRectangle mediabox)
        {
            // The parameterless constructor leaves document_ and stream_ null, so drawing needs
            // this overload.
            document_ = document;

            mediabox_ = mediabox;

            stream_ = new PdfWriter();
            // The first matrix (1,0,0,-1,0,PhysicalBottom) maps y to PhysicalBottom − y, so
            // callers can place content from the top-left with y growing downward; with
            // PhysicalBottom 842, y = 100 lands at 742. The second matrix is the identity and
            // leaves the transform unchanged.
            ConcatenateMatrix(1,0,0,-1,0,mediabox_.PhysicalBottom);            
            ConcatenateMatrix(1,0,0,1,0,0);  
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Public wrappers over the state stack. Each Save needs a matching Restore, and both close
        /// any open text block first.
        /// </summary>
        public void Save()
        {
            SaveState();
        }
        public void Restore()
        {
            RestoreState();
        }
        /// <summary>
        /// リソース
        /// </summary>
        public PdfResources Resources
        {
            get
            {
                return resources_;
            }
        }
        /// <summary>
        /// 使用する仮想フォントを指定する
        /// </summary>
        public string PdfFontName
        {
            // Setter only; the value is read by GetPdfFont.
            set
            {
                pdfFontName_ = value;
            }
        }

        /// <summary>
        /// Only read when the chosen font cannot encode the text; null makes the fallback use the
        /// source Font's own name.
        /// </summary>
        public string PdfDefaultFontName { private get; set; }

        /// <summary>
        /// Enables synthetic bold, italic, underline and strikeout in ApplyFontStyleEmulation.
        /// </summary>
        public bool HonorSourceFontStyle { private get; set; }

        ///　<summary>
        ///	文字列メソッド。
        /// </summary>
        /// <param name="s">文字列</param>
        /// <param name="font">フォント</param>
        /// <param name="pdfFont">PDFフォント</param>
        /// <param name="x">文字のX座標</param>
        /// <param name="y">文字のY座標</param>
        private void ApplyFontStyleEmulation(string s,Font font,PdfFont pdfFont,float x,float y)
        {
            // Writes one line inside an already open text block: optional style setup, the
            // positioning line, the hex string, then optional decorations. Bold or italic is
            // synthesised only when HonorSourceFontStyle is set, the source Font asks for it and
            // the base font name does not contain the resource markers tested here, ignoring case.
            // A font without a BaseFont is tested as the Text3 value.
            string pdfFontName = pdfFont.BaseFont == null ? ResourceStrings.Text3() : pdfFont.BaseFont.ToString();
            bool syntheticBold = HonorSourceFontStyle && font.Bold && pdfFontName.IndexOf(ResourceStrings.Text317(), StringComparison.OrdinalIgnoreCase) < 0;
            bool syntheticItalic = HonorSourceFontStyle && font.Italic && pdfFontName.IndexOf(ResourceStrings.Text318(), StringComparison.OrdinalIgnoreCase) < 0 && pdfFontName.IndexOf(ResourceStrings.Text319(), StringComparison.OrdinalIgnoreCase) < 0;

            if (HonorSourceFontStyle)
            {
                // Writes the fill components through the format SetForeground uses for stroke
                // colour, so stroke and fill colour agree for this text.
                stream_.WriteLineFormattedArgs(ResourceStrings.Text320(), new object[] { backgroundColor_[0], backgroundColor_[1], backgroundColor_[2] });
                // The stroke width scales with the font: 10 pt gives 0.3, while anything under
                // about 3.33 pt is clamped to 0.1.
                stream_.WriteLineFormatted(ResourceStrings.Text321(), FormatNumber(Math.Max(0.1f, font.SizeInPoints * 0.03f)));
                // syntheticBold chooses between two fixed lines. The next line picks one of two
                // prefixes by syntheticItalic and appends the x, y position.
                stream_.WriteLine(syntheticBold ? ResourceStrings.Text155() : ResourceStrings.Text154());
                stream_.WriteLineFormattedArgs(ResourceStrings.Text322(), new object[] { syntheticItalic ? ResourceStrings.Text158() : ResourceStrings.Text157(), FormatNumber(x), FormatNumber(y) });
            }
            else
            {
                // Without style emulation, one fixed line and the plain x, y positioning line are
                // written instead.
                stream_.WriteLine(ResourceStrings.Text323());
                stream_.WriteLineFormattedArgs(ResourceStrings.Text324(), new object[] { FormatNumber(x), FormatNumber(y) });
            }

            // The hex text from CreateTextString is framed by the Text132 and Text133 lines.
            // CreateTextString throws ArgumentException if the font cannot encode s.
            stream_.WriteText(ResourceStrings.Text132());
            stream_.WriteText(CreateTextString(s,pdfFont));
            stream_.WriteLine(ResourceStrings.Text133());

            // Decorations need a non-empty line. They are drawn after the text between the Text134
            // and Text327 lines, with a width of max(0.2, size/16), so a 12 pt font gets 0.75.
            if (HonorSourceFontStyle && s.Length > 0)
            {
                if (font.Underline || font.Strikeout)
                {
                    float textWidth = GetStringWidth(s, pdfFont);
                    float fontSize = font.SizeInPoints;
                    stream_.WriteLine(ResourceStrings.Text134());
                    stream_.WriteLineFormatted(ResourceStrings.Text325(), FormatNumber(Math.Max(0.2f, fontSize / 16.0f)));
                    if (font.Underline)
                    {
                        // Underline runs from x to x plus the measured width at y − size × 0.12,
                        // which is 1.44 at 12 pt. Strikeout below uses y + size × 0.3, which is
                        // 3.6 at 12 pt.
                        stream_.WriteLineFormattedArgs(ResourceStrings.Text326(), new object[] { FormatNumber(x), FormatNumber(y - fontSize * 0.12f), FormatNumber(x + textWidth) });
                    }
                    if (font.Strikeout)
                    {
                        stream_.WriteLineFormattedArgs(ResourceStrings.Text326(), new object[] { FormatNumber(x), FormatNumber(y + fontSize * 0.3f), FormatNumber(x + textWidth) });
                    }
                    stream_.WriteLine(ResourceStrings.Text327());
                }
            }
        }
        ///　<summary>
        ///	文字列メソッド。
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="font">フォント</param>
        /// <param name="brush">塗りつぶしパターン</param>
        /// <param name="x">文字のX座標</param>
        /// <param name="y">文字のY座標</param>
        public void DrawString(string text,Font font,Brush brush,float x,float y)
        {
            // Font choice and the encoding check happen before anything is written, so an
            // unencodable string throws without leaving partial operators. SetFill reacts only to
            // a SolidBrush; other brushes keep the current fill colour.
            PdfFont pdfFont = GetPdfFont(font, text);
            ValidateTextEncoding(text, pdfFont);
            SetFill(brush);

            // SetFont opens the text block that ApplyFontStyleEmulation writes into and EndText
            // closes after the loop.
            SetFont(pdfFont);

            // Text4 occurrences are replaced by Text3 before splitting on line feeds, and each
            // piece becomes one line.
            text = text.Replace(ResourceStrings.Text4(), ResourceStrings.Text3());

            string[] strings;
            if (text.IndexOf('\n') == -1)
            {
                strings = new string[] { text };
            }
            else
            {
                text = text.Replace(ResourceStrings.Text4(), ResourceStrings.Text3());
                strings = text.Split('\n');
            }

            foreach (string s in strings)
            {
                // Position is x + 1 + (int)(size/10) and Bottom − y − size + 1 + (int)(size/10).
                // For 12 pt at (50, 100) with Bottom 842, that is (52, 732). y then grows by
                // font.Size, so the next line's value drops by the same amount.
                ApplyFontStyleEmulation(s, font, pdfFont, x+1+(int)(font.Size / 10), mediabox_.Bottom - y - font.Size + 1 + (int)(font.Size / 10));
                y += font.Size;
            }
            
            EndText();
        }

        /// <summary>
        /// Single-line placement, shared with the Color overload of DrawString through
        /// DrawSingleLine.
        /// </summary>
        public void DrawStringAt(string text, Font font, Brush brush, float x, float y)
        {
            PdfFont pdfFont = GetPdfFont(font, text);
            ValidateTextEncoding(text, pdfFont);
            SetFill(brush);
            DrawSingleLine(text, font, pdfFont, x, y);
        }

        public void DrawString(string text, Font font, Color color, float x, float y)
        {
            PdfFont pdfFont = GetPdfFont(font, text);
            ValidateTextEncoding(text, pdfFont);
            SetFill(color);
            DrawSingleLine(text, font, pdfFont, x, y);
        }

        private void DrawSingleLine(string text, Font font, PdfFont pdfFont, float x, float y)
        {
            // Places the text one ascent below y, rather than using the size-based offset of the
            // multi-line methods. Ascent is size × cell ascent / em height, so a 12 pt family
            // reporting 1854 of 2048 gives about 10.86. x moves right by size/6, which is 2 at 12
            // pt. Text4 and Text5 are replaced by Text3, and no line splitting happens here.
            SetFont(pdfFont);
            float ascent = font.Size * font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetEmHeight(font.Style);
            ApplyFontStyleEmulation(text.Replace(ResourceStrings.Text4(), ResourceStrings.Text3()).Replace(ResourceStrings.Text5(), ResourceStrings.Text3()), font, pdfFont, x + font.Size / 6f, mediabox_.Bottom - y - ascent);
            EndText();
        }

        /// <summary>
        /// Same line layout as the Brush overload of DrawString, with a Color fill.
        /// </summary>
        public void DrawStringAt(string text, Font font, Color color, float x, float y)
        {
            PdfFont pdfFont = GetPdfFont(font, text);
            ValidateTextEncoding(text, pdfFont);
            SetFill(color);

            SetFont(pdfFont);

            text = text.Replace(ResourceStrings.Text4(), ResourceStrings.Text3());

            string[] strings;
            if (text.IndexOf('\n') == -1)
            {
                strings = new string[] { text };
            }
            else
            {
                text = text.Replace(ResourceStrings.Text4(), ResourceStrings.Text3());
                strings = text.Split('\n');
            }

            foreach (string s in strings)
            {
                ApplyFontStyleEmulation(s, font, pdfFont, x + 1 + (int)(font.Size / 10), mediabox_.Bottom - y - font.Size + 1 + (int)(font.Size / 10));
                y += font.Size;
            }

            EndText();
        }

        public void DrawFormattedText(string text
            ,Font font
            ,Brush brush
            ,RectangleF rectangle
            ,StringFormat format
            ,bool cut_over_string
            ,bool autoline)
        {
            // Lays text into a rectangle in this order: an optional character-based cut, the line
            // split, optional clipping to the rectangle height, then horizontal and vertical
            // alignment for each line.
            PdfFont pdfFont = GetPdfFont(font, text);
            ValidateTextEncoding(text, pdfFont);
            string t = ResourceStrings.Text3();
            // With cut_over_string, the limits come from the PDF font size: hs = floor(width /
            // size × 2) and vs = floor(height / (size + 1)) − 1. A 100 × 50 box at size 10 gives
            // hs 20 and vs 3. TabCharPredicate.StringCut receives both limits, along with t by
            // reference.
            if (cut_over_string)
            {
                double hs = 0.0;
                double vs = 0.0;

                hs = Math.Floor((double)rectangle.Size.Width / (double)pdfFont.Size*2.0);
                vs = Math.Floor((double)rectangle.Size.Height /((double)pdfFont.Size+1.0))-1.0;

                t = text;

                TabCharPredicate.StringCut(ref t,Convert.ToInt32(hs),Convert.ToInt32(vs),false);
            }
            else
            {
                t = text;
            }


            String escapedString = t.Replace(ResourceStrings.Text4(),ResourceStrings.Text3());
            
            string[] strings;
            if (escapedString.IndexOf('\n') == -1)
            {
                strings = new string[] { escapedString };
            }
            else
            {
                escapedString = escapedString.Replace(ResourceStrings.Text4(),ResourceStrings.Text3());
                strings = escapedString.Split('\n');
            }
            

            // Height limiting needs autoline and a positive height. A non-empty text with no
            // visible line returns with nothing written. strings is cut to the visible count only
            // when GetVisibleLineCount supplied a clip height.
            bool isLimitHeight = autoline && rectangle.Height > 0;
            float clipHeight = -1f;
            if (isLimitHeight)
            {
                int visibleLines = GetVisibleLineCount(escapedString, font, rectangle.Height, out clipHeight);
                if (visibleLines <= 0 && escapedString.Length > 0)
                {
                    return;
                }
                if (visibleLines < strings.Length && clipHeight >= 0)
                {
                    Array.Resize(ref strings, visibleLines);
                }
                // The rectangle spans the full page width from rectangle.Y, followed by the same
                // Text328 line FillRectangleArea writes. This SaveState is balanced by the
                // RestoreState in the finally block, which also runs on an exception.
                SaveState();
                ContentRectangle(0, rectangle.Y, mediabox_.PhysicalWidth, rectangle.Height);
                stream_.WriteLine(ResourceStrings.Text328());
            }

            try
            {
                SetFill(brush);
                SetFont(pdfFont);

                float x = rectangle.X;
                float y = rectangle.Y;
                // lastLineIndex is the number of lines before the last one; it scales the vertical
                // alignment offsets below.
                int lastLineIndex = strings.Length - 1;

                foreach (string s in strings)
                {
                    SizeF textSize = MeasureString(s, font);

                    float xOffset = 0.0f;
                    if (format.Alignment == StringAlignment.Center)
                    {
                        // Center halves the spare width. Far also subtracts the measured width of
                        // the Text329 string.
                        xOffset = (rectangle.Width - textSize.Width) / 2;
                    }
                    else if (format.Alignment == StringAlignment.Far)
                    {
                        xOffset = rectangle.Width - textSize.Width - MeasureString(ResourceStrings.Text329(), font).Width;
                    }

                    float yOffset = 0.0f;
                    // Vertical offsets use a line step of size + 1 + (int)(size/10). For size 10
                    // (step 12), three lines and height 60, Center gives 30 − 6 × 2 − 6 = 12 and
                    // Far gives 60 − 24 − 12 = 24.
                    if (format.LineAlignment == StringAlignment.Center)
                    {
                        yOffset = rectangle.Height/2 - (font.Size + 1+(int)(font.Size / 10))/2 * lastLineIndex 
                            - (font.Size + 1 + (int)(font.Size / 10)) / 2;
                    }
                    else if (format.LineAlignment == StringAlignment.Far)
                    {
                        yOffset = rectangle.Height - (font.Size + 1+(int)(font.Size / 10)) * lastLineIndex
                            - (font.Size + 1 + (int)(font.Size / 10));
                    }

                    // A measured clip height replaces the step-based block height: Center gives
                    // (height − clipHeight)/2, Far gives height − clipHeight, and Near gives 0.
                    if (clipHeight >= 0)
                    {
                        yOffset = format.LineAlignment == StringAlignment.Center ? (rectangle.Height - clipHeight) / 2 :
                                  format.LineAlignment == StringAlignment.Far ? rectangle.Height - clipHeight : 0.0f;
                    }

                    // Uses the same size-based x and y nudges as DrawString. y then advances by
                    // the GDI+ line height at 72 dpi, that is in points, rather than by font.Size.
                    ApplyFontStyleEmulation(s, font, pdfFont, x + xOffset+1+(int)(font.Size / 10), mediabox_.Bottom - y - yOffset - font.Size+1+(int)(font.Size / 10));
                    y += font.GetHeight(72);
                }
                EndText();
            }
            finally
            {
                if (isLimitHeight)
                {
                    RestoreState();
                }
            }
        }

        /// <summary>
        /// Uses GDI+ on a 1 × 1 bitmap, in point units and without wrapping, to find how many lines
        /// fit in rectHeight. Empty text reports one line and no clip. clipHeight stays −1 unless a
        /// reduced or overflowing block height applies.
        /// </summary>
        private static int GetVisibleLineCount(string text, Font font, float rectHeight, out float clipHeight)
        {
            clipHeight = -1.0f;
            if (text.Length == 0)
            {
                return 1;
            }

            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (StringFormat format = new StringFormat())
            {
                graphics.PageUnit = GraphicsUnit.Point;
                format.FormatFlags = StringFormatFlags.NoWrap;
                format.Trimming = StringTrimming.Character;

                SizeF bounds = graphics.MeasureString(text, font, PointF.Empty, format);
                // Three measurements are taken: the unconstrained bounds; the total line count at
                // that width with zero height, which GDI+ treats as unlimited; and the characters
                // and lines that fit within rectHeight.
                graphics.MeasureString(text, font, new SizeF(bounds.Width, 0.0f), format, out _, out int allLines);
                graphics.MeasureString(text, font, new SizeF(bounds.Width, rectHeight), format, out int visibleChars, out int visibleLines);

                // If every character fits, the count comes from splitting on line feeds.
                // clipHeight is still set to the full bounds when they exceed rectHeight.
                if (visibleChars >= text.Length)
                {
                    if (bounds.Height > rectHeight)
                    {
                        clipHeight = bounds.Height;
                    }
                    return text.Split('\n').Length;
                }

                // Otherwise the hidden lines' height is taken off the full bounds. Bounds of 55.2
                // pt, 4 lines, 3 visible and a 13.8 pt line height give 41.4.
                clipHeight = bounds.Height - ((allLines - visibleLines) * font.GetHeight(graphics));
                return visibleLines;
            }
        }

        /// <summary>
        /// 線を描画する
        /// </summary>
        /// <param name="pen">線描画のPen</param>
        /// <param name="x1">開始点のX座標</param>
        /// <param name="y1">開始点のY座標</param>
        /// <param name="x2">終始点のX座標</param>
        /// <param name="y2">終始点のY座標</param>
        public void DrawLine(Pen pen,float x1,float y1,float x2,float y2)
        {
            // The stroke uses SetBorder's scaled width and dash. No state is saved, so width, dash
            // and colour stay in effect for later operators.
            SetBorder(pen);
            MoveTo(x1,y1);
            LineTo(x2,y2);
            OutlinePath();
        }
        public void DrawRectangle(Pen pen,Rectangle rectangle)
        {
            DrawRectangle(pen,(float)rectangle.X,(float)rectangle.Y,(float)rectangle.Width,(float)rectangle.Height);
        }
        public void DrawRectangle(Pen pen,float x,float y,float wid,float hei)
        {
            SetBorder(pen);
            // With the y-down page flip, (x, y) is the rectangle's top-left corner and the height
            // extends downward.
            ContentRectangle(x,y,wid,hei);
            OutlinePath();
        }
        public void FillRectangle(Brush brush,float x,float y,float wid,float hei)
        {
            // Only a SolidBrush sets the fill colour; FillPath writes the colour line just before
            // painting.
            SetFill(brush);
            ContentRectangle(x,y,wid,hei);
            FillPath();
        }
        public void FillRectangle(Color color, float x, float y, float wid, float hei)
        {
            SetFill(color);
            ContentRectangle(x, y, wid, hei);
            FillPath();
        }
        public void DrawRectangleIsolated(Pen pen,float x,float y,float wid,float hei)
        {
			// The SaveState and RestoreState pair undoes the translation DrawEllipse leaves on the
			// transform, along with the stroke settings.
			SaveState();
            SetBorder(pen);
            DrawEllipse(x,y,wid,hei);
            OutlinePath();
			RestoreState();
        }
        public void FillRectangleIsolated(Brush brush,float x,float y,float wid,float hei)
        {
			// The state pair undoes DrawEllipse's translation and scopes the fill.
			SaveState();
            SetFill(brush);
            DrawEllipse(x,y,wid,hei);
            FillPath();
			RestoreState();
        }

        ///　<summary>
        ///	複数点を線で繋ぐメソッド。
        /// </summary>
        /// <param name="points">PointF配列</param>
        /// <param name="pen">線を描画する枠。</param>
        public void DrawPolyline(Pen pen,PointF[] points)
        {
            // Polygon ends with ClosePath. An empty array throws IndexOutOfRangeException at
            // points[0].
            SetBorder(pen);
            Polygon(points);
            OutlinePath();
        }
        public void FillPolygon(Brush brush,PointF[] points)
        {
            SetFill(brush);
            Polygon(points);
            FillPath();
        }
        public void DrawPath(Pen pen,GraphicsPath path)
        {
			// Traces the GDI+ path through DrawPath(GraphicsPath), adds ClosePath and strokes
			// inside a saved state. An empty path throws inside that walker.
			SaveState();
            SetBorder(pen);
            DrawPath(path);
            ClosePath();
            OutlinePath();
			RestoreState();
        }
        public void DrawPath2(Pen pen,GraphicsPath path)
        {
            // Both this and DrawClosedPath delegate to the type-array walker and differ only in
            // whether ClosePath is added before stroking.
            DrawPath(pen,path,false);
        }
        public void DrawClosedPath(Pen pen,GraphicsPath path)
        {
            DrawPath(pen,path,true);
        }
        private void DrawPath(Pen pen,GraphicsPath path,bool close)
        {
            // A zero-width or fully transparent pen, or an empty path, writes nothing.
            if( pen.Width <= 0.0f || pen.Color.A == 0)
            {            
                return ;
            }
            else if( path.PointCount == 0 )
            {
                return ;
            }

            WritePathSegments(pen,path.PathPoints,path.PathTypes,close);
        }
        /// <summary>
        /// Emits raw GDI+ point and type arrays as a stroked path. Masking with 0x07 keeps only the
        /// point kind, so the CloseSubpath and marker flags are ignored here and only the close
        /// argument decides closing.
        /// </summary>
        internal void WritePathSegments(Pen pen,PointF[] points,byte[] types,bool close)
        {
            if( pen.Width <= 0.0f || pen.Color.A == 0 || points.Length == 0 )
            {            
                return ;
            }
            else if( points.GetLength(0) != types.GetLength(0)) 
            {
                throw new ArgumentException(ResourceStrings.Text330());
            }
            
            // The dash, width and colour from SetStrokeStyle stay inside this saved state. The
            // finally block restores the state even when a bad type throws midway, but operators
            // written before the throw remain in the stream.
            SaveState();
            try
            {
                SetStrokeStyle(pen);
                for(int i=0;i < points.GetLength(0);i++)
                {
                    int type = types[i] & 0x07;
                    if( type == (int)PathPointType.Start )
                    {
                        MoveTo(points[i].X,points[i].Y);
                    }
                    else if( type == (int)PathPointType.Line )
                    {
                        LineTo(points[i].X,points[i].Y);
	                }
                    else if( type == (int)PathPointType.Bezier ) 
                    {
                        // A Bezier point starts a run of three: control point i, control point i+1
                        // and end point i+2. Fewer than three remaining points throws. i += 2,
                        // plus the loop increment, moves to the next unread point.
                        if( i + 2 >= points.GetLength(0) )
                        {
                            throw new ArgumentException( 
                                ResourceStrings.Text331(), 
                                ResourceStrings.Text247());
                        }

                        BezierTo(points[i].X,points[i].Y,    //制御点１
                            points[i+1].X,points[i+1].Y,    //制御点２
                            points[i+2].X,points[i+2].Y);   //terminal

                        i+=2;
                    }
                    else
                    {
                        // Any kind other than Start, Line or Bezier throws.
                        throw new ArgumentException(ResourceStrings.Text332(), ResourceStrings.Text247() );
                    }
                }
                if( close )
                {
                    ClosePath();
                }
                OutlinePath();
            }
            finally
            {
                RestoreState();
            }
        }
        /// <summary>
        /// Builds on SetBorder. The dash is reset again, and the same width line is written with
        /// the unscaled pen width where SetBorder wrote width × 0.6. A non-solid pen then gets a
        /// dash array of pen.DashPattern times pen.Width, so {3, 1} at width 2 becomes 6 and 2.
        /// DashOffset is scaled the same way.
        /// </summary>
        private void SetStrokeStyle(Pen pen)
        {
            SetBorder(pen);
            SetBorderDash();
            stream_.WriteLineFormatted(ResourceStrings.Text321(), FormatNumber(pen.Width));
            if (pen.DashStyle != DashStyle.Solid)
            {
                float[] pattern = pen.DashPattern;
                StringBuilder dashBuilder = new StringBuilder(ResourceStrings.Text26());
                for (int i = 0; i < pattern.Length; i++)
                {
                    if (i > 0)
                    {
                        dashBuilder.Append(ResourceStrings.Text27());
                    }
                    dashBuilder.Append(FormatNumber(pattern[i] * pen.Width));
                }
                dashBuilder.Append(ResourceStrings.Text333()).Append(FormatNumber(pen.DashOffset * pen.Width)).Append(ResourceStrings.Text334());
                stream_.WriteLine(dashBuilder.ToString());
            }
        }
        /// <summary>
        /// Unlike DrawPolyline, this returns early on an invisible pen or no points and brackets
        /// the output in a saved state.
        /// </summary>
        public void StrokePolyline(Pen pen,PointF[] points)
        {
            if( pen.Width <= 0.0f || pen.Color.A == 0 || points.Length == 0 )
            {            
                return ;
            }

            SaveState();

            try
            {
                SetStrokeStyle(pen);
                Polygon(points);
                OutlinePath();
            }
            finally
            {
                RestoreState();
            }
        }
        /// <summary>
        /// There is no point-count check here, so an empty path reaches DrawPath(GraphicsPath) and
        /// throws there; finally still restores the state.
        /// </summary>
        public void StrokePath(Pen pen,GraphicsPath path)
        {
            if( pen.Width <= 0.0f || pen.Color.A == 0 )
            {
                return ;
            }

            SaveState();

            try
            {
                SetStrokeStyle(pen);
                DrawPath(path);
                ClosePath();
                OutlinePath();
            }
            finally
            {
                RestoreState();
            }
        }
        /// <summary>
        /// The RestoreState in finally undoes the translation DrawEllipse applies, even on an
        /// exception.
        /// </summary>
        public void StrokeRectangle(Pen pen,float x,float y,float wid,float hei)
        {
            if( pen.Width <= 0.0f || pen.Color.A == 0 )
            {
                return ;
            }

            SaveState();

            try
            {
                SetStrokeStyle(pen);
                DrawEllipse(x,y,wid,hei);
                OutlinePath();
            }
            finally
            {
                RestoreState();
            }
        }
        /// <summary>
        /// Fills the traced and closed path with the current SolidBrush colour between SaveState
        /// and RestoreState.
        /// </summary>
        public void FillPath(Brush brush,GraphicsPath path)
        {
            SaveState();
            SetFill(brush);
            DrawPath(path);
            ClosePath();
            FillPath();
			RestoreState();
        }
        /// <summary>
        /// Writes the rectangle and the Text328 line with no paint operator and no SaveState, so
        /// its effect lasts until an enclosing restore. DrawFormattedText writes the same pair for
        /// its height limit.
        /// </summary>
        public void FillRectangleArea(RectangleF rectangle)
        {
            ContentRectangle(rectangle.X,rectangle.Y,rectangle.Width,rectangle.Height);
            stream_.WriteLine(ResourceStrings.Text328());
        }
        /// <summary>
        /// Takes an opacity byte. It closes text, asks the document to enable transparency, then
        /// writes the state name resources_ returns for that opacity. No state is saved, so the
        /// setting lasts until an enclosing restore.
        /// </summary>
        public void SelectFont(byte opacity)
        {
            EndText();
            document_.EnableTransparency();
            stream_.WriteLineFormatted(ResourceStrings.Text335(), resources_.GetOpacityState(opacity));
        }

        /// <summary>
        /// Fills a GDI+ path and follows its CloseSubpath flags and fill mode. An empty path writes
        /// nothing.
        /// </summary>
        public void FillPathWithRule(Brush brush,GraphicsPath path)
        {
            if( path.PointCount == 0 )
            {               
                return ;
            }
            PointF[] points = path.PathPoints;
            byte[] types = path.PathTypes;
            SaveState();
            try
            {
                SetFill(brush);
                for(int i=0;i < points.GetLength(0);i++)
                {
                    int type = types[i] & 0x07;
                    if( type == (int)PathPointType.Start )
                    {
                        MoveTo(points[i].X,points[i].Y);
                    }
                    else if( type == (int)PathPointType.Line )
                    {
                        LineTo(points[i].X,points[i].Y);
                    }
                    else if( type == (int)PathPointType.Bezier ) 
                    {
                        // Here a Bezier run also requires the next two points to be typed Bezier.
                        if( i + 2 >= points.GetLength(0)
                            || (types[i+1] & 0x07) != type
                            || (types[i+2] & 0x07) != type )
                        {
                            throw new ArgumentException(
                                ResourceStrings.Text336(), 
                                ResourceStrings.Text247() );
                        }
                        BezierTo(points[i].X,points[i].Y,    //制御点１
                            points[i+1].X,points[i+1].Y,    //制御点２
                            points[i+2].X,points[i+2].Y);   //terminal
                        i+=2;
                    }
                    else
                    {
                        throw new ArgumentException( 
                            ResourceStrings.Text337(), 
                            ResourceStrings.Text247());
                    }

                    // After a Bezier step, i points at the run's end point, so that point's
                    // CloseSubpath flag closes the subpath.
                    if( (types[i] & (int)PathPointType.CloseSubpath) != 0 )
                    {
                        ClosePath();
                    }
                }
                // The fill-colour line is written here because the fill does not go through
                // FillPath. FillMode.Alternate, the GDI+ even-odd mode, selects Text338; Winding
                // selects Text31, the line the hatch fills also use.
                stream_.WriteLine(backgroundProcedure_);
                stream_.WriteLine(path.FillMode == FillMode.Alternate ? ResourceStrings.Text338() : ResourceStrings.Text31());
            }
            finally
            {
                RestoreState();
            }
        }
        /// <summary>
        /// Returns early on an empty path or an invisible pen. The walk matches FillPathWithRule,
        /// with the stroke set up through SetBorder plus an unscaled width line.
        /// </summary>
        public void StrokeAndFillPath(Pen pen,GraphicsPath path)
        {
            if( path.PointCount == 0 || pen.Width <= 0.0f || pen.Color.A == 0 )
            {            
                return ;
            }

            PointF[] points = path.PathPoints;
            byte[] types = path.PathTypes;
            SaveState();
            try
            {            
                SetBorder(pen);
                SetBorderDash();

                stream_.WriteLineFormatted(ResourceStrings.Text321(), FormatNumber(pen.Width));

                for(int i=0;i < points.GetLength(0);i++)
                {
                    int type = types[i] & 0x07;

                    if( type == (int)PathPointType.Start )
                    {
                        MoveTo(points[i].X,points[i].Y);
                    }
                    else if( type == (int)PathPointType.Line )
                    {
                        LineTo(points[i].X,points[i].Y);
                    }
                    else if( type == (int)PathPointType.Bezier ) 
                    {
                        if( i + 2 >= points.GetLength(0)
                            || (types[i+1] & 0x07) != type
                            || (types[i+2] & 0x07) != type )
                        {
                            throw new ArgumentException(
                                ResourceStrings.Text336(), 
                                ResourceStrings.Text247() );
                        }
                        BezierTo(points[i].X,points[i].Y,    //制御点１
                            points[i+1].X,points[i+1].Y,    //制御点２
                            points[i+2].X,points[i+2].Y);   //terminal
                        i+=2;
                    }
                    else
                    {
                        throw new ArgumentException( 
                            ResourceStrings.Text337(), 
                            ResourceStrings.Text247());
                    }

                    if( (types[i] & (int)PathPointType.CloseSubpath) != 0 )
                    {
                        ClosePath();
                    }
                }
                OutlinePath();
            }
            finally
            {
                RestoreState();
            }
        }
        /// <summary>
        /// Registers a hatch pattern from the mapped HatchStyle and the brush's ForegroundColor,
        /// then selects it by name; BackgroundColor is not passed on. Each caller wraps this in
        /// SaveState, so the selection ends at its RestoreState.
        /// </summary>
        private void SetHatchBrush(HatchBrush brush)
        {            
            PdfName patternName = resources_.AddHatchPattern(
                document_,HatchStyleMapper.Convert(brush.HatchStyle),brush.ForegroundColor,0.12f,mediabox_.PhysicalBottom);
            EndText();
            stream_.WriteLineFormatted(ResourceStrings.Text339(),patternName.Value);
        }

        public void FillPolygonWithHatch(HatchBrush brush,PointF[] points)
        {
            SaveState();
            try
            {
                SetHatchBrush(brush);				
                Polygon(points);
                // Painted with the Text31 line directly, bypassing FillPath, so
                // backgroundProcedure_ is not written after the pattern selection.
                stream_.WriteLine(ResourceStrings.Text31());
            }
            finally
            {
                RestoreState();
            }
        }
        public void FillPathWithHatch(HatchBrush brush,GraphicsPath path)
        {
            SaveState();
            try
            {
                SetHatchBrush(brush);
                DrawPath(path);
                ClosePath();
                stream_.WriteLine(ResourceStrings.Text31());
            }
            finally
            {
                RestoreState();
            }
        }
        public void FillRectangleWithHatch(HatchBrush brush,float x,float y,float wid,float hei)
        {
			SaveState();
			try
			{
				SetHatchBrush(brush);
				DrawEllipse(x,y,wid,hei);
				stream_.WriteLine(ResourceStrings.Text31());
			}
			finally
			{
				RestoreState();
			}
        }

        /// <summary>
        /// Alpha detection runs only when is_smooth is true. With is_smooth false, the image is
        /// added without a mask through Set.
        /// </summary>
        public void DrawImage(Image image,float x,float y,float width,float height,bool is_smooth = true)
        {
            PdfImage pdfImage = new PdfImage();
            bool hasAlpha = false;
            if (is_smooth)
            {
                PixelFormat pixelFormat = image.PixelFormat;
                // 32bpp ARGB, or any format carrying the Alpha or PAlpha flag, counts as
                // transparent. An 8bpp indexed image counts only when its ImageFlags report
                // translucency or alpha.
                if (pixelFormat == PixelFormat.Format32bppArgb 
                    || (pixelFormat & PixelFormat.Alpha) == PixelFormat.Alpha 
                    || (pixelFormat & PixelFormat.PAlpha) == PixelFormat.PAlpha)
                {
                    hasAlpha = true;
                }
                else if (pixelFormat == PixelFormat.Format8bppIndexed)
                {
                    ImageFlags imageFlags = (ImageFlags)image.Flags;
                    if ((imageFlags & ImageFlags.HasTranslucent) == ImageFlags.HasTranslucent
                        || (imageFlags & ImageFlags.HasAlpha) == ImageFlags.HasAlpha)
                    {
                        hasAlpha = true;
                    }
                }
            }

            // The mask image is added to the document and resources before its ObjectNumber is
            // read into the main image's SMask. If CreateAlphaImage returns null, the main image
            // goes out without a mask.
            if (hasAlpha)
            {
                pdfImage.SetAlpha(image);
                PdfImage alphaImage = pdfImage.CreateAlphaImage();
                if (alphaImage != null)
                {
                    document_.Add(alphaImage);
                    resources_.AddXObject(alphaImage);
                    pdfImage.SetSMask(alphaImage.ObjectNumber);
                }
            }
            else
            {
                pdfImage.Set(image);
            }
            document_.Add(pdfImage);
            resources_.AddXObject(pdfImage);
            resources_.AddImageCProcSet();
            SaveState();
            // Inside a saved state, the y axis is flipped back and the unit square is scaled to
            // width × height. The vertical translation is Bottom − y − height, so Bottom 842, y
            // 100 and height 50 give 692.
            ConcatenateMatrix(1,0,0,-1,0,(float)mediabox_.Bottom);
            ConcatenateMatrix(width,0,0,height,x,mediabox_.Bottom - y - height);
            stream_.WriteLineFormatted(ResourceStrings.Text340(),pdfImage.Name.Value);
            RestoreState();
            pdfImage = null;
        }
        /// <summary>
        /// A five-argument call binds here rather than to the overload with the optional is_smooth,
        /// because C# prefers a candidate that needs no default argument. The image is built
        /// through SetSMask(Image) without alpha detection and placed with the same matrices.
        /// </summary>
        public void DrawImage(Image image,float x,float y,float wid,float hei) 
        {
            PdfImage pdfImage = new PdfImage();
            pdfImage.SetSMask(image);
            document_.Add(pdfImage);
            resources_.AddXObject(pdfImage);
            resources_.AddImageCProcSet();
            SaveState();

            ConcatenateMatrix(1, 0, 0, -1, 0, (float)mediabox_.Bottom);
            ConcatenateMatrix(wid, 0, 0, hei, x, mediabox_.Bottom - y - hei);
            stream_.WriteLineFormatted(ResourceStrings.Text340(),pdfImage.Name.Value);

            RestoreState();
        }
        /// <summary>
        /// Same placement, with the pixel data supplied through SetRaw.
        /// </summary>
        public void DrawImageRaw(Image image, float x, float y, float wid, float hei)
        {
            PdfImage pdfImage = new PdfImage();
            pdfImage.SetRaw(image);
            document_.Add(pdfImage);
            resources_.AddXObject(pdfImage);
            resources_.AddImageCProcSet();
            SaveState();

            ConcatenateMatrix(1, 0, 0, -1, 0, (float)mediabox_.Bottom);
            ConcatenateMatrix(wid, 0, 0, hei, x, mediabox_.Bottom - y - hei);
            stream_.WriteLineFormatted(ResourceStrings.Text340(), pdfImage.Name.Value);

            RestoreState();
        }

        /// <summary>
        /// Uses the image's pixel width and height as page units and goes through the
        /// alpha-detecting overload with is_smooth true.
        /// </summary>
        public void DrawImage(Image image,int x,int y) 
        {
            DrawImage(image, (float)x, (float)y, (float)image.Width, (float)image.Height, true);
        }
        /// <summary>
        /// Width comes from the PDF font chosen for the text, which may be the fallback family.
        /// Height is the GDI+ Font.Height, not a PDF metric.
        /// </summary>
        public SizeF MeasureString(String text,Font font)
        {
            return new SizeF( GetStringWidth(text, GetPdfFont(font, text)) ,(float)font.Height);
        }
        /// <summary>
        /// Width is capped at the given width: a string measuring 150 with width 100 reports 100.
        /// </summary>
        public SizeF MeasureString(String text,Font font,int width,StringFormat format)
        {
            string t = text;
            if( (format.FormatFlags & StringFormatFlags.MeasureTrailingSpaces)!=0 )
            {
                t = t.Trim();
            }
            return new SizeF( Math.Min( GetStringWidth(text, GetPdfFont(font, text)),(float)width ),(float)font.Height);
        }
        /// <summary>
        /// Transforms concatenate onto the current one, so they affect everything written
        /// afterwards until an enclosing RestoreState.
        /// </summary>
        public void Scale(float sx,float sy)
        {
            ConcatenateMatrix(sx,0,0,sy,0,0);
        }
        /// <summary>
        /// The angle is in degrees; 90 gives coefficients of about (0, 1, −1, 0).
        /// </summary>
        public void Rotate(float angle)
        {
            ConcatenateMatrix(
                (float)Math.Cos(angle * Math.PI / 180),
                (float)Math.Sin(angle * Math.PI / 180),
                -(float)Math.Sin(angle * Math.PI / 180), 
                (float)Math.Cos(angle * Math.PI / 180),
                0,
                0);
        }
        /// <summary>
        /// Translate, rotate, then translate back keeps (x, y) fixed. An angle of exactly 0 writes
        /// nothing.
        /// </summary>
        public void RotateAround(float angle,float x,float y) 
        {
            if( angle == 0 )
            {
                return ;
            }
            Translate(x, y);
            Rotate(angle);
            Translate(-x, -y);
        }
        public void Translate(float x, float y)
        {
            ConcatenateMatrix(1,0,0,1,x,y);
        }            
        /// <summary>
        /// The arc is drawn as six equal Bezier segments around a center translated to the middle
        /// of the bounding box, and stroked. The translation is undone by the state restore; the
        /// path is not closed.
        /// </summary>
        public void DrawArc(Pen pen,float X,float Y,float width,float height,float clockwiseAngle,float sweepClockwiseAngle)
        {
            SaveState();
            SetBorder(pen);
            float x = (X + width / 2);
            float y = (Y + height / 2);
            Translate(x,y);

            double xw = width / 2;
            double[] arcx = new double[5];
            double[] arcy = new double[5];

            // Both angles are converted from circle angles to the ellipse's parametric angle with
            // atan2(width·tan t, height). Adding π when cos t is negative restores the half-plane
            // that tan loses.
            double t = (clockwiseAngle + sweepClockwiseAngle)*Math.PI/180;
            double eSy = Math.Atan2(width*Math.Tan(t),height);
            if( Math.Cos(t) < 0.0 )
            {
                eSy += Math.PI;
            }

            double eFy = (clockwiseAngle)*Math.PI/180;
            double eFy2 = Math.Atan2(width*Math.Tan(eFy),height);
            if( Math.Cos(eFy) < 0.0 )
            {
                eFy2 += Math.PI;
            }
            // The parametric sweep is split into six equal segments.
            eSy -= eFy2;


            eSy /= 6.0;
    
            double cosGE = Math.Cos(eSy);
            double sinGE = Math.Sin(eSy);

            // The first segment is built on the unit circle from angle 0 to eSy. The start is (1,
            // 0), the first control point has x = 1 for a vertical tangent, and the end is (cos,
            // sin). The second control x puts the curve midpoint (P0 + 3P1 + 3P2 + P3)/8 at angle
            // eSy/2, its y places it on the end tangent, and the first control y follows from the
            // midpoint. Index 0 is unused.
            arcx[1] = arcx[2] = 1;
            arcy[1] = 0;
            arcx[4] = cosGE;
            arcy[4] = sinGE;

            arcx[3]=(8*Math.Cos((eSy)/2)-(arcx[1]+3*arcx[2]+arcx[4]))/3;
            arcy[3]=arcy[4]-(-arcx[3]+arcx[4])/(-Math.Tan(eSy));
            arcy[2]=(8*Math.Sin((eSy)/2)-(arcy[1]+3*arcy[3]+arcy[4]))/3;
            double[] bx = new double[5];
            double[] by = new double[5];
            double cosY2 = Math.Cos(eFy2);
            double sinY2 = Math.Sin(eFy2);

            // Rotates all four points by the parametric start angle eFy2.
            for(int i=1;i<=4;i++)
            {
                bx[i]=arcx[i]*cosY2-arcy[i]*sinY2;
                by[i]=arcx[i]*sinY2+arcy[i]*cosY2;

                arcx[i]=bx[i];
                arcy[i]=by[i];
            }
            // x is scaled by half the width, and y by half the width times height/width, which is
            // half the height; this turns the circle into the ellipse.
            MoveTo((float)(xw*arcx[1]),((float)((xw*arcy[1])*(height/width))));

            for(int i=0;i<6;i++)
            {
                BezierTo((float)(xw*arcx[2]),((float)((xw*arcy[2])*(height/width))),(float)(xw*arcx[3]),((float)((xw*arcy[3])*(height/width))),(float)(xw*arcx[4]),((float)((xw*arcy[4])*(height/width))));
                // After each segment, the three trailing points rotate by eSy. The start point
                // needs no update because each curve continues from the previous end.
                for(int j=2;j<=4;j++)
                {
                    bx[j]=arcx[j]*cosGE-arcy[j]*sinGE;
                    by[j]=arcx[j]*sinGE+arcy[j]*cosGE;

                    arcx[j]=bx[j];
                    arcy[j]=by[j];
                }
            }            
            OutlinePath();
            RestoreState();
        }
        /// <summary>
        /// Writes the six coefficients a to f, each through FormatNumber and the Text341 format,
        /// then the Text342 line. Any open text block is closed first.
        /// </summary>
        protected void ConcatenateMatrix(float a,float b,float c,float d,float e,float f) 
        {
            EndText();
            stream_.WriteFormatted(ResourceStrings.Text341(),FormatNumber(a));
            stream_.WriteFormatted(ResourceStrings.Text341(),FormatNumber(b));
            stream_.WriteFormatted(ResourceStrings.Text341(),FormatNumber(c));
            stream_.WriteFormatted(ResourceStrings.Text341(),FormatNumber(d));
            stream_.WriteFormatted(ResourceStrings.Text341(),FormatNumber(e));
            stream_.WriteFormatted(ResourceStrings.Text341(),FormatNumber(f));
            stream_.WriteLine(ResourceStrings.Text342());
        }
        #endregion

        #region Private Methods


        ///　<summary>
        ///	線を描くメソッド。
        /// </summary>
        /// <param name="pen">線を描画する枠。</param>
        private void SetBorder(Pen pen) 
        {
            // Resets the dash and writes width × 0.6, then picks a dash in units of the pen width.
            // The dash helpers multiply by 0.6 again, cancelling the division here, so a 2-wide
            // Dash pen gets width 1.2 and dash 6. Solid keeps the reset, and the stroke colour is
            // cached last.
            SetBorderDash();
            SetBorderWidth(pen.Width);
            float width = pen.Width / 0.6f;
            if( pen.DashStyle == DashStyle.Dash ) 
            {
                SetBorderDash(3,width);
            }
            else if( pen.DashStyle == DashStyle.Dot ) 
            {
                SetBorderDash(1,width);
            }
            else if( pen.DashStyle == DashStyle.DashDot ) 
            {
                // DashDot becomes 3,1,1,1 pen widths and DashDotDot 3,1,1,1,1,1; Custom takes
                // pen.DashPattern as given.
                float[] values = new float[]{3,1,1,1};
                SetBorderDash(values,width);
            }
            else if( pen.DashStyle == DashStyle.DashDotDot ) 
            {
                float[] values = new float[]{3,1,1,1,1,1};
                SetBorderDash(values,width);
            }
            else if( pen.DashStyle == DashStyle.Custom)
            {
                float[] values = pen.DashPattern;
                SetBorderDash(values,width);
            }
            SetForeground(pen.Color);
        }

        private void SetFill(Brush brush) 
        {
            // Only a SolidBrush changes the cached fill colour; any other brush leaves the
            // previous colour in effect.
            if( brush is SolidBrush ) 
            {
                SolidBrush solidBrush = (SolidBrush)brush;
                SetBackground(solidBrush.Color);
            }
        }
        private void SetFill(Color color) 
        {
            SetBackground(color);
        }

        private void SetBorderWidth(float width) 
        {
            EndText();
            stream_.WriteLineFormatted(ResourceStrings.Text321(),FormatNumber(width * 0.6f));
        }

        /// <summary>
        /// Writes a single-value dash of dash × width × 0.6 through Text343.
        /// </summary>
        private void SetBorderDash(float dash,float width) 
        {
            stream_.WriteLineFormatted(ResourceStrings.Text343(),FormatNumber(dash * width * 0.6f));
        }

        /// <summary>
        /// Builds the array text from Text26, joins the values with Text27 and closes it with
        /// Text344. Each value is scaled by width × 0.6.
        /// </summary>
        private void SetBorderDash(float[] values,float width) 
        {
            string str = ResourceStrings.Text26();
            for(int i=0;i<values.Length;i++) 
            {
                str += FormatNumber(values[i]*width*0.6f);
                if( i+1 < values.Length ) 
                {
                    str += ResourceStrings.Text27();
                }
            }
            str += ResourceStrings.Text344();

            stream_.WriteLine(str);
        }
            
        /// <summary>
        /// Writes the Text345 line that SetBorder and SetStrokeStyle issue before any pattern.
        /// </summary>
        private void SetBorderDash() 
        {
            stream_.WriteLine(ResourceStrings.Text345());
        }
        private void MoveTo(float x, float y)
        {
            EndText();
            stream_.WriteLineFormattedArgs(ResourceStrings.Text346(), new object[] { FormatNumber(x), FormatNumber(y) });
        }

        private void LineTo(float x, float y)
        {
            EndText();
            stream_.WriteLineFormattedArgs(ResourceStrings.Text347(), new object[] { FormatNumber(x), FormatNumber(y) });
        }

        private void BezierTo(float x1,float y1,float x2,float y2,float endX,float endY ) 
        {
            EndText();
            stream_.WriteLineFormattedArgs(ResourceStrings.Text348(), new object[] { FormatNumber(x1),FormatNumber(y1),FormatNumber(x2),FormatNumber(y2),FormatNumber(endX),FormatNumber(endY) });
        }
        

        /// <summary>
        /// The cached stroke-colour line goes out immediately before the stroke line, so the colour
        /// in effect is the one last given to SetForeground.
        /// </summary>
        private void OutlinePath() 
        {
            EndText();
            stream_.WriteLine(foregroundProcedure_);
            stream_.WriteLine(ResourceStrings.Text349());
        }
        /// <summary>
        /// Likewise, the cached fill-colour line precedes the fill line.
        /// </summary>
        private void FillPath()
        {
            EndText();
            stream_.WriteLine(backgroundProcedure_);
            stream_.WriteLine(ResourceStrings.Text350());
        }

        private void ClosePath()
        {
            EndText();
            stream_.WriteLine(ResourceStrings.Text351());
        }

        /// <summary>
        /// SaveState and RestoreState must pair. Both close any text block first, so a state push
        /// never splits one.
        /// </summary>
        private void SaveState() 
        {
            EndText();
            stream_.WriteLine(ResourceStrings.Text124());
        }

        private void RestoreState() {
            EndText();
            stream_.WriteLine(ResourceStrings.Text135());
        }

        /// <summary>
        /// Writes x, y, width and height as one rectangle line without painting. Callers follow it
        /// with a stroke, a fill or the Text328 line.
        /// </summary>
        private void ContentRectangle(float x,float y,float wid,float hei) 
        {
            EndText();
            stream_.WriteLineFormattedArgs(ResourceStrings.Text352(), new object[] { FormatNumber(x),FormatNumber(y),FormatNumber(wid),FormatNumber(hei) });
        }

        /// <summary>
        /// Translates to the box centre and leaves that translation in place, so callers must
        /// bracket this with SaveState and RestoreState, as every caller here does. The ellipse is
        /// six 60° Bezier segments, built like DrawArc's, scaled to half the width and half the
        /// height, then closed.
        /// </summary>
        private void DrawEllipse(float left,float top,float wid,float hei) 
        {
            float x = left + (wid / 2);
            float y = top + (hei / 2);
            Translate(x,y);

                    
            double xw = wid / 2;

            double[] arcx = new double[5];
            double[] arcy = new double[5];
            double t = Math.PI/3;
            double cosGE = Math.Cos(t);
            double sinGE = Math.Sin(t);

            arcx[1] = arcx[2] = 1;
            arcy[1] = 0;
            arcx[4] = cosGE;
            arcy[4] = sinGE;

            // For 60°, the first segment is (1, 0), (1, 0.3573), (0.8094, 0.6874), (0.5, 0.8660).
            // Each later segment rotates the last three points by 60°, and six segments return to
            // the start.
            arcx[3]=(8*Math.Cos((t)/2)-(arcx[1]+3*arcx[2]+arcx[4]))/3;
            arcy[3]=arcy[4]-(-arcx[3]+arcx[4])/(-Math.Tan(t));
            arcy[2]=(8*Math.Sin((t)/2)-(arcy[1]+3*arcy[3]+arcy[4]))/3;

            double[] bx = new double[5];
            double[] by = new double[5];

            // A zero wid makes hei/wid infinite and turns the scaled y values into NaN.
            MoveTo((float)(xw*arcx[1]),
                ((float)((xw*arcy[1])*(hei/wid))));

            for(int i=0;i<6;i++)
            {
                BezierTo(
                    (float)(xw*arcx[2]),
                    ((float)((xw*arcy[2])*(hei/wid))),
                    (float)(xw*arcx[3]),
                    ((float)((xw*arcy[3])*(hei/wid))),
                    (float)(xw*arcx[4]),
                    ((float)((xw*arcy[4])*(hei/wid))));

                for(int j=2;j<=4;j++)
                {
                    bx[j]=arcx[j]*cosGE-arcy[j]*sinGE;
                    by[j]=arcx[j]*sinGE+arcy[j]*cosGE;

                    arcx[j]=bx[j];
                    arcy[j]=by[j];
                }
            }
            ClosePath();
        }

        /// <summary>
        /// Needs at least one point: a MoveTo to the first, a LineTo to each of the others, then
        /// ClosePath.
        /// </summary>
        private void Polygon(PointF[] points) 
        {
            MoveTo(points[0].X,points[0].Y);
        
            for(int i=1;i<points.GetLength(0);i++)
            {
                LineTo(points[i].X,points[i].Y);
            }
            ClosePath();
        }
        /// <summary>
        /// Each GDI+ subpath is walked run by run by point type. Each subpath starts with a MoveTo.
        /// A closed flag is applied only from the final subpath, and the line it adds goes back to
        /// the path's very first point.
        /// </summary>
        private void DrawPath(GraphicsPath path) 
        {
            GraphicsPathIterator iterator = new GraphicsPathIterator(path);
            iterator.Rewind();
            PointF[] points = path.PathPoints;
            PointF[] drawPoints=null;
            byte type;
            int startIndex;
            int endIndex;
            bool isClosed;

            // The first subpath is read before the loop, so its first run is always written. A
            // path with no points gives count 0 and an empty drawPoints, and indexing
            // drawPoints[0] then throws IndexOutOfRangeException.
            iterator.NextSubpath(out startIndex,out endIndex,out isClosed);
            int count = iterator.NextPathType(out type,out startIndex,out endIndex);

            drawPoints = new PointF[count];

            Array.Copy(points,startIndex,drawPoints,0,drawPoints.Length);

            MoveTo(drawPoints[0].X,drawPoints[0].Y);
            DrawPath(drawPoints,type);

            while(true) 
            {
                iterator.NextSubpath(out startIndex,out endIndex,out isClosed);
                count = iterator.NextPathType(out type,out startIndex,out endIndex);
            
                // A zero count from NextPathType ends the walk.
                if( count == 0 )
                {
                    break;
                }

                drawPoints = new PointF[count];
                Array.Copy(points,startIndex,drawPoints,0,drawPoints.Length);
                MoveTo(drawPoints[0].X,drawPoints[0].Y);
                DrawPath(drawPoints,type);
            }
            if( isClosed ) 
            {
                LineTo(points[0].X,points[0].Y);
            }
        }
        /// <summary>
        /// A Bezier run is emitted as one curve for each three points after point 0, whose start
        /// point comes from the preceding point.
        /// </summary>
        private void DrawPath(PointF[] points,byte type ) 
        {
            if( type == (int)PathPointType.Bezier )
            {
                for(int i=1;i+2<points.GetLength(0);i+=3)
                {
                    BezierTo(
                        points[i].X,points[i].Y,
                        points[i+1].X,points[i+1].Y,
                        points[i+2].X,points[i+2].Y);
                }
            }
            else if( type == (int)PathPointType.Line )
            {
                // A Line run repeats its first point as a LineTo right after the MoveTo to that
                // same point.
                for(int i=0;i<points.GetLength(0);i++)
                {
                    LineTo(points[i].X,points[i].Y);
                }
            }            
        }
        /// <summary>
        /// Converts 0–255 channels to 0–1, so (255, 128, 0) becomes 1, 0.50196, 0. The fill-colour
        /// line is rebuilt only when a component differs from the cache. Alpha is not used.
        /// </summary>
        private void SetBackground(Color color)
        {
            float red = color.R / 255.0f;
            float green = color.G / 255.0f;
            float blue = color.B / 255.0f;

            if (backgroundColor_[0] != red || backgroundColor_[1] != green || backgroundColor_[2] != blue)
            {
                backgroundColor_[0] = red;
                backgroundColor_[1] = green;
                backgroundColor_[2] = blue;
                backgroundProcedure_ = String.Format(ResourceStrings.Text353(), FormatNumber(red), FormatNumber(green), FormatNumber(blue));
            }
        }
        /// <summary>
        /// Same conversion and caching as SetBackground, for the stroke colour; alpha is not used.
        /// </summary>
        private void SetForeground(Color color) 
        {
            float red = color.R / 255.0f;
            float green = color.G / 255.0f;
            float blue = color.B / 255.0f;

            if( foregroundColor_[0] != red
                || foregroundColor_[1] != green
                || foregroundColor_[2] != blue ) 
            {
                foregroundColor_[0] = red;
                foregroundColor_[1] = green;
                foregroundColor_[2] = blue;
                foregroundProcedure_ = String.Format(ResourceStrings.Text320(),FormatNumber(red),FormatNumber(green),FormatNumber(blue));
            }
        }

        /// <summary>
        /// Opens a text block only if none is open. The font is registered with the document and
        /// resources, then the Text124 line SaveState also writes, the cached fill colour, a flip
        /// against mediabox_.Bottom and the Text125 line go out. The flag is set last, so
        /// ConcatenateMatrix's EndText does nothing here. Font name and size are written on every
        /// call.
        /// </summary>
        private void SetFont(PdfFont pdfFont)
        {
            resources_.AddTextProcSet();
            if (isTextState_ == false)
            {
                document_.AddFont(pdfFont);
                resources_.AddFont(pdfFont);
                stream_.WriteLine(ResourceStrings.Text124());
                stream_.WriteLineFormattedArgs(ResourceStrings.Text353(), new object[] { backgroundColor_[0], backgroundColor_[1], backgroundColor_[2] });
                ConcatenateMatrix(1, 0, 0, -1, 0, (float)mediabox_.Bottom);
                stream_.WriteLine(ResourceStrings.Text125());
                isTextState_ = true;
            }
            stream_.WriteLineFormattedArgs(ResourceStrings.Text354(), new object[] { pdfFont.Name.ToString(), pdfFont.Size });
        }
        /// <summary>
        /// Idempotent: it writes the Text355 line and clears the flag only when a block is open.
        /// </summary>
        private void EndText() 
        {
            if( isTextState_ == false )
            {
                return;
            }
            stream_.WriteLine(ResourceStrings.Text355());
            isTextState_ = false;
        }

        /// <summary>
        /// A font name set through PdfFontName is tried first; null from GetVariableFont falls
        /// through to matching on the source font's name. The size is truncated to an integer, so
        /// 10.5 becomes 10, and is set on the returned font object.
        /// </summary>
        private PdfFont GetPdfFont(Font font) 
        {
            PdfFont pdfFont = null;
            if (pdfFontName_ != null && pdfFontName_.Length > 0) 
            {
                pdfFont = GetVariableFont(pdfFontName_, font.Bold, font.Italic);
            }
            if (pdfFont == null) 
            {
                pdfFont = GetSourceFont(font);
            }

            pdfFont.Size = (int)(font.Size * 1.0);
            return pdfFont;
        }

        /// <summary>
        /// Keeps the first font when a name is set or when it can encode the text. Otherwise a
        /// fallback family is chosen from PdfDefaultFontName or the Font's name. Lower-cased
        /// substring tests decide first, then exact-name tests, and a later match replaces the
        /// earlier choice.
        /// </summary>
        private PdfFont GetPdfFont(Font font, String text)
        {
            PdfFont pdfFont = GetPdfFont(font);

            if (!String.IsNullOrEmpty(pdfFontName_) || CanUseByPdfFont(pdfFont, text))
            {
                return pdfFont;
            }

            string fallbackFontName = PdfDefaultFontName ?? font.Name;
            string fallbackName = fallbackFontName.ToLowerInvariant();
            string fallbackFontFamilyName = fallbackName.IndexOf(ResourceStrings.Text356()) >= 0 || fallbackName.IndexOf(ResourceStrings.Text357()) >= 0 || fallbackName.IndexOf(ResourceStrings.Text358()) >= 0 || fallbackName.IndexOf(ResourceStrings.Text359()) >= 0 ?
                ResourceStrings.Text360() : ResourceStrings.Text137();

            if (fallbackFontName == ResourceStrings.Text136() || fallbackFontName == ResourceStrings.Text361())
            {
                fallbackFontFamilyName = ResourceStrings.Text136();
            }
            else if (fallbackFontName == ResourceStrings.Text362() || fallbackFontName == ResourceStrings.Text363())
            {
                fallbackFontFamilyName = ResourceStrings.Text362();
            }
            else if (fallbackFontName == ResourceStrings.Text364() || fallbackFontName == ResourceStrings.Text365() || fallbackName.IndexOf(ResourceStrings.Text366()) >= 0 || fallbackFontName == ResourceStrings.Text367())
            {
                fallbackFontFamilyName = ResourceStrings.Text364();
            }

            // A missing family throws ArgumentException. The fallback takes the original size and
            // is checked again, so text that neither font can encode still throws.
            FontFile fallbackFont = GetFontFile(fallbackFontFamilyName);
            if (fallbackFont == null)
            {
                throw new ArgumentException(ResourceStrings.Text368() + fallbackFontFamilyName + ResourceStrings.Text369());
            }
            fallbackFont.Size = pdfFont.Size;
            ValidateTextEncoding(text, fallbackFont);
            return fallbackFont;
        }

        /// <summary>
        /// Turns the encoding check into a bool. ArgumentException, which CreateTextString raises
        /// for characters outside the code page, means false; other exceptions propagate.
        /// </summary>
        private static bool CanUseByPdfFont(PdfFont pdfFont, string text)
        {
            try
            {
                ValidateTextEncoding(text, pdfFont);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }

        }

        /// <summary>
        /// Maps a set font name to a font. Five family names are first looked up as font files,
        /// falling back to HeiseiMinchoW3 for Text360 and Text362 and to HeiseiKakuGothicW5 for the
        /// rest. Names outside the list return null, so GetPdfFont uses GetSourceFont.
        /// </summary>
        private PdfFont GetVariableFont(string fontName, bool isBold, bool isItalic)
        {
            if (fontName == ResourceStrings.Text370())
            {
                return japaneseFont_[CjkFonts.HeiseiKakuGothicW5];
            }
            else if (fontName == ResourceStrings.Text371())
            {
                return japaneseFont_[CjkFonts.HeiseiMinchoW3];
            }
            else if (
                fontName == ResourceStrings.Text137() ||
                fontName == ResourceStrings.Text136() ||
                fontName == ResourceStrings.Text364() ||
                fontName == ResourceStrings.Text360() ||
                fontName == ResourceStrings.Text362())
            {
                PdfFont pdfFont = GetFontFile(fontName);
                if (pdfFont != null)
                {
                    return pdfFont;
                }
                if (fontName == ResourceStrings.Text360() ||
                    fontName == ResourceStrings.Text362())
                {
                    return japaneseFont_[CjkFonts.HeiseiMinchoW3];
                }
                return japaneseFont_[CjkFonts.HeiseiKakuGothicW5];
            }
            else if (fontName == ResourceStrings.Text303())
            {
                return GetVariableFont(
                    StandardFonts.Arial,
                    StandardFonts.ArialBold,
                    StandardFonts.ArialItalic,
                    StandardFonts.ArialBoldItalic,
                    isBold,
                    isItalic);
            }
            else if (fontName == ResourceStrings.Text372())
            {
                return GetVariableFont(
                    StandardFonts.TimesRoman,
                    StandardFonts.TimesRomanBold,
                    StandardFonts.TimesRomanItalic,
                    StandardFonts.TimesRomanBoldItalic,
                    isBold,
                    isItalic);
            }
            else if (fontName == ResourceStrings.Text373())
            {
                return GetVariableFont(
                    StandardFonts.Courier,
                    StandardFonts.CourierBold,
                    StandardFonts.CourierItalic,
                    StandardFonts.CourierBoldItalic,
                    isBold,
                    isItalic);
            }
            return null;
        }

        /// <summary>
        /// Per-document cache. A font file already registered under fontName is reused. Otherwise
        /// FontFile.GetVariableFont creates one, Convert prepares it for document_, and it is
        /// registered under the same name for the next call. An unknown name returns null.
        /// </summary>
        private FontFile GetFontFile(string fontName)
        {
            FontFile pdfFont = document_.GetPdfFont(fontName);
            if (pdfFont != null)
            {
                return pdfFont;
            }

            FontFile newFont = FontFile.GetVariableFont(fontName);
            if (newFont == null)
            {
                return null;
            }

            newFont.Convert(document_);
            document_.AddFont(fontName, newFont);
            return newFont;
        }

        /// <summary>
        /// Picks among four StandardFonts indices; bold and italic together take precedence over
        /// either alone.
        /// </summary>
        private PdfFont GetVariableFont(
            int normalFont,
            int boldFont,
            int italicFont,
            int boldItalicFont,
            bool isBold,
            bool isItalic)
        {
            if (isBold && isItalic)
            {
                return englishFont_[boldItalicFont];
            }
            else if (isBold)
            {
                return englishFont_[boldFont];
            }
            else if (isItalic)
            {
                return englishFont_[italicFont];
            }
            else
            {
                return englishFont_[normalFont];
            }
        }


        /// <summary>
        /// The default is HeiseiKakuGothicW5. The checks run in order and the first match wins.
        /// Text357 is matched against the name as given, the others against the lower-cased name.
        /// </summary>
        private PdfFont GetSourceFont(Font font)
        {
            PdfFont pdfFont = japaneseFont_[CjkFonts.HeiseiKakuGothicW5];
            if (font.Name.IndexOf(ResourceStrings.Text357()) != -1 || 
                font.Name.ToLower().IndexOf(ResourceStrings.Text356()) != -1)
            {
                pdfFont = japaneseFont_[CjkFonts.HeiseiMinchoW3];
            }
            else if (font.Name.ToLower().IndexOf(ResourceStrings.Text374()) >= 0 ||
                font.Name.ToLower().IndexOf(ResourceStrings.Text375()) >= 0)
            {
                pdfFont = GetVariableFont(
                    StandardFonts.Arial, 
                    StandardFonts.ArialBold, 
                    StandardFonts.ArialItalic, 
                    StandardFonts.ArialBoldItalic, 
                    font.Bold, 
                    font.Italic);
            }
            else if (font.Name.ToLower().IndexOf(ResourceStrings.Text359()) != -1)
            {
                pdfFont = GetVariableFont(
                    StandardFonts.TimesRoman, 
                    StandardFonts.TimesRomanBold, 
                    StandardFonts.TimesRomanItalic, 
                    StandardFonts.TimesRomanBoldItalic, 
                    font.Bold, 
                    font.Italic);
            }
            else if (font.Name.ToLower().IndexOf(ResourceStrings.Text376()) != -1)
            {
                pdfFont = GetVariableFont(
                    StandardFonts.Courier,
                    StandardFonts.CourierBold,
                    StandardFonts.CourierItalic,
                    StandardFonts.CourierBoldItalic,
                    font.Bold,
                    font.Italic);
            }
            return pdfFont;
        }
        /// <summary>
        /// MeasureText's result is divided by 1000 and scaled by the font size: 5000 at size 10
        /// gives 50.
        /// </summary>
        private float GetStringWidth(string str,PdfFont font) 
        {
            return font.MeasureText(str) * font.Size / 1000f;
        }

        /// <summary>
        /// 文字列のオペレータを返します。
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString() 
        {
            // Returns the object header with ObjectNumber and GenerationNumber, the dictionary and
            // the lines framing the stream, without the stream bytes. dict_ holds the filter and
            // length only after WriteObject.
            PdfWriter result = new PdfWriter();
            result.WriteLineFormattedArgs(ResourceStrings.Text23(), new object[] { ObjectNumber, GenerationNumber });
            result.WriteLine(dict_.ToString());
            result.WriteLine(ResourceStrings.Text302());
            result.WriteLine(ResourceStrings.Text377());
            result.WriteLine(ResourceStrings.Text24());
            return result.ToString();
        }
        public override void WriteObject(PdfWriter streamWriter) 
        {
            // Any open text block is closed first. stream_ is then replaced by its compressed
            // copy, and Length is set afterwards so it counts the bytes actually written. The
            // bytes are read back from position 0 and framed by the header, the dictionary, the
            // Text302 and Text377 lines and the footer.
            EndText();
            dict_.Set(FILTER,FLATEDECODE);
            stream_ = FlateCompressor.Compress(stream_);
            dict_.Set(LENGTH,stream_.Length);
            WriteHeader(streamWriter);
            dict_.Write(streamWriter);
            streamWriter.WriteLine(ResourceStrings.Text302());
            stream_.Position = 0;
            byte[] bytes = new byte[stream_.Length];
            stream_.Read(bytes,0,bytes.Length);

            streamWriter.Write(bytes,0,bytes.Length);

            streamWriter.WriteLine(ResourceStrings.Text377());
            WriteFooter(streamWriter);
            bytes = null;
        }
        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the thread culture; a
        /// German culture would otherwise write 0,5 for 0.5.
        /// </summary>
        public static string FormatNumber(float f)
        {
            return f.ToString(ResourceStrings.Text378(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs the same conversion as drawing, after replacing Text4 and Text5 with Text3, and
        /// discards the result. Its only effect is the ArgumentException that CreateTextString
        /// throws.
        /// </summary>
        private static void ValidateTextEncoding(string originalText, PdfFont pdfFont)
        {
            string escapedString = originalText.Replace(ResourceStrings.Text4(), ResourceStrings.Text3());
            escapedString = escapedString.Replace(ResourceStrings.Text5(), ResourceStrings.Text3());
            CreateTextString(escapedString, pdfFont);
        }

        /// <summary>
        /// Font files encode through GetCodeString. Other fonts use code page 1252 when their
        /// encoding name equals Text379, and code page 932 otherwise, both with exception
        /// fallbacks. An unencodable character raises EncoderFallbackException, which is rethrown
        /// as ArgumentException naming the base font. Each byte is appended with the Text382
        /// format.
        /// </summary>
        private static string CreateTextString(string originalText, PdfFont pdfFont)
        {
            if (pdfFont is FontFile)
            {
                return ((FontFile)pdfFont).GetCodeString(originalText);
            }

            if (pdfFont.EncodingName != null && pdfFont.EncodingName.ToString() == ResourceStrings.Text379())
            {
                byte[] bytes;
                try
                {
                    bytes = Encoding.GetEncoding(1252, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetBytes(originalText);
                }
                catch (EncoderFallbackException e)
                {
                    throw new ArgumentException(ResourceStrings.Text380() + pdfFont.BaseFont?.ToString() + ResourceStrings.Text381(), e);
                }
                StringBuilder winAnsiBuilder = new StringBuilder();
                foreach (byte b in bytes)
                {
                    winAnsiBuilder.Append(b.ToString(ResourceStrings.Text382()));
                }
                return winAnsiBuilder.ToString();
            }
            else
            {
                byte[] bytes;
                try
                {
                    bytes = Encoding.GetEncoding(932, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetBytes(originalText);
                }
                catch (EncoderFallbackException e)
                {
                    throw new ArgumentException(ResourceStrings.Text380() + pdfFont.BaseFont?.ToString() + ResourceStrings.Text383(), e);
                }
                StringBuilder resultBuilder = new StringBuilder();
                foreach (byte b in bytes)
                {
                    resultBuilder.Append(b.ToString(ResourceStrings.Text382()));
                }
                return resultBuilder.ToString();
            }
        }
        /// <summary>
        /// Uses code page 932 with its default fallback rather than an exception fallback, so
        /// unencodable characters are replaced instead of throwing. The bytes are formatted like
        /// CreateTextString's.
        /// </summary>
        public static string ToShiftJisHex(string original)
        {
            StringBuilder resultBuilder = new StringBuilder();
            byte[] bytes = Encoding.GetEncoding(932).GetBytes(original);
            for (int i = 0; i < bytes.Length; i++)
            {
                resultBuilder.Append(bytes[i].ToString(ResourceStrings.Text382()));
            }
            return resultBuilder.ToString();
        }
        #endregion
    }      
}
