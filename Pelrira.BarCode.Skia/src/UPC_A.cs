using SkiaSharp;
using System;
using System.IO;
using System.Text;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    ///     Class UPC_A
    /// </summary>
    public class UPC_A : IBarCodeSkia
    {
        /// <summary>描画高さ</summary>
        private float pHeight;

        /// <summary>描画幅</summary>
        private float pWidth;

        // 出力先イメージのファイルパス(空はコンテキストへの描画)
        private string? pFilePath;

        /// <summary>テキスト書き込み可拡縮起点</summary>
        private const float TEXTMARGIN_X = 0.5f;

        private MemoryStream? _imageStream;

        #region "IBarCode継承"


        /// <summary>Graphicsオブジェクト</summary>
        private MauiGraphics pG = null;

        /// <summary>見出し文字のフォント</summary>
        private PelriraFont pFont = null;

        /// <summary>見出し文字のフォントサイズ</summary>
        private float sizeinPoint = 12f * PelriraFont.FontScale;

        /// <summary>細いバーの幅</summary>
        private float pMinLineWidth = 2f;

        /// <summary>描画する文字列</summary>
        private string pCode = "";

        /// <summary>描画するｘ座標</summary>
        private float pX = 0f;

        /// <summary>描画するｙ座標</summary>
        private float pY = 0f;

        /// <summary>見出し文字の出力</summary>
        private bool pTw = true;

        /// <summary>見出し文字の均等出力</summary>
        private bool pKintou = false;

        /// <summary>回転角度</summary>
        private float pAngle = 0f;

        /// <summary>DrawDirectの強制拡大率(内部利用)</summary>
        private float _scale = 1f;

        private Common cm = new Common();   // バーコードのmm/インチ単位を取り扱う


        /// <summary>
        ///     黒いバーの太さ補正値(ミリ)
        /// </summary>
        private float pKuroBarChousei = 0f;

        /// <summary>
        ///     白いバーの太さ補正値(ミリ)
        /// </summary>
        private float pShiroBarChousei = 0f;

        private string? _imgFilePath = null;
        private string? pImgFilePath = null;
        private bool _imageWidthIncludeLeftChar = true; // ImageSizeプロパティの制御用
        private SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;  // ImageFormatプロパティの制御用
        private SKColor _backColor = SKColors.Transparent; // 背景色の制御用
        private SKColor _foreColor = SKColors.Black; // 描画色の制御用
        #endregion

        /// <summary>DrawDrirectで、widthを厳密に合わせる</summary>
        private bool pJustWidth = false;

        /// <summary>
        ///     Canvasに描画するためのコンストラクタ
        /// </summary>
        /// <remarks></remarks>
        public UPC_A(SKCanvas canvas)
        {
            // Screen drawing uses 96 dpi, so centimetre and point offsets convert to screen
            // pixels.
            pG = new MauiGraphics(canvas);
            cm = new Common();
            cm.dpi = 96; //スクリーン座標
            _imgFilePath = null;

        }

        /// <summary>
        ///     イメージに出力するためのコンストラクタ
        /// </summary>
        public UPC_A(string imgFilePath, SKEncodedImageFormat imgFormat)
        {
            cm = new Common();
            // Image output defaults to 600 dpi. ImgDpi can change this value.
            cm.dpi = 600;
            _imgFilePath = imgFilePath;
            _imgFormat = imgFormat;
        }

        /// <summary>
        /// The empty path is non-null, so this instance always runs in bitmap mode.
        /// </summary>
        public UPC_A()
            : this(string.Empty, SKEncodedImageFormat.Png)
        {
        }

        public UPC_A(SKEncodedImageFormat imgFormat)
            : this(string.Empty, imgFormat)
        {
        }

        public SKColor BackColor
        {
            get => _backColor;
            set => _backColor = value;
        }
        public SKColor ForeColor
        {
            get => _foreColor;
            set => _foreColor = value;
        }

        /// <summary>描画データに見出し文字の書き込み要否</summary>
        public bool TextWrite
        {
            get => pTw;
            set => pTw = value;
        }

        /// <summary>描画データに見出し文字の均等書き込み要否</summary>
        public bool TextKintou
        {
            get => pKintou;
            set => pKintou = value;
        }

        /// <summary>見出し文字のフォント</summary>
        public PelriraFont TextFont
        {
            set
            {
                pFont = value;
                sizeinPoint = pFont.Size * PelriraFont.FontScale;
            }

            get => pFont;
        }

        /// <summary>中心を軸にした文字列の回転角度を度で取得／設定する</summary>
        public float RotateAngle
        {
            get => pAngle;
            set => pAngle = value;
        }

        /// <summary>
        /// DrawDirectの引数を利用して、幅方向の長さに一致するように描画して良いか指定
        /// </summary>
        public bool JustWidthInDrawDirect
        {
            get => pJustWidth;
            set => pJustWidth = value;
        }

        /// <summary>ユーザーが指定した拡大率を取り扱う(内部利用)</summary>
        internal float DrawScale
        {
            get => _scale;
            set => _scale = value;
        }


        /// <summary>
        ///     単位cm指定の黒バーの太さを補正する
        /// </summary>
        public float KuroBarChousei
        {
            get => pKuroBarChousei;
            set => pKuroBarChousei = value;
        }

        /// <summary>単位dotの黒バーの太さを補正する</summary>
        public float BlackBarAdjusterByDot
        {
            get => pKuroBarChousei;
            set => pKuroBarChousei = value;
        }

        /// <summary>単位cm指定の白バーの太さを補正する	</summary>
        public float ShiroBarChousei
        {
            get => pShiroBarChousei;
            set => pShiroBarChousei = value;
        }

        /// <summary>単位dotの白バーの太さを補正する	</summary>
        public float WhiteBarAdjusterByDot
        {
            get => pShiroBarChousei;
            set => pShiroBarChousei = value;
        }

        /// <summary>
        /// バーコード画像のストリーム
        /// </summary>
        public MemoryStream? ImageStream
        {
            get => _imageStream;
            set => _imageStream = value;
        }

        /// <summary>
        /// バーコード画像のBase64文字列
        /// </summary>
        public string ImageBase64
        {
            get
            {
                // Returns empty until an image has been saved. The position is rewound first, but
                // ToArray copies the whole buffer regardless of position.
                if (_imageStream == null)
                {
                    return string.Empty;
                }

                _imageStream.Position = 0;
                var arr = _imageStream.ToArray();
                return Convert.ToBase64String(arr);
            }
        }

        /// <summary>イメージ出力時の解像度(dpi)</summary>
        public float ImgDpi
        {
            get => cm.dpi;
            set => cm.dpi = value;
        }

        /// <summary>
        /// イメージ取得時にイメージの幅に左のあき領域を含むか指定する
        /// </summary>
        public bool ImageWidthIncludeLeftChar
        {
            get => _imageWidthIncludeLeftChar;
            set => _imageWidthIncludeLeftChar = value;
        }


        #region "IBarCode継承 Method"

        /// <summary>
        /// 渡されたキーと幅・高さ指定でUPC-Aバーコードを作ります
        /// </summary>
        /// <param name="code"></param>
        /// <param name="width">バーコード全体の幅(モジュール幅ではありません)</param>
        /// <param name="height">バーコード全体の高さ(モジュール高さではありません)</param>
        /// <param name="imgFilePath"></param>
        public void Draw(string code, float x, float y, float width, float height)
        {
            Draw(code, x, y, width, height, null);
        }

        public void Draw(string code, float x, float y, float width, float height, string? imgFilePath)
        {
            // Draw always sets JustWidth, so the module width stays fractional and the bars fill
            // the requested width. This setting persists for later DrawDirect calls.
            pJustWidth = true;
            DrawDirect(code, x, y, width, height, imgFilePath);
        }

        /// <summary>
        /// Draws the full symbol at a fixed scale onto a separate canvas, then stretches it into
        /// the target rectangle. This is the only path that reads pWidth for its scale. The public
        /// entry points shown route through DrawDirect and DrawDelicate, not here.
        /// </summary>
        private void pDraw()
        {
            // 試用期間/ライセンスチェック
            if (cm.flgDateOut)
                throw (new System.Exception("試用期間が終了しています。"));
            if (cm.flgStopLicense)
                throw (new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));

            // 出力先イメージ用設定
            float topMarginPix = 0;
            string String_Renamed = pCode;
            float txtHeight = 0;

            if (pImgFilePath != null)
            {
                if (TextWrite)
                {
                    txtHeight = 12;
                    if (pFont != null)
                        txtHeight = pFont.Size;
                }

                // In bitmap mode, room is added on both sides only for split text, so the leading
                // and trailing digits fit outside the bars.
                if (pTw && !pKintou)
                {
                    // テキストを描画する場合には左右に少し広げておく
                    topMarginPix = cm.CmTo(pG, TEXTMARGIN_X);
                }

                pG = new MauiGraphics((int)pWidth + (int)topMarginPix * 2, (int)(pHeight + txtHeight));
            }

            if (!cm.IsNumeric(String_Renamed))
            {
                throw new errUPC_ABadChar();
            }

            var objCheckDigit = new CheckDigit();
            // A 12-digit code must carry a valid check digit, an 11-digit code gets one appended,
            // and any other length throws. After this block the string is always 12 digits.
            if (String_Renamed.Length == 12)
            {
                if (String_Renamed.Substring(11, 1) != objCheckDigit.Modulus10W3(String_Renamed.Substring(0, 11)))
                {
                    throw new errUPC_ACheckDigit();
                }
            }
            else if (String_Renamed.Length == 11)
            {
                String_Renamed += objCheckDigit.Modulus10W3(String_Renamed.Substring(0, 11));
            }
            else
            {
                throw new errUPC_ABadLen();
            }

            // Rotation is applied to the live canvas only. Bitmap output is rotated when it is
            // saved, in SaveRotateImage.
            if (pAngle != 0f && pImgFilePath == null)
            {
                // 回転モード
                pG.Rotate(pX, pY + pHeight, pAngle);
            }

            var i = pHeight;
            var str1 = String_Renamed.Substring(0, 6);
            var str2 = String_Renamed.Substring(6, 6);

            // Left-side digit patterns: 7 bits per digit, bit 0x40 first, 1 = dark module. Each
            // pattern is indexed by the digit value 0-9.
            var bitPatternB = new[]
            {
                13, // D
                25, // P
                19, // J
                61, // !
                35, // #
                49, // 1
                47, // /
                59, // ;
                55, // 7
                11 // @
            };
            // Right-side patterns are indexed the same way as the left ones.
            var bitPatternC = new[]
            {
                114, // r
                102, // f
                108, // l
                66,     // B
                92, // \
                78, // N
                80, // P
                68, // D
                72, // H
                116 // t
            };

            // モジュール単位のラインの太さ
            float moduleWidth = 4f;
            float wideWidth = 10f;
            var line_wid = new[] { moduleWidth, wideWidth };

            // バーコード全体の幅を求める
            float Base = 0f;
            int i2;
            int i5;
            int i6;
            for (i2 = 0; i2 < 3; i2++)
            {
                Base += line_wid[0];
            }

            for (i5 = 0; i5 < str1.Length; i5++)
            {
                for (i6 = 0; i6 < 7; i6++)
                {
                    Base += line_wid[0];
                }
            }

            for (i2 = 0; i2 < 5; i2++)
            {
                Base += line_wid[0];
            }

            for (i5 = 0; i5 < str2.Length; i5++)
            {
                for (i6 = 0; i6 < 7; i6++)
                {
                    Base += line_wid[0];
                }
            }

            for (i2 = 0; i2 < 3; i2++)
            {
                Base += line_wid[0];
            }

            // Without even spacing, the guard bars extend below the data bars by this extra
            // height, leaving room for digits between them.
            float ratio;
            if (!pKintou)
            {
                ratio = cm.CmTo(pG, 0.2f);
            }
            else
            {
                ratio = 0;
            }

            // バーコードを一旦別のキャンバスに描画する
            var barG = new MauiGraphics((int)Base, (int)(i + ratio));
            var aCanvasSyl = new float[5];
            Base = 0f;
            // Sized for 12 digits plus one spare slot. In split mode at most 12 positions are
            // stored.
            var textPosi = new float[String_Renamed.Length + 1];
            var textCount = 0;
            if (pTw && !pKintou)
            {
                textPosi[textCount++] = Base - cm.CmTo(barG, 0.5f);
            }

            // 左側バー
            for (i2 = 0; i2 < 3; i2++)
            {
                var idx1 = 0;
                if (i2 % 2 == 0)
                {
                    barG.FillRectangle(_foreColor, new RectangleF(Base, 0f, line_wid[0], i + ratio));
                }

                Base += line_wid[idx1];
            }

            aCanvasSyl[0] = Base;

            // 左グループビット
            for (i5 = 0; i5 < str1.Length; i5++)
            {
                if (pTw && !pKintou)
                {
                    if (i5 > 0)
                    {
                        textPosi[textCount++] = Base;
                    }
                }

                var idx1 = int.Parse(str1.Substring(i5, 1));
                var val1 = 0x40;
                var curbit = 0;
                for (i6 = 0; i6 < 7; i6++)
                {
                    // The shift binds before &, so this tests bit (6 - i6) of the pattern, reading
                    // the 7 modules left to right.
                    if ((bitPatternB[idx1] & val1 >> i6) != 0)
                    {
                        curbit += 1;
                    }
                    else if (curbit != 0)
                    {
                        barG.FillRectangle(_foreColor, new RectangleF(Base, 0f, line_wid[0] * curbit, i));
                        // Closing a dark run also steps over the light module that ended it, so
                        // modules advance one at a time in total.
                        Base = Base + line_wid[0] * curbit + line_wid[0];
                        curbit = 0;
                    }
                    else
                    {
                        Base = Base + line_wid[0];
                    }
                }

                // A pattern ending in a dark bit leaves an open run. It must be flushed here or
                // the digit's last bar would be lost.
                if (curbit != 0)
                {
                    barG.FillRectangle(_foreColor, new RectangleF(Base, 0f, line_wid[0] * curbit, i));
                    Base = Base + line_wid[0] * curbit;
                }
            }

            aCanvasSyl[1] = Base;

            // 中央バー
            for (i2 = 0; i2 < 5; i2++)
            {
                var idx1 = 0;
                if (i2 % 2 != 0)
                {
                    barG.FillRectangle(_foreColor, new RectangleF(Base, 0f, line_wid[0], i + ratio));
                }

                Base += line_wid[idx1];
            }

            aCanvasSyl[2] = Base;

            // 右グループビット
            for (i5 = 0; i5 < str2.Length; i5++)
            {
                if (pTw && !pKintou)
                {
                    // The last right-side digit goes outside the guard, as the trailing digit, so
                    // only 5 of the 6 are placed here.
                    if (i5 < str2.Length - 1)
                    {
                        // テキストを描画できるのは 一番最後の文字の一つ前まで
                        textPosi[textCount++] = Base + line_wid[0] * 5f;
                    }
                }

                var idx1 = int.Parse(str2.Substring(i5, 1));
                var val1 = 0x40;
                var curbit = 0;
                for (i6 = 0; i6 < 7; i6++)
                {
                    if ((bitPatternC[idx1] & val1 >> i6) != 0)
                    {
                        curbit += 1;
                    }
                    else if (curbit != 0)
                    {
                        barG.FillRectangle(_foreColor, new RectangleF(Base, 0f, line_wid[0] * curbit, i));
                        Base = Base + line_wid[0] * curbit + line_wid[0];
                        curbit = 0;
                    }
                    else
                    {
                        Base = Base + line_wid[0];
                    }
                }

                if (curbit != 0)
                {
                    barG.FillRectangle(_foreColor, new RectangleF(Base, 0f, line_wid[0] * curbit, i));
                    Base = Base + line_wid[0] * curbit;
                }
            }

            aCanvasSyl[3] = Base;

            // 右側バー
            for (i2 = 0; i2 < 3; i2++)
            {
                var idx1 = 0;
                if (i2 % 2 == 0)
                {
                    barG.FillRectangle(_foreColor, new RectangleF(Base, 0f, line_wid[0], i + ratio));
                }

                Base += line_wid[idx1];
            }

            // 最後の見出し文字
            if (pTw && !pKintou)
            {
                textPosi[textCount++] = Base + cm.CmTo(pG, 0.0625f);
            }

            aCanvasSyl[4] = Base;

            // バーコードを指定の位置・大きさで貼り付ける
            var imgStream = pG.DrawImage(barG, pX + topMarginPix, pY, pWidth - topMarginPix, pHeight, _imgFilePath, topMarginPix);
            i = Convert.ToInt32(pHeight);

            if (pTw)
            {
                if (!pKintou)
                {
                    // Each digit group is narrowed by 4 units (one module) at each end before its
                    // text spacing is worked out.
                    aCanvasSyl[0] += 4f;
                    aCanvasSyl[3] -= 4f;
                    // 前
                    pG.DrawString(String_Renamed.Substring(0, 1), pFont, _foreColor,
                        pX - cm.CmTo(pG, 0.5f) + topMarginPix,
                        pY + (i - cm.CmTo(pG, 0.16f)) * pHeight / i);

                    // 左グループ
                    var tmpSizeP = ((aCanvasSyl[1] - aCanvasSyl[0]) * ((pWidth - topMarginPix) / Base) - cm.PointTo(pG, sizeinPoint)) / 3.9f;
                    for (i5 = 0; i5 < 5; i5++)
                    {
                        pG.DrawString(String_Renamed.Substring(i5 + 1, 1), pFont, _foreColor,
                            pX + topMarginPix * 1.2f + aCanvasSyl[0] * (pWidth / Base) + i5 * tmpSizeP,
                            pY + (i - cm.CmTo(pG, 0.16f)) * pHeight / i);
                    }

                    // 右グループ
                    tmpSizeP = ((aCanvasSyl[3] - aCanvasSyl[2]) * ((pWidth - topMarginPix) / Base) - cm.PointTo(pG, sizeinPoint)) / 3.9f;
                    for (i5 = 0; i5 < 5; i5++)
                    {
                        pG.DrawString(String_Renamed.Substring(i5 + 6, 1), pFont, _foreColor,
                            pX + topMarginPix * 1.2f + aCanvasSyl[2] * (pWidth / Base) + i5 * tmpSizeP,
                            pY + (i - cm.CmTo(pG, 0.16f)) * pHeight / i);
                    }

                    // 後
                    pG.DrawString(String_Renamed.Substring(11, 1), pFont, _foreColor,
                        pX + topMarginPix + aCanvasSyl[4] * (pWidth / Base) + cm.CmTo(pG, 0.16666667f),
                        pY + (i - cm.CmTo(pG, 0.16f)) * pHeight / i);
                }
                else
                {
                    // 均等配分
                    var Dist = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (String_Renamed.Length - 1);
                    for (i5 = 0; i5 < String_Renamed.Length; i5++)
                    {
                        pG.DrawString(String_Renamed.Substring(i5, 1), pFont, _foreColor,
                            pX + i5 * Dist + cm.CmTo(pG, 0.05f),
                            pY + (i + cm.CmTo(pG, 0.01f)) * pHeight / i);
                    }
                }
            }

            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14f));

            if (pImgFilePath != null)
            {
                // Saves the bitmap, rotated if needed, and fills _imageStream through the out
                // parameter. ImageBase64 reads from that stream.
                pG.SaveRotateImage(pAngle, pG.Context, pWidth + topMarginPix * 2f, pHeight, txtHeight, pImgFilePath,
                    _imgFormat, out _imageStream, _backColor, imgStream);
            }
            else if (pAngle != 0f)
            {
                // 回転モード
                pG.RestoreState();
            }
        }

        /// <summary>
        ///     渡されたキーと幅・高さ指定でUPC-Aバーコードを作ります。
        ///     細線の線幅が厳密になるように描画していきますが、描画速度が遅くなります。
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="width">バーコード全体の幅(モジュール幅ではありません)</param>
        /// <param name="height">バーコード全体の高さ(モジュール高さではありません)</param>
        /// <param name="imgFilePath"></param>
        public void DrawDelicate(string code, float x, float y, float minLineWidth,
                                                      float height)
        {
            DrawDelicate(code, x, y, minLineWidth, height, null);
        }

        /// <summary>
        /// Draws each module at the exact given thin-bar width, so the total width follows from the
        /// module width and is not chosen by the caller.
        /// </summary>
        public void DrawDelicate(string code, float x, float y, float minLineWidth,
            float height, string? imgFilePath)
        {
            Common? tmpCm = null;

            // 指定値を取り扱う
            pX = x;
            pY = y;
            pCode = code;
            pMinLineWidth = minLineWidth;
            pHeight = height;


            // ビットマップ出力モードの場合準備
            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }

            if (pImgFilePath != null)
            {
                // cmオブジェクトを退避
                tmpCm = cm.Clone();

                // ビットマップ出力モードの場合 描画位置は固定
                if (cm.dpi == 0)
                {
                    cm.dpi = 600;
                }

                pX = 0;
                pY = 0;
            }

            MauiGraphics savedG = pG;
            pDrawDelicate();

            // 戻す
            if (pImgFilePath != null)
            {
                cm = tmpCm;
                pG = savedG;
            }
        }


        private void pDrawDelicate()
        {
            // 試用期間/ライセンスチェック
            if (cm.flgDateOut)
                throw (new System.Exception("試用期間が終了しています。"));
            if (cm.flgStopLicense)
                throw (new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));

            // 出力先イメージ用設定
            float topMarginPix = 0;
            string String_Renamed = pCode;
            float txtHeight = 0;

            if (pImgFilePath != null)
            {
                if (TextWrite)
                {
                    txtHeight = 12;
                    if (pFont != null)
                        txtHeight = pFont.Size;
                }

                if (!pKintou)
                {
                    // テキストを描画する場合には左右に少し広げておく
                    topMarginPix = cm.CmTo(pG, TEXTMARGIN_X);
                }

                // The final width is not known in advance, so drawing goes onto a canvas at least
                // 1024 wide, widened to the 95 modules and margins. The saved image is cropped to
                // the final Base width.
                pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling(topMarginPix * 2 + 95 * (pMinLineWidth + Math.Max(0, Math.Max(KuroBarChousei, ShiroBarChousei))))), 1024); //一旦大きなキャンバスを確保
            }

            if (!cm.IsNumeric(String_Renamed))
            {
                throw new errUPC_ABadChar();
            }

            var objCheckDigit = new CheckDigit();
            if (String_Renamed.Length == 12)
            {
                if (String_Renamed.Substring(11, 1) != objCheckDigit.Modulus10W3(String_Renamed.Substring(0, 11)))
                {
                    throw new errUPC_ACheckDigit();
                }
                
            }
            else if (String_Renamed.Length == 11)
            {
                String_Renamed += objCheckDigit.Modulus10W3(String_Renamed.Substring(0, 11));
            }
            else
            {
                throw new errUPC_ABadLen();
            }

            if (pAngle != 0f && pImgFilePath == null)
            {
                // 回転モード
                pG.Rotate(pX, pY + pHeight, pAngle);
            }

            var str1 = String_Renamed.Substring(0, 6);
            var str2 = String_Renamed.Substring(6, 6);
            var line_wid = new[]
            {
                pMinLineWidth + KuroBarChousei, pMinLineWidth*2.5f + KuroBarChousei, pMinLineWidth + ShiroBarChousei,
                pMinLineWidth*2.5f + ShiroBarChousei
            };
            // An odd module width uses a 3x wide width instead of 2.5x, matching DrawDirect's
            // rule. The wide entries are not read by the bar loops.
            if (!(pMinLineWidth % 2f == 0f))
            {
                line_wid[1] = pMinLineWidth*3 + KuroBarChousei;
                line_wid[3] = pMinLineWidth*3 + ShiroBarChousei;
            }

            // Base starts at pX and moves right with every module drawn. After the right guard it
            // holds the right edge.
            var Base = pX;

            // Dim bitPatternB As Single() = { _
            var bitPatternB = new[]
            {
                13, // D
                25, // P
                19, // J
                61, // !
                35, // #
                49, // 1
                47, // /
                59, // ;
                55, // 7
                11 // @
            };
            // Dim bitPatternC As Single() = { _
            var bitPatternC = new[]
            {
                114, // r
                102, // f
                108, // l
                66,     // B
                92, // \
                78, // N
                80, // P
                68, // D
                72, // H
                116 // t
            };

            // The scale factor is fixed at 1, so the (1 - a) offset terms below always add zero.
            const float a = 1f; //拡大率

            float ratio;
            if (!pKintou)
            {
                ratio = cm.CmTo(pG, 0.22f);
            }
            else
            {
                ratio = 0;
            }

            // 左端 見出し
            if (pTw && !pKintou)
            {
                pG.DrawString(String_Renamed.Substring(0, 1), pFont, _foreColor,
                    Base*a - cm.CmTo(pG, 0.5f) + topMarginPix,
                    pY + pHeight + cm.CmTo(pG, 0.01f));
            }


            // 左側バー
            int i2;
            for (i2 = 0; i2 <= 2; i2++)
            {
                var idx1 = 0;
                var idx2 = 2;
                if (i2%2 == 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(Base + topMarginPix, pY, line_wid[idx1], pHeight + ratio));
                }

                if (i2%2 == 0)
                {
                    Base += line_wid[idx1];
                }
                else
                {
                    Base += line_wid[idx2];
                }
            }

            // 左グループビット
            int i5;
            for (i5 = 0; i5 < str1.Length; i5++)
            {
                if (pTw && !pKintou)
                {
                    if (i5 > 0)
                    {
                        pG.DrawString(str1.Substring(i5, 1), pFont, _foreColor,
                            Base*a + topMarginPix - (1 - a)*6,
                            pY + pHeight + cm.CmTo(pG, 0.01f)); //左グループの文字
                    }
                }

                var idx = int.Parse(str1.Substring(i5, 1));
                var val = 0x40;
                var curbit = 0;
                int i6;
                for (i6 = 0; i6 <= 6; i6++)
                {
                    if ((bitPatternB[idx] & val >> i6) != 0)
                    {
                        curbit += 1;
                    }
                    else if (curbit != 0)
                    {
                        pG.FillRectangle(_foreColor, new RectangleF(Base + topMarginPix, pY, line_wid[0]*curbit, pHeight));
                        Base += line_wid[0]*curbit + line_wid[2];
                        curbit = 0;
                    }
                    else
                    {
                        Base += line_wid[2];
                    }
                }

                if (curbit != 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(Base + topMarginPix, pY, line_wid[0]*curbit, pHeight));
                    Base += line_wid[0]*curbit;
                }
            }

            // 中央バー
            int i7;
            for (i7 = 0; i7 <= 4; i7++)
            {
                var idx1 = 0;
                var idx2 = 2;
                if (i7%2 != 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(Base + topMarginPix, pY, line_wid[idx1], pHeight + ratio));
                }

                if (i7%2 != 0)
                {
                    Base += line_wid[idx1];
                }
                else
                {
                    Base += line_wid[idx2];
                }
            }

            // 右グループビット
            for (i5 = 0; i5 < str2.Length; i5++)
            {
                if (pTw && !pKintou)
                {
                    if (i5 < str2.Length - 1)
                    {
                        //一番最後には表記しない
                        pG.DrawString(str2.Substring(i5, 1), pFont, _foreColor,
                            Base*a + topMarginPix + line_wid[0]*5 - (1 - a)*14,
                            pY + pHeight + cm.CmTo(pG, 0.01f)); //右グループの文字
                    }
                }

                var idx = int.Parse(str2.Substring(i5, 1));
                var val = 0x40;
                var curbit = 0;
                int i6;
                for (i6 = 0; i6 <= 6; i6++)
                {
                    if ((bitPatternC[idx] & val >> i6) != 0)
                    {
                        curbit += 1;
                    }
                    else if (curbit != 0)
                    {
                        pG.FillRectangle(_foreColor, new RectangleF(Base + topMarginPix, pY, line_wid[0]*curbit, pHeight));
                        Base += line_wid[0]*curbit + line_wid[2];
                        curbit = 0;
                    }
                    else
                    {
                        Base += line_wid[2];
                    }
                }

                if (curbit != 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(Base + topMarginPix, pY, line_wid[0]*curbit, pHeight));
                    Base += line_wid[0]*curbit;
                }
            }

            // 右側バー
            for (i2 = 0; i2 <= 2; i2++)
            {
                var idx1 = 0;
                var idx2 = 2;
                if (i2%2 == 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(Base + topMarginPix, pY, line_wid[idx1], pHeight + ratio));
                }

                if (i2%2 == 0)
                {
                    Base += line_wid[idx1];
                }
                else
                {
                    Base += line_wid[idx2];
                }
            }

            // ' 右側　見出し
            if (pTw && !pKintou)
            {
                pG.DrawString(String_Renamed.Substring(11, 1), pFont, _foreColor,
                    Base*a + topMarginPix + cm.CmTo(pG, 0.16666667f),
                    pY + pHeight + cm.CmTo(pG, 0.01f));
            }

            if (pTw && pKintou)
            {
                // The even-spacing width is measured from the drawn bars, Base - pX, and not from
                // a requested width.
                var Dist = (Base - pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f))/(String_Renamed.Length - 1);
                for (i2 = 0; i2 < String_Renamed.Length; i2++)
                {
                    pG.DrawString(String_Renamed.Substring(i2, 1), pFont, _foreColor,
                        pX + i2*Dist + cm.CmTo(pG, 0.05f), pY + pHeight + cm.CmTo(pG, 0.01f));
                }
            }

            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

            if (pImgFilePath != null) //グローバルにあるなら
            {
                pG.SaveRotateImage(pAngle, pG.Context,
                    (int) (Base + topMarginPix * 2),
                    pHeight, txtHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
            }
            else if (pAngle != 0f)
            {
                // 回転モード
                pG.RestoreState();
            }
        }

        /// <summary>
        ///     渡されたキーと幅・高さ指定、
        ///     細いバーの線幅(厳密ではなく近似値)でバーコードを作ります
        ///     ただし、親Printイベント中で呼び出し必須
        ///     あり得ないほどの大きさで出力して、画像にして出力することもできます
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="width">バーコード全体の幅(モジュール幅ではありません)近似値のため、その幅にならないこともあります。</param>
        /// <param name="height">バーコード全体の高さ(モジュール高さではありません)	</param>
        /// <param name="imgFilePath"></param>
        public void DrawDirect(string code, float x, float y, float width, float height)
        {
            DrawDirect(code, x, y, width, height, null);
        }

        public void DrawDirect(string code,  float x, float y, float width,
                float height, string? imgFilePath)
        {
            Common? tmpCm = null;
            // 指定値を取り扱う
            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }

            // In bitmap mode, Common is cloned and then restored afterwards, so a dpi default set
            // here does not persist. Drawing starts at the origin of the new image.
            if (pImgFilePath != null)
            {
                tmpCm = cm.Clone();

                // ビットマップ出力モードの場合 描画位置は固定
                if (cm.dpi == 0)
                {
                    cm.dpi = 600;
                }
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
            pMinLineWidth = 1; //この時点では初期化として1にしておく

            // An empty code draws nothing and throws nothing. Any other invalid code throws from
            // the drawing method.
            if (pCode == "")
                return;

            MauiGraphics savedG = pG;
            pDrawDirect();

            // 戻す
            if (pImgFilePath != null)
            {
                // The restore is skipped if drawing throws, so a failed bitmap call keeps any
                // changed dpi.
                cm = tmpCm;
                pG = savedG;
            }
        }

        /// <summary>
        /// ラインの描画
        /// </summary>
        private void pDrawDirect()
        {
            // 試用期間/ライセンスチェック
            if (cm.flgDateOut)
                throw (new System.Exception("試用期間が終了しています。"));
            if (cm.flgStopLicense)
                throw (new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));

            // 出力先イメージ用設定
            float topMarginPix = 0;
            string String_Renamed = pCode;
            float txtHeight = 0;

            if (pImgFilePath != null)
            {
                if (TextWrite)
                {
                    txtHeight = 12;
                    if (pFont != null)
                        txtHeight = pFont.Size;
                }

                if (!pKintou)
                {
                    // テキストを描画する場合には左右に少し広げておく
                    topMarginPix = cm.CmTo(pG, TEXTMARGIN_X);
                }

                pG = new MauiGraphics((int)pWidth + (int)topMarginPix * 2, (int)(pHeight + txtHeight));
            }

            if (!cm.IsNumeric(String_Renamed))
            {
                throw new errUPC_ABadChar();
            }

            var objCheckDigit = new CheckDigit();
            if (String_Renamed.Length == 12)
            {
                if (String_Renamed.Substring(11, 1) != objCheckDigit.Modulus10W3(String_Renamed.Substring(0, 11)))
                {
                    throw new errUPC_ACheckDigit();
                }

            }
            else if (String_Renamed.Length == 11)
            {
                String_Renamed += objCheckDigit.Modulus10W3(String_Renamed.Substring(0, 11));
            }
            else
            {
                throw new errUPC_ABadLen();
            }

            if (pAngle != 0f && pImgFilePath == null)
            {
                // 回転モード
                pG.Rotate(pX, pY + pHeight, pAngle);
            }

            // 黒いバーの太さ補正
            float wid_Kuro;
            float wid_kuro2_5;
            float wid_Shiro;
            float wid_shiro2_5;
            //ラインの細さ調整
            wid_Kuro = pMinLineWidth + KuroBarChousei;
            wid_kuro2_5 = pMinLineWidth*2.5f + KuroBarChousei;
            // 白いバーの太さ補正
            wid_Shiro = pMinLineWidth + ShiroBarChousei;
            wid_shiro2_5 = pMinLineWidth*2.5f + ShiroBarChousei;
            //線幅のテキストモード・奇数偶数関係なしに太さを合わせる
            if (!pJustWidth)
            {
                // Without JustWidth, an odd module width turns the 2.5x width into 3x so the wide
                // width stays a whole pixel. Neither wide entry is read by the bar loops below,
                // which use only entries 0 and 2.
                if (!(pMinLineWidth % 2f == 0f))
                {
                    wid_kuro2_5 = pMinLineWidth*3 + KuroBarChousei;
                    wid_shiro2_5 = pMinLineWidth*3 + ShiroBarChousei;
                }

            }


            var width_Line = new[] {wid_Kuro, wid_kuro2_5, wid_Shiro, wid_shiro2_5};

            //線の描画位置の変数
            var str1 = String_Renamed.Substring(0, 6);
            var str2 = String_Renamed.Substring(6, 6);

            var bitPatternB = new[]
            {
                13, // D
                25, // P
                19, // J
                61, // !
                35, // #
                49, // 1
                47, // /
                59, // ;
                55, // 7
                11 // @
            };
            // Dim bitPatternC As Single() = { _
            var bitPatternC = new[]
            {
                114, // r
                102, // f
                108, // l
                66,     // B
                92, // \
                78, // N
                80, // P
                68, // D
                72, // H
                116 // t
            };

            float ratio;
            if (!pKintou)
            {
                ratio = cm.CmTo(pG, 0.22f);
            }
            else
            {
                ratio = 0;
            }

            //HWWWWW方式でのバーコード全体の幅を求めている
            float N_Width = 0;

            const float a = 1f; //拡大率

            int i;
            // Two passes over the same layout. Pass 0 draws nothing and measures the code in unit
            // module widths. Pass 1 draws with the module width derived from that measurement.
            for (i = 0; i <= 1; i++)
            {
                if (i == 0) //HWWWWW方式での描画なのでmmで1,2.5を指定する
                {
                    //ラインの細さ調整
                    wid_Kuro = 1;
                    wid_Shiro = 1;
                    wid_kuro2_5 = 2.5f;
                    wid_shiro2_5 = 2.5f;
                    //線幅のテキストモード・奇数偶数関係なしに太さを合わせる
                    if (!pJustWidth)
                    {
                        // Pass 0 uses the same odd/even rule as pass 1 so both passes measure
                        // alike. Here it reads pMinLineWidth, which DrawDirect has just set to 1,
                        // so without JustWidth it always applies.
                        if (!(pMinLineWidth % 2f == 0f))
                        {
                            wid_kuro2_5 = 3;
                            wid_shiro2_5 = 3;
                        }
                    }
                }
                else //実描画なので細線の幅と計算した1モジュールの幅を使う
                {
                    // 黒いバーの太さ補正
                    wid_Kuro = pMinLineWidth + KuroBarChousei;
                    wid_kuro2_5 = pMinLineWidth*2.5f + KuroBarChousei;
                    // 白いバーの太さ補正
                    wid_Shiro = pMinLineWidth + ShiroBarChousei;
                    wid_shiro2_5 = pMinLineWidth*2.5f + ShiroBarChousei;
                    //線幅のテキストモード・奇数偶数関係なしに太さを合わせる
                    if (!pJustWidth)
                    {
                        if (!(pMinLineWidth % 2f == 0f))
                        {
                            wid_kuro2_5 = pMinLineWidth*3 + KuroBarChousei;
                            wid_shiro2_5 = pMinLineWidth*3 + ShiroBarChousei;
                        }
                    }
                }

                //上記のラインの細さを使う
                width_Line[0] = wid_Kuro;
                width_Line[1] = wid_kuro2_5;
                width_Line[2] = wid_Shiro;
                width_Line[3] = wid_shiro2_5;

                N_Width = 0;
                // 黒・白のモジュール数
                var N_BlackCount = 0;
                var N_WhiteCount = 0;

                int ii;

                // Text is drawn only in pass 1. Pass 0 only measures, so a string drawn there
                // would appear twice.
                if (i > 0 && pTw && !pKintou)
                {
                    pG.DrawString(str1.Substring(0, 1), pFont, _foreColor,
                        (pX + N_Width)*a + topMarginPix - cm.CmTo(pG, 0.5f),
                        pY + pHeight + cm.CmTo(pG, 0.01f));
                }

                // Anti-aliasing is switched off only around the bar fills of the real pass. The
                // matching EndNoBlur call below must stay paired with this one.
                if (i > 0)
                {
                    Util.BeginNoBlur(pG);
                }

                // 左側バー
                for (ii = 0; ii <= 2; ii++)
                {
                    var idx1 = 0;
                    var idx2 = 2; //width_Line(2)は白いバーの太さなので、太さ補正のみ反映

                    if (ii%2 == 0)
                    {
                        if (i > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + N_Width + topMarginPix, pY, width_Line[idx1],
                                pHeight + ratio));
                        }
                        N_Width += width_Line[idx1];
                        N_BlackCount++;
                    }
                    else
                    {
                        N_Width += width_Line[idx2];
                        N_WhiteCount++;
                    }
                }

                int curbit;

                // 左グループビット
                for (ii = 0; ii <= str1.Length - 1; ii++)
                {
                    if (i > 0 && pTw && !pKintou)
                    {
                        if (ii > 0)
                        {
                            pG.DrawString(str1.Substring(ii, 1), pFont, _foreColor,
                                (pX + N_Width)*a + topMarginPix - (1 - a)*6,
                                pY + pHeight + cm.CmTo(pG, 0.01f)); //左グループの文字
                        }
                    }

                    var idx1 = int.Parse(str1.Substring(ii, 1));
                    var val1 = 0x40;
                    curbit = 0;

                    int ie;
                    for (ie = 0; ie <= 6; ie++)
                    {
                        if ((bitPatternB[idx1] & val1 >> ie) != 0)
                        {
                            curbit += 1;
                        }
                        else if (curbit != 0)
                        {
                            if (i > 0)
                            {
                                pG.FillRectangle(_foreColor, new RectangleF(pX + N_Width + topMarginPix,
                                    pY, width_Line[0]*curbit, pHeight));
                            }

                            // A black run ends at the first zero bit. That zero bit's white module
                            // is counted here, so the else branch must not count it a second time.
                            N_Width += width_Line[0]*curbit + width_Line[2];
                            N_BlackCount += curbit;
                            curbit = 0;
                            N_WhiteCount++;
                        }
                        else
                        {
                            N_Width += width_Line[2];
                            N_WhiteCount++;
                        }
                    }

                    if (curbit != 0)
                    {
                        if (i > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + N_Width + topMarginPix,
                                pY, width_Line[0]*curbit, pHeight));
                        }
                        N_Width += width_Line[0]*curbit;
                        N_BlackCount += curbit;
                    }
                }


                //	'中央部バー
                for (ii = 0; ii <= 4; ii++)
                {
                    var idx1 = 0;
                    var idx2 = 2; //width_Line(2)は白いバーの太さなので、太さ補正のみ反映
                    if (ii%2 != 0)
                    {
                        if (i > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + N_Width + topMarginPix, pY, width_Line[idx1],
                                pHeight + ratio));
                        }


                        N_Width += width_Line[idx1];
                        N_BlackCount++;
                    }
                    else
                    {
                        N_Width += width_Line[idx2];
                        N_WhiteCount++;
                    }
                }


                //	'右側ビット文字
                for (ii = 0; ii <= str2.Length - 1; ii++)
                {
                    if (i > 0 && pTw && !pKintou)
                    {
                        if (ii < str2.Length - 1)
                        {
                            pG.DrawString(str2.Substring(ii, 1), pFont, _foreColor,
                                (pX + N_Width)*a + topMarginPix + width_Line[0]*5 - (1 - a)*14,
                                pY + pHeight + cm.CmTo(pG, 0.01f));
                        }
                    }

                    var idx1 = int.Parse(str2.Substring(ii, 1));
                    var val1 = 0x40;
                    curbit = 0;
                    int i7;
                    for (i7 = 0; i7 <= 6; i7++)
                    {
                        if ((bitPatternC[idx1] & val1 >> i7) != 0)
                        {
                            curbit += 1;
                        }
                        else if (curbit != 0)
                        {
                            if (i > 0)
                            {
                                pG.FillRectangle(_foreColor, new RectangleF(pX + N_Width + topMarginPix, pY,
                                    width_Line[0]*curbit, pHeight));
                            }


                            N_Width += width_Line[0]*curbit + width_Line[2];
                            N_BlackCount += curbit;
                            curbit = 0;
                            N_WhiteCount++;
                        }
                        else
                        {
                            N_Width += width_Line[2];
                            N_WhiteCount++;
                        }
                    }

                    if (curbit != 0)
                    {
                        if (i > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + N_Width + topMarginPix, pY,
                                width_Line[0]*curbit, pHeight));
                        }


                        N_Width += width_Line[0]*curbit;
                        N_BlackCount += curbit;
                    }
                }

                //	'右側バー
                for (ii = 0; ii <= 2; ii++)
                {
                    var idx1 = 0;
                    var idx2 = 2; //width_Line(2)は白いバーの太さなので、太さ補正のみ反映
                    if (ii%2 == 0)
                    {
                        if (i > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + N_Width + topMarginPix, pY, width_Line[idx1],
                                pHeight + ratio));
                        }

                        N_Width += width_Line[idx1];
                        N_BlackCount++;
                    }
                    else
                    {
                        N_Width += width_Line[idx2];
                        N_WhiteCount++;
                    }
                }

                if (i > 0)
                {
                    Util.EndNoBlur(pG);
                }

                if (i > 0)
                {
                    if (pTw && !pKintou)
                    {
                        pG.DrawString(String_Renamed.Substring(11, 1), pFont,
                            _foreColor, pX + N_Width + topMarginPix + cm.CmTo(pG, 0.16666667f),
                            pY + pHeight + cm.CmTo(pG, 0.01f)); //右グループの文字
                    }
                    else if (pTw && pKintou)
                    {
                        var Dist = N_Width - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f);
                        Dist = Dist/(String_Renamed.Length - 1);
                        for (ii = 0; ii <= String_Renamed.Length - 1; ii++)
                        {
                            pG.DrawString(String_Renamed.Substring(ii, 1), pFont, _foreColor,
                                pX + (Dist*ii) + cm.CmTo(pG, 0.05f), pY + pHeight + cm.CmTo(pG, 0.01f));
                        }
                    }
                }
                else if (i == 0)
                {
                    //細い線の線幅を求める
                    if (!pJustWidth)
                        pMinLineWidth = (int) ((pWidth - N_BlackCount * KuroBarChousei - N_WhiteCount * ShiroBarChousei)/N_Width);
                    else
                        pMinLineWidth = (pWidth - N_BlackCount * KuroBarChousei - N_WhiteCount * ShiroBarChousei) / N_Width;
                    // A truncated result of 0 (width below the unit total) is raised to 1 so bars
                    // keep a visible width. The barcode then draws wider than requested.
                    if ((pMinLineWidth == 0))
                    {
                        pMinLineWidth = 1;
                    }

                    if (pImgFilePath != null) //グローバルにあるなら
                    {
                        // After measuring, bitmap mode gets a fresh canvas sized to the requested
                        // width plus room for the text, so the real pass draws onto a blank
                        // surface.
                        pG = new MauiGraphics(
                            (int)pWidth + (int)topMarginPix * 2,
                            (int)(pHeight + txtHeight)
                       );
                    }
                }
            }

            Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

            if (pImgFilePath != null) //グローバルにあるなら
            {
                pG.SaveRotateImage(pAngle, pG.Context,
                    pWidth + topMarginPix * 2f,
                    pHeight, txtHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
            }
            else if (pAngle != 0f)
            {
                // 回転モード
                pG.RestoreState();
            }
        }

        /// <summary>
        /// 渡されたキーと幅・高さ指定で、SVGバーコードを作ります
        /// </summary>
        /// <param name="code">描画する文字列</param>
        /// <param name="x">描画するX座標</param>
        /// <param name="y">描画するY座標</param>
        /// <param name="width">バーコード全体の幅(モジュール幅ではありません)</param>
        /// <param name="height">バーコード全体の高さ(モジュール高さではありません)</param>
        /// <param name="filePath">SVGファイルの出力先パス</param>
        public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
        {
            string svgContent = GenerateSVG(code, x, y, width, height);

            // SVGファイルの拡張子を確認
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) &&
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
                filePath += ".svg";
            }

            // SVGファイルに書き込み
            File.WriteAllText(filePath, svgContent, Encoding.UTF8);
        }

        /// <summary>
        /// 渡されたキーと幅・高さ指定で、SVGバーコードを作ります
        /// </summary>
        /// <param name="code">描画する文字列</param>
        /// <param name="x">描画するX座標</param>
        /// <param name="y">描画するY座標</param>
        /// <param name="width">バーコード全体の幅(モジュール幅ではありません)</param>
        /// <param name="height">バーコード全体の高さ(モジュール高さではありません)</param>
        /// <returns>SVG形式の文字列</returns>
        public string WriteSVGToString(string code, float x, float y, float width, float height)
        {
            return GenerateSVG(code, x, y, width, height);
        }

        /// <summary>
        /// SVG文字列を生成するprivateメソッド
        /// </summary>
        private string GenerateSVG(string code, float x, float y, float width, float height)
        {
            if (string.IsNullOrEmpty(code))
                return string.Empty;

            // 試用期間/ライセンスチェック
            if (cm.flgDateOut)
                throw (new System.Exception("試用期間が終了しています。"));
            if (cm.flgStopLicense)
                throw (new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));

            if (!cm.IsNumeric(code))
            {
                throw new errUPC_ABadChar();
            }

            // チェックディジットの検証と補完
            var objCheckDigit = new CheckDigit();
            string String_Renamed;
            if (code.Length == 12)
            {
                if (code.Substring(11, 1) != objCheckDigit.Modulus10W3(code.Substring(0, 11)))
                {
                    throw new errUPC_ACheckDigit();
                }
                String_Renamed = code;
            }
            else if (code.Length == 11)
            {
                String_Renamed = code + objCheckDigit.Modulus10W3(code.Substring(0, 11));
            }
            else
            {
                throw new errUPC_ABadLen();
            }

            // フォント設定
            float fontSize = 14.0f;
            string fontFamily = "Arial";
            string fontWeight = "normal";
            string fontStyle = "normal";
            string textDecoration = "none";
            if (pFont != null)
            {
                fontSize = pFont.Size * 1.5f; // SVG用にサイズ調整
                fontFamily = pFont.Name;
                fontWeight = pFont.IsBold ? "bold" : "normal";
                fontStyle = pFont.IsItalic ? "italic" : "normal";
            }

            // UPC-Aデータの準備
            string str1 = String_Renamed.Substring(0, 6);
            string str2 = String_Renamed.Substring(6, 6);

            // モジュールパターン（MauiGraphicsと同じ）
            int[] bitPatternB = new int[] {
                13, // D
                25, // P
                19, // J
                61, // !
                35, // #
                49, // 1
                47, // /
                59, // ;
                55, // 7
                11  // @
            };
            int[] bitPatternC = new int[] {
                114, // r
                102, // f
                108, // l
                66,  // B
                92,  // \
                78,  // N
                80,  // P
                68,  // D
                72,  // H
                116  // t
            };

            // 1モジュールあたりの幅を計算
            const int moduleCount = 95; // UPC-A の総モジュール数
            // Each module is width / 95. For example, width 190 gives a module width of 2.
            float modWidth = width / moduleCount; // 1モジュールあたりの幅（pt）

            // マージンとテキスト位置の計算
            float leftMarginPt = pKintou ? 0f : fontSize * 0.5f;
            float textHeight = pTw ? fontSize + 4 : 0f;
            float totalHeight = height + textHeight;

            // バーコード全体の座標計算
            // SVGのxとyはバーコードの描画領域を指す
            float barcodeStartX = x + (pKintou ? 0 : fontSize * 0.8f);
            // Split text adds 0.8 font sizes on each side of the bars, for the leading and
            // trailing digits.
            float barcodeEndX = x + (pKintou ? 0 : fontSize * 0.8f) + width + (pKintou ? 0 : fontSize * 0.8f);

            // The document height is the bar height plus the text band plus the guard extension.
            float barcodeY = y + totalHeight + leftMarginPt;

            // SVG文書の生成
            var sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0:F2}\" height=\"{1:F2}\" viewBox=\"0 0 {0:F2} {1:F2}\">\n",
                barcodeEndX, barcodeY);

            // 背景
            string bgColor = Util.ColorToSvgString(_backColor);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0:F2}\" height=\"{1:F2}\" fill=\"{2}\"/>\n",
                barcodeEndX, barcodeY, bgColor);

            // バーの描画
            string fgColor = Util.ColorToSvgString(_foreColor);
            float currentX = barcodeStartX;
            float barHeight = height;
            float barHeightWithMargin = height + leftMarginPt;

            // スタートガード（左側）
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                currentX, y, modWidth, barHeightWithMargin, fgColor);
            // Guard pattern is dark-light-dark: skip two modules after the first bar, then one
            // after the second.
            currentX += modWidth * 2;

            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                currentX, y, modWidth, barHeightWithMargin, fgColor);
            currentX += modWidth;

            // 左グループのバーを描画
            for (int i = 0; i < 6; i++)
            {
                int digit = int.Parse(str1.Substring(i, 1));
                int pattern = bitPatternB[digit];
                int bitMask = 0x40;

                for (int bit = 0; bit < 7; bit++)
                {
                    if ((pattern & (bitMask >> bit)) != 0)
                    {
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                            currentX, y, modWidth, barHeight, fgColor);
                    }
                    currentX += modWidth;
                }
            }

            // センターガード
            currentX += modWidth;
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                currentX, y, modWidth, barHeightWithMargin, fgColor);
            currentX += modWidth * 2;
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                currentX, y, modWidth, barHeightWithMargin, fgColor);
            currentX += modWidth * 2;

            // 右グループのバーを描画
            for (int i = 0; i < 6; i++)
            {
                int digit = int.Parse(str2.Substring(i, 1));
                int pattern = bitPatternC[digit];
                int bitMask = 0x40;

                for (int bit = 0; bit < 7; bit++)
                {
                    if ((pattern & (bitMask >> bit)) != 0)
                    {
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                            currentX, y, modWidth, barHeight, fgColor);
                    }
                    currentX += modWidth;
                }
            }

            // エンドガード（右側）
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                currentX, y, modWidth, barHeightWithMargin, fgColor);
            currentX += modWidth * 2;
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                currentX, y, modWidth, barHeightWithMargin, fgColor);

            // テキスト描画
            if (pTw)
            {
                float textY = y + height + (pKintou ? fontSize * 0.3f : 0f) + fontSize;

                if (pKintou)
                {
                    // 均等配置
                    float textStep = (width - fontSize) / Math.Max(1, (String_Renamed.Length - 1));
                    for (int i = 0; i < String_Renamed.Length; i++)
                    {
                        float textX = x + (i * textStep);
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            textX, textY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, fgColor, System.Security.SecurityElement.Escape(String_Renamed.Substring(i, 1)));
                    }
                }
                else
                {
                    // 通常モード：左グループと右グループで分割
                    // 左グループ最初の文字
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                        x, textY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, fgColor, code.Substring(0, 1));

                    // 左グループ
                    float leftGroupX = barcodeStartX + (modWidth * 10);
                    float step = modWidth * 35 / 5; // 左グループの幅 / 5文字の配置
                    float charOffset = step * 0.3f;
                    for (int i = 0; i < 5; i++)
                    {
                        float charX = leftGroupX + (i * step) + charOffset;
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            charX, textY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, fgColor, System.Security.SecurityElement.Escape(str1.Substring(i + 1, 1)));
                    }

                    // 右グループ
                    float rightGroupX = barcodeStartX + (50 * modWidth); // 右グループの開始位置
                    for (int i = 0; i < 5; i++)
                    {
                        float charX = rightGroupX + (i * step) + charOffset;
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                            charX, textY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, fgColor, System.Security.SecurityElement.Escape(str2.Substring(i, 1)));
                    }

                    // 右グループ最後の文字
                    float lastCharX = barcodeStartX + width + (fontSize * 0.15f);
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                        lastCharX, textY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, fgColor, str2.Substring(5, 1));
                }
            }

            // 試用期間中のテキスト
            sb.Append(Util.GetTrialTextSvgElement(x, y + 14));

            sb.AppendLine("</svg>");

            return sb.ToString();
        }

        #endregion
    }
}
