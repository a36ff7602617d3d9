/*
 * Draws Matrix 2 of 5 barcodes for digit strings, either onto a SkiaSharp canvas wrapped in
 * MauiGraphics or onto an off-screen surface saved as an image, and also writes the same symbol as
 * SVG markup. The raster entry points (Draw, DrawDirect, DrawDelicate) copy their arguments into
 * the p-prefixed fields before the private worker reads them, so those fields are per-call state
 * and the public method must run first. A symbol is a fixed start pattern, then five elements per
 * digit from the tcB bit table with a narrow gap after each digit, then a fixed stop pattern; a
 * set bit selects a wide element and even element positions are bars. DrawDirect fits a given
 * width by a measuring pass followed by a drawing pass, DrawDelicate takes the narrow width from
 * the caller, and GenerateSVG divides the width into units. In image mode the worker replaces pG
 * with a new surface, and the public entry restores the previous pG and a cloned Common
 * afterwards.
 */
using System;
using System.IO;
using SkiaSharp;

namespace Pelrira.BarCode.Skia
{
    public class Matrix2of5 : IBarCodeSkia
    {
        //印刷物の幅のセンチメートル単位の値、ドローイング画像がかける領域の
        private float pX;
        private float pY;
        /// <summary>
        /// Target symbol width that pDrawDirect divides by its measured unit count. Only DrawDirect
        /// sets it, so DrawDelicate leaves whatever the last DrawDirect call stored.
        /// </summary>
        private float pWidth;
        private float pHeight;

        private string pFilePath = null;
        /// <summary>
        /// Drawing target. The canvas constructor sets it. In image mode the workers replace it
        /// with a new off-screen surface, and the public entry puts the saved one back once the
        /// worker returns.
        /// </summary>
        private MauiGraphics pG = null;
        /// <summary>
        /// May be null. The image branches then reserve 12 for the text row, and GenerateSVG falls
        /// back to size 14 and Arial.
        /// </summary>
        private PelriraFont pFont = null;
        /// <summary>
        /// Font size times PelriraFont.FontScale, kept in step by the TextFont setter. The
        /// uniform-spacing text layouts subtract it, converted by cm.PointTo, so the last digit
        /// ends before the right edge.
        /// </summary>
        private float sizeinPoint = 12 * PelriraFont.FontScale;
        /// <summary>
        /// DrawDirect sets this to 1 and the measuring pass then replaces it with the fitted value,
        /// so after a call it holds the module that was actually drawn.
        /// </summary>
        private float pMinLineWidth = 2;  //はじめはドットの単位(1を指定しても２になる．）
        private string pCode = "";

        /// <summary>
        /// Whether digits are written under the bars. In image mode it also decides whether the
        /// surface gets the extra text-row height sp.
        /// </summary>
        private bool pTw = true;
        /// <summary>
        /// When true, digits are spread evenly across the symbol width. When false, each digit
        /// starts at the left edge of its own first bar.
        /// </summary>
        private bool pKintou = true;

        private float pAngle = 0;
        private float _scale = 1;

        /// <summary>
        /// Carries dpi and the two flags checked before drawing. Image-mode entries clone it first
        /// and assign the clone back after the draw, so a dpi of 600 set only for that call does
        /// not persist.
        /// </summary>
        private Common cm = new Common();

        /// <summary>
        /// _imgFilePath is the path fixed by the constructor, and pImgFilePath is the path used by
        /// the current call. A null pImgFilePath means drawing onto the canvas through pG.
        /// </summary>
        private string _imgFilePath = null;
        private string pImgFilePath = null;
        private SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;

        /// <summary>
        /// Extra width added to every bar element. pShiroBarChousei does the same for every space
        /// element, including the gap between characters.
        /// </summary>
        private float pKuroBarChousei = 0;
        private float pShiroBarChousei = 0;

        private SKColor _backColor = SKColors.Transparent;
        private SKColor _foreColor = SKColors.Black;
        /// <summary>
        /// Chooses the fitting mode of pDrawDirect. True keeps a fractional module with a 2.5 wide
        /// ratio; false truncates the module to a whole number and uses a 3 ratio when the module
        /// is odd.
        /// </summary>
        private bool pJustWidth = false;

        /// <summary>
        /// Filled through the out parameter of SaveRotateImage after an image-mode draw.
        /// Canvas-mode draws leave it unchanged.
        /// </summary>
        private MemoryStream _imageStream;

        /// <summary>
        /// Canvas mode: _imgFilePath stays null, so every draw goes onto the given canvas at 96
        /// dpi.
        /// </summary>
        public Matrix2of5(SKCanvas canvas)
        {
            pG = new MauiGraphics(canvas);
            cm = new Common();
            cm.dpi = 96;
            _imgFilePath = null;

        }

        /// <summary>
        /// Image mode: dpi starts at 600, and each draw renders to a new surface that is saved to
        /// imgFilePath in imgFormat.
        /// </summary>
        public Matrix2of5(string imgFilePath, SKEncodedImageFormat imgFormat)
        {
            cm = new Common();
            cm.dpi = 600;
            _imgFilePath = imgFilePath;
            _imgFormat = imgFormat;
        }

        /// <summary>
        /// Passes a non-null path, so draws still take the image branches.
        /// </summary>
        public Matrix2of5(SKEncodedImageFormat imgFormat) : this("", imgFormat) { }

        public Matrix2of5() : this(SKEncodedImageFormat.Png) { }

        public SKColor BackColor
        {
            get { return _backColor; }
            set { this._backColor = value; }
        }

        public SKColor ForeColor
        {
            get { return _foreColor; }
            set { this._foreColor = value; }
        }

        public bool TextWrite
        {
            get { return pTw; }
            set { pTw = value; }
        }

        public bool TextKintou
        {
            get { return pKintou; }
            set { pKintou = value; }
        }

        /// <summary>
        /// Setting the font also recomputes sizeinPoint, so assign the font through this property
        /// rather than through the field.
        /// </summary>
        public PelriraFont TextFont
        {
            get { return pFont; }
            set
            {
                pFont = value;
                sizeinPoint = pFont.Size * PelriraFont.FontScale;
            }
        }

        public float RotateAngle
        {
            get { return pAngle; }
            set { pAngle = value; }
        }

        public bool JustWidthInDrawDirect
        {
            get { return pJustWidth; }
            set { pJustWidth = value; }
        }

        internal float DrawScale { get => _scale; set => _scale = value; }

        public float KuroBarChousei
        {
            get => pKuroBarChousei;
            set => pKuroBarChousei = value;
        }

        /// <summary>
        /// Another name for pKuroBarChousei; setting either property changes both.
        /// </summary>
        public float BlackBarAdjusterByDot
        {
            get => pKuroBarChousei;
            set => pKuroBarChousei = value;
        }

        public float ShiroBarChousei
        {
            get => pShiroBarChousei;
            set => pShiroBarChousei = value;
        }

        /// <summary>
        /// Another name for pShiroBarChousei; setting either property changes both.
        /// </summary>
        public float WhiteBarAdjusterByDot
        {
            get => pShiroBarChousei;
            set => pShiroBarChousei = value;
        }

        public MemoryStream ImageStream
        {
            get => _imageStream;
            set => _imageStream = value;
        }

        /// <summary>
        /// Returns the empty string before any image-mode draw. Otherwise it base64-encodes the
        /// whole stream contents and leaves Position at 0.
        /// </summary>
        public string ImageBase64
        {
            get
            {
                if (_imageStream == null)
                {
                    return string.Empty;
                }
                else
                {
                    _imageStream.Position = 0;
                    byte[] ret = _imageStream.ToArray();
                    return Convert.ToBase64String(ret);
                }
            }
        }

        /// <summary>
        /// Reads and writes cm.dpi directly. Image-mode draws restore cm from a clone taken at the
        /// start of the call, so a value set here survives a draw.
        /// </summary>
        public float ImgDpi { get => cm.dpi; set => cm.dpi = value; }

        /// <summary>
        /// 2 of 5バーコードを描画します．
        /// </summary>
        /// <param name="code">バーコードにする文字</param>
        /// <param name="x">線分の左辺の座標</param>
        /// <param name="y">線分の上辺の座標</param>
        /// <param name="width">線分の幅</param>
        /// <param name="height">線分の高さ</param>
        public void Draw(string code, float x, float y, float width, float height)
        {
            Draw(code, x, y, width, height, null);
        }

        /// <summary>
        /// Always fits to the exact width: it sets pJustWidth, which stays true for later
        /// DrawDirect calls, and then delegates.
        /// </summary>
        public void Draw(string code, float x, float y, float width, float height, string imgFilePath)
        {
            pJustWidth = true;
            DrawDirect(code, x, y, width, height, imgFilePath);
        }

        /// <summary>
        /// Stretch-based renderer. It draws the symbol one pixel high into buf at fixed widths 4
        /// and 10, then has pG.DrawImage scale buf into the pX, pY, pWidth, pHeight box. Geometry
        /// comes from the fields, so they must be set before this runs.
        /// </summary>
        private void pDraw()
        {
            // Both flags are checked before any surface is created or anything is drawn.
            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            string str = pCode;

            // Extra image height for the text row: 0 when text is off, 12 without a font, and the
            // font size with one.
            float sp = 0;
            if (pImgFilePath != null)
            {
                if (TextWrite)
                {
                    sp = 12;
                    if (pFont != null)
                        sp = pFont.Size;
                }
                // The surface is pHeight + sp high so the digits under the bars fit inside the
                // saved image.
                pG = new MauiGraphics((int)pWidth, (int)(pHeight + sp));
            }
            else
            {
                if (pAngle != 0)
                {
                    // Rotation is about the bottom-left corner of the box. It is undone by
                    // RestoreState at the end, which also happens only when pAngle is nonzero.
                    pG.Rotate(pX, pY + pHeight, pAngle);
                }
                else
                {

                }
            }

            // Buffer height 1 for the bar strip. It is reused later as the rounded box height for
            // placing text.
            int mlw = 1;
            float wide = 4; //狭い
            float twide = 10; //広い

            // Index 0 is the narrow width and index 1 the wide one; a set pattern bit selects
            // index 1.
            float[] mlwArr = { wide, twide };

            string tc = "0123456789";
            // Five-bit pattern per digit, read from bit 0x10 downward, one bit per element.
            int[] tcB = { 0x06, 0x11, 0x09, 0x18, 0x05, 0x14, 0x0C, 0x03, 0x12, 0x0A };

            // Start and stop use the same pattern: the first element is wide and the other four
            // are narrow.
            int sB = 0x10;
            int fB = 0x10;

            float mx = 0;

            int b;

            //全体の長さを調べる
            mx = 0;
            // The first pass only measures the buffer width. For the start code this gives 10 + 4
            // + 4 + 4 + 4 = 26, and adding the 4-wide gap makes 30.
            b = 0x10;
            for (int i = 0; i < 5; i++)
            {
                int index = 0;
                if ((sB & (b >> i)) != 0)
                {
                    index = 1;
                }
                mx += mlwArr[index];
            }
            //間隔を加算
            mx += wide;

            for (int stri = 0; stri < str.Length; stri++)
            {
                string s = str.Substring(stri, 1);
                int i = tc.IndexOf(s);
                // A character outside the digits throws here, before any bar is drawn, because
                // this measuring loop runs first.
                if (i == -1)
                {
                    throw new errMatrix2of5BadChar();
                }

                b = 0x10;
                for (int j = 0; j < 5; j++)
                {
                    int index = 0;
                    if ((tcB[i] & (b >> j)) != 0)
                    {
                        index = 1;
                    }
                    mx += mlwArr[index];
                }

                //間隔を加算
                mx += wide;
            }

            b = 0x10;
            for (int i = 0; i < 5; i++)
            {
                int index = 0;
                if ((fB & (b >> i)) != 0)
                {
                    index = 1;
                }
                mx += mlwArr[index];
            }

            // The buffer is (int)mx wide and 1 high. The drawing pass below repeats the same sums,
            // so it ends at the same mx.
            MauiGraphics buf = new MauiGraphics((int)mx, mlw);

            //描画開始X座標変数
            mx = 0;

            //描画スタートコードを描く
            b = 0x10;
            for (int i = 0; i < 5; i++)
            {
                int index = 0;
                if ((sB & (b >> i)) != 0)
                {
                    index = 1;
                }

                // Element positions 0, 2 and 4 are bars and are filled; positions 1 and 3 are
                // spaces and only advance mx.
                if (i % 2 == 0)
                {
                    buf.FillRectangle(_foreColor, new RectangleF(mx, 0, mlwArr[index], mlw));
                }
                mx += mlwArr[index];
            }
            //間隔を加算
            mx += wide;

            float[] px = new float[str.Length];

            for (int strx = 0; strx < str.Length; strx++)
            {
                // Records each digit's left edge in buffer units; the text step later scales it by
                // pWidth / mx into the box.
                if (pTw && pKintou == false)
                {
                    px[strx] = mx;
                }

                string s = str.Substring(strx, 1);
                int i = tc.IndexOf(s);

                b = 0x10;
                for (int j = 0; j < 5; j++)
                {
                    int index = 0;
                    if ((tcB[i] & (b >> j)) != 0)
                    {
                        index = 1;
                    }

                    if (j % 2 == 0)
                    {
                        buf.FillRectangle(_foreColor, new RectangleF(mx, 0, mlwArr[index], mlw));
                    }
                    mx += mlwArr[index];
                }
                //間隔を加算
                mx += wide;
            }

            //描画ストップコードを描く
            b = 0x10;
            for (int i = 0; i < 5; i++)
            {
                int index = 0;
                if ((fB & (b >> i)) != 0)
                {
                    index = 1;
                }

                if (i % 2 == 0)
                {
                    buf.FillRectangle(_foreColor, new RectangleF(mx, 0, mlwArr[index], mlw));
                }
                mx += mlwArr[index];
            }

            // Scales the one-pixel strip to the box. The returned stream is handed to the image
            // save below.
            MemoryStream imgMs = pG.DrawImage(buf, pX, pY, pWidth, pHeight, _imgFilePath, 0);


            // mlw now holds the rounded box height, so (mlw + offset) * pHeight / mlw places the
            // text just under the box.
            mlw = Convert.ToInt32(pHeight);

            //ストップコード後にテキスト出力
            if (pTw)
            {

                if (pKintou == false)
                {
                    for (int i = 0; i < str.Length; i++)
                    {
                        pG.DrawString(str.Substring(i, 1), pFont, _foreColor, pX + px[i] * pWidth / mx, pY + (mlw + cm.CmTo(pG, 0.01f)) * pHeight / mlw);
                    }
                }
                else
                {
                    // The first digit starts CmTo(0.05) inside pX, and the last starts one font
                    // size plus CmTo(0.05) before pX + pWidth. With one digit, Math.Max avoids a
                    // division by zero and only i = 0 is used.
                    float pi = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / Math.Max(1, str.Length - 1);
                    for (int i = 0; i < str.Length; i++)
                    {
                        pG.DrawString(str.Substring(i, 1), pFont, _foreColor, pX + i * pi + cm.CmTo(pG, 0.05f), pY + (mlw + cm.CmTo(pG, 0.01f)) * pHeight / mlw);
                    }
                }
            }
            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

            //画像ファイル出力をします
            if (pImgFilePath != null)
            {
                // Saves the rotated surface with height pHeight plus sp and assigns _imageStream.
                pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, sp, pImgFilePath, _imgFormat, out _imageStream, _backColor, imgMs);
            }
            else
            {
                if (pAngle != 0)
                {
                    pG.RestoreState();
                }
            }

        }

        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height)
        {
            DrawDelicate(code, x, y, minLineWidth, height, null);
        }

        /// <summary>
        /// Draws at a caller-given narrow width instead of fitting a total width, so the symbol's
        /// length follows from the code length and minLineWidth. It leaves pWidth untouched.
        /// </summary>
        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath)
        {
            Common ncm = null;

            pX = x;
            pY = y;
            pCode = code;
            pMinLineWidth = minLineWidth;
            pHeight = height;

            // A path given to this call overrides the constructor path; null in both means canvas
            // mode.
            pImgFilePath = _imgFilePath;

            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }

            if (pImgFilePath != null)
            {
                // The clone is taken before dpi may be defaulted, so assigning it back below
                // undoes the 600 default.
                ncm = cm.Clone();

                if (cm.dpi == 0)
                    cm.dpi = 600;

                // Images are drawn from the surface origin; x and y only place the symbol on a
                // canvas.
                pX = 0;
                pY = 0;
            }
            // pDrawDelicate replaces pG with a new surface in image mode, so the caller's target
            // is kept here.
            MauiGraphics savedG = pG;
            pDrawDelicate();

            if (pImgFilePath != null)
            {
                cm = ncm;
                pG = savedG;
            }
        }

        /// <summary>
        /// Lays the symbol onto pG at its final size, advancing x from pX element by element. The
        /// image is then saved with the final (int)x as its width.
        /// </summary>
        private void pDrawDelicate()
        {
            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            string str = pCode;

            float sp = 0;

            if (pImgFilePath != null)
            {
                if (TextWrite)
                {
                    sp = 12;
                    if (pFont != null)
                        sp = pFont.Size;
                }
                // The symbol width is not known until it has been drawn, so the surface is at least
                // 1024 wide and widened to an upper bound (six elements a character, each at most
                // wide), and the save below is given the final x as the width.
                pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling(6 * (str.Length + 2) * (pMinLineWidth * 3 + Math.Max(0, Math.Max(KuroBarChousei, ShiroBarChousei))))), 1024);
            }
            else
            {
                if (pAngle != 0)
                {
                    pG.Rotate(pX, pY + pHeight, pAngle);
                }
                else
                {

                }
            }

            // Bars add KuroBarChousei and spaces add ShiroBarChousei on top of the base widths.
            float narrow = pMinLineWidth + KuroBarChousei;
            float twide = pMinLineWidth * 2.5f + KuroBarChousei;

            float snarrow = pMinLineWidth + ShiroBarChousei;
            float stwide = pMinLineWidth * 2.5f + ShiroBarChousei;

            // For an even module, 2.5 times the module is a whole number; otherwise wide becomes 3
            // times the module. For example, module 2 gives narrow 2 and wide 5, and module 3
            // gives narrow 3 and wide 9.
            if (pMinLineWidth % 2 == 0)
            {
            }
            else
            {
                twide = pMinLineWidth * 3.0f + KuroBarChousei;
                stwide = pMinLineWidth * 3.0f + ShiroBarChousei;
            }

            // Indexes 0 and 1 are bar widths, and indexes 2 and 3 are space widths.
            float[] mlwArr = { narrow, twide, snarrow, stwide };

            string tc = "0123456789";
            int[] tcB = { 0x06, 0x11, 0x09, 0x18, 0x05, 0x14, 0x0C, 0x03, 0x12, 0x0A };

            int sB = 0x10;
            int fB = 0x10;

            float x = pX;

            // kaizo is 1, so each digit's text x equals its bar x.
            float kaizo = 1;

            int b;

            //描画スタートコードを描く
            b = 0x10;
            for (int i = 0; i < 5; i++)
            {
                int index = 0;
                // index picks the bar width and index2 the space width; a set bit switches both to
                // wide.
                int index2 = 2;
                if ((sB & (b >> i)) != 0)
                {
                    index = 1;
                    index2 = 3;
                }
                if (i % 2 == 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(x, pY, mlwArr[index], pHeight));
                    x += mlwArr[index];
                }
                else
                {
                    x += mlwArr[index2];
                }
            }
            // Narrow-space gap after the start code; the same gap follows each digit.
            x += snarrow;

            for (int stri = 0; stri < str.Length; stri++)
            {
                string s = str.Substring(stri, 1);

                // This text is drawn before the digit is looked up, so an invalid character throws
                // after its own text and any earlier bars are already on the surface.
                if (pTw && pKintou == false)
                {
                    pG.DrawString(str.Substring(stri, 1), pFont, _foreColor, x * kaizo, pY + pHeight + cm.CmTo(pG, 0.01f));
                }

                int i = tc.IndexOf(s);
                if (i == -1)
                {
                    throw new errMatrix2of5BadChar();
                }

                b = 0x10;
                for (int j = 0; j < 5; j++)
                {
                    int index = 0;
                    int index2 = 2;
                    if ((tcB[i] & (b >> j)) != 0)
                    {
                        index = 1;
                        index2 = 3;
                    }

                    if (j % 2 == 0)
                    {

                        pG.FillRectangle(_foreColor, new RectangleF(x, pY, mlwArr[index], pHeight));
                        x += mlwArr[index];
                    }
                    else
                    {

                        x += mlwArr[index2];
                    }
                }
                x += snarrow;
            }

            //描画ストップコードを描く
            b = 0x10;
            for (int i = 0; i < 5; i++)
            {
                int index = 0;
                int index2 = 2;
                if ((fB & (b >> i)) != 0)
                {
                    index = 1;
                    index2 = 3;
                }
                if (i % 2 == 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(x, pY, mlwArr[index], pHeight));
                    x += mlwArr[index];
                }
                else
                {
                    x += mlwArr[index2];
                }
            }


            if (pTw && pKintou == true)
            {

                // x started at pX, so pX is subtracted to get the symbol width before the digits
                // are spread across it.
                float pi = (x - pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / Math.Max(1, str.Length - 1);
                for (int i = 0; i < str.Length; i++)
                {
                    pG.DrawString(str.Substring(i, 1), pFont, _foreColor, pX + i * pi + cm.CmTo(pG, 0.05f), pY + pHeight + cm.CmTo(pG, 0.01f));
                }
            }
            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

            //画像ファイル出力をします
            if (pImgFilePath != null)
            {
                // The saved width is the final x, which equals the symbol width here because pX is
                // 0 in image mode.
                pG.SaveRotateImage(pAngle, pG.Context, (int)x, pHeight, sp, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
            }
            else
            {
                if (pAngle != 0)
                {
                    pG.RestoreState();
                }
            }
        }

        public void DrawDirect(string code, float x, float y, float width, float height)
        {
            DrawDirect(code, x, y, width, height, null);
        }

        /// <summary>
        /// Sets the path and geometry for pDrawDirect, which fits the symbol into width.
        /// </summary>
        public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath)
        {
            Common ncm = null;
            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }
            if (pImgFilePath != null)
            {
                // The clone is taken before dpi may be defaulted to 600, and it is assigned back
                // after the draw.
                ncm = cm.Clone();

                if (cm.dpi == 0)
                    cm.dpi = 600;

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
            // Reset to 1 so that, when pJustWidth is false, the measuring pass treats the module
            // as odd and measures wide elements as 3.
            pMinLineWidth = 1;

            // An empty code draws nothing, although the fields above have already been updated.
            if (pCode == "")
                return;

            // pDrawDirect replaces pG in image mode, so the caller's target is kept here.
            MauiGraphics savedG = pG;
            pDrawDirect();

            if (pImgFilePath != null)
            {
                cm = ncm;
                pG = savedG;
            }
            else
            {

            }


        }

        /// <summary>
        /// Fits the symbol into pWidth in two passes over the same element loops. Pass k = 0 only
        /// sums widths with a module of 1 and counts bars and spaces; pass k = 1 draws using the
        /// module derived from that sum.
        /// </summary>
        private void pDrawDirect()
        {
            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            string str = pCode;
            float sp = 0;
            if (pImgFilePath != null)
            {
                if (TextWrite)
                {
                    sp = 12;
                    if (pFont != null)
                        sp = pFont.Size;
                }
                // This surface is replaced again after the measuring pass, before anything is
                // drawn.
                pG = new MauiGraphics((int)pWidth, (int)(pHeight + sp));
            }
            else
            {
                if (pAngle != 0)
                {
                    pG.Rotate(pX, pY + pHeight, pAngle);
                }
                else
                {

                }
            }

            // These starting values are overwritten inside the loop before they are used.
            float narrow = pMinLineWidth + KuroBarChousei; ;
            float twide = pMinLineWidth * 2.5f + KuroBarChousei;

            float snarrow = pMinLineWidth + ShiroBarChousei; ;
            float stwide = pMinLineWidth * 2.5f + ShiroBarChousei;

            if (pJustWidth == false)
            {
                if (pMinLineWidth % 2 == 0)
                {
                }
                else
                {
                    twide = pMinLineWidth * 3.0f + KuroBarChousei;
                    stwide = pMinLineWidth * 3.0f + ShiroBarChousei;
                }
            }


            float[] mlwArr = { narrow, twide, snarrow, stwide };

            string tc = "0123456789";
            int[] tcB = { 0x06, 0x11, 0x09, 0x18, 0x05, 0x14, 0x0C, 0x03, 0x12, 0x0A };

            int sB = 0x10;
            int fB = 0x10;

            float x = 0;

            for (int k = 0; k < 2; k++)//k=0でエッジが何２のn乗のドットかを判定する
            {
                // Unit widths are narrow 1 and wide 2.5, or wide 3 when pJustWidth is false and
                // the module is odd. Because DrawDirect set the module to 1, the false case always
                // measures with 3.
                if (k == 0)
                {
                    //エッジ判定なので１ドットを指定
                    narrow = 1;
                    snarrow = 1;
                    twide = 2.5f;
                    stwide = 2.5f;

                    if (pJustWidth == false)
                    {
                        if (pMinLineWidth % 2 == 0)
                        {
                        }
                        else
                        {
                            twide = 3.0f;
                            stwide = 3.0f;
                        }
                    }

                }
                else
                {
                    // The drawing pass takes its widths from the fitted module plus the adjusters,
                    // with the same even/odd rule.
                    narrow = pMinLineWidth + KuroBarChousei; ;
                    twide = pMinLineWidth * 2.5f + KuroBarChousei;

                    snarrow = pMinLineWidth + ShiroBarChousei; ;
                    stwide = pMinLineWidth * 2.5f + ShiroBarChousei;

                    if (pJustWidth == false)
                    {
                        if (pMinLineWidth % 2 == 0)
                        {
                        }
                        else
                        {
                            twide = pMinLineWidth * 3.0f + KuroBarChousei;
                            stwide = pMinLineWidth * 3.0f + ShiroBarChousei;
                        }
                    }

                }
                mlwArr[0] = narrow;
                mlwArr[1] = twide;
                mlwArr[2] = snarrow;
                mlwArr[3] = stwide;

                // x restarts at 0 on each pass and is relative; pX is added only where rectangles
                // and text are placed.
                x = 0;
                // cNarrow counts bar elements and cTwide counts space elements, gaps included, so
                // the per-element adjusters can be removed from the width before dividing.
                int cNarrow = 0;
                int cTwide = 0;

                // Only the drawing pass is bracketed by BeginNoBlur and EndNoBlur.
                if (k > 0)
                    Util.BeginNoBlur(pG);

                int b;

                //描画スタートコードを描く
                b = 0x10;
                for (int i = 0; i < 5; i++)
                {
                    int index = 0;
                    int index2 = 2;
                    if ((sB & (b >> i)) != 0)
                    {
                        index = 1;
                        index2 = 3;
                    }
                    if (i % 2 == 0)
                    {
                        if (k > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + x, pY, mlwArr[index], pHeight));
                        }
                        x += mlwArr[index];
                        cNarrow++;
                    }
                    else
                    {
                        x += mlwArr[index2];
                        cTwide++;
                    }
                }
                x += snarrow;
                // The gap counts as a space, so it receives ShiroBarChousei in the fit.
                cTwide++;

                for (int strx = 0; strx < str.Length; strx++)
                {
                    if (k > 0)
                    {
                        if (pTw && pKintou == false)
                        {
                            pG.DrawString(str.Substring(strx, 1), pFont, _foreColor, pX + x, pY + pHeight + cm.CmTo(pG, 0.01f));
                        }
                    }

                    string s = str.Substring(strx, 1);
                    int i = tc.IndexOf(s);
                    // Validation happens during the measuring pass, so an invalid character throws
                    // before anything is drawn.
                    if (i == -1)
                    {
                        throw new errMatrix2of5BadChar();
                    }

                    b = 0x10;
                    for (int j = 0; j < 5; j++)
                    {
                        int index = 0;
                        int index2 = 2;
                        if ((tcB[i] & (b >> j)) != 0)
                        {
                            index = 1;
                            index2 = 3;
                        }

                        if (j % 2 == 0)
                        {
                            if (k > 0)
                            {
                                pG.FillRectangle(_foreColor, new RectangleF(pX + x, pY, mlwArr[index], pHeight));
                            }
                            x += mlwArr[index];
                            cNarrow++;
                        }
                        else
                        {
                            x += mlwArr[index2];
                            cTwide++;
                        }
                    }
                    x += snarrow;
                    cTwide++;
                }

                //描画ストップコードを描く
                b = 0x10;
                for (int i = 0; i < 5; i++)
                {
                    int index = 0;
                    int index2 = 2;
                    if ((fB & (b >> i)) != 0)
                    {
                        index = 1;
                        index2 = 3;
                    }
                    if (i % 2 == 0)
                    {
                        if (k > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + x, pY, mlwArr[index], pHeight));
                        }
                        x += mlwArr[index];
                        cNarrow++;
                    }
                    else
                    {
                        x += mlwArr[index2];
                        cTwide++;
                    }
                }

                if (k > 0)
                    Util.EndNoBlur(pG);

                if (k > 0)
                {
                    if (pTw && pKintou == true)
                    {
                        // x is relative here, so no pX is subtracted, unlike in pDrawDelicate.
                        float pi = (x - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / Math.Max(1, str.Length - 1);
                        for (int i = 0; i < str.Length; i++)
                        {
                            pG.DrawString(str.Substring(i, 1), pFont, _foreColor, pX + i * pi + cm.CmTo(pG, 0.05f), pY + pHeight + cm.CmTo(pG, 0.01f));
                        }
                    }
                }

                if (k == 0)
                {
                    // Subtracting every element's adjuster first keeps the adjusted symbol within
                    // pWidth. With no adjusters, a measured x of 100 and pWidth of 350 truncate to
                    // module 3, which is odd, so wide becomes 9 and the symbol is drawn 300 wide.
                    // With pJustWidth, x = 120 and pWidth = 300 give module 2.5 and wide 6.25,
                    // filling exactly 300.
                    if (pJustWidth == false)
                        pMinLineWidth = (int)((pWidth - cNarrow * KuroBarChousei - cTwide * ShiroBarChousei) / x);
                    else
                        pMinLineWidth = (pWidth - cNarrow * KuroBarChousei - cTwide * ShiroBarChousei) / x;


                    // When truncation yields 0 (pWidth smaller than the measured units), the
                    // module is forced to 1 and the symbol comes out wider than pWidth.
                    if (pMinLineWidth == 0)
                    {
                        pMinLineWidth = 1;
                    }
                    if (pImgFilePath != null)
                    {
                        // A fresh surface at the requested size for the drawing pass.
                        pG = new MauiGraphics((int)pWidth, (int)(pHeight + sp));
                    }
                }

            }
            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

            //画像ファイル出力をします
            if (pImgFilePath != null)
            {
                // The image is saved at the requested pWidth rather than the drawn x, so it keeps
                // that width even when a truncated module draws a narrower symbol.
                pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, sp, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
            }
            else
            {
                if (pAngle != 0)
                {
                    pG.RestoreState();
                }
            }
        }

        /// <summary>
        /// Writes the GenerateSVG output as UTF-8 text. A path that does not end in .svg or .svgz
        /// (in any case) gets .svg appended.
        /// </summary>
        public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
        {
            string svgContent = GenerateSVG(code, x, y, width, height);
            
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) && 
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
                filePath += ".svg";
            }
            System.IO.File.WriteAllText(filePath, svgContent, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Returns the same markup as WriteSVG without touching the file system.
        /// </summary>
        public string WriteSVGToString(string code, float x, float y, float width, float height)
        {
            return GenerateSVG(code, x, y, width, height);
        }

        /// <summary>
        /// Builds the SVG only from its arguments plus the color, font and text settings; it
        /// neither reads nor changes the geometry fields or pG. Widths are measured in units, with
        /// narrow 1 and wide 2.5, no odd-module rule and no bar adjusters.
        /// </summary>
        private string GenerateSVG(string code, float x, float y, float width, float height)
        {
            // A null or empty code returns an empty string before the license checks run.
            if (string.IsNullOrEmpty(code)) return string.Empty;

            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            float fSp = 14;
            string fName = "Arial";
            string fWeight = "normal";
            string fStyle = "normal";
            string fDec = "none";

            if (pFont != null)
            {
                // The font size is scaled by 1.5 for SVG text.
                fSp = pFont.Size * 1.5f;
                fName = pFont.Name;
                fWeight = pFont.IsBold ? "bold" : "normal";
                fStyle = pFont.IsItalic ? "italic" : "normal";
            }

            string str = code;
            string tc = "0123456789";
            int[] tcB = { 0x06, 0x11, 0x09, 0x18, 0x05, 0x14, 0x0C, 0x03, 0x12, 0x0A };
            int sB = 0x10;
            int fB = 0x10;

            // All characters are checked up front, so an invalid one throws before any markup is
            // built.
            foreach (char c in str)
            {
                if (tc.IndexOf(c) == -1) throw new errMatrix2of5BadChar();
            }

            float totalUnits = 0f;
            int b = 0x10;

            // Start code: 2.5 + 1 + 1 + 1 + 1 = 6.5 units, and the gap adds 1 to make 7.5.
            for (int i = 0; i < 5; i++)
            {
                totalUnits += ((sB & (b >> i)) != 0) ? 2.5f : 1f;
            }
            totalUnits += 1f;

            for (int strx = 0; strx < str.Length; strx++)
            {
                string s = str.Substring(strx, 1);
                int i = tc.IndexOf(s);
                b = 0x10;
                for (int j = 0; j < 5; j++)
                {
                    totalUnits += ((tcB[i] & (b >> j)) != 0) ? 2.5f : 1f;
                }
                totalUnits += 1f;
            }

            b = 0x10;
            for (int i = 0; i < 5; i++)
            {
                totalUnits += ((fB & (b >> i)) != 0) ? 2.5f : 1f;
            }

            // Spreading width over every unit makes the symbol span exactly width, starting at x.
            float unitWidth = width / totalUnits;
            float textAreaHeight = pTw ? fSp + 4 : 0;
            // The canvas includes the x and y offsets as a margin, plus a text row of font size +
            // 4 when text is on.
            float totalW = x + width;
            float totalH = y + height + textAreaHeight;
            System.Text.StringBuilder svg = new System.Text.StringBuilder();
            svg.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // InvariantCulture keeps '.' as the decimal separator in every number, whatever the
            // current culture.
            svg.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n", totalW, totalH);

            string bgStr = Util.ColorToSvgString(_backColor);
            // The background rectangle fills the whole canvas, offsets included.
            svg.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n", totalW, totalH, bgStr);

            string fgStr = Util.ColorToSvgString(_foreColor);
            float cx = x;

            b = 0x10;
            for (int i = 0; i < 5; i++)
            {
                float wNow = ((sB & (b >> i)) != 0) ? unitWidth * 2.5f : unitWidth;
                if (i % 2 == 0)
                {
                    svg.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
                        cx, y, wNow, height, fgStr);
                }
                cx += wNow;
            }
            cx += unitWidth;

            for (int strx = 0; strx < str.Length; strx++)
            {
                string s = str.Substring(strx, 1);
                int i = tc.IndexOf(s);
                b = 0x10;
                for (int j = 0; j < 5; j++)
                {
                    float wNow = ((tcB[i] & (b >> j)) != 0) ? unitWidth * 2.5f : unitWidth;
                    if (j % 2 == 0)
                    {
                        svg.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
                            cx, y, wNow, height, fgStr);
                    }
                    cx += wNow;
                }
                cx += unitWidth;
            }

            b = 0x10;
            for (int i = 0; i < 5; i++)
            {
                float wNow = ((fB & (b >> i)) != 0) ? unitWidth * 2.5f : unitWidth;
                if (i % 2 == 0)
                {
                    svg.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
                        cx, y, wNow, height, fgStr);
                }
                cx += wNow;
            }

            if (pTw)
            {
                // ty is the text baseline, one font size below the bars.
                float ty = y + height + fSp;
                if (pKintou)
                {
                    // Uniform spacing starts the last digit one font size before the right edge; a
                    // single digit sits at x.
                    float pi = (width - fSp) / Math.Max(1, str.Length - 1);
                    for (int i = 0; i < str.Length; i++)
                    {
                        float px = x + i * pi;
                        svg.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            px, ty, fName, fSp, fWeight, fStyle, fDec, fgStr, System.Security.SecurityElement.Escape(str.Substring(i, 1)));
                    }
                }
                else
                {
                    // Recomputes the start code and gap widths so each digit is written at the
                    // left edge of its first bar, matching the bar loops above.
                    float tx = x;
                    b = 0x10;
                    for (int i = 0; i < 5; i++)
                    {
                        if ((sB & (b >> i)) != 0) tx += unitWidth * 2.5f; else tx += unitWidth;
                    }
                    tx += unitWidth;
                    for (int i = 0; i < str.Length; i++)
                    {
                        // Each digit goes through SecurityElement.Escape before it is placed in
                        // the element body.
                        svg.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            tx, ty, fName, fSp, fWeight, fStyle, fDec, fgStr, System.Security.SecurityElement.Escape(str.Substring(i, 1)));

                        string s = str.Substring(i, 1);
                        int idx = tc.IndexOf(s);
                        b = 0x10;
                        for (int j = 0; j < 5; j++)
                        {
                            if ((tcB[idx] & (b >> j)) != 0) tx += unitWidth * 2.5f; else tx += unitWidth;
                        }
                        tx += unitWidth;
                    }
                }
            }

            svg.Append(Util.GetTrialTextSvgElement(x, y + 14));

            svg.AppendLine("</svg>");
            return svg.ToString();
        }
    }
}
