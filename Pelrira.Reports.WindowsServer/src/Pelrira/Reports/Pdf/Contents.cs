/*
 * Turns GDI+-style drawing calls (text, lines, shapes, paths, hatches, images and transforms) into
 * PDF content-stream operators for one page. The operators are buffered in stream_, and Write
 * compresses them into a stream object. The constructor flips the y axis so callers use top-down
 * coordinates. Text goes inside a q/BT block that stays open across runs; every non-text operator
 * first closes it through _EndText. Fill and stroke colours are cached as operator strings and
 * written just before each paint, while fonts, images and patterns are registered with both the
 * Document and this page's PdfResources.
 */
using SkiaSharp;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Pelrira.Reports.Pdf
{
    /// <summary>
    /// Callers pass coordinates with y growing down from the top of the page, because of the
    /// constructor's flip; text runs instead compute their baselines in a re-flipped, upward axis
    /// set up by _BeginText.
    /// </summary>
    internal class Contents : IndirectObject
    {
        /// <summary>
        /// Stream dictionary keys and the filter value that Write puts into dict_ after compressing
        /// the stream.
        /// </summary>
        private static Name LENGTH = new Name("Length");
        private static Name FILTER = new Name("Filter");
        private static Name FLATEDECODE = new Name("FlateDecode");

        /// <summary>
        /// The low three bits of a GDI+ path point type hold Start, Line or Bezier; the higher bits
        /// are flags such as CloseSubpath, which the glyph methods test separately.
        /// </summary>
        private const int PathPointTypeMask = 7;

        /// <summary>
        /// Stream dictionary for this object; it stays empty until Write adds Filter and Length.
        /// </summary>
        private Dictionary dict_ = new Dictionary();
        /// <summary>
        /// Fonts, images, patterns and graphics states used on this page are recorded here so the
        /// page's resources can name them.
        /// </summary>
        private PdfResources resources_ = new PdfResources();

        private Document document_;
        private PdfRectangle mediabox_;
        private PdfOutputStream stream_;

        /// <summary>
        /// Last fill and stroke colours as 0..1 RGB, with only the first three slots used, compared
        /// so the operator strings are rebuilt only on a change. The strings start empty and black
        /// matches the initial cache, so until a non-black colour is set, painting writes a blank
        /// line and uses whatever colour is current in the PDF state.
        /// </summary>
        private float[] foregroundColor_ = new float[] { 0, 0, 0, 0 };
        private float[] backgroundColor_ = new float[] { 0, 0, 0, 0 };
        private string foregroundProcedure_ = "";
        private string backgroundProcedure_ = "";

        /// <summary>
        /// True while the q and BT written by _BeginText are open; _EndText writes the matching ET
        /// Q and clears it.
        /// </summary>
        private bool isTextState_;
        /// <summary>
        /// Explicit PDF font name; when set it is tried first, and it also disables the embedded
        /// fallback in _SelectFont(Font, string), so unencodable text then throws.
        /// </summary>
        private string pdfFontName_ = null;
        /// <summary>
        /// Tables of the built-in Japanese and English fonts, indexed by their class constants.
        /// </summary>
        private PdfJapaneseFont japaneseFont_ = new PdfJapaneseFont();
        private PdfEnglishFont englishFont_ = new PdfEnglishFont();

        /// <summary>
        /// Leaves document_, mediabox_ and stream_ unset; only the other constructor creates the
        /// stream that drawing and Write use.
        /// </summary>
        internal Contents() { }
        internal Contents(Document document, PdfRectangle mediabox)
        {
            document_ = document;
            mediabox_ = mediabox;
            stream_ = new PdfOutputStream();
            // Maps y to PhysicalBottom - y, so later coordinates are measured downward from the
            // top of the page; the next cm is the identity matrix and changes nothing.
            _CM(1, 0, 0, -1, 0, mediabox_.PhysicalBottom);
            _CM(1, 0, 0, 1, 0, 0);
        }

        /// <summary>
        /// グラフィックの状態をスタックに保存します。
        /// </summary>
        public void StateSave()
        {
            // Writes q after closing any open text block, so the saved state never sits inside a
            // BT...ET pair; every StateSave needs a later StateLoad to keep q and Q balanced
            // before Write.
            _StatePush();
        }

        /// <summary>
        /// グラフィックの状態スタックから、最後に保存された状態を復元します。
        /// </summary>
        public void StateLoad()
        {
            // Q drops the matrix, clip, line settings and opacity set since the matching
            // StateSave; the colour caches in this class are not rolled back, but fills and
            // strokes write their colour again each time.
            _StatePop();
        }

        /// <summary>
        /// このページのリソース情報を取得します。
        /// </summary>
        public PdfResources Resources
        {
            get { return resources_; }
        }

        /// <summary>
        /// DrawStringメソッドで使用されるフォントの名前を設定します。
        /// </summary>
        public string PdfFontName
        {
            // Setting null or an empty string returns to choosing fonts by the Windows font name.
            set { pdfFontName_ = value; }
        }
        /// <summary>
        /// Only read when the selected font cannot encode the text and no PdfFontName is set; it
        /// then replaces the Windows font name when the embedded fallback is picked.
        /// </summary>
        public string PdfDefaultFontName { private get; set; }
        /// <summary>
        /// When true, WriteTextRun imitates the source Font's bold, italic, underline and strikeout
        /// instead of relying only on the chosen PDF face.
        /// </summary>
        public bool HonorSourceFontStyle { private get; set; }
        /// <summary>
        /// Writes one line at (x, baseline) in the upward text axis; _BeginText must already have
        /// opened the text block and set the font.
        /// </summary>
        private void WriteTextRun(string value, Font sourceFont, PdfFont pdfFont, float x, float baseline)
        {
            string baseName = pdfFont.BaseFont == null ? "" : pdfFont.BaseFont.ToString();
            // Bold and italic are imitated only when the base font name lacks Bold, or Italic and
            // Oblique, so a face that already has the style is not altered twice.
            bool honorBold = HonorSourceFontStyle && sourceFont.Bold && baseName.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) < 0;
            bool honorItalic = HonorSourceFontStyle && sourceFont.Italic && baseName.IndexOf("Italic", StringComparison.OrdinalIgnoreCase) < 0 && baseName.IndexOf("Oblique", StringComparison.OrdinalIgnoreCase) < 0;

            if (HonorSourceFontStyle)
            {
                // Render mode 2 fills and strokes the glyphs, so the stroke colour is set to the
                // fill colour and the width to 3% of the size, at least 0.1; a 10 pt font gets a
                // 0.3 outline. Mode 0 leaves these stroke settings unused.
                stream_.WriteLine("{0} {1} {2} RG", backgroundColor_[0], backgroundColor_[1], backgroundColor_[2]);
                stream_.WriteLine("{0} w", FormatPrint(Math.Max(0.1f, sourceFont.SizeInPoints * 0.03f)));
                stream_.WriteLine(honorBold ? "2 Tr" : "0 Tr");
                // Oblique shear for synthetic italics.
                stream_.WriteLine("1 0 {0} 1 {1} {2} Tm", honorItalic ? "0.212557" : "0", FormatPrint(x), FormatPrint(baseline));
            }
            else
            {
                // Tm is reset to identity first so the following Td, which moves relative to the
                // line start, places the run at absolute (x, baseline) whatever runs came before
                // in the same block.
                stream_.WriteLine("1 0 0 1 0 0 Tm");
                stream_.WriteLine("{0} {1} Td", FormatPrint(x), FormatPrint(baseline));
            }
            // The encoded bytes go out as a hex string, so every byte value, including those of
            // two-byte encodings, passes without escaping.
            stream_.Write("<");
            stream_.Write(EncodeText(value, pdfFont));
            stream_.WriteLine("> Tj");
            // Decorations are drawn outside the text object: ET closes it while the q from
            // _BeginText stays open, the lines go in their own q/Q, and BT reopens text so
            // isTextState_ is still correct for _EndText.
            if (HonorSourceFontStyle && value.Length > 0 && (sourceFont.Underline || sourceFont.Strikeout))
            {
                float width = _StringWidth(value, pdfFont);
                float sz = sourceFont.SizeInPoints;
                stream_.WriteLine("ET");
                // Rule thickness is size/16, at least 0.2; with a 12 pt font the underline is 0.75
                // thick and 1.44 below the baseline, the strikeout 3.6 above it, each as long as
                // the measured run.
                stream_.WriteLine("q [] 0 d {0} w", FormatPrint(Math.Max(0.2f, sz / 16f)));
                if (sourceFont.Underline) stream_.WriteLine("{0} {1} m {2} {1} l S", FormatPrint(x), FormatPrint(baseline - sz * 0.12f), FormatPrint(x + width));
                if (sourceFont.Strikeout) stream_.WriteLine("{0} {1} m {2} {1} l S", FormatPrint(x), FormatPrint(baseline + sz * 0.30f), FormatPrint(x + width));
                stream_.WriteLine("Q BT");
            }
        }

        /// <summary>
        /// ページに文字列を描画します。
        /// </summary>
        /// <param name="value">文字列</param>
        /// <param name="font">フォント</param>
        /// <param name="brush">フォントに着彩を行う塗りブラシ</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        public void DrawString(string value, Font font, Brush brush, float x, float y)
        {
            // The font is chosen and the text checked before anything is written to the stream, so
            // an unencodable string throws ArgumentException without leaving partial output.
            PdfFont pdfFont = _SelectFont(font, value);
            ValidateTextEncoding(value, pdfFont);

            _SetBrush(brush);
            _BeginText(pdfFont);

            // Carriage returns are dropped so CRLF and LF breaks both split on \n alone.
            value = value.Replace("\r", "");
            string[] values = null;
            if (value.IndexOf('\n') == -1)
            {
                values = new string[] { value };
            }
            else
            {
                value = value.Replace("\r", "");
                values = value.Split('\n');
            }

            foreach(string str in values)
            {
                // For a 12 pt font (int)(12/10) is 1, so the run starts at x + 2 with its baseline
                // at Bottom - y - 10; as text space points up, adding font.Size to y moves each
                // following line one font size down the page.
                WriteTextRun(str, font, pdfFont, x + 1 + (int)(font.Size / 10f), mediabox_.Bottom - y - (font.Size) + 1 + (int)(font.Size / 10f));
                y += font.Size;
            }
            _EndText();
        }

        /// <summary>
        /// Places text like G.D.I. Graphics.DrawString: the baseline lies one
        /// cell ascent below top.
        /// </summary>
        public void DrawStringLikeGdi(string value, Font font, Brush brush, float x, float top)
        {
            PdfFont pdfFont = _SelectFont(font, value);
            ValidateTextEncoding(value, pdfFont);
            _SetBrush(brush);
            WriteLikeGdi(value, font, pdfFont, x, top);
        }

        /// <summary>
        /// Places text like G.D.I. Graphics.DrawString, with a Color.
        /// </summary>
        public void DrawStringLikeGdi(string value, Font font, Color color, float x, float top)
        {
            PdfFont pdfFont = _SelectFont(font, value);
            ValidateTextEncoding(value, pdfFont);
            _SetColor(color);
            WriteLikeGdi(value, font, pdfFont, x, top);
        }

        private void WriteLikeGdi(string value, Font font, PdfFont pdfFont, float x, float top)
        {
            // All of value is written as one run: CR and LF are removed, not treated as line
            // breaks.
            _BeginText(pdfFont);
            // Cell ascent in the font's size units, size × ascent / em height from the family
            // metrics; for a family with ascent 1800 per 2000 em, a 12 pt font gives 10.8, so the
            // baseline lies 10.8 below top.
            float cellAscent = font.Size * font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetEmHeight(font.Style);
            // The run starts size/6 to the right of x, which is 2 for a 12 pt font.
            WriteTextRun(value.Replace("\r", "").Replace("\n", ""), font, pdfFont, x + (font.Size / 6.0f), mediabox_.Bottom - top - cellAscent);
            _EndText();
        }

        /// <summary>
        /// ページに文字列を描画します。
        /// </summary>
        /// <param name="value">文字列</param>
        /// <param name="font">フォント</param>
        /// <param name="color">フォントの着色</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        public void DrawString(string value, Font font, Color color, float x, float y)
        {
            // Same line splitting and placement as the Brush overload, with the fill colour taken
            // straight from color.
            PdfFont pdfFont = _SelectFont(font, value);

            ValidateTextEncoding(value, pdfFont);

            _SetColor(color);
            _BeginText(pdfFont);

            value = value.Replace("\r", "");
            string[] values = null;
            if (value.IndexOf('\n') == -1)
            {
                values = new string[] { value };
            }
            else
            {
                value = value.Replace("\r", "");
                values = value.Split('\n');
            }

            foreach(string str in values)
            {
                WriteTextRun(str, font, pdfFont, x + 1 + (int)(font.Size / 10f), mediabox_.Bottom - y - (font.Size) + 1 + (int)(font.Size / 10f));
                y += font.Size;
            }
            _EndText();
        }

        /// <summary>
        /// Lays text out in rect using format's alignments; flgCr first passes the text through
        /// ExtStrings.AutoCrLf with limits derived from rect, and flgCut clips to the rectangle's
        /// height and keeps only the lines GDI+ says fit.
        /// </summary>
        public void DrawString(string value, Font font,Brush brush, RectangleF rect, StringFormat format, bool flgCr, bool flgCut)
        {
            PdfFont pdfFont = _SelectFont(font, value);
            ValidateTextEncoding(value, pdfFont);
            string strMoji = "";
            if (flgCr == true)
            {
                double iMojiSu = 0;
                double iGyoSu = 0;
                double dHeight = rect.Size.Height;
                double dWidth = rect.Size.Width;
                double pt = pdfFont.Size;
                // iMojiSu is floor(width / pt × 2) and iGyoSu is floor(height / (pt + 1)) - 1,
                // with pt the integer PDF font size: for a 100 × 50 rect at size 10 they are 20
                // and 3.
                iMojiSu = Math.Floor((dWidth / pt)*2);
                iGyoSu = Math.Floor(dHeight / (pt+1))-1;
                strMoji = value;
                ExtStrings.AutoCrLf(ref strMoji, Convert.ToInt32(iMojiSu), Convert.ToInt32(iGyoSu), false);
            }
            else
            {
                strMoji = value;
            }
            string line = strMoji.Replace("\r", "");
            string[] values = null;
            if (line.IndexOf('\n') == -1)
            {
                values = new string[] { line };
            }
            else
            {
                line = line.Replace("\r", "");
                values = line.Split('\n');
            }

            // Clipping applies only with flgCut and a positive height.
            bool clipheight = flgCut && rect.Height > 0;
            float clippedHeight = -1f;
            if (clipheight)
            {
                // With nothing accepted for non-empty text the method returns before any q is
                // written, so no matching Q is owed.
                int acceptedLines = GdiPdfHeightLineCount(line, font, rect.Height, out clippedHeight);
                if (acceptedLines == 0 && line.Length != 0) return;
                // Lines are cut only when GDI+ produced a block height, keeping the first
                // acceptedLines entries.
                if (acceptedLines < values.Length && clippedHeight >= 0f) Array.Resize(ref values, acceptedLines);
                _StatePush();
                // The clip spans the whole page width and only the rectangle's vertical extent, so
                // text is cut at top and bottom but may run past the sides; the finally block pops
                // it even if drawing throws.
                _RectanglePath(0, rect.Y, mediabox_.PhysicalWidth, rect.Height);
                stream_.WriteLine("W n");
            }
            try
            {
            _SetBrush(brush);
            _BeginText(pdfFont);
            float left = rect.X;
            float top = rect.Y;
            // totalLine counts the gaps between lines, one less than the number of lines.
            int totalLine = values.Length - 1;
            foreach (string str in values)
            {
                // Each line is measured with the PDF font's widths so the alignment offsets match
                // what is drawn.
                SizeF size = this.MeasureString(str, font);
                float add_x = 0;
                if (format.Alignment == StringAlignment.Center)
                {
                    add_x = (rect.Width - size.Width) / 2;
                }
                else if (format.Alignment == StringAlignment.Far)
                {
                    // Far alignment leaves an extra gap of one X width on the right.
                    add_x = rect.Width - size.Width - (this.MeasureString("X", font).Width);
                }
                float add_y = 0;
                if (format.LineAlignment == StringAlignment.Center)
                {
                    // With line step h = size + 1 + (int)(size/10), Center places a block of
                    // totalLine + 1 steps in the middle: for size 10 (h = 12) and 3 lines, add_y =
                    // height/2 - 18.
                    add_y = rect.Height / 2 - (font.Size + 1 + (int)(font.Size / 10f)) / 2 * totalLine - (font.Size + 1 + (int)(font.Size / 10f)) / 2;
                }
                else if (format.LineAlignment == StringAlignment.Far)
                {
                    // Far puts the block's last step against the bottom edge: height - h ×
                    // (totalLine + 1).
                    add_y = rect.Height - (font.Size + 1 + (int)(font.Size / 10f)) * totalLine - (font.Size + 1 + (int)(font.Size / 10f));
                }
                // When GDI+ measured the block, its height replaces the estimate: for rect height
                // 40 and clippedHeight 27.6, Center gives 6.2 and Far 12.4; a block taller than
                // the rect gives a negative offset, so centred text is clipped at both ends.
                if (clippedHeight >= 0f) add_y = format.LineAlignment == StringAlignment.Center ? (rect.Height - clippedHeight) / 2 : format.LineAlignment == StringAlignment.Far ? rect.Height - clippedHeight : 0f;
                WriteTextRun(str, font, pdfFont, left + add_x + 1 + (int)(font.Size / 10f), mediabox_.Bottom - top - add_y - (font.Size) + 1 + (int)(font.Size / 10f));
                // Lines advance by the font's GDI+ line spacing at 72 dpi, i.e. in points.
                top += font.GetHeight(72);
            }
            _EndText();
            }
            finally
            {
                // Pops only when the clip's q was pushed; the early return above happens before
                // the push.
                if (clipheight) _StatePop();
            }
        }

        /// <summary>
        /// Asks GDI+ how many lines of text fit in height and, through acceptedBlockHeight, how
        /// tall the kept block is; -1 tells the caller to keep its own vertical estimate. Empty
        /// text counts as one line.
        /// </summary>
        private static int GdiPdfHeightLineCount(string text, Font font, float height, out float acceptedBlockHeight)
        {
            acceptedBlockHeight = -1f;
            if (text.Length == 0) return 1;
            // A 1×1 bitmap supplies a Graphics used only for measuring; the page unit is points so
            // results compare with page heights.
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (StringFormat format = new StringFormat())
            {
                graphics.PageUnit = GraphicsUnit.Point;
                format.FormatFlags = StringFormatFlags.NoWrap;
                format.Trimming = StringTrimming.Character;
                SizeF bounds = graphics.MeasureString(text, font, PointF.Empty, format);
                // The unbounded width with zero height, which GDI+ treats as no height limit,
                // yields the total line count.
                graphics.MeasureString(text, font, new SizeF(bounds.Width, 0), format, out _, out int lines);
                // The height-limited call reports how many characters and lines fit.
                graphics.MeasureString(text, font, new SizeF(bounds.Width, height), format, out int fitted, out int accepted);
                if (fitted >= text.Length)
                {
                    // If every character fits but the block is still taller than height, the full
                    // height is passed back so the caller aligns the whole block; otherwise it
                    // stays -1. The count returned is the number of \n-separated lines.
                    if (bounds.Height > height) acceptedBlockHeight = bounds.Height;
                    return text.Split('\n').Length;
                }
                // Removes the rejected lines' height: with 5 lines measuring 69, 2 accepted and a
                // line height of 13.8, the block is 69 - 3 × 13.8 = 27.6.
                acceptedBlockHeight = bounds.Height - (lines - accepted) * font.GetHeight(graphics);
                return accepted;
            }
        }

        /// <summary>
        /// ページに線分を描画します。
        /// </summary>
        /// <param name="pen">ペン</param>
        /// <param name="x1">始点X座標</param>
        /// <param name="y1">始点Y座標</param>
        /// <param name="x2">終点X座標</param>
        /// <param name="y2">終点Y座標</param>
        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
        {
            // Nothing here is wrapped in q/Q, so the width and dash from _SetPen stay in effect
            // for later drawing on the page.
            _SetPen(pen);
            _Move(x1, y1);
            _Line(x2, y2);
            _Stroke();
        }

        /// <summary>
        /// ページに矩形を描画します。
        /// </summary>
        /// <param name="pen">ペン</param>
        /// <param name="rect">矩形</param>
        public void DrawRectangle(Pen pen, Rectangle rect)
        {
            DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// ページに矩形を描画します。
        /// </summary>
        /// <param name="pen">ペン</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void DrawRectangle(Pen pen, float x, float y, float width, float height)
        {
            _SetPen(pen);
            _RectanglePath(x, y, width, height);
            _Stroke();
        }

        /// <summary>
        /// ページを矩形に塗りつぶします。
        /// </summary>
        /// <param name="brush">塗りつぶしに用いるブラシ</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void FillRectangle(Brush brush, float x, float y, float width, float height)
        {
            // Non-solid brushes leave the previous fill colour in place.
            _SetBrush(brush);
            _RectanglePath(x, y, width, height);
            _Fill();
        }

        /// <summary>
        /// ページを矩形に塗りつぶします。
        /// </summary>
        /// <param name="color">塗りつぶしの色</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void FillRectangle(Color color, float x, float y, float width, float height)
        {
            _SetColor(color);
            _RectanglePath(x, y, width, height);
            _Fill();
        }

        /// <summary>
        /// ページに楕円を描画します。
        /// </summary>
        /// <param name="pen">ペン</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void DrawEllipse(Pen pen, float x, float y, float width, float height)
        {
            // The q/Q is needed because _OvalPath moves the origin to the centre with a cm that
            // must not outlive this shape.
            _StatePush();
            _SetPen(pen);
            _OvalPath(x, y, width, height);
            _Stroke();
            _StatePop();
        }

        /// <summary>
        /// ページに楕円を描画します。
        /// </summary>
        /// <param name="brush">塗りつぶしに用いるブラシ</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void FillEllipse(Brush brush, float x, float y, float width, float height)
        {
            _StatePush();
            _SetBrush(brush);
            _OvalPath(x, y, width, height);
            _Fill();
            _StatePop();
        }

        /// <summary>
        /// ページに多角形を描画します。
        /// </summary>
        /// <param name="pen">ペン</param>
        /// <param name="points">多角形の各頂点</param>
        public void DrawPolygon(Pen pen, PointF[] points)
        {
            // _PolyLinePath closes the figure back to the first point; an empty array fails when
            // it reads points[0].
            _SetPen(pen);
            _PolyLinePath(points);
            _Stroke();
        }

        /// <summary>
        /// ページを多角形に塗りつぶします。
        /// </summary>
        /// <param name="brush">塗りつぶしに用いるブラシ</param>
        /// <param name="points">多角形の各頂点</param>
        public void FillPolygon(Brush brush, PointF[] points)
        {
            _SetBrush(brush);
            _PolyLinePath(points);
            _Fill();
        }

        /// <summary>
        /// ページに閉曲線を描画します。
        /// </summary>
        /// <param name="pen">ペン</param>
        /// <param name="path">描画する閉曲線</param>
        public void DrawPath(Pen pen, GraphicsPath path)
        {
            // The q/Q keeps this pen's width and dash from carrying over to later drawing.
            _StatePush();
            _SetPen(pen);
            _DrawGraphicsPath(path);
            _Close();
            _Stroke();
            _StatePop();
        }

        /// <summary>
        /// Both share one core and differ only in whether the last figure is closed.
        /// </summary>
        public void DrawGdiOpenPath(Pen pen, GraphicsPath path) => DrawGdiPathCore(pen, path, false);
        public void DrawGdiImageFrame(Pen pen, GraphicsPath path) => DrawGdiPathCore(pen, path, true);
        private void DrawGdiPathCore(Pen pen, GraphicsPath path, bool closeFigure)
        {
            // Zero-width or fully transparent pens and empty paths draw nothing.
            if (pen.Width <= 0 || pen.Color.A == 0) return;
            if (path.PointCount == 0) return;
            DrawGdiPointPath(pen, path.PathPoints, path.PathTypes, closeFigure);
        }
        /// <summary>
        /// Replays GDI+ points and type bytes as PDF path operators with the unscaled GDI pen;
        /// mismatched arrays throw before any output, and the finally pops the q even when a
        /// malformed Bezier throws midway.
        /// </summary>
        internal void DrawGdiPointPath(Pen pen, PointF[] points, byte[] types, bool closeFigure)
        {
            if (pen.Width <= 0 || pen.Color.A == 0 || points.Length == 0) return;
            if (points.Length != types.Length) throw new ArgumentException("Path point/type count mismatch.");
            _StatePush();
            try
            {
                _SetGdiPen(pen);
                for (int i = 0; i < points.Length; i++)
                {
                    // Masks off the flag bits; CloseSubpath flags are not acted on here, so only
                    // closeFigure closes the final figure.
                    int t = types[i] & 7;
                    if (t == (int)PathPointType.Start) _Move(points[i].X, points[i].Y);
                    else if (t == (int)PathPointType.Line) _Line(points[i].X, points[i].Y);
                    else if (t == (int)PathPointType.Bezier)
                    {
                        // A Bezier point starts a run of three control points; fewer than three
                        // remaining throws, otherwise advancing i consumes the two extra points.
                        if (i + 2 >= points.Length) throw new ArgumentException("Incomplete GDI Bezier figure.", "path");
                        _CubicBezier(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
                        i += 2;
                    }
                    else throw new ArgumentException("Unsupported GDI path point.", "path");
                }
                if (closeFigure) _Close();
                _Stroke();
            }
            finally { _StatePop(); }
        }

        /// <summary>
        /// _SetPen supplies the stroke colour, then its 0.6-scaled width and dash are overwritten
        /// with GDI+ values: the width as is, and the dash pattern, given in multiples of the pen
        /// width, scaled by that width.
        /// </summary>
        private void _SetGdiPen(Pen pen)
        {
            _SetPen(pen);
            _ClearLineDash();
            stream_.WriteLine("{0} w", FormatPrint(pen.Width));
            if (pen.DashStyle != DashStyle.Solid)
            {
                float[] pattern = pen.DashPattern;
                StringBuilder dash = new StringBuilder("[");
                for (int i = 0; i < pattern.Length; i++)
                {
                    if (i > 0) dash.Append(' ');
                    // With width 2 and pattern 3, 1 the array is [6.0000 2.0000], and the offset
                    // is multiplied by the width in the same way.
                    dash.Append(FormatPrint(pattern[i] * pen.Width));
                }
                dash.Append("] ").Append(FormatPrint(pen.DashOffset * pen.Width)).Append(" d");
                stream_.WriteLine(dash.ToString());
            }
        }

        /// <summary>
        /// ページに多角線を描画します。
        /// </summary>
        /// <param name="pen">ペン</param>
        /// <param name="points">多角形の各頂点</param>
        public void DrawGdiPolygon(Pen pen, PointF[] points)
        {
            // Checking for an empty array here keeps _PolyLinePath from indexing points[0].
            if (pen.Width <= 0 || pen.Color.A == 0 || points.Length == 0) return;
            _StatePush();
            try { _SetGdiPen(pen); _PolyLinePath(points); _Stroke(); } finally { _StatePop(); }
        }

        /// <summary>
        /// ページに閉曲線を描画します。
        /// </summary>
        /// <param name="pen">ペン</param>
        /// <param name="path">描画する閉曲線</param>
        public void DrawGdiClosedPath(Pen pen, GraphicsPath path)
        {
            // Unlike DrawGdiOpenPath, the path is read through the iterator walk in
            // _DrawGraphicsPath and then always closed.
            if (pen.Width <= 0 || pen.Color.A == 0) return;
            _StatePush();
            try { _SetGdiPen(pen); _DrawGraphicsPath(path); _Close(); _Stroke(); } finally { _StatePop(); }
        }

        public void DrawGdiEllipse(Pen pen, float x, float y, float width, float height)
        {
            if (pen.Width <= 0 || pen.Color.A == 0) return;
            _StatePush();
            try { _SetGdiPen(pen); _OvalPath(x, y, width, height); _Stroke(); } finally { _StatePop(); }
        }

        /// <summary>
        /// ページを閉曲線に塗りつぶします。
        /// </summary>
        /// <param name="brush">塗りつぶしに用いるブラシ</param>
        /// <param name="path">塗りつぶす閉曲線</param>
        public void FillPath(Brush brush, GraphicsPath path)
        {
            _StatePush();

            _SetBrush(brush);
            _DrawGraphicsPath(path);
            _Close();
            _Fill();
            _StatePop();
        }
        /// <summary>
        /// No q is written: the clip intersects the current one and lasts until the caller's
        /// enclosing StateLoad or the end of the page.
        /// </summary>
        public void ClipGdiRectangle(RectangleF rectangle) { _RectanglePath(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height); stream_.WriteLine("W n"); }
        /// <summary>
        /// The text block is closed first because a gs written inside it would be undone by the
        /// block's ET Q; the opacity then persists until an enclosing Q.
        /// </summary>
        public void SetGdiTextOpacity(byte alpha)
        {
            _EndText();
            document_.RequireGdiTextTransparency();
            stream_.WriteLine("{0} gs", resources_.UseGdiOpacity(alpha));
        }
        /// <summary>
        /// Fills a glyph outline from raw GDI+ points, closing a figure wherever a point carries
        /// the CloseSubpath flag.
        /// </summary>
        public void FillGdiGlyphPath(Brush brush, GraphicsPath path)
        {
            if (path.PointCount == 0) return;
            PointF[] points = path.PathPoints;
            byte[] types = path.PathTypes;
            _StatePush();
            try
            {
                _SetBrush(brush);
                for (int i = 0; i < points.Length; i++)
                {
                    int type = types[i] & PathPointTypeMask;
                    if (type == (int)PathPointType.Start) _Move(points[i].X, points[i].Y);
                    else if (type == (int)PathPointType.Line) _Line(points[i].X, points[i].Y);
                    else if (type == (int)PathPointType.Bezier)
                    {
                        // Unlike DrawGdiPointPath, the next two type bytes must also be Bezier.
                        if (i + 2 >= points.Length || (types[i + 1] & PathPointTypeMask) != type || (types[i + 2] & PathPointTypeMask) != type) throw new ArgumentException("Incomplete GDI glyph Bezier.", "path");
                        _CubicBezier(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
                        i += 2;
                    }
                    else throw new ArgumentException("Unsupported GDI glyph path point.", "path");
                    // i now indexes the last point of the segment, so a close flag on a curve's
                    // end point is honoured.
                    if ((types[i] & (int)PathPointType.CloseSubpath) != 0) _Close();
                }
                stream_.WriteLine(backgroundProcedure_);
                // The fill operator is written directly instead of through _Fill so the rule
                // follows path.FillMode: f* (even-odd) for Alternate, f (nonzero) for Winding.
                stream_.WriteLine(path.FillMode == FillMode.Alternate ? "f*" : "f");
            }
            finally { _StatePop(); }
        }
        /// <summary>
        /// Same walk as FillGdiGlyphPath, stroked solid at the pen's unscaled width; the pen's dash
        /// style is not applied.
        /// </summary>
        public void StrokeGdiGlyphPath(Pen pen, GraphicsPath path)
        {
            if (path.PointCount == 0 || pen.Width <= 0 || pen.Color.A == 0) return;
            PointF[] points = path.PathPoints;
            byte[] types = path.PathTypes;
            _StatePush();
            try
            {
                _SetPen(pen);
                _ClearLineDash();
                stream_.WriteLine("{0} w", FormatPrint(pen.Width));
                for (int i = 0; i < points.Length; i++)
                {
                    int type = types[i] & PathPointTypeMask;
                    if (type == (int)PathPointType.Start) _Move(points[i].X, points[i].Y);
                    else if (type == (int)PathPointType.Line) _Line(points[i].X, points[i].Y);
                    else if (type == (int)PathPointType.Bezier)
                    {
                        if (i + 2 >= points.Length || (types[i + 1] & PathPointTypeMask) != type || (types[i + 2] & PathPointTypeMask) != type) throw new ArgumentException("Incomplete GDI glyph Bezier.", "path");
                        _CubicBezier(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
                        i += 2;
                    }
                    else throw new ArgumentException("Unsupported GDI glyph path point.", "path");
                    if ((types[i] & (int)PathPointType.CloseSubpath) != 0) _Close();
                }
                _Stroke();
            }
            finally { _StatePop(); }
        }

        /// <summary>
        /// Selects a tiling pattern as the fill colour; callers then fill with a bare f rather than
        /// _Fill, whose rg line would replace the pattern.
        /// </summary>
        private void _SetGdiHatch(HatchBrush brush)
        {
            // resources_ builds or reuses a pattern from the GdiHatchBits cell for the hatch
            // style, drawn in brush.ForegroundColor, and returns the name to select.
            Name pattern = resources_.UseHatchPattern(document_, GdiHatchBits.Bits(brush.HatchStyle), brush.ForegroundColor, 0.12f, mediabox_.PhysicalBottom);
            _EndText();
            // The pattern colour space applies to non-stroking operations only, and it is set
            // inside each caller's q/Q so later fills are unaffected.
            stream_.WriteLine("/Pattern cs /{0} scn", pattern.Value);
        }
        public void FillGdiHatchPolygon(HatchBrush brush, PointF[] points)
        {
            _StatePush();
            try { _SetGdiHatch(brush); _PolyLinePath(points); stream_.WriteLine("f"); } finally { _StatePop(); }
        }
        public void FillGdiHatchPath(HatchBrush brush, GraphicsPath path)
        {
            _StatePush();
            try { _SetGdiHatch(brush); _DrawGraphicsPath(path); _Close(); stream_.WriteLine("f"); } finally { _StatePop(); }
        }
        public void FillGdiHatchEllipse(HatchBrush brush, float x, float y, float width, float height)
        {
            _StatePush();
            try { _SetGdiHatch(brush); _OvalPath(x, y, width, height); stream_.WriteLine("f"); } finally { _StatePop(); }
        }

        /// <summary>
        /// Each call adds a new image XObject, plus an alpha mask when one is produced, then paints
        /// it into the rectangle x, y, width, height.
        /// </summary>
        public void DrawImage(Image image, float x, float y, float width, float height, bool enableTransparency = true)
        {
            PdfImage pdfImage = new PdfImage();

            bool hasTransparency = false;
            if (enableTransparency)
            {
                PixelFormat pixelFormat = image.PixelFormat;
                // An image counts as transparent when its format is 32bppArgb or carries the Alpha
                // or PAlpha bit; an 8-bit indexed image is judged by its HasAlpha and
                // HasTranslucent flags instead.
                if (pixelFormat == PixelFormat.Format32bppArgb || (pixelFormat & PixelFormat.Alpha) == PixelFormat.Alpha || (pixelFormat & PixelFormat.PAlpha) == PixelFormat.PAlpha)
                {
                    hasTransparency = true;
                }
                else if (pixelFormat == PixelFormat.Format8bppIndexed)
                {
                    ImageFlags flags = (ImageFlags)image.Flags;
                    if ((flags & ImageFlags.HasAlpha) == ImageFlags.HasAlpha || (flags & ImageFlags.HasTranslucent) == ImageFlags.HasTranslucent)
                    {
                        hasTransparency = true;
                    }
                }
            }

            if (hasTransparency)
            {
                pdfImage.SetImageWithTransparency(image);
                PdfImage alphaMask = pdfImage.GetAlphaMask();
                if (alphaMask != null)
                {
                    // The mask is added to the document before linking so it already has an object
                    // number for the image to reference.
                    document_.Add(alphaMask);
                    resources_.AddImage(alphaMask);
                    pdfImage.SetAlphaMaskObjectNumber(alphaMask.ObjectNumber);
                }
            }
            else
            {
                pdfImage.SetImage(image);
            }

            document_.Add(pdfImage);
            resources_.AddImage(pdfImage);
            resources_.UseImageC();

            _StatePush();
            // The first cm undoes the page flip so the image is not upside down; the second maps
            // the image's unit square onto the target, e.g. with Bottom 842, y 100 and height 50
            // the translate is to 692.
            _CM(1, 0, 0, -1, 0, mediabox_.Bottom);
            _CM(width, 0, 0, height, x, mediabox_.Bottom - y - height);
            stream_.WriteLine("/{0} Do", pdfImage.Name.Value);
            // Q is written directly; no text block can be open here because _StatePush closed it.
            stream_.WriteLine("Q");
            pdfImage = null;
        }

        public void DrawImage_Barcode(Image image, float x, float y, float width, float height)
        {
            // Same placement as DrawImage, with PdfImage.SetImage_Barcode preparing the data and
            // no transparency check.
            PdfImage pdfImage = new PdfImage();
            pdfImage.SetImage_Barcode(image);

            document_.Add(pdfImage);
            resources_.AddImage(pdfImage);
            resources_.UseImageC();

            _StatePush();
            _CM(1, 0, 0, -1, 0, mediabox_.Bottom);
            _CM(width, 0, 0, height, x, mediabox_.Bottom - y - height);
            stream_.WriteLine("/{0} Do", pdfImage.Name.Value);
            stream_.WriteLine("Q");
        }

        public void DrawImage_QR(Image image, float x, float y, float width, float height)
        {
            // Same placement as DrawImage_Barcode, with the data prepared by PdfImage.SetImage_QR.
            PdfImage pdfImage = new PdfImage();
            pdfImage.SetImage_QR(image);

            document_.Add(pdfImage);
            resources_.AddImage(pdfImage);
            resources_.UseImageC();


            _StatePush();
            _CM(1, 0, 0, -1, 0, mediabox_.Bottom);
            _CM(width, 0, 0, height, x, mediabox_.Bottom - y - height);
            stream_.WriteLine("/{0} Do", pdfImage.Name.Value);
            stream_.WriteLine("Q");
        }

        /// <summary>
        /// ページに拡大縮小せずに画像を描画します。
        /// </summary>
        /// <param name="image"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void DrawImageUnscaled(Image image, int x, int y)
        {
            // Pixel width and height are used directly as page units.
            DrawImage(image, x, y, image.Width, image.Height);
        }

        public SizeF MeasureString(string text, Font font)
        {
            // Width comes from the PDF font's glyph widths; height is the GDI+ font.Height, not a
            // PDF metric.
            PdfFont pf = _SelectFont(font, text);
            return new SizeF(_StringWidth(text, pf), font.Height);
        }

        public SizeF MeasureString(string text, Font font, int width, StringFormat format)
        {
            string value = text;
            if ((format.FormatFlags & StringFormatFlags.MeasureTrailingSpaces) != 0)
            {
                value = value.Trim();
            }
            PdfFont pf = _SelectFont(font, text);
            // The measured width is capped at width.
            return new SizeF(Math.Min(_StringWidth(text, pf), width), font.Height);
        }
        public void ScaleTransform(float x, float y)
        {
            // Like the other transforms, this is not wrapped in q/Q and stays for the rest of the
            // page unless the caller restores state.
            _CM(x, 0, 0, y, 0, 0);
        }
        public void Rotate(float th)
        {
            // Degrees become radians; since user y points down after the constructor's flip, a
            // positive angle turns clockwise on the page.
            _CM((float)Math.Cos(th * Math.PI / 180.0), (float)Math.Sin(th * Math.PI / 180.0), -(float)Math.Sin(th * Math.PI / 180.0), (float)Math.Cos(th * Math.PI / 180.0), 0, 0);
        }
        public void Rotate(float th, float x, float y)
        {
            // A zero angle writes nothing; otherwise each cm composes onto the current matrix, so
            // translate, rotate and translate back must stay in this order to rotate about (x, y).
            if (th == 0.0f) return;
            TranslateTransform(x, y);
            Rotate(th);
            TranslateTransform(-x, -y);
        }
        public void TranslateTransform(float x, float y)
        {
            _CM(1, 0, 0, 1, x, y);
        }
        /// <summary>
        /// Draws the arc as six cubic segments around the ellipse centre. The translate to the
        /// centre is inside a q/Q, so it does not affect later operators on this page.
        /// The angles are corrected for an elliptical parameter so they follow GDI's angle
        /// convention. The radius is width/2, and y is scaled by height/width.
        /// </summary>
        public void DrawArc(Pen pen, float ix, float iy, float width, float height, float startAngle, float arcAngle)
        {
            _StatePush();
            _SetPen(pen);
            float x_center = ix + width / 2;
            float y_center = iy + height / 2;
            TranslateTransform(x_center, y_center);
            double r = width / 2.0;
            double[] x = new double[5];
            double[] y = new double[5];
            double angleE = ((startAngle + arcAngle) * Math.PI / 180);
            // GDI+ angles are measured on the ellipse as drawn; atan2(width·tan θ, height) gives
            // the matching angle on the circle before y is scaled by height/width, and adding π
            // when cos θ < 0 keeps it in the right half-turn.
            double eRad = Math.Atan2(width * Math.Tan(angleE), (double)height);
            if (Math.Cos(angleE) < 0)
                eRad += Math.PI;
            double angleS = (startAngle * Math.PI / 180);
            double sRad = Math.Atan2(width * Math.Tan(angleS), (double)height);
            if (Math.Cos(angleS) < 0)
                sRad += Math.PI;
            // The sweep is split into six equal segments, each drawn as one cubic.
            eRad -= sRad;
            eRad = eRad / 6;
            double cosEdash = Math.Cos(eRad);
            double sinEdash = Math.Sin(eRad);
            // Control points for one unit-circle segment from (1, 0): the first lies on the
            // vertical tangent x = 1, the second on the tangent at the end point, and y2 and x3
            // are solved so the curve's midpoint (P1 + 3·P2 + 3·P3 + P4)/8 lands on the circle at
            // half the segment angle.
            x[1] = x[2] = 1;
            y[1] = 0;
            x[4] = cosEdash;
            y[4] = sinEdash;
            x[3] = (8 * Math.Cos(eRad / 2) - (x[1] + 3 * x[2] + x[4])) / 3.0;
            y[3] = y[4] - (-x[3] + x[4]) / -Math.Tan(eRad);
            y[2] = (8 * Math.Sin(eRad / 2) - (y[1] + 3 * y[3] + y[4])) / 3.0;
            double[] x5 = new double[5];
            double[] y5 = new double[5];
            double cosE = Math.Cos(sRad);
            double sinE = Math.Sin(sRad);
            // Rotates the template segment to the start angle.
            for (int i = 1; i <= 4; i += 1)
            {
                x5[i] = x[i] * cosE - y[i] * sinE;
                y5[i] = x[i] * sinE + y[i] * cosE;
                x[i] = x5[i];
                y[i] = y5[i];
            }
            // Points are scaled by r = width/2 and their y values then by height/width, turning
            // the circle into the ellipse.
            _Move((float)(r * x[1]), (float)(r * y[1]) * height / width);
            for (int i = 0; i < 6; i++)
            {
                _CubicBezier((float)(r * x[2]), (float)(r * y[2]) * height / width, (float)(r * x[3]), (float)(r * y[3]) * height / width, (float)(r * x[4]), (float)(r * y[4]) * height / width);
                // Only points 2 to 4 are rotated on, because each curve starts from the current
                // point where the previous one ended.
                for (int j = 2; j <= 4; j += 1)
                {
                    x5[j] = x[j] * cosEdash - y[j] * sinEdash;
                    y5[j] = x[j] * sinEdash + y[j] * cosEdash;
                    x[j] = x5[j];
                    y[j] = y5[j];
                }
            }
            _Stroke();
            _StatePop();
        }

        /// <summary>
        /// Concatenates a matrix onto the current one, so successive calls compose; any open text
        /// block is closed first so the cm is not undone by that block's ET Q.
        /// </summary>
        protected void _CM(float a, float b, float c, float d, float e, float f)
        {
            _EndText();
            stream_.Write("{0} ", FormatPrint(a));
            stream_.Write("{0} ", FormatPrint(b));
            stream_.Write("{0} ", FormatPrint(c));
            stream_.Write("{0} ", FormatPrint(d));
            stream_.Write("{0} ", FormatPrint(e));
            stream_.Write("{0} ", FormatPrint(f));
            stream_.WriteLine("cm");
        }

        /// <summary>
        /// Width and dash are written at once, but the colour only goes into foregroundProcedure_,
        /// which _Stroke writes.
        /// </summary>
        private void _SetPen(Pen pen)
        {
            _ClearLineDash();
            _SetLineWidth(pen.Width);
            // Dash lengths come out as unit × width/0.6 × 0.6, i.e. unit × pen width: a width-1
            // pen gives [3.0000] for Dash and [1.0000] for Dot, with the width itself written as
            // 0.6000. Other styles keep the cleared solid dash.
            float onoff = pen.Width / 0.6f; //ピッチ(倍率に追従させないと、倍率を上げていくと線が途切れてきます)
            if (pen.DashStyle == DashStyle.Dash)
            {
                _SetLineDash(3, onoff);
            }
            else if (pen.DashStyle == DashStyle.Dot)
            {
                _SetLineDash(1, onoff);
            }
            else if (pen.DashStyle == DashStyle.DashDot)
            {
                float[] dot = { 3, 1, 1, 1 };
                _SetLineDash(dot, onoff);
            }
            else if (pen.DashStyle == DashStyle.DashDotDot)
            {
                float[] dot = { 3, 1, 1, 1, 1, 1 };
                _SetLineDash(dot, onoff);
            }
            else if (pen.DashStyle == DashStyle.Custom)
            {
                float[] dot = pen.DashPattern;
                _SetLineDash(dot, onoff);
            }

            _SetForeground(pen.Color);
        }

        private void _SetBrush(Brush brush)
        {
            // Only a SolidBrush sets a colour; any other brush leaves the previous fill colour in
            // place.
            if (brush is SolidBrush)
            {
                SolidBrush b = (SolidBrush)brush;
                _SetBackground(b.Color);
            }
        }

        private void _SetColor(Color color)
        {
            _SetBackground(color);
        }

        private void _SetLineWidth(float width)
        {
            _EndText();
            stream_.WriteLine("{0} w", FormatPrint(width * 0.6f)); //倍率に追従させないと、倍率を上げていくと線が途切れてきます
        }

        private void _SetLineDash(float onoff, float sisu)
        {
            // A one-element array gives equal dash and gap lengths.
            stream_.WriteLine("[{0}] 0 d", FormatPrint(onoff * sisu * 0.6f));
        }

        private void _SetLineDash(float[] onoff, float sisu)
        {
            string str = "[";

            for (int i = 0; i < onoff.Length; i++)
            {
                str += FormatPrint(onoff[i] * sisu * 0.6f);
                if (i + 1 < onoff.Length)
                {
                    str += " ";
                }
            }

            str += "] 0 d";

            stream_.WriteLine(str);
        }

        private void _ClearLineDash()
        {
            stream_.WriteLine("[] 0 d");
        }

        private void _Move(float x, float y)
        {
            // Path operators are not allowed inside BT...ET, so each closes an open text block
            // first.
            _EndText();
            stream_.WriteLine("{0} {1} m", FormatPrint(x), FormatPrint(y));
        }

        private void _Line(float x, float y)
        {
            _EndText();
            stream_.WriteLine("{0} {1} l", FormatPrint(x), FormatPrint(y));
        }

        private void _CubicBezier(float x1, float y1, float x2, float y2, float x3, float y3)
        {
            _EndText();
            stream_.WriteLine("{0} {1} {2} {3} {4} {5} c",
                                         FormatPrint(x1), FormatPrint(y1), FormatPrint(x2), FormatPrint(y2), FormatPrint(x3), FormatPrint(y3));
        }

        private void _Stroke()
        {
            _EndText();
            // The cached stroke colour is written right before every S, so a Q that restored an
            // older colour cannot leave the stroke stale.
            stream_.WriteLine(foregroundProcedure_);
            stream_.WriteLine("S");
        }

        private void _Fill()
        {
            _EndText();
            stream_.WriteLine(backgroundProcedure_);
            // F fills with the nonzero winding rule.
            stream_.WriteLine("F");
        }

        private void _Close()
        {
            _EndText();
            stream_.WriteLine("h");
        }

        private void _StatePush()
        {
            _EndText();
            stream_.WriteLine("q"); ;
        }

        private void _StatePop()
        {
            _EndText();
            stream_.WriteLine("Q");
        }

        private void _RectanglePath(float x, float y, float width, float height)
        {
            _EndText();
            // In the flipped user space re extends downward for a positive height, so (x, y) is
            // the rectangle's top-left corner.
            stream_.WriteLine("{0} {1} {2} {3} re", FormatPrint(x), FormatPrint(y), FormatPrint(width), FormatPrint(height));
        }

        /// <summary>
        /// Builds a full ellipse from six 60° cubic segments with the same control-point
        /// construction as DrawArc, starting at angle 0 and ending with h; it leaves a translate to
        /// the centre in effect, so every caller wraps it in q/Q.
        /// </summary>
        private void _OvalPath(float ix, float iy, float width, float height)
        {
            float x_center = ix + width / 2;
            float y_center = iy + height / 2;
            // The cm is written before _Move because the current matrix cannot change while a path
            // is being built.
            TranslateTransform(x_center, y_center);
            double r = width / 2.0;

            double[] x = new double[5];
            double[] y = new double[5];
            double angleE = (Math.PI / 3);
            double eRad = (angleE);
            double cosEdash = Math.Cos(angleE);
            double sinEdash = Math.Sin(angleE);
            x[1] = x[2] = 1;
            y[1] = 0;
            x[4] = cosEdash;
            y[4] = sinEdash;
            x[3] = (8 * Math.Cos(eRad / 2) - (x[1] + 3 * x[2] + x[4])) / 3.0;
            y[3] = y[4] - (-x[3] + x[4]) / -Math.Tan(angleE);
            y[2] = (8 * Math.Sin(eRad / 2) - (y[1] + 3 * y[3] + y[4])) / 3.0;
            double[] x5 = new double[5];
            double[] y5 = new double[5];
            // For a 100 × 60 box, r is 50 and y values are multiplied by 0.6, so the path starts
            // at (50, 0) relative to the centre.
            _Move((float)(r * x[1]), (float)(r * y[1]) * (height / width));
            for (int i = 0; i < 6; i++)
            {
                _CubicBezier((float)(r * x[2]), (float)(r * y[2]) * (height / width), (float)(r * x[3]), (float)(r * y[3]) * (height / width), (float)(r * x[4]), (float)(r * y[4]) * (height / width));
                for (int j = 2; j <= 4; j += 1)
                {
                    x5[j] = x[j] * cosEdash - y[j] * sinEdash;
                    y5[j] = x[j] * sinEdash + y[j] * cosEdash;
                    x[j] = x5[j];
                    y[j] = y5[j];
                }
            }

            _Close();
        }

        /// <summary>
        /// Moves to the first point, draws lines to the rest and closes; a single point gives a
        /// closed zero-length path.
        /// </summary>
        private void _PolyLinePath(PointF[] points)
        {
            _Move(points[0].X, points[0].Y);

            for (int i = 1; i < points.Length; i++)
            {
                _Line(points[i].X, points[i].Y);
            }

            _Close();
        }

        /// <summary>
        /// Walks the path with GraphicsPathIterator: each loop turn moves to the next subpath and
        /// draws its first run of same-typed points, starting each run with a move to its first
        /// point, until no run is left. An empty path fails at points[0].
        /// </summary>
        private void _DrawGraphicsPath(GraphicsPath path)
        {
            GraphicsPathIterator i = new GraphicsPathIterator(path);
            i.Rewind();

            PointF[] ps = path.PathPoints;
            PointF[] points = null;
            byte type;
            int start, end;
            bool isClosed;

            i.NextSubpath(out start, out end, out isClosed);
            int n = i.NextPathType(out type, out start, out end);

            points = new PointF[n];
            // Iterator indices refer to the whole path's point array, so the run is copied out of
            // ps.
            Array.Copy(ps, start, points, 0, points.Length);
            _Move(points[0].X, points[0].Y);
            _DrawGraphicsSubPath(points, type);

            while (true)
            {
                i.NextSubpath(out start, out end, out isClosed);
                n = i.NextPathType(out type, out start, out end);

                if (n == 0)
                {
                    break;
                }

                points = new PointF[n];
                Array.Copy(ps, start, points, 0, points.Length);
                _Move(points[0].X, points[0].Y);
                _DrawGraphicsSubPath(points, type);
            }

            if (isClosed)
            {
                _Line(ps[0].X, ps[0].Y);
            }
        }

        /// <summary>
        /// A Bezier run is read as consecutive curves of three points each, starting at point 1,
        /// with point 0 taken as the current point. Other point types are skipped.
        /// </summary>
        private void _DrawGraphicsSubPath(PointF[] points, byte type)
        {
            if (type == (byte)System.Drawing.Drawing2D.PathPointType.Bezier)
            {
                for (int j = 1; j + 2 < points.Length; j += 3)
                {
                    _CubicBezier(points[j].X, points[j].Y, points[j + 1].X, points[j + 1].Y, points[j + 2].X, points[j + 2].Y);
                }
            }
            else if (type == (byte)System.Drawing.Drawing2D.PathPointType.Line)
            {
                // Line runs draw to every point, including the first, which only repeats the
                // current point.
                for (int i = 0; i < points.Length; i++)
                {
                    _Line(points[i].X, points[i].Y);
                }
            }
        }

        /// <summary>
        /// Rebuilds backgroundProcedure_ only when a channel changes, ignoring alpha; red 255, 0, 0
        /// gives "1.0000 0.0000 0.0000 rg".
        /// </summary>
        private void _SetBackground(Color color)
        {
            float r = (float)color.R / 255;
            float g = (float)color.G / 255;
            float b = (float)color.B / 255;

            if (backgroundColor_[0] != r ||
                 backgroundColor_[1] != g ||
                 backgroundColor_[2] != b)
            {
                backgroundColor_[0] = r;
                backgroundColor_[1] = g;
                backgroundColor_[2] = b;
                backgroundProcedure_ = string.Format("{0} {1} {2} rg", FormatPrint(r), FormatPrint(g), FormatPrint(b));
            }
        }

        /// <summary>
        /// Stroking counterpart of _SetBackground, producing an RG string.
        /// </summary>
        private void _SetForeground(Color color)
        {
            float r = (float)color.R / 255;
            float g = (float)color.G / 255;
            float b = (float)color.B / 255;

            if (foregroundColor_[0] != r ||
                 foregroundColor_[1] != g ||
                 foregroundColor_[2] != b)
            {
                foregroundColor_[0] = r;
                foregroundColor_[1] = g;
                foregroundColor_[2] = b;
                foregroundProcedure_ = string.Format("{0} {1} {2} RG", FormatPrint(r), FormatPrint(g), FormatPrint(b));
            }
        }

        /// <summary>
        /// Opens q, sets the fill colour and flips y back up only when no text block is open, so
        /// consecutive runs share one BT; the font is registered with document and resources when a
        /// block opens, and Tf is written every call so each run uses its own font.
        /// </summary>
        private void _BeginText(PdfFont font)
        {
            resources_.UseText();

            if (!isTextState_)
            {
                document_.AddFont(font);
                resources_.AddFont(font);
                stream_.WriteLine("q");
                stream_.WriteLine("{0} {1} {2} rg", backgroundColor_[0], backgroundColor_[1], backgroundColor_[2]);
                _CM(1, 0, 0, -1, 0, mediabox_.Bottom);
                stream_.WriteLine("BT");
                // The flag is set after _CM, because _CM calls _EndText, which would close the
                // block at once if the flag were already true.
                isTextState_ = true;
            }

            stream_.WriteLine("{0} {1} Tf", font.Name.ToString(), font.Size);
        }

        private void _EndText()
        {
            if (isTextState_)
            {
                stream_.WriteLine("ET Q");
                isTextState_ = false;
            }
        }

        /// <summary>
        /// PdfFontName is tried first; when it names no known font, the Windows name decides. The
        /// size is truncated, so 10.5 becomes 10, and is stored on the returned font object.
        /// </summary>
        private PdfFont _SelectFont(Font font)
        {
            PdfFont pdfFont = null;

            if (pdfFontName_ != null && pdfFontName_.Length > 0)
            {
                pdfFont = _SelectFontByPdfName(pdfFontName_, font.Bold, font.Italic);
            }

            if (pdfFont == null)
            {
                pdfFont = _SelectFontByWindowsName(font);
            }

            pdfFont.Size = (int)(font.Size * 1);

            return pdfFont;
        }

        /// <summary>
        /// Keeps the chosen font when PdfFontName is set or the text encodes in it; otherwise picks
        /// an embedded Japanese family by name and throws ArgumentException if that font cannot be
        /// created or still cannot encode the text.
        /// </summary>
        private PdfFont _SelectFont(Font font, string text)
        {
            PdfFont selected = _SelectFont(font);
            if (!string.IsNullOrEmpty(pdfFontName_) || CanEncodeFont(selected, text)) return selected;
            // Windows font names are display names, not PDF resource names. Known
            // Japanese Windows fonts map to their embedded owner; otherwise a
            // new glyph must use a deployed, encoding-covering Unicode family.
            string requested = PdfDefaultFontName ?? font.Name;
            string lower = requested.ToLowerInvariant();
            // With no PdfDefaultFontName and a font name containing "mincho", unencodable text
            // goes to Noto Serif JP, and unmatched names get Noto Sans JP; the exact IPAex, M PLUS
            // and Meiryo checks below take precedence.
            string fallback = lower.IndexOf("mincho") >= 0 || lower.IndexOf("明朝") >= 0 || lower.IndexOf("serif") >= 0 || lower.IndexOf("times") >= 0 ? "Noto Serif JP" : "Noto Sans JP";
            if (requested == "IPAexGothic" || requested == "IPAexゴシック") fallback = "IPAexGothic";
            else if (requested == "IPAexMincho" || requested == "IPAex明朝") fallback = "IPAexMincho";
            else if (requested == "M PLUS 1p" || requested == "M+ 1p" || lower.IndexOf("meiryo") >= 0 || requested == "メイリオ") fallback = "M PLUS 1p";
            EmbeddedFont embeddedFallback = _GetOrCreateEmbeddedFont(fallback);
            if (embeddedFallback == null) throw new ArgumentException("Default PDF font " + fallback + " is unavailable. Deploy its configured font file or specify a covering PdfFontName.");
            embeddedFallback.Size = selected.Size;
            ValidateTextEncoding(text, embeddedFallback);
            return embeddedFallback;
        }
        /// <summary>
        /// Turns the ArgumentException from ValidateTextEncoding into false; other exceptions still
        /// propagate.
        /// </summary>
        private static bool CanEncodeFont(PdfFont font, string text)
        {
            try { ValidateTextEncoding(text, font); return true; }
            catch (ArgumentException) { return false; }
        }

        /// <summary>
        /// Names must match exactly and case-sensitively; any other name returns null so the caller
        /// falls back to the Windows name.
        /// </summary>
        private PdfFont _SelectFontByPdfName(string pdfName, bool bold, bool italic)
        {
            if (pdfName == "Heisei Kaku Gothic W5")
            {
                return japaneseFont_[PdfJapaneseFont.HeiseiKakuGothicW5];
            }
            else if (pdfName == "Heisei Mincho W3")
            {
                return japaneseFont_[PdfJapaneseFont.HeiseiMinchoW3];
            }
            else if (pdfName == "Noto Sans JP" || pdfName == "IPAexGothic" || pdfName == "M PLUS 1p" || pdfName == "Noto Serif JP" || pdfName == "IPAexMincho")
            {
                EmbeddedFont embedded = _GetOrCreateEmbeddedFont(pdfName);
                if (embedded != null) return embedded;

                // Fall back to built-in Japanese font if embedded font not found
                if (pdfName == "Noto Serif JP" || pdfName == "IPAexMincho")
                    return japaneseFont_[PdfJapaneseFont.HeiseiMinchoW3];
                return japaneseFont_[PdfJapaneseFont.HeiseiKakuGothicW5];
            }
            else if (pdfName == "Arial")
            {
                return _SelectEnglishFont(PdfEnglishFont.Arial, PdfEnglishFont.ArialBold, PdfEnglishFont.ArialItalic, PdfEnglishFont.ArialBoldItalic, bold, italic);
            }
            else if (pdfName == "Times New Roman")
            {
                return _SelectEnglishFont(PdfEnglishFont.TimesRoman, PdfEnglishFont.TimesRomanBold, PdfEnglishFont.TimesRomanItalic, PdfEnglishFont.TimesRomanBoldItalic, bold, italic);
            }
            else if (pdfName == "Courier")
            {
                return _SelectEnglishFont(PdfEnglishFont.Courier, PdfEnglishFont.CourierBold, PdfEnglishFont.CourierItalic, PdfEnglishFont.CourierBoldItalic, bold, italic);
            }

            return null;
        }

        /// <summary>
        /// A created font is registered with the document and cached under pdfFontName, so later
        /// calls for that name take it from the document; when creation yields null nothing is
        /// cached.
        /// </summary>
        private EmbeddedFont _GetOrCreateEmbeddedFont(string pdfFontName)
        {
            EmbeddedFont font = document_.GetCachedEmbeddedFont(pdfFontName);
            if (font != null) return font;

            EmbeddedFont created = EmbeddedFont.Create(pdfFontName);
            if (created == null) return null;

            created.RegisterToDocument(document_);
            document_.CacheEmbeddedFont(pdfFontName, created);
            return created;
        }

        private PdfFont _SelectEnglishFont(int normal, int bold, int italic, int boldItalic, bool isBold, bool isItalic)
        {
            // Bold with italic takes boldItalic; otherwise bold takes precedence over italic.
            if (isBold & isItalic)
                return englishFont_[boldItalic];

            if (isBold)
                return englishFont_[bold];

            if (isItalic)
                return englishFont_[italic];

            return englishFont_[normal];
        }

        /// <summary>
        /// Substring tests on the Windows name, in order: Mincho names, then Arial or Helvetica,
        /// Times, and "courier " with a trailing space, so "Courier New" matches but plain
        /// "Courier" does not; anything else gets Heisei Kaku Gothic W5.
        /// </summary>
        private PdfFont _SelectFontByWindowsName(Font font)
        {
            PdfFont pdfFont = japaneseFont_[PdfJapaneseFont.HeiseiKakuGothicW5];

            if (font.Name.IndexOf("明朝") != -1 || font.Name.ToLower().IndexOf("mincho") != -1)
            {
                pdfFont = japaneseFont_[PdfJapaneseFont.HeiseiMinchoW3];
            }
            else if (font.Name.ToLower().IndexOf("arial") >= 0 || font.Name.ToLower().IndexOf("helvetica") >= 0)
            {
                pdfFont = _SelectEnglishFont(PdfEnglishFont.Arial, PdfEnglishFont.ArialBold, PdfEnglishFont.ArialItalic, PdfEnglishFont.ArialBoldItalic, font.Bold, font.Italic);
            }
            else if (font.Name.ToLower().IndexOf("times") != -1)
            {
                pdfFont = _SelectEnglishFont(PdfEnglishFont.TimesRoman, PdfEnglishFont.TimesRomanBold, PdfEnglishFont.TimesRomanItalic, PdfEnglishFont.TimesRomanBoldItalic, font.Bold, font.Italic);
            }
            else if (font.Name.ToLower().IndexOf("courier ") != -1)
            {
                pdfFont = _SelectEnglishFont(PdfEnglishFont.Courier, PdfEnglishFont.CourierBold, PdfEnglishFont.CourierItalic, PdfEnglishFont.CourierBoldItalic, font.Bold, font.Italic);
            }

            return pdfFont;
        }

        private float _StringWidth(string str, PdfFont font)
        {
            // Widths are in thousandths of the font size: 500 units at size 12 give 6.
            return (font.StringWidth(str)*font.Size)/1000.0f;
        }

        /// <summary>
        /// Writes only the object header, dictionary and empty stream markers, not the page
        /// content.
        /// </summary>
        public override string ToString()
        {
            PdfOutputStream ps = new PdfOutputStream();
            ps.WriteLine("{0} {1} obj", ObjectNumber, GenerationNumber);
            ps.WriteLine(dict_.ToString());
            ps.WriteLine("stream");
            ps.WriteLine("endstream");
            ps.WriteLine("endobj");
            return ps.ToString();
        }

        public override void Write(PdfOutputStream ps)
        {
            // An open text block is closed first so its ET Q is included; then stream_ is replaced
            // by its compressed form, and Filter and Length are recorded before the dictionary is
            // written.
            _EndText();
            dict_.Put(FILTER, FLATEDECODE);
            stream_ = ZipUtil.Compress(stream_);
            dict_.Put(LENGTH, stream_.Length);

            StartObject(ps);

            dict_.Write(ps);
            ps.WriteLine("stream");
            // Rewinds the compressed stream before copying its bytes between stream and endstream.
            stream_.Position = 0;
            byte[] b = new byte[stream_.Length];
            stream_.Read(b, 0, b.Length);
            ps.Write(b, 0, b.Length);
            ps.WriteLine("endstream");

            EndObject(ps);

            b = null;
        }

        /// <summary>
        /// Float 型からプリント(p)用の文字列を返します。
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static string FormatPrint(float f)
        {
            // This uses the invariant culture, so the decimal separator is always a point.
            return f.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Encodes only so that an unrepresentable character raises ArgumentException; CR and LF
        /// are dropped first because they never reach WriteTextRun.
        /// </summary>
        private static void ValidateTextEncoding(string value, PdfFont pdfFont)
        {
            EncodeText(value.Replace("\r", "").Replace("\n", ""), pdfFont);
        }

        /// <summary>
        /// Returns the text as lowercase hex bytes for a &lt;...&gt; Tj string: embedded fonts
        /// encode it themselves, WinAnsi fonts use code page 1252 and all others code page 932,
        /// both with exception fallbacks. For example "A" becomes "41".
        /// </summary>
        private static string EncodeText(string value, PdfFont pdfFont)
        {
            if (pdfFont is EmbeddedFont)
            {
                return ((EmbeddedFont)pdfFont).EncodeInputText(value);
            }
            // Ordinary text fonts are single-byte.  Unlike CP932, WinAnsi uses
            // some C1 bytes, so do not let it accept U+0081/U+00A6 and emit 81/a6.
            if (pdfFont.EncodingName != null &&
                pdfFont.EncodingName.ToString() == "/WinAnsiEncoding")
            {
                byte[] winAnsi;
                try
                {
                    winAnsi = Encoding.GetEncoding(
                        1252,
                        EncoderFallback.ExceptionFallback,
                        DecoderFallback.ExceptionFallback).GetBytes(value);
                }
                catch (EncoderFallbackException ex)
                {
                    throw new ArgumentException(
                        "PDF font " + pdfFont.BaseFont +
                        " uses WinAnsi and cannot represent this text. " +
                        "Specify a covering PDF font (for example Heisei Kaku Gothic W5 or IPAexGothic for Japanese).",
                        ex);
                }
                StringBuilder singleByte = new StringBuilder();
                foreach (byte b in winAnsi) singleByte.Append(b.ToString("x2"));
                return singleByte.ToString();
            }

            byte[] sjisData;
            try
            {
                // Strict encoding, not GetBytes(value): text the font cannot
                // represent must fail instead of drawing the wrong glyph.
                sjisData = Encoding.GetEncoding(
                    932,
                    EncoderFallback.ExceptionFallback,
                    DecoderFallback.ExceptionFallback).GetBytes(value);
            }
            catch (EncoderFallbackException ex)
            {
                throw new ArgumentException(
                    "PDF font " + pdfFont.BaseFont +
                    " uses CP932 and cannot represent this text. " +
                    "Specify a covering embedded PDF font.",
                    ex);
            }

            StringBuilder hex = new StringBuilder();
            foreach (byte b in sjisData)
            {
                hex.Append(b.ToString("x2"));
            }

            return hex.ToString();
        }

        /// <summary>
        /// Gives the same CP932 hex form as EncodeText but with the encoding's default fallback, so
        /// characters outside CP932 are replaced instead of raising an exception.
        /// </summary>
        public static string ToHexString(string value)
        {
            StringBuilder hex = new StringBuilder();

            byte[] sjisData = Encoding.GetEncoding(932).GetBytes(value);
            foreach (byte b in sjisData)
            {
                hex.Append(b.ToString("x2"));
            }

            return hex.ToString();
        }
    }
}
