/*
 * Draws a Code93 symbol from a string. The characters are upper-cased and each one is looked up in
 * asc to select a six-digit pattern in ptn; two check characters follow, and start and stop
 * patterns frame the symbol. Output goes onto a caller's SKCanvas when no image path is in effect,
 * or onto a new surface that SaveRotateImage writes to a file and ImageStream, or into SVG text.
 * Public Draw, DrawDelicate and DrawDirect store their arguments in shared fields and then call a
 * private routine that reads them, so calls on one instance must not overlap. Draw forwards to
 * DrawDirect.
 */
using SkiaSharp;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// SkiaSharpでCode93バーコードを描画する。
    /// </summary>
    public class Code93 : IBarCodeSkia
    {
        /// <summary>
        /// Placement and size of the current draw, written by the public draw methods and read by
        /// the private routines; in file mode pX and pY are reset to 0 so the barcode starts at the
        /// image's corner.
        /// </summary>
        float pX;
        float pY;
        float pWidth;
        float pHeight;
        Common cm;

        /// <summary>
        /// The canvas constructor sets this to a wrapper around the caller's canvas; the file
        /// constructors leave it null. Each file-mode draw assigns a fresh surface here and
        /// afterwards puts back the previous value.
        /// </summary>
        MauiGraphics pG = null;
        PelriraFont pFont = null;
        /// <summary>
        /// Font size scaled by PelriraFont.FontScale, used only to shorten the spread of evenly
        /// spaced text; the TextFont setter recomputes it from the new font.
        /// </summary>
        float sizeinPoint = 12f * PelriraFont.FontScale;


        /// <summary>
        /// Narrowest module width; DrawDelicate sets it from its argument, while DrawDirect first
        /// sets 1 and then replaces it with the width derived in its measuring pass.
        /// </summary>
        float pMinLineWidth = 2;
        string pCode = "";
        /// <summary>
        /// When true, text is printed below the bars, covering only the data characters and never
        /// the check, start or stop patterns.
        /// </summary>
        bool pTw = true;
        /// <summary>
        /// Chooses the text layout: true spreads the characters evenly across the barcode width,
        /// false puts each one at the left edge of its own bar pattern.
        /// </summary>
        bool pKintou = true;
        float pAngle = 0;
        string pFilePath;
        MemoryStream _imageStream;
        float _scale = 1f;
        bool pDispStartStopCode = false;
        /// <summary>
        /// When true, DrawDirect keeps the fractional line width it derives; when false that width
        /// is truncated to a whole number. Draw sets it to true and leaves it set.
        /// </summary>
        bool pJustWidth = false;

        /// <summary>
        /// Extra width added per unit to each bar (Kuro) or space (Shiro); DrawDelicate and
        /// DrawDirect apply it, pDraw and the SVG output do not.
        /// </summary>
        float pKuroBarChousei = 0f;
        float pShiroBarChousei = 0f;

        /// <summary>
        /// _imgFilePath is fixed by the constructor, and pImgFilePath is the path chosen for the
        /// current call. A null pImgFilePath means canvas mode; any non-null value, including the
        /// empty string from the parameterless constructors, means file mode.
        /// </summary>
        string _imgFilePath = null;
        string pImgFilePath = null;
        SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;
        #region "data"
        /// <summary>
        /// Lookup order for data and check characters: a character's index here selects the ptn
        /// entry at the same index, and both hold 47 entries. A character that is not found throws
        /// errCode93BadChar.
        /// </summary>
        string asc = @"0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%<>?!";

        //[文字]=バー1-スペース1-バー2-スペース2-バー3-スペース3
        string[] ptn = { "131112", "111213", "111312", "111411", "121113", "121212", "121311", "111114", "131211", "141111"   //"0","1","2","3","4","5","6","7","8","9"
                             ,"211113","211212","211311" ,"221112","221211", "231111" ,"112113" ,"112212" ,"112311" ,"122112"   //"A","B","C","D","E","F","G","H","I","J"
                             ,"132111","111123","111222" ,"111321","121122", "131121" ,"212112" ,"212211" ,"211122" ,"211221"   //"K","L","M","N","O","P","Q","R","S","T"
                             ,"221121","222111","112122" ,"112221","122121", "123111" ,"121131" ,"311112" ,"311211" ,"321111"   //"U","V","W","X","Y","Z","-","."," ","$"
                             ,"112131","113121","211131" ,"121221","312111", "311121" ,"122211"                                 //"/","+","%"
                        };
        /// <summary>
        /// Start and stop patterns use the same bar-space alternation; the draw loops read six
        /// digits of ptnStart and seven of ptnStop, so the stop pattern ends on a bar.
        /// </summary>
        string ptnStart = "111141";
        string ptnStop = "1111411";
        #endregion

        /// <summary>
        /// Background fill passed to SaveRotateImage and written as the SVG background rectangle;
        /// canvas-mode drawing never fills it.
        /// </summary>
        private SKColor _backColor = SKColors.Transparent;
        private SKColor _foreColor = SKColors.Black;
        /// <summary>
        /// Initializes a Code93 for direct drawing onto the supplied <see cref="SKCanvas"/>.
        /// </summary>
        /// <param name="canvas">SkiaSharpの <see cref="SKCanvas"/>。</param>
        public Code93(SKCanvas canvas)
        {
            // Canvas mode: _imgFilePath stays null, so each draw paints directly on this wrapper
            // at the caller's x and y instead of allocating its own surface.
            pG = new MauiGraphics(canvas);
            cm = new Common();
            cm.dpi = 96;
            _imgFilePath = null;
        }

        /// <summary>
        /// Initializes a Code93 that will be rendered to an image file.
        /// </summary>
        /// <param name="imgFilePath">結果画像の保存先ファイルパス。</param>
        /// <param name="imgFormat">Skiaの <see cref="SKEncodedImageFormat"/>。</param>
        public Code93(string imgFilePath, SKEncodedImageFormat imgFormat)
        {
            cm = new Common();
            // File mode starts at 600 dpi and ImgDpi can change it; a draw replaces a dpi of 0
            // with 96 only for the duration of that call.
            cm.dpi = 600;
            _imgFilePath = imgFilePath;
            _imgFormat = imgFormat;
        }

        /// <summary>
        /// Initializes a Code93 that renders to a memory stream with the given image format (empty path).
        /// </summary>
        /// <param name="imgFormat">出力画像形式。</param>
        public Code93(SKEncodedImageFormat imgFormat) : this("", imgFormat)
        {
        }

        /// <summary>
        /// Initializes a Code93 that renders to a PNG memory stream.
        /// </summary>
        public Code93() : this(SKEncodedImageFormat.Png)
        {
        }
        /// <summary>背景色(SKColor)。</summary>
        public SKColor BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        /// <summary>前景色(SKColor)。</summary>
        public SKColor ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; }
        }

        /// <summary>バーコードの下に文字を表示するかどうか。</summary>
        public bool TextWrite
        {
            get { return pTw; }
            set { pTw = value; }
        }

        /// <summary>文字を均等配置するかどうか。</summary>
        public bool TextKintou
        {
            get { return pKintou; }
            set { pKintou = value; }
        }

        /// <summary>文字フォント（Pelrira.BarCode.Skia.PelriraFont）。</summary>
        public PelriraFont TextFont
        {
            get { return pFont; }
            set
            {
                pFont = value;
                // Keeps sizeinPoint in step with the font, so the even-spacing calculation
                // subtracts the new character size.
                sizeinPoint = pFont.Size * PelriraFont.FontScale;
            }
        }

        /// <summary>回転角度(度)。</summary>
        public float RotateAngle
        {
            get { return pAngle; }
            set { pAngle = value; }
        }

        /// <summary>DrawDirectで線幅を整数に丸めず指定幅に合わせるかどうか。</summary>
        public bool JustWidthInDrawDirect
        {
            get { return pJustWidth; }
            set { pJustWidth = value; }
        }

        internal float DrawScale
        {
            get { return _scale; }
            set { _scale = value; }
        }
        #region "other parameters"
        /// <summary>スタートコード・ストップコードを表示するかどうか。</summary>
        public bool DispStartStopCode
        {
            get { return pDispStartStopCode; }
            set { pDispStartStopCode = value; }
        }
        /// <summary>黒バーの補正値(単位幅ごとに加算)。</summary>
        public float KuroBarChousei
        {
            get { return pKuroBarChousei; }
            set { pKuroBarChousei = value; }
        }

        /// <summary>黒バーの補正値(KuroBarChouseiと同義)。</summary>
        public float BlackBarAdjusterByDot
        {
            // Alias over pKuroBarChousei, so a value set through either property is seen by both;
            // WhiteBarAdjusterByDot does the same for pShiroBarChousei.
            get { return pKuroBarChousei; }
            set { pKuroBarChousei = value; }
        }

        /// <summary>白バーの補正値(単位幅ごとに加算)。</summary>
        public float ShiroBarChousei
        {
            get { return pShiroBarChousei; }
            set { pShiroBarChousei = value; }
        }

        /// <summary>白バーの補正値(ShiroBarChouseiと同義)。</summary>
        public float WhiteBarAdjusterByDot
        {
            get { return pShiroBarChousei; }
            set { pShiroBarChousei = value; }
        }

        /// <summary>出力画像のストリーム。</summary>
        public MemoryStream ImageStream
        {
            get { return _imageStream; }
            set { _imageStream = value; }
        }

        /// <summary>出力画像のBase64文字列(<code>ImageStream</code>から生成)。</summary>
        public string ImageBase64
        {
            get
            {
                // No file-mode draw has produced a stream yet, so there is nothing to encode.
                if (_imageStream == null)
                {
                    return string.Empty;
                }
                // Rewinds the shared stream so later readers start from the beginning; ToArray
                // copies the whole buffer into the Base64 text.
                _imageStream.Position = 0;
                byte[] data = _imageStream.ToArray();
                return Convert.ToBase64String(data);
            }
        }

        /// <summary>出力画像のDPI(dots per inch)。</summary>
        public float ImgDpi
        {
            // Forwards straight to cm.dpi; file-mode draws may change it during a call but put the
            // earlier clone back afterwards.
            get { return cm.dpi; }
            set { cm.dpi = value; }
        }
        #endregion

        #region "draw"
        /// <summary>指定幅に合わせてバーコードを描画する。</summary>
        /// <param name="code">バーコードにする文字列。</param>
        /// <param name="x">描画開始X位置(点)。</param>
        /// <param name="y">描画開始Y位置(点)。</param>
        /// <param name="width">バーコードの幅(点)。</param>
        /// <param name="height">バーコードの高さ(点)。</param>
        public void Draw(string code, float x, float y, float width, float height)
        {
            Draw(code, x, y, width, height, null);
        }

        /// <summary>指定幅に合わせてバーコードを描画する。保存画像ファイルを別ファイル名にしたい時。</summary>
        /// <param name="code">バーコードにする文字列。</param>
        /// <param name="x">描画開始X位置(点)。</param>
        /// <param name="y">描画開始Y位置(点)。</param>
        /// <param name="width">バーコードの幅(点)。</param>
        /// <param name="height">バーコードの高さ(点)。</param>
        /// <param name="imgFilePath">保存画像ファイルパス。nullならコンストラクタのパスを使用。</param>
        public void Draw(string code, float x, float y, float width, float height, string imgFilePath)
        {
            // Draw is DrawDirect with exact-width sizing. The flag stays true afterwards, so later
            // DrawDirect calls on this instance also keep fractional widths until
            // JustWidthInDrawDirect is set back to false.
            pJustWidth = true;
            DrawDirect(code, x, y, width, height, imgFilePath);
        }
        /// <summary>
        /// Renders onto an off-screen bitmap at four pixels per narrow unit, then hands it to
        /// DrawImage to be scaled into pWidth by pHeight at pX, pY. Text positions are mapped from
        /// bitmap units into that target width. pX, pY, pWidth, pHeight, pCode and pImgFilePath
        /// must be set before the call.
        /// </summary>
        private void pDraw()
        {
            // 試用期限チェック
            if (cm.flgDateOut)
            {
                throw (new Exception("試用期間が終了しています。"));
            }
            // ライセンスチェック
            if (cm.flgStopLicense)
            {
                throw (new Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));
            }

            // Upper-casing lets lower-case input match asc, which holds only capitals; any other
            // character fails the lookup below.
            string code_data = pCode.ToUpper();
            float textHeight = 0;

            // In file mode the new surface is sized to the barcode plus a text strip equal to the
            // font size, or 12 with no font; without TextWrite the strip is 0.
            if (pImgFilePath != null)
            {
                if (TextWrite)
                {
                    textHeight = 12;
                    if (pFont != null) textHeight = pFont.Size;
                }
                pG = new MauiGraphics((int)pWidth, (int)(pHeight + textHeight));
            }
            else if (pAngle != 0)
            {
                // Canvas-mode rotation pivots on the barcode's bottom-left corner and is paired
                // with RestoreState at the end.
                pG.Rotate(pX, pY + pHeight, pAngle);
            }

            // ***defining all needed varibiabless***

            //narrow(幅の狭い)部分の厚さの単位
            float narrow = 4.0F;
            // Single narrow-unit width used both to measure and to draw the bitmap; every pattern
            // digit is multiplied by it.
            float[] limitaion = { narrow };
            //画像の幅
            float width2 = 0;
            //スタートコード
            width2 += limitaion[0] * 9;
            // This pass only measures and validates, so a character not in asc throws before the
            // bitmap exists. Nine units are reserved for the start pattern, for each character and
            // for each check character, and ten for the stop pattern.
            for (int i = 0; i < code_data.Length; i++)
            {
                string code1 = code_data.Substring(i, 1);
                int digit1 = asc.IndexOf(code1);
                if (digit1 == -1)
                {
                    throw new errCode93BadChar(code1);
                }
                width2 += limitaion[0] * 9;
            }
            //チェック
            width2 += limitaion[0] * 9;
            width2 += limitaion[0] * 9;
            //ストップコード
            width2 += limitaion[0] * 10;

            int height2 = (int)pHeight;
            // The bitmap is exactly as wide as the measured units; for example, 5 characters give
            // (9 + 45 + 18 + 10) × 4 = 328 pixels.
            var bmp = new MauiGraphics((int)width2, height2);

            int kank_strt = 0;
            int kank_stop = code_data.Length; //BASIC CODE
            // Holds the bitmap x at which each data character's pattern starts; it is filled only
            // for per-character text placement.
            float[] tene_jisa = new float[code_data.Length];

            // From here width2 is reused as the drawing cursor, so after the stop pattern it ends
            // at the drawn width used for text scaling.
            width2 = 0;

            // drawing start code

            for (int i = 0; i < 6; i++)
            {
                int a = int.Parse(ptnStart.Substring(i, 1));

                // Even pattern positions are bars and are filled; odd positions are spaces, which
                // only advance the cursor by their unit count.
                if (i % 2 == 0)
                {
                    bmp.FillRectangle(_foreColor, new RectangleF(width2, 0, limitaion[0] * (a), height2));
                }
                width2 += limitaion[0] * (a);
            }

            // drawing data

            int text_y = 0;

            for (int c = 0; c < code_data.Length; c++)
            {
                if (pTw)
                {
                    if (pKintou == false)
                    {
                        if (c >= kank_strt && c < kank_stop)
                        {
                            // Records the cursor before the character's bars are drawn, so its
                            // text starts at the pattern's left edge.
                            tene_jisa[text_y] = width2;
                            text_y++;
                        }
                    }
                }

                string code1 = code_data.Substring(c, 1);
                int digit1 = asc.IndexOf(code1);

                for (int i = 0; i < 6; i++)
                {
                    int a = int.Parse(ptn[digit1].Substring(i, 1));

                    if (i % 2 == 0)
                    {
                        bmp.FillRectangle(_foreColor, new RectangleF(width2, 0, limitaion[0] * (a), height2));
                    }
                    width2 += limitaion[0] * (a);
                }
            }

            // drawing check digits

            CheckDigit cd = new CheckDigit();

            // First check character, derived from the data; its string form must be found in asc,
            // or errCode93BadChar is thrown.
            string C1 = cd.GetModulus47(code_data, 20).ToString();

            int digit = asc.IndexOf(C1);
            if (digit == -1)
            {
                throw new errCode93BadChar(C1);
            }
            for (int i = 0; i < 6; i++)
            {
                int a = int.Parse(ptn[digit].Substring(i, 1));

                if (i % 2 == 0)
                {
                    bmp.FillRectangle(_foreColor, new RectangleF(width2, 0, limitaion[0] * (a), height2));
                }
                width2 += limitaion[0] * (a);
            }

            cd = new CheckDigit();
            // The second check character covers the data plus C1, so C1 must be computed first.
            string C2 = cd.GetModulus47(code_data + C1, 15).ToString();

            digit = asc.IndexOf(C2);
            if (digit == -1)
            {
                throw new errCode93BadChar(C2);
            }
            for (int i = 0; i < 6; i++)
            {
                int a = int.Parse(ptn[digit].Substring(i, 1));

                if (i % 2 == 0)
                {
                    bmp.FillRectangle(_foreColor, new RectangleF(width2, 0, limitaion[0] * (a), height2));
                }
                width2 += limitaion[0] * (a);
            }

            // drawing stop code

            for (int i = 0; i < 7; i++)
            {
                int a = int.Parse(ptnStop.Substring(i, 1));

                if (i % 2 == 0)
                {
                    bmp.FillRectangle(_foreColor, new RectangleF(width2, 0, limitaion[0] * (a), height2));
                }
                width2 += limitaion[0] * (a);
            }

            // drawing plain text below bottom;

            MemoryStream vo = pG.DrawImage(bmp, pX, pY, pWidth, pHeight, _imgFilePath, 0f);

            // height2 becomes pHeight rounded, so the text y scale factor pHeight / height2 stays
            // close to 1.
            height2 = Convert.ToInt32(pHeight);

            if (pTw)
            {
                if (pKintou == false)
                {
                    for (int i = kank_strt; i < kank_stop; i++)
                    {
                        // Scales the bitmap x into the target. For example, a character starting
                        // at bitmap x 36 in a 328-pixel bitmap drawn 164 points wide lands at pX +
                        // 18.
                        pG.DrawString(code_data.Substring(i, 1), pFont
                            , _foreColor
                            , pX + ((tene_jisa[i] * pWidth) / width2)
                            , pY + (height2 + cm.CmTo(pG, 0.01f)) * pHeight / height2);
                    }
                }
                else
                {
                    // Even spacing splits the width, less one character's size and a 0.1 cm
                    // margin, into len − 1 gaps; Math.Max keeps a single character from dividing
                    // by zero. For example, width 200, conversions of 16 and 4 and five characters
                    // give a step of 45.
                    float plussab = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / Math.Max(1, code_data.Length - 1);
                    for (int i = kank_strt; i < kank_stop; i++)
                    {
                        pG.DrawString(code_data.Substring(i, 1), pFont
                            , _foreColor
                            , pX + i * plussab + (cm.CmTo(pG, 0.05f))
                            , pY + (height2 + cm.CmTo(pG, 0.01f)) * pHeight / height2);
                    }
                }
            }

            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));
            if (pImgFilePath != null)
            {
                // File mode writes the surface with rotation, background and text strip, passing
                // along the stream from DrawImage. The result lands in _imageStream for
                // ImageStream and ImageBase64.
                pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, textHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, vo);
            }
            else if (pAngle != 0)
            {
                // Pairs with the earlier Rotate call; both run only in canvas mode with a non-zero
                // angle.
                pG.RestoreState();
            }
        }
        /// <summary>最小線幅を指定してバーコードを描画する。</summary>
        /// <param name="code">バーコードにする文字列。</param>
        /// <param name="x">描画開始X位置(点)。</param>
        /// <param name="y">描画開始Y位置(点)。</param>
        /// <param name="minLineWidth">最も細い線の線幅(点)。</param>
        /// <param name="height">バーコードの高さ(点)。</param>
        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height)
        {
            DrawDelicate(code, x, y, minLineWidth, height, null);
        }

        /// <summary>最小線幅を指定してバーコードを描画する。保存画像ファイルを別ファイル名にしたい時。</summary>
        /// <param name="code">バーコードにする文字列。</param>
        /// <param name="x">描画開始X位置(点)。</param>
        /// <param name="y">描画開始Y位置(点)。</param>
        /// <param name="minLineWidth">最も細い線の線幅(点)。</param>
        /// <param name="height">バーコードの高さ(点)。</param>
        /// <param name="imgFilePath">保存画像ファイルパス。nullならコンストラクタのパスを使用。</param>
        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath )
        {
            // Holds a copy of the settings taken before a file-mode draw changes them, so the
            // instance's dpi is unchanged afterwards.
            Common cmOld = null;


            pX = x;
            pY = y;
            pCode = code;
            pMinLineWidth = minLineWidth;
            pHeight = height;
            // The per-call path overrides the constructor's path, and null keeps the constructor's
            // choice, so a canvas-mode instance can still save a file for a single call.
            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }


            if (pImgFilePath != null)
            {
                // Cloned before dpi may be changed to 96 and restored after drawing.
                cmOld = cm.Clone();

                if (cm.dpi == 0)
                {
                    cm.dpi = 96;
                }

                // In file mode x and y are ignored, and the barcode starts at the corner of the
                // new image.
                pX = 0;
                pY = 0;
            }
            // savedG keeps the canvas wrapper, or null, so it can be restored after the file-mode
            // routine replaces pG.
            MauiGraphics savedG = pG;
            pDrawDelicate();

            if (pImgFilePath != null)
            {
                cm = cmOld;
                pG = savedG;
            }
        }
        /// <summary>
        /// Draws straight onto the current surface, with each unit as wide as pMinLineWidth plus
        /// the matching adjuster, so the total width follows from the code length rather than from
        /// a requested width. Text is placed per character while the bars are drawn, or spread
        /// evenly after the stop pattern. In file mode the saved width is the final cursor
        /// position.
        /// </summary>
        private void pDrawDelicate()
        {
            // 試用期限チェック
            if (cm.flgDateOut)
            {
                throw (new Exception("試用期間が終了しています。"));
            }
            // ライセンスチェック
            if (cm.flgStopLicense)
            {
                throw (new Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));
            }

            string code_data = pCode.ToUpper();
            float textHeight = 0;

            if (pImgFilePath != null)
            {
                if (TextWrite)
                {
                    textHeight = 12;
                    if (pFont != null) textHeight = pFont.Size;
                }
                // The working bitmap is at least 1024 square and is widened to fit the barcode.
                // Only the measured barcode width is passed on when saving.
                float maxModuleWidth = pMinLineWidth + Math.Max(0f, Math.Max(KuroBarChousei, ShiroBarChousei));
                // (9 × (n + 3) + 10) units covers the start pattern, n characters, two check
                // characters and the stop pattern. For example, 100 characters at module 2 with
                // adjuster 0.5 need 937 × 2.5 = 2342.5, rounded up to 2343, while short codes get
                // the 1024 minimum; negative adjusters are ignored here.
                int bmpWidth = Math.Max(1024, (int)Math.Ceiling((9 * (code_data.Length + 3) + 10) * maxModuleWidth));
                pG = new MauiGraphics(bmpWidth, 1024);
            }
            else if (pAngle != 0)
            {
                pG.Rotate(pX, pY + pHeight, pAngle);
            }

            
            // ***defining all needed varibiabless***

            //細いバーの幅
            float width2_float = pMinLineWidth + KuroBarChousei;

            //太いバーの幅
            float width_multi_float = (pMinLineWidth * 2.5f) + KuroBarChousei;

            //細いスペースの幅
            float width2_float_blank = pMinLineWidth + ShiroBarChousei;

            //太いスペースの幅
            float width_multi_float_blank = (pMinLineWidth * 2.5f) + ShiroBarChousei;

            if (!((pMinLineWidth % 2) == 0))
            {
                width_multi_float = (pMinLineWidth * 3) + KuroBarChousei;
                width_multi_float_blank = (pMinLineWidth * 3f) + ShiroBarChousei;
            }

            // Only index 0 (bar unit) and index 2 (space unit) are read below, so every pattern
            // digit is drawn as that many narrow units.
            float[] limitaion_float = { width2_float, width2_float, width2_float_blank, width2_float_blank };

            int kank_strt = 0;
            int kank_stop = code_data.Length; //BASIC CODE
            // ************************

            // drawing start code

            float width2_float_stcnondef = 0;

            for (int i = 0; i < 6; i++)
            {
                int a = int.Parse(ptnStart.Substring(i, 1));

                if (i % 2 == 0)
                {
                    // Bars advance the cursor by the bar unit and spaces by the space unit, so the
                    // adjusters accumulate per unit; for example, a 3-unit bar at module 2 with
                    // adjuster 0.5 is 7.5 wide.
                    pG.FillRectangle(_foreColor, new RectangleF(pX + width2_float_stcnondef, pY, limitaion_float[0] * (a), pHeight));
                    width2_float_stcnondef += limitaion_float[0] * (a);
                }
                else
                {
                    width2_float_stcnondef += limitaion_float[2] * (a);
                }
            }

            // drawing data

            int digit1 = -1;

            for (int c = 0; c < code_data.Length; c++)
            {
                if (pTw)
                {
                    if (pKintou == false)
                    {
                        if (c >= kank_strt && c < kank_stop)
                        {
                            // Per-character text starts at the cursor, at the left edge of the
                            // pattern about to be drawn, 0.01 cm below the bars.
                            pG.DrawString(code_data.Substring(c, 1), pFont
                                , _foreColor
                                , pX + width2_float_stcnondef
                                , pY + pHeight + (cm.CmTo(pG, 0.01f)));
                        }
                    }
                }

                string code1 = code_data.Substring(c, 1);
                // Validation happens while drawing, so an invalid character throws after the
                // earlier bars are already painted on the surface.
                digit1 = asc.IndexOf(code1);
                if (digit1 == -1)
                {
                    throw new errCode93BadChar(code1);
                }

                for (int i = 0; i < 6; i++)
                {
                    int a = int.Parse(ptn[digit1].Substring(i, 1));

                    if (i % 2 == 0)
                    {
                        pG.FillRectangle(_foreColor, new RectangleF(pX + width2_float_stcnondef, pY, limitaion_float[0] * (a), pHeight));
                        width2_float_stcnondef += limitaion_float[0] * a;
                    }
                    else
                    {
                        width2_float_stcnondef += limitaion_float[2] * a;
                    }
                }
            }

            // drawing check digits

            CheckDigit cd = new CheckDigit();

            // Check characters follow the data: C1 comes from the data alone and C2 from the data
            // plus C1, and each is checked against asc before drawing.
            string C1 = cd.GetModulus47(code_data, 20).ToString();

            digit1 = asc.IndexOf(C1);
            if (digit1 == -1)
            {
                throw new errCode93BadChar(C1);
            }
            for (int i = 0; i < 6; i++)
            {
                int a = int.Parse(ptn[digit1].Substring(i, 1));

                if (i % 2 == 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(pX + width2_float_stcnondef, pY, limitaion_float[0] * (a), pHeight));
                    width2_float_stcnondef += limitaion_float[0] * a;
                }
                else
                {
                    width2_float_stcnondef += limitaion_float[2] * a;
                }
            }

            cd = new CheckDigit();
            string C2 = cd.GetModulus47(code_data + C1, 15).ToString();

            digit1 = asc.IndexOf(C2);
            if (digit1 == -1)
            {
                throw new errCode93BadChar(C2);
            }
            for (int i = 0; i < 6; i++)
            {
                int a = int.Parse(ptn[digit1].Substring(i, 1));

                if (i % 2 == 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(pX + width2_float_stcnondef, pY , limitaion_float[0] * (a), pHeight));
                    width2_float_stcnondef += limitaion_float[0] * a;
                }
                else
                {
                    width2_float_stcnondef += limitaion_float[2] * a;
                }
            }

            // drawing stop code

            for (int i = 0; i < 7; i++)
            {
                int a = int.Parse(ptnStop.Substring(i, 1));

                if (i % 2 == 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(pX + width2_float_stcnondef, pY, limitaion_float[0] * (a), pHeight));
                    width2_float_stcnondef += limitaion_float[0] * a;
                }
                else
                {
                    width2_float_stcnondef += limitaion_float[2] * a;
                }
            }

            if (pTw)
            {
                if (pKintou)
                {
                    // Even spacing uses the final cursor position as the width, since this mode
                    // has no requested width.
                    float plussab = (width2_float_stcnondef - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / Math.Max(1, code_data.Length - 1);
                    for (int i = kank_strt; i < kank_stop; i++)
                    {
                        pG.DrawString(code_data.Substring(i, 1), pFont
                            , _foreColor
                            , (i) * plussab + pX + (cm.CmTo(pG, 0.05f))
                            , pY + pHeight + (cm.CmTo(pG, 0.01f)));
                    }
                }
            }

            // drawing plain text below bottom;

            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

            if (pImgFilePath != null)
            {
                // Truncation drops the fractional part of the cursor; for example, a cursor at
                // 205.7 passes 205.
                pG.SaveRotateImage(pAngle, pG.Context, (int)(width2_float_stcnondef), pHeight, textHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
            }
            else if (pAngle != 0)
            {
                pG.RestoreState();
            }
        }
        /// <summary>指定幅に合わせてバーコードを描画する。JustWidthInDrawDirectがfalseなら線幅は整数に丸める。</summary>
        /// <param name="code">バーコードにする文字列。</param>
        /// <param name="x">描画開始X位置(点)。</param>
        /// <param name="y">描画開始Y位置(点)。</param>
        /// <param name="width">バーコードの幅(点)。</param>
        /// <param name="height">バーコードの高さ(点)。</param>
        public void DrawDirect(string code, float x, float y, float width, float height)
        {
            DrawDirect(code, x, y, width, height, null);
        }

        /// <summary>指定幅に合わせてバーコードを描画する。保存画像ファイルを別ファイル名にしたい時。</summary>
        /// <param name="code">バーコードにする文字列。</param>
        /// <param name="x">描画開始X位置(点)。</param>
        /// <param name="y">描画開始Y位置(点)。</param>
        /// <param name="width">バーコードの幅(点)。</param>
        /// <param name="height">バーコードの高さ(点)。</param>
        /// <param name="imgFilePath">保存画像ファイルパス。nullならコンストラクタのパスを使用。</param>
        public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath )
        {
            Common cmOld = null;

            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }

            if (pImgFilePath != null)
            {
                cmOld = cm.Clone();

                if ((cm.dpi) == 0)
                {
                    cm.dpi = 96;
                }

                // Width and height are stored in both branches; only the origin differs between
                // file mode and canvas mode.
                pX = 0;
                pY = 0;
                pHeight = height;
                pWidth = width;
            }
            else
            {
                pX = x;
                pY = y;
                pHeight = height;
                pWidth = width;
            }

            pCode = code;
            // Starting value; pDrawDirect replaces it with the width derived from pWidth in its
            // measuring pass.
            pMinLineWidth = 1;

            // An empty code draws and saves nothing, so ImageStream keeps its previous value; this
            // return comes after the shared fields are already updated.
            if (pCode == "") return;

            MauiGraphics savedG = pG;
            pDrawDirect();
            // In file mode the surface allocated by pDrawDirect is dropped and the caller's
            // surface restored, while the saved image stays in ImageStream.
            if (pImgFilePath != null)
            {
                cm = cmOld;
                pG = savedG;
            }
        }
        /// <summary>
        /// Walks the patterns twice. Pass 0 draws nothing and uses unit widths to count the total
        /// units and the bar and space units; from these it solves pMinLineWidth so the symbol fits
        /// pWidth. Pass 1 draws the bars and text with that width. Because pass 0 validates every
        /// character, a bad code throws before anything is painted.
        /// </summary>
        private void pDrawDirect()
        {
            // 試用期限チェック
            if (cm.flgDateOut)
            {
                throw (new Exception("試用期間が終了しています。"));
            }
            // ライセンスチェック
            if (cm.flgStopLicense)
            {
                throw (new Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));
            }

            string code_data = pCode.ToUpper();
            float textHeight = 0;

            if (pImgFilePath != null)
            {
                if (TextWrite)
                {
                    textHeight = 12;
                    if (pFont != null) textHeight = pFont.Size;
                }
                pG = new MauiGraphics((int)pWidth, (int)(pHeight + textHeight));
            }
            else if (pAngle != 0)
            {
                pG.Rotate(pX, pY + pHeight, pAngle);
            }

            //細いバーの幅
            float width2_float = pMinLineWidth + KuroBarChousei;

            //太いバーの幅
            float width_multi_float = (pMinLineWidth * 2.5f) + KuroBarChousei;

            //細いスペースの幅
            float width2_float_blank = pMinLineWidth + ShiroBarChousei;

            //太いスペースの幅
            float width_multi_float_blank = (pMinLineWidth * 2.5f) + ShiroBarChousei;

            if (!this.pJustWidth)
            {
                if (!((pMinLineWidth % 2) == 0))
                {
                    width_multi_float = (pMinLineWidth * 3) + KuroBarChousei;
                    width_multi_float_blank = (pMinLineWidth * 3) + ShiroBarChousei;
                }
            }

            float[] limitaion_float = { width2_float, width_multi_float, width2_float_blank, width_multi_float_blank };

            int kank_strt = 0;
            int kank_stop = code_data.Length; //BASIC CODE
            // ************************

            float width3_float = 0;


            // drawing data

            for (int w = 0; w < 2; w++)
            {
                // Pass 0 sets both bar and space units to 1, so width3_float ends as the plain
                // unit count, equal to widthCal + widthCalBlank.
                if (w == 0)
                {   //1回目は単位幅で全体の幅を計算する
                    width2_float = 1;
                    width2_float_blank = 1;
                    width_multi_float = 2.5f;
                    width_multi_float_blank = 2.5f;

                    if (!this.pJustWidth)
                    {
                        if (!((pMinLineWidth % 2) == 0))
                        {
                            width_multi_float = 3;
                            width_multi_float_blank = 3;
                        }
                    }
                }
                else
                {   //2回目は計算した線幅で描画する
                    // Pass 1 rebuilds the widths from the solved pMinLineWidth, with the adjusters
                    // added per unit.
                    width2_float = pMinLineWidth + KuroBarChousei;

                    //太いバーの幅
                    width_multi_float = (pMinLineWidth * 2.5f) + KuroBarChousei;

                    //細いスペースの幅
                    width2_float_blank = pMinLineWidth + ShiroBarChousei;

                    //太いスペースの幅
                    width_multi_float_blank = (pMinLineWidth * 2.5f) + ShiroBarChousei;

                    if (!this.pJustWidth)
                    {
                        if (!((pMinLineWidth % 2) == 0))
                        {
                            width_multi_float = (pMinLineWidth * 3) + KuroBarChousei;
                            width_multi_float_blank = (pMinLineWidth * 3) + ShiroBarChousei;
                        }
                    }
                }

                limitaion_float[0] = width2_float;
                limitaion_float[1] = width_multi_float;
                limitaion_float[2] = width2_float_blank;
                limitaion_float[3] = width_multi_float_blank;

                width3_float = 0;

                // Unit counts of bars and spaces, needed to subtract the adjusters' total
                // contribution before the line width is solved.
                int widthCal = 0;
                int widthCalBlank = 0;

                //2回目はぼかしなしで描画する
                if (w > 0) Util.BeginNoBlur(pG);

                // drawing start code

                for (int i = 0; i < 6; i++)
                {
                    int a = int.Parse(ptnStart.Substring(i, 1));

                    if (i % 2 == 0)
                    {
                        if (w > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + width3_float, pY, limitaion_float[0] * (a), pHeight));
                        }
                        width3_float += limitaion_float[0] * (a);
                        widthCal += a;
                    }
                    else
                    {
                        width3_float += limitaion_float[2] * (a);
                        widthCalBlank += a;
                    }
                }

                int digit1 = -1;

                for (int c = 0; c < code_data.Length; c++)
                {
                    if (w > 0)
                    {   //2回目だけ文字を描画する
                        if (pTw)
                        {
                            if (pKintou == false)
                            {
                                if (c >= kank_strt && c < kank_stop)
                                {
                                    // Pass 1 only: per-character text is placed at the cursor
                                    // before that character's bars are drawn.
                                    pG.DrawString(code_data.Substring(c, 1), pFont
                                        , _foreColor
                                        , pX + width3_float
                                        , pY + pHeight + (cm.CmTo(pG, 0.01f)));
                                }
                            }
                        }
                    }

                    string code1 = code_data.Substring(c, 1);
                    digit1 = asc.IndexOf(code1);
                    if (digit1 == -1)
                    {
                        throw new errCode93BadChar(code1);
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        int a = int.Parse(ptn[digit1].Substring(i, 1));

                        if (i % 2 == 0)
                        {
                            if (w > 0)
                            {
                                pG.FillRectangle(_foreColor, new RectangleF(pX + width3_float, pY, limitaion_float[0] * (a), pHeight));
                            }
                            width3_float += limitaion_float[0] * a;
                            widthCal += a;
                        }
                        else
                        {
                            width3_float += limitaion_float[2] * a;
                            widthCalBlank += a;
                        }
                    }
                }

                // drawing check digits

                CheckDigit cd = new CheckDigit();

                string C1 = cd.GetModulus47(code_data, 20).ToString();

                digit1 = asc.IndexOf(C1);
                if (digit1 == -1)
                {
                    throw new errCode93BadChar(C1);
                }
                for (int i = 0; i < 6; i++)
                {
                    int a = int.Parse(ptn[digit1].Substring(i, 1));

                    if (i % 2 == 0)
                    {
                        if (w > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + width3_float, pY, limitaion_float[0] * (a), pHeight));
                        }
                        width3_float += limitaion_float[0] * a;
                        widthCal += a;
                    }
                    else
                    {
                        width3_float += limitaion_float[2] * a;
                        widthCalBlank += a;
                    }
                }

                cd = new CheckDigit();
                string C2 = cd.GetModulus47(code_data + C1, 15).ToString();

                digit1 = asc.IndexOf(C2);
                if (digit1 == -1)
                {
                    throw new errCode93BadChar(C2);
                }
                for (int i = 0; i < 6; i++)
                {
                    int a = int.Parse(ptn[digit1].Substring(i, 1));

                    if (i % 2 == 0)
                    {
                        if (w > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + width3_float, pY, limitaion_float[0] * (a), pHeight));
                        }
                        width3_float += limitaion_float[0] * a;
                        widthCal += a;
                    }
                    else
                    {
                        width3_float += limitaion_float[2] * a;
                        widthCalBlank += a;
                    }
                }

                // drawing stop code

                for (int i = 0; i < 7; i++)
                {
                    int a = int.Parse(ptnStop.Substring(i, 1));

                    if (i % 2 == 0)
                    {
                        if (w > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + width3_float, pY, limitaion_float[0] * (a), pHeight));
                        }
                        width3_float += limitaion_float[0] * a;
                        widthCal += a;
                    }
                    else
                    {
                        width3_float += limitaion_float[2] * a;
                        widthCalBlank += a;
                    }
                }

                // Closes the no-blur section opened before the start pattern in pass 1, before any
                // evenly spaced text is drawn.
                if (w > 0) Util.EndNoBlur(pG);

                if (w > 0)
                {
                    if (pTw)
                    {   //2回目だけ文字を均等配置で描画する
                        if (pKintou)
                        {
                            // Even spacing spans the drawn width width3_float, which under exact
                            // sizing is about pWidth.
                            float plussab = (width3_float - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / Math.Max(1, code_data.Length - 1);
                            for (int i = kank_strt; i < kank_stop; i++)
                            {
                                pG.DrawString(code_data.Substring(i, 1), pFont
                                    , _foreColor
                                    , pX + (i) * plussab + (cm.CmTo(pG, 0.05f))
                                    , pY + pHeight + (cm.CmTo(pG, 0.01f)));
                            }
                        }
                    }
                }

                if (w == 0)
                {
                    if (pJustWidth)
                    {   //指定幅に合わせて線幅を計算する
                        // Solves width = (pWidth − bar units × Kuro − space units × Shiro) / total
                        // units. For example, 117 units with 60 bar units, pWidth 234 and Kuro 0.5
                        // give (234 − 30) / 117 ≈ 1.74.
                        pMinLineWidth = ((pWidth - (widthCal * KuroBarChousei) - (widthCalBlank * ShiroBarChousei)) / (width3_float));

                    }
                    else
                    {   //指定幅に収まるよう線幅を整数に丸める
                        // Truncation keeps the symbol within pWidth; the same example gives 1,
                        // which leaves about 87 points unused.
                        pMinLineWidth = (int)((pWidth - (widthCal * KuroBarChousei) - (widthCalBlank * ShiroBarChousei)) / (width3_float));

                    }

                    // A result of exactly 0, as when truncation meets a pWidth smaller than the
                    // unit total, is raised to 1, so the barcode then runs wider than pWidth.
                    if (pMinLineWidth == 0)
                    {
                        pMinLineWidth = 1;
                    }
                    if (pImgFilePath != null)
                    {
                        // A fresh surface of the same size replaces the one allocated at the
                        // start, before the drawing pass.
                        pG = new MauiGraphics((int)pWidth, (int)(pHeight + textHeight));
                    }
                }
            }

            // drawing plain text below bottom;

            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));
            if (pImgFilePath != null)
            {
                // Saved with the requested pWidth rather than the drawn width, since pass 1 was
                // sized to fit it.
                pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, textHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
            }
            else if (pAngle != 0)
            {
                pG.RestoreState();
            }
        }
        #endregion

        #region "SVG output"
        /// <summary>指定パスにSVG画像を出力する。</summary>
        /// <param name="code">バーコードにする文字列。</param>
        /// <param name="x">描画開始X位置(点)。</param>
        /// <param name="y">描画開始Y位置(点)。</param>
        /// <param name="width">バーコードの幅(点)。</param>
        /// <param name="height">バーコードの高さ(点)。</param>
        /// <param name="filePath">出力先SVGファイルパス(.svgが無ければ自動補完)。</param>
        public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
        {
            // The markup is generated first, so an empty code writes an empty file and an invalid
            // one throws before any file is touched.
            string svgContent = GenerateSVG(code, x, y, width, height);
            
            // Ensure .svg extension is present
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) && 
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
                filePath += ".svg";
            }

            // Overwrites any existing file; Encoding.UTF8 also writes a byte order mark at the
            // start.
            System.IO.File.WriteAllText(filePath, svgContent, System.Text.Encoding.UTF8);
        }

        /// <summary>SVG形式の文字列を出力する。</summary>
        /// <param name="code">バーコードにする文字列。</param>
        /// <param name="x">描画開始X位置(点)。</param>
        /// <param name="y">描画開始Y位置(点)。</param>
        /// <param name="width">バーコードの幅(点)。</param>
        /// <param name="height">バーコードの高さ(点)。</param>
        /// <returns>SVGのXMLソース文字列。</returns>
        public string WriteSVGToString(string code, float x, float y, float width, float height)
        {
            return GenerateSVG(code, x, y, width, height);
        }

        /// <summary>
        /// Builds a standalone SVG document. The pattern units are summed first so each unit
        /// becomes width / totalUnits, then one rect per bar is emitted left to right from x,
        /// followed by optional text. The adjusters, rotation and dpi are not used here, and all
        /// input is validated before any markup is written.
        /// </summary>
        private string GenerateSVG(string code, float x, float y, float width, float height)
        {
            // Null or empty input returns an empty string before the license checks run.
            if (string.IsNullOrEmpty(code)) return string.Empty;

            // 試用期限・ライセンスチェック
            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            float fontSize = 14;
            string fontName = "Arial";
            string fontWeight = "normal";
            string fontStyle = "normal";
            string textDecoration = "none";

            if (pFont != null)
            {
                // SVG text is 1.5 times the font's Size, or 14 with no font; text-decoration
                // always stays none.
                fontSize = pFont.Size * 1.5f;
                fontName = pFont.Name;
                fontWeight = pFont.IsBold ? "bold" : "normal";
                fontStyle = pFont.IsItalic ? "italic" : "normal";
            }

            string code_data = code.ToUpper();
            CheckDigit cd = new CheckDigit();
            string C1 = cd.GetModulus47(code_data, 20).ToString();
            // C2 is computed from the data plus C1, reusing the same CheckDigit instance.
            string C2 = cd.GetModulus47(code_data + C1, 15).ToString();

            // This first walk only counts units: start, each character, both check characters and
            // stop.
            float totalUnits = 0;

            for (int i = 0; i < 6; i++)
            {
                int a = int.Parse(ptnStart.Substring(i, 1));
                totalUnits += a;
            }

            for (int i = 0; i < code_data.Length; i++)
            {
                string codeChar = code_data.Substring(i, 1);
                int digit = asc.IndexOf(codeChar);
                // Invalid characters throw here, before any markup is built, so the drawing loop
                // below can index ptn without checking.
                if (digit == -1) throw new errCode93BadChar(codeChar);
                for (int j = 0; j < 6; j++)
                {
                    int a = int.Parse(ptn[digit].Substring(j, 1));
                    totalUnits += a;
                }
            }

            int digitC1 = asc.IndexOf(C1);
            if (digitC1 == -1) throw new errCode93BadChar(C1);
            for (int j = 0; j < 6; j++) totalUnits += int.Parse(ptn[digitC1].Substring(j, 1));

            int digitC2 = asc.IndexOf(C2);
            if (digitC2 == -1) throw new errCode93BadChar(C2);
            for (int j = 0; j < 6; j++) totalUnits += int.Parse(ptn[digitC2].Substring(j, 1));

            for (int i = 0; i < 7; i++)
            {
                int a = int.Parse(ptnStop.Substring(i, 1));
                totalUnits += a;
            }

            // Width per unit; for example, 82 units in a width of 164 give 2 per unit, so a 3-unit
            // bar is 6 wide.
            float ratio = width / totalUnits;
            float h = pTw ? fontSize + 4.0f : 0;
            // The canvas runs from 0 to x + width, and to y + height plus a text strip of fontSize
            // + 4 when text is shown. The offset area above and to the left of the barcode is
            // therefore part of the image and gets the background fill.
            float svgWidth = x + width;
            float svgHeight = y + height + h;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // InvariantCulture keeps a dot as the decimal separator in every number, whatever the
            // current culture.
            sb.AppendFormat(CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n",
                svgWidth, svgHeight);


            // Background Rect
            string bg = Util.ColorToSvgString(_backColor);
            sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n", svgWidth, svgHeight, bg);

            // Foreground fill
            string fg = Util.ColorToSvgString(_foreColor);


            // drawXcurrent advances over bars and spaces alike; only even pattern positions emit a
            // rect.
            float drawXcurrent = x;

            // START CODE
            for (int j = 0; j < 6; j++)
            {
                int a = int.Parse(ptnStart.Substring(j, 1));
                float rectW = ratio * a;
                if (j % 2 == 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
                        drawXcurrent, y, rectW, height, fg);
                }
                drawXcurrent += rectW;
            }

            // DATA BLOCKS
            for (int i = 0; i < code_data.Length; i++)
            {
                string codeChar = code_data.Substring(i, 1);
                int digit = asc.IndexOf(codeChar);
                for (int j = 0; j < 6; j++)
                {
                    int a = int.Parse(ptn[digit].Substring(j, 1));
                    float rectW = ratio * a;
                    if (j % 2 == 0)
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
                            drawXcurrent, y, rectW, height, fg);
                    }
                    drawXcurrent += rectW;
                }
            }

            // CHECK SUM 1
            for (int j = 0; j < 6; j++)
            {
                int a = int.Parse(ptn[digitC1].Substring(j, 1));
                float rectW = ratio * a;
                if (j % 2 == 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
                        drawXcurrent, y, rectW, height, fg);
                }
                drawXcurrent += rectW;
            }

            // CHECK SUM 2
            for (int j = 0; j < 6; j++)
            {
                int a = int.Parse(ptn[digitC2].Substring(j, 1));
                float rectW = ratio * a;
                if (j % 2 == 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
                        drawXcurrent, y, rectW, height, fg);
                }
                drawXcurrent += rectW;
            }

            // STOP CODE
            for (int i = 0; i < 7; i++)
            {
                int a = int.Parse(ptnStop.Substring(i, 1));
                float rectW = ratio * a;
                if (i % 2 == 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
                        drawXcurrent, y, rectW, height, fg);
                }
                drawXcurrent += rectW;
            }

            // Text below bars
            if (pTw)
            {
                // The text baseline sits one font size below the bars, inside the fontSize + 4
                // strip added to the height.
                float textTopY = y + height + fontSize;

                // Even spacing divides the width, less one font size, into len − 1 steps; for
                // example, width 164, font 14 and 6 characters give 30 per step.
                if (pKintou)
                {
                    // 均等幅
                    float step = (width - fontSize) / Math.Max(1, (code_data.Length - 1));

                    for (int i = 0; i < code_data.Length; i++)
                    {
                        float tx = x + i * step;
                        string chPart = code_data.Substring(i, 1);

                        // SecurityElement.Escape turns < and >, which are valid data characters in
                        // asc, into entities so the markup stays well-formed.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            tx, textTopY, fontName, fontSize, fontWeight, fontStyle, textDecoration, fg, System.Security.SecurityElement.Escape(chPart));
                    }
                }
                else
                {
                    // 各文字のバーの位置に合わせる
                    float tx = x;
                    for (int j = 0; j < 6; j++)
                    {
                        // Text starts at the end of the start pattern, lined up with the first
                        // data character's bars.
                        tx += ratio * int.Parse(ptnStart.Substring(j, 1));
                    }

                    for (int i = 0; i < code_data.Length; i++)
                    {
                        string chPart = code_data.Substring(i, 1);

                        sb.AppendFormat(CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            tx, textTopY, fontName, fontSize, fontWeight, fontStyle, textDecoration, fg, System.Security.SecurityElement.Escape(chPart));

                        int digit = asc.IndexOf(chPart);
                        for (int j = 0; j < 6; j++)
                        {
                            // Advances past this character's six pattern digits, so the next label
                            // sits at the start of its own pattern.
                            tx += ratio * int.Parse(ptn[digit].Substring(j, 1));
                        }
                    }
                }
            }

            // Append trial text label
            sb.Append(Util.GetTrialTextSvgElement(x, y + 14f));

            sb.AppendLine("</svg>");
            return sb.ToString();
        }
        #endregion
    }
}
