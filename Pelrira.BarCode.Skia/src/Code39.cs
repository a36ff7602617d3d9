/*
 * Renders Code 39 barcodes. The input is upper-cased and wrapped in '*', and each character is
 * looked up in chartable and the entry at the same index in baritable. That entry's nine bits
 * become five bars and four spaces, wide where a bit is set, followed by a narrow gap. Draw
 * delegates to DrawDirect; DrawDirect and DrawDelicate copy their arguments into the p-prefixed
 * fields and then call a private renderer that reads those fields. A non-null image path makes the
 * renderer draw on a fresh MauiGraphics and save it through SaveRotateImage, whose stream backs
 * ImageStream; otherwise it draws on the constructor's canvas. GenerateSVG emits the same symbol
 * as SVG text.
 */
namespace Pelrira.BarCode.Skia
{

    using SkiaSharp;

    using System;
    using System.Collections.Generic;
    using System.Runtime.Versioning;
    using System.Text;

    /// <summary>
    /// These attributes tell the platform compatibility analyzer that the class supports only
    /// Windows, Mac Catalyst and Android, so calls from code that targets other platforms raise
    /// warnings.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    [System.Runtime.Versioning.SupportedOSPlatform("maccatalyst")]
    [System.Runtime.Versioning.SupportedOSPlatform("android")]
    public class Code39 : IBarCodeSkia
    {
        /// <summary>
        /// The drawing origin used by every renderer. The public entry points reset it to 0,0
        /// whenever an image path is in effect, because the image surface is created fresh for each
        /// call.
        /// </summary>
        private float pX;
        private float pY;
        /// <summary>
        /// The target size. DrawDirect sets both values, but DrawDelicate sets only pHeight, so
        /// pWidth keeps whatever the last DrawDirect call left in it.
        /// </summary>
        private float pWidth = 0.0f;
        private float pHeight = 0.0f;

        /// <summary>
        /// Holds dpi and the flags that the renderers check first. Image-mode calls swap it back to
        /// a clone taken before the call, so a dpi default applied during the call does not
        /// persist.
        /// </summary>
        private Common cm;
        private string pFilePath;

        /// <summary>
        /// コンストラクター(Canvas用)
        /// </summary>
        /// <param name="canvas">Canvasインスタンス</param>
        public Code39(SKCanvas canvas)
        {
            // Only this constructor assigns pG. Canvas-mode drawing, which happens when the
            // effective path is null, depends on it.
            this.pG = new MauiGraphics(canvas);
            cm = new Common();
            // A default of 96 dpi, which ImgDpi can override.
            cm.dpi = 96.0f;

            // A null default path makes draws that pass no path argument render onto the wrapped
            // canvas.
            this._imgFilePath = null;
        }

        /// <summary>
        /// コンストラクター(画像ファイル保存用)
        /// </summary>
        /// <param name="imgFilePath">保存するファイルパス</param>
        /// <param name="imgFormat">保存するフォーマット</param>
        public Code39(string imgFilePath, SKEncodedImageFormat imgFormat)
        {
            cm = new Common();
            cm.dpi = 96.0f;

            // Becomes the default output path for every Draw, DrawDirect and DrawDelicate call
            // that passes null as imgFilePath.
            this._imgFilePath = imgFilePath;
            this._imgFormat = imgFormat;
        }

        /// <summary>
        /// コンストラクター(画像ファイル保存用)
        /// </summary>
        /// <param name="imgFormat">保存するフォーマット</param>
        public Code39(SKEncodedImageFormat imgFormat) : this("", imgFormat)
        {
        }

        /// <summary>
        /// コンストラクター(画像ファイル保存用)
        /// </summary>
        public Code39() : this(SKEncodedImageFormat.Png)
        {
        }

        /// <summary>
        /// In canvas mode this is the caller's canvas. In image mode each renderer replaces it with
        /// a new surface, and the public entry point puts the saved reference back afterwards.
        /// </summary>
        private MauiGraphics pG = null;
        private PelriraFont pFont = null;
        /// <summary>
        /// Used only to shorten the span of evenly spaced text. Setting TextFont overwrites it with
        /// Size * 0.3.
        /// </summary>
        private float sizeinPoint = 12.0f * PelriraFont.FontScale;
        /// <summary>
        /// DrawDelicate takes this value from its argument. DrawDirect starts it at 1, and
        /// pDrawDirect then replaces it with a width derived from pWidth.
        /// </summary>
        private float pMinLineWidth = 2.0f;
        private string pCode = "";
        /// <summary>
        /// When pTw is true, text is drawn below the bars. When pKintou is also true, the
        /// characters are spaced evenly across the bar width; otherwise each character starts at
        /// the x position of its own bars.
        /// </summary>
        private bool pTw = true;
        private bool pKintou = true;
        private float pAngle = 0.0f;
        private float _scale = 1.0f;
        /// <summary>
        /// When false, the leading and trailing '*' are still encoded as bars, but their characters
        /// are left out of the text row.
        /// </summary>
        private bool pDispStartStopCode = true;
        /// <summary>
        /// Added to the width of every black bar. The white value below is added to every space and
        /// gap, so these values shift the total width by the number of bars and spaces.
        /// </summary>
        private float pKuroBarChousei = 0.0f;
        private float pShiroBarChousei = 0.0f;

        /// <summary>
        /// The default path. pImgFilePath holds the path actually used by the current call.
        /// </summary>
        private string _imgFilePath = null;
        private SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;

        /// <summary>
        /// The transparent default is passed to SaveRotateImage and becomes the SVG background
        /// fill.
        /// </summary>
        private SKColor _backColor = SKColors.Transparent;
        private SKColor _foreColor = SKColors.Black;

        /// <summary>
        /// 背景色
        /// </summary>
        public SKColor BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        /// <summary>
        /// 前景色
        /// </summary>
        public SKColor ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; }
        }

        /// <summary>
        /// バーコードの下にコードを表示するかどうか
        /// </summary>
        public bool TextWrite { get { return pTw; } set { pTw = value; } }

        /// <summary>
        /// バーコードの文字を均等に配置するかどうか
        /// </summary>
        public bool TextKintou { get { return pKintou; } set { pKintou = value; } }

        /// <summary>
        /// テキストのフォント
        /// </summary>
        public PelriraFont TextFont
        {
            get { return pFont; }
            set
            {
                this.pFont = value;
                // The value must be non-null, because its Size is read immediately to recompute
                // sizeinPoint.
                sizeinPoint = pFont.Size * 0.3f;
            }
        }

        /// <summary>
        /// 回転角度
        /// </summary>
        public float RotateAngle { get { return pAngle; } set { pAngle = value; } }

        /// <summary>
        /// 拡大率
        /// </summary>
        internal float DrawScale { get { return _scale; } set { _scale = value; } }

        /// <summary>
        /// スタートコードとストップコードを描画するかどうか
        /// </summary>
        public bool DispStartStopCode { get { return pDispStartStopCode; } set { pDispStartStopCode = value; } }

        /// <summary>
        /// DrawDirectでバーコードのサイズを調整するかどうか
        /// </summary>
        public bool JustWidthInDrawDirect { get { return pJustWidth; } set { pJustWidth = value; } }

        /// <summary>
        /// 黒いバーの調整値
        /// </summary>
        public float KuroBarChousei { get { return pKuroBarChousei; } set { pKuroBarChousei = value; } }

        /// <summary>
        /// 黒いバーの調整値
        /// </summary>
        public float BlackBarAdjusterByDot { get { return pKuroBarChousei; } set { pKuroBarChousei = value; } }

        /// <summary>
        /// 白いバーの調整値
        /// </summary>
        public float ShiroBarChousei { get { return pShiroBarChousei; } set { pShiroBarChousei = value; } }

        /// <summary>
        /// 白いバーの調整値
        /// </summary>
        public float WhiteBarAdjusterByDot { get { return pShiroBarChousei; } set { pShiroBarChousei = value; } }

        /// <summary>
        /// Set at the start of each public draw call from its argument, or from _imgFilePath when
        /// the argument is null. Non-null selects image mode in every renderer.
        /// </summary>
        private string pImgFilePath = null;

        /// <summary>
        /// Filled through the out parameter of SaveRotateImage in image mode. Canvas-mode draws and
        /// the early return for an empty code leave it unchanged.
        /// </summary>
        private System.IO.MemoryStream _imageStream;
        private bool pJustWidth = false;

        /// <summary>
        /// 基本画像のメモリストリーム。
        /// </summary>
        public System.IO.MemoryStream ImageStream { get { return _imageStream; } set { _imageStream = value; } }

        /// <summary>
        /// Base64に変換された画像ストリームデータ
        /// </summary>
        public string ImageBase64
        {
            get
            {
                // Returns an empty string until an image-mode draw has produced a stream.
                if (this._imageStream == null)
                {
                    return string.Empty;
                }
                // Rewinds the stream for later readers. ToArray itself returns the whole buffer
                // regardless of Position.
                this._imageStream.Position = 0;
                byte[] data = this._imageStream.ToArray();
                return System.Convert.ToBase64String(data);
            }
        }

        /// <summary>
        /// Return image dpi
        /// </summary>
        public float ImgDpi { get { return cm.dpi; } set { cm.dpi = value; } }

        /// <summary>
        /// バーコードを画像として保存（または指定したSKCanvasへ）・描画バーコードの幅を正確に調整することはしない
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標（ピクセル）</param>
        /// <param name="y">左上のY座標（ピクセル）</param>
        /// <param name="width">バーコードの幅（全体の幅・ピクセル）</param>
        /// <param name="height">バーコードの高さ（ピクセル）</param>
        public void Draw(string code, float x, float y, float width, float height)
        {
            // Both Draw overloads end in DrawDirect with pJustWidth set to true. The field keeps
            // that value afterwards, so later DrawDirect calls and GenerateSVG also use the 2.5
            // wide ratio.
            this.Draw(code, x, y, width, height, null);
        }
        /// <summary>
        /// バーコードを画像として保存（または指定したSKCanvasへ）・描画バーコードの幅を正確に調整することはしない
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標（ピクセル）</param>
        /// <param name="y">左上のY座標（ピクセル）</param>
        /// <param name="width">バーコードの幅（全体の幅・ピクセル）</param>
        /// <param name="height">バーコードの高さ（ピクセル）</param>
        /// <param name="imgFilePath">保存するファイル名（絶対パス）</param>
        public void Draw(string code, float x, float y, float width, float height, string imgFilePath)
        {
            // 調整しない前提
            this.pJustWidth = true;

            // 直接描画メソッドを呼び出し
            this.DrawDirect(code, x, y, width, height, imgFilePath);
        }

        /// <summary>
        /// Draws bars at fixed widths of 4 and 10 units into an off-screen canvas1 that is exactly
        /// as wide as their sum, then passes canvas1 to pG.DrawImage with the pX, pY, pWidth,
        /// pHeight rectangle. Text positions are then scaled by pWidth / size. An entry with k set
        /// bits adds (9 − k)·4 + k·10 + 4 units; for k = 3 that is 24 + 30 + 4 = 58.
        /// </summary>
        private void pDraw()
        {
            // Checked before any field is read or any surface is created, so a flagged cm throws
            // without drawing anything.
            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // start character and stop character
            string isoOutput = "*" + pCode.ToUpper() + "*";

            // Extra height for the text row: 12, or the font's Size when a font is set. It is
            // added to the surface height here, together with 50 more pixels, and is passed to
            // SaveRotateImage.
            float textAreaSpace = 0.0f;
            if (this.pImgFilePath != null)
            {
                if (this.TextWrite)
                {
                    textAreaSpace = 12.0f;
                    if (pFont != null) textAreaSpace = pFont.Size;
                }
                // A new surface for each image-mode call, replacing pG. The public caller restores
                // the previous reference afterwards.
                pG = new MauiGraphics((int) this.pWidth, (int) (this.pHeight + textAreaSpace + 50));
            }
            else if (this.pAngle != 0.0f)
            {
                // Rotates about the bottom-left corner of the bars. RestoreState is called under
                // the same condition at the end of this method.
                pG.Rotate(this.pX, this.pY + pHeight, this.pAngle);
            }

            // code39 allows a different pattern for small and large bars

            float smallBlackBar = 4;
            // Index 0 is the narrow width and index 1 the wide width. Spaces and the
            // intercharacter gap use the same two values as bars.
            float largeBlackBar = 10;
            float[] lineSize = { smallBlackBar, largeBlackBar };

            // allowed characters
            string chartable = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-. *$/+%";

            // code for each character specifying whether each bit is narrow (0) or wide (1)
            int[] baritable = { 0x121, 0x061, 0x160, 0x031, 0x130, 0x070, 0x025, 0x124, 0x064, 0x034, 0x109, 0x049, 0x148, 0x019, 0x118, 0x058, 0x00D, 0x10C, 0x04C, 0x01C, 0x103, 0x043, 0x142, 0x013, 0x112, 0x052, 0x007, 0x106, 0x046, 0x016, 0x181, 0x0C1, 0x1C0, 0x091, 0x190, 0x0D0, 0x085, 0x184, 0x0C4, 0x094, 0x0A8, 0x0A2, 0x08A, 0x02A };

            // get the barcode size in pixels

            float size = 0;
            // The measuring pass. It throws errCode39BadChar on the first character not found in
            // chartable, before anything is drawn. Lower case is accepted only because of the
            // earlier ToUpper, and a '*' inside the code is accepted as an ordinary character.
            for (int i = 0; i < isoOutput.Length; i++)
            {
                string c = isoOutput.Substring(i, 1);
                int t = chartable.IndexOf(c);
                if (t == -1)
                {
                    throw new errCode39BadChar(c);
                }

                // The mask 0x100 shifted right by j tests bits 8 down to 0. Bit 8 therefore maps
                // to the first bar, and bit 0 to the last element.
                int b = 0x100;

                // for every bit, add the bit width from the table
                for (int j = 0; j < 9; j++)
                {
                    int linetype = 0;
                    if ((baritable[t] & (b >> j)) != 0)
                    {
                        linetype = 1;
                    }
                    size += lineSize[linetype];
                }

                // add intercharacter gap
                size += lineSize[0];
            }

            // plot the barcode

            int charstart = 0;
            // charstart and charend bound the characters that get text. rennberi holds one x
            // offset for each character of text.
            int charend = isoOutput.Length;
            float[] rennberi = new float[isoOutput.Length];

            //字をスタート文字、ストップ文字以外を中央に配置する設定ならば
            //スタート文字の位置から描画し始めの位置を-1する
            if (!this.pDispStartStopCode)
            {
                // Hiding the start and stop characters drops the first and last index and shrinks
                // rennberi by two. Text then reads rennberi[k - 1].
                charstart = 1;
                charend = isoOutput.Length - 1;
                rennberi = new float[isoOutput.Length - 2];
            }

            //***** バーコード描画（幅調整） **********************************

            int h = (int)this.pHeight;
            // The width is truncated to an int, so the fractional part of size is dropped from the
            // bitmap.
            MauiGraphics canvas1 = new MauiGraphics((Int32)size, h);

            // Reused as the running x offset while drawing. After the loop it again equals the
            // measured total, which the text scaling below divides by.
            size = 0;
            int barashisu = 0;

            for (int i = 0; i < isoOutput.Length; i++)
            {
                //字を中央に配置する設定ならば、各文字の開始位置を記録する
                //（バーコードの描画が終了した後に正確に描画する）
                if (this.pTw && !this.pKintou)
                {
                    // Records the character's start offset before its bars advance size. It is
                    // filled only when per-character text will read it.
                    if (i >= charstart && i < charend)
                    {
                        rennberi[barashisu++] = size;
                    }
                }

                string c = isoOutput.Substring(i, 1);
                int t = chartable.IndexOf(c);

                // draw every bit of actual escaped data
                // 1 is a wide bar, 0 is a narrow bar

                int b = 0x100;
                for (int j = 0; j < 9; j++)
                {
                    int linetype = 0;


                    if ((baritable[t] & (b >> j)) != 0)
                    {
                        linetype = 1;
                    }

                    // Even j values (0, 2, 4, 6, 8) are the five bars. Odd values are spaces and
                    // only advance x.
                    if (j % 2 == 0)
                    {
                        canvas1.FillRectangle(this._foreColor, new RectangleF(size, 0, lineSize[linetype], h));
                    }

                    size += lineSize[linetype];
                }

                // add intercharacter gap
                size += lineSize[0];
            }

            // The returned stream is later handed to SaveRotateImage as its last argument.
            System.IO.MemoryStream imageStream1 = pG.DrawImage(canvas1, this.pX, this.pY, this.pWidth, this.pHeight, this._imgFilePath, 0);

            //***** 字を描画 **********************************
            h = Convert.ToInt32(this.pHeight);
            if (this.pTw)
            {
                if (!this.pKintou)
                {//文字を均等に配置しない場合

                    for (int k = charstart; k < charend; k++)
                    {
                        if (this.pDispStartStopCode)
                        {
                            // Maps a unit offset to pixels. For example, offset 58 out of size 580
                            // with pWidth 290 gives pX + 29.
                            pG.DrawString(isoOutput.Substring(k, 1), pFont,
                                this._foreColor,
                                pX + rennberi[k] * pWidth / size,
                                pY + (h + cm.CmTo(pG, 0.01f)) * this.pHeight / h);
                        }
                        else
                        {
                            // Shifted by one, because rennberi was filled starting at index 1 when
                            // the start and stop text is hidden.
                            pG.DrawString(isoOutput.Substring(k, 1), pFont,
                                this._foreColor,
                                pX + rennberi[k - 1] * pWidth / size,
                                pY + (h + cm.CmTo(pG, 0.01f)) * this.pHeight / h);
                        }
                    }
                }
                else
                {//文字を均等に配置

                    // modosi is 2 when the '*' characters are left out of the text. It both
                    // narrows the loop and shifts k down by 1, so the first character shown sits
                    // at step 0.
                    int modosi = 0;
                    if (!pDispStartStopCode) modosi = 2;
                    // The span for the character starts is pWidth minus one font width
                    // (sizeinPoint through PointTo) and a CmTo(0.1) margin.
                    float barWidth = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f));

                    // Divides by the character count minus one, so the first and last characters
                    // land at the ends of the span. For "*AB*" with start and stop shown, 4 − 0 −
                    // 1 = 3 steps; with them hidden, 4 − 2 − 1 = 1 step for "A" and "B".
                    float rennberiDMY = barWidth / (isoOutput.Length - modosi - 1);
                    for (int k = charstart; k < charend; k++)
                    {
                        // Each x is pX + index × step + CmTo(0.05). With a 300 span and 3 steps,
                        // the characters start at 0, 100, 200 and 300, each plus the offset.
                        pG.DrawString(isoOutput.Substring(k, 1), pFont,
                            this._foreColor,
                            (float)(pX + (k - modosi / 2) * (rennberiDMY) + cm.CmTo(pG, 0.05f)),
                            (float)(pY + (h + cm.CmTo(pG, 0.01f)) * this.pHeight / h));
                    }
                }
            }

            //************* 赤い追加文字列
            Util.DrawRedText(pG, pX, this.pY + this.pHeight - cm.PointTo(pG, 14.0f));

            if (this.pImgFilePath != null)
            {
				// Writes the image with the current angle and stores the encoded result in
				// _imageStream. The width argument is pWidth, and the height is pHeight plus
				// textAreaSpace.
				pG.SaveRotateImage(this.pAngle, pG.Context, this.pWidth, this.pHeight, textAreaSpace, this.pImgFilePath, this._imgFormat, out this._imageStream, this._backColor, imageStream1);
			}
            else if (this.pAngle != 0.0f)
            {
                // Pairs with the Rotate call at the start, so later drawing on the caller's canvas
                // is not rotated.
                pG.RestoreState();
            }
        }

        /// <summary>
        /// バーコードを画像として保存・描画バーコードの幅は正確に調整される
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標（ピクセル）</param>
        /// <param name="y">左上のY座標（ピクセル）</param>
        /// <param name="minLineWidth">バーコードの同じ幅のバーの最小太幅（ピクセル）（この幅を約2.5倍した幅は別の太さのバー）</param>
        /// <param name="height">バーコードの高さ（ピクセル）</param>
        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height)
        {
            // Passing null lets _imgFilePath decide between canvas mode and image mode.
            this.DrawDelicate(code, x, y, minLineWidth, height, null);
        }
        /// <summary>
        /// バーコードを画像として保存・描画バーコードの幅は正確に調整される
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標（ピクセル）</param>
        /// <param name="y">左上のY座標（ピクセル）</param>
        /// <param name="minLineWidth">バーコードの同じ幅のバーの最小太幅（ピクセル）（この幅を約2.5倍した幅は別の太さのバー）</param>
        /// <param name="height">バーコードの高さ（ピクセル）</param>
        /// <param name="imgFilePath">保存するファイル名（絶対パス）</param>
        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath)
        {
            // Stays null in canvas mode. The restore below runs only in image mode, so it never
            // assigns null to cm.
            Common cSub = null;

            // pWidth is not set here. pDrawDelicate computes the width from the minimum line width
            // instead.
            this.pX = x;
            this.pY = y;
            this.pCode = code;
            this.pMinLineWidth = minLineWidth;
            this.pHeight = height;

            // An explicit path argument overrides the constructor's default for this call only.
            this.pImgFilePath = this._imgFilePath;
            if (imgFilePath != null)
            {
                this.pImgFilePath = imgFilePath;
            }

            if (this.pImgFilePath != null)
            {
                // The clone is taken before the dpi default is applied, so restoring it afterwards
                // undoes that default.
                cSub = this.cm.Clone();

                if (cm.dpi == 0.0f)
                {
                    cm.dpi = 96.0f;
                }

                // Image surfaces start at their own origin, so the caller's x and y are ignored in
                // image mode.
                this.pX = 0;
                this.pY = 0;
            }

            // pDrawDelicate replaces pG in image mode. Keeping the old reference lets a later
            // canvas-mode call draw on the original canvas again.
            MauiGraphics savedG = pG;
            this.pDrawDelicate();

            if (this.pImgFilePath != null)
            {
                // Runs only after pDrawDelicate returns normally.
                cm = cSub;
                pG = savedG;
            }
        }

        /// <summary>
        /// 指定した最小線幅で描画する
        /// </summary>
        private void pDrawDelicate()
        {
            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // start character and stop character
            string isoOutput = "*" + this.pCode.ToUpper() + "*";

            float textAreaSpace = 0.0f;
            if (this.pImgFilePath != null)
            {
                if (this.TextWrite)
                {
                    textAreaSpace = 12.0f;
                    if (pFont != null) textAreaSpace = pFont.Size;
                }
                // The surface is at least 1024 wide and is widened to an upper bound of the bars,
                // because the final width is only known after drawing. SaveRotateImage is given
                // (int)size to crop it.
                float maxAdj = Math.Max(this.KuroBarChousei, this.ShiroBarChousei);
                // An upper bound per character of seven narrow and three wide elements at the
                // larger adjuster, with wide taken at 3×. For example, with min 2, adjusters 0 and
                // "*A*": 3 × (7·2 + 3·6) = 96, so the 1024 floor applies. A 40-character string
                // gives 1280.
                float maxW = this.pX + isoOutput.Length * (7 * (this.pMinLineWidth + maxAdj) + 3 * (this.pMinLineWidth * 3.0f + maxAdj));
                // The height is fixed at 1024 regardless of pHeight and textAreaSpace. The save
                // call receives the real sizes.
                pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling(maxW)), 1024);
            }
            else if (this.pAngle != 0.0f)
            {
                pG.Rotate(this.pX, this.pY + pHeight, this.pAngle);
            }

            // The narrow width is the minimum plus the adjuster. The wide width defaults to 2.5 ×
            // the minimum plus the adjuster; min 2 gives 2 and 5.
            float smallBlackBar = this.pMinLineWidth + this.KuroBarChousei;
            float largeBlackBar = this.pMinLineWidth * 2.5f + this.KuroBarChousei;
            float smallWhiteBar = this.pMinLineWidth + this.ShiroBarChousei;
            float largeWhiteBar = this.pMinLineWidth * 2.5f + this.ShiroBarChousei;

            // Any minimum not divisible by 2 switches to a 3× wide element: min 3 gives 9 instead
            // of 7.5, min 1 gives 3, and min 1.5 gives 4.5.
            if (this.pMinLineWidth % 2 != 0)
            {
                largeBlackBar = this.pMinLineWidth * 3.0f + this.KuroBarChousei;
                largeWhiteBar = this.pMinLineWidth * 3.0f + this.ShiroBarChousei;
            }

            // Indices 0 and 1 hold the black narrow and wide widths; 2 and 3 hold the white narrow
            // and wide widths.
            float[] lineSize = { smallBlackBar, largeBlackBar, smallWhiteBar, largeWhiteBar };

            // allowed characters
            string chartable = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-. *$/+%";

            // code for each character specifying whether each bit is narrow (0) or wide (1)
            int[] baritable = { 0x121, 0x061, 0x160, 0x031, 0x130, 0x070, 0x025, 0x124, 0x064, 0x034, 0x109, 0x049, 0x148, 0x019, 0x118, 0x058, 0x00D, 0x10C, 0x04C, 0x01C, 0x103, 0x043, 0x142, 0x013, 0x112, 0x052, 0x007, 0x106, 0x046, 0x016, 0x181, 0x0C1, 0x1C0, 0x091, 0x190, 0x0D0, 0x085, 0x184, 0x0C4, 0x094, 0x0A8, 0x0A2, 0x08A, 0x02A };

            int charstart = 0;
            int charend = isoOutput.Length;

            //字をスタート文字、ストップ文字以外を中央に配置する設定ならば
            //スタート文字の位置から描画し始めの位置を-1する
            if (!this.pDispStartStopCode)
            {
                charstart = 1;
                charend = isoOutput.Length - 1;
            }

            //***** バーコード描画 **********************************
            float size = this.pX;

            // This bracket, closed by EndNoBlur after the loop, also encloses the per-character
            // text drawn inside the loop.
            Util.BeginNoBlur(pG);

            for (int i = 0; i < isoOutput.Length; i++)
            {
                //字を中央に配置する設定ならば、バーの位置に合わせて字を描画する
                if (this.pTw && !this.pKintou)
                {
                    if (i >= charstart && i < charend)
                    {
                        // Drawn before this character's bars advance size, so each glyph starts at
                        // the left edge of its first bar, just below the bars.
                        pG.DrawString(isoOutput.Substring(i, 1), pFont, _foreColor, size, this.pY + this.pHeight + cm.CmTo(pG, 0.01f));
                    }
                }

                string c = isoOutput.Substring(i, 1);
                int t = chartable.IndexOf(c);
                // The check happens in the single drawing pass, so characters before a bad one
                // have already been drawn when the exception is thrown.
                if (t == -1)
                {
                    throw new errCode39BadChar(c);
                }

                int b = 0x100;

                for (int j = 0; j < 9; j++)
                {
                    int linetype = 0;
                    int spacetype = 2;
                    if ((baritable[t] & (b >> j)) != 0)
                    {
                        linetype = 1;
                        spacetype = 3;
                    }

                    // Bars use the black widths (index 0 or 1), and spaces use the white widths
                    // (index 2 or 3). The gap after each character is always smallWhiteBar.
                    if (j % 2 == 0)
                    {
                        pG.FillRectangle(this._foreColor, new RectangleF(size, this.pY, lineSize[linetype], this.pHeight));
                        size += lineSize[linetype];
                    }
                    else
                    {
                        size += lineSize[spacetype];
                    }
                }

                // add intercharacter gap
                size += smallWhiteBar;
            }

            Util.EndNoBlur(pG);

            //*****  文字を描画 **********************************
            if (this.pTw && this.pKintou)
            {
                //文字を均等に配置の場合、後から文字を描画

                int modosi = 0;
                if (!pDispStartStopCode) modosi = 2;
                // size started at pX, so subtracting pX gives the drawn bar width, including the
                // final gap. From that width, one font width and a CmTo(0.1) margin are removed.
                float barWidth = size - this.pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f);

                float rennberiDMY = barWidth / (isoOutput.Length - modosi - 1);
                // The loop covers indices 1 to length − 2 when the '*' characters are hidden, and
                // every index otherwise.
                for (int k = (modosi / 2); k < (isoOutput.Length - (modosi / 2)); k++)
                {
                    pG.DrawString(isoOutput.Substring(k, 1), pFont,
                        this._foreColor,
                        pX + (k - modosi / 2) * (rennberiDMY) + cm.CmTo(pG, 0.05f),
                        pY + this.pHeight + cm.CmTo(pG, 0.01f));
                }
            }

            //************* 赤い追加文字列
            Util.DrawRedText(pG, pX, this.pY + this.pHeight - cm.PointTo(pG, 14.0f));

            if (this.pImgFilePath != null)
            {
                // The drawn extent, truncated to an int, is passed as the width. Because pX is 0
                // in image mode, the image keeps only the bars, not the rest of the 1024-wide
                // surface.
                this.pG.SaveRotateImage(this.pAngle, pG.Context, (int)size, this.pHeight, textAreaSpace, this.pImgFilePath, this._imgFormat, out this._imageStream, this._backColor, null);
            }
            else if (this.pAngle != 0.0f)
            {
                pG.RestoreState();
            }
        }

        /// <summary>
        /// ・描画バーコードの幅は正確に調整される
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標（ピクセル）</param>
        /// <param name="y">左上のY座標（ピクセル）</param>
        /// <param name="width">バーコードの幅（全体の幅・ピクセル）</param>
        /// <param name="height">バーコードの高さ（ピクセル）</param>
        public void DrawDirect(string code, float x, float y, float width, float height)
        {
            // Passing null lets _imgFilePath decide between canvas mode and image mode.
            this.DrawDirect(code, x, y, width, height, null);
        }
        /// <summary>
        /// ・描画バーコードの幅は正確に調整される
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標（ピクセル）</param>
        /// <param name="y">左上のY座標（ピクセル）</param>
        /// <param name="width">バーコードの幅（全体の幅・ピクセル）</param>
        /// <param name="height">バーコードの高さ（ピクセル）</param>
        /// <param name="imgFilePath">保存するファイル名（絶対パス）</param>
        public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath)
        {
            Common cSub = null;

            // An explicit path argument overrides the constructor's default for this call only.
            this.pImgFilePath = this._imgFilePath;
            if (imgFilePath != null)
            {
                this.pImgFilePath = imgFilePath;
            }
            if (this.pImgFilePath != null)
            {
                //フィールドに格納する前に設定dpiを保存し、未設定ならdpiを96にする
                cSub = this.cm.Clone();
                // Applied to cm after the clone, so the default lasts only for this call.
                if (cm.dpi == 0.0f)
                {
                    cm.dpi = 96.0f;
                }

                // Image mode draws from 0,0 on a surface sized width by height plus the text row.
                // Canvas mode draws at the caller's coordinates.
                this.pX = 0.0f;
                this.pY = 0.0f;
                this.pHeight = height;
                this.pWidth = width;
            }
            else
            {
                this.pX = x;
                this.pY = y;
                this.pHeight = height;
                this.pWidth = width;
            }

            this.pCode = code;
            // Starting at 1 matters in the first pass: 1 % 2 != 0, so the unit wide width is 3
            // when pJustWidth is false.
            this.pMinLineWidth = 1.0f;

            // An empty code returns after the fields are set but before any surface, license check
            // or stream is touched.
            if (this.pCode == "") return;
            // pDrawDirect replaces pG in image mode. Keeping the old reference lets a later
            // canvas-mode call reach the original canvas.
            MauiGraphics savedG = pG;
            this.pDrawDirect();

            if (this.pImgFilePath != null)
            {
                // Runs only after pDrawDirect returns normally.
                cm = cSub;
                pG = savedG;
            }
        }

        /// <summary>
        /// 画像ファイルを保存する直接描画
        /// </summary>
        private void pDrawDirect()
        {
            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // start character and stop character
            string isoOutput = "*" + this.pCode.ToUpper() + "*";

            float textAreaSpace = 0.0f;
            if (this.pImgFilePath != null)
            {
                if (this.TextWrite)
                {
                    textAreaSpace = 12.0f;
                    if (pFont != null) textAreaSpace = pFont.Size;
                }
                // The first surface for this call. It is replaced again after the measuring pass,
                // so the drawing pass starts on a blank surface.
                pG = new MauiGraphics((int)this.pWidth, (int)(this.pHeight+ textAreaSpace));
            }
            else if (this.pAngle != 0.0f)
            {
                // Rotates about the bottom-left corner of the bars, with RestoreState at the end
                // under the same condition.
                pG.Rotate(this.pX, this.pY + pHeight, this.pAngle);
            }

            // code39 allows a different pattern for small and large bars

            float smallBlackBar = this.pMinLineWidth + this.KuroBarChousei;
            float largeBlackBar = this.pMinLineWidth * 2.5f + this.KuroBarChousei;
            float smallWhiteBar = this.pMinLineWidth + this.ShiroBarChousei;
            float largeWhiteBar = this.pMinLineWidth * 2.5f + this.ShiroBarChousei;

            if (!pJustWidth)
            {
                if (this.pMinLineWidth % 2 != 0)
                {
                    largeBlackBar = this.pMinLineWidth * 3.0f + this.KuroBarChousei;
                    largeWhiteBar = this.pMinLineWidth * 3.0f + this.ShiroBarChousei;
                }
            }

            // Only the array is kept from here. Both passes below rewrite all four slots at the
            // start of each pass.
            float[] lineSize = { smallBlackBar, largeBlackBar, smallWhiteBar, largeWhiteBar };

            // allowed characters
            string chartable = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-. *$/+%";

            // code for each character specifying whether each bit is narrow (0) or wide (1)
            int[] baritable = { 0x121, 0x061, 0x160, 0x031, 0x130, 0x070, 0x025, 0x124, 0x064, 0x034, 0x109, 0x049, 0x148, 0x019, 0x118, 0x058, 0x00D, 0x10C, 0x04C, 0x01C, 0x103, 0x043, 0x142, 0x013, 0x112, 0x052, 0x007, 0x106, 0x046, 0x016, 0x181, 0x0C1, 0x1C0, 0x091, 0x190, 0x0D0, 0x085, 0x184, 0x0C4, 0x094, 0x0A8, 0x0A2, 0x08A, 0x02A };

            // get the barcode size in pixels
            int charstart = 0;
            int charend = isoOutput.Length;

            //字をスタート文字、ストップ文字以外を中央に配置する設定ならば
            //スタート文字の位置から描画し始めの位置を-1する
            if (!this.pDispStartStopCode)
            {
                charstart = 1;
                charend = isoOutput.Length - 1;
            }

            //***** バーコード描画処理（デフォルトの太さでバーコードを描画する） **********************************
            float size = 0;
            // Pass 0 measures at unit widths and counts bars and spaces without drawing anything.
            // Pass 1 draws with the narrow width derived from that measurement.
            for (int l = 0; l < 2; l++)
            {
                if (l == 0)
                {
                    // The unit widths are 1 narrow and 2.5 wide, or 3 wide when pJustWidth is
                    // false, because pMinLineWidth is still 1 at this point.
                    smallBlackBar = (1);
                    smallWhiteBar = (1);
                    largeBlackBar = (2.5f);
                    largeWhiteBar = (2.5f);
                    if (!pJustWidth)
                    {
                        if (this.pMinLineWidth % 2 != 0)
                        {
                            largeBlackBar = (3f);
                            largeWhiteBar = (3f);
                        }
                    }
                }
                else
                {
                    // Uses the pMinLineWidth derived at the end of pass 0, with the same 2.5/3
                    // rule and the adjusters.
                    smallBlackBar = this.pMinLineWidth + this.KuroBarChousei;
                    largeBlackBar = this.pMinLineWidth * 2.5f + this.KuroBarChousei;
                    smallWhiteBar = this.pMinLineWidth + this.ShiroBarChousei;
                    largeWhiteBar = this.pMinLineWidth * 2.5f + this.ShiroBarChousei;

                    if (!pJustWidth)
                    {
                        if (this.pMinLineWidth % 2 != 0)
                        {
                            largeBlackBar = this.pMinLineWidth * 3.0f + this.KuroBarChousei;
                            largeWhiteBar = this.pMinLineWidth * 3.0f + this.ShiroBarChousei;
                        }
                    }
                }

                lineSize[0] = smallBlackBar;
                lineSize[1] = largeBlackBar;
                lineSize[2] = smallWhiteBar;
                lineSize[3] = largeWhiteBar;

                // black and white count bars and spaces for the adjuster correction: five and four
                // per character. Intercharacter gaps are not counted.
                size = 0;
                int black = 0;
                int white = 0;

                // Only the drawing pass is bracketed; it is closed by EndNoBlur after the
                // character loop.
                if(l>0)Util.BeginNoBlur(pG);

                for (int i = 0; i < isoOutput.Length; i++)
                {
                    //字を中央に配置する設定ならば、バーの位置に合わせて字を描画する
                    if (l > 0)
                    {
                        if (this.pTw && !this.pKintou)
                        {
                            if (i >= charstart && i < charend)
                            {
                                // Placed at the left edge of the character's first bar, offset by
                                // pX, just below the bars.
                                pG.DrawString(isoOutput.Substring(i, 1), pFont, _foreColor, pX + size, this.pY + this.pHeight + cm.CmTo(pG, 0.01f));
                            }
                        }
                    }

                    string c = isoOutput.Substring(i, 1);
                    int t = chartable.IndexOf(c);
                    if (t == -1)
                    {
                        throw new errCode39BadChar(c);
                    }

                    int b = 0x100;

                    // for every bit, add the bit width from the table
                    for (int j = 0; j < 9; j++)
                    {
                        int linetype = 0;
                        int spacetype = 2;
                        if ((baritable[t] & (b >> j)) != 0)
                        {
                            linetype = 1;
                            spacetype = 3;
                        }

                        // In pass 0 this only accumulates widths. Pass 1 also fills the bars,
                        // shifted by pX because size starts at 0 here.
                        if (j % 2 == 0)
                        {
                            if (l > 0)
                            {
                                pG.FillRectangle(this._foreColor, new RectangleF(this.pX + size, this.pY, lineSize[linetype], this.pHeight));
                            }
                            size += lineSize[linetype];
                            black++;
                        }
                        else
                        {
                            size += lineSize[spacetype];
                            white++;
                        }
                    }


                    // add intercharacter gap
                    //smallWhiteBar(1)は白いバーが一本しか無いのでそのまま幅を指定する
                    size += smallWhiteBar;
                }

                if (l > 0) Util.EndNoBlur(pG);

                //*****  文字を描画 **********************************
                if (l > 0)
                {
                    if (this.pTw && this.pKintou)
                    {
                        //文字を均等に配置の場合、後から文字を描画

                        int modosi = 0;
                        if (!pDispStartStopCode) modosi = 2;
                        // Unlike pDrawDelicate, size here excludes pX. The span is the drawn
                        // width, including the final gap, minus one font width and a CmTo(0.1)
                        // margin.
                        float barWidth = size - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f);

                        // Divides by the shown character count minus one, so the first and last
                        // glyphs land at the ends of the span. For example, "*AB*" with '*' shown
                        // gives 3 steps.
                        float rennberiDMY = barWidth / (isoOutput.Length - modosi - 1);
                        for (int k = (modosi / 2); k < (isoOutput.Length - (modosi / 2)); k++)
                        {
                            pG.DrawString(isoOutput.Substring(k, 1), pFont,
                                this._foreColor,
                               (float)(pX + (k - modosi / 2) * (rennberiDMY) + cm.CmTo(pG, 0.05f)),
                                (float)(pY + this.pHeight + cm.CmTo(pG, 0.01f)));//ここピクセル位置しか出来ない
                        }
                    }
                }

                // The pixels left after the adjusters, divided by the unit width. For example,
                // pWidth 200, adjusters 0 and measured size 48 give 4 when pJustWidth is false
                // (truncated from 4.1667) and 4.1667 when it is true.
                if (l == 0)
                {
                    //*****  最小線を求める *********
                    if (!pJustWidth) this.pMinLineWidth = (Int32)(((this.pWidth - ((float)black) * this.KuroBarChousei - ((float)white) * this.ShiroBarChousei)) / ((float)size));
                    else this.pMinLineWidth = ((this.pWidth - ((float)black) * this.KuroBarChousei - ((float)white) * this.ShiroBarChousei)) / ((float)size);
                    // Only an exact 0 is replaced. Truncation gives 0 for any result below 1 (such
                    // as 30 / 48); with pJustWidth, a fraction such as 0.625 is kept.
                    if (this.pMinLineWidth == 0) this.pMinLineWidth = 1;

                    //***** バーコード描画（幅調整） **********************************
                    if (this.pImgFilePath != null)
                    {
                        // Recreated so that pass 1 draws on a clean surface of the same size.
                        pG = new MauiGraphics((int)this.pWidth, (int)(this.pHeight+ textAreaSpace));
                    }
                }
            }

            //************* 赤い追加文字列
            Util.DrawRedText(pG, pX, this.pY + this.pHeight - cm.PointTo(pG, 14.0f));

            if (this.pImgFilePath != null)
            {
                // Saves with pWidth as the width and pHeight plus textAreaSpace as the height; the
                // encoded result lands in _imageStream.
                this.pG.SaveRotateImage(this.pAngle, pG.Context, this.pWidth, this.pHeight, textAreaSpace, this.pImgFilePath, this._imgFormat, out this._imageStream, this._backColor, null);
            }
            else if (this.pAngle != 0.0f)
            {
                pG.RestoreState();
            }
        }

        /// <summary>
        /// バーコードをSVGファイルとして保存
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標</param>
        /// <param name="y">左上のY座標</param>
        /// <param name="width">バーコードの幅</param>
        /// <param name="height">バーコードの高さ</param>
        /// <param name="filePath">保存するファイルパス</param>
        public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
        {
            // The text is built first, so an empty code writes an empty file and a bad character
            // throws before the file is touched.
            string svgContent = GenerateSVG(code, x, y, width, height);
            
            // 拡張子が指定されていない場合はSVGを追加
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) && 
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
                // The check ignores case: "out" becomes "out.svg", while "a.SVG" and "a.svgz" are
                // kept as they are.
                filePath += ".svg";
            }
            
            System.IO.File.WriteAllText(filePath, svgContent, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// バーコードをSVG文字列として取得
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標</param>
        /// <param name="y">左上のY座標</param>
        /// <param name="width">バーコードの幅</param>
        /// <param name="height">バーコードの高さ</param>
        /// <returns>SVG文字列</returns>
        public string WriteSVGToString(string code, float x, float y, float width, float height)
        {
            return GenerateSVG(code, x, y, width, height);
        }

        /// <summary>
        /// SVG形式でバーコードを生成
        /// </summary>
        private string GenerateSVG(string code, float x, float y, float width, float height)
        {
            // Null or empty input returns an empty string before the license checks, so it never
            // throws here.
            if (string.IsNullOrEmpty(code)) return string.Empty;

            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // The upper-cased code is kept separately, because the text row uses it without the
            // '*' characters when they are hidden.
            code = code.ToUpper();
            string isoOutput = "*" + code + "*";

            // フォント設定の取得
            float fontSizePt = 14.0f;
            string fontFamily = "Arial";
            string fontWeight = "normal";
            string fontStyle = "normal";
            string textDecoration = "none";
            
            if (pFont != null)
            {
                // With a font set, the size becomes Size × 1.5 and is written into font-size
                // without a unit. Without one, 14 is used.
                fontSizePt = pFont.Size * 1.5f;
                fontFamily = pFont.Name;
                fontWeight = pFont.IsBold ? "bold" : "normal";
                fontStyle = pFont.IsItalic ? "italic" : "normal";
            }

            // テキスト表示分の高さを含む合計の高さ
            float textAreaSpace = this.pTw ? fontSizePt + 4.0f : 0.0f;
            float svgHeight = height + textAreaSpace;

            // バーコードパターン定義
            string chartable = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-. *$/+%";
            int[] baritable = { 0x121, 0x061, 0x160, 0x031, 0x130, 0x070, 0x025, 0x124, 0x064, 0x034, 0x109, 0x049, 0x148, 0x019, 0x118, 0x058, 0x00D, 0x10C, 0x04C, 0x01C, 0x103, 0x043, 0x142, 0x013, 0x112, 0x052, 0x007, 0x106, 0x046, 0x016, 0x181, 0x0C1, 0x1C0, 0x091, 0x190, 0x0D0, 0x085, 0x184, 0x0C4, 0x094, 0x0A8, 0x0A2, 0x08A, 0x02A };

            float smallSize = 1.0f;
            // The wide-to-narrow ratio depends only on pJustWidth. Unlike the raster renderers, it
            // does not depend on whether the line width is odd.
            float largeSize = this.pJustWidth ? 2.5f : 3.0f;
            float totalBarWidth = 0.0f;

            // 全体の幅（バーコード自体の幅）を計算
            for (int i = 0; i < isoOutput.Length; i++)
            {
                // The lookup uses the char overload, the same table as the raster paths, and
                // throws errCode39BadChar on the first character not found.
                int t = chartable.IndexOf(isoOutput[i]);
                if (t == -1) throw new errCode39BadChar(isoOutput.Substring(i, 1));

                int b = 0x100;
                for (int j = 0; j < 9; j++)
                {
                    float lineSizeVal = ((baritable[t] & (b >> j)) != 0) ? largeSize : smallSize;
                    totalBarWidth += lineSizeVal;
                }
                totalBarWidth += smallSize;
            }
            // Only the gaps between characters are counted: "*A*" has 3 characters and 2 gaps. The
            // drawing loop below matches this by skipping the gap after the last character.
            totalBarWidth -= smallSize; // 最後の余分な間隔を除去

            // The pixels per unit. For example, width 300 over 60 units gives 5, so narrow
            // elements are 5 and wide ones 12.5 or 15.
            float sizeRatio = width / totalBarWidth;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // The canvas spans x + width, so bars starting at x stay inside it. The same values
            // are used for the viewBox, so one user unit equals one pixel.
            float totalW = x + width;
            float totalH = y + svgHeight;
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n", totalW, totalH);

            // 背景色
            string bgColor = Util.ColorToSvgString(this._backColor);
            // A full-canvas rectangle, drawn first so that the bars and text paint over it.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n", totalW, totalH, bgColor);

            // 前景色
            string strokeColor = Util.ColorToSvgString(this._foreColor);

            // 調整済みの太幅（黒・白）
            float adjBlackSmall = sizeRatio + this.pKuroBarChousei;
            // The adjusters are added after scaling, so they change the total width by the number
            // of bars and spaces times the adjuster.
            float adjBlackLarge = (sizeRatio * (this.pJustWidth ? 2.5f : 3.0f)) + this.pKuroBarChousei;
            float adjWhiteSmall = sizeRatio + this.pShiroBarChousei;
            float adjWhiteLarge = (sizeRatio * (this.pJustWidth ? 2.5f : 3.0f)) + this.pShiroBarChousei;

            float currentX = x;
            List<float> gapPositions = new List<float>();

            // 黒いバーの描画
            for (int i = 0; i < isoOutput.Length; i++)
            {
                int t = chartable.IndexOf(isoOutput[i]);
                if (t == -1) throw new errCode39BadChar(isoOutput.Substring(i, 1));

                // The start x of each character, used to place glyphs under their own bars when
                // text is not evenly spaced.
                gapPositions.Add(currentX);

                int b = 0x100;
                for (int j = 0; j < 9; j++)
                {
                    int isLarge = ((baritable[t] & (b >> j)) != 0) ? 1 : 0;

                    if (j % 2 == 0)
                    {
                        // 黒バー
                        float lineW = isLarge == 1 ? adjBlackLarge : adjBlackSmall;
                        // Bars and spaces are clamped to at least 1, so with a sizeRatio below 1
                        // or negative adjusters the symbol extends past width.
                        if (lineW < 1.0f) lineW = 1.0f;

                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                            currentX, y, lineW, height, strokeColor);
                        currentX += lineW;
                    }
                    else
                    {
                        // 白バー
                        float lineW = isLarge == 1 ? adjWhiteLarge : adjWhiteSmall;
                        if (lineW < 1.0f) lineW = 1.0f;
                        currentX += lineW;
                    }
                }

                // キャラクター間のギャップ
                if (i < isoOutput.Length - 1)
                {
                    // No gap follows the last character, which matches the measurement above.
                    currentX += adjWhiteSmall;
                }
            }

            // 文字（人間が読むテキスト部分）の描画
            if (this.pTw)
            {
                // When the '*' characters are hidden, startIdx of 1 skips the start character's
                // entry in gapPositions.
                string displayStr = this.pDispStartStopCode ? isoOutput : code;
                int startIdx = this.pDispStartStopCode ? 0 : 1;
                // The baseline sits one font size below the bars, inside the extra textAreaSpace
                // height.
                float textYPos = y + height + fontSizePt;

                if (this.pKintou)
                {
                    // 文字を均等配置
                    float barWidth = currentX - x;
                    // The last glyph's start sits one font size before the right end. Max(1, …)
                    // prevents division by zero for a single character. For example, span 300,
                    // size 14 and "*AB*" give 286 / 3 = 95.33 per step.
                    float charSpace = (barWidth - fontSizePt) / Math.Max(1, displayStr.Length - 1);
                    for (int i = 0; i < displayStr.Length; i++)
                    {
                        float cX = x + i * charSpace;
                        // SecurityElement.Escape replaces &, <, >, " and ' with XML entities
                        // before the character is placed in the text node.
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            cX, textYPos, fontFamily, fontSizePt, fontWeight, fontStyle, textDecoration, strokeColor, System.Security.SecurityElement.Escape(displayStr.Substring(i, 1)));
                    }
                }
                else
                {
                    // 黒バーの開始位置に文字を配置
                    for (int i = 0; i < displayStr.Length; i++)
                    {
                        int gapIndex = startIdx + i;
                        // The guard keeps the index inside gapPositions, which has one entry per
                        // character of the full string.
                        if (gapIndex < gapPositions.Count)
                        {
                            float cX = gapPositions[gapIndex];
                            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                                cX, textYPos, fontFamily, fontSizePt, fontWeight, fontStyle, textDecoration, strokeColor, System.Security.SecurityElement.Escape(displayStr.Substring(i, 1)));
                        }
                    }
                }
            }

            // 試用版テキストの追加
            sb.Append(Util.GetTrialTextSvgElement(x, y + 14.0f));

            sb.AppendLine("</svg>");
            return sb.ToString();
        }
    }
}
