/*
 * Builds the content stream of one PDF page from System.Drawing-style calls. Text, lines,
 * rectangles, ellipses, arcs, GraphicsPath figures, hatch fills and images become table-driven
 * operator text appended to stream_, while fonts, images, opacity states and patterns are
 * registered in resources_ and on the owning document. The constructor flips the page to a
 * top-left origin, and the text and image code flip back to upward y locally. Text is written
 * inside a block opened by Write(PdfFont), and every non-text operator first calls
 * ChangeOperatorState, so isTextState_ must stay in step with what the stream holds. Colors are
 * cached as ready-made operator strings and written only when Stroke or Fill runs, and WriteTo
 * compresses stream_ in place, so it must come after all drawing.
 */
using System;
using App.Pdf.Core;
using App.Pdf.Strings;

namespace App.Pdf {
    /// <summary>
    /// Pdfページオブジェクトクラス
    /// </summary>
    internal class PdfGraphics2D : PdfObject {
        /// <summary>
        /// Construct.
        /// </summary>
        internal PdfGraphics2D() {
        }

        /// <summary>
        /// Construct.
        /// </summary>
        /// <param name = "document">PDF文書オブジェクト</param>
        /// <param name = "mediabox">Mediabox</param>
        internal PdfGraphics2D(PdfDocument document, PdfRectangle mediabox) {
            // Both are kept for the page's life: document_ receives fonts, images and cached
            // embedded fonts, and mediabox_ supplies the Bottom and PhysicalBottom values used by
            // every coordinate flip below.
            this.document_ = document;
            this.mediabox_ = mediabox;

            // Content stream that every drawing method appends to; WriteTo later replaces it with
            // a compressed copy.
            stream_ = new PdfStream();

            // 下から上への座標系を左上から右下へに変更
            SetTransformMatrix(1f, 0f, 0f, -1f, 0f, mediabox_.PhysicalBottom);
            // An identity matrix written as its own operator; it leaves the flipped mapping from
            // the previous line unchanged.
            SetTransformMatrix(1f, 0f, 0f, 1f, 0f, 0);
        }

        /// <summary>
        /// グラフィックステートを保存する。
        /// </summary>
        public void ReferenceString() {
            // Pairs with RestoreState, and both close any open text block first through the
            // private helpers, so a caller can bracket a clip from AppendRectangle or a transform
            // from Scale, Rotate or Translate between them.
            SaveGraphicsState();
        }

        /// <summary>
        /// グラフィックステートを復元する。
        /// </summary>
        public void RestoreState() {
            RestoreGraphicsState();
        }

        /// <summary>
        /// Resources属性値を返す。
        /// </summary>
        public PdfResources Resources {
            // Collects everything the content stream refers to by name: fonts from Write(PdfFont),
            // image XObjects, the opacity states from SetExtGState and hatch patterns.
            get { return resources_; }
        }

        /// <summary>
        /// PDFフォント名をセットする。
        /// </summary>
        public string PdfFontName {
            set {
                // When non-empty, this name drives font choice in GetPdfFont(Font) and also turns
                // off the encoding fallback in GetPdfFont(Font, string), so text the named font
                // cannot encode makes the drawing call throw.
                this.pdfFontName_ = value;
            }
        }

        /// <summary>
        /// 代替フォントを選ぶときに元フォント名の代わりに使うフォント名。
        /// </summary>
        public string PdfDefaultFontName { private get; set; }

        /// <summary>
        /// 元フォントの太字・斜体・下線・取り消し線を PDF 上で再現するかどうか。
        /// </summary>
        public bool HonorSourceFontStyle { private get; set; }

        /// <summary>
        /// Page stream dictionary; WriteTo fills in the filter and the compressed length before
        /// writing it.
        /// </summary>
        private PdfDictionary dict_ = new PdfDictionary();

        /// <summary>
        /// Set only by the main constructor; the parameterless constructor leaves it null.
        /// </summary>
        private PdfStream stream_;

        /// <summary>
        /// テキスト出力状態かどうか
        /// </summary>
        private bool isTextState_;

        /// <summary>
        /// Resources
        /// </summary>
        private PdfResources resources_ = new PdfResources();

        /// <summary>
        /// 文書オブジェクト
        /// </summary>
        private PdfDocument document_;

        /// <summary>
        /// Mediabox情報
        /// </summary>
        private PdfRectangle mediabox_;

        /// <summary>
        /// PDFフォント名
        /// </summary>
        private string pdfFontName_;

        /// <summary>
        /// 前景色
        /// </summary>
        private float[] foregroundColor_ = new float[4];

        /// <summary>
        /// 背景色
        /// </summary>
        private float[] backgroundColor_ = new float[4];

        /// <summary>
        /// 前景色操作演算子
        /// </summary>
        private string foregroundProcedure_ = StringTable.GetString003();

        /// <summary>
        /// 背景色操作演算子
        /// </summary>
        private string backgroundProcedure_ = StringTable.GetString003();

        /// <summary>
        /// 和文フォント
        /// </summary>
        private CjkFonts japaneseFont_ = new CjkFonts();

        /// <summary>
        /// 欧文フォント
        /// </summary>
        private StandardFonts2 englishFont_ = new StandardFonts2();

        /// <summary>
        /// Dictionary keys and value used by WriteTo; they are static, so one instance serves every
        /// page.
        /// </summary>
        private static PdfName LENGTH = new PdfName(StringTable.GetString305());

        private static PdfName FILTER = new PdfName(StringTable.GetString306());

        private static PdfName FLATEDECODE = new PdfName(StringTable.GetString307());

        /// <summary>
        /// 1行分のテキストを出力する。
        /// HonorSourceFontStyle が true のときは元フォントの太字・斜体・下線・取り消し線を再現する。
        /// </summary>
        private void WriteTextWithHonoredStyle(string s2, System.Drawing.Font font, PdfFont pdfFont, float x, float y) {
            // A null BaseFont is replaced by a table string so the IndexOf tests below never
            // receive null.
            string fontName = pdfFont.BaseFont == null ? StringTable.GetString003() : pdfFont.BaseFont.ToString();
            // Bold and italic are synthesized only when HonorSourceFontStyle is set, the source
            // font asks for the style, and the PDF font name lacks the table marker for it; a PDF
            // font whose name already contains the marker gets no synthesized style.
            bool isBoldFace = HonorSourceFontStyle && font.Bold && fontName.IndexOf(StringTable.GetString237(), System.StringComparison.OrdinalIgnoreCase) < 0;
            bool isItalicFace = HonorSourceFontStyle && font.Italic && fontName.IndexOf(StringTable.GetString238(), System.StringComparison.OrdinalIgnoreCase) < 0 && fontName.IndexOf(StringTable.GetString239(), System.StringComparison.OrdinalIgnoreCase) < 0;

            if (HonorSourceFontStyle) {
                // The current fill color is also written as the stroke color, so any stroking in
                // this text block uses the same color as the glyph fill.
                stream_.WriteLineFormatted(StringTable.GetString240(), new object[] { backgroundColor_[0], backgroundColor_[1], backgroundColor_[2] });
                // Stroke width scales with size at 0.03 per point with a 0.1 floor: 10 pt gives
                // 0.3, and anything under about 3.3 pt is held at 0.1.
                stream_.WriteLineFormatted(StringTable.GetString241(), FormatNumber(Math.Max(0.1f, font.SizeInPoints * 0.03f)));
                // One of two table strings is chosen by isBoldFace; the italic choice on the next
                // line picks the leading token of the positioning line, which also carries x and
                // y.
                stream_.WriteLine(isBoldFace ? StringTable.GetString104() : StringTable.GetString103());
                stream_.WriteLineFormatted(StringTable.GetString242(), new object[] { isItalicFace ? StringTable.GetString107() : StringTable.GetString106(), FormatNumber(x), FormatNumber(y) });
            } else {
                // Without style honoring, a fixed table line comes before a plain two-number
                // positioning line.
                stream_.WriteLine(StringTable.GetString243());
                stream_.WriteLineFormatted(StringTable.GetString244(), new object[] { FormatNumber(x), FormatNumber(y) });
            }

            // The escaped text sits between two table strings; EscapeText throws ArgumentException
            // for text the font cannot encode, which the public callers already check through
            // ValidateLegacyText on the whole string.
            stream_.WriteText(StringTable.GetString080());
            stream_.WriteText(EscapeText(s2, pdfFont));
            stream_.WriteLine(StringTable.GetString081());

            // 下線 / 取り消し線を線の描画で再現する
            if (HonorSourceFontStyle && s2.Length > 0) {
                // Decorations need the width of the drawn text, so empty lines skip this block;
                // the width comes from the PDF font metrics, not from GDI+.
                if (font.Underline || font.Strikeout) {
                    float tw = ComputeStringWidth(s2, pdfFont);
                    float fs = font.SizeInPoints;
                    stream_.WriteLine(StringTable.GetString082());
                    // Decoration thickness is size / 16 with a 0.2 floor: 12 pt gives 0.75, and 2
                    // pt is held at 0.2.
                    stream_.WriteLineFormatted(StringTable.GetString245(), FormatNumber(Math.Max(0.2f, fs / 16f)));
                    if (font.Underline) {
                        // In this text space y grows upward, so the underline sits 0.12 × size
                        // below the baseline point: at y = 700 and 12 pt it is drawn at 698.56,
                        // from x to x + tw.
                        stream_.WriteLineFormatted(StringTable.GetString246(), new object[] { FormatNumber(x), FormatNumber(y - fs * 0.12f), FormatNumber(x + tw) });
                    }
                    if (font.Strikeout) {
                        // Strikeout sits 0.3 × size above the baseline, which is 3.6 units for 12
                        // pt, over the same horizontal span.
                        stream_.WriteLineFormatted(StringTable.GetString246(), new object[] { FormatNumber(x), FormatNumber(y + fs * 0.3f), FormatNumber(x + tw) });
                    }
                    // Both decoration segments share the single setup written before the width and
                    // this one finishing string.
                    stream_.WriteLine(StringTable.GetString247());
                }
            }
        }

        /// <summary>
        /// 改行で区切られたテキストを描画する。
        /// フォント色のみ設定可能
        /// </summary>
        /// <param name = "s">描画する文字列</param>
        /// <param name = "font">描画する文字列のフォント</param>
        /// <param name = "brush">テキストの描画色</param>
        /// <param name = "x">描画先の X 座標</param>
        /// <param name = "y">描画先の Y 座標</param>
        public void DrawTextLines(string s, System.Drawing.Font font, System.Drawing.Brush brush, float x, float y) {
            // Font choice may fall back to an embedded font that can encode s, and validation then
            // throws ArgumentException before anything is written, so a failing call leaves the
            // stream untouched.
            PdfFont pdfFont = GetPdfFont(font, s);
            ValidateLegacyText(s, pdfFont);

            // Only a SolidBrush changes the fill color; any other brush keeps whatever fill color
            // was set last.
            Write(brush);
            // Opens the text block if none is open and selects the font at its integer size.
            Write(pdfFont);
            s = s.Replace(StringTable.GetString004(), StringTable.GetString003());

            string[] ss = null;
            // A string without '\n' skips Split and becomes a one-element array; either way each
            // element is one output line.
            if (s.IndexOf('\n') == -1) {
                ss = new string[1];
                ss[0] = s;
            } else {
                s = s.Replace(StringTable.GetString004(), StringTable.GetString003());
                ss = s.Split('\n'); // \nで分割する
            }

            // 改行文字で分割した行数分、Pdf文字列描画命令を繰り返す
            foreach (string s2 in ss) {
                // Each line is offset by 1 + (int)(size / 10), which is 2 for 12 pt, giving x + 2
                // and a baseline at Bottom − y − 12 + 2. The Bottom − y form converts the caller's
                // top-down y into the upward text space set up by Write(PdfFont).
                WriteTextWithHonoredStyle(s2, font, pdfFont, x + 1 + (int) (font.Size / 10), mediabox_.Bottom - y - font.Size + 1 + (int)(font.Size / 10));
                // Lines advance by exactly font.Size with no extra leading: three 10 pt lines
                // start at y, y + 10 and y + 20.
                y += font.Size;
            }

            // Closes the text block, so the next operator or text call starts outside text mode.
            ChangeOperatorState();
        }

        /// <summary>
        /// テキストを描画する。
        /// フォント色のみ設定可能
        /// </summary>
        /// <param name = "s">描画する文字列</param>
        /// <param name = "font">描画する文字列のフォント</param>
        /// <param name = "brush">テキストの描画色</param>
        /// <param name = "x">描画先の X 座標</param>
        /// <param name = "y">描画先の Y 座標</param>
        public void DrawTextAt(string s, System.Drawing.Font font, System.Drawing.Brush brush, float x, float y) {
            // Same validate-before-output order as DrawTextLines, with the color taken from the
            // brush.
            PdfFont pdfFont = GetPdfFont(font, s);
            ValidateLegacyText(s, pdfFont);

            Write(brush);
            // DrawString writes a single line; break characters are stripped there rather than
            // split into lines.
            DrawString(s, font, pdfFont, x, y);
        }

        /// <summary>
        /// テキストを描画する。
        /// フォント色のみ設定可能
        /// </summary>
        /// <param name = "s">描画する文字列</param>
        /// <param name = "font">描画する文字列のフォント</param>
        /// <param name = "color">テキストの描画色</param>
        /// <param name = "x">描画先の X 座標</param>
        /// <param name = "y">描画先の Y 座標</param>
        public void DrawColoredTextLines(string s, System.Drawing.Font font, System.Drawing.Color color, float x, float y) {
            PdfFont pdfFont = GetPdfFont(font, s);
            ValidateLegacyText(s, pdfFont);

            // Sets the fill color straight from the Color's RGB channels; alpha plays no part.
            Write(color);
            DrawString(s, font, pdfFont, x, y);
        }

        /// <summary>
        /// テキストを描画する。
        /// フォント色のみ設定可能
        /// </summary>
        /// <param name = "s">描画する文字列</param>
        /// <param name = "font">描画する文字列のフォント</param>
        /// <param name = "pdfFont">PdfのFont</param>
        /// <param name = "x">描画先の X 座標</param>
        /// <param name = "y">描画先の Y 座標</param>
        private void DrawString(string s, System.Drawing.Font font, PdfFont pdfFont, float x, float y) {
            // Writing the font first opens a text block when none is open.
            Write(pdfFont);

            // .NET の描画位置との差を考慮して Pdf の描画位置を調整する
            float cellHeight = font.Size * font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetEmHeight(font.Style);
            // Both table strings are stripped, so the whole value is written as one line.
            string s2 = s.Replace(StringTable.GetString004(), StringTable.GetString003()).Replace(StringTable.GetString005(), StringTable.GetString003());

            // x is nudged right by size / 6, which is 2 units for 12 pt.
            WriteTextWithHonoredStyle(s2, font, pdfFont, x + font.Size / 6, mediabox_.Bottom - y - cellHeight);
            ChangeOperatorState();
        }

        /// <summary>
        /// 改行で区切られたテキストを描画する。
        /// フォント色のみ設定可能
        /// </summary>
        /// <param name = "s">描画する文字列</param>
        /// <param name = "font">描画する文字列のフォント</param>
        /// <param name = "color">テキストの描画色</param>
        /// <param name = "x">描画先の X 座標</param>
        /// <param name = "y">描画先の Y 座標</param>
        public void DrawColoredTextBlock(string s, System.Drawing.Font font, System.Drawing.Color color, float x, float y) {
            // Same flow as DrawTextLines, with a Color in place of a brush.
            PdfFont pdfFont = GetPdfFont(font, s);
            ValidateLegacyText(s, pdfFont);

            Write(color);
            Write(pdfFont);
            s = s.Replace(StringTable.GetString004(), StringTable.GetString003());

            string[] ss = null;
            if (s.IndexOf('\n') == -1) {
                ss = new string[1];
                ss[0] = s;
            } else {
                s = s.Replace(StringTable.GetString004(), StringTable.GetString003());
                ss = s.Split('\n'); // \nで分割する
            }

            // 改行文字で分割した行数分、Pdf文字列描画命令を繰り返す
            foreach (string s2 in ss) {
                // Same per-line nudge and font.Size line advance as DrawTextLines.
                WriteTextWithHonoredStyle(s2, font, pdfFont, x + 1 + (int)(font.Size / 10), mediabox_.Bottom - y - font.Size + 1 + (int)(font.Size / 10));
                y += font.Size;
            }

            ChangeOperatorState();
        }

        /// <summary>
        /// 矩形内にテキストを描画する。
        /// </summary>
        /// <param name = "s">描画する文字列</param>
        /// <param name = "font">描画する文字列のフォント</param>
        /// <param name = "brush">テキストの描画色</param>
        /// <param name = "rect">描画先の矩形</param>
        /// <param name = "stringFormat">文字の配置設定情報</param>
        /// <param name = "sample">サンプル用に文字を置き換えるかどうか</param>
        /// <param name = "alignClip">矩形でクリップするかどうか</param>
        public void DrawTextInRectangle(string s, System.Drawing.Font font, System.Drawing.Brush brush, System.Drawing.RectangleF rect, System.Drawing.StringFormat stringFormat, bool sample, bool alignClip) {
            // Validation runs on the original s, before any sample substitution.
            PdfFont pdfFont = GetPdfFont(font, s);
            ValidateLegacyText(s, pdfFont);
            string sample2 = StringTable.GetString003();
            if (sample) {
                double x = 0;
                double y = 0;
                double h = rect.Size.Height;
                double w = rect.Size.Width;
                double size = pdfFont.Size;

                // In sample mode the rectangle becomes a character grid for TextLayout.SplitPage,
                // with columns = floor(w / size × 2) and rows = floor(h / (size + 1)) − 1. For w =
                // 100, h = 60 and size 10 that is 20 columns and 4 rows.
                x = Math.Floor(w / size * 2);
                y = Math.Floor(h / (size + 1)) - 1;
                sample2 = s;
                // SplitPage rewrites sample2 in place through ref.
                TextLayout.SplitPage(ref sample2, Convert.ToInt32(x), Convert.ToInt32(y), false);
            } else
                sample2 = s;// そのまま

            string ss2 = sample2.Replace(StringTable.GetString004(), StringTable.GetString003());

            string[] ss = null;
            if (ss2.IndexOf('\n') == -1) {
                ss = new string[1];
                ss[0] = ss2;
            } else {
                ss2 = ss2.Replace(StringTable.GetString004(), StringTable.GetString003());
                ss = ss2.Split('\n'); // \nで分割する
            }

            // Clipping needs a positive height; with alignClip false or a zero-height rectangle,
            // contentHeight stays −1 and the fixed line-height alignment below is used.
            bool canClip = alignClip && rect.Height > 0;
            float contentHeight = -1f;
            if (canClip) {
                // FitLinesInRectangle measures with GDI+ in points and reports how many lines fit
                // and, where it can, the real content height.
                int maxFitLines = FitLinesInRectangle(ss2, font, rect.Height, out contentHeight);
                // When nothing fits, the method returns before any state is saved, so the finally
                // block has nothing to restore.
                if (maxFitLines == 0 && ss2.Length > 0)
                    return;
                // Lines that do not fit are dropped from the end, and the array is trimmed only
                // when a content height was measured.
                if (maxFitLines < ss.Length && contentHeight >= 0f)
                    Array.Resize(ref ss, maxFitLines);
                // The clip spans the full page width from x = 0, so it limits text only
                // vertically, to the band from rect.Y to rect.Y + rect.Height; the table string
                // after the rectangle is the one AppendRectangle uses, and RestoreGraphicsState in
                // finally removes it.
                SaveGraphicsState();
                Rectangle(0f, rect.Y, mediabox_.PhysicalWidth, rect.Height);
                stream_.WriteLine(StringTable.GetString248());
            }
            try {

            // Fill color and font are set after the clip, inside the saved state.
            Write(brush);
            Write(pdfFont);
            float x = rect.X;
            float y = rect.Y;


            // fitLines counts the gaps between lines and feeds the center and bottom alignment
            // below.
            int fitLines = ss.Length - 1;
            foreach (string s2 in ss) {
                // Width is measured with the PDF font metrics through MeasureText.
                System.Drawing.SizeF sizeF = MeasureText(s2, font);

                // 横方向
                float relativeHoriz = 0;

                // 横中央の場合
                if (stringFormat.Alignment == System.Drawing.StringAlignment.Center)
                    relativeHoriz = (rect.Width - sizeF.Width) / 2;
                // 横右寄りの場合
                else if (stringFormat.Alignment == System.Drawing.StringAlignment.Far) {
                    // Right alignment also subtracts the width of one table string in the same
                    // font, leaving that much margin at the right edge.
                    relativeHoriz = rect.Width - sizeF.Width - MeasureText(StringTable.GetString249(), font).Width;
                }
                // The vertical offset covers the whole block and is the same for every line. With
                // height 50, 10 pt and three lines (fitLines 2, line height 12), center gives 25 −
                // 12 − 6 = 7 and far gives 50 − 24 − 12 = 14.
                float relativeVert = 0;
                // Fixed line height used only for alignment: 10 pt gives 10 + 1 + 1 = 12.
                float lineHeight = font.Size + 1 + (int)(font.Size / 10);

                // 縦中央の場合
                if (stringFormat.LineAlignment == System.Drawing.StringAlignment.Center)
                    relativeVert = rect.Height / 2 - lineHeight / 2 * fitLines - lineHeight / 2;

                // 縦下寄りの場合
                else if (stringFormat.LineAlignment == System.Drawing.StringAlignment.Far)
                    relativeVert = rect.Height - lineHeight * fitLines - lineHeight;

                // A measured content height replaces the fixed-height math: center uses (height −
                // contentHeight) / 2, far uses height − contentHeight, and near uses 0.
                if (contentHeight >= 0f) {
                    relativeVert = stringFormat.LineAlignment == System.Drawing.StringAlignment.Center ? (rect.Height - contentHeight) / 2
                        : stringFormat.LineAlignment == System.Drawing.StringAlignment.Far ? rect.Height - contentHeight : 0f;
                }

                // Same 1 + (int)(size / 10) nudge as DrawTextLines, applied after the alignment
                // offsets.
                WriteTextWithHonoredStyle(s2, font, pdfFont, x + relativeHoriz + 1 + (int)(font.Size / 10), mediabox_.Bottom - y - relativeVert - font.Size + 1 + (int)(font.Size / 10));
                // Lines advance by the font's GDI+ line spacing at 72 dpi, in points, which can
                // differ from the lineHeight used for alignment.
                y += font.GetHeight(72.0f)*1f;
            }

            // Closes the text block before the finally block restores the clip state.
            ChangeOperatorState();

            }
            finally {
                // Restores only when a save was made, so saves and restores stay paired.
                if (canClip)
                    RestoreGraphicsState();
            }
        }

        private static int FitLinesInRectangle(string text, System.Drawing.Font font, float height, out float contentHeight) {
            // Empty text counts as one line with no measured height, so the caller does not take
            // its nothing-fits return.
            contentHeight = -1f;
            if (text.Length == 0)
                return 1;

            // A 1 × 1 bitmap supplies a Graphics used only for measuring; PageUnit Point makes
            // sizes comparable with font points and rectangle heights. NoWrap keeps one line per
            // break, and character trimming lets a partial fit be counted.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(1, 1))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            using (System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat()) {
                graphics.PageUnit = System.Drawing.GraphicsUnit.Point;
                stringFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
                stringFormat.Trimming = System.Drawing.StringTrimming.Character;
                // Unconstrained size of the whole text; its width is reused below as the layout
                // width, so no line wraps.
                System.Drawing.SizeF fullSize = graphics.MeasureString(text, font, System.Drawing.PointF.Empty, stringFormat);

                int linesFilled;
                int charactersFitted;
                // Total line count, taken from a layout of the full width with a height of 0.
                graphics.MeasureString(text, font, new System.Drawing.SizeF(fullSize.Width, 0), stringFormat, out charactersFitted, out linesFilled);

                int charactersFittedInHeight;
                int linesFilledInHeight;
                // Lines and characters that fit within the given height.
                graphics.MeasureString(text, font, new System.Drawing.SizeF(fullSize.Width, height), stringFormat, out charactersFittedInHeight, out linesFilledInHeight);
                // When every character fits, the return value is the number of '\n' segments.
                // contentHeight is set only when the measured height exceeds the box, so alignment
                // uses the real height; otherwise it stays −1.
                if (charactersFittedInHeight >= text.Length) {
                    if (fullSize.Height > height)
                        contentHeight = fullSize.Height;
                    return text.Split('\n').Length;
                }

                // On a partial fit the height of the lines that did not fit is subtracted: a full
                // height of 60, 5 lines, 3 that fit and a line height of 12 give 60 − 2 × 12 = 36
                // and a return of 3.
                contentHeight = fullSize.Height - (linesFilled - linesFilledInHeight) * font.GetHeight(graphics);
                return linesFilledInHeight;
            }
        }

        /// <summary>
        /// ペンで直線を描画する。
        /// </summary>
        /// <param name = "pen">ペン</param>
        /// <param name = "x1">始点のX座標</param>
        /// <param name = "y1">始点のY座標</param>
        /// <param name = "x2">終点のX座標</param>
        /// <param name = "y2">終点のY座標</param>
        public void StrokeLine(System.Drawing.Pen pen, float x1, float y1, float x2, float y2) {
            // Write(pen) only prepares width, dash and the stroke color string; the color itself
            // is written by Stroke.
            Write(pen);
            Move(x1, y1);
            Line(x2, y2);
            Stroke();
        }

        /// <summary>
        /// ペンで矩形を描画する。
        /// </summary>
        /// <param name = "pen">矩形ペン</param>
        /// <param name = "x">矩形の始点X座標</param>
        /// <param name = "y">矩形の始点Y座標</param>
        /// <param name = "w">矩形の幅</param>
        /// <param name = "h">矩形の高さ</param>
        public void StrokeRectangle(System.Drawing.Pen pen, float x, float y, float w, float h) {
            Write(pen);
            Rectangle(x, y, w, h);
            Stroke();
        }

        /// <summary>
        /// ペンで矩形を描画する。
        /// </summary>
        /// <param name = "pen">矩形ペン</param>
        /// <param name = "rect">矩形</param>
        public void StrokeRectangle(System.Drawing.Pen pen, System.Drawing.Rectangle rect) {
            // Integer rectangle fields convert to float for the main overload.
            StrokeRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// ブラシで矩形を塗りつぶす。
        /// </summary>
        /// <param name = "brush">ブラシ</param>
        /// <param name = "x">矩形の始点X座標</param>
        /// <param name = "y">矩形の始点Y座標</param>
        /// <param name = "w">矩形の幅</param>
        /// <param name = "h">矩形の高さ</param>
        public void FillRectangle(System.Drawing.Brush brush, float x, float y, float w, float h) {
            // Fill writes the cached fill color operator and then the fill string, so a non-solid
            // brush fills with the last solid color set.
            Write(brush);
            Rectangle(x, y, w, h);
            Fill();
        }

        /// <summary>
        /// 色で矩形を塗りつぶす。
        /// </summary>
        /// <param name = "color">塗りつぶし色</param>
        /// <param name = "x">矩形の始点X座標</param>
        /// <param name = "y">矩形の始点Y座標</param>
        /// <param name = "w">矩形の幅</param>
        /// <param name = "h">矩形の高さ</param>
        public void FillRectangle(System.Drawing.Color color, float x, float y, float w, float h) {
            Write(color);
            Rectangle(x, y, w, h);
            Fill();
        }

        /// <summary>
        /// グラフィックステートを保存してペンで楕円を描画する。
        /// </summary>
        /// <param name = "pen">ペン</param>
        /// <param name = "x">外接矩形の始点X座標</param>
        /// <param name = "y">外接矩形の始点Y座標</param>
        /// <param name = "w">外接矩形の幅</param>
        /// <param name = "h">外接矩形の高さ</param>
        public void StrokeRectangleSaved(System.Drawing.Pen pen, float x, float y, float w, float h) {
            // The save comes first because Ellipse translates to the center and leaves the
            // translation in place; the restore after Stroke removes both that translation and the
            // pen settings.
            SaveGraphicsState();
            Write(pen);
            Ellipse(x, y, w, h);
            Stroke();
            RestoreGraphicsState();
        }

        /// <summary>
        /// グラフィックステートを保存してブラシで楕円を塗りつぶす。
        /// </summary>
        /// <param name = "brush">ブラシ</param>
        /// <param name = "x">外接矩形の始点X座標</param>
        /// <param name = "y">外接矩形の始点Y座標</param>
        /// <param name = "w">外接矩形の幅</param>
        /// <param name = "h">外接矩形の高さ</param>
        public void FillRectangleSaved(System.Drawing.Brush brush, float x, float y, float w, float h) {
            // Same save, ellipse and restore order as StrokeRectangleSaved, filling instead of
            // stroking.
            SaveGraphicsState();
            Write(brush);
            Ellipse(x, y, w, h);
            Fill();
            RestoreGraphicsState();
        }

        /// <summary>
        /// ペンで多角形を描画する。
        /// </summary>
        /// <param name = "pen">多角形ペン</param>
        /// <param name = "points">多角形の頂点座標</param>
        public void StrokePolyline(System.Drawing.Pen pen, System.Drawing.PointF[] points) {
            // No save here, so the pen's width and dash stay in effect for later operators;
            // Polygon always closes the figure.
            Write(pen);
            Polygon(points);
            Stroke();
        }

        /// <summary>
        /// ブラシで多角形を塗りつぶす。
        /// </summary>
        /// <param name = "brush">多角形ブラシ</param>
        /// <param name = "points">多角形の頂点座標</param>
        public void FillPolygon(System.Drawing.Brush brush, System.Drawing.PointF[] points) {
            // Polygon reads points[0], so the array needs at least one point.
            Write(brush);
            Polygon(points);
            Fill();
        }

        /// <summary>
        /// グラフィックステートを保存してペンでパスを描画する。
        /// </summary>
        /// <param name = "pen">描画に使用するペン。</param>
        /// <param name = "p">描画対象の GraphicsPath。</param>
        public void StrokePathSaved(System.Drawing.Pen pen, System.Drawing.Drawing2D.GraphicsPath p) {
            // Path writes each subpath starting with a move, and ClosePath is written once after
            // all of them.
            SaveGraphicsState();
            Write(pen);
            Path(p);
            ClosePath();
            Stroke();
            RestoreGraphicsState();
        }

        /// <summary>
        /// ペンでパスを描画する。
        /// </summary>
        /// <param name = "pen">描画に使用するペン。</param>
        /// <param name = "p">描画対象の GraphicsPath。</param>
        public void StrokePath(System.Drawing.Pen pen, System.Drawing.Drawing2D.GraphicsPath p) {
            DrawPathCore(pen, p, false);
        }

        /// <summary>
        /// ペンで閉じたパスを描画する。
        /// </summary>
        /// <param name = "pen">描画に使用するペン。</param>
        /// <param name = "p">描画対象の GraphicsPath。</param>
        public void StrokeClosedPath(System.Drawing.Pen pen, System.Drawing.Drawing2D.GraphicsPath p) {
            // Same as StrokePath with closed set, which adds a ClosePath after the last point.
            DrawPathCore(pen, p, true);
        }

        private void DrawPathCore(System.Drawing.Pen pen, System.Drawing.Drawing2D.GraphicsPath p, bool closed) {
            // Zero-width or fully transparent pens and empty paths produce no output, not even a
            // save/restore pair.
            if (pen.Width <= 0f || pen.Color.A == 0) {
                return;
            }
            if (p.PointCount == 0) {
                return;
            }
            // PathPoints and PathTypes are handed on as parallel arrays of equal length.
            StrokePathPoints(pen, p.PathPoints, p.PathTypes, closed);
        }

        internal void StrokePathPoints(System.Drawing.Pen pen, System.Drawing.PointF[] points, byte[] types, bool closed) {
            // Don't draw if pen width is 0 or pen color is transparent black or points are empty
            if (pen.Width <= 0
                    || pen.Color.A == 0
                    || points.Length == 0) {
                return;
            }

            // If points and types arrays don't match, throw
            if (points.Length != types.Length) {
                throw new System.ArgumentException(StringTable.GetString250());
            }

            // The save keeps the width, dash and color set below from leaking into later drawing,
            // and the finally block restores even when a bad point type throws.
            SaveGraphicsState();

            try {
                // Uses the pen's real width and dash pattern rather than the 0.6-scaled width from
                // Write(pen).
                WriteWithDashPattern(pen);

                for (int i = 0; i < points.Length; i++) {
                    // 0x07 keeps the point type and drops the marker and close-subpath flags, so
                    // closing flags inside the path are ignored and only the closed argument
                    // closes the figure.
                    int type = types[i] & 0x07;
                    if (type == (int)System.Drawing.Drawing2D.PathPointType.Start) {
                        Move(points[i].X, points[i].Y);
                    } else if (type == (int)System.Drawing.Drawing2D.PathPointType.Line) {
                        Line(points[i].X, points[i].Y);
                    } else if (type == (int)System.Drawing.Drawing2D.PathPointType.Bezier) {
                        // A Bezier point starts a run of three, two control points and the end
                        // point, so at least two more points must follow; i += 2 then skips them.
                        if (i + 2 >= points.Length) {
                            throw new System.ArgumentException(StringTable.GetString251(), StringTable.GetString252());
                        }
                        Curve(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
                        i += 2;
                    } else {
                        throw new System.ArgumentException(StringTable.GetString253(), StringTable.GetString252());
                    }
                }
                if (closed) {
                    ClosePath();
                }

                Stroke();
            } finally {
                RestoreGraphicsState();
            }
        }

        /// <summary>
        /// ペンの線幅と破線パターンを設定する。
        /// </summary>
        /// <param name = "pen">ペン</param>
        private void WriteWithDashPattern(System.Drawing.Pen pen) {
            // Write(pen) sets the line style, a 0.6-scaled width, a preset dash and the stroke
            // color string; the lines below write the width again unscaled and, for non-solid
            // pens, a dash array from pen.DashPattern, so these later values are the ones in
            // force.
            Write(pen);
            WriteLineStyleDefaults();
            stream_.WriteLineFormatted(StringTable.GetString241(), FormatNumber(pen.Width));
            if (pen.DashStyle != System.Drawing.Drawing2D.DashStyle.Solid) {
                float[] pattern = pen.DashPattern;
                System.Text.StringBuilder dash = new System.Text.StringBuilder(StringTable.GetString024());
                for (int i = 0; i < pattern.Length; i++) {
                    if (i > 0) {
                        dash.Append(StringTable.GetString025());
                    }
                    // Each pattern entry is multiplied by the pen width: a width of 2 with {3, 1}
                    // gives 6 and 2, and the offset is scaled the same way.
                    dash.Append(FormatNumber(pattern[i] * pen.Width));
                }
                dash.Append(StringTable.GetString254()).Append(FormatNumber(pen.DashOffset * pen.Width)).Append(StringTable.GetString255());
                stream_.WriteLine(dash.ToString());
            }
        }

        /// <summary>
        /// グラフィックステートを保存してペンで折れ線を描画する。
        /// </summary>
        /// <param name = "pen">ペン</param>
        /// <param name = "points">頂点座標</param>
        public void StrokePolylineSaved(System.Drawing.Pen pen, System.Drawing.PointF[] points) {
            // Invisible pens and empty point lists return before any save, so no empty
            // save/restore pair is written.
            if (pen.Width <= 0f || pen.Color.A == 0 || points.Length == 0) {
                return;
            }
            SaveGraphicsState();
            try {
                WriteWithDashPattern(pen);
                // Polygon closes the figure, so the last point connects back to the first.
                Polygon(points);
                Stroke();
            } finally {
                RestoreGraphicsState();
            }
        }

        /// <summary>
        /// 描画できるペンの場合のみパスを描画する。
        /// </summary>
        /// <param name = "pen">ペン</param>
        /// <param name = "p">描画対象の GraphicsPath。</param>
        public void StrokePathGuarded(System.Drawing.Pen pen, System.Drawing.Drawing2D.GraphicsPath p) {
            // Same pen guard as DrawPathCore without its empty-path check, so p needs at least one
            // point because Path reads the first segment's first point.
            if (pen.Width <= 0f || pen.Color.A == 0) {
                return;
            }
            SaveGraphicsState();
            try {
                WriteWithDashPattern(pen);
                Path(p);
                ClosePath();
                Stroke();
            } finally {
                RestoreGraphicsState();
            }
        }

        /// <summary>
        /// 描画できるペンの場合のみ楕円を描画する。
        /// </summary>
        /// <param name = "pen">ペン</param>
        /// <param name = "x">外接矩形の始点X座標</param>
        /// <param name = "y">外接矩形の始点Y座標</param>
        /// <param name = "w">外接矩形の幅</param>
        /// <param name = "h">外接矩形の高さ</param>
        public void StrokeRectangleGuarded(System.Drawing.Pen pen, float x, float y, float w, float h) {
            // The save comes before Ellipse so its translation to the center is undone by the
            // restore; w must be nonzero, since Ellipse scales y by h / w.
            if (pen.Width <= 0f || pen.Color.A == 0) {
                return;
            }
            SaveGraphicsState();
            try {
                WriteWithDashPattern(pen);
                Ellipse(x, y, w, h);
                Stroke();
            } finally {
                RestoreGraphicsState();
            }
        }

        /// <summary>
        /// グラフィックステートを保存してブラシでパスを塗りつぶす。
        /// </summary>
        /// <param name = "brush">ブラシ</param>
        /// <param name = "p">塗りつぶす GraphicsPath。</param>
        public void FillPathSaved(System.Drawing.Brush brush, System.Drawing.Drawing2D.GraphicsPath p) {
            // No empty-path check here; Path needs at least one point.
            SaveGraphicsState();
            Write(brush);
            Path(p);
            ClosePath();
            Fill();
            RestoreGraphicsState();
        }

        /// <summary>
        /// 矩形をクリッピング領域に追加する。
        /// </summary>
        /// <param name = "rect">矩形</param>
        public void AppendRectangle(System.Drawing.RectangleF rect) {
            // No save is made, so the clip stays in force until a later restore; to limit it,
            // bracket the call with ReferenceString and RestoreState.
            Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
            stream_.WriteLine(StringTable.GetString248());
        }

        /// <summary>
        /// 不透明度のグラフィックステートを設定する。
        /// </summary>
        /// <param name = "opacity">不透明度</param>
        public void SetExtGState(byte opacity) {
            // The text block is closed first, the document is told to enable text transparency,
            // and resources_ returns the name of a state for this opacity byte (0 to 255), which
            // the table format writes into the stream.
            ChangeOperatorState();
            document_.EnableTextTransparency();
            stream_.WriteLineFormatted(StringTable.GetString256(), resources_.GetOpacityState(opacity));
        }

        /// <summary>
        /// ブラシでパスを塗りつぶす。
        /// </summary>
        /// <param name = "brush">ブラシ</param>
        /// <param name = "p">塗りつぶす GraphicsPath。</param>
        public void FillPath(System.Drawing.Brush brush, System.Drawing.Drawing2D.GraphicsPath p) {
            // An empty path writes nothing.
            if (p.PointCount == 0) {
                return;
            }
            System.Drawing.PointF[] points = p.PathPoints;
            byte[] types = p.PathTypes;
            // The save keeps the fill color from outlasting the call.
            SaveGraphicsState();
            try {
                Write(brush);
                for (int i = 0; i < points.Length; i++) {
                    // PathTypeMask strips the flags, and the CloseSubpath flag is read separately
                    // below, so each closed figure in the path is closed where it ends.
                    int type = types[i] & (int)System.Drawing.Drawing2D.PathPointType.PathTypeMask;
                    if (type == (int)System.Drawing.Drawing2D.PathPointType.Start) {
                        Move(points[i].X, points[i].Y);
                    } else if (type == (int)System.Drawing.Drawing2D.PathPointType.Line) {
                        Line(points[i].X, points[i].Y);
                    } else if (type == (int)System.Drawing.Drawing2D.PathPointType.Bezier) {
                        // Besides the bounds check, both following points must also be Bezier
                        // points, otherwise the method throws.
                        if (i + 2 >= points.Length
                                || (types[i + 1] & (int)System.Drawing.Drawing2D.PathPointType.PathTypeMask) != type
                                || (types[i + 2] & (int)System.Drawing.Drawing2D.PathPointType.PathTypeMask) != type) {
                            throw new System.ArgumentException(StringTable.GetString257(), StringTable.GetString252());
                        }
                        Curve(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
                        i += 2;
                    } else {
                        throw new System.ArgumentException(StringTable.GetString258(), StringTable.GetString252());
                    }
                    // After a Bezier run i points at its last point, so the close flag is read
                    // from the curve's end point.
                    if ((types[i] & (int)System.Drawing.Drawing2D.PathPointType.CloseSubpath) != 0) {
                        ClosePath();
                    }
                }
                // The fill color operator is written directly, then the fill rule: Alternate maps
                // to one table string, and any other mode to the plain fill string that the hatch
                // fills use.
                stream_.WriteLine(backgroundProcedure_);
                stream_.WriteLine(p.FillMode == System.Drawing.Drawing2D.FillMode.Alternate ? StringTable.GetString259() : StringTable.GetString029());
            } finally {
                RestoreGraphicsState();
            }
        }

        /// <summary>
        /// ペンの線幅を指定してパスを描画する。
        /// </summary>
        /// <param name = "pen">ペン</param>
        /// <param name = "p">描画対象の GraphicsPath。</param>
        public void StrokePathWithWidth(System.Drawing.Pen pen, System.Drawing.Drawing2D.GraphicsPath p) {
            // Returns before any save for an empty path or an invisible pen.
            if (p.PointCount == 0 || pen.Width <= 0f || pen.Color.A == 0) {
                return;
            }
            System.Drawing.PointF[] points = p.PathPoints;
            byte[] types = p.PathTypes;
            SaveGraphicsState();
            try {
                Write(pen);
                WriteLineStyleDefaults();
                // Write(pen) wrote 0.6 × pen.Width; this line follows with the full width, while
                // any preset dash from Write(pen) is already pattern × width.
                stream_.WriteLineFormatted(StringTable.GetString241(), FormatNumber(pen.Width));
                for (int i = 0; i < points.Length; i++) {
                    // Same walk as FillPath, close flags included; the stroke color comes from
                    // Stroke.
                    int type = types[i] & (int)System.Drawing.Drawing2D.PathPointType.PathTypeMask;
                    if (type == (int)System.Drawing.Drawing2D.PathPointType.Start) {
                        Move(points[i].X, points[i].Y);
                    } else if (type == (int)System.Drawing.Drawing2D.PathPointType.Line) {
                        Line(points[i].X, points[i].Y);
                    } else if (type == (int)System.Drawing.Drawing2D.PathPointType.Bezier) {
                        if (i + 2 >= points.Length
                                || (types[i + 1] & (int)System.Drawing.Drawing2D.PathPointType.PathTypeMask) != type
                                || (types[i + 2] & (int)System.Drawing.Drawing2D.PathPointType.PathTypeMask) != type) {
                            throw new System.ArgumentException(StringTable.GetString257(), StringTable.GetString252());
                        }
                        Curve(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
                        i += 2;
                    } else {
                        throw new System.ArgumentException(StringTable.GetString258(), StringTable.GetString252());
                    }
                    if ((types[i] & (int)System.Drawing.Drawing2D.PathPointType.CloseSubpath) != 0) {
                        ClosePath();
                    }
                }
                Stroke();
            } finally {
                RestoreGraphicsState();
            }
        }

        /// <summary>
        /// ハッチブラシのパターンを塗りつぶし色に設定する。
        /// </summary>
        /// <param name = "brush">ハッチブラシ</param>
        private void SetHatchPattern(System.Drawing.Drawing2D.HatchBrush brush) {
            // The pattern is keyed on a mask built from the hatch style plus the brush's
            // foreground color, with 0.12 and the page's PhysicalBottom passed through to
            // resources_.
            PdfName pattern = resources_.GetHatchPatternName(document_, HatchPatternSampler.CreateHatchMask(brush.HatchStyle), brush.ForegroundColor, 0.12f, mediabox_.PhysicalBottom);
            ChangeOperatorState();
            // The text block is closed before the pattern name is written as the fill setting.
            stream_.WriteLineFormatted(StringTable.GetString260(), pattern.Value);
        }

        /// <summary>
        /// ハッチブラシで多角形を塗りつぶす。
        /// </summary>
        /// <param name = "brush">ハッチブラシ</param>
        /// <param name = "points">多角形の頂点座標</param>
        public void FillHatchPolygon(System.Drawing.Drawing2D.HatchBrush brush, System.Drawing.PointF[] points) {
            // Hatch fills write the fill string directly instead of calling Fill, so the cached
            // solid fill color is not written over the pattern; the save/restore keeps the pattern
            // from reaching later fills.
            SaveGraphicsState();
            try {
                SetHatchPattern(brush);
                Polygon(points);
                stream_.WriteLine(StringTable.GetString029());
            } finally {
                RestoreGraphicsState();
            }
        }

        /// <summary>
        /// ハッチブラシでパスを塗りつぶす。
        /// </summary>
        /// <param name = "brush">ハッチブラシ</param>
        /// <param name = "p">塗りつぶす GraphicsPath。</param>
        public void FillHatchPath(System.Drawing.Drawing2D.HatchBrush brush, System.Drawing.Drawing2D.GraphicsPath p) {
            SaveGraphicsState();
            try {
                // Same save, pattern, shape and fill order as FillHatchPolygon, with the path
                // closed before filling.
                SetHatchPattern(brush);
                Path(p);
                ClosePath();
                stream_.WriteLine(StringTable.GetString029());
            } finally {
                RestoreGraphicsState();
            }
        }

        /// <summary>
        /// ハッチブラシで楕円を塗りつぶす。
        /// </summary>
        /// <param name = "brush">ハッチブラシ</param>
        /// <param name = "x">外接矩形の始点X座標</param>
        /// <param name = "y">外接矩形の始点Y座標</param>
        /// <param name = "w">外接矩形の幅</param>
        /// <param name = "h">外接矩形の高さ</param>
        public void FillHatchRectangle(System.Drawing.Drawing2D.HatchBrush brush, float x, float y, float w, float h) {
            SaveGraphicsState();
            try {
                // The translation Ellipse leaves behind is undone by the restore in finally.
                SetHatchPattern(brush);
                Ellipse(x, y, w, h);
                stream_.WriteLine(StringTable.GetString029());
            } finally {
                RestoreGraphicsState();
            }
        }

        /// <summary>
        /// 画像を描画する。透過情報を持つ画像はアルファマスク付きで出力する。
        /// </summary>
        /// <param name = "image">画像</param>
        /// <param name = "x">描画先の X 座標</param>
        /// <param name = "y">描画先の Y 座標</param>
        /// <param name = "width">描画幅</param>
        /// <param name = "height">描画高さ</param>
        /// <param name = "detectAlpha">透過情報を判定するかどうか</param>
        public void DrawImage(System.Drawing.Image image, float x, float y, float width, float height, bool detectAlpha = true) {
            ImageXObject xobject = new ImageXObject();
            bool hasAlpha = false;
            // With detectAlpha false the image always takes the opaque SetImage path.
            if (detectAlpha) {
                System.Drawing.Imaging.PixelFormat format = image.PixelFormat;
                // 32-bit ARGB, or any format with the Alpha or PAlpha flag bit, counts as
                // transparent.
                if (format == System.Drawing.Imaging.PixelFormat.Format32bppArgb
                        || (format & System.Drawing.Imaging.PixelFormat.Alpha) == System.Drawing.Imaging.PixelFormat.Alpha
                        || (format & System.Drawing.Imaging.PixelFormat.PAlpha) == System.Drawing.Imaging.PixelFormat.PAlpha) {
                    hasAlpha = true;
                } else if (format == System.Drawing.Imaging.PixelFormat.Format8bppIndexed) {
                    // 8-bit indexed images are checked through the HasTranslucent and HasAlpha
                    // image flags instead of the pixel format.
                    System.Drawing.Imaging.ImageFlags flags = (System.Drawing.Imaging.ImageFlags)image.Flags;
                    if ((flags & System.Drawing.Imaging.ImageFlags.HasTranslucent) == System.Drawing.Imaging.ImageFlags.HasTranslucent
                            || (flags & System.Drawing.Imaging.ImageFlags.HasAlpha) == System.Drawing.Imaging.ImageFlags.HasAlpha) {
                        hasAlpha = true;
                    }
                }
            }
            if (hasAlpha) {
                xobject.SetImageWithAlpha(image);
                // The alpha mask is a separate object: it is added to the document before its
                // ObjectNumber is read and linked into the main image. If CreateAlphaImage returns
                // null, the image is written without a mask.
                ImageXObject alphaMask = xobject.CreateAlphaImage();
                if (alphaMask != null) {
                    document_.Add((object)alphaMask);
                    resources_.AddXObject(alphaMask);
                    xobject.SetAlphaMaskObjectNumber(alphaMask.ObjectNumber);
                }
            } else {
                xobject.SetImage(image);
            }
            // The image object is added to the document and named in the page resources, along
            // with the image procedure set.
            document_.Add((object)xobject);
            resources_.AddXObject(xobject);
            resources_.AddImageCProcSet();
            // The save makes the two matrices below apply only to this image.
            SaveGraphicsState();
            // First the y axis is flipped back to upward, then the unit square is scaled to width
            // × height at x, Bottom − y − height.
            SetTransformMatrix(1f, 0f, 0f, -1f, 0f, mediabox_.Bottom);
            // Example: Bottom 842, y 100 and height 50 put the lower edge of the image at 692.
            SetTransformMatrix(width, 0f, 0f, height, x, mediabox_.Bottom - y - height);
            // Paints the named XObject; the next line writes the same table string as
            // RestoreGraphicsState, ending the state saved above without going through
            // ChangeOperatorState.
            stream_.WriteLineFormatted(StringTable.GetString261(), xobject.Name.Value);
            stream_.WriteLine(StringTable.GetString083());
        }

        /// <summary>
        /// 画像をグレースケールで描画する。
        /// </summary>
        /// <param name = "image">画像</param>
        /// <param name = "x">描画先の X 座標</param>
        /// <param name = "y">描画先の Y 座標</param>
        /// <param name = "width">描画幅</param>
        /// <param name = "height">描画高さ</param>
        public void DrawImageScaled(System.Drawing.Image image, float x, float y, float width, float height) {
            // Same placement as DrawImage, but the image is converted to gray and never gets an
            // alpha mask.
            ImageXObject xobject = new ImageXObject();
            xobject.SetGrayImage(image);
            document_.Add((object)xobject);
            resources_.AddXObject(xobject);
            resources_.AddImageCProcSet();
            SaveGraphicsState();
            SetTransformMatrix(1f, 0f, 0f, -1f, 0f, mediabox_.Bottom);
            SetTransformMatrix(width, 0f, 0f, height, x, mediabox_.Bottom - y - height);
            stream_.WriteLineFormatted(StringTable.GetString261(), xobject.Name.Value);
            stream_.WriteLine(StringTable.GetString083());
        }

        /// <summary>
        /// 画像を白黒で描画する。
        /// </summary>
        /// <param name = "image">画像</param>
        /// <param name = "x">描画先の X 座標</param>
        /// <param name = "y">描画先の Y 座標</param>
        /// <param name = "width">描画幅</param>
        /// <param name = "height">描画高さ</param>
        public void DrawImageDirect(System.Drawing.Image image, float x, float y, float width, float height) {
            // Monochrome variant of the same placement, again without an alpha mask.
            ImageXObject xobject = new ImageXObject();
            xobject.SetMonochromeImage(image);
            document_.Add((object)xobject);
            resources_.AddXObject(xobject);
            resources_.AddImageCProcSet();
            SaveGraphicsState();
            SetTransformMatrix(1f, 0f, 0f, -1f, 0f, mediabox_.Bottom);
            SetTransformMatrix(width, 0f, 0f, height, x, mediabox_.Bottom - y - height);
            stream_.WriteLineFormatted(StringTable.GetString261(), xobject.Name.Value);
            stream_.WriteLine(StringTable.GetString083());
        }

        /// <summary>
        /// 画像を元の大きさで描画する。
        /// </summary>
        /// <param name = "image">画像</param>
        /// <param name = "x">描画先の X 座標</param>
        /// <param name = "y">描画先の Y 座標</param>
        public void DrawImageAt(System.Drawing.Image image, int x, int y) {
            // Uses the image's pixel width and height directly as page units, with alpha detection
            // on.
            DrawImage(image, x, y, image.Width, image.Height, true);
        }

        /// <summary>
        /// 文字列の大きさを返す。
        /// </summary>
        /// <param name = "text">文字列</param>
        /// <param name = "font">フォント</param>
        public System.Drawing.SizeF MeasureText(string text, System.Drawing.Font font) {
            // Width comes from the PDF font chosen for this text, so it matches what
            // ComputeStringWidth uses when drawing; height is font.Height.
            return new System.Drawing.SizeF(ComputeStringWidth(text, GetPdfFont(font, text)), font.Height);
        }

        /// <summary>
        /// 幅を上限として文字列の大きさを返す。
        /// </summary>
        /// <param name = "text">文字列</param>
        /// <param name = "font">フォント</param>
        /// <param name = "width">最大幅</param>
        /// <param name = "stringFormat">文字の配置設定情報</param>
        public System.Drawing.SizeF MeasureTextWrapped(string text, System.Drawing.Font font, int width, System.Drawing.StringFormat stringFormat) {
            // Width is clamped to the given width with no wrapping computed, so the height stays
            // one font.Height.
            return new System.Drawing.SizeF(Math.Min(ComputeStringWidth(text, GetPdfFont(font, text)), width), font.Height);
        }

        /// <summary>
        /// 拡大縮小する。
        /// </summary>
        public void Scale(float sx, float sy) {
            // The matrix is only written to the stream and nothing here tracks it, so undo it with
            // ReferenceString and RestoreState.
            SetTransformMatrix(sx, 0f, 0f, sy, 0f, 0f);
        }

        /// <summary>
        /// 原点を中心に回転する。
        /// </summary>
        /// <param name = "angle">角度（度）</param>
        public void Rotate(float angle) {
            // Degrees become radians, and the matrix (cos, sin, −sin, cos) for 90° is (0, 1, −1,
            // 0).
            double radian = angle * Math.PI / 180d;
            SetTransformMatrix((float)Math.Cos(radian), (float)Math.Sin(radian), -(float)Math.Sin(radian), (float)Math.Cos(radian), 0f, 0f);
        }

        /// <summary>
        /// 指定した点を中心に回転する。
        /// </summary>
        /// <param name = "angle">角度（度）</param>
        /// <param name = "x">中心の X 座標</param>
        /// <param name = "y">中心の Y 座標</param>
        public void RotateAround(float angle, float x, float y) {
            // A zero angle writes nothing, not even the two translations.
            if (angle == 0f) {
                return;
            }
            // Moving to the pivot, rotating and moving back makes the rotation turn about (x, y),
            // since each matrix call builds on the ones written before it.
            Translate(x, y);
            Rotate(angle);
            Translate(-x, -y);
        }

        /// <summary>
        /// 平行移動する。
        /// </summary>
        public void Translate(float dx, float dy) {
            SetTransformMatrix(1f, 0f, 0f, 1f, dx, dy);
        }

        /// <summary>
        /// 円弧のパスを作成する。
        /// </summary>
        /// <param name = "pen">ペン</param>
        /// <param name = "x">外接矩形の始点X座標</param>
        /// <param name = "y">外接矩形の始点Y座標</param>
        /// <param name = "width">外接矩形の幅</param>
        /// <param name = "height">外接矩形の高さ</param>
        /// <param name = "startAngle">開始角度（度）</param>
        /// <param name = "sweepAngle">掃引角度（度）</param>
        public void StrokeArc(System.Drawing.Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle) {
            // Unlike the guarded methods this uses Write(pen) alone, so the width is 0.6 ×
            // pen.Width.
            SaveGraphicsState();
            Write(pen);
            float centerX = x + width / 2f;
            float centerY = y + height / 2f;
            // The translation to the centre is undone by the restore at the end of this method.
            Translate(centerX, centerY);
            // The arc is built on a unit circle scaled by width / 2, and y values are later
            // multiplied by height / width to stretch it into the ellipse.
            double radius = width / 2d;
            double[] px = new double[5];
            double[] py = new double[5];

            // The ellipse's visual angle is converted to the circle parameter with atan2(width ×
            // tan θ, height), adding π when cos θ < 0 to reach the left half; for a circle the two
            // angles are equal.
            double endRadian = (startAngle + sweepAngle) * Math.PI / 180d;
            double step = Math.Atan2(width * Math.Tan(endRadian), (double)height);
            if (Math.Cos(endRadian) < 0d) {
                step += Math.PI;
            }
            double startRadian = startAngle * Math.PI / 180d;
            double start = Math.Atan2(width * Math.Tan(startRadian), (double)height);
            if (Math.Cos(startRadian) < 0d) {
                start += Math.PI;
            }
            // The parameter sweep is split into 6 equal segments: a 90° arc on a circle gives 15°
            // each.
            step -= start;
            step /= 6d;

            double stepCos = Math.Cos(step);
            double stepSin = Math.Sin(step);
            // Control points for one segment starting at angle 0: the start point is (1, 0), the
            // first control point shares x = 1 because the tangent there is vertical, and the end
            // is (cos step, sin step).
            px[1] = px[2] = 1d;
            py[1] = 0d;
            px[4] = stepCos;
            py[4] = stepSin;
            // px[3] comes from requiring the curve midpoint (P0 + 3·C1 + 3·C2 + P3) / 8 to lie on
            // the circle at step / 2, py[3] places the second control point on the tangent at the
            // end point, and py[2] follows from the same midpoint rule for y.
            px[3] = (8d * Math.Cos(step / 2d) - (px[1] + 3d * px[2] + px[4])) / 3d;
            py[3] = py[4] - (-px[3] + px[4]) / -Math.Tan(step);
            py[2] = (8d * Math.Sin(step / 2d) - (py[1] + 3d * py[3] + py[4])) / 3d;

            double[] rotatedX = new double[5];
            double[] rotatedY = new double[5];
            double startCos = Math.Cos(start);
            double startSin = Math.Sin(start);
            // All four points are rotated by the start angle, so the first segment begins where
            // the arc begins.
            for (int i = 1; i <= 4; i++) {
                rotatedX[i] = px[i] * startCos - py[i] * startSin;
                rotatedY[i] = px[i] * startSin + py[i] * startCos;
                px[i] = rotatedX[i];
                py[i] = rotatedY[i];
            }

            // Index 1 is needed only for the first move; each later segment starts where the
            // previous curve ended.
            Move((float)(radius * px[1]), (float)(radius * py[1]) * height / width);
            for (int segment = 0; segment < 6; segment++) {
                Curve((float)(radius * px[2]), (float)(radius * py[2]) * height / width,
                        (float)(radius * px[3]), (float)(radius * py[3]) * height / width,
                        (float)(radius * px[4]), (float)(radius * py[4]) * height / width);
                // Rotating the three remaining points by one step gives the next segment.
                for (int i = 2; i <= 4; i++) {
                    rotatedX[i] = px[i] * stepCos - py[i] * stepSin;
                    rotatedY[i] = px[i] * stepSin + py[i] * stepCos;
                    px[i] = rotatedX[i];
                    py[i] = rotatedY[i];
                }
            }
            Stroke();
            RestoreGraphicsState();
        }

        /// <summary>
        /// 変換行列を設定する。
        /// </summary>
        protected void SetTransformMatrix(float a, float b, float c, float d, float e, float f) {
            // Ends any text block first, then writes each of the six values with FormatNumber
            // through the same table format, followed by the operator string.
            ChangeOperatorState();
            stream_.WriteFormatted(StringTable.GetString262(), FormatNumber(a));
            stream_.WriteFormatted(StringTable.GetString262(), FormatNumber(b));
            stream_.WriteFormatted(StringTable.GetString262(), FormatNumber(c));
            stream_.WriteFormatted(StringTable.GetString262(), FormatNumber(d));
            stream_.WriteFormatted(StringTable.GetString262(), FormatNumber(e));
            stream_.WriteFormatted(StringTable.GetString262(), FormatNumber(f));
            stream_.WriteLine(StringTable.GetString263());
        }

        /// <summary>
        /// ペンを設定する。
        /// </summary>
        /// <param name = "pen">ペン</param>
        private void Write(System.Drawing.Pen pen) {
            // The line style string comes first, then the width written as 0.6 × pen.Width, so a
            // 1-unit pen becomes 0.6.
            WriteLineStyleDefaults();

            SetLineWidthOperator(pen.Width);

            // The ratio is width / 0.6 and each dash entry is multiplied by 0.6 again, so an entry
            // ends up as length × width: Dash at width 2 gives 6, and Dot gives 2.
            float patternRatio = pen.Width / 0.6f;
            if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Dash)
                     SetDashPatternOperator(3, patternRatio);
            else if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Dot)
                     SetDashPatternOperator(1, patternRatio);
            else if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.DashDot) {
                float[] pattern = {3, 1, 1, 1};
                SetDashPatternOperator(pattern, patternRatio);
            } else if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.DashDotDot) {
                float[] pattern = {3, 1, 1, 1, 1, 1};
                SetDashPatternOperator(pattern, patternRatio);
            } else if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Custom) {
                float[] pattern = pen.DashPattern;
                SetDashPatternOperator(pattern, patternRatio);
            }

            // Only the cached stroke color operator changes here; Stroke is what writes it.
            SetForegroundColorOperator(pen.Color);
        }

        /// <summary>
        /// ブラシを設定する。
        /// </summary>
        /// <param name = "brush">ブラシ</param>
        private void Write(System.Drawing.Brush brush) {
            // Non-solid brushes, HatchBrush included, change nothing here; hatch fills go through
            // SetHatchPattern.
            if (brush is System.Drawing.SolidBrush) {
                System.Drawing.SolidBrush brsh = (System.Drawing.SolidBrush)brush;
                SetBackgroundColorOperator(brsh.Color);
            }
        }

        /// <summary>
        /// 文字描画色を設定する。
        /// </summary>
        /// <param name = "color">文字描画色</param>
        private void Write(System.Drawing.Color color) {
            SetBackgroundColorOperator(color);
        }

        /// <summary>
        /// 線幅を設定する。
        /// </summary>
        private void SetLineWidthOperator(float width) {
            ChangeOperatorState();
            stream_.WriteLineFormatted(StringTable.GetString241(), FormatNumber(width * 0.6f));
        }

        /// <summary>
        /// 単純な破線パターンを設定する。
        /// </summary>
        private void SetDashPatternOperator(float length, float ratio) {
            stream_.WriteLineFormatted(StringTable.GetString264(), FormatNumber(length * ratio * 0.6f));
        }

        /// <summary>
        /// 破線パターンを配列で設定する。
        /// </summary>
        private void SetDashPatternOperator(float[] pattern, float ratio) {
            // Entries are joined with a separator table string between them, with none after the
            // last entry.
            string dash = StringTable.GetString024();
            for (int i = 0; i < pattern.Length; i++) {
                dash += FormatNumber(pattern[i] * ratio * 0.6f);
                if (i + 1 < pattern.Length) {
                    dash += StringTable.GetString025();
                }
            }
            dash += StringTable.GetString265();
            stream_.WriteLine(dash);
        }

        private void WriteLineStyleDefaults() {
            // Written before each pen width, so every pen setup starts from the same line style.
            stream_.WriteLine(StringTable.GetString266());
        }

        private void Move(float x, float y) {
            // Each path operator closes a pending text block first, so geometry is never written
            // inside a text block.
            ChangeOperatorState();
            stream_.WriteLineFormatted(StringTable.GetString267(), new object[] { FormatNumber(x), FormatNumber(y) });
        }

        private void Line(float x, float y) {
            ChangeOperatorState();
            stream_.WriteLineFormatted(StringTable.GetString268(), new object[] { FormatNumber(x), FormatNumber(y) });
        }

        private void Curve(float x1, float y1, float x2, float y2, float x3, float y3) {
            ChangeOperatorState();
            stream_.WriteLineFormatted(StringTable.GetString269(), new object[] { FormatNumber(x1), FormatNumber(y1), FormatNumber(x2), FormatNumber(y2), FormatNumber(x3), FormatNumber(y3) });
        }

        private void Stroke() {
            ChangeOperatorState();
            // The cached stroke color operator is written right before the stroke string, so the
            // color of the last pen set wins.
            stream_.WriteLine(foregroundProcedure_);
            stream_.WriteLine(StringTable.GetString270());
        }

        private void Fill() {
            ChangeOperatorState();
            // Same pairing for fills: the last fill color set is written just before the fill
            // string.
            stream_.WriteLine(backgroundProcedure_);
            stream_.WriteLine(StringTable.GetString271());
        }

        private void ClosePath() {
            ChangeOperatorState();
            stream_.WriteLine(StringTable.GetString272());
        }

        private void SaveGraphicsState() {
            ChangeOperatorState();
            // Write(PdfFont) writes the same table string when it opens a text block.
            stream_.WriteLine(StringTable.GetString072());
        }

        private void RestoreGraphicsState() {
            ChangeOperatorState();
            stream_.WriteLine(StringTable.GetString083());
        }

        private void Rectangle(float x, float y, float w, float h) {
            ChangeOperatorState();
            stream_.WriteLineFormatted(StringTable.GetString273(), new object[] { FormatNumber(x), FormatNumber(y), FormatNumber(w), FormatNumber(h) });
        }

        /// <summary>
        /// 6本のベジェ曲線で楕円のパスを作成する。
        /// </summary>
        private void Ellipse(float x, float y, float w, float h) {
            // Translates to the center and leaves that translation in place, so callers wrap it in
            // a save/restore. The radius is w / 2 and y is scaled by h / w, so w must be nonzero.
            float centerX = x + w / 2f;
            float centerY = y + h / 2f;
            Translate(centerX, centerY);
            double radius = w / 2d;
            double[] px = new double[5];
            double[] py = new double[5];
            // A full turn split into six 60° segments, with the same control-point math as
            // StrokeArc and a fixed step.
            double step = Math.PI / 3d;
            double stepCos = Math.Cos(step);
            double stepSin = Math.Sin(step);
            px[1] = px[2] = 1d;
            py[1] = 0d;
            px[4] = stepCos;
            py[4] = stepSin;
            px[3] = (8d * Math.Cos(step / 2d) - (px[1] + 3d * px[2] + px[4])) / 3d;
            py[3] = py[4] - (-px[3] + px[4]) / -Math.Tan(step);
            py[2] = (8d * Math.Sin(step / 2d) - (py[1] + 3d * py[3] + py[4])) / 3d;

            double[] rotatedX = new double[5];
            double[] rotatedY = new double[5];
            Move((float)(radius * px[1]), (float)(radius * py[1]) * (h / w));
            for (int segment = 0; segment < 6; segment++) {
                Curve((float)(radius * px[2]), (float)(radius * py[2]) * (h / w),
                        (float)(radius * px[3]), (float)(radius * py[3]) * (h / w),
                        (float)(radius * px[4]), (float)(radius * py[4]) * (h / w));
                for (int i = 2; i <= 4; i++) {
                    rotatedX[i] = px[i] * stepCos - py[i] * stepSin;
                    rotatedY[i] = px[i] * stepSin + py[i] * stepCos;
                    px[i] = rotatedX[i];
                    py[i] = rotatedY[i];
                }
            }
            // The six segments return to the start point, and the figure is then closed.
            ClosePath();
        }

        private void Polygon(System.Drawing.PointF[] points) {
            // points needs at least one entry; a single point gives a move followed by a close.
            Move(points[0].X, points[0].Y);
            for (int i = 1; i < points.Length; i++) {
                Line(points[i].X, points[i].Y);
            }
            ClosePath();
        }

        private void Path(System.Drawing.Drawing2D.GraphicsPath path) {
            // The iterator walks the path one subpath and one run of equal point type at a time.
            System.Drawing.Drawing2D.GraphicsPathIterator iterator = new System.Drawing.Drawing2D.GraphicsPathIterator(path);
            iterator.Rewind();
            System.Drawing.PointF[] points = path.PathPoints;
            System.Drawing.PointF[] segment = null;
            byte type;
            int start, end;
            bool closed;
            iterator.NextSubpath(out start, out end, out closed);
            // Each subpath starts with a move, so separate figures in one GraphicsPath stay apart.
            int count = iterator.NextPathType(out type, out start, out end);
            segment = new System.Drawing.PointF[count];
            // The run's points are copied out, so PathSegment sees them from index 0.
            Array.Copy(points, start, segment, 0, segment.Length);
            Move(segment[0].X, segment[0].Y);
            PathSegment(segment, type);
            while (true) {
                iterator.NextSubpath(out start, out end, out closed);
                count = iterator.NextPathType(out type, out start, out end);
                // A count of 0 from NextPathType means there is no more data.
                if (count == 0) {
                    break;
                }
                segment = new System.Drawing.PointF[count];
                Array.Copy(points, start, segment, 0, segment.Length);
                Move(segment[0].X, segment[0].Y);
                PathSegment(segment, type);
            }
            // When the last NextSubpath call reported a closed figure, a line back to points[0] is
            // appended.
            if (closed) {
                Line(points[0].X, points[0].Y);
            }
        }

        private void PathSegment(System.Drawing.PointF[] points, byte type) {
            if (type == (byte)System.Drawing.Drawing2D.PathPointType.Bezier) {
                // A Bezier run emits one cubic for each three points after index 0. The run is
                // assumed to begin with the previous end point at index 0.
                for (int i = 1; i + 2 < points.Length; i += 3) {
                    Curve(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
                }
                return;
            }
            // A line run writes a line to every point, including index 0, which repeats the move
            // Path just wrote; runs of other types write nothing beyond that move.
            if (type == (byte)System.Drawing.Drawing2D.PathPointType.Line) {
                for (int i = 0; i < points.Length; i++) {
                    Line(points[i].X, points[i].Y);
                }
            }
        }

        /// <summary>
        /// 塗りつぶし色を設定する。
        /// </summary>
        private void SetBackgroundColorOperator(System.Drawing.Color color) {
            // Channels scale to 0..1, so 128 becomes about 0.502. The operator string is rebuilt
            // only when a channel changes; the arrays start at zero, so a first black color leaves
            // the procedure at its initial table value.
            float r = color.R / 255f;
            float g = color.G / 255f;
            float b = color.B / 255f;
            if (backgroundColor_[0] != r || backgroundColor_[1] != g || backgroundColor_[2] != b) {
                backgroundColor_[0] = r;
                backgroundColor_[1] = g;
                backgroundColor_[2] = b;
                backgroundProcedure_ = string.Format(StringTable.GetString274(), FormatNumber(r), FormatNumber(g), FormatNumber(b));
            }
        }

        /// <summary>
        /// 線の色を設定する。
        /// </summary>
        private void SetForegroundColorOperator(System.Drawing.Color color) {
            // Stroke-color twin of SetBackgroundColorOperator, formatted with the stroke table
            // string.
            float r = color.R / 255f;
            float g = color.G / 255f;
            float b = color.B / 255f;
            if (foregroundColor_[0] != r || foregroundColor_[1] != g || foregroundColor_[2] != b) {
                foregroundColor_[0] = r;
                foregroundColor_[1] = g;
                foregroundColor_[2] = b;
                foregroundProcedure_ = string.Format(StringTable.GetString240(), FormatNumber(r), FormatNumber(g), FormatNumber(b));
            }
        }

        /// <summary>
        /// フォントを設定する。
        /// </summary>
        /// <param name = "font">フォント</param>
        private void Write(PdfFont font) {
            // resources_.ReferenceString runs on every font write, inside or outside a text block.
            resources_.ReferenceString();
            // Opening a block registers the font with the document and the page, then writes the
            // save string, the fill color, a flip back to upward y and the begin string.
            // SetTransformMatrix runs before isTextState_ is set, so its ChangeOperatorState call
            // does not close the block being opened.
            if (isTextState_ == false) {
                document_.AddFont(font);
                resources_.AddFont(font);
                stream_.WriteLine(StringTable.GetString072());
                // The fill color values are passed here without FormatNumber.
                stream_.WriteLineFormatted(StringTable.GetString274(), new object[] { backgroundColor_[0], backgroundColor_[1], backgroundColor_[2] });
                SetTransformMatrix(1f, 0f, 0f, -1f, 0f, mediabox_.Bottom);
                stream_.WriteLine(StringTable.GetString073());
                isTextState_ = true;
            }
            // Font name and integer size are written on every call. Every public text method ends
            // with ChangeOperatorState, so each call opens a fresh block and registers its font.
            stream_.WriteLineFormatted(StringTable.GetString275(), new object[] { font.Name.ToString(), font.Size });
        }

        /// <summary>
        /// テキスト表示を終了させる。
        /// </summary>
        private void ChangeOperatorState() {
            // Writes the closing string at most once per open block, so repeated calls write
            // nothing more; this is why every operator helper can call it first.
            if (isTextState_) {
                stream_.WriteLine(StringTable.GetString276());
                isTextState_ = false;
            }
        }

        /// <summary>
        /// PdfFont属性値を返す。
        /// </summary>
        /// <param name = "font">フォント</param>
        private PdfFont GetPdfFont(System.Drawing.Font font) {
            // An explicit PdfFontName is tried first; if it names no known family, the GDI+ font's
            // name decides.
            PdfFont pdfFont = null;

            // PDFフォント名が指定されている場合
            if (pdfFontName_ != null && pdfFontName_.Length > 0)
                pdfFont = GetPdfFont(pdfFontName_, font.Bold, font.Italic);

            // フォント名から判定する場合
            if (pdfFont == null)
                pdfFont = GetDefaultPdfFont(font);
            // Size is truncated to an integer, so 10.5 pt becomes 10; the font object returned
            // from the tables has its Size set here.
            pdfFont.Size = (int)(font.Size * 1.0);
            return pdfFont;
        }

        /// <summary>
        /// 文字列を出力できるPdfFontを返す。
        /// </summary>
        /// <param name = "font">フォント</param>
        /// <param name = "text">出力する文字列</param>
        private PdfFont GetPdfFont(System.Drawing.Font font, string text) {
            PdfFont pdfFont = GetPdfFont(font);
            // An explicit PdfFontName skips the fallback entirely; otherwise the first choice is
            // kept when it can encode the text.
            if (!string.IsNullOrEmpty(pdfFontName_) || CanEncodeText(pdfFont, text))
                return pdfFont;

            // PdfDefaultFontName, when set, stands in for the source font's name in choosing the
            // fallback.
            string sourceFontName = PdfDefaultFontName ?? font.Name;
            string sourceFontNameLower = sourceFontName.ToLowerInvariant();
            // A fallback name is picked from table entries: several substrings select one embedded
            // name, the exact and substring matches below override it, and any other name uses the
            // default table name.
            string fallbackName = sourceFontNameLower.IndexOf(StringTable.GetString277()) >= 0 || sourceFontNameLower.IndexOf(StringTable.GetString278()) >= 0 || sourceFontNameLower.IndexOf(StringTable.GetString279()) >= 0 || sourceFontNameLower.IndexOf(StringTable.GetString280()) >= 0 ? StringTable.GetString281() : StringTable.GetString085();
            if (sourceFontName == StringTable.GetString084() || sourceFontName == StringTable.GetString282())
                fallbackName = StringTable.GetString084();
            else if (sourceFontName == StringTable.GetString283() || sourceFontName == StringTable.GetString284())
                fallbackName = StringTable.GetString283();
            else if (sourceFontName == StringTable.GetString285() || sourceFontName == StringTable.GetString286() || sourceFontNameLower.IndexOf(StringTable.GetString287()) >= 0 || sourceFontName == StringTable.GetString288())
                fallbackName = StringTable.GetString285();

            // Embedded fonts are loaded or taken from the document cache; a name with no embedded
            // font throws ArgumentException with that name in the message.
            EmbeddedCidFont fallbackPdfFont = GetPdfFont(fallbackName);
            if (fallbackPdfFont == null)
                throw new System.ArgumentException(StringTable.GetString289() + fallbackName + StringTable.GetString290());
            // The fallback takes the size of the first choice and is validated again, so text even
            // the fallback cannot encode still throws.
            fallbackPdfFont.Size = pdfFont.Size;
            ValidateLegacyText(text, fallbackPdfFont);
            return fallbackPdfFont;
        }

        private static bool CanEncodeText(PdfFont font, string text) {
            // Turns the ArgumentException from encoding into false; any other exception passes
            // through.
            try {
                ValidateLegacyText(text, font);
                return true;
            } catch (System.ArgumentException) {
                return false;
            }
        }

        /// <summary>
        /// PdfFont属性値を返す。
        /// </summary>
        /// <param name = "defaultLanguage">デフォルト言語</param>
        /// <param name = "isBold">ボールドフラグ</param>
        /// <param name = "isItalic">イタリックフラグ</param>
        private PdfFont GetPdfFont(System.String defaultLanguage, bool isBold, bool isItalic) {
            // Two table names map straight to fixed CJK fonts whatever the style flags are.
            if (defaultLanguage == StringTable.GetString291()) {
                // 和文のボールド指定は無視してゴシックを固定
                return japaneseFont_[CjkFonts.HeiseiKakuGothicW5];
            } else if (defaultLanguage == StringTable.GetString292()) {
                // 和文のイタリック指定は無視して明朝を固定
                return japaneseFont_[CjkFonts.HeiseiMinchoW3];
            }
            // Embedded font names are loaded through the document cache; if loading fails, two of
            // them fall back to Heisei Mincho W3 and the rest to Heisei Kaku Gothic W5.
            if (defaultLanguage == StringTable.GetString085() || defaultLanguage == StringTable.GetString084()  || defaultLanguage == StringTable.GetString285()
                    || defaultLanguage == StringTable.GetString281()  || defaultLanguage == StringTable.GetString283()) {
                EmbeddedCidFont result = GetPdfFont(defaultLanguage);
                if (result != null)
                    return result;
                if (defaultLanguage == StringTable.GetString281() || defaultLanguage == StringTable.GetString283())
                    return japaneseFont_[CjkFonts.HeiseiMinchoW3];
                return japaneseFont_[CjkFonts.HeiseiKakuGothicW5];
            } else if (defaultLanguage == StringTable.GetString228()) {
                // Arial系の文字
                return GetPdfFont(StandardFonts2.Arial, StandardFonts2.ArialBold, StandardFonts2.ArialItalic, StandardFonts2.ArialBoldItalic, isBold, isItalic);
            } else if (defaultLanguage == StringTable.GetString293()) {
                // Times 系の文字
                return GetPdfFont(StandardFonts2.TimesRoman, StandardFonts2.TimesRomanBold, StandardFonts2.TimesRomanItalic, StandardFonts2.TimesRomanBoldItalic, isBold, isItalic);
            } else if (defaultLanguage == StringTable.GetString294()) {
                // 等幅 Courier 系の文字
                return GetPdfFont(StandardFonts2.Courier, StandardFonts2.CourierBold, StandardFonts2.CourierItalic, StandardFonts2.CourierBoldItalic, isBold, isItalic);
            }

            // An unknown name returns null, and GetPdfFont(Font) then goes by the GDI+ font's
            // name.
            return null;
        }

        private EmbeddedCidFont GetPdfFont(string languageOrFontName) {
            // The document caches embedded fonts by name, so each one is created and registered
            // once per document.
            EmbeddedCidFont font = document_.GetEmbeddedFont(languageOrFontName);
            if (font != null)
                return font;

            // A null from EmbeddedCidFont.MeasureText means there is no embedded font under this
            // name.
            EmbeddedCidFont source = EmbeddedCidFont.MeasureText(languageOrFontName);
            if (source == null)
                return null;

            // Objects are registered with the document before caching, so every cached font is
            // already registered.
            source.RegisterObjects(document_);
            document_.CacheEmbeddedFont(languageOrFontName, source);
            return source;
        }

        /// <summary>
        /// フォント属のBOLD/ITALIC判定を行う。
        /// </summary>
        /// <param name = "isBold">ボールドフラグ</param>
        /// <param name = "isItalic">イタリックフラグ</param>
        private PdfFont GetPdfFont(int font_NOT_BOLD_NOT_ITALIC, int fontBold_NOT_ITALIC, int font_NOT_BOLD_Italic, int fontBold_Italic, bool isBold, bool isItalic) {
            // Bold and italic together pick the bold-italic index; otherwise bold, italic or
            // regular, in that order.
            if (isBold & isItalic) {
                return englishFont_[fontBold_Italic];
            } else if (isBold) {
                return englishFont_[fontBold_NOT_ITALIC];
            } else if (isItalic) {
                return englishFont_[font_NOT_BOLD_Italic];
            } else {
                return englishFont_[font_NOT_BOLD_NOT_ITALIC];
            }
        }

        /// <summary>
        /// フォント名から判定したPdfFont属性値を返す。
        /// </summary>
        /// <param name = "font">フォント</param>
        private PdfFont GetDefaultPdfFont(System.Drawing.Font font) {
            // Heisei Kaku Gothic W5 is kept for any name that matches none of the tests below, and
            // bold and italic reach only the standard Latin families.
            PdfFont pdfFont = japaneseFont_[CjkFonts.HeiseiKakuGothicW5];
            // 和文フォント属性値を設定する
            if (font.Name.IndexOf(StringTable.GetString278()) != -1 || font.Name.ToLower().IndexOf(StringTable.GetString277()) != -1) {
                pdfFont = japaneseFont_[CjkFonts.HeiseiMinchoW3];
            }
            // 英文フォント属性値を設定する
            else if (font.Name.ToLower().IndexOf(StringTable.GetString295()) >= 0 || font.Name.ToLower().IndexOf(StringTable.GetString296()) >= 0) {
                pdfFont = GetPdfFont(StandardFonts2.Arial, StandardFonts2.ArialBold, StandardFonts2.ArialItalic, StandardFonts2.ArialBoldItalic, font.Bold, font.Italic);
            } else if (font.Name.ToLower().IndexOf(StringTable.GetString280()) != -1) {
                pdfFont = GetPdfFont(StandardFonts2.TimesRoman, StandardFonts2.TimesRomanBold, StandardFonts2.TimesRomanItalic, StandardFonts2.TimesRomanBoldItalic, font.Bold, font.Italic);
            } else if (font.Name.ToLower().IndexOf(StringTable.GetString297()) != -1) {
                pdfFont = GetPdfFont(StandardFonts2.Courier, StandardFonts2.CourierBold, StandardFonts2.CourierItalic, StandardFonts2.CourierBoldItalic, font.Bold, font.Italic);
            }

            return pdfFont;
        }

        /// <summary>
        /// 文字列のPdf上の幅を返す
        /// </summary>
        /// <param name = "s">文字列</param>
        private float ComputeStringWidth(string s, PdfFont pdfFont) {
            // MeasureText gives the width in thousandths of the font size, so a value of 5000 at
            // 10 pt gives 50 units.
            return (pdfFont.MeasureText(s) * pdfFont.Size) / 1000.0f;
        }

        /// <summary>
        /// ページオブジェクトの文字列表現を返す。
        /// </summary>
        public override string ToString() {
            // Text form with object header, dictionary and stream delimiters but no content bytes;
            // WriteTo is what writes the content.
            PdfStream stream = new PdfStream();

            // obj
            stream.WriteLineFormatted(StringTable.GetString021(), new object[] { ObjectNumber, GenerationNumber });

            // ディクショナリ
            stream.WriteLine(dict_.ToString());

            // ストリーム処理開始
            stream.WriteLine(StringTable.GetString212());

            // ストリーム処理終了
            stream.WriteLine(StringTable.GetString298());

            // endobj
            stream.WriteLine(StringTable.GetString022());
            return stream.ToString();
        }

        /// <summary>
        /// The write.
        /// </summary>
        /// <param name = "stream">The stream<see cref = "PdfStream"/></param>
        public override void WriteTo(PdfStream stream) {
            // Contentsストリームとページ辞書を出力
            ChangeOperatorState();

            // 圧縮
            dict_.SetValue(FILTER, FLATEDECODE);
            // stream_ is replaced by its compressed form, so WriteTo belongs after all drawing,
            // and Length is then the compressed size.
            stream_ = Compressor.CompressStream(stream_);

            // 辞書の書込み
            dict_.SetValue(LENGTH, stream_.Length);
            // Header, dictionary, stream start, the compressed bytes, stream end and footer follow
            // in that order.
            base.WriteHeader(stream);
            dict_.WriteTo(stream);

            // ストリーム処理開始
            stream.WriteLine(StringTable.GetString212());

            // データ部
            stream_.Position = 0;
            // Position is reset just before, so the whole compressed stream is read into one
            // buffer.
            byte[] buff = new byte[stream_.Length];
            stream_.Read(buff, 0, buff.Length);
            stream.Write(buff, 0, buff.Length);

            // ストリーム処理終了
            stream.WriteLine(StringTable.GetString298());

            // endobj
            WriteFooter(stream);
        }

        /// <summary>
        /// Stringifies the.
        /// </summary>
        /// <param name = "f">The f<see cref = "float"/></param>
        /// <returns>The <see cref = "string"/></returns>
        public static string FormatNumber(float f) {
            // InvariantCulture keeps '.' as the decimal separator under any thread culture, giving
            // 0.5 rather than 0,5.
            return f.ToString(StringTable.GetString299(), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// テキストが16進文字コードに変換できるか検証する。
        /// </summary>
        /// <param name = "text">テキスト</param>
        /// <param name = "pdfFont">Pdfフォント情報</param>
        private static void ValidateLegacyText(string text, PdfFont pdfFont) {
            // Encodes and discards the result, only to raise ArgumentException for text the font
            // cannot encode; both table strings are stripped first, as DrawString does.
            EscapeText(text.Replace(StringTable.GetString004(), StringTable.GetString003()).Replace(StringTable.GetString005(), StringTable.GetString003()), pdfFont);
        }

        /// <summary>
        /// テキストを16進文字コードに置き換える。
        /// </summary>
        /// <param name = "text">テキスト</param>
        /// <param name = "pdfFont">Pdfフォント情報</param>
        private static string EscapeText(string text, PdfFont pdfFont) {
            // 埋め込みフォントは自身で符号化する
            if (pdfFont is EmbeddedCidFont)
                return ((EmbeddedCidFont)pdfFont).EncodeText(text);

            // 欧文フォントに対して、文字列全体を cp1252 で16進文字コードのString化を行う
            if (pdfFont.EncodingName != null && pdfFont.EncodingName.ToString() == StringTable.GetString300()) {
                byte[] us_ascii_code;
                try {
                    // Code page 1252 with exception fallbacks: a character outside it throws
                    // EncoderFallbackException, which is rethrown as ArgumentException naming the
                    // base font.
                    us_ascii_code = System.Text.Encoding.GetEncoding(1252, System.Text.EncoderFallback.ExceptionFallback, System.Text.DecoderFallback.ExceptionFallback).GetBytes(text);
                }
                catch (System.Text.EncoderFallbackException ex) {
                    throw new System.ArgumentException(StringTable.GetString301() + pdfFont.BaseFont?.ToString() + StringTable.GetString302(), ex);
                }

                // Pdf文字列に置き換える
                System.Text.StringBuilder hexa_String = new System.Text.StringBuilder();
                foreach (Byte c in us_ascii_code) {
                    // Each byte is appended in hexadecimal form through the table format string.
                    hexa_String.Append(c.ToString(StringTable.GetString303()));
                }

                // 16進文字列を返す
                return hexa_String.ToString();
            } else {
                byte[] code;
                try {
                    // Any other encoding name goes through code page 932, also with exception
                    // fallbacks.
                    code = System.Text.Encoding.GetEncoding(932, System.Text.EncoderFallback.ExceptionFallback, System.Text.DecoderFallback.ExceptionFallback).GetBytes(text);
                }
                catch (System.Text.EncoderFallbackException ex) {
                    throw new System.ArgumentException(StringTable.GetString301() + pdfFont.BaseFont?.ToString() + StringTable.GetString304(), ex);
                }

                // Pdf文字列に置き換える
                System.Text.StringBuilder hexString = new System.Text.StringBuilder();
                foreach (Byte c in code) {
                    hexString.Append(c.ToString(StringTable.GetString303()));
                }

                // 16進文字列を返す
                return hexString.ToString();
            }
        }

        /// <summary> テキストをShift_JISの16進文字列に置き換える。 </summary>
        /// <param name="text">テキスト</param>
        public static string EncodeShiftJis(string text) {
            System.Text.StringBuilder unicode_encode_iov = new System.Text.StringBuilder();
            // No exception fallback here: characters the encoding cannot hold are replaced by its
            // default fallback instead of throwing.
            byte[] h_native_html_xhtml_form_us_ascii = System.Text.Encoding.GetEncoding(932).GetBytes(text);

            for (int j = 0; j < h_native_html_xhtml_form_us_ascii.Length; j++) {
                unicode_encode_iov.Append(h_native_html_xhtml_form_us_ascii[j].ToString(StringTable.GetString303()));
            }

            // 文字列生成および返却処理
            return unicode_encode_iov.ToString();
        }
    }
    
}
