using SkiaSharp;
using System.Text;
namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// DataMatrix object class.<br />
    /// DataMatrixオブジェクトクラス。
    /// </summary>
    public class DataMatrix
    {
        #region プライベート
        private float pX;
        private float pY;
        private float pHeight = 0.0f;
        private float pWidth = 0.0f;
        private string pCode = "";
        private float pAngle = 0.0f;
        private Common cm = new Common();
        private string? _imgFilePath = null; // 画像ファイルパス(PNG, GIF, JPEG)
        private string? pImgFilePath = null; // 画像ファイルパス(PNG, GIF, JPEG)
        private SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;
        private SKColor _backColor = SKColors.Transparent;
        private SKColor _foreColor = SKColors.Black;
        public SKColor BackColor
        {
            get
            {
                return _backColor;
            }
            set
            {
                _backColor = value;
            }
        }
        public SKColor ForeColor
        {
            get
            {
                return _foreColor;
            }
            set
            {
                _foreColor = value;
            }
        }
        
        private float pMinLinePitch = 2;
        private float pKuroBarChousei = 0.0f;
        private string pFilePath = "";
        private bool pJustWidth = false;
        /// <summary>
        /// This is read only when pCode is null, and a later byte call replaces it.
        /// </summary>
        private byte[] pData = null;
        private string stringEncoding;
        private DxCodeSize codeSize;
        private DxScheme encodeScheme;
        private MauiGraphics pG = null;

        /// <summary>
        /// This is the same field as BlackBarAdjusterByDot.
        /// </summary>
        public float KuroBarChousei // 黒棒調整ドット数
        {
            get
            {
                return pKuroBarChousei;
            }
            set
            {
                pKuroBarChousei = value;
            }
        }
        /// <summary>
        /// describe8 数値指定で、それに応じて黒棒の太さを調整します。単位dot<br />
        /// </summary>
        public float BlackBarAdjusterByDot // 黒棒調整ドット数
        {
            get
            {
                return pKuroBarChousei;
            }
            set
            {
                pKuroBarChousei = value;
            }
        }
        public string StringEncoding
        {
            get { return stringEncoding; }
            set { stringEncoding = value; }
        }
        public DxScheme EncodeScheme
        {
            get { return encodeScheme; }
            set { encodeScheme = value; }
        }
        public DxCodeSize CodeSize
        {
            get { return codeSize; }
            set { codeSize = value; }
        }
        /// <summary>
        /// Rotate angel<br />
        /// Rotateアンゲル<br />
        /// </summary>
        /// <remarks></remarks>
        public float RotateAngle // 回転角度わく;
        {
            get
            {
                return pAngle;
            }
            set
            {
                pAngle = value;
            }
        }
        /// <summary>
        /// Faster only adjust JustWidth in DrawDirect.<br />
        /// DrawDirectでは幅だけを調整するので更に高速予定。<br />
        /// </summary>
        /// <remarks></remarks>
        public bool JustWidthInDrawDirect // 原寸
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
        #endregion
        #region 内部利用
        internal float DrawScale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
            }
        }
        private float _scale = 1.0f;
        #endregion
        /// <summary>
        /// This object is for creating barcord object into image then use for by canvas.<br />
        /// </summary>
        public DataMatrix(SKCanvas canvas)
        {
            // Only this constructor provides a canvas. In canvas mode the other constructors have
            // no pG to rotate.
            pG = new MauiGraphics(canvas);
            cm = new Common();
            cm.dpi = 96;
            _imgFilePath = null;
            codeSize = DxCodeSize.DxSzAuto;
            stringEncoding = "utf-8";
            encodeScheme = DxScheme.DxSchemeAscii;
        }
        public DataMatrix(string imgFilePath, SKEncodedImageFormat imgFormat)
        {
            cm = new Common();
            // File output defaults to 600 dpi and canvas output to 96.
            cm.dpi = 600;
            _imgFilePath = imgFilePath;
            _imgFormat = imgFormat;
            codeSize = DxCodeSize.DxSzAuto;
            stringEncoding = "utf-8";
            encodeScheme = DxScheme.DxSchemeAscii;
        }
        /// <summary>
        /// An empty path is not null, so instances made this way always take the file-output
        /// branch.
        /// </summary>
        public DataMatrix(SKEncodedImageFormat imgFormat):this("", imgFormat)
        {}
        public DataMatrix() : this(SKEncodedImageFormat.Png)
        { }

        #region プライベートメソッド
        /// <summary>
        /// DataMatrixを作成し返す
        /// </summary>
        private bool[][] CalDataMatrix(string val)
        {
            return EncodeRawData(val, new DxImageEncoderOptions());
        }
        /// <summary>
        /// DataMatrixを作成し返す
        /// </summary>
        private bool[][] CalDataMatrix(byte[] bVal)
        {
            return EncodeRawData(bVal, new DxImageEncoderOptions());
        }

        private bool[][] EncodeRawData(string val, DxImageEncoderOptions options)
        {
            DxEncode encode = new DxEncode();
            encode.ModuleSize = 1;
            encode.MarginSize = 0;
            encode.SizeIdxRequest = codeSize;
            encode.Scheme = encodeScheme;


            // A purely numeric StringEncoding is taken as a code page number, and anything else as
            // an encoding name. Encoding.GetEncoding throws for names or numbers it does not
            // recognise.
            if (int.TryParse(this.stringEncoding, out int encodingSet))
            {
                options.Encoding = Encoding.GetEncoding(encodingSet);
            }
            else
            {
                options.Encoding = Encoding.GetEncoding(this.stringEncoding);
            }
            options.SizeIdx = codeSize;
            encode.SizeIdxRequest = codeSize;
            options.Scheme = encodeScheme;

            byte[] code = GetRawDataAndSetEncoding(val, options, encode);
            encode.EncodeDataMatrixRaw(code);
            return encode.RawData;
        }
        private bool[][] EncodeRawData(byte[] bVal, DxImageEncoderOptions options)
        {
            DxEncode encode = new DxEncode();
            encode.ModuleSize = 1;
            encode.MarginSize = 0;
            encode.SizeIdxRequest = codeSize;
            // The byte path takes its scheme from the fresh options object, which is always ASCII
            // here, not from EncodeScheme.
            encode.Scheme = options.Scheme;

            options.SizeIdx = codeSize;
            encode.SizeIdxRequest = codeSize;

            encode.EncodeDataMatrixRaw(bVal);
            return encode.RawData;
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// 文字コードとバーコードに必要なバイトデータを返す
        /// </summary>
        /// <param name="code"></param>
        /// <param name="options"></param>
        /// <param name="encode"></param>
        /// <returns></returns>
        private static byte[] GetRawDataAndSetEncoding(string code, DxImageEncoderOptions options, DxEncode encode)
        {
            // Only a "{FNC1}" at the very start selects the GS1 path. A "{FNC1}" found later in a
            // string that does not begin with one is encoded as literal text in the chosen
            // encoding.
            if (code.IndexOf("{FNC1}") != 0)
            {
                var c = options.Encoding.GetBytes(code);
                encode.Scheme = options.Scheme;
                if (options.Scheme == DxScheme.DxSchemeAsciiGS1)
                {
                    // For the GS1 scheme the FNC1 codeword byte is put in front of the data here.
                    // The encoder is then given plain ASCII, so this leading byte is the only
                    // place the marker is added.
                    List<byte> li = new List<byte>() { 232 };
                    li.AddRange(c);
                    c = li.ToArray();
                    encode.Scheme = DxScheme.DxSchemeAscii;
                }

                return c;
            }
            // This writes the GS1 scheme back into the caller's options object as well as into the
            // encoder.
            options.Scheme = DxScheme.DxSchemeAsciiGS1;
            encode.Scheme = options.Scheme;
            // Each "{FNC1}" becomes a tab, and the loop below turns every tab into 232. A tab
            // already in the input therefore also becomes FNC1.
            code = code.Replace("{FNC1}", "\t");
            // The GS1 path always uses US-ASCII whatever StringEncoding says, so characters
            // outside ASCII do not keep their own bytes.
            var Code = Encoding.GetEncoding("us-ascii").GetBytes(code);
            encode.flgGS1 = true;
            for (int i = 0; i < Code.Length; i++)
                if (Code[i] == Encoding.GetEncoding("us-ascii").GetBytes("\t")[0]) Code[i] = 232;
            encode.Scheme = DxScheme.DxSchemeAscii;
            return Code;
        }
        #endregion

        /// <summary>
        /// Draw DataMatrix object fitted to the given width and height<br />
        /// 指定の幅と高さに合わせてバーコードを描く<br />
        /// </summary>
        /// <param name="code">コード文字列<br /></param>
        /// <param name="x">左上のｘ座標<br /></param>
        /// <param name="y">左上のｙ座標<br /></param>
        /// <param name="width">出力サイズ幅<br /></param>
        /// <param name="height">出力サイズ高さ<br /></param>
        public void Draw(string code, float x, float y, float width, float height)
        {
            Draw(code, x, y, width, height, null);
        }

        /// <summary>
        /// Draw DataMatrix object fitted to the given width and height<br />
        /// imgFilePath is not null then output into the img file<br />
        /// </summary>
        /// <param name="code">コード文字列<br /></param>
        /// <param name="x">左上のｘ座標<br /></param>
        /// <param name="y">左上のｙ座標<br /></param>
        /// <param name="width">出力サイズ幅<br /></param>
        /// <param name="height">出力サイズ高さ<br /></param>
        /// <param name="imgFilePath">Output into this file<br />
        ///指定のファイルに描く</param>
        public void Draw(string code, float x, float y, float width, float height, string? imgFilePath)
        {
            // This overload leaves JustWidth switched on for later DrawDirect calls on this
            // instance as well.
            pJustWidth = true;
            DrawDirect(code, x, y, width, height, imgFilePath);
        }

        /// <summary>
        /// Draw DataMatrix object fitted to the given width and height<br />
        /// </summary>
        /// <param name="data">コードデータ<br /></param>
        /// <param name="x">左上のｘ座標<br /></param>
        /// <param name="y">左上のｙ座標<br /></param>
        /// <param name="width">出力サイズ幅<br /></param>
        /// <param name="height">出力サイズ高さ<br /></param>
        public void Draw(byte[] data, float x, float y, float width, float height)
        {
            Draw(data, x, y, width, height, null);
        }

        /// <summary>
        /// Draw DataMatrix object fitted to the given width and height<br />
        /// imgFilePath is not null then output into the img file<br />
        /// </summary>
        /// <param name="data">コードデータ<br /></param>
        /// <param name="x">左上のｘ座標<br /></param>
        /// <param name="y">左上のｙ座標<br /></param>
        /// <param name="width">出力サイズ幅<br /></param>
        /// <param name="height">出力サイズ高さ<br /></param>
        /// <param name="imgFilePath">Output into this file<br />
        ///指定のファイルに描く</param>
        public void Draw(byte[] data, float x, float y, float width, float height, string? imgFilePath)
        {
            // The bytes are kept in pData, and the null code tells pDrawDirect to encode them
            // instead of text.
            pData = data;
            Draw((string?)null, x, y, width, height, imgFilePath);
        }

        /// <summary>
        /// Draw DataMatrix object<br />
        /// ただバーコード図形を描く<br />
        /// </summary>
        /// <param name="code">code字列<br />
        ///コード文字列<br /></param>
        /// <param name="x">左上のｘ座標<br />
        ///left up corner the x coordinator <br /></param>
        /// <param name="y">左上のｙ座標<br />
        ///left up corner the  座標><br /></param>
        /// <param name="width">出力サイズ幅、単位mm<br />
        ///out type size width, unit: mm<br /></param>
        /// <param name="height">出力サイズ高さ、単位mm<br />
        ///out type size height, unit: mm<br /></param>
        /// <remarks>
        /// this method is drawing adjust by width and height,the barcord image
        /// will breaking the original.
        /// </remarks>
        public void DrawDirect(string code, float x, float y, float width, float height)
        {
            DrawDirect(code, x, y, width, height, null);
        }

        /// <summary>
        /// Draw DataMatrix object in image file output<br />
        /// 画像ファイル出力で バーコードを描く<br />
        /// imgFilePath is not null then output into the img file<br />
        /// </summary>
        /// <param name="code">code字列<br />
        ///コード文字列<br /></param>
        /// <param name="x">左上のｘ座標<br />
        ///left up corner the x coordinator <br /></param>
        /// <param name="y">左上のｙ座標<br />
        ///left up corner the  座標><br /></param>
        /// <param name="width">出力サイズ幅、単位mm<br />
        ///out type size width, unit: mm<br /></param>
        /// <param name="height">出力サイズ高さ、単位mm<br />
        ///out type size height, unit: mm<br /></param>
        /// <param name="imgFilePath">Output into this file<br />
        ///指定のファイルに描く</param>
        /// <remarks>
        /// this method is drawing adjust by width and height,the barcord image
        /// will breaking the original.
        /// </remarks>
        public void DrawDirect(string code, float x, float y, float width, float height, string? imgFilePath)
        {
            Common copy = null;
            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }
            if (pImgFilePath != null)
            {
                // The settings are cloned so that forcing dpi from 0 to 600 lasts only for this
                // file output. They are put back after drawing.
                copy = cm.Clone();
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
                pX = (float)x;
                pY = (float)y;
                pHeight = (float)height;
                pWidth = (float)width;
            }
            // A null code with pData set selects the byte overloads. An empty string draws
            // nothing.
            pCode = code;
            if (pCode == "")
                return;

            MauiGraphics savedG = pG;
            pDrawDirect();
            if (pImgFilePath != null)
            {
                cm = copy;
                pG = savedG;
            }
        }

        /// <summary>
        /// DataMatrixを引数の座標(x,y)、大きさ(width,height)に描画する。 data_list使用可
        /// </summary>
        /// <param name="x">描画開始X座標</param>
        /// <param name="y">描画開始Y座標</param>
        /// <param name="width">画像の横width</param>
        /// <param name="height">画像の縦heigth</param>
        /// <remarks>データに元画像width及び元画像height以上のデータを指定した場合は、
        /// 指定width,heightを無視し、元画像として作成されます。</remarks>
        /// <example>なし</example>
        public void DrawDirect(byte[] data, float x, float y, float width, float height)
        {
            DrawDirect(data, x, y, width, height, null);
        }
        /// <summary>
        /// Draw DataMatrix object in image file output<br />
        /// 画像ファイル出力で バーコードを描く<br />
        /// imgFilePath is not null then output into the img file<br />
        /// </summary>
        /// <param name="data">コードデータ<br /></param>
        /// <param name="x">左上のｘ座標<br />
        ///left up corner the x coordinator <br /></param>
        /// <param name="y">左上のｙ座標<br />
        ///left up corner the  座標><br /></param>
        /// <param name="width">出力サイズ幅、単位mm<br />
        ///out type size width, unit: mm<br /></param>
        /// <param name="height">出力サイズ高さ、単位mm<br />
        ///out type size height, unit: mm<br /></param>
        /// <param name="imgFilePath">Output into this file<br />
        ///指定のファイルに描く</param>
        /// <remarks>
        /// this method is drawing adjust by width and height,the barcord image
        /// will breaking the original.
        /// </remarks>
        public void DrawDirect(byte[] data, float x, float y, float width, float height, string? imgFilePath)
        {
            pData = data;
            this.DrawDirect((string?)null, x, y, width, height, imgFilePath);
        }
        private void pDrawDirect()
        {
            // The trial and licence checks run before any canvas is created or anything is
            // encoded.
            if (cm.flgDateOut)
                throw (new Exception("試用期間が終了しています。")); 	// TrialLimitOver
            if (cm.flgStopLicense) // ce--28 停止されたライセンスを使用している場合
                throw (new Exception("ライセンス違反：停止されたライセンスを使用しないでください。")); 	// invalid license

            if (pImgFilePath != null) // 画像ファイル出力モードの場合
            {
                // In file mode a fresh surface of the truncated requested size is created, and the
                // symbol is drawn at its origin because pX and pY were set to 0.
                pG = new MauiGraphics((int)pWidth, (int)pHeight);
            }
            else
            {
                if (pAngle != 0)
                {
                    // The rotation pivots on the bottom-left corner of the target area. It is
                    // undone by RestoreState only when the angle is non-zero, so the two checks
                    // must stay matched.
                    pG.Rotate(pX, pY + pHeight, pAngle);
                }
            }
            if (pCode == "")
                return;
            bool[][] data;
            if (pCode != null)
                data = CalDataMatrix(pCode); // 2D用
            else
                data = CalDataMatrix(pData); // 2D用

            // A null result means the data did not fit the requested or any available symbol size.
            if (data == null)
            {
                throw new Exception("Length over!");
            }
            int size = data.Length;
            int col = data[0].Length;

            // モジュール幅は整数ドット、JustWidth指定時は小数のまま
            float pitchY = (int)(pHeight / col);
            float pitchX = (int)(pWidth / size);
            if (pJustWidth)
            {
                pitchY = pHeight / col;
                pitchX = pWidth / size;
            }
            // The smaller pitch is used for both axes, so modules stay square and the symbol fits
            // inside both width and height.
            pMinLinePitch = pitchY < pitchX ? pitchY : pitchX;
            // If the area gives less than one dot per module, truncation would leave a pitch of 0.
            // The fractional pitch is used instead so that something is still drawn.
            if (pMinLinePitch < 1)
                pMinLinePitch = Math.Min(pWidth / size, pHeight / col);

            float scale = 1;
            float a = pX * scale;
            float b = pY * scale;
            float c = pMinLinePitch * scale;   // 最小棒間隔

            int[] x = new int[size + 1];
            for (int i = 0; i <= size; i++)
            {
                // Edges are rounded from the exact position rather than by adding a rounded pitch,
                // so error does not build up along the row. With pitch 2.5 the edges are 0, 2, 5,
                // 8, 10 (Math.Round rounds halves to even), which gives module widths of 2, 3, 3,
                // 2.
                x[i] = (int)System.Math.Round((a + i * c));
            }
            int[] y = new int[col + 1];
            for (int i = 0; i <= col; i++)
            {
                y[i] = (int)System.Math.Round(b + i * c);
            }
            Util.BeginNoBlur(pG);
            for (int col2 = 0; col2 < col; col2++)
            {
                int b1 = y[col2];
                int b2 = y[col2 + 1];
                int bd = b2 - b1;
                // With a pitch below one dot, two neighbouring edges can round to the same value.
                // That row then has zero height and is skipped.
                if (bd <= 0) continue; // 補佐棒は飛ばす。

                for (int x1 = 0; x1 < size; x1++)
                {
                    // The outer index of data is the column (x) and the inner index is the row
                    // (y).
                    if (data[x1][col2])
                    {
                        int a1 = x[x1];
                        int a2 = x[x1 + 1];
                        int ad = a2 - a1;

                        if (ad > 0)
                        {
                            pG.FillRectangle(
                                _foreColor,
                                a1,
                                b1,
                                (ad + (int)Math.Max(0, System.Math.Floor(KuroBarChousei))),
                                (bd + (int)Math.Max(0, System.Math.Floor(KuroBarChousei)))
                            );
                        }
                    }
                }
            }
            Util.EndNoBlur(pG);
            // The trial mark spans the drawn symbol bounds taken from the rounded edges.
            Util.DrawTrialMark2D(pG, x[0], y[0], x[size] - x[0], y[col] - y[0]);
            if (pImgFilePath != null)
            {
                pG.SaveRotateImage(
                    pAngle,
                    pG.Context,
                    (int)(size * pMinLinePitch + KuroBarChousei),
                    (int)(col * pMinLinePitch + KuroBarChousei),
                    0,
                    pImgFilePath,
                    _imgFormat,
                    out _imageStream,
                    _backColor,
                    null
                    );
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
        /// Draw DataMatrix object grape in delicate<br />
        /// delicateにバーコード図形を描く<br />
        /// wideness is fixed and high is adjust,the code will breaking the original<br />
        /// </summary>
        /// <param name="code">コード<br /></param>
        /// <param name="x">左上のｘ座標<br /></param>
        /// <param name="y">左上のｙ座標<br /></param>
        /// <param name="minLinePitch">最小棒間隔、単位mm<br /></param>
        /// <remarks>
        /// wideness is fixed and high is adjust,the code will breaking the original<br />
        /// </remarks>
        public void DrawDelicate(string code, float x, float y, float minLinePitch)
        {
            DrawDelicate(code, x, y, minLinePitch, null);
        }

        /// <summary>
        /// Draw DataMatrix object in image file delicate<br />
        /// delicateに<br />
        /// wideness is fixed and high is adjust,the code will breaking the original<br />
        /// imgFilePath is not null then output into the img file<br />
        /// </summary>
        /// <param name="code">コード<br /></param>
        /// <param name="x">左上のｘ座標<br /></param>
        /// <param name="y">左上のｙ座標<br /></param>
        /// <param name="minLinePitch">最小棒間隔、単位mm<br /></param>
        /// <param name="imgFilePath">Output into this file<br />
        ///指定のファイルに描く</param>
        /// <remarks>
        /// dpi local value is valid in this Drawdelicate method.the dpi
        /// of drawing object will not change.<br />
        /// </remarks>
        public void DrawDelicate(string code, float x, float y, float minLinePitch, string? imgFilePath)
        {
            Common copy = null;
            pX = x;
            pY = y;
            pCode = code;
            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }
            if (pImgFilePath != null)
            {
                copy = cm.Clone();
                if (cm.dpi == 0)
                {
                    cm.dpi = 600;
                }
                pX = 0;
                pY = 0;
            }
            // The pitch is given in mm and drawn in pixels at the dpi of this call, even if that
            // is fractional; it is never derived from an area.
            pMinLinePitch = cm.CmTo(pG, minLinePitch / 10f);
            MauiGraphics savedG = pG;
            pDrawDelicate();
            if (pImgFilePath != null)
            {
                cm = copy;
                pG = savedG;
            }
        }

        /// <summary>
        /// Draw DataMatrix object grape in delicate<br />
        /// delicateにバーコード図形を描く<br />
        /// wideness is fixed and high is adjust,the code will breaking the original<br />
        /// </summary>
        /// <param name="data">コード<br /></param>
        /// <param name="x">左上のｘ座標<br /></param>
        /// <param name="y">左上のｙ座標<br /></param>
        /// <param name="minLinePitch">最小棒間隔、単位mm<br /></param>
        /// <remarks>
        /// wideness is fixed and high is adjust,the code will breaking the original<br />
        /// </remarks>
        public void DrawDelicate(byte[] data, float x, float y, float minLinePitch)
        {
            DrawDelicate(data, x, y, minLinePitch, null);
        }

        /// <summary>
        /// Draw DataMatrix object in image file delicate<br />
        /// delicateに<br />
        /// wideness is fixed and high is adjust,the code will breaking the original<br />
        /// imgFilePath is not null then output into the img file<br />
        /// </summary>
        /// <param name="data">コード<br /></param>
        /// <param name="x">左上のｘ座標<br /></param>
        /// <param name="y">左上のｙ座標<br /></param>
        /// <param name="minLinePitch">最小棒間隔、単位mm<br /></param>
        /// <param name="imgFilePath">Output into this file<br />
        ///指定のファイルに描く</param>
        /// <remarks>
        /// dpi local value is valid in this Drawdelicate method.the dpi
        /// of drawing object will not change.<br />
        /// </remarks>
        public void DrawDelicate(byte[] data, float x, float y, float minLinePitch, string? imgFilePath)
        {
            pData = data;
            DrawDelicate((string?)null, x, y, minLinePitch, imgFilePath);
        }

        private void pDrawDelicate()
        {
            if (cm.flgDateOut)
                throw (new Exception("試用期間が終了しています。")); 	// TrialLimitOver
            if (cm.flgStopLicense) // ce--28 停止されたライセンスを使用している場合
                throw (new Exception("ライセンス違反：停止されたライセンスを使用しないでください。")); 	// invalid license

            if (pCode == "")
                return;
            bool[][] data;
            if (pCode != null)
                data = CalDataMatrix(pCode); // 2D用
            else
                data = CalDataMatrix(pData); // 2D用

            if (data == null)
            {
                throw new Exception("Length over!");
            }
            // In this mode the canvas size follows from the pitch, truncated to whole dots. For
            // example, 24 modules at pitch 2.5 give 60.
            pWidth = (int)(data.Length * pMinLinePitch);
            pHeight = (int)(data[0].Length * pMinLinePitch);
            if (pImgFilePath != null)
            {
                pG = new MauiGraphics((int)pWidth, (int)pHeight);
            }
            else
            {
                if (pAngle != 0)
                {
                    // The rotation pivot uses the height computed just above, so that computation
                    // must come first.
                    pG.Rotate(pX, pY + pHeight, pAngle);
                }
            }

            int size = data.Length;
            int col = data[0].Length;

            float scale = 1;
            float a = pX * scale;
            float b = pY * scale;
            float c = pMinLinePitch * scale;   // 最小棒間隔

            int[] x = new int[size + 1];
            for (int i = 0; i <= size; i++)
            {
                x[i] = (int)System.Math.Round((a + i * c));
            }
            int[] y = new int[col + 1];
            for (int i = 0; i <= col; i++)
            {
                y[i] = (int)System.Math.Round(b + i * c);
            }
            Util.BeginNoBlur(pG);
            for (int col2 = 0; col2 < col; col2++)
            {
                int b1 = y[col2];
                int b2 = y[col2 + 1];
                int bd = b2 - b1;
                if (bd <= 0) continue; // 補佐棒は飛ばす。

                for (int x1 = 0; x1 < size; x1++)
                {
                    if (data[x1][col2])
                    {
                        int a1 = x[x1];
                        int a2 = x[x1 + 1];
                        int ad = a2 - a1;


                        if (ad > 0)
                        {
                            pG.FillRectangle(
                                _foreColor,
                                a1,
                                b1,
                                (ad + (int)Math.Max(0, System.Math.Floor(KuroBarChousei))),
                                (bd + (int)Math.Max(0, System.Math.Floor(KuroBarChousei)))
                            );
                        }
                    }
                }
            }
            Util.EndNoBlur(pG);
            Util.DrawTrialMark2D(pG, x[0], y[0], x[size] - x[0], y[col] - y[0]);
            if (pImgFilePath != null)
            {
                pG.SaveRotateImage(
                    pAngle, 
                    pG.Context, 
                    (int)(size * pMinLinePitch + KuroBarChousei), 
                    (int)(col * pMinLinePitch + KuroBarChousei), 
                    0, 
                    pImgFilePath,
                    _imgFormat,
                    out _imageStream,
                    _backColor,
                    null
                    );
            }
            else
            {
                if (pAngle != 0)
                {
                    pG.RestoreState();
                }
            }
        }
        private MemoryStream? _imageStream = null;

        public MemoryStream? ImageStream
        {
            get
            {
                return _imageStream;
            }
            set
            {
                _imageStream = value;
            }
        }
        /// <summary>
        /// Base64エンコードしたStringHTML出力可能
        /// </summary>
        /// <example>image/jpeg:&lt;IMG   SRCe="data:image/jpeg;base64,~~"&gt;</example>
        /// <example>image/png :&lt;IMG   SRCe="data:image/png;base64,~~"&gt;   </example>
        public string ImageBase64
        {
            get
            {
                // This is empty until a file-mode draw has filled _imageStream.
                if(_imageStream==null)
                {
                    return string.Empty;
                }
                else
                {
                    // The stream is rewound before its bytes are read, and ToArray returns the
                    // whole buffer either way.
                    _imageStream.Position = 0;
                    byte[] binaryImage = _imageStream.ToArray();
                    return Convert.ToBase64String(binaryImage);
                }
            }
        }
        public float ImgDpi
        {
            get
            {
                return cm.dpi;
            }
            set
            {
                cm.dpi = value;
            }
        }
        #region SVG出力
        public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
        {
            string svgContents = GenerateSVG(code, x, y, width, height);
            //SVG拡張子じゃない場合は追加
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) &&
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
                // An extension is added only when neither .svg nor .svgz is present. A .svgz name
                // still gets plain uncompressed text.
                filePath += ".svg";
            }
            // The file is written with a UTF-8 byte order mark, and any existing file is
            // overwritten.
            System.IO.File.WriteAllText(filePath, svgContents, Encoding.UTF8);

        }
        public void WriteSVG(string code, float x, float y, float moduleSize, string filePath)
        {
            // The code is encoded once here to learn the module count and again inside
            // GenerateSVG.
            var data = CalDataMatrix(code);
            if (data == null)
            {
                throw new Exception("Length over!");
            }
            // The size is built as the pitch times the module count, so GenerateSVG gets back
            // exactly moduleSize as its pitch.
            float width = moduleSize * data.Length;
            float height = moduleSize * data[0].Length;
            WriteSVG(code, x, y, width, height, filePath);

        }
        public string WriteSVGToString(string code, float x, float y, float width, float height)
        {
            string svgContents = GenerateSVG(code, x, y, width, height);
            return svgContents;
        }
        private string GenerateSVG(string code, float x, float y, float width, float height)
        {
            // An empty code or a non-positive size returns an empty string before the licence
            // checks and before any encoding.
            if (string.IsNullOrEmpty(code)) return string.Empty;
            if (width <= 0 || height <= 0) return string.Empty;

            if (cm.flgDateOut)
                throw (new Exception("試用期間が終了しています。")); 	// TrialLimitOver
            if (cm.flgStopLicense) // ce--28 停止されたライセンスを使用している場合
                throw (new Exception("ライセンス違反：停止されたライセンスを使用しないでください。")); 	// invalid license

            var data = CalDataMatrix(code);
            if (data == null)
            {
                throw new Exception("Length over!");
            }

            int size = data.Length;
            int col = data[0].Length;

            float moduleHeight = height / col;
            float moduleWidth = width  / size;
            // The smaller of the two fits is taken so that modules stay square. For example,
            // 100×60 for a 20×20 symbol gives a pitch of 3, which makes a 60×60 drawing.
            float bestModuleSize = (moduleHeight < moduleWidth) ? moduleHeight : moduleWidth;

            float write_width = bestModuleSize * size;
            float write_height = bestModuleSize * col;

            // SVGのサイズを決定
            float svgWidth = x + write_width;
            float svgHeight = y + write_height;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n",
                svgWidth, svgHeight);

            string backColorHex = Util.ColorToSvgString(_backColor);
            // The background covers the whole document, offset included, in BackColor.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n",
                svgWidth, svgHeight, backColorHex);

            string foreColorHex = Util.ColorToSvgString(_foreColor);

            // 描画ループ (1セルごとに <rect> を出力)
            for (int rowY = 0; rowY < col; rowY++)
            {
                for (int colX = 0; colX < size; colX++)
                {
                    if (data[colX][rowY])
                    {
                        float valX = colX * bestModuleSize + x;
                        float valY = rowY * bestModuleSize + y;

                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{2}\" fill=\"{3}\"/>\n",
                            valX, valY, bestModuleSize, foreColorHex);
                    }
                }
            }

            sb.Append(Util.GetTrialTextSvgElement2D(x, y, write_width, write_height));
            sb.AppendLine("</svg>");
            return sb.ToString();
        }
        #endregion
    }
}
