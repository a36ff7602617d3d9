using System;
using System.IO;

namespace Pelrira.BarCode.Skia
{
    // === QRCode.cs ===

    public class QRCode
    {
        // Variables of Component Properties
        private float pX, pY, pHeight, pWidth;

        private MauiGraphics pG = null;
        private float pMinLinePitch = 2.0f;
        private string pCode = "", stringEncoding, errorCorrect, encodeMode;
        private float pAngle = 0;
        private float _scale = 1;

        private string pFilePath = "";
        private Common cm = new Common();
        private int version, structureAppendN, structureAppendM, structureAppendParity;


        private SkiaSharp.SKEncodedImageFormat _imgFormat = SkiaSharp.SKEncodedImageFormat.Png;
        private string _imgFilePath = null;
        private string pImgFilePath = null;
        private MemoryStream _imageStream;
        private SkiaSharp.SKColor _backColor = SkiaSharp.SKColors.Transparent;
        private SkiaSharp.SKColor _foreColor = SkiaSharp.SKColors.Black;
        private float pKuroBarChousei = 0;
        private bool pJustWidth = false;
        private byte[] pData = null;


        /// Constructor for MAUI/Skia version
        public QRCode(SkiaSharp.SKCanvas canvas)
        {
            // Initialize MauiGraphics with the provided SKCanvas
            pG = new MauiGraphics(canvas);
            cm = new Common(); // Initialize Common
            // Canvas mode starts at 96 dpi. The image constructors start at 600.
            cm.dpi = 96f; // Default GDI+ equivalent DPI; can be overridden by user
            _imgFilePath = null;
            errorCorrect = "M"; encodeMode = "B"; version = 0; stringEncoding = "utf-8";
            structureAppendN = 0; structureAppendM = 0; structureAppendParity = 0;
        }



        /// <summary>
        /// The Constructor of the QRCode class(Direcct)
        /// </summary>
        /// <param name="imgFilePath">image FilePath</param>
        /// <param name="imgFormat">image format</param>
        /// <remarks></remarks>
        public QRCode(string imgFilePath, SkiaSharp.SKEncodedImageFormat imgFormat)
        {
            // The parameterless constructors pass "" as the path. Since "" is not null, those
            // instances render to an image instead of a canvas.
            errorCorrect = "M"; encodeMode = "B"; version = 0; stringEncoding = "utf-8";
            structureAppendN = 0; structureAppendM = 0; structureAppendParity = 0;
            cm = new Common();
            cm.dpi = 600f;
            _imgFilePath = imgFilePath;
            _imgFormat = imgFormat;
        }

        /// <summary>
        /// The Constructor of the QRCode class(Direcct)
        /// </summary>
        /// <param name="imgFormat">image format</param>
        /// <remarks></remarks>
        public QRCode(SkiaSharp.SKEncodedImageFormat imgFormat) : this("", imgFormat)
        {
        }

        /// <summary>
        /// The Constructor of the QRCode class(Direcct)
        /// </summary>
        /// <remarks></remarks>
        public QRCode() : this(SkiaSharp.SKEncodedImageFormat.Png)
        {
        }

        /// <summary>
        /// BackColor
        /// </summary>
        /// <value>The background color of the barcode picture</value>
        /// <returns>The background color of the barcode picture</returns>
        /// <remarks></remarks>
        public SkiaSharp.SKColor BackColor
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

        public SkiaSharp.SKColor ForeColor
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

        /// <summary>
        /// KuroBarChousei
        /// </summary>
        /// <value>dot adjust to black bar width</value>
        /// <returns>dot adjust to black bar width</returns>
        /// <remarks></remarks>
        public float KuroBarChousei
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
        /// BlackBarAdjusterByDot
        /// </summary>
        /// <value>adjust the printed bar width(black bar) (dot)</value>
        /// <returns>adjust the printed bar width(black bar) (dot)</returns>
        /// <remarks></remarks>
        public float BlackBarAdjusterByDot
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
        /// String_Encoding
        /// </summary>
        /// <value>String Encoding Number</value>
        /// <returns>String Encoding Number</returns>
        public string StringEncoding
        {
            get
            {
                return stringEncoding;
            }
            set
            {
                stringEncoding = value;
            }
        }

        /// <summary>
        /// error_correct
        /// </summary>
        /// <value>Error Correction Level</value>
        /// <returns>Error Correction Level</returns>
        public string ErrorCorrect
        {
            get
            {
                return errorCorrect;
            }
            set
            {
                errorCorrect = value;
            }
        }

        /// <summary>
        /// version
        /// </summary>
        /// <value>QRCode Version</value>
        /// <returns>QRCode Version</returns>
        public int Version
        {
            get
            {
                return version;
            }
            set
            {
                // Values outside 0..40 are ignored silently and the previous version is kept.
                if (value >= 0 && value <= 40)
                {
                    version = value;
                }
            }
        }
        /// <summary>
        ///  mode
        /// </summary>
        /// <value>QRCode Encode Mode: B, A, N</value>
        /// <returns>QRCode Encode Mode: B, A, N</returns>
        public string EncodeMode
        {
            get
            {
                return encodeMode;
            }
            set
            {
                encodeMode = value;
            }
        }



        /// <summary>
        /// Rotation Angle
        /// </summary>
        /// <value>rotation angle of the printed barcode, from 0 to 360</value>
        /// <returns>rotation angle of the printed barcode, from 0 to 360</returns>
        /// <remarks></remarks>
        public float RotateAngle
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
        /// JustWidth
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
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
        /// DrawScale
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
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

        /// <summary>
        /// ImageStream
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public MemoryStream ImageStream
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
        /// ImageBase64
        /// </summary>
        /// <value></value>
        /// <returns></returns>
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
                    // Reset stream position to ensure we read from the beginning
                    _imageStream.Position = 0;
                    // ToArray copies the whole buffer whatever Position is, so the reset above is
                    // not needed for this read.
                    byte[] bytes = _imageStream.ToArray();
                    return Convert.ToBase64String(bytes);
                }
            }
        }

        /// <summary>
        /// Image DPI
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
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


        /// <summary>
        /// 構造的連接のセット
        /// </summary>
        /// <param name="m">総シンボル数</param>
        /// <param name="n">シンボル番号</param>
        /// <param name="p">構造的連接数</param>
        /// <remarks></remarks>
        private void SetStructureAppend(int m, int n, int p)
        {
            // The values are stored only if all three are in range (n 2..16, m 1..16, parity
            // 0..255). Otherwise the call is ignored and the previous values stay.
            if (n > 1 && n <= 16 && m > 0 && m <= 16 && p >= 0 && p <= 255)
            {
                structureAppendM = m;
                structureAppendN = n;
                structureAppendParity = p;
            }
        }

        ///<summary>
        /// 構造的連接パリティーの算出
        /// </summary>
        /// <param name="originaldata"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        private int CalStructureappendParity(byte[] originaldata)
        {
            // This is the XOR of all data bytes. Example: {0x12, 0x34} gives 0x26. Data of zero or
            // one byte returns -1, which SetStructureAppend rejects because it requires 0..255.
            int c;
            int i = 0;
            int sap = 0;
            c = originaldata.Length;
            if (c > 1)
            {
                sap = 0;
                while (i < c)
                {
                    sap = sap ^ (originaldata[i] & 0xFF);
                    i++;
                }
            }
            else
            {
                sap = -1;
            }
            return sap;
        }


        /// <summary>
        /// Draw( QRCode QR Code)
        /// </summary>
        /// <param name="code">QR Code</param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="width">Barcode Image Width</param>
        /// <param name="height">Barcode Image Height</param>
        /// <remarks></remarks>
        public void Draw(string code, float x, float y, float width, float height)
        {
            Draw(code, x, y, width, height, null);
        }

        /// <summary>
        /// Print QR Code, and save Qr Cjode as an image file
        /// </summary>
        /// <param name="code">QR Code</param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="width">Barcode Image Width</param>
        /// <param name="height">Barcode Image Height</param>
        /// <param name="imgFilePath"></param>
        /// <remarks></remarks>
        public void Draw(string code, float x, float y, float width, float height, string imgFilePath)
        {
            // Draw always switches JustWidth on, and it stays on for later DrawDirect calls on
            // this instance.
            pJustWidth = true;
            DrawDirect(code, x, y, width, height, imgFilePath);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="width">Barcode Image Width</param>
        /// <param name="height">Barcode Image Height</param>
        /// <remarks></remarks>
        public void Draw(byte[] data, float x, float y, float width, float height)
        {
            Draw(data, x, y, width, height, null);
        }

        public void Draw(byte[] data, float x, float y, float width, float height, string imgFilePath)
        {
            pData = data;
            Draw((string)null, x, y, width, height, imgFilePath);
        }


        private void pDraw()
        {
            // License check: prevent drawing/encoding if unlicensed/expired
            if (cm.flgDateOut)
                throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense)
                throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            int pQuietZone = 1;

            if ((pImgFilePath != null))
            {
                pG = new MauiGraphics((int)pWidth, (int)pHeight);
            }
            else
            {
                if ((pAngle != 0))
                {
                    // To Garantee the given parameter X and Y are the start points of Top line.
                    pG.Rotate(pX, pY + pHeight, pAngle);
                }
            }

            // QRCODE 記号データ算出
            byte[] data;
            if ((pCode != null))
            {
                data = TextEncoding().GetBytes(pCode);
            }
            else
            {
                data = pData;
            }

            bool[][] qrresult = CalQrcode3(data);

            // The module size in pixels of the temporary image is the requested width per module
            // plus one. Example: 100 wide with 25 modules gives 5, so a 125-pixel image is drawn
            // and then scaled into 100.
            pQuietZone = (int)(pWidth / qrresult.Length) + 1;

            // Draw into temp
            MauiGraphics qrImage = new MauiGraphics((qrresult.Length * pQuietZone), (qrresult.Length * pQuietZone));

            // Draw each dark module into the temporary image
            for (int y = 0; y < qrresult.Length; y++)
            {
                for (int x = 0; x < qrresult.Length; x++)
                {
                    if (qrresult[x][y] == true)
                    {
                        qrImage.FillRectangle(ForeColor, x * pQuietZone, y * pQuietZone, pQuietZone + KuroBarChousei, pQuietZone + KuroBarChousei);
                    }
                }
            }

            var _trackbox = pG.DrawImage(qrImage, pX, pY, pWidth, pHeight, _imgFilePath, 0f);
            Util.DrawTrialMark2D(pG, pX, pY, pWidth, pHeight);

            if ((pImgFilePath != null))
            {
                pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, 0f, pImgFilePath, _imgFormat, out _imageStream, BackColor, _trackbox);
            }
            else
            {
                if ((pAngle != 0))
                {
                    pG.RestoreState();
                }
            }
        }

        /// <summary>
        ///  Draw( QRCode QR Code Delicate)
        /// </summary>
        /// <param name="code">QR Code</param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="minLinePitch">Barcode Image Cell size: minimum Cell unit pitch (mm)</param>
        public void DrawDelicate(string code, float x, float y, float minLinePitch)
        {
            DrawDelicate(code, x, y, minLinePitch, null);
        }

        public void DrawDelicate(string code, float x, float y, float minLinePitch, string imgFilePath)
        {
            Common tCm = null;
            pX = x;
            pY = y;
            pCode = code;
            pImgFilePath = _imgFilePath;

            if ((imgFilePath != null))
            {
                pImgFilePath = imgFilePath;
            }

            if ((pImgFilePath != null))
            {
                // The Common clone is restored after drawing, so the dpi default applied here
                // lasts only for this call.
                tCm = cm.Clone();
                if (cm.dpi == 0.0f)
                {
                    cm.dpi = 600f;
                }
                pX = 0;
                pY = 0;
            }
            // The pitch is given in mm and drawn in pixels at the dpi of this call.
            pMinLinePitch = cm.CmTo(pG, minLinePitch / 10f);

            MauiGraphics savedG = pG;
            pDrawDelicate();

            if ((pImgFilePath != null))
            {
                cm = tCm;
                pG = savedG;
            }
        }

        public void DrawDelicate(byte[] data, float x, float y, float minLinePitch)
        {
            DrawDelicate(data, x, y, minLinePitch, null);
        }

        public void DrawDelicate(byte[] data, float x, float y, float minLinePitch, string imgFilePath)
        {
            pData = data;
            DrawDelicate((string)null, x, y, minLinePitch, imgFilePath);
        }

        //Prevantion of Color Line in Magnification printing   
        //1.Using the constant Data size 
        //2.Using When the RASTER printer was used , the black and white dots are served by the continuation in one line.  
        //3.Magnification 
        //「3-1」the magnification sets 1001% at most 
        //「3-2」The magnification resets so that the number of data dots of the length per dot crosses one at an access of Kuronya, and burst once including the area which may be divided partially.    
        //「3-3」After resetting, draw in four sides by the clipping method for a burst unit.  
        private void pDrawDelicate()
        {
            // License check: prevent drawing/encoding if unlicensed/expired
            if (cm.flgDateOut)
                throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense)
                throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // QRCODE 記号データ算出
            byte[] data;
            if ((pCode != null))
            {
                data = TextEncoding().GetBytes(pCode);
            }
            else
            {
                data = this.pData;
            }

            bool[][] qrresult = CalQrcode3(data);

            // The surface and the rotation pivot take the symbol size from the pitch, as in
            // DataMatrix; DrawDelicate is given no width or height.
            pWidth = (int)(qrresult.Length * pMinLinePitch);
            pHeight = (int)(qrresult.Length * pMinLinePitch);
            if ((pImgFilePath != null))
            {
                pG = new MauiGraphics((int)pWidth, (int)pHeight);
            }
            else
            {
                if ((pAngle != 0))
                {
                    pG.Rotate(pX, pY + pHeight, pAngle);
                }
            }

            //Magnification
            float viewScale = 1;

            //line pitch
            int vLinePitch = (int)System.Math.Floor(pMinLinePitch * viewScale);

            //CellCount
            int xMax = qrresult.Length;
            int yMax = qrresult.Length;

            float vOriginX2 = (pX * viewScale);
            float vOriginY2 = (pY * viewScale);

            //Dot Unit Line
            float vDot2 = vLinePitch;
            int[] vPosL2 = new int[xMax + 1];
            int[] vPosH2 = new int[yMax + 1];

            int i;
            for (i = 0; i <= xMax; i++)
            {
                vPosL2[i] = (int)System.Math.Round(vOriginX2 + i * vDot2);
            }
            for (i = 0; i <= yMax; i++)
            {
                vPosH2[i] = (int)System.Math.Round(vOriginY2 + i * vDot2);
            }

            //Anti-Aliasing OFF (much worse on EPSON TM-P80II)
            Util.BeginNoBlur(pG);

            for (int yPos = 0; yPos < yMax; yPos++)
            {
                int vUnitY = vPosH2[yPos];
                int vNextY = vPosH2[yPos + 1];
                int vUnitBunLength = vNextY - vUnitY;
                if (vUnitBunLength <= 0)
                {
                }
                else
                {
                    for (int xpos = 0; xpos < xMax; xpos++)
                    {
                        if (qrresult[xpos][yPos] == true)
                        {
                            int vLeftBun = vPosL2[xpos];
                            int vRightBun = vPosL2[xpos + 1];
                            int vBunLength = vRightBun - vLeftBun;
                            if (vBunLength > 0)
                            {
                                // Negative KuroBarChousei is clamped to 0 here, so this path only
                                // ever widens dark modules.
                                pG.FillRectangle(ForeColor, vLeftBun, vUnitY, vBunLength + System.Math.Max(0, (int)System.Math.Floor(KuroBarChousei)), vUnitBunLength + System.Math.Max(0, (int)System.Math.Floor(KuroBarChousei)));
                            }
                        }
                    }
                }
            }

            Util.EndNoBlur(pG);

            Util.DrawTrialMark2D(pG, vPosL2[0], vPosH2[0], vPosL2[xMax] - vPosL2[0], vPosH2[yMax] - vPosH2[0]);

            if ((pImgFilePath != null))
            {
                // Scale Image to fit the given width and height
                pG.SaveRotateImage(pAngle, pG.Context, (int)(System.Math.Ceiling(qrresult.Length * pMinLinePitch * viewScale) + KuroBarChousei), (int)(System.Math.Ceiling(qrresult.Length * pMinLinePitch * viewScale) + KuroBarChousei), 0f, pImgFilePath, _imgFormat, out _imageStream, BackColor);
            }
            else
            {
                if ((pAngle != 0))
                {
                    pG.RestoreState();
                }
            }
        }

        /// <summary>
        /// Draw( QRCode QR Code Direct )
        /// </summary>
        /// <param name="code">QR Code</param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="width">Barcode Image Width</param>
        /// <param name="height">Barcode Image Height</param>
        /// <remarks></remarks>
        public void DrawDirect(string code, float x, float y, float width, float height)
        {
            DrawDirect(code, x, y, width, height, null);
        }

        /// <summary>
        /// Print QR Code, and save Qr Cjode as an image file
        /// </summary>
        /// <param name="code">QR Code</param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="width">Barcode Image Width</param>
        /// <param name="height">Barcode Image Height</param>
        /// <param name="imgFilePath">image file path</param>
        public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath)
        {
            Common tCm = null;
            pImgFilePath = _imgFilePath;

            if ((imgFilePath != null))
            {
                pImgFilePath = imgFilePath;
            }

            // Image output always draws from origin 0,0. The dpi may be forced to 600 for this
            // call only; the Common clone taken here is put back afterwards, so that default does
            // not persist.
            if ((pImgFilePath != null))
            {
                tCm = cm.Clone();
                if (cm.dpi == 0.0f)
                {
                    cm.dpi = 600f;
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
            // An empty string returns without drawing. A null code goes on and encodes pData,
            // which is how the byte[] overloads reach this path.
            if (pCode == "")
                return;

            MauiGraphics savedG = pG;
            pDrawDirect();

            if ((pImgFilePath != null))
            {
                cm = tCm;
                pG = savedG;
            }
            else
            {
            }
        }


        /// <summary>
        /// DrawDirect
        /// </summary>
        /// <param name="data"></param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="width">Barcode Image Width</param>
        /// <param name="height">Barcode Image Height</param>
        /// <remarks></remarks>
        public void DrawDirect(byte[] data, float x, float y, float width, float height)
        {
            DrawDirect(data, x, y, width, height, null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="width">Barcode Image Width</param>
        /// <param name="height">Barcode Image Height</param>
        /// <param name="imgFilePath">image file path</param>
        /// <remarks></remarks>
        public void DrawDirect(byte[] data, float x, float y, float width, float height, string imgFilePath)
        {
            // pData is kept after the call, but it is only read when the code passed is null.
            pData = data;
            DrawDirect((string)null, x, y, width, height, imgFilePath);
        }


        //Prevantion of Color Line in Magnification printing     
        //1.Using the constant Data size
        //2.Using When the RASTER printer was used , the black and white dots are served by the continuation in one line. 
        //3.Magnification 
        //「3-1」the magnification sets 1001% at most 
        //「3-2」The magnification resets so that the number of data dots of the length per dot crosses one at an access of Kuronya, and burst once including the area which may be divided partially.    
        //「3-3」After resetting, draw in four sides by the clipping method for a burst unit.
        private void pDrawDirect()
        {
            // License check: prevent drawing/encoding if unlicensed/expired
            if (cm.flgDateOut)
                throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense)
                throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // In image mode a fresh surface of the requested size replaces pG for this draw; the
            // public wrapper puts the constructor's canvas back afterwards.
            if ((pImgFilePath != null))
            {
                pG = new MauiGraphics((int)pWidth, (int)pHeight);
            }
            else
            {
                if ((pAngle != 0))
                {
                    // To Garantee the given parameter X and Y are the start points of Top line.
                    pG.Rotate(pX, pY + pHeight, pAngle); //  The rotation point is the begin of section line
                }
            }

            // QR_data
            byte[] data;
            if ((pCode != null))
            {
                data = TextEncoding().GetBytes(pCode);
            }
            else
            {
                data = pData;
            }
            bool[][] qrresult = CalQrcode3(data);

            // 線分ピッチ算出
            float dw = (int)(pHeight / qrresult.Length);
            float dh = (int)(pWidth / qrresult.Length);
            if (pJustWidth)
            {
                dw = pHeight / qrresult.Length;
                dh = pWidth / qrresult.Length;
            }
            pMinLinePitch = dw < dh ? dw : dh;
            // Truncation can yield 0 when there are more modules than units. Falling back to the
            // fractional pitch keeps modules from collapsing to nothing.
            if (pMinLinePitch < 1.0)
                pMinLinePitch = System.Math.Min(pWidth, pHeight) / qrresult.Length;

            //倍率の算出
            float viewScale = 1;

            //セル(コード語)のカウント
            int xMax = qrresult.Length;
            int yMax = qrresult.Length;

            float vOriginX2 = (pX * viewScale);
            float vOriginY2 = (pY * viewScale);

            float vDot2 = pMinLinePitch * viewScale;

            //Dot Unit Line
            int[] vPosL2 = new int[xMax + 1];
            int[] vPosH2 = new int[yMax + 1];

            int i;
            // Edges are rounded from the cumulative position, not from the previous edge.
            // Neighbouring modules therefore share an edge, with no gaps or overlaps, and widths
            // differ by at most one pixel. Example: pitch 4.76 gives edges 0, 5, 10, 14, 19.
            for (i = 0; i <= xMax; i++)
            {
                vPosL2[i] = (int)System.Math.Round(vOriginX2 + i * vDot2);
            }
            for (i = 0; i <= yMax; i++)
            {
                vPosH2[i] = (int)System.Math.Round(vOriginY2 + i * vDot2);
            }

            //Anti-Aliasing OFF (much worse on EPSON TM-P80II)
            Util.BeginNoBlur(pG);

            //Draw Barcode From Top Level
            for (int yPos = 0; yPos < yMax; yPos++)
            {
                //每行的上下边界
                int vUnitY = vPosH2[yPos];
                int vNextY = vPosH2[yPos + 1];
                int vUnitBunLength = vNextY - vUnitY; // 单元高度

                // 跳过高度为 0 的行
                if (vUnitBunLength <= 0)
                    continue;

                // 绘制每行的每个单元
                for (int xpos = 0; xpos < xMax; xpos++)
                {
                    if (qrresult[xpos][yPos])
                    {
                        int vLeftBun = vPosL2[xpos];
                        int vRightBun = vPosL2[xpos + 1];
                        int vBunLength = vRightBun - vLeftBun; // 单元宽度
                        if (vBunLength > 0)
                        {
                            // 绘制矩形（修正高度和宽度，避免重复位移）
                            pG.FillRectangle(ForeColor,
                                vLeftBun,
                                vUnitY,
                                vBunLength + (int)System.Math.Floor(KuroBarChousei),
                                vUnitBunLength + (int)System.Math.Floor(KuroBarChousei));
                        }
                    }
                }

            }

            Util.EndNoBlur(pG);

            Util.DrawTrialMark2D(pG, vPosL2[0], vPosH2[0], vPosL2[xMax] - vPosL2[0], vPosH2[yMax] - vPosH2[0]);

            if ((pImgFilePath != null))
            {
                // The saved image is the square symbol, sized ceil(count × pitch) plus the bar
                // adjustment. It is not the requested width/height.
                pG.SaveRotateImage(pAngle, pG.Context, (int)(System.Math.Ceiling(qrresult.Length * pMinLinePitch * viewScale) + KuroBarChousei), (int)(System.Math.Ceiling(qrresult.Length * pMinLinePitch * viewScale) + KuroBarChousei), 0f, pImgFilePath, _imgFormat, out _imageStream, BackColor);
            }
            else
            {
                if ((pAngle != 0))
                {
                    pG.RestoreState();
                }
            }
        }


        /// <summary>
        /// Draw( QRCode QR Code/Delicate/SVG )
        /// </summary>
        /// <param name="code">QR Code</param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="width">Barcode Image Width</param>
        /// <param name="height">Barcode Image Height</param>
        public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
        {
            string svg = GenerateSVG(code, x, y, width, height);
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) &&
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
                filePath = filePath + ".svg";
            }
            System.IO.File.WriteAllText(filePath, svg, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Draw QR Code as SVG (delicate mode) to the writer at (x,y) with module size.
        /// </summary>
        public void WriteSVG(string code, float x, float y, float moduleSize, string filePath)
        {
            // 元の処理を利用して SVG を生成

            byte[] code_buf = TextEncoding().GetBytes(code);
            // This encodes the data once only to learn the module count. GenerateSVG encodes it
            // again with the same settings, so width/count gives back exactly moduleSize.
            bool[][] qrresult = CalQrcode3(code_buf);

            if (qrresult == null || qrresult.Length == 0)
            {
                throw new Exception("QR code generation failed!");
            }

            // 计算出 QR 编码区域的宽度和高度
            float width = moduleSize * qrresult.Length;
            float height = moduleSize * qrresult.Length;

            WriteSVG(code, x, y, width, height, filePath);


        }

        /// <summary>
        /// Draw QR Code SVG string
        /// </summary>
        /// <param name="code">QR Code</param>
        /// <param name="x">draw QR Code left point.X</param>
        /// <param name="y">draw QR Code top point.Y</param>
        /// <param name="width">Barcode Image Width</param>
        /// <param name="height">Barcode Image Height</param>
        public string WriteSVGToString(string code, float x, float y, float width, float height)
        {
            return GenerateSVG(code, x, y, width, height);
        }

        private string GenerateSVG(string code, float x, float y, float width, float height)
        {
            // A null or empty code, or a non-positive size, yields an empty string and no
            // exception. WriteSVG then writes an empty file.
            if (string.IsNullOrEmpty(code)) return string.Empty;
            if (width <= 0 || height <= 0) return string.Empty;

            // 检查授权
            if (cm.flgDateOut)
                throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense)
                throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // 1️⃣ 计算 QRCode
            byte[] data = TextEncoding().GetBytes(code);
            bool[][] qr = CalQrcode3(data);

            // 2️⃣ 等比缩放，确保矩形缩进
            //   先算出可以画在 (width,height) 内的最大正方形边长
            float scaleByH = height / qr.Length;
            float scaleByW = width / qr.Length;
            float scale = scaleByH < scaleByW ? scaleByH : scaleByW;

            // 3️⃣ 输出尺寸包含起点偏移
            float actualSize = scale * qr.Length;  // 正方形实际尺寸
            // The canvas and viewBox start at 0,0, so the x/y offset is added to the size. This
            // keeps the offset symbol fully inside the drawing.
            float outputWidth = x + actualSize;
            float outputHeight = y + actualSize;

            // 4️⃣ 构建 SVG 字符串
            var sb = new System.Text.StringBuilder();

            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // InvariantCulture keeps '.' as the decimal point in coordinates. A comma-decimal
            // culture would produce invalid SVG numbers.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n", outputWidth, outputHeight);

            // 背景
            string bg = Util.ColorToSvgString(BackColor);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n", outputWidth, outputHeight, bg);

            // 黑块
            string fg = Util.ColorToSvgString(ForeColor);
            for (int row = 0; row < qr.Length; row++)
            {
                for (int col = 0; col < qr.Length; col++)
                {
                    // The pattern is indexed [column][row], so the outer loop walks rows and the
                    // inner loop walks columns.
                    if (qr[col][row])
                    {
                        float px = col * scale + x;
                        float py = row * scale + y;
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{2}\" fill=\"{3}\"/>\n", px, py, scale, fg);
                    }
                }
            }

            sb.Append(Util.GetTrialTextSvgElement2D(x, y, actualSize, actualSize));
            sb.AppendLine("</svg>");
            return sb.ToString();
        }



        /// <summary>
        /// A numeric StringEncoding such as "65001" is treated as a code page. Anything else is
        /// looked up as an encoding name.
        /// </summary>
        private System.Text.Encoding TextEncoding()
        {
            if (int.TryParse(stringEncoding, out int codePage))
            {
                return System.Text.Encoding.GetEncoding(codePage);
            }
            return System.Text.Encoding.GetEncoding(stringEncoding);
        }

        /// <summary>
        /// calculate qrcode
        /// </summary>
        /// <param name="qrcodeData"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        private bool[][] CalQrcode3(byte[] qrcodeData)
        {
            QR qr = new QR();
            qr.EncodeMode = encodeMode;
            qr.QRSetVersion = (QR.QRVersions)version;
            // Matching is case-sensitive. "l", or any unknown level, falls back to Medium.
            switch (errorCorrect)
            {
                case "L":
                    {
                        qr.QRSetECCRate = QR.QRECCRates.Low7Percent;
                        break;
                    }
                case "M":
                    {
                        qr.QRSetECCRate = QR.QRECCRates.Medium15Percent;
                        break;
                    }
                case "Q":
                    {
                        qr.QRSetECCRate = QR.QRECCRates.Quality25Percent;
                        break;
                    }
                case "H":
                    {
                        qr.QRSetECCRate = QR.QRECCRates.HighQuality30Percent;
                        break;
                    }
                default:
                    {
                        qr.QRSetECCRate = QR.QRECCRates.Medium15Percent;
                        break;
                    }
            }
            qr.MakeArr(qrcodeData);

            // Return the QR pattern
            return qr.patt;
        }



    }
}
