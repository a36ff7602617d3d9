/*
 * Draws a numeric barcode in which the digits are taken in pairs. The first digit of each pair
 * sets the widths of five bars and the second sets the widths of the five spaces between them,
 * with a four-element start and a three-element stop around the data. Output goes onto a caller's
 * SKCanvas through MauiGraphics, or, when an image path is in effect, onto a fresh surface that
 * SaveRotateImage turns into _imageStream through an out parameter. DrawDirect and DrawDelicate
 * copy their arguments into shared fields (pX, pY, pWidth, pHeight, pCode, pImgFilePath) and then
 * call a private worker that reads them; Draw turns pJustWidth on and goes through DrawDirect.
 * GenerateSVG writes the same element sequence as SVG text, with its own fractional widths.
 */
using SkiaSharp;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// Per-call drawing state lives in instance fields rather than locals, so two draws running at
    /// the same time on one instance would overwrite each other's position, size, code and target.
    /// </summary>
    public class ITF : IBarCodeSkia
    {
        /// <summary>
        /// Size of the bar area for the current call, in the units of the target surface. Image
        /// mode sizes its surface from these, and pDrawDirect divides pWidth by the measured unit
        /// count to get the narrow width.
        /// </summary>
        private float pHeight;
        private float pWidth;
        private string pFilePath;
        /// <summary>
        /// Set only in image mode, through SaveRotateImage's out parameter. Canvas-mode draws leave
        /// whatever an earlier image draw stored here.
        /// </summary>
        private MemoryStream _imageStream;
        /// <summary>
        /// Current drawing target. Canvas mode keeps the MauiGraphics built from the constructor's
        /// canvas. In image mode the workers replace it with a new surface for each draw, and
        /// DrawDirect and DrawDelicate put the earlier one back when the worker returns.
        /// </summary>
        private MauiGraphics pG = null;
        /// <summary>
        /// Font for the digits under the bars. It may stay null: the image text strip then reserves
        /// a height of 12, and SVG output falls back to Arial at size 14.
        /// </summary>
        private PelriraFont pFont = null;
        /// <summary>
        /// Point size that cm.PointTo turns into one glyph's width. That width is taken off the
        /// span used for evenly spaced digits so the last glyph still fits. Setting TextFont
        /// recomputes it.
        /// </summary>
        private float sizeinPoint = 12f * PelriraFont.FontScale;
        /// <summary>
        /// Narrow element width before the adjusters are added. DrawDelicate takes it from the
        /// caller. DrawDirect resets it to 1, and pDrawDirect replaces it after its measuring pass,
        /// so after a call it holds the width the last draw used.
        /// </summary>
        private float pMinLineWidth = 2f;
        private string pCode = "";
        private float pX = 0f;
        private float pY = 0f;
        private bool pTw = true;
        /// <summary>
        /// With TextWrite on, true spreads the digits evenly over the bar width. False places each
        /// digit against the bars of its own pair: the first digit at the pair's start, the second
        /// midway across the pair.
        /// </summary>
        private bool pKintou = true;
        /// <summary>
        /// Passed to Rotate in canvas mode, with the pivot at the bars' bottom-left corner (pX, pY
        /// + pHeight), and to SaveRotateImage in image mode. In canvas mode a value of zero skips
        /// both Rotate and RestoreState.
        /// </summary>
        private float pAngle = 0f;
        private float _scale = 1f;
        /// <summary>
        /// Supplies dpi, the CmTo and PointTo conversions, IsNumeric and the two flags checked
        /// before drawing. Image-mode draws swap a clone taken before the call back in afterwards,
        /// so their dpi change does not outlive the call.
        /// </summary>
        private Common cm = new Common();
        /// <summary>
        /// The raster modes add this to every bar width and pShiroBarChousei to every space width.
        /// pDraw and pDrawDirect subtract count times adjuster from the target width before they
        /// divide, so the adjusted bars still fit the target width.
        /// </summary>
        private float pKuroBarChousei = 0f;
        private float pShiroBarChousei = 0f;
        /// <summary>
        /// Path fixed at construction. Null means canvas mode unless a draw call passes its own
        /// path.
        /// </summary>
        private string _imgFilePath = null;
        /// <summary>
        /// Path in effect for the current call: the call's argument when it is non-null, otherwise
        /// _imgFilePath. The workers test only this field for null to choose between the image
        /// branch and the canvas branch.
        /// </summary>
        private string pImgFilePath = null;
        private SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;
        /// <summary>
        /// Used only as the fill passed to SaveRotateImage and as the SVG background rect.
        /// Canvas-mode draws paint no background, so the caller's canvas shows through the spaces.
        /// </summary>
        private SKColor _backColor = SKColors.Transparent;
        /// <summary>
        /// Fill colour of every bar and of the digit text in all modes.
        /// </summary>
        private SKColor _foreColor = SKColors.Black;
        private bool pJustWidth = false; // DrawDirect時にバーコードの先頭の幅を調整する
        /// <summary>
        /// Canvas mode: the caller's canvas is wrapped once, and _imgFilePath stays null, so draws
        /// paint straight onto it. dpi 96 drives the CmTo and PointTo conversions used for text
        /// gaps and spacing.
        /// </summary>
        public ITF(SKCanvas canvas)
        {
            pG = new MauiGraphics(canvas);
            cm = new Common();
            cm.dpi = 96f;
            _imgFilePath = null;
        }
        /// <summary>
        /// Image mode: no surface is built here because each image draw creates its own. pG stays
        /// null until a draw assigns it.
        /// </summary>
        public ITF(string imgFilePath, SKEncodedImageFormat imgFormat)
        {
            cm = new Common();
            cm.dpi = 600f; // 画像書込みと同じサイズで判定
            _imgFilePath = imgFilePath;
            _imgFormat = imgFormat;
        }
        /// <summary>
        /// An empty path still selects image mode, because the draw methods test the path only for
        /// null.
        /// </summary>
        public ITF(SKEncodedImageFormat imgFormat) : this("", imgFormat)
        { }
        public ITF() : this(SKEncodedImageFormat.Png)
        { }
        public SKColor BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }
        public SKColor ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; }
        }
        /// <summary>
        /// バーコード値文字列を書くかどうか
        /// </summary>
        public bool TextWrite
        {
            get { return pTw; }
            set { pTw = value; }
        }
        /// <summary>
        /// 文字列が混雑時にバーコードの間に等間隔で配置する
        /// </summary>
        public bool TextKintou
        {
            get { return pKintou; }
            set { pKintou = value; }
        }
        /// <summary>
        /// バーコード値文字列の描画用フォント
        /// </summary>
        public PelriraFont TextFont
        {
            get { return pFont; }
            set
            {
                // value.Size is read at once, so the value must be non-null. The new sizeinPoint
                // then changes the even-spacing calculation for every later draw.
                pFont = value;
                // 指定のフォントから描画サイズを換算
                sizeinPoint = pFont.Size * PelriraFont.FontScale; //フォントサイズ*2のポイント番号になっていた
            }
        }
        /// <summary>
        /// 描画の回転角度
        /// </summary>
        public float RotateAngle
        {
            get { return pAngle; }
            set { pAngle = value; }
        }
        /// <summary>
        /// Drawメソッドで、描画速度優先のDrawDirectモードの場合、
        /// バーコードの先頭の太さを調整するモード。
        /// バーコードの先頭がわずかに太くなります。
        /// </summary>

        public bool JustWidthInDrawDirect
        {
            get
            {
                return pJustWidth;
            }
            set
            {
                // Draw also writes true here and never clears it, so after any Draw call, later
                // DrawDirect calls on the same instance use the exact-width path until this is set
                // back to false.
                pJustWidth = value;
            }
        }
        /// <summary>
        /// 縮尺
        /// </summary>
        internal float DrawScale
        {
            get
            { return _scale; }
            set
            { _scale = value; }
        }
        /// <summary>
        /// 黒線の幅の調整数
        /// 1Dotは換算すると約0.2645833[mm]となります
        /// この数値がマイナスならば細くプラスなら太くなります
        /// </summary>
        public float KuroBarChousei
        {
            get { return pKuroBarChousei; }
            set { pKuroBarChousei = value; }
        }
        /// <summary>
        /// Second name for the same field as KuroBarChousei; setting either one changes both.
        /// </summary>
        public float BlackBarAdjusterByDot
        {
            get { return pKuroBarChousei; }
            set { pKuroBarChousei = value; }
        }
        /// <summary>
        /// 白線の幅の調整数
        /// 1Dotは換算すると約0.2645833[mm]となります
        /// この数値がマイナスならば細くプラスなら太くなります
        /// </summary>
        public float ShiroBarChousei
        {
            get { return pShiroBarChousei; }
            set { pShiroBarChousei = value; }
        }
        /// <summary>
        /// Second name for the same field as ShiroBarChousei; setting either one changes both.
        /// </summary>
        public float WhiteBarAdjusterByDot
        {
            get { return pShiroBarChousei; }
            set { pShiroBarChousei = value; }
        }
        /// <summary>
        /// 作成したバーコード画像のストリーム
        /// </summary>
        public MemoryStream ImageStream
        {
            // Replaced by each image-mode draw. Setting it by hand only changes what ImageBase64
            // encodes until the next image draw.
            get { return _imageStream; }
            set { _imageStream = value; }
        }
        /// <summary>
        /// 作成したバーコード画像のストリームのbase64文字列を返します。
        /// </summary>
        public string ImageBase64
        {
            get
            {
                // Returns an empty string until an image-mode draw, or the ImageStream setter, has
                // supplied a stream. Otherwise it encodes the bytes returned by ToArray.
                if (_imageStream == null)
                {
                    return string.Empty;
                }
                else
                {
                    // ポジションを先頭にしてから読み込まないと
                    // 2回目は0バイトから開始してしまう
                    _imageStream.Position = 0;
                    byte[] bb = _imageStream.ToArray();
                    return Convert.ToBase64String(bb);
                }
            }
        }

        /// <summary>
        /// Reads and writes cm.dpi directly. Image-mode draws set 600 only when this is 0, and the
        /// clone swap after the call brings back the earlier value.
        /// </summary>
        public float ImgDpi
        {
            set { cm.dpi = value; }
            get { return cm.dpi; }
        }

        /// <summary>
        /// Same as the overload below with no path override, so the constructor's path decides
        /// between canvas and image output.
        /// </summary>
        public void Draw(string code, float x, float y, float width, float height)
        {
            Draw(code, x, y, width, height, null);
        }
        /// <summary>
        /// バーコードをPDFへ書込む
        /// 幅と高さの大きさ(cm)で自動的に線幅を調整する
        /// </summary>
        /// <param name="code">数字</param>
        /// <param name="x">書込みX位置[cm]</param>
        /// <param name="y">書込みY位置[cm]</param>
        /// <param name="width">幅[cm]</param>
        /// <param name="height">高さ[cm]</param>
        public void Draw(string code, float x, float y, float width, float height, string imgFilePath)
        {
            // Turns on exact widths for this and all later calls. pDrawDirect then keeps a
            // fractional narrow width and a fixed wide ratio of 2.5, so the bars fill the
            // requested width instead of rounding down to whole dots.
            pJustWidth = true;
            DrawDirect(code, x, y, width, height, imgFilePath);
        }
        /// <summary>
        /// Two-pass renderer. Pass 0 measures the code in narrow units and derives a whole narrow
        /// width; pass 1 fills the bars into an offscreen MauiGraphics W. W is then passed to
        /// pG.DrawImage with the target rectangle, and the stream it returns is passed on to
        /// SaveRotateImage in image mode. Digit positions are then computed in their own units and
        /// scaled by pWidth over that total.
        /// </summary>
        private void pDraw()
        {
            // The flags are tested before anything is drawn or allocated, so when either flag is
            // set the exception leaves the target untouched.
            if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");
            float pY2 = 0;
            float pTotalWidth = 0;
            // 線幅最小
            pMinLineWidth = 1;
            // An empty code returns here, after the flags are checked and before any surface is
            // created.
            if (pCode == "") return;
            string Cd = pCode;
            float txtHeight = 0;

            // フォントのサイズをもらいバーコード生成のフォント高さにして一緒に書く
            if (pImgFilePath != null)
            {
                // The text strip below the bars is pFont.Size high, or 12 with no font, and only
                // when TextWrite is on. The image surface is that much taller than pHeight.
                if (TextWrite)
                {
                    txtHeight = 12;
                    if (pFont != null) txtHeight = pFont.Size;
                }
                // Casting truncates, e.g. a width of 300.7 with a height of 50 and a 12-point
                // strip gives a 300 by 62 surface.
                pG = new MauiGraphics((int)(pWidth), (int)(pHeight + txtHeight));
            }
            else if (pAngle != 0)
            {
                // 画像でない場合は回転を指定しておく
                pG.Rotate(pX, pY + pHeight, pAngle);
            }
            MauiGraphics W = null;
            //画像用Bitmapを作成
            float mimgX = 0;
            float mimgY = 0;
            float mWidth = pWidth;
            float mHeight = pHeight;
            //数値以外ならエラー
            if (cm.IsNumeric(Cd) == false)
            {
                // IsNumeric decides what passes. The lookups below assume every character is one
                // of 0-9, because Nums.IndexOf returns -1 for anything else and that value then
                // indexes cdl.
                throw new errITFBadChar();
            }
            //偶数個でなければ
            if ((Cd.Length % 2) != 0)
            {
                // Each pair fills ten elements, so an odd-length code gets a leading zero, e.g.
                // 123 becomes 0123. The padded string is also the one printed under the bars.
                Cd = "0" + Cd;
            }

            // kuroW and kuroW2 are the narrow and wide bar, siroW and siroW2 the narrow and wide
            // space, each with its adjuster. They fill pLineW in that order, so index 0 is a
            // narrow bar, 1 a wide bar, 2 a narrow space and 3 a wide space.
            float kuroW = pMinLineWidth + this.KuroBarChousei;
            float kuroW2 = (pMinLineWidth * 2.5f) + KuroBarChousei;
            float siroW = pMinLineWidth + this.ShiroBarChousei;
            float siroW2 = (pMinLineWidth * 2.5f) + ShiroBarChousei;
            // For a width that is not a multiple of 2, 2.5 times it would be fractional (1 gives
            // 2.5), so the wide factor becomes 3 (1 gives 3, 3 gives 9). Even widths keep 2.5 (2
            // gives 5, 4 gives 10), so wide elements stay whole dots.
            if ((pMinLineWidth % 2f) != 0)
            {
                kuroW2 = (pMinLineWidth * 3f) + KuroBarChousei;
                siroW2 = (pMinLineWidth * 3f) + ShiroBarChousei;
            }
            // 線幅配列
            float[] pLineW = { kuroW, kuroW2, siroW, siroW2 };

            string Nums = "0123456789";
            // One entry per digit, indexed by the digit's position in Nums. Only the five low bits
            // are read, from 0x10 down to 0x01, and a set bit marks a wide element.
            int[] cdl = { 0x06, 0x11, 0x09, 0x18, 0x05, 0x14, 0x0C, 0x03, 0x12, 0x0A };
            int pTotalLine;
            int S9;
            int I;
            int pTm1;
            int pTm2;
            int tmpReg;
            int InChar1;
            int tmpValue;
            int j;
            int baseCnt;
            int tmpInt;
            //書込みサイズを調整のため、２回演算する
            for (S9 = 0; S9 < 2; S9++)
            {
                //必要な横幅(pTotalWidth)を計算する
                //最初の調整
                if (S9 == 0)
                {
                    // Pass 0 only measures: every fill is guarded by S9 > 0, and W does not exist
                    // until the end of this pass. Here narrow counts as 1 and wide as 3, because
                    // pMinLineWidth was set to 1, which is odd, so pTotalWidth ends as the code's
                    // width in narrow units.
                    kuroW = 1;
                    siroW = 1;
                    kuroW2 = 2.5f;
                    siroW2 = 2.5f;
                    if ((pMinLineWidth % 2f) != 0)
                    {
                        kuroW2 = 3;
                        siroW2 = 3;
                    }
                }
                else
                {
                    kuroW = pMinLineWidth + KuroBarChousei;
                    siroW = pMinLineWidth + ShiroBarChousei;
                    // Pass 0 left kuroW2 at 3 because pMinLineWidth was 1 there. This test
                    // therefore carries the measuring pass's 1:3 ratio into pass 1 instead of
                    // checking the parity of the new width.
                    if (kuroW2 == 2.5f)
                    {
                        kuroW2 = (pMinLineWidth * 2.5f) + KuroBarChousei;
                        siroW2 = (pMinLineWidth * 2.5f) + ShiroBarChousei;
                    }
                    else
                    {
                        kuroW2 = (pMinLineWidth * 3f) + KuroBarChousei;
                        siroW2 = (pMinLineWidth * 3f) + ShiroBarChousei;
                    }
                }
                pLineW[0] = kuroW;
                pLineW[1] = kuroW2;
                pLineW[2] = siroW;
                pLineW[3] = siroW2;
                pTotalWidth = 0;
                //スタートキャラクタ
                pTotalLine = 0;
                // pTotalLine counts bars and pTm2 counts spaces so the adjusters can be charged
                // per element. The start adds 2 and 2, each digit pair 5 and 5, and the stop 2 and
                // 1, e.g. four digits give 14 bars and 13 spaces.
                pTm2 = 0;
                pTm1 = 0;
                // Start pattern: bar, space, bar, space, all narrow (pLineW indexes 0 and 2).
                while (pTm1 < (4))
                {
                    {
                        tmpInt = 0;
                        int tmpInt2 = 2;
                        if ((pTm1 % 2) == 0)
                        {
                            // W is still null during pass 0, and this guard is what keeps the
                            // measuring walk from touching it.
                            if (S9 > 0)
                            {
                                W.FillRectangle(_foreColor, new RectangleF(mimgX + pTotalWidth, mimgY, pLineW[tmpInt], mHeight));
                            }
                            pTotalWidth += pLineW[tmpInt];
                            pTotalLine += 1;
                        }
                        else
                        {
                            pTotalWidth += pLineW[tmpInt2];
                            pTm2 += 1;
                        }
                    }
                    pTm1 += 1;
                }
                //データを変換して書く
                InChar1 = 0;
                while (InChar1 < (Cd.Length))
                {
                    {
                        //文字判定
                        string s1 = Cd.Substring(InChar1, 1);
                        string s2 = Cd.Substring(InChar1 + 1, 1);
                        int i1 = Nums.IndexOf(s1);
                        int i2 = Nums.IndexOf(s2);
                        // tmpValue starts at 1 as a marker bit so the shifts keep leading zeros.
                        // Each j appends the first digit's bit and then the second's, interleaving
                        // them as a4 b4 a3 b3 ... a0 b0. Shift binds tighter than &, so each test
                        // is cdl[i] & (0x10 >> j).
                        I = 0x10;
                        tmpValue = 1;
                        j = 0;
                        while (j < (5))
                        {
                            baseCnt = 0;
                            //最初のバーコード
                            if ((cdl[i1] & I >> j) > 0)
                            {
                                baseCnt = 1;
                            }
                            tmpValue = (int)tmpValue << 1;
                            tmpValue = (int)tmpValue + baseCnt;
                            baseCnt = 0;
                            //次のバーコード
                            if ((cdl[i2] & I >> j) > 0)
                            {
                                baseCnt = 1;
                            }
                            tmpValue = (int)tmpValue << 1;
                            tmpValue = (int)tmpValue + baseCnt;
                            j += 1;
                        }
                        //塗りつぶしを表現する
                        tmpValue = (int)tmpValue & 0x3FF;

                        // The 0x3FF mask has already dropped the marker, leaving ten bits. Reading
                        // them from 0x200 down, even positions hold the first digit's bits and
                        // become bars, and odd positions hold the second digit's bits and become
                        // spaces.
                        I = 0x200;
                        //白黒分書く
                        tmpReg = 0;
                        while (tmpReg < (10))
                        {
                            tmpInt = 0;
                            int tmpInt2 = 2;
                            // A set bit selects the wide entry: index 1 if this position is a bar,
                            // index 3 if it is a space. A clear bit keeps the narrow 0 or 2.
                            if ((tmpValue & I >> tmpReg) > 0)
                            {
                                tmpInt = 1;
                                tmpInt2 = 3;
                            }
                            //偶数なら太さ指定の線を引く
                            if ((tmpReg % 2) == 0)
                            {
                                if (S9 > 0)
                                {
                                    W.FillRectangle(_foreColor, new RectangleF(mimgX + pTotalWidth, mimgY, pLineW[tmpInt], mHeight));
                                }
                                pTotalWidth += pLineW[tmpInt];
                                pTotalLine += 1;
                            }
                            else
                            {
                                pTotalWidth += pLineW[tmpInt2];
                                pTm2 += 1;
                            }
                            tmpReg += 1;
                        }
                    }
                    InChar1 += 2;
                }
                //最後のパターン
                for (int i = 0; i < 3; i++)
                {
                    {
                        tmpInt = 0;
                        int tmpInt2 = 2;
                        // Stop pattern: a wide bar (i == 0), then a narrow space and a narrow bar.
                        if (i == 0)
                        {
                            tmpInt = 1;
                            tmpInt2 = 3;
                        }
                        if ((i % 2) == 0)
                        {
                            if (S9 > 0)
                            {
                                W.FillRectangle(_foreColor, new RectangleF(mimgX + pTotalWidth, mimgY, pLineW[tmpInt], mHeight));
                            }
                            pTotalWidth += pLineW[tmpInt];
                            pTotalLine += 1;
                        }
                        else
                        {
                            pTotalWidth += pLineW[tmpInt2];
                            pTm2 += 1;
                        }
                    }
                }
                //最初の調整
                if (S9 == 0)
                {
                    //最小線幅を必要な横幅を元に計算
                    pMinLineWidth = (int)((mWidth - pTotalLine * KuroBarChousei - pTm2 * ShiroBarChousei) / pTotalWidth);
                    // The line above takes the target width less bars times Kuro and spaces times
                    // Shiro, divides by the unit total and truncates. A nonzero result is raised
                    // by 1 and zero becomes 1, e.g. 250 over 100 units with no adjusters gives 2,
                    // which becomes 3.
                    if (pMinLineWidth == 0)
                    {
                        pMinLineWidth = 1;
                    }
                    else
                    {
                        pMinLineWidth += 1;
                    }
                    // W is the unit total times the narrow width wide, e.g. 100 units at 3 gives
                    // 300, and keeps the full bar height. Pass 1 then draws the real widths into
                    // it.
                    W = new MauiGraphics((int)(pTotalWidth * pMinLineWidth), (int)mHeight);
                }
            }

            // 作成矩影を描画
            MemoryStream imgStream = pG.DrawImage(W, pX, pY, pWidth, pHeight, _imgFilePath, 0);
            //バーの長さ
            pTotalWidth = 0;
            for (int i1 = 0; i1 < 4; i1++)
            {
                {
                    //このタイプはダミー
                    tmpInt = 0;
                    pTotalWidth = pTotalWidth + pLineW[tmpInt];
                }
            }
            // One x per printed digit, in the units of the total being rebuilt here. A pair's
            // first digit sits at the pair's start; its second digit sits midway between that
            // start and the next pair's start, and the last digit sits midway across the final
            // pair.
            float[] chrX = new float[(Cd.Length)];
            int j1 = 0;
            float j1X = 0;
            //データを変換して書く
            for (int i1 = 0; i1 < Cd.Length; i1 += 2)
            {
                {
                    // Positions are needed only for per-pair placement. With even spacing the
                    // positions are computed from cx instead and chrX stays unused.
                    if (pTw && !pKintou)
                    {
                        if (i1 > 0)
                        {
                            chrX[j1++] = (float)(j1X + (pTotalWidth - j1X) / 2);
                        }
                        chrX[j1++] = pTotalWidth;
                        j1X = pTotalWidth;
                    }
                    //文字判定
                    string s1 = Cd.Substring(i1, 1);
                    string s2 = Cd.Substring(i1 + 1, 1);
                    int i2 = Nums.IndexOf(s1);
                    int i3 = Nums.IndexOf(s2);
                    I = 0x10;
                    tmpValue = 1;
                    for (j = 0; j < 5; j++)
                    {
                        tmpInt = 0;
                        //最初のバーコード
                        if ((cdl[i2] & I >> j) > 0)
                        {
                            tmpInt = 1;
                        }
                        tmpValue = (int)tmpValue << 1;
                        tmpValue = (int)tmpValue + tmpInt;
                        tmpInt = 0;
                        //次のバーコード
                        if ((cdl[i3] & I >> j) > 0)
                        {
                            tmpInt = 1;
                        }
                        tmpValue = (int)tmpValue << 1;
                        tmpValue = (int)tmpValue + tmpInt;
                    }
                    //塗りつぶしを表現する
                    tmpValue = (int)tmpValue & 0x3FF;

                    I = 0x200;
                    //白黒分書く
                    for (j = 0; j < 10; j++)
                    {
                        tmpInt = 0;
                        if ((tmpValue & I >> j) > 0)
                        {
                            tmpInt = 1;
                        }
                        pTotalWidth = pTotalWidth + pLineW[tmpInt];
                    }
                }
            }
            if (pTw && !pKintou)
            {
                chrX[j1++] = (float)(j1X + (pTotalWidth - j1X) / 2);
            }
            //最後のパターン
            for (int i1 = 0; i1 < 3; i1++)
            {
                {
                    tmpInt = 0;
                    if (i1 == 0)
                    {
                        tmpInt = 1;
                    }
                    pTotalWidth = pTotalWidth + pLineW[tmpInt];
                }
            }

            // pY2 is pHeight rounded to an integer. The text y below works out to pY + pHeight
            // plus the 0.01 cm gap whenever pHeight is whole, e.g. 50 gives pY + 50 + gap.
            pY2 = Convert.ToInt32(pHeight);
            if (pTw)
            {
                if (!pKintou)
                {
                    // Each chrX value is multiplied by pWidth over pTotalWidth so the digit lands
                    // at the same relative spot across the drawn rectangle.
                    for (int i1 = 0; i1 < Cd.Length; i1++)
                    {
                        // 文字の真下に表示する
                        pG.DrawString(Cd.Substring(i1, 1), pFont, _foreColor,
                            pX + (float)chrX[i1] * pWidth / pTotalWidth,
                            pY + (pY2 + cm.CmTo(pG, 0.01f)) * pHeight / pY2);
                    }
                }
                else
                {
                    //数量から均等に書くためのX位置間隔
                    float cx = (pWidth - cm.PointTo(pG, this.sizeinPoint) - cm.CmTo(pG, 0.1f)) / (Cd.Length - 1);
                    // cx is pWidth minus one glyph's width and a 0.1 cm margin, split over Length
                    // - 1 gaps. Each digit is shifted right by half the margin. Cd has at least
                    // two digits here because it is non-empty and of even length, so the divisor
                    // is at least 1.
                    for (int i1 = 0; i1 < Cd.Length; i1++)
                    {
                        // 文字の真下に表示する
                        pG.DrawString(Cd.Substring(i1, 1), pFont, _foreColor,
                            pX + (float)i1 * cx + cm.CmTo(pG, 0.1f / 2),
                            pY + (pY2 + cm.CmTo(pG, 0.01f)) * pHeight / pY2);
                    }
                }
            }
            // 右下に全角「試」を赤色で書く
            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14f));
            //画像で出力するなら
            if (pImgFilePath != null)
            {
                // 画像を回転させ新しいストリームで見せる
                pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, txtHeight,
                    pImgFilePath, this._imgFormat, out _imageStream, BackColor, imgStream);
            }
            else if (pAngle != 0)
            {
                // 通常状態で回転を解除する
                pG.RestoreState();
            }
        }

        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height)
        {
            DrawDelicate(code, x, y, minLineWidth, height, null);
        }
        /// <summary>
        /// バーコードを書く(拡大・縮小できない密度の詳細表示)
        /// </summary>
        /// <param name="code">数字</param>
        /// <param name="x">書込みX位置[cm]</param>
        /// <param name="y">書込みY位置[cm]</param>
        /// <param name="minLineWidth">最小線幅[cm]</param>
        /// <param name="height">高さ[cm]</param>
        public void DrawDelicate(string code, float x, float y, float minLineWidth,float height,string imgFilePath)
        {
            // Fixed-density drawing: the narrow width is used exactly as given, so the drawn width
            // follows from the code and the width settings rather than from a requested width.
            Common cmBak = null;
            //パブリックプロパティの値を内部の値に取得
            pX = x;
            pY = y;
            pCode = code;
            // Used directly as the narrow width. The parity test in pDrawDelicate chooses the wide
            // factor from it unchanged.
            pMinLineWidth = minLineWidth;
            pHeight = height;
            pImgFilePath = _imgFilePath;
            // A non-null argument overrides the constructor's path for this call only. With both
            // null the worker draws onto the canvas target.
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }
            if (pImgFilePath != null)
            {
                // 最小ドットを調整するとき最小ドットが 1になってしまう…。
                // 対応策として一時的にdpiを上げて調整する
                // 変更後は戻す
                cmBak = cm.Clone();
                // Only a dpi of 0 is replaced. Any other value set through ImgDpi is kept for this
                // call.
                if (cm.dpi == 0)
                {
                    cm.dpi = 600;
                }
                // The image surface is new and drawn from its origin, so the caller's x and y are
                // not used in image mode.
                pX = 0;
                pY = 0;
            }
            // Keeps the canvas-mode target so that the surface the worker creates for an image
            // draw is dropped afterwards and the instance goes on drawing to its original target.
            MauiGraphics savedG = pG;
            pDrawDelicate();
            // 変更後は戻す
            if (pImgFilePath != null)
            {
                // The clone taken before the call replaces cm, which undoes the dpi change made
                // above.
                cm = cmBak;
                pG = savedG;
            }

        }
        /// <summary>
        /// Single-pass renderer: bars are filled straight onto pG while pPosX advances. The final
        /// pPosX minus pX is the bar width, which sets the even text spacing and, in image mode,
        /// the width passed to SaveRotateImage.
        /// </summary>
        private void pDrawDelicate()
        {
            if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");
            string Cd = pCode;
            float txtHeight = 0;
            if (pImgFilePath != null)
            {
                // The strip height is pFont.Size, or 12 without a font, and 0 with TextWrite off.
                // It is passed to SaveRotateImage rather than added to the fixed 1024-high
                // surface.
                if (TextWrite)
                {
                    txtHeight = 12;
                    if (pFont != null) txtHeight = pFont.Size;
                }
                // The surface is at least 1024 wide and is widened to an upper bound of the bars
                // (every element wide), because the final width is known only after drawing. It is
                // then saved cropped to (int)pPosX.
                pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling((5 * Cd.Length + 12) * (pMinLineWidth * 3 + Math.Max(0, Math.Max(KuroBarChousei, ShiroBarChousei))))), 1024);
            }
            else if (pAngle != 0)
            {
                // 画像でない場合は回転を指定しておく
                pG.Rotate(pX, pY + pHeight, pAngle);
            }
            //数値以外ならエラー
            if (cm.IsNumeric(pCode) == false)
            {
                // The test reads pCode, not the padded Cd; padding adds only a leading 0, so the
                // outcome is the same.
                throw new errITFBadChar();
            }
            //偶数個でなければ
            if ((Cd.Length % 2) != 0)
            {
                Cd = "0" + Cd;
            }

            float kuroW = pMinLineWidth + this.KuroBarChousei;
            float kuroW2 = (pMinLineWidth * 2.5f) + KuroBarChousei;
            float siroW = pMinLineWidth + ShiroBarChousei;
            float siroW2 = (pMinLineWidth * 2.5f) + ShiroBarChousei;
            // The width here is the caller's value, often fractional, e.g. 0.2 % 2 is 0.2, so the
            // factor is 3. Only exact even multiples of 2 keep the 2.5 ratio.
            if ((pMinLineWidth % 2f) != 0)
            {
                kuroW2 = (pMinLineWidth * 3f) + KuroBarChousei;
                siroW2 = (pMinLineWidth * 3f) + ShiroBarChousei;
            }
            // 線幅配列
            float[] pLineW = { kuroW, kuroW2, siroW, siroW2 };

            // Positions are absolute and start at pX, so pPosX - pX is always the bar width drawn
            // so far.
            float pPosX = pX; // 内部処理用横座標
            string Nums = "0123456789";
            int[] cdl = {0x06, 0x11, 0x09, 0x18, 0x05,
            0x14, 0x0C, 0x03, 0x12, 0x0A };
            //書込みサイズは固定のため1回描画
            float tmpS9 = 1;
            int tmpInt;
            //スタートキャラクタ
            for (int i1 = 0; i1 < 4; i1++)
            {
                {
                    tmpInt = 0;
                    int tmpInt2 = 2;
                    if ((i1 % 2) == 0)
                    {
                        pG.FillRectangle(_foreColor, new RectangleF(pPosX, pY, pLineW[tmpInt], pHeight));
                        pPosX += pLineW[tmpInt];
                    }
                    else
                    {
                        pPosX += pLineW[tmpInt2];
                    }
                }
            }
            //データを変換して書く
            float tmpX = 0;
            for (int i1 = 0; i1 < Cd.Length; i1 += 2)
            {
                {
                    // Digits are drawn while the bars advance: the pair's first digit at pPosX,
                    // the pair's start, and the previous pair's second digit midway between that
                    // pair's start tmpX and here.
                    if (pTw && !pKintou)
                    {
                        if (i1 > 0)
                        {
                            pG.DrawString(Cd.Substring(i1 - 1, 1), pFont, _foreColor,
                                (tmpX + (pPosX - tmpX) / 2) * tmpS9, pY + pHeight + cm.CmTo(pG, 0.01f));
                        }
                        pG.DrawString(Cd.Substring(i1, 1), pFont, _foreColor,
                            pPosX * tmpS9, pY + pHeight + cm.CmTo(pG, 0.01f));
                        tmpX = pPosX;
                    }
                    //文字判定
                    string s1 = Cd.Substring(i1, 1);
                    string s2 = Cd.Substring(i1 + 1, 1);
                    int i2 = Nums.IndexOf(s1);
                    int i3 = Nums.IndexOf(s2);
                    // Same interleaving as in pDraw: a marker bit, then the first and second
                    // digits' bits alternating, masked to ten bits below.
                    int I = 0x10;
                    int tmpValue = 1;
                    for (int j1 = 0; j1 < 5; j1++)
                    {
                        tmpInt = 0;
                        //最初のバーコード
                        if ((cdl[i2] & I >> j1) > 0)
                        {
                            tmpInt = 1;
                        }
                        tmpValue = (int)tmpValue << 1;
                        tmpValue = (int)tmpValue + tmpInt;
                        tmpInt = 0;
                        //次のバーコード
                        if ((cdl[i3] & I >> j1) > 0)
                        {
                            tmpInt = 1;
                        }
                        tmpValue = (int)tmpValue << 1;
                        tmpValue = (int)tmpValue + tmpInt;
                    }
                    //塗りつぶしを表現する
                    tmpValue = tmpValue & 0x3FF;

                    // Reading from 0x200 down, the even j values hold the first digit's bits and
                    // so are bars.
                    I = 0x200;
                    //白黒分書く
                    for (int j1 = 0; j1 < 10; j1++)
                    {
                        tmpInt = 0;
                        int tmpInt2 = 2;
                        // A set bit selects wide: index 1 for a bar or 3 for a space.
                        if ((tmpValue & I >> j1) > 0)
                        {
                            tmpInt = 1;
                            tmpInt2 = 3;
                        }
                        //偶数なら太さ指定の線を引く
                        if ((j1 % 2) == 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pPosX, pY, pLineW[tmpInt], pHeight));
                            pPosX += pLineW[tmpInt];
                        }
                        else
                        {
                            pPosX += pLineW[tmpInt2];
                        }
                    }
                }
            }
            // The last digit goes midway across the final pair, which ends where the stop pattern
            // begins.
            if (pTw && !pKintou)
            {
                pG.DrawString(Cd.Substring(Cd.Length - 1, 1), pFont, _foreColor,
                    (tmpX + (pPosX - tmpX) / 2) * tmpS9, pY + pHeight + cm.CmTo(pG, 0.01f));
            }
            //最後のパターン
            for (int i1 = 0; i1 < 3; i1++)
            {
                {
                    tmpInt = 0;
                    int tmpInt2 = 2;
                    // Stop: the first element (i1 == 0) is a wide bar, followed by a narrow space
                    // and a narrow bar.
                    if (i1 == 0)
                    {
                        tmpInt = 1;
                        tmpInt2 = 3;
                    }
                    if ((i1 % 2) == 0)
                    {
                        pG.FillRectangle(_foreColor, new RectangleF(pPosX, pY, pLineW[tmpInt], pHeight));
                        pPosX += pLineW[tmpInt];
                    }
                    else
                    {
                        pPosX += pLineW[tmpInt2];
                    }
                }
            }

            //文字は均等に書く
            if (pTw && pKintou)
            {
                // Spacing uses the drawn bar width pPosX - pX, less one glyph and a 0.1 cm margin,
                // over Length - 1 gaps, e.g. 8 digits share 7 gaps.
                float cx = (pPosX - pX - cm.PointTo(pG, this.sizeinPoint) - cm.CmTo(pG, 0.1f)) / (Cd.Length - 1);
                for (int i1 = 0; i1 < Cd.Length; i1++)
                {
                    pG.DrawString(Cd.Substring(i1, 1), pFont, _foreColor, pX + (float)i1 * cx + cm.CmTo(pG, 0.1f / 2), pY + pHeight + cm.CmTo(pG, 0.01f));
                }
            }
            // 右下に全角「試」を赤色で書く
            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14f));
            //画像で出力するなら
            if (pImgFilePath != null)
            {
                // 画像を回転させ新しいストリームで見せる
                pG.SaveRotateImage(pAngle, pG.Context, (int)pPosX, pHeight, txtHeight,
                    pImgFilePath, this._imgFormat, out _imageStream, BackColor, null);
            }
            else if (pAngle != 0)
            {
                // 通常状態で回転を解除する
                pG.RestoreState();
            }
        }
        /// <summary>
        /// バーコードを書く
        /// 速度優先で変化する最大線幅で書く
        /// 描画できない密度の場合は例外発生
        /// </summary>
        /// <param name="code">数字</param>
        /// <param name="x">書込みX位置[cm]</param>
        /// <param name="y">書込みY位置[cm]</param>
        /// <param name="width">幅[cm]</param>
        /// <param name="height">高さ[cm]</param>
        public void DrawDirect(string code, float x, float y, float width, float height)
        {
            // No path override, so the constructor's path decides between canvas and image output.
            DrawDirect(code, x, y, width, height, null);
        }
        /// <summary>
        /// バーコードを書く
        /// 速度優先で変化する最大線幅で書く
        /// 描画できない密度の場合は例外発生
        /// </summary>
        /// <param name="code">数字</param>
        /// <param name="x">書込みX位置[cm]</param>
        /// <param name="y">書込みY位置[cm]</param>
        /// <param name="width">幅[cm]</param>
        /// <param name="height">高さ[cm]</param>
        public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath)
        {
            // The narrow width comes from the requested width, through pDrawDirect's measuring
            // pass. It is whole dots by default, or exact when JustWidthInDrawDirect is on.
            Common cmBak = null;
            //パブリックプロパティの値を内部の値に取得
            pImgFilePath = _imgFilePath;
            // A non-null argument overrides the constructor's path for this call only.
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }
            if (pImgFilePath != null)
            {
                // 最小ドットを調整するとき最小ドットが 1になってしまう…。
                // 対応策として一時的にdpiを上げて調整する
                // 変更後は戻す
                cmBak = cm.Clone();
                // Only a dpi of 0 is replaced; other ImgDpi values stay in force for the call.
                if (cm.dpi == 0)
                {
                    // 高めにしておかないと太さが調整できない
                    cm.dpi = 600;
                }
                // Image drawing starts at the origin of a surface sized width by height plus the
                // text strip, so x and y are not used.
                pX = 0;
                pY = 0;
                pHeight = height;
                pWidth = width;
            }
            else
            {
                // Canvas mode draws at the caller's position on the shared target.
                pX = x;
                pY = y;
                pHeight = height;
                pWidth = width;
            }
            pCode = code;
            // 線幅最小
            pMinLineWidth = 1;
            // The reset to 1 just above means pDrawDirect's measuring pass uses the factor 3,
            // because 1 is odd, unless JustWidth is on.
            if (pCode == "") return;
            // Keeps the canvas-mode target so the image surface the worker creates can be dropped
            // afterwards.
            MauiGraphics savedG = pG;
            pDrawDirect();

            // 変更後は戻す
            if (pImgFilePath != null)
            {
                // Swaps back the cm clone taken before the call and the original target, so the
                // dpi change and the image surface do not carry into later calls.
                cm = cmBak;
                pG = savedG;
            }
            else
            {
                // 変形実行する場合は呼び出し元で変形を戻す必要があるので戻さない
            }
        }
        /// <summary>
        /// Walks the same element sequence twice. Pass 0 sums widths in narrow units without
        /// drawing, and the narrow width is derived from that sum. Pass 1 repeats the walk with
        /// real widths, drawing bars and text straight onto pG at pX + pPosX.
        /// </summary>
        private void pDrawDirect()
        {
            if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");
            string Cd = pCode;
            float txtHeight = 0;
            // フォントのサイズをもらいバーコード生成のフォント高さにして一緒に書く
            if (pImgFilePath != null)
            {
                // The strip height is pFont.Size, or 12 with no font, and only when TextWrite is
                // on.
                if (TextWrite)
                {
                    txtHeight = 12;
                    if (pFont != null) txtHeight = pFont.Size;
                }
                // Sizes are truncated, e.g. 300.7 by 50 with a 12-point strip gives 300 by 62.
                pG = new MauiGraphics((int)pWidth, (int)(pHeight + txtHeight));
            }
            else if (pAngle != 0)
            {
                // 画像でない場合は回転を指定しておく
                pG.Rotate(pX, pY + pHeight, pAngle);
            }

            //数値以外ならエラー
            if (cm.IsNumeric(pCode) == false)
            {
                throw new errITFBadChar();
            }
            //偶数個でなければ
            if ((Cd.Length % 2) != 0)
            {
                // An odd-length code gets a leading zero so the digits pair up, e.g. 123 becomes
                // 0123, and the padded digits are the ones printed.
                Cd = "0" + Cd;
            }

            float kuroW = pMinLineWidth + this.KuroBarChousei;
            float kuroW2 = (pMinLineWidth * 2.5f) + KuroBarChousei;
            float siroW = pMinLineWidth + ShiroBarChousei;
            float siroW2 = (pMinLineWidth * 2.5f) + ShiroBarChousei;
            // With JustWidth the factor stays 2.5 whatever the parity, because the narrow width is
            // allowed to be fractional anyway.
            if (!pJustWidth)
            {
                if ((pMinLineWidth % 2f) != 0)
                {
                    kuroW2 = (pMinLineWidth * 3f) + KuroBarChousei;
                    siroW2 = (pMinLineWidth * 3f) + ShiroBarChousei;
                }
            }
            // 線幅配列
            float[] pLineW = { kuroW, kuroW2, siroW, siroW2 };

            float pPosX = pX; // 内部処理用横座標
            string Nums = "0123456789";
            int[] cdl = { 0x06, 0x11, 0x09, 0x18, 0x05,
                0x14, 0x0C, 0x03, 0x12, 0x0A };
            int pTotalLine;
            int S9;
            int I;
            int pTm1;
            int pTm2;
            int tmpReg;
            int InChar1;
            int tmpValue;

            //書込みサイズを調整のため、２回演算する
            for (S9 = 0; S9 < 2; S9++)
            {
                //最初の調整
                if (S9 == 0)
                {
                    // Narrow counts as 1 and wide as 2.5 or 3, so pPosX ends as a width in narrow
                    // units. pMinLineWidth is 1 here, so without JustWidth the factor is 3.
                    kuroW = 1;
                    siroW = 1;
                    kuroW2 = 2.5f;
                    siroW2 = 2.5f;
                    if (!pJustWidth)
                    {
                        if ((pMinLineWidth % 2f) != 0)
                        {
                            kuroW2 = 3;
                            siroW2 = 3;
                        }
                    }
                }
                else
                {
                    kuroW = pMinLineWidth + KuroBarChousei;
                    kuroW2 = (pMinLineWidth * 2.5f) + KuroBarChousei;
                    siroW = pMinLineWidth + ShiroBarChousei;
                    siroW2 = (pMinLineWidth * 2.5f) + ShiroBarChousei;
                    // Without JustWidth, pass 1 picks the factor again from the new width's
                    // parity. An even width therefore uses 2.5 even though pass 0 measured with 3,
                    // e.g. 300 over 120 units gives 2, and the wide element becomes 5 rather than
                    // 6.
                    if (!pJustWidth)
                    {
                        if ((pMinLineWidth % 2f) != 0)
                        {
                            kuroW2 = (pMinLineWidth * 3f) + KuroBarChousei;
                            siroW2 = (pMinLineWidth * 3f) + ShiroBarChousei;
                        }
                    }
                }
                pLineW[0] = kuroW;
                pLineW[1] = kuroW2;
                pLineW[2] = siroW;
                pLineW[3] = siroW2;
                // pPosX restarts at 0 in each pass and bars go at pX + pPosX, so pPosX is always
                // the width from the bar start.
                pPosX = 0;
                //スタートキャラクタ
                pTotalLine = 0;
                // pTotalLine counts bars and pTm2 counts spaces for the adjuster subtraction: 2
                // and 2 for the start, 5 and 5 per pair, 2 and 1 for the stop.
                pTm2 = 0;
                int tmpInt;
                int tmpInt2;
                // Begin and EndNoBlur bracket only pass 1. They enclose the bar fills and the
                // per-pair text, but not the evenly spaced text drawn after EndNoBlur.
                if (S9 > 0) Util.BeginNoBlur(pG);
                for (pTm1 = 0; pTm1 < (4); pTm1++)
                {
                    {
                        tmpInt = 0;
                        tmpInt2 = 2;
                        if ((pTm1 % 2) == 0)
                        {
                            if (S9 > 0)
                            {
                                pG.FillRectangle(_foreColor, new RectangleF(pX + pPosX, pY, pLineW[tmpInt], pHeight));
                            }
                            pPosX += pLineW[tmpInt];
                            pTotalLine += 1;
                        }
                        else
                        {
                            pPosX += pLineW[tmpInt2];
                            pTm2 += 1;
                        }
                    }
                }
                // Start of the previous pair, relative to pX, used to centre that pair's second
                // digit.
                float tmpX = 0;
                //データを変換して書く
                for (InChar1 = 0; InChar1 < Cd.Length; InChar1 += 2)
                {
                    {
                        // Text is drawn only in pass 1, because pass 0's positions are in narrow
                        // units.
                        if (S9 > 0 && pTw && !pKintou)
                        {
                            if (InChar1 > 0)
                            {
                                pG.DrawString(Cd.Substring(InChar1 - 1, 1), pFont, _foreColor,
                                    pX + tmpX + (pPosX - tmpX) / 2, pY + pHeight + cm.CmTo(pG, 0.01f));
                            }
                            pG.DrawString(Cd.Substring(InChar1, 1), pFont, _foreColor,
                                pX + pPosX, pY + pHeight + cm.CmTo(pG, 0.01f));
                            tmpX = pPosX;
                        }
                        //文字判定
                        string s1 = Cd.Substring(InChar1, 1);
                        string s2 = Cd.Substring(InChar1 + 1, 1);
                        int i1 = Nums.IndexOf(s1);
                        int i2 = Nums.IndexOf(s2);
                        // Same interleaving as above: a marker bit, then the two digits' bits
                        // alternating, masked to ten bits.
                        I = 0x10;
                        tmpValue = 1;
                        for (int j = 0; j < 5; j++)
                        {
                            tmpInt = 0;
                            //最初のバーコード
                            if ((cdl[i1] & I >> j) > 0)
                            {
                                tmpInt = 1;
                            }
                            tmpValue = (int)tmpValue << 1;
                            tmpValue = (int)tmpValue + tmpInt;
                            tmpInt = 0;
                            //次のバーコード
                            if ((cdl[i2] & I >> j) > 0)
                            {
                                tmpInt = 1;
                            }
                            tmpValue = (int)tmpValue << 1;
                            tmpValue = (int)tmpValue + tmpInt;
                        }
                        //塗りつぶしを表現する
                        tmpValue = (int)tmpValue & 0x3FF;

                        // Reading from 0x200 down, even positions are bars taken from the first
                        // digit and odd positions are spaces taken from the second.
                        I = 0x200;
                        //白黒分書く
                        tmpReg = 0;
                        while (tmpReg < (10))
                        {
                            tmpInt = 0;
                            tmpInt2 = 2;
                            // A set bit selects the wide index, 1 for a bar or 3 for a space.
                            if ((tmpValue & I >> tmpReg) > 0)
                            {
                                tmpInt = 1;
                                tmpInt2 = 3;
                            }
                            //偶数なら太さ指定の線を引く
                            if ((tmpReg % 2) == 0)
                            {
                                if (S9 > 0)
                                {
                                    pG.FillRectangle(_foreColor, new RectangleF(pX + pPosX, pY, pLineW[tmpInt], pHeight));
                                }
                                pPosX += pLineW[tmpInt];
                                pTotalLine += 1;
                            }
                            else
                            {
                                pPosX += pLineW[tmpInt2];
                                pTm2 += 1;
                            }
                            tmpReg += 1;
                        }
                    }
                }
                // The last digit is centred over the final pair, which ends where the stop begins.
                if (S9 > 0 && pTw && !pKintou)
                {
                    pG.DrawString(Cd.Substring(Cd.Length - 1, 1), pFont, _foreColor,
                        pX + tmpX + (pPosX - tmpX) / 2, pY + pHeight + cm.CmTo(pG, 0.01f));
                }
                //最後のパターン
                for (int i = 0; i < 3; i++)
                {
                    {
                        tmpInt = 0;
                        tmpInt2 = 2;
                        // Stop pattern: a wide bar, a narrow space, then a narrow bar.
                        if (i == 0)
                        {
                            tmpInt = 1;
                            tmpInt2 = 3;
                        }

                        if ((i % 2) == 0)
                        {
                            if (S9 > 0)
                            {
                                pG.FillRectangle(_foreColor, new RectangleF(pX + pPosX, pY, pLineW[tmpInt], pHeight));
                            }
                            pPosX += pLineW[tmpInt];
                            pTotalLine += 1;
                        }
                        else
                        {
                            pPosX += pLineW[tmpInt2];
                            pTm2 += 1;
                        }
                    }
                }
                // Closes the bracket opened at the start of pass 1; the evenly spaced digits below
                // are drawn outside it.
                if (S9 > 0) Util.EndNoBlur(pG);
                //文字は後で均等に書く
                if (S9 > 0 && pTw && pKintou)
                {
                    // Spacing uses this pass's bar width pPosX rather than pWidth. With whole-dot
                    // widths the digits therefore span only the bars actually drawn.
                    float cx = (pPosX - cm.PointTo(pG, this.sizeinPoint) - cm.CmTo(pG, 0.1f)) / (Cd.Length - 1);
                    for (InChar1 = 0; InChar1 < Cd.Length; InChar1++)
                    {
                        pG.DrawString(Cd.Substring(InChar1, 1), pFont, _foreColor,
                            pX + (float)InChar1 * cx + cm.CmTo(pG, 0.1f / 2),
                            pY + pHeight + cm.CmTo(pG, 0.01f));
                    }
                }

                //最初の調整
                if (S9 == 0)
                {
                    //最小線幅を必要な横幅を元に計算
                    if (!pJustWidth) pMinLineWidth = (int)((pWidth - pTotalLine * KuroBarChousei - pTm2 *
                        ShiroBarChousei) / pPosX); else
                        pMinLineWidth = (pWidth - pTotalLine * KuroBarChousei - pTm2 * ShiroBarChousei) / pPosX;
                    // The line above sets the narrow width to (pWidth - bars × Kuro - spaces ×
                    // Shiro) / units. Without JustWidth it is truncated to whole dots; with it,
                    // both passes use 2.5, so the bars fill pWidth exactly. E.g. 300 over 120
                    // units gives 2 or 2.5. Zero becomes 1.
                    if (pMinLineWidth == 0)
                    {
                        pMinLineWidth = 1;
                    }

                    // Image mode gets a fresh surface of the same size before pass 1 draws.
                    if (pImgFilePath != null)
                    {
                        pG = new MauiGraphics((int)pWidth, (int)(pHeight + txtHeight));
                    }
                }
            }
            // 右下に全角「試」を赤色で書く
            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14f));
            //画像で出力するなら
            if (pImgFilePath != null)
            {
                // 画像を回転させ新しいストリームで見せる
                pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, txtHeight,
                    pImgFilePath,_imgFormat,out _imageStream, BackColor, null);
            }
            else if (pAngle != 0)
            {
                // 通常状態で回転を解除する
                pG.RestoreState();
            }

        }

        public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
        {
            string svg = GenerateSVG(code, x, y, width, height);
            // Adds .svg unless the path already ends in .svg or .svgz in any letter case, e.g.
            // label becomes label.svg. File.WriteAllText replaces an existing file.
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) &&
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
                filePath += ".svg";
            }
            File.WriteAllText(filePath, svg, Encoding.UTF8);
        }

        public string WriteSVGToString(string code, float x, float y, float width, float height)
        {
            // Same markup as WriteSVG, returned instead of written, and empty for a null or empty
            // code.
            return GenerateSVG(code, x, y, width, height);
        }

        /// <summary>
        /// Builds the SVG in one pass with floating widths: narrow is width divided by totalUnits
        /// and wide is 2.5 times that, so the bars span exactly width from x. Coordinates are
        /// written in the caller's units; dpi, the adjusters and RotateAngle are not used.
        /// </summary>
        private string GenerateSVG(string code, float x, float y, float width, float height)
        {
            string result;
            // A null or empty code returns an empty string before the flag checks.
            if (string.IsNullOrEmpty(code)) return string.Empty;
            if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            //数値以外ならエラー
            if (cm.IsNumeric(code) == false)
            {
                throw new errITFBadChar();
            }
            string Cd = code;
            //偶数個でなければ
            if ((Cd.Length % 2) != 0)
            {
                Cd = "0" + Cd;
            }

            // Defaults apply when no TextFont is set. fontDecoration stays none in every case.
            float txtSize = 14;
            string fontName = "Arial";
            string fontWeight = "normal";
            string fontStyle = "normal";
            string fontDecoration = "none";
            
            if (pFont != null)
            {
                // MauiGraphics内部ではドット単位で描画するため拡張している
                txtSize = (float)pFont.Size * 1.5f;
                fontName = pFont.Name;
                fontWeight = pFont.IsBold ? "bold" : "normal";
                fontStyle = pFont.IsItalic ? "italic" : "normal";
            }

            string Nums = "0123456789";
            int[] cdl = { 0x06, 0x11, 0x09, 0x18, 0x05,
            0x14, 0x0C, 0x03, 0x12, 0x0A };

            // 全体の幅を計算する
            float totalUnits = 0;
            // Counts narrow units: 4 for the start, 1 or 2.5 for each data element, and 4.5 for
            // the stop (2.5 + 1 + 1).
            totalUnits += 4; // Start
            for (int i1 = 0; i1 < Cd.Length; i1 += 2)
            {
                string s1 = Cd.Substring(i1, 1);
                string s2 = Cd.Substring(i1 + 1, 1);
                int i2 = Nums.IndexOf(s1);
                int i3 = Nums.IndexOf(s2);
                int I = 0x10;
                for (int j1 = 0; j1 < 5; j1++)
                {
                    float v1 = 1;
                    if ((cdl[i2] & I >> j1) > 0) v1 = 2.5f; // because kuroW2 = 2.5f
                    totalUnits += v1;
                    float v2 = 1;
                    if ((cdl[i3] & I >> j1) > 0) v2 = 2.5f;
                    totalUnits += v2;
                }
            }
            totalUnits += 4.5f; // Stop pattern

            // e.g. a width of 200 over 80 units gives a narrow element 2.5 wide and a wide one
            // 6.25 wide.
            float unitWidth = width / totalUnits;
            // The strip below the bars is one font size plus 4, and only when TextWrite is on.
            float textHeight = pTw ? (txtSize + 4) : 0; // Text appearance space
            // The SVG extends from 0, so x and y act as left and top margins inside the image.
            float svgTotalWidth = x + width;
            float svgTotalHeight = y + height + textHeight;

            var sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // InvariantCulture keeps '.' as the decimal separator, so fractional coordinates stay
            // valid SVG numbers in every culture.
            sb.AppendFormat(CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n", svgTotalWidth, svgTotalHeight);
            
            // Background
            string bgStr = Util.ColorToSvgString(_backColor);
            // Elements paint in document order, so this full-size background comes first and the
            // bars and text drawn later cover it.
            sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n", svgTotalWidth, svgTotalHeight, bgStr);

            string fgStr = Util.ColorToSvgString(_foreColor);

            // Start
            float curX = x;
            // start pattern is narrow bar, space, bar, space
            for (int i = 0; i < 4; i++)
            {
                // Only the even positions emit a rect; the odd ones are spaces and just advance
                // curX.
                if ((i % 2) == 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n", curX, y, unitWidth, height, fgStr);
                }
                curX += unitWidth;
            }

            // Data
            for (int i1 = 0; i1 < Cd.Length; i1 += 2)
            {
                string s1 = Cd.Substring(i1, 1);
                string s2 = Cd.Substring(i1 + 1, 1);
                int i2 = Nums.IndexOf(s1);
                int i3 = Nums.IndexOf(s2);
                int I = 0x10;
                for (int j1 = 0; j1 < 5; j1++)
                {
                    // Only bars become rects; the matching space from the second digit just moves
                    // curX.
                    float w1 = unitWidth;
                    if ((cdl[i2] & I >> j1) > 0) w1 = unitWidth * 2.5f;
                    sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n", curX, y, w1, height, fgStr);
                    curX += w1;
                    
                    float w2 = unitWidth;
                    if ((cdl[i3] & I >> j1) > 0) w2 = unitWidth * 2.5f;
                    curX += w2;
                }
            }

            // Stop pattern is B W 1 (2.5, 1, 1)
            sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n", curX, y, unitWidth * 2.5f, height, fgStr);
            // Moves past the wide stop bar and the narrow space, so the final narrow bar starts
            // 3.5 units after the stop began.
            curX += unitWidth * 2.5f;
            curX += unitWidth;
            sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n", curX, y, unitWidth, height, fgStr);

            // Text if Any
            if (pTw)
            {
                // The text y sits one font size below the bars and serves as the baseline of each
                // SVG text element.
                float tY = y + height + txtSize;
                if (!pKintou)
                {
                    float tX = x;
                    // Per-pair text starts after the start pattern's four narrow units, the same
                    // place the first data bar begins.
                    tX += unitWidth * 4; // Start pattern
                    float tTxtX = 0;
                    for (int i1 = 0; i1 < Cd.Length; i1 += 2)
                    {
                        if (i1 > 0)
                        {
                            // The previous pair's second digit is centred between that pair's
                            // start, tTxtX after x, and the current tX. Each digit passes through
                            // SecurityElement.Escape before it enters the markup.
                            sb.AppendFormat(CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                                 x + tTxtX + (tX - x - tTxtX) / 2,
                                 tY, fontName, txtSize, fontWeight, fontStyle, fontDecoration, fgStr, System.Security.SecurityElement.Escape(Cd.Substring(i1 - 1, 1)));
                        }
                        sb.AppendFormat(CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                             tX,
                             tY, fontName, txtSize, fontWeight, fontStyle, fontDecoration, fgStr, System.Security.SecurityElement.Escape(Cd.Substring(i1, 1)));

                        // Remembers this pair's start, relative to x, for centring its second
                        // digit on the next round.
                        tTxtX = tX - x;
                        string s1 = Cd.Substring(i1, 1);
                        string s2 = Cd.Substring(i1 + 1, 1);
                        int i2 = Nums.IndexOf(s1);
                        int i3 = Nums.IndexOf(s2);
                        int I = 0x10;
                        for (int j1 = 0; j1 < 5; j1++)
                        {
                            float w1 = unitWidth;
                            if ((cdl[i2] & I >> j1) > 0) w1 = unitWidth * 2.5f;
                            tX += w1;

                            float w2 = unitWidth;
                            if ((cdl[i3] & I >> j1) > 0) w2 = unitWidth * 2.5f;
                            tX += w2;
                        }
                    }
                    // The last digit is centred across the final pair, which ends where the stop
                    // pattern starts.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                                 x + tTxtX + (tX - x - tTxtX) / 2,
                                 tY, fontName, txtSize, fontWeight, fontStyle, fontDecoration, fgStr, System.Security.SecurityElement.Escape(Cd.Substring(Cd.Length - 1, 1)));

                }
                else
                {
                    // The span is width minus one font size, split over Length - 1 gaps. Math.Max
                    // keeps the divisor at least 1.
                    float cx = (width - txtSize) / Math.Max(1, Cd.Length - 1);
                    for (int i1 = 0; i1 < Cd.Length; i1++)
                    {
                        float curCx = x + i1 * cx;
                        sb.AppendFormat(CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            curCx, tY, fontName, txtSize, fontWeight, fontStyle, fontDecoration, fgStr, System.Security.SecurityElement.Escape(Cd.Substring(i1, 1)));
                    }
                }
            }

            // Trial text
            sb.Append(Util.GetTrialTextSvgElement(x, y + 14f));

            // Closes the root element after the extra element from Util, so that element paints
            // above the bars and text.
            sb.AppendLine("</svg>");
            result = sb.ToString();

            return result;
        }
    }
}
