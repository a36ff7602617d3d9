namespace Pelrira.BarCode.Skia
{

    using SkiaSharp;

    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Code 128. The symbol encoding (code sets, check character, start and stop) is done by
    /// ZXing.Net's Code 128 writer; drawing, sizing, text, rotation, image and SVG output follow
    /// Code39.
    /// </summary>
    public class Code128 : IBarCodeSkia
    {
        private float pX;
        private float pY;
        private float pWidth = 0.0f;
        private float pHeight = 0.0f;

        private Common cm;

        /// <summary>
        /// コンストラクター(Canvas用)
        /// </summary>
        /// <param name="canvas">Canvasインスタンス</param>
        public Code128(SKCanvas canvas)
        {
            this.pG = new MauiGraphics(canvas);
            cm = new Common();
            cm.dpi = 96.0f;

            this._imgFilePath = null;
        }

        /// <summary>
        /// コンストラクター(画像ファイル保存用)
        /// </summary>
        /// <param name="imgFilePath">保存するファイルパス</param>
        /// <param name="imgFormat">保存するフォーマット</param>
        public Code128(string imgFilePath, SKEncodedImageFormat imgFormat)
        {
            cm = new Common();
            cm.dpi = 96.0f;

            this._imgFilePath = imgFilePath;
            this._imgFormat = imgFormat;
        }

        private MauiGraphics pG = null;
        private PelriraFont pFont = null;
        /// <summary>
        /// Estimated width of one text glyph, which the even-spacing layout subtracts. It is
        /// changed whenever TextFont is set.
        /// </summary>
        private float sizeinPoint = 12.0f * PelriraFont.FontScale;
        /// <summary>
        /// Width of one module (the narrowest bar) of the last draw.
        /// </summary>
        private float pMinLineWidth = 2.0f;
        private string pCode = "";
        private bool pTw = true;
        private bool pKintou = true;
        private float pAngle = 0.0f;
        private float pKuroBarChousei = 0.0f;
        private float pShiroBarChousei = 0.0f;
        private CodeSet128 pCodeSet = CodeSet128.AUTO;

        private string _imgFilePath = null;
        private SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;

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
                // The glyph width the even-spacing layout subtracts is 30% of the font size.
                sizeinPoint = pFont.Size * 0.3f;
            }
        }

        /// <summary>
        /// 回転角度
        /// </summary>
        public float RotateAngle { get { return pAngle; } set { pAngle = value; } }

        /// <summary>
        /// コードセット (AUTO: 自動切替、CODE_A/CODE_B/CODE_C: 指定のコードセットのみ)
        /// </summary>
        public CodeSet128 CodeSet { get { return pCodeSet; } set { pCodeSet = value; } }

        /// <summary>
        /// DrawDirectでバーコードのサイズを調整するかどうか
        /// </summary>
        public bool JustWidthInDrawDirect { get { return pJustWidth; } set { pJustWidth = value; } }

        /// <summary>
        /// 黒いバーの調整値
        /// </summary>
        public float KuroBarChousei { get { return pKuroBarChousei; } set { pKuroBarChousei = value; } }

        /// <summary>
        /// 白いバーの調整値
        /// </summary>
        public float ShiroBarChousei { get { return pShiroBarChousei; } set { pShiroBarChousei = value; } }

        private string pImgFilePath = null;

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
                if (this._imageStream == null)
                {
                    return string.Empty;
                }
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
        /// Run lengths of the symbol (start, data, check character and stop), bar first and then
        /// bars and spaces in turn, in modules. A character the code set cannot take raises
        /// errCode128BadChar.
        /// </summary>
        private int[] Encode(string code)
        {
            var hints = new Dictionary<ZXing.EncodeHintType, object>();
            if (this.pCodeSet == CodeSet128.CODE_A) hints[ZXing.EncodeHintType.FORCE_CODE_SET] = "A";
            else if (this.pCodeSet == CodeSet128.CODE_B) hints[ZXing.EncodeHintType.FORCE_CODE_SET] = "B";
            else if (this.pCodeSet == CodeSet128.CODE_C) hints[ZXing.EncodeHintType.FORCE_CODE_SET] = "C";

            bool[] modules;
            try
            {
                modules = new ZXing.OneD.Code128Writer().encode(code, hints);
            }
            catch (ArgumentException ex) when (ex.Message.Contains("ASCII value="))
            {
                // The writer ends its message for a refused character with "ASCII value=" and the
                // character's code; other refusals (such as the length) pass on as they are.
                string value = ex.Message.Substring(ex.Message.LastIndexOf("ASCII value=") + "ASCII value=".Length);
                throw new errCode128BadChar(ex, ((char)int.Parse(value)).ToString());
            }

            List<int> runs = new List<int>();
            int len = 0;
            bool current = true;
            foreach (bool m in modules)
            {
                if (m == current)
                {
                    len++;
                }
                else
                {
                    runs.Add(len);
                    current = m;
                    len = 1;
                }
            }
            runs.Add(len);
            return runs.ToArray();
        }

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
        /// バーコードを画像として保存・描画バーコードの幅は正確に調整される
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標（ピクセル）</param>
        /// <param name="y">左上のY座標（ピクセル）</param>
        /// <param name="minLineWidth">最も細いバーの幅（ピクセル）</param>
        /// <param name="height">バーコードの高さ（ピクセル）</param>
        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height)
        {
            this.DrawDelicate(code, x, y, minLineWidth, height, null);
        }
        /// <summary>
        /// バーコードを画像として保存・描画バーコードの幅は正確に調整される
        /// </summary>
        /// <param name="code">バーコードの内容</param>
        /// <param name="x">左上のX座標（ピクセル）</param>
        /// <param name="y">左上のY座標（ピクセル）</param>
        /// <param name="minLineWidth">最も細いバーの幅（ピクセル）</param>
        /// <param name="height">バーコードの高さ（ピクセル）</param>
        /// <param name="imgFilePath">保存するファイル名（絶対パス）</param>
        public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath)
        {
            Common cSub = null;

            this.pX = x;
            this.pY = y;
            this.pCode = code;
            this.pMinLineWidth = minLineWidth;
            this.pHeight = height;

            this.pImgFilePath = this._imgFilePath;
            if (imgFilePath != null)
            {
                this.pImgFilePath = imgFilePath;
            }

            if (this.pImgFilePath != null)
            {
                // The dpi is put back after the draw, so the 96 default applies to this image only.
                cSub = this.cm.Clone();

                if (cm.dpi == 0.0f)
                {
                    cm.dpi = 96.0f;
                }

                // Image output draws from the origin of its own bitmap.
                this.pX = 0;
                this.pY = 0;
            }

            MauiGraphics savedG = pG;
            this.pDrawBars(false);

            if (this.pImgFilePath != null)
            {
                cm = cSub;
                pG = savedG;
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

            this.pImgFilePath = this._imgFilePath;
            if (imgFilePath != null)
            {
                this.pImgFilePath = imgFilePath;
            }
            if (this.pImgFilePath != null)
            {
                //フィールドに格納する前に設定dpiを保存し、未設定ならdpiを96にする
                cSub = this.cm.Clone();
                if (cm.dpi == 0.0f)
                {
                    cm.dpi = 96.0f;
                }

                this.pX = 0.0f;
                this.pY = 0.0f;
            }
            else
            {
                this.pX = x;
                this.pY = y;
            }
            this.pHeight = height;
            this.pWidth = width;

            this.pCode = code;

            // An empty code draws nothing and leaves ImageStream unchanged.
            if (this.pCode == "") return;
            MauiGraphics savedG = pG;
            this.pDrawBars(true);

            if (this.pImgFilePath != null)
            {
                cm = cSub;
                pG = savedG;
            }
        }

        /// <summary>
        /// Draws the bars, the text and the trial text. With fitWidth the module width is worked
        /// out from pWidth (whole pixels unless JustWidthInDrawDirect); otherwise pMinLineWidth is
        /// used as given.
        /// </summary>
        private void pDrawBars(bool fitWidth)
        {
            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            int[] runs = Encode(this.pCode);

            int modules = 0;
            int black = 0;
            int white = 0;
            for (int i = 0; i < runs.Length; i++)
            {
                modules += runs[i];
                if (i % 2 == 0) black++; else white++;
            }

            if (fitWidth)
            {
                //*****  最小線を求める *********
                this.pMinLineWidth = (this.pWidth - black * this.KuroBarChousei - white * this.ShiroBarChousei) / modules;
                if (!pJustWidth) this.pMinLineWidth = (Int32)this.pMinLineWidth;
                // A zero result means the requested width is narrower than the modules. Forcing 1
                // makes the bars overflow the width instead of vanishing.
                if (this.pMinLineWidth == 0) this.pMinLineWidth = 1;
            }

            float symbolWidth = modules * this.pMinLineWidth + black * this.KuroBarChousei + white * this.ShiroBarChousei;
            float imageWidth = fitWidth ? this.pWidth : symbolWidth;

            float textAreaSpace = 0.0f;
            if (this.pImgFilePath != null)
            {
                if (this.TextWrite)
                {
                    textAreaSpace = 12.0f;
                    if (pFont != null) textAreaSpace = pFont.Size;
                }
                pG = new MauiGraphics((int)Math.Ceiling(Math.Max(imageWidth, symbolWidth)), (int)(this.pHeight + textAreaSpace));
            }
            else if (this.pAngle != 0.0f)
            {
                // On a canvas the rotation pivots on the bottom-left corner of the bars; the
                // matching RestoreState is at the end.
                pG.Rotate(this.pX, this.pY + pHeight, this.pAngle);
            }

            //***** バーコード描画 **********************************
            float size = this.pX;
            Util.BeginNoBlur(pG);
            for (int i = 0; i < runs.Length; i++)
            {
                if (i % 2 == 0)
                {
                    float w = runs[i] * this.pMinLineWidth + this.KuroBarChousei;
                    pG.FillRectangle(this._foreColor, new RectangleF(size, this.pY, w, this.pHeight));
                    size += w;
                }
                else
                {
                    size += runs[i] * this.pMinLineWidth + this.ShiroBarChousei;
                }
            }
            Util.EndNoBlur(pG);

            //*****  文字を描画 **********************************
            if (this.pTw && this.pCode.Length > 0)
            {
                if (this.pKintou && this.pCode.Length > 1)
                {
                    // 文字を均等に配置: one glyph width and a 0.1 cm margin are kept free so the
                    // last character stays inside the bars.
                    float barWidth = size - this.pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f);
                    float step = barWidth / (this.pCode.Length - 1);
                    for (int k = 0; k < this.pCode.Length; k++)
                    {
                        pG.DrawString(this.pCode.Substring(k, 1), pFont, this._foreColor,
                            pX + k * step + cm.CmTo(pG, 0.05f),
                            pY + this.pHeight + cm.CmTo(pG, 0.01f));
                    }
                }
                else
                {
                    // Code 128 packs two digits in one symbol character in code set C, so the text
                    // is written as one string from the left of the bars.
                    pG.DrawString(this.pCode, pFont, this._foreColor,
                        pX + cm.CmTo(pG, 0.05f),
                        pY + this.pHeight + cm.CmTo(pG, 0.01f));
                }
            }

            //************* 赤い追加文字列
            Util.DrawRedText(pG, pX, this.pY + this.pHeight - cm.PointTo(pG, 14.0f));

            if (this.pImgFilePath != null)
            {
                this.pG.SaveRotateImage(this.pAngle, pG.Context, (int)Math.Ceiling(Math.Max(imageWidth, symbolWidth)), this.pHeight, textAreaSpace, this.pImgFilePath, this._imgFormat, out this._imageStream, this._backColor, null);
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
            string svgContent = GenerateSVG(code, x, y, width, height);

            // 拡張子が指定されていない場合はSVGを追加
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) &&
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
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
            // An empty or null code returns an empty string. WriteSVG then writes an empty file.
            if (string.IsNullOrEmpty(code)) return string.Empty;

            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            int[] runs = Encode(code);

            // フォント設定の取得
            float fontSizePt = 14.0f;
            string fontFamily = "Arial";
            string fontWeight = "normal";
            string fontStyle = "normal";

            if (pFont != null)
            {
                fontSizePt = pFont.Size * 1.5f;
                fontFamily = pFont.Name;
                fontWeight = pFont.IsBold ? "bold" : "normal";
                fontStyle = pFont.IsItalic ? "italic" : "normal";
            }

            // テキスト表示分の高さを含む合計の高さ
            float textAreaSpace = this.pTw ? fontSizePt + 4.0f : 0.0f;

            int modules = 0;
            foreach (int r in runs) modules += r;
            // sizeRatio is pixels per module; e.g. a width of 200 over 100 modules gives 2.0.
            float sizeRatio = width / modules;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            float totalW = x + width;
            float totalH = y + height + textAreaSpace;
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n", totalW, totalH);

            // 背景色
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n", totalW, totalH, Util.ColorToSvgString(this._backColor));

            // 前景色
            string strokeColor = Util.ColorToSvgString(this._foreColor);

            float currentX = x;
            for (int i = 0; i < runs.Length; i++)
            {
                if (i % 2 == 0)
                {
                    // 黒バー; negative adjustments cannot shrink a bar below 1 unit.
                    float lineW = runs[i] * sizeRatio + this.pKuroBarChousei;
                    if (lineW < 1.0f) lineW = 1.0f;
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n",
                        currentX, y, lineW, height, strokeColor);
                    currentX += lineW;
                }
                else
                {
                    // 白バー
                    float lineW = runs[i] * sizeRatio + this.pShiroBarChousei;
                    if (lineW < 1.0f) lineW = 1.0f;
                    currentX += lineW;
                }
            }

            // 文字（人間が読むテキスト部分）の描画
            if (this.pTw)
            {
                float textYPos = y + height + fontSizePt;
                if (this.pKintou && code.Length > 1)
                {
                    float charSpace = (currentX - x - fontSizePt) / (code.Length - 1);
                    for (int i = 0; i < code.Length; i++)
                    {
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" fill=\"{6}\">{7}</text>\n",
                            x + i * charSpace, textYPos, fontFamily, fontSizePt, fontWeight, fontStyle, strokeColor, System.Security.SecurityElement.Escape(code.Substring(i, 1)));
                    }
                }
                else
                {
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" fill=\"{6}\">{7}</text>\n",
                        x, textYPos, fontFamily, fontSizePt, fontWeight, fontStyle, strokeColor, System.Security.SecurityElement.Escape(code));
                }
            }

            // 試用版テキストの追加
            sb.Append(Util.GetTrialTextSvgElement(x, y + 14.0f));

            sb.AppendLine("</svg>");
            return sb.ToString();
        }
    }
}
