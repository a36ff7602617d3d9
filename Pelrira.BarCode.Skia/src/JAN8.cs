/*
 * Draws an eight-digit JAN-8 symbol as bars and digits, either onto the SKCanvas given to the
 * canvas constructor or onto a new MauiGraphics surface that SaveRotateImage saves and returns
 * through ImageStream, and also writes the same symbol as SVG text. The public DrawDelicate and
 * DrawDirect overloads copy their arguments into the p-prefixed fields. They choose canvas or
 * image mode from the call's path or the constructor's path, then run pDrawDelicate or
 * pDrawDirect, which read those fields. Each worker checks the licence flags on cm, validates or
 * completes the check digit, and walks the 67 modules from the two pattern tables. In image mode
 * cm and pG are swapped for the call and put back afterwards. Colour, text, rotation and
 * bar-adjust properties are read at draw time, so they must be set before drawing.
 */
using System;
using System.IO;
using System.Globalization;
using SkiaSharp;

namespace Pelrira.BarCode.Skia{
    /// <summary>
    /// JAN-8のバーコードを作成するクラスです
    /// </summary>
    public class JAN8 : IBarCodeSkia {

#region "private変数"

        /// <summary>
        /// 高さのためののプライベート変数
        /// </summary>
        private float pHeight;
        /// <summary>
        /// 幅のためののプライベート変数
        /// </summary>
        private float pWidth;
        /// <summary>
        /// Drawing target. The canvas constructor wraps the given SKCanvas here. In image mode the
        /// workers replace it with a new surface for the call, and DrawDelicate and DrawDirect put
        /// the previous value back afterwards. It stays null for objects built with the image
        /// constructors until a draw call creates a surface.
        /// </summary>
        private MauiGraphics pG = null;
        /// <summary>
        /// Font for the printed digits, handed as is to DrawString. GenerateSVG falls back to size
        /// 14 and Arial when this is null.
        /// </summary>
        private PelriraFont pFont = null;
        /// <summary>
        /// Font size used when subtracting one character width from the text spans through
        /// cm.PointTo. The TextFont setter keeps it equal to pFont.Size times
        /// PelriraFont.FontScale. Until a font is set it stays at 12 times that scale.
        /// </summary>
        private float sizeinPoint = 12*PelriraFont.FontScale;
        /// <summary>
        /// Width of one narrow module. DrawDelicate takes it from the caller. DrawDirect resets it
        /// to 1, and pDrawDirect then replaces it with the width derived from its measuring pass,
        /// so after a DrawDirect call it holds that derived width.
        /// </summary>
        private float pMinLineWidth = 2;
        private string pFilePath;
        /// <summary>
        /// Filled through the out parameter of SaveRotateImage after an image-mode draw;
        /// ImageStream and ImageBase64 read it.
        /// </summary>
        private MemoryStream _imageStream;
        /// <summary>
        /// Code as passed to the last draw call, before any check digit is appended; the workers
        /// read it from here instead of taking a parameter.
        /// </summary>
        private string pCode = "";
        private float pX = 0;    //バーコードを描画する箇所
        private float pY = 0;    //バーコードを描画する箇所
        private bool pTw = true;//テキストを描画するかどうか
        private bool pKintou = false;//等幅にするかどうか
        private float pAngle = 0;//回転
        private float _scale = 1.0f;//画像出力の時の、倍率
        /// <summary>
        /// Holds the dpi and the two flags that every worker checks before drawing; image-mode
        /// calls clone it first and reassign the clone afterwards.
        /// </summary>
        private Common cm = new Common();
        private float pKuroBarChousei = 0; //黒バーを大きくします
        private float pShiroBarChousei = 0; //白バーを大きくします
        /// <summary>
        /// _imgFilePath is fixed at construction, while pImgFilePath is the path for the current
        /// call. A non-null imgFilePath argument replaces it for that call, and any non-null
        /// pImgFilePath, even an empty one, selects image mode in every worker.
        /// </summary>
        private string _imgFilePath = null;//イメージとして出力する場合のファイルパス
        private string pImgFilePath = null;
        /// <summary>
        /// Encoding handed to SaveRotateImage in image mode.
        /// </summary>
        private SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;
        /// <summary>
        /// Used for the SVG background rectangle and passed to SaveRotateImage; canvas-mode drawing
        /// never paints it.
        /// </summary>
        private SKColor _backColor = SKColors.Transparent;
        private SKColor _foreColor = SKColors.Black; 
        /// <summary>
        /// When true, pDrawDirect keeps the fractional module width from its measuring pass and
        /// skips the factor-3 wide widths for odd sizes. Draw sets it to true, and because it is a
        /// field it stays true for later DrawDirect calls.
        /// </summary>
        private bool pJustWidth=false;
#endregion

#region "コンストラクタ"
        /// <summary>
        /// キャンバスを描画するときのコンストラクタ
        /// </summary>
        public JAN8(SKCanvas canvas)
        {
            // Canvas mode: _imgFilePath stays null, so the workers draw straight onto this canvas,
            // with cm.dpi at 96.
            pG = new MauiGraphics(canvas);
            cm = new Common();
            cm.dpi = 96;
            _imgFilePath = null;               
        }
        
        /// <summary>
        /// 画像ファイルを出力するときのコンストラクタ
        /// </summary>
        public JAN8(string imgFilePath, SKEncodedImageFormat imgFormat)
        {
            // Image mode: pG stays null here, and each worker builds its own surface when a draw
            // call runs. cm.dpi starts at 600.
            cm = new Common();
            cm.dpi = 600;
            _imgFilePath = imgFilePath;
            _imgFormat = imgFormat;
        }
        /// <summary>
        /// Passes an empty but non-null path, so every Draw, DrawDelicate and DrawDirect call on
        /// this object takes the image branch even when its own imgFilePath argument is null.
        /// </summary>
        public JAN8(SKEncodedImageFormat imgFormat)
            : this("",imgFormat) { }

        /// <summary>
        /// Defaults the output encoding to PNG.
        /// </summary>
        public JAN8() : this (SKEncodedImageFormat.Png) { }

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
        /// テキストを描画するかどうか
        /// </summary>
        public bool TextWrite
        {
            get { return pTw; }
            set { pTw = value; }
        }

        /// <summary>
        /// テキストは等幅にするかどうか
        /// </summary>
        public bool TextKintou
        {
            get { return pKintou; }
            set { pKintou = value; }
        }

        /// <summary>
        /// テキストのフォント設定
        /// </summary>
        public PelriraFont TextFont
        {
            get { return pFont; }
            set 
            { 
                // Size is read at once, so the value must not be null; the scaled size then feeds
                // every text-spacing formula.
                pFont = value;
                sizeinPoint = pFont.Size * PelriraFont.FontScale;
            }
        }

        /// <summary>
        /// バーコードを回転する場合の角度を指定
        /// 回転に対応した関数を使用した時のみ、影響する。
        /// 該当しない場合、影響なし
        /// </summary>
        public float RotateAngle
        {
            // In canvas mode the canvas is rotated about (pX, pY + pHeight), the bottom-left
            // corner of the bars, before drawing. Image mode passes the angle to SaveRotateImage
            // instead, and GenerateSVG does not read it.
            get { return pAngle; }
            set { pAngle = value; }
        }

        /// <summary>
        /// Draw描画時に線の太さの再計算を行うかどうか
        /// </summary>
        public bool JustWidthInDrawDirect
        {
            get
            {
                return pJustWidth;
            }
            set
            {
                pJustWidth = value;
            }
        }

        /// <summary>
        /// 大きさと細かさを掛け算する。
        /// 出力に使われる。
        /// </summary>
        internal float DrawScale
        {
            get { return _scale; }
            set { _scale = value; }
        }
        /// <summary>
        /// 黒バーを微調整します
        /// </summary>
        public float KuroBarChousei
        {
            // Added once per black module, so a run of three black modules grows by three times
            // this value. pDrawDirect subtracts the same per-module amount from the target width
            // when it derives the module width. Negative values are not rejected.
            get { return pKuroBarChousei; }
            set { pKuroBarChousei = value; }
        }
        /// <summary>
        /// 黒バーを微調整します
        /// KuroBarChouseiのエイリアスです
        /// </summary>
        public float BlackBarAdjusterByDot
        {
            get { return pKuroBarChousei; }
            set { pKuroBarChousei = value; }
        }

        /// <summary>
        /// 白バーを微調整します
        /// </summary>
        public float ShiroBarChousei
        {
            // Added once per white module, guard spaces included, in the same way as the black
            // adjustment.
            get { return pShiroBarChousei; }
            set { pShiroBarChousei = value; }
        }
        /// <summary>
        /// 白バーを微調整します
        /// ShiroBarChouseiのエイリアスです
        /// </summary>
        public float WhiteBarAdjusterByDot
        {
            get { return pShiroBarChousei; }
            set { pShiroBarChousei = value; }
        }

        /// <summary>
        /// 生成された画像のイメージストリーム
        /// 画像ファイルを出力した場合、
        /// その画像のイメージストリームが返される
        /// </summary>
        public MemoryStream ImageStream
        {
            get
            {
                return _imageStream;
            }
            set{ _imageStream=value;}
        }
        /// <summary>
        /// Generate画像をBase64文字列にして取得
        /// </summary>
        public string ImageBase64
        {
            get
            {
                // Empty until an image-mode draw has produced a stream.
                if (_imageStream == null)
                    return string.Empty;

                // ToArray copies the whole buffer whatever Position is; the reset only leaves the
                // stream at its start for any later reader.
                _imageStream.Position = 0;
                byte[] data = _imageStream.ToArray();
                return Convert.ToBase64String(data);
            }
        }

        /// <summary>
        /// 画像出力用のdpi
        /// </summary>
        public float ImgDpi
        {
            get
            {
                // Image-mode draws raise cm.dpi to 600 only when it is 0, then reassign cm to the
                // clone taken at the start of the call.
                return cm.dpi;
            }
            set
            {
                cm.dpi = value;
            }
        }
 
         
#endregion
#region "Draw関数"


        /// <summary>
        /// 実寸幅と実寸高さで描画する。
        /// 線太さを自動で調整する
        /// 黒バー調整・白バー調整は反映する
        /// キャンバスへの描画方法
        /// </summary>
        /// <param name="code">バーコードの値</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void Draw(string code, float x, float y, float width, float height)
        {
            // Passing null keeps the path chosen at construction, so objects built with the image
            // constructors still produce an image.
            Draw(code, x, y, width, height, null);
        }
        /// <summary>
        /// 実寸幅と実寸高さで描画する。
        /// 線太さを自動で調整する
        /// 黒バー調整・白バー調整は反映する
        /// </summary>
        /// <param name="code">バーコードの値</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="imgFilePath">画像生成先ファイルパス</param>
        public void Draw(string code, float x, float y, float width, float height, string imgFilePath)
        {
            // Forces the fractional module width so that the bars fill width exactly.
            pJustWidth = true;
            DrawDirect(code, x, y, width, height, imgFilePath);
        }
 



        /// <summary>
        /// 細かさとピッチを指定して描画する
        /// </summary>
        private void pDraw()
        {
            // Both licence flags are checked before any surface is built, so nothing is drawn when
            // either is set.
            if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");
            // Only this local copy gets the check digit appended; pCode keeps the caller's value.
            string code = pCode;

            float TextHeight = 0;
            // The image surface is pWidth wide and pHeight plus a text band tall; the band is 12,
            // or the font size when a font is set, and only when text is drawn.
            if (pImgFilePath!=null)
            {
                if (TextWrite)
                {
                    TextHeight = 12;
                    if (pFont != null) TextHeight = pFont.Size;
                }
                pG = new MauiGraphics((int)pWidth, (int)(pHeight + TextHeight));
            }

             
            // Checked before length, so a code that is both non-numeric and the wrong length
            // reports errJAN8BadChar.
            if (cm.IsNumeric(code) == false)
            {
                throw new errJAN8BadChar();//数値にしてください
            }

            CheckDigit Check = new CheckDigit();


            // Eight digits must end in what Modulus10W3 returns for the first seven, seven digits
            // get that value appended, and any other length throws errJAN8BadLen. After this block
            // code always holds eight characters.
            if (code.Length == 8)
            {
                if (code.Substring(7, 1) != Check.Modulus10W3(code.Substring(0, 7)))
                {
                    throw new errJAN8CheckDigit();//チェックデジットが誤っています
                }
            }
            else if (code.Length == 7)
            {
                code += Check.Modulus10W3(code.Substring(0, 7));
            }
            else
            {
                throw new errJAN8BadLen();
            }


            // Rotation applies to the canvas only. The same condition guards RestoreState at the
            // end, so each Rotate is matched by exactly one restore when the method returns
            // normally.
            if (pAngle != 0 && pImgFilePath==null)
            {
                 pG.Rotate(pX, pY + pHeight , pAngle);
            }

            // TextY starts as the bar height and is reused later as pHeight rounded to an integer
            // when scaling text positions.
            float TextY = pHeight;



            string sLeft = code.Substring(0, 4);       //先頭から4文字を取り出す
            string sRight = code.Substring(4, 4);      //最後から4文字を取り出す


            //各文字のパターン表
            int[] Pattern0 = { 0x0D, 0x19, 0x13, 0x3D, 0x23, 0x31, 0x2F, 0x3B, 0x37, 0x0B };
            // Each entry's low seven bits are one digit, read from bit 6 down to bit 0 through the
            // mask 0x40 >> i; a set bit is a black module. Pattern0 serves the first four digits
            // and Pattern1 the last four.
            int[] Pattern1 = { 0x72, 0x66, 0x6C, 0x42, 0x5C, 0x4E, 0x50, 0x44, 0x48, 0x74 };


            // Bars are built at 4 units per module in an off-screen image and scaled to the target
            // size afterwards; index 0 of tyokusenpTurn is the module width read below.
            float minSpace = 4;
            float minHeight = 10;

            float[] tyokusenpTurn = { minSpace, minHeight };


            // Measuring walk: 3 guard modules, 4 × 7 left modules, 5 centre modules, 4 × 7 right
            // modules and 3 guard modules make 67, so x ends at 67 × 4 = 268, the width of the
            // off-screen image.
            float x = 0;
            for (int i = 0; i < 3; i++)
            {
                x += tyokusenpTurn[0];
            }
            for (int h = 0; h < sLeft.Length; h++)
            {
                for (int i = 0; i < 7; i++)
                {
                    x += tyokusenpTurn[0];
                }
            }
            for (int i = 0; i < 5; i++)
            {
                x += tyokusenpTurn[0];
            }

            for (int h = 0; h < sRight.Length; h++)
            {
                for (int i = 0; i < 7; i++)
                {
                    x += tyokusenpTurn[0];
                }
            }
            for (int i = 0; i < 3; i++)
            {
                x += tyokusenpTurn[0];
            }

            // The guard bars extend below the data bars by this amount when the digits sit in two
            // groups; with even spacing they are no longer than the data bars.
            float TextSmallHeight;
            if (pKintou == false)
            {
                TextSmallHeight = cm.CmTo(pG, 0.2f);
            }
            else
            {
                TextSmallHeight = 0;
            }

            // Off-screen image 268 units wide and bar height plus guard extension tall; all bars
            // below go into it and not into pG.
            MauiGraphics SaveImg = new MauiGraphics((int)x, (int)(TextY + TextSmallHeight));



            // X stores the start of the left digits, end of the left digits, start of the right
            // digits and end of the right digits, in off-screen units, for placing text later.
            float[] X = new float[4];
            x = 0;


            float[] TextPosition = new float[code.Length + 1];
            int TextPositionIndex = 0;


            // Start guard: black at i = 0 and 2, white at i = 1, each one module; step stays 0, so
            // every module has width tyokusenpTurn[0].
            for (int i = 0; i < 3; i++) //スペース
            {

                int step = 0;
                if (i % 2 == 0)
                {
                    //黒幅を描画
                    SaveImg.FillRectangle(
                        _foreColor,
                        new RectangleF(
                        x,
                        0,
                        tyokusenpTurn[step],
                        (TextY + TextSmallHeight)));
                }
                x += tyokusenpTurn[step];
            }

            X[0] = x;
            for (int h = 0; h < sLeft.Length; h++)
            {
                if (pTw && pKintou == false)
                {
                    TextPosition[TextPositionIndex++] = x;
                }
            
                //文字（0-9）を判別してpatternの配列の添字に変換する
                int nowNumberPattern = int.Parse(sLeft.Substring(h, 1));

                // Consecutive set bits are collected in blackCount and drawn as one rectangle when
                // a clear bit ends the run; x then moves past the run and the clear module
                // together. Example: bits 0,1,1,0,1,1,1 give a white module, a 2-module bar, a
                // white module and a 3-module run still open when the loop ends.
                int patternBit = 0x40;
                int blackCount = 0;
                for (int i = 0; i < 7; i++)
                {
                    if ((Pattern0[nowNumberPattern] & (patternBit >> i)) != 0)
                    {
                        blackCount++;
                    }
                    else if (blackCount != 0)
                    {
                        //黒幅を描画
                        SaveImg.FillRectangle(
                            _foreColor,
                            new RectangleF(
                             x,
                            0,
                            tyokusenpTurn[0] * blackCount,
                            TextY
                            ));

                        x += tyokusenpTurn[0] * blackCount + tyokusenpTurn[0];
                        blackCount = 0;
                        //白幅を描画

                    }
                    else
                    {
                        x += tyokusenpTurn[0];
                    }
                }
                // A run that reaches the seventh module has no clear bit after it, so it is drawn
                // here.
                if (blackCount != 0)
                {
                    //黒幅を描画
                    SaveImg.FillRectangle(
                        _foreColor,
                        new RectangleF(
                        x,
                        0,
                        tyokusenpTurn[0] * blackCount,
                        TextY));

                    x += tyokusenpTurn[0] * (int)blackCount;
                }
            }
            X[1] = x;

            // Centre guard: five modules with black only at odd i (1 and 3), the opposite parity
            // to the outer guards.
            for (int i = 0; i < 5; i++) //中スペース
            {

                int step = 0;
                if (i % 2 != 0)
                {
                    //黒幅を描画
                    SaveImg.FillRectangle(
                        _foreColor,
                        new RectangleF(
                       x,
                        0,
                        tyokusenpTurn[step],
                        (TextY + TextSmallHeight)));
                }
                x += tyokusenpTurn[step];
            }



            X[2] = x;
            // Same run-length drawing as the left half, but digits are looked up in Pattern1.
            for (int h = 0; h < sRight.Length; h++)
            {
                if (pTw && pKintou == false)
                {
                    TextPosition[TextPositionIndex++] = x;
                }

                //文字（0-9）を判別してpatternの配列の添字に変換する
                int nowNumberPattern = int.Parse(sRight.Substring(h, 1));

                int patternBit = 0x40;
                int blackCount = 0;
                for (int i = 0; i < 7; i++)
                {
                    if ((Pattern1[nowNumberPattern] & (patternBit >> i)) != 0)
                    {
                        blackCount++;
                    }
                    else if (blackCount != 0)
                    {
                        //黒幅を描画
                        SaveImg.FillRectangle(
                            _foreColor,
                            new RectangleF(
                            x,
                           0,
                            tyokusenpTurn[0] * blackCount,
                            TextY));

                        x += tyokusenpTurn[0] * blackCount + tyokusenpTurn[0];
                        blackCount = 0;
                        //白幅を描画

                    }
                    else
                    {
                        x += tyokusenpTurn[0];
                    }
                }
                if (blackCount != 0)
                {
                    //黒幅を描画
                    SaveImg.FillRectangle(
                        _foreColor,
                        new RectangleF(
                         x,
                       0,
                        tyokusenpTurn[0] * blackCount,
                        TextY
                        ));
                    x += tyokusenpTurn[0] * blackCount;
                }
            }

            // After the right digits X[3] is 12 + 112 + 20 + 112 = 256 units, and the end guard
            // brings x to 268.
            X[3] = x;

            // End guard: black, white, black, like the start guard.
            for (int i = 0; i < 3; i++) //最終スペース
            {
                int step = 0;
                if (i % 2 == 0)
                {
                    //黒幅を描画
                    SaveImg.FillRectangle(
                        _foreColor,
                        new RectangleF(
                        x,
                       0,
                        tyokusenpTurn[step],
                        (TextY + TextSmallHeight)));
                }

                x += tyokusenpTurn[step];

            }


            if (pKintou == false)
            {
                TextSmallHeight = cm.CmTo(pG, 0.22f);
            }
            else
            {
                TextSmallHeight = 0;
            }

            // Scales the 268-unit image into pWidth by pHeight at (pX, pY) on pG; the returned
            // stream is handed to SaveRotateImage at the end.
            System.IO.MemoryStream SaveImgStream = pG.DrawImage(SaveImg, pX , pY , pWidth, pHeight,  _imgFilePath, 0);


            // TextY becomes pHeight rounded to an integer, so the factor pHeight / TextY in the
            // text Y positions stays close to 1.
            TextY = Convert.ToInt32(pHeight);


            if (pTw == true)
            {
                if (pKintou == false)
                {
                    // Shifts the group edges in off-screen units before scaling: the left group
                    // end moves right by 3, the right group start left by 3 and its end left by 2.
                    // Example: 124 becomes 127, 144 becomes 141 and 256 becomes 254.
                    X[0] -= 0;
                    X[1] += 3;
                    X[2] -= 3;
                    X[3] -= 2;


                    // Across is the step between digit origins: the scaled group span minus one
                    // character width, divided by 3 for four digits. Example: with pWidth 268 the
                    // factor is 1, so the left span is 127 − 12 = 115 units minus the character
                    // width, over 3.
                    float Across = ((float)(X[1] - X[0]) * ((pWidth) / x) - cm.PointTo(pG, sizeinPoint)) / 3;
                    for (int h = 0; h < 4; h++)
                    {

                         
                        pG.DrawString(code.Substring(h, 1),
                            pFont,
                            _foreColor ,
                            pX + X[0] * ((pWidth) / x) + h * Across + cm.CmTo(pG, 0.04f),
                            pY + (TextY - cm.CmTo(pG, 0.16f)) * (pHeight ) / TextY
                        );
                         
                    }

                    // Same step for the right group, from X[2] to X[3].
                    Across = ((float)(X[3] - X[2]) * ((pWidth) / x) - cm.PointTo(pG, sizeinPoint)) / 3;
                    for (int h = 0; h < 4; h++)
                    {
                         
                        pG.DrawString(code.Substring(h + 4, 1),
                            pFont,
                            _foreColor,
                            pX + X[2] * ((pWidth) / x) + h * Across + cm.CmTo(pG, 0.04f),
                            pY + (TextY - cm.CmTo(pG, 0.16f)) * (pHeight) / TextY
                        );
                         
                    }
                }
                else
                {
                    // Even layout: the whole width minus one character width and cm.CmTo(pG,
                    // 0.1f), split into seven gaps between eight digits.
                    float across = ((pWidth) - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (code.Length - 1);
                         
                    for (int h = 0; h < code.Length; h++)
                    {

                        //敏感的に調整
                        pG.DrawString(code.Substring(h, 1),
                            pFont,
                            _foreColor ,
                            pX + h * across + cm.CmTo(pG, 0.05f),
                            pY + (TextY + cm.CmTo(pG, 0.01f)) * (pHeight) / TextY
                        );
                    }
                        
                }


            }

            // Called after the bars and digits on every successful draw, at pX and 14 points,
            // through cm.PointTo, above the bottom of the bars.
            Util.DrawRedText(pG, pX , pY + pHeight - cm.PointTo(pG,14));

            // Image mode saves the surface along with the scaled bar stream; canvas mode only
            // undoes the rotation applied at the start.
            if (pImgFilePath != null)
            {
                pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, TextHeight, (pImgFilePath), _imgFormat, out _imageStream, _backColor, SaveImgStream);
            }
            else if (pAngle != 0)
            {//回転した場合は、回転を元に戻す
                pG.RestoreState();
            }

        }


        /// <summary>
        ///細線の設定（精度最高）を指定して描画する
        /// キャンバスに描画する場合か、実サイズで画像ファイルを生成する場合
        /// </summary>
        /// <param name="code">出力するコード</param>
        /// <param name="x"> X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="height">バーコードの全体の高さ</param>
        /// <param name="minLineWidth">線の最小太さ。細線の設定。1ドット刻みで印字可能。</param>
        public void DrawDelicate(string code, float x, float y,  float minLineWidth, float height)
        {
            DrawDelicate(code, x, y, minLineWidth, height, null);
        }

        
        /// <summary>
        ///細線の設定（精度最高）を指定して描画する
        /// キャンバスに描画する場合か、実サイズで画像ファイルを生成する場合
        /// </summary>
        /// <param name="code">出力するコード</param>
        /// <param name="x"> X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="height">バーコードの全体の高さ</param>
        /// <param name="minLineWidth">線の最小太さ。細線の設定。1ドット刻みで印字可能。</param>
        /// <param name="imgFilePath">画像生成ファイル先。nullの場合はキャンバス描画。
        /// かならず拡張子を含んだファイルパスにする。</param>
        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath)
        {
            // tm is taken before any dpi change so that image mode can restore cm afterwards; in
            // canvas mode it stays null and is not used.
            Common tm = null;//現状のインスタンスをコピーしておくためのもの
            pX = x;
            pY = y;
            pCode = code;
            pMinLineWidth = minLineWidth;
            pHeight = height;

            // The argument replaces the constructor path only when non-null; null falls back to
            // _imgFilePath.
            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }
            if (pImgFilePath != null)
            {
                tm = cm.Clone();
                if (cm.dpi == 0)
                {
                    //dpiの指定がない場合は600dpiでイメージを生成
                    cm.dpi = 600;
                }

                // Image mode always draws from the surface origin, so the caller's x and y have no
                // effect there.
                pX = 0;
                pY = 0;
            }

            // The worker replaces pG in image mode; savedG lets the canvas graphics be put back
            // after the call.
            MauiGraphics savedG = pG;
            pDrawDelicate();

            if (pImgFilePath != null)
            {
                // Restores the pre-call cm and the canvas graphics, so the object can still draw
                // on its canvas after an image call.
                cm = tm;
                pG = savedG;
            }

        }

         /// <summary>
        ///細線の設定（精度最高）を指定して描画する
        /// </summary>
        private void pDrawDelicate()
        {
            // Licence flags are checked before any surface or validation work.
            if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            string code = pCode;

            float TextHeight = 0;
            // In image mode the text band height is 12, or the font size when a font is set, and 0
            // when text is off; it is passed to SaveRotateImage.
            if (pImgFilePath!=null)
            {
                if (TextWrite)
                {
                    TextHeight = 12;
                    if (pFont != null) TextHeight = pFont.Size;
                }
                // The delicate image is drawn on a surface at least 1024 wide, widened to the 67
                // modules. It is saved using the width reached by x.
                pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling(67 * (pMinLineWidth + Math.Max(0, Math.Max(KuroBarChousei, ShiroBarChousei))))), 1024);
            }

            // Same validation as the other workers: digits first, then length and check digit.
            if (cm.IsNumeric(code) == false)
            {
                throw new errJAN8BadChar();//数値にしてください
            }

            CheckDigit Check = new CheckDigit();


            // Eight digits are checked against Modulus10W3 of the first seven; seven get it
            // appended; other lengths throw.
            if (code.Length == 8)
            {
                if (code.Substring(7, 1) != Check.Modulus10W3(code.Substring(0, 7)))
                {
                    throw new errJAN8CheckDigit();//チェックデジットが誤っています
                }
            }
            else if (code.Length == 7)
            {
                code += Check.Modulus10W3(code.Substring(0, 7));
            }
            else
            {
                throw new errJAN8BadLen();
            }


            // Canvas-only rotation about the bottom-left of the bars, undone by RestoreState at
            // the end under the same condition.
            if (pAngle != 0 && pImgFilePath==null)
            {
                 pG.Rotate(pX, pY + pHeight, pAngle);
            }

            string sLeft = code.Substring(0, 4);       //先頭から4文字を取り出す
            string sRight = code.Substring(4, 4);      //最後から4文字を取り出す


            // A black module is pMinLineWidth plus KuroBarChousei wide and a white module
            // pMinLineWidth plus ShiroBarChousei. Drawing reads index 0 for every black module and
            // index 2 for every white module.
            float _minLineWidth = pMinLineWidth + KuroBarChousei;
            float _maxLineWidth = pMinLineWidth * 2.5f + KuroBarChousei;
            float _minSpaceWidth = pMinLineWidth + ShiroBarChousei;
            float _maxSpaceWidth = pMinLineWidth * 2.5f + ShiroBarChousei;
            // Any pMinLineWidth that is not a multiple of 2, fractions included, switches the wide
            // widths to factor 3; for example 3 gives 9 instead of 7.5, and 2.5 also takes this
            // branch.
            if ((pMinLineWidth % 2) != 0){
                	_maxLineWidth = pMinLineWidth * 3 + KuroBarChousei;
                	_maxSpaceWidth = pMinLineWidth * 3 + ShiroBarChousei;
            }
             
            float[] tyokusenpTurn = { _minLineWidth, _maxLineWidth, _minSpaceWidth, _maxSpaceWidth };

            // Here x is absolute, starting at pX, so rectangles are drawn at x directly. Example:
            // pMinLineWidth 2 with no adjustments puts the end of the symbol at pX + 134.
            float x = pX;
            //各文字のパターン表
            int[] Pattern0 = { 0x0D, 0x19, 0x13, 0x3D, 0x23, 0x31, 0x2F, 0x3B, 0x37, 0x0B };
            int[] Pattern1 = { 0x72, 0x66, 0x6C, 0x42, 0x5C, 0x4E, 0x50, 0x44, 0x48, 0x74 };

            // Guard extension below the data bars for the grouped text layout; zero with even
            // spacing.
            float TextSmallHeight;
            if (pKintou == false)
            {
                TextSmallHeight = cm.CmTo(pG, 0.22f);
            }
            else
            {
                TextSmallHeight = 0;
            }

            // HaadSumPosi and HaadSapIgo mark where each digit group starts and ends for text
            // placement; _bairitu stays 1, so they equal x.
            float HaadSumPosi = 0;
            float _bairitu = 1;//全体に掛ける倍率


            // Start guard: black, white, black; the white module uses index 2, so ShiroBarChousei
            // widens guard spaces as well.
            for (int i = 0; i < 3; i++) //スペース
            {
                int step = 0;
                int step2 = 2;
                if (i % 2 == 0)
                {
                      pG.FillRectangle(_foreColor, new RectangleF(x, pY, tyokusenpTurn[step], pHeight + TextSmallHeight));
                } 
                if (i % 2 == 0)
                {
                    x += tyokusenpTurn[step];
                }
                else
                {
                    x += tyokusenpTurn[step2];
                }
            }


            HaadSumPosi = x * _bairitu;
            for (int h = 0; h < sLeft.Length; h++)
            {

                //文字（0-9）を判別してpatternの配列の添字に変換する
                int nowNumberPattern = int.Parse(sLeft.Substring(h, 1));

                int patternBit = 0x40;
                int blackCount = 0;
                for (int i = 0; i < 7; i++)
                {
                    if ((Pattern0[nowNumberPattern] & (patternBit >> i)) != 0)
                    {
                        blackCount++;
                    }
                    else if (blackCount != 0)
                    {
                        //黒幅を描画
                        pG.FillRectangle(_foreColor,
                            new RectangleF(
                            x,
                            pY,
                            tyokusenpTurn[0] * blackCount,
                            pHeight));
                        // Moves past the run and the clear module that ended it. Example: a
                        // 2-module run with pMinLineWidth 2 and KuroBarChousei 1 is 6 wide.
                        x += tyokusenpTurn[0] * blackCount + tyokusenpTurn[2];
                        blackCount = 0;
                        //白幅を描画

                    }
                    else
                    {
                        x += tyokusenpTurn[2];
                    }
                }
                if (blackCount != 0)
                {
                    //黒幅を描画
                    pG.FillRectangle(_foreColor,
                        new RectangleF(
                        x,
                        pY,
                        tyokusenpTurn[0] * blackCount,
                        pHeight));
                    x += tyokusenpTurn[0] * blackCount;
                }
            }

            float HaadSapIgo = x * _bairitu;
            // Left digits are drawn as soon as their group ends: Across is (group width − one
            // character width) / 3, and digit h starts h × Across plus cm.CmTo(pG, 0.04f) after
            // the group start, just below pY + pHeight.
            if (pTw == true && pKintou == false)
            {
                float Across = (float)(HaadSapIgo - HaadSumPosi - cm.PointTo(pG, sizeinPoint)) / 3;
                for (int h = 0; h < 4; h++)
                {
                    pG.DrawString(code.Substring(h, 1),
                        pFont,
                        _foreColor ,
                        (float)(HaadSumPosi + h * Across + cm.CmTo(pG, 0.04f)),
                            pY +  pHeight+ cm.CmTo(pG, 0.01f)
                        );
                }
            }

            // Centre guard: black only at odd i; white modules use index 2 and black modules index
            // 0.
            for (int i = 0; i < 5; i++) //スペース
            {
                int step = 0;
                int step2 = 2;
                if (i % 2 != 0)
                {
                     pG.FillRectangle(_foreColor, new RectangleF(x, pY, tyokusenpTurn[step], pHeight + TextSmallHeight));
                }
                if (i % 2 != 0)
                {
                    x += tyokusenpTurn[step];
                }
                else
                {
                    x += tyokusenpTurn[step2];
                }
            }


            // Right group start for text placement, taken after the centre guard.
            HaadSumPosi = x * _bairitu;
            for (int h = 0; h < sRight.Length; h++)
            {

                //文字（0-9）を判別してpatternの配列の添字に変換する
                int nowNumberPattern = int.Parse(sRight.Substring(h, 1));

                int patternBit = 0x40;
                int blackCount = 0;
                for (int i = 0; i < 7; i++)
                {
                    if ((Pattern1[nowNumberPattern] & (patternBit >> i)) != 0)
                    {
                        blackCount++;
                    }
                    else if (blackCount != 0)
                    {
                        //黒幅を描画
                        pG.FillRectangle(_foreColor,
                            new RectangleF(
                            x,
                            pY,
                            tyokusenpTurn[0] * blackCount,
                            pHeight
                            ));
                        x += tyokusenpTurn[0] * blackCount + tyokusenpTurn[2];
                        blackCount = 0;
                        //白幅を描画

                    }
                    else
                    {
                        x += tyokusenpTurn[2];
                    }
                }
                if (blackCount != 0)
                {
                    //黒幅を描画
                    pG.FillRectangle(_foreColor,
                        new RectangleF(
                        x,
                        pY,
                        tyokusenpTurn[0] * blackCount,
                        pHeight));
                    x += tyokusenpTurn[0] * blackCount;
                }
            }
            HaadSapIgo = x * _bairitu;
            // Right digits 4 to 7 are spread over the right group with the same step formula as
            // the left group.
            if (pTw == true && pKintou == false)
            {
                float Across = (float)(HaadSapIgo - HaadSumPosi - cm.PointTo(pG, sizeinPoint)) / 3;
                for (int h = 4; h < 8; h++)
                {
                    pG.DrawString(code.Substring(h, 1),
                        pFont,
                        _foreColor ,
                        (float)(HaadSumPosi + (h - 4) * Across + cm.CmTo(pG, 0.04f)),
                            pY +pHeight  + cm.CmTo(pG, 0.01f)
                        );
                }
            }
            // End guard: black, white, black, leaving x at the far edge of the symbol.
            for (int i = 0; i < 3; i++) //スペース
            {
                int step = 0;
                int step2 = 2;
                if (i % 2 == 0)
                {
                     pG.FillRectangle(_foreColor, new RectangleF(x, pY, tyokusenpTurn[step],  pHeight + TextSmallHeight));
                }
                if (i % 2 == 0)
                {
                    x += tyokusenpTurn[step];
                }
                else
                {
                    x += tyokusenpTurn[step2];
                }
            }


            // Even layout spans x − pX, the width actually drawn, minus one character width and
            // cm.CmTo(pG, 0.1f), split into seven gaps.
            if (pTw == true && pKintou == true)
            {

                float across = ((float)x - pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (code.Length - 1);
                for (int h = 0; h < code.Length; h++)
                {

                    //敏感に調整
                    pG.DrawString(code.Substring(h, 1),
                         pFont,
                         _foreColor ,
                        (float)(pX + h * across + cm.CmTo(pG, 0.05f)),
                        (float)(pY + pHeight + cm.CmTo(pG, 0.01f))
                    );
                }
            }


            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

            // The saved width is (int)x, the extent actually drawn from origin 0, so the output is
            // trimmed to the symbol; no prebuilt stream is passed.
            if (pImgFilePath != null)
            {
                //回転もここで実行する
                pG.SaveRotateImage(pAngle, pG.Context, (int)x, pHeight, TextHeight, (pImgFilePath), _imgFormat, out _imageStream, _backColor, null);
            }
            else if (pAngle != 0)
            {//回転した場合は、回転を元に戻す
                pG.RestoreState();
            }
        }


      /// <summary>
        /// 実寸幅と実寸高さで描画する
        /// </summary>
        /// <param name="code">出力するコード</param>
        /// <param name="x"> X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">バーコードの全体の幅</param>
        /// <param name="height">バーコードの全体の高さ</param>
        public void DrawDirect(string code, float x, float y, float width, float height)
        {
            DrawDirect(code, x, y, width, height, null);
        }

        /// <summary>
        /// 実寸幅と実寸高さで描画する
        /// </summary>
        /// <param name="code">出力するコード</param>
        /// <param name="x"> X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">バーコードの全体の幅</param>
        /// <param name="height">バーコードの全体の高さ</param>
        /// <param name="imgFilePath">画像生成ファイル先。nullの場合はキャンバス描画。
        /// かならず拡張子を含んだファイルパスにする。</param>
        public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath)
        {
            Common tm = null;//現状のインスタンスをコピーしておくためのもの
            // A non-null argument replaces the constructor path for this call only.
            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }
            if (pImgFilePath != null)
            {
                tm = cm.Clone();
                if (cm.dpi == 0)
                {
                    //dpiの指定がない場合は600dpiでイメージを生成
                    cm.dpi = 600;
                }
                // Image mode draws from the surface origin; canvas mode keeps the caller's
                // position. Both store the target width and height.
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
            // The worker's first pass needs the value 1 for its odd-width test; the real module
            // width is derived there.
            pMinLineWidth = 1;
            // An empty code returns before validation and before any surface or stream is made, so
            // ImageStream keeps its previous value.
            if (pCode == "") return; //空白の場合なにもしない

            // Kept so that the canvas graphics can be restored after the worker replaces pG in
            // image mode.
            MauiGraphics savedG = pG;
            pDrawDirect();

            if (pImgFilePath != null)
            {
                cm = tm;
                pG = savedG;
            }
        }

         /// <summary>
        /// 幅に合わせて線の太さを計算して描画する
        /// </summary>
        private void pDrawDirect()
        {
            // Licence flags are checked before building any surface.
            if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            string code = pCode;

            float TextHeight = 0;
            // Text band for image mode: 12, or the font size when a font is set, and 0 when text
            // is off.
            if (pImgFilePath!=null)
            {
                if (TextWrite)
                {
                    TextHeight = 12;
                    if (pFont != null) TextHeight = pFont.Size;
                }
                // Surface for the measuring pass; it is rebuilt at the same size before the
                // drawing pass.
                pG = new MauiGraphics((int)pWidth, (int)(pHeight + TextHeight));
            }


            // Digits are checked first, then length and check digit, as in the other workers.
            if (cm.IsNumeric(code) == false)
            {
                throw new errJAN8BadChar();//数値にしてください
            }

            CheckDigit Check = new CheckDigit();


            if (code.Length == 8)
            {
                if (code.Substring(7, 1) != Check.Modulus10W3(code.Substring(0, 7)))
                {
                    throw new errJAN8CheckDigit();//チェックデジットが誤っています
                }
            }
            else if (code.Length == 7)
            {
                code += Check.Modulus10W3(code.Substring(0, 7));
            }
            else
            {
                throw new errJAN8BadLen();
            }


            if (pAngle != 0 && pImgFilePath==null)
            {
                 pG.Rotate(pX, pY + pHeight , pAngle);
            }

            string sLeft = code.Substring(0, 4);       //先頭から4文字を取り出す
            string sRight = code.Substring(4, 4);      //最後から4文字を取り出す


            // Initial fill only: both passes of the loop below overwrite every slot of
            // tyokusenpTurn.
            float _minLineWidth = pMinLineWidth + KuroBarChousei;
            float _maxLineWidth = pMinLineWidth * 2.5f + KuroBarChousei;
            float _minSpaceWidth = pMinLineWidth + ShiroBarChousei;
            float _maxSpaceWidth = pMinLineWidth * 2.5f + ShiroBarChousei;
            // The factor-3 wide widths apply only when pJustWidth is false and pMinLineWidth is
            // not a multiple of 2.
            if (!pJustWidth)
            {
                if ((pMinLineWidth % 2) != 0){
                    	_maxLineWidth = pMinLineWidth * 3 + KuroBarChousei;
                    	_maxSpaceWidth = pMinLineWidth * 3 + ShiroBarChousei;
                }
            }
                
            float[] tyokusenpTurn = { _minLineWidth, _maxLineWidth, _minSpaceWidth, _maxSpaceWidth };

            //各文字のパターン表
            int[] Pattern0 = { 0x0D, 0x19, 0x13, 0x3D, 0x23, 0x31, 0x2F, 0x3B, 0x37, 0x0B };
            int[] Pattern1 = { 0x72, 0x66, 0x6C, 0x42, 0x5C, 0x4E, 0x50, 0x44, 0x48, 0x74 };

            // Guard extension for the grouped layout, computed once with the first surface and
            // used in the drawing pass.
            float TextSmallHeight;
            if (pKintou == false)
            {
                TextSmallHeight = cm.CmTo(pG, 0.22f);
            }
            else
            {
                TextSmallHeight = 0;
            }


            // x is relative to pX in this worker; rectangles and text add pX when drawn.
            float x = 0;

            float HaadSumPosi = 0;
            float _bairitu = 1;//全体に掛ける倍率
            // Pass 0 walks all 67 modules with unit widths and draws nothing; it counts black
            // modules in nCountLine and white modules in nCountSpace and totals the width in x.
            // Pass 1 repeats the walk with the derived module width and draws.
            for (int r = 0; r < 2; r++)
            {
                if (r == 0)
                {
                    // Unit widths without adjustments, so x ends pass 0 at 67, the module count.
                    _minLineWidth = 1;
                    _minSpaceWidth = 1;
                    _maxLineWidth = 2.5f;
                    _maxSpaceWidth = 2.5f;
                    if (!pJustWidth)
                    {
                        if ((pMinLineWidth % 2) != 0)
                        {
                            _maxLineWidth = 3;
                            _maxSpaceWidth = 3;
                        }
                    }
                }
                else
                {
                    // Drawing widths: derived module width plus the per-module black or white
                    // adjustment.
                    _minLineWidth = pMinLineWidth + KuroBarChousei;
                    _maxLineWidth = pMinLineWidth * 2.5f + KuroBarChousei;
                    _minSpaceWidth = pMinLineWidth + ShiroBarChousei;
                    _maxSpaceWidth = pMinLineWidth * 2.5f + ShiroBarChousei;
                    if (!pJustWidth)
                    {
                        if ((pMinLineWidth % 2) != 0)
                        {
                            _maxLineWidth = pMinLineWidth * 3 + KuroBarChousei;
                            _maxSpaceWidth = pMinLineWidth * 3 + ShiroBarChousei;
                        }
                    }
                }
                // The array is rewritten in place each pass, so the drawing code below reads the
                // current pass's widths.
                tyokusenpTurn[0] = _minLineWidth;
                tyokusenpTurn[1] = _maxLineWidth;
                tyokusenpTurn[2] = _minSpaceWidth;
                tyokusenpTurn[3] = _maxSpaceWidth;

                // Both counters and x restart every pass.
                x = 0;

                int nCountLine = 0;
                int nCountSpace = 0;

                // BeginNoBlur and EndNoBlur bracket every rectangle of pass 1; pass 0 calls
                // neither.
                if (r > 0) Util.BeginNoBlur(pG);

                //スペース
                for (int i = 0; i < 3; i++)
                {
                    int step = 0;
                    int step2 = 2;
                    if (i % 2 == 0)
                    {
                        if (r > 0) {
                        pG.FillRectangle(_foreColor, new RectangleF(pX + x, pY, tyokusenpTurn[step], pHeight + TextSmallHeight));
                        }
                        x += tyokusenpTurn[step];
                        // Guard modules are counted one per module like data modules, so after
                        // pass 0 nCountLine + nCountSpace = 67.
                        nCountLine++;
                    }
                    else
                    {
                        x += tyokusenpTurn[step2];
                        nCountSpace++;
                    }
                }


                HaadSumPosi = x * _bairitu;
                for (int h = 0; h < sLeft.Length; h++)
                {

                    //文字（0-9）を判別してpatternの配列の添字に変換する
                    int nowNumberPattern = int.Parse(sLeft.Substring(h, 1));

                    int patternBit = 0x40;
                    int blackCount = 0;
                    for (int i = 0; i < 7; i++)
                    {
                        if ((Pattern0[nowNumberPattern] & (patternBit >> i)) != 0)
                        {
                            blackCount++;
                        }
                        else if (blackCount != 0)
                        {
                            //黒幅を描画
                            if (r > 0)
                            {
                            pG.FillRectangle(_foreColor,
                                new RectangleF(
                                pX + x,
                                pY,
                                tyokusenpTurn[0] * blackCount,
                                    pHeight
                                ));
                            }
                            x += tyokusenpTurn[0] * blackCount + tyokusenpTurn[2];
                            // Adds one count per module in the run, not one per bar, matching the
                            // per-module way KuroBarChousei widens bars.
                            nCountLine += blackCount;
                            blackCount = 0;
                            nCountSpace++;
                            //白幅を描画

                        }
                        else
                        {
                            x += tyokusenpTurn[2];
                            nCountSpace++;
                        }
                    }
                    if (blackCount != 0)
                    {
                        //黒幅を描画
                        if (r > 0)
                        {
                        pG.FillRectangle(_foreColor,
                            new RectangleF(
                            pX + x,
                           pY,
                            tyokusenpTurn[0] * blackCount,
                                pHeight
                            ));
                        }
                        x += tyokusenpTurn[0] * blackCount;
                        nCountLine += blackCount;
                    }
                }

                // Group end for text, in relative units.
                float HaadSapIgo;
                HaadSapIgo = x * _bairitu;
                HaadSumPosi *= _bairitu;
                if (r > 0)
                {
                    // Digits are drawn only in pass 1, when x reflects real widths; pX is added
                    // because HaadSumPosi is relative.
                    if (pTw == true && pKintou == false)
                    {
                        float Across = (float)(HaadSapIgo - HaadSumPosi - cm.PointTo(pG, sizeinPoint)) / 3;
                        for (int h = 0; h < 4; h++)
                        {

                            pG.DrawString(code.Substring(h, 1),
                                pFont,
                                _foreColor ,
                                (float)(pX * _bairitu + HaadSumPosi + h * Across + cm.CmTo(pG, 0.04f)),
                                    pY + pHeight + cm.CmTo(pG, 0.01f));
                        }
                    }
                }

                //スペース
                for (int i = 0; i < 5; i++)
                {
                    int step = 0;
                    int step2 = 2;
                    if (i % 2 != 0)
                    {
                        if (r > 0) {
                        pG.FillRectangle(_foreColor, new RectangleF(pX + x, pY, tyokusenpTurn[step], pHeight + TextSmallHeight));
                        }
                        x += tyokusenpTurn[step];
                        nCountLine++;
                    }
                    else
                    {
                        x += tyokusenpTurn[step2];
                        nCountSpace++;
                    }
                }


                // Right group start after the centre guard, relative to pX.
                HaadSumPosi = x * _bairitu;
                for (int h = 0; h < sRight.Length; h++)
                {

                    //文字（0-9）を判別してpatternの配列の添字に変換する
                    int nowNumberPattern = int.Parse(sRight.Substring(h, 1));

                    int patternBit = 0x40;
                    int blackCount = 0;
                    for (int i = 0; i < 7; i++)
                    {
                        if ((Pattern1[nowNumberPattern] & (patternBit >> i)) != 0)
                        {
                            blackCount++;
                        }
                        else if (blackCount != 0)
                        {
                            //黒幅を描画
                            if (r > 0)
                            {
                            pG.FillRectangle(_foreColor,
                                new RectangleF(
                                pX + x,
                              pY,
                                tyokusenpTurn[0] * blackCount,
                                    pHeight
                                    ));
                            }
                            x += tyokusenpTurn[0] * blackCount + tyokusenpTurn[2];
                            nCountLine += blackCount;
                            blackCount = 0;
                            nCountSpace++;
                            //白幅を描画

                        }
                        else
                        {
                            x += tyokusenpTurn[2];
                            nCountSpace++;
                        }
                    }
                    if (blackCount != 0)
                    {
                        //黒幅を描画
                        if (r > 0)
                        {
                        pG.FillRectangle(_foreColor,
                            new RectangleF(
                            pX + x,
                          pY,
                            tyokusenpTurn[0] * blackCount,
                         pHeight));
                        }
                        x += tyokusenpTurn[0] * blackCount;
                        nCountLine += blackCount;
                    }
                }
                HaadSapIgo = x * _bairitu;
                HaadSumPosi *= _bairitu;
                // Right-group digits 4 to 7 use the same step formula as the left group, drawn
                // only in pass 1.
                if (r > 0)
                {
                    if (pTw == true && pKintou == false)
                    {
                        float Across = (float)(HaadSapIgo - HaadSumPosi - cm.PointTo(pG, sizeinPoint)) / 3;
                        for (int h = 4; h < 8; h++)
                        {

                            pG.DrawString(code.Substring(h, 1),
                                pFont,
                                _foreColor ,
                                (float)(pX * _bairitu + HaadSumPosi + (h - 4) * Across + cm.CmTo(pG, 0.04f)),
                                  pY +   pHeight + cm.CmTo(pG, 0.01f));
                        }
                    }
                }
                //スペース
                for (int i = 0; i < 3; i++)
                {

                    int step = 0;
                    int step2 = 2;
                    {
                        if (i % 2 == 0)
                        {
                            if (r > 0) {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + x, pY, tyokusenpTurn[step],  pHeight+TextSmallHeight));
                            }
                            x += tyokusenpTurn[step];
                            nCountLine++;
                        }
                        else
                        {
                            x += tyokusenpTurn[step2];
                            nCountSpace++;
                        }
                    }
                }
                // Closes the no-blur section opened for pass 1 before any even-layout text is
                // drawn.
                if (r > 0) Util.EndNoBlur(pG);

                if (r > 0)
                {
                    if (pTw == true && pKintou == true)
                    {

                        // Even layout spans x, the relative width drawn in pass 1, minus one
                        // character width and cm.CmTo(pG, 0.1f), in seven gaps starting from pX.
                        float across = (x - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (code.Length - 1);
                        for (int h = 0; h < code.Length; h++)
                        {

                            //微妙に調整
                            pG.DrawString(code.Substring(h, 1),
                                pFont,
                                _foreColor,
                                (float)(pX + h * across + cm.CmTo(pG, 0.05f)),
                                    pY + pHeight + cm.CmTo(pG, 0.01f));
                        }
                    }
                }
                else if (r == 0)
                {
                    //1回目の長さから線の太さを計算する
                    if (!pJustWidth) pMinLineWidth = (int)((pWidth - nCountLine*KuroBarChousei - nCountSpace*ShiroBarChousei) / x); else pMinLineWidth = (pWidth - nCountLine * KuroBarChousei - nCountSpace * ShiroBarChousei) / x;
                    // The width computed just above is (pWidth − nCountLine × KuroBarChousei −
                    // nCountSpace × ShiroBarChousei) / 67. Example: pWidth 300 with no adjustments
                    // gives 4.48, truncated to 4 unless pJustWidth is set, so the bars span 268 of
                    // 300; with pJustWidth they span 300. A pWidth under 67 truncates to 0 and is
                    // raised to 1 here.
                    if (pMinLineWidth == 0)
                    {
                        pMinLineWidth = 1;
                    }
                    //画像出力の場合は、描画先を作り直す
                    if (pImgFilePath != null)
                    {
                        // The measuring surface is replaced with a new one of the same size, so
                        // pass 1 draws on a fresh surface.
                        pG = new MauiGraphics((int)pWidth,(int)(pHeight + TextHeight));
                    }

                }

            }


            // Called after both passes, at pX and 14 points above the bottom of the bars.
            Util.DrawRedText(pG, pX , pY + pHeight - cm.PointTo(pG,14));

            // Image mode saves at pWidth by pHeight plus the text band with no prebuilt stream;
            // canvas mode only undoes any rotation.
            if (pImgFilePath != null)
            {
                //回転もここで実行する
                pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, TextHeight, (pImgFilePath), _imgFormat, out _imageStream, _backColor, null);
             }
            else if (pAngle != 0)
            {//回転した場合は、回転を元に戻す
                pG.RestoreState();
            }

        }
        /// <summary>
        /// JAN-8のバーコードをSVGファイルとして出力
        /// </summary>
        /// <param name="code">印刷する値（7桁または8桁）</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="filePath">保存先のファイルパス</param>
        public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
        {
            // GenerateSVG does all validation; for a null or empty code it returns an empty
            // string, which is then written as the file content.
            string svg = GenerateSVG(code, x, y, width, height);
            // A path that does not end in .svg or .svgz, compared without regard to case, gets
            // .svg appended.
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) &&
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
                filePath += ".svg";
            }
            // Encoding.UTF8 makes File.WriteAllText write a byte order mark before the text.
            System.IO.File.WriteAllText(filePath, svg, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// JAN-8のバーコードをSVG文字列として出力
        /// </summary>
        /// <param name="code">印刷する値（7桁または8桁）</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <returns>SVG文字列</returns>
        public string WriteSVGToString(string code, float x, float y, float width, float height)
        {
            // Returns the same text WriteSVG would save, with the same validation and exceptions.
            return GenerateSVG(code, x, y, width, height);
        }

        private string GenerateSVG(string code, float x, float y, float width, float height)
        {
            // Null or empty input returns before the licence flags and digits are checked.
            if (string.IsNullOrEmpty(code)) return string.Empty;

            if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // Non-numeric input throws before the length check.
            if (cm.IsNumeric(code) == false)
            {
                throw new errJAN8BadChar();
            }

            CheckDigit Check = new CheckDigit();
            string processedCode;
            // Same check-digit rule as the drawing workers, but the result goes into processedCode
            // and code is left unchanged.
            if (code.Length == 8)
            {
                if (code.Substring(7, 1) != Check.Modulus10W3(code.Substring(0, 7)))
                {
                    throw new errJAN8CheckDigit();
                }
                processedCode = code;
            }
            else if (code.Length == 7)
            {
                processedCode = code + Check.Modulus10W3(code.Substring(0, 7));
            }
            else
            {
                throw new errJAN8BadLen();
            }

            // Font settings
            float fontSize = 14f; // default font size
            string fontName = "Arial";
            string fontWeight = "normal";
            string fontStyle = "normal";
            string textDecoration = "none"; // SVG text-decoration values: underline, line-through, none

            // With a font, its size is scaled by 1.5 for SVG, and bold and italic map to SVG
            // attributes; textDecoration stays none in every case.
            if (pFont != null)
            {
                fontSize = pFont.Size * 1.5f;
                fontName = pFont.Name;
                fontWeight = pFont.IsBold ? "bold" : "normal";
                fontStyle = pFont.IsItalic ? "italic" : "normal";
            }

            // JAN-8 バーコードのパターンテーブル
            // 左側と右側で異なるパターンを使用
            string sLeft = processedCode.Substring(0, 4);    // 前半4桁
            string sRight = processedCode.Substring(4, 4);   // 後半4桁

            // 各数字のパターン表
            int[] Pattern0 = { 0x0D, 0x19, 0x13, 0x3D, 0x23, 0x31, 0x2F, 0x3B, 0x37, 0x0B };
            // Same tables and bit order as the bitmap workers: mask 0x40 >> i reads each digit
            // from bit 6 down to bit 0.
            int[] Pattern1 = { 0x72, 0x66, 0x6C, 0x42, 0x5C, 0x4E, 0x50, 0x44, 0x48, 0x74 };

            // バーコード描画に必要な幅を計算
            // ガード、左パターン(28モジュール)、センター、右パターン(28モジュール)、ガード = 67モジュール
            float totalBarcodeWidth = 67f;  // モジュール単位の合計幅

            // 1モジュールあたりの幅
            float moduleWidth = width / totalBarcodeWidth;

            // テキスト表示用の領域
            float textHeight = pKintou ? 0 : fontSize * 0.275f;
            // textHeight lengthens the guard bars in the grouped layout by 0.275 font sizes;
            // textAreaHeight reserves one font size plus 4 below the bars when text is drawn.
            float textAreaHeight = pTw ? fontSize + 4 : 0;  // テキスト用の余白
            float barcodeHeight = height + textAreaHeight;

            // SVG全体のサイズ
            float svgWidth = x + width;
            // The document size includes the x and y offsets. Example: y 0, height 50 and default
            // font 14 with grouped text give 50 + 18 + 3.85 = 71.85.
            float svgHeight = y + barcodeHeight + textHeight;

            System.Text.StringBuilder svg = new System.Text.StringBuilder();

            // SVGヘッダー
            svg.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // InvariantCulture keeps a period as decimal separator in every F2 number whatever the
            // thread culture; the width and height also set the viewBox.
            svg.AppendFormat(CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0:F2}\" height=\"{1:F2}\" viewBox=\"0 0 {0:F2} {1:F2}\">\n", svgWidth, svgHeight);

            // 背景
            string bgColor = Util.ColorToSvgString(_backColor);
            // The background rectangle covers the whole document, offsets included.
            svg.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0:F2}\" height=\"{1:F2}\" fill=\"{2}\"/>\n", svgWidth, svgHeight, bgColor);

            string barColor = Util.ColorToSvgString(_foreColor);

            // currentX starts at x and advances by moduleWidth = width / 67 per module. Example:
            // width 134 gives 2 per module. KuroBarChousei and ShiroBarChousei are not applied
            // here.
            float currentX = x;

            // 開始ガード (101) - 3モジュール
            float guardStartX = currentX;
            float guardStartY = y;
            float barHeight = height;
            // Guard bars are textHeight longer than data bars; with even spacing the two heights
            // match.
            float guardHeight = height + textHeight;
            // The first guard bar is drawn without advancing; adding two modules then steps past
            // the bar and the white module together.
            svg.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                guardStartX, guardStartY, moduleWidth, guardHeight, barColor);
            // 0 (space)
            currentX += moduleWidth * 2;
            // 1
            svg.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                currentX, guardStartY, moduleWidth, guardHeight, barColor);
            currentX += moduleWidth;

            // 左側パターン (4桁 × 7モジュール = 28モジュール)
            for (int h = 0; h < sLeft.Length; h++)
            {
                int nowNumberPattern = int.Parse(sLeft.Substring(h, 1));
                int patternBit = 0x40;

                // Each set bit becomes its own one-module rectangle, so a run of three black
                // modules is three adjacent rectangles rather than one.
                for (int i = 0; i < 7; i++)
                {
                    if ((Pattern0[nowNumberPattern] & (patternBit >> i)) != 0)
                    {
                        svg.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                            currentX, y, moduleWidth, barHeight, barColor);
                    }
                    currentX += moduleWidth;
                }
            }

            // センターガード (01010) - 5モジュール
            for (int i = 0; i < 5; i++)
            {
                // Centre guard: black at i = 1 and 3, drawn at guard height.
                if (i % 2 != 0)  // 奇数位置は黒バー
                {
                    svg.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                        currentX, y, moduleWidth, guardHeight, barColor);
                }
                currentX += moduleWidth;
            }

            // 右側パターン (4桁 × 7モジュール = 28モジュール)
            for (int h = 0; h < sRight.Length; h++)
            {
                int nowNumberPattern = int.Parse(sRight.Substring(h, 1));
                int patternBit = 0x40;

                // Right digits use Pattern1 with the same one-rectangle-per-module output.
                for (int i = 0; i < 7; i++)
                {
                    if ((Pattern1[nowNumberPattern] & (patternBit >> i)) != 0)
                    {
                        svg.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                            currentX, y, moduleWidth, barHeight, barColor);
                    }
                    currentX += moduleWidth;
                }
            }

            // 終了ガード (101) - 3モジュール
            // 1
            svg.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                currentX, guardStartY, moduleWidth, guardHeight, barColor);
            // End guard mirrors the start: bar, two-module step, bar, one-module step, bringing
            // currentX to x + 67 modules.
            currentX += moduleWidth * 2;
            // 1
            svg.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                currentX, guardStartY, moduleWidth, guardHeight, barColor);
            currentX += moduleWidth;

            // テキストを描画
            if (pTw)
            {
                // SVG text y is the baseline, so adding fontSize puts it one font size below the
                // bars, plus 0.3 font sizes more in the even layout.
                float textY = y + height + (pKintou ? fontSize * 0.3f : 0) + fontSize;

                if (pKintou)
                {
                    // 等幅配置
                    float textWidth = width - fontSize;
                    // Even layout: the span of width − fontSize is split into seven gaps, so the
                    // first digit sits at x and the last at x + width − fontSize; Math.Max keeps
                    // the divisor at least 1.
                    float charSpacing = textWidth / Math.Max(1, processedCode.Length - 1);

                    for (int h = 0; h < processedCode.Length; h++)
                    {
                        float charX = x + h * charSpacing;
                        svg.AppendFormat(CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            charX, textY, fontName, fontSize, fontWeight, fontStyle, textDecoration, barColor, System.Security.SecurityElement.Escape(processedCode.Substring(h, 1)));
                    }
                }
                else
                {
                    // バーの下に配置
                    float barStartX = x + moduleWidth * 3;
                    // Grouped layout: each group spans 28 modules in four 7-module cells, and
                    // every digit is shifted 0.3 of a cell into its cell. Example: moduleWidth 2
                    // puts the first left digit at x + 6 + 4.2.
                    float bar28Width = moduleWidth * 28;
                    float charSpacing = bar28Width / 4;

                    // 左側4桁
                    float leftOffset = charSpacing * 0.3f;
                    for (int h = 0; h < 4; h++)
                    {
                        float charX = barStartX + h * charSpacing + leftOffset;
                        // SecurityElement.Escape makes the character safe inside XML text; digits
                        // pass through unchanged.
                        svg.AppendFormat(CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            charX, textY, fontName, fontSize, fontWeight, fontStyle, textDecoration, barColor, System.Security.SecurityElement.Escape(sLeft.Substring(h, 1)));
                    }

                    // 右側4桁
                    float barRightStart = x + moduleWidth * 36;
                    // The right group starts after 3 guard, 28 left and 5 centre modules, that is
                    // 36 modules from x.
                    float rightOffset = charSpacing * 0.3f;
                    for (int h = 0; h < 4; h++)
                    {
                        float charX = barRightStart + h * charSpacing + rightOffset;
                        svg.AppendFormat(CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            charX, textY, fontName, fontSize, fontWeight, fontStyle, textDecoration, barColor, System.Security.SecurityElement.Escape(sRight.Substring(h, 1)));
                    }
                }
            }

            // 試用版表示
            svg.Append(Util.GetTrialTextSvgElement(x, y + 14));

            // Closes the root element after the bars, the text and the element from
            // GetTrialTextSvgElement, placed at x and y + 14.
            svg.AppendLine("</svg>");
            return svg.ToString();
        }
#endregion
    }
}
