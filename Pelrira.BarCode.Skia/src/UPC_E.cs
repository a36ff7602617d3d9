/*
 * Renders a UPC-E bar code as filled rectangles on a SkiaSharp canvas, as an encoded image that
 * ends up in ImageStream, or as SVG markup. Each public draw call stores its arguments in fields
 * (pX, pY, pWidth, pHeight, pCode, pMinLineWidth, pImgFilePath), and the private routine it calls
 * reads them back, so those fields carry the per-call state. Each drawing routine first checks two
 * flags on cm and throws if either is set. It then reduces a 6-, 7- or 8-digit code to six digits,
 * computes the check digit and compares it with one that was supplied. Finally it lays out 51
 * modules: a 3-module start guard, six 7-module digits and a 6-module end guard. A non-null file
 * path, from the constructor or from the call, selects image mode: the call draws into a fresh
 * MauiGraphics and a cloned cm, and puts the saved ones back after drawing.
 */
using System;
using System.IO;
using Pelrira.BarCode.Skia;

namespace Pelrira.BarCode.Skia
{
  /// <summary>
  /// The canvas constructor draws straight onto the given SKCanvas at 96 dpi. The other
  /// constructors leave pG null and use 600 dpi, and their path is "" rather than null, so every
  /// draw call on them goes through image mode.
  /// </summary>
  public class UPC_E :IBarCodeSkia
	{
    private float pHeight;
    private float pWidth;
    private string pFilePath;
    private const float TEXTMARGIN_X = 0.5f;
    /// <summary>
    /// Filled through the out parameter of SaveRotateImage at the end of each image-mode draw.
    /// Canvas-mode draws do not assign it.
    /// </summary>
    private System.IO.MemoryStream _imageStream;
    private MauiGraphics pG = null;

    private PelriraFont pFont = null;
    /// <summary>
    /// Font size after PelriraFont.FontScale. Text layout passes it through cm.PointTo and
    /// subtracts it from the span when spacing digits. It stays at 12 × FontScale until TextFont is
    /// set.
    /// </summary>
    private float sizeinPoint = 12 * PelriraFont.FontScale;
    /// <summary>
    /// Width of one module. DrawDelicate sets it from its argument; DrawDirect resets it to 1 and
    /// then replaces it with the value computed in the first pass of pDrawDirect.
    /// </summary>
    private float pMinLineWidth = 2;
    private string pCode = "";
    private float pX = 0;
    private float pY = 0;
    private bool pTw = true;
    /// <summary>
    /// When true, digits are spaced evenly and both the guard-bar extension below the bars and the
    /// image side margin become 0. When false, the text is split around the guards.
    /// </summary>
    private bool pKintou = false;
    private float pAngle = 0;
    private float _scale = 1.0f;
    /// <summary>
    /// Supplies dpi, the unit conversions and the two flags checked before drawing. Image-mode
    /// calls clone it before changing dpi and assign that clone back after drawing, so the dpi
    /// change does not outlive the call.
    /// </summary>
    private Common cm = new Common();
    private float pKuroBarChousei = 0.0f;
    private float pShiroBarChousei = 0.0f;
    private string _imgFilePath = null;
    /// <summary>
    /// Target path for the current call: the path argument when it is non-null, otherwise
    /// _imgFilePath. Null means draw on the canvas held in pG.
    /// </summary>
    private string pImgFilePath = null;
    private SkiaSharp.SKEncodedImageFormat _imgFormat = SkiaSharp.SKEncodedImageFormat.Png;
    private SkiaSharp.SKColor _backColor = SkiaSharp.SKColors.Transparent;
    private SkiaSharp.SKColor _foreColor = SkiaSharp.SKColors.Black;

    /// <summary>
    /// In pDrawDirect, false truncates the computed module width to a whole number and uses 3× for
    /// wide elements when that number is odd. True keeps the fractional width so the symbol fills
    /// the requested width exactly.
    /// </summary>
    private bool pJustWidth = false;

    /// <summary>
    /// Maui Graphics CanvasをそのままDrawDirect用キャンバスとして扱い ImageStreamは作られない
    /// </summary>
    /// <param name="canvas"></param>
    public UPC_E(SkiaSharp.SKCanvas canvas)
    {
      pG = new MauiGraphics(canvas);
      cm = new Common();
      // 96 dpi is the unit basis for the cm/point conversions used on the caller's canvas.
      cm.dpi = 96.0f;
      _imgFilePath = null;
    }

    /// <summary>
    /// ImageStreamに書き込む
    /// </summary>
    /// <param name="imgFilePath"></param>
    /// <param name="imgFormat"></param>
    public UPC_E(string imgFilePath, SkiaSharp.SKEncodedImageFormat imgFormat)
    {
      cm = new Common();
      // Image output defaults to 600 dpi. ImgDpi can change this before drawing.
      cm.dpi = 600.0f;
      _imgFilePath = imgFilePath;
      _imgFormat = imgFormat;
    }

    /// <summary>
    /// Passes "" rather than null, so instances built this way always render in image mode.
    /// </summary>
    public UPC_E(SkiaSharp.SKEncodedImageFormat imgFormat) : this("", imgFormat) { }
    public UPC_E() : this(SkiaSharp.SKEncodedImageFormat.Png) { }

    public SkiaSharp.SKColor BackColor
    {
      get { return _backColor; }
      set { _backColor = value; }
    }
    public SkiaSharp.SKColor ForeColor
    {
      get { return _foreColor; }
      set { _foreColor = value; }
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
		
    public PelriraFont TextFont
    {
      get { return pFont; }
      set 
      { 
        pFont = value; 
        // Reads pFont.Size straight away, so assigning null throws a NullReferenceException before
        // the font is stored.
        sizeinPoint = pFont.Size * PelriraFont.FontScale;
      }
    }

    public float RotateAngle
    {
      get { return pAngle; }
      set { pAngle = value; }
    }

    /// <summary>
    /// デフォルトが false、DrawDirectで width（幅を完全一致させる＝デフォルト） と Height（高さを指定） 扱い
    /// 最小線幅は固定 で width（長さ指定） と height（高さ指定）になる
    /// アプリで多少の誤差を吸収できるならtrue推奨
    /// </summary>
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

    /// <summary>
    /// 黒バーの濃さの調整（ドット単位で指定: 小数指定可: 負=黒バー細く 正=黒バー太く）
    /// </summary>
    public float KuroBarChousei
    {
      get { return pKuroBarChousei; }
      set { pKuroBarChousei = value; }
    }

    /// <summary>
    /// 黒バーの濃さの調整（ドット単位で指定: 小数指定可: 負=黒バー細く 正=黒バー太く）
    /// </summary>
    public float BlackBarAdjusterByDot
    {
      // Same backing field as KuroBarChousei, so setting either name changes both.
      get { return pKuroBarChousei; }
      set { pKuroBarChousei = value; }
    }

    /// <summary>
    /// 白バーの濃さの調整（ドット単位で指定: 小数指定可: 負=白バー太く 正=白バー細く）
    /// </summary>
    public float ShiroBarChousei
    {
      get { return pShiroBarChousei; }
      set { pShiroBarChousei = value; }
    }

    /// <summary>
    /// 白バーの濃さの調整（ドット単位で指定: 小数指定可: 負=白バー太く 正=白バー細く）
    /// </summary>
    public float WhiteBarAdjusterByDot
    {
      // Same backing field as ShiroBarChousei. In the drawing code each white module is advanced
      // by pMinLineWidth plus this value.
      get { return pShiroBarChousei; }
      set { pShiroBarChousei = value; }
    }

    /// <summary>
    /// パフォーマンス向上目的でメモリストリームを利用するため
    /// </summary>
    public MemoryStream ImageStream
    {
      get { return _imageStream; }
      set { _imageStream = value; }
    }

    /// <summary>
    /// ImageStreamをBase64に変換 渡すが時点でバーコードの描画を完了しておく事
    /// </summary>
    public string ImageBase64
    {
      get { 
        if( _imageStream == null)
          return string.Empty;
        else
        {
          // ToArray copies the whole buffer whatever Position holds. Rewinding to 0 leaves the
          // stream ready for a caller that reads it afterwards.
          _imageStream.Position = 0;
          byte[] bytes = _imageStream.ToArray();
          return Convert.ToBase64String(bytes);
        }
      }
    }

    /// <summary>
    /// 画像出力時の解像度 default 600
    /// 解像度 dpi （dots per inch）
    /// https://ja.wikipedia.org/wiki/DPI
    /// </summary>
    public float ImgDpi 
    {
      // Stored on cm. Image-mode draws restore cm from a clone taken at call time, so a value set
      // here before a draw stays in effect after it.
      get { return cm.dpi; }
      set { cm.dpi = value; }
    }
    
    public void Draw(string code, float x, float y, float width, float height)
		{
      Draw(code, x, y, width, height, (string)null);
    }

    public void Draw(string code, float x, float y, float width, float height, string imgFilePath)
    {
      // Sets the field for good, so later DrawDirect calls on this instance also keep fractional
      // module widths.
      pJustWidth = true;
      DrawDirect(code, x, y, width, height, imgFilePath);
    }

    /// <summary>
    /// Raster path that draws in fixed 4-unit modules onto a separate canvas _g, then scales that
    /// canvas into pWidth by pHeight through pG.DrawImage. Digit positions for the text are scaled
    /// with the same pWidth/x ratio.
    /// </summary>
    private void pDraw()
		{
			if(cm.flgDateOut)
        throw new Exception("試用期間が終了しています。");
			if(cm.flgStopLicense)
				throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

			string chk = "";
      float markin = 0;
			string fig = pCode;
      float extraHeight = 0;
      // Image mode: text height is reserved below the bars (12, or the font size), and the output
      // canvas is widened by markin on both sides.
      if(this.pImgFilePath != null)
			{
        if (TextWrite)
        {
          extraHeight = 12;
          if (this.pFont != null) extraHeight = this.pFont.Size;
        }

        if (this.pTw && !this.pKintou)
        {
          markin = cm.CmTo(pG, TEXTMARGIN_X);
        }
        this.pG = new MauiGraphics((int)(this.pWidth) + (int)markin * 2, (int)(this.pHeight + extraHeight));
			}

      if(!cm.IsNumeric(fig))
      {
        throw new errUPC_EBadChar();
      }

      // Normalises the code to six digits in fig. Six digits are used as given. Seven digits drop
      // the first. Eight digits drop the first and keep the last in sc as a supplied check digit,
      // e.g. "01234565" gives fig "123456" and sc "5". The text always starts with "0", whatever
      // the input's first digit.
      string sc = "";
      if (fig.Length == 6)
      {
      }
      else if (fig.Length == 7)
      {
        fig = fig.Substring(1, 6);
      }
      else if (fig.Length == 8)
      {
        sc = fig.Substring(7, 1);
        fig = fig.Substring(1, 6);
      }
      else
      {
        throw new errUPC_EBadLen();
      }
      chk = "0" + fig;

      CheckDigit cd = new CheckDigit();
      // The check digit is computed over "0" plus the six digits. An empty result throws
      // errUPC_E_BadCodeForCheckDigit, and a supplied digit that differs throws
      // errUPC_ECheckDigit.
      string chk1 = cd.Modulus10W3_UPC_E(chk.Substring(0, 7));
      if (chk1 == "")
      {
        throw new errUPC_E_BadCodeForCheckDigit();
      }
      if (sc != "")
      {
        if (sc != chk1)
          throw new errUPC_ECheckDigit();
      }

      chk = "0" + fig + chk1;
      // Only canvas mode rotates here, about the bar code's bottom-left corner (pX, pY + pHeight).
      // Image mode passes pAngle to SaveRotateImage instead.
      if (pAngle != 0 && pImgFilePath == null)
      {
        pG.Rotate(pX, pY + pHeight, pAngle);
      }

      float h = pHeight;

      // GeneralCode
      int gNo = int.Parse(chk1);
      // gNo, the check digit, indexes aG. Bits 5 down to 0 of aG[gNo] pick, for digits 0 to 5 in
      // turn, row 1 of aCode when set or row 0 when clear.
      int[] aG = { 0x7, 0xB, 0xD, 0xE, 0x13, 0x19, 0x1C, 0x15, 0x16, 0x1A }; // GeneralCode:"0"-"9";
      // Each entry is read as seven bits from 0x40 down to 0x01, one bit per module; a set bit is
      // a black module.
      int[,] aCode = { { 0x27, 0x33, 0x1B, 0x21, 0x1D, 0x39, 0x05, 0x11, 0x09, 0x17 }, { 0x0D, 0x19, 0x13, 0x3D, 0x23, 0x31, 0x2F, 0x3B, 0x37, 0x0B } };
      int iG;

      // Only barWidth[0] (4 units per module) is used when laying out this path.
      float k = 4;
      float m = 10;
      float[] barWidth = new float[] { k, m };

      ///// 余白分の長さ
      float x = 0;

      float bottomMarge = 0f;
      MauiGraphics _g = null;
      float[] hosei;
      int jj;
      float[] kanritu;
      MemoryStream imgStream;

      // Measures the symbol in units: 3 guard modules + 6 × 7 digit modules + 6 end modules, each
      // 4 wide, giving x = 12 + 168 + 24 = 204. That becomes the width of the _g canvas.
      for (int i = 0; i < 3; i++)
      {
        x += barWidth[0];
      }
      for (int i = 0; i < fig.Length; i++)
      {
        for (int j = 0; j < 7; j++)
        {
          x += barWidth[0];
        }
      }
      for (int i = 0; i < 6; i++)
      {
        x += barWidth[0];
      }

      ///////////
      // 描画用の再キャンバス作成
      if (!this.pKintou)
      {
        // Guard bars are drawn 0.2 cm longer than the digit bars unless TextKintou is on.
        bottomMarge = cm.CmTo(pG, 0.2f);
      }
      else
      {
        bottomMarge = 0;
      }

      _g = new MauiGraphics((int)x, (int)(h + bottomMarge));

      x = 0;
      // hosei gets one more slot than chk has characters. It is filled only when split text is
      // drawn: the left-text offset, the start of each of the six digits, and the end position.
      hosei = new float[chk.Length + 1];
      jj = 0;
      kanritu = new float[4];

      // kanritu holds the left-text offset, the end of the start guard, the end of the digits and
      // the end of the symbol, all in _g units. The text code scales these by pWidth/x.
      kanritu[0] = x - cm.CmTo(_g, TEXTMARGIN_X);
      if (this.pTw && !this.pKintou)
      {
        hosei[jj++] = (x - cm.CmTo(_g, TEXTMARGIN_X)); // テキスト配置補正
      }

      // Start guard: modules 0 and 2 are black, module 1 is left blank, each 4 units wide.
      for (int i = 0; i < 3; i++)
      {
        int j = 0;
        if (i % 2 == 0)
        {
          _g.FillRectangle(_foreColor, new RectangleF(x, 0, barWidth[0], h + bottomMarge));
        }
        x += barWidth[j];
      }

      kanritu[1] = x;
      iG = 0x20;
      // x is reset to 0 above, so positions here start at 12 after the guard.
      for (int i = 0; i < fig.Length; i++)
      {
        if (this.pTw && !this.pKintou)
        {
          hosei[jj++] = x;
        }
        int j = 0;
        if ((aG[gNo] & (iG >> i)) != 0)
        {
          j = 1;
        }
        int pitch = int.Parse(fig.Substring(i, 1));
        // Runs of set bits accumulate in c and are drawn as one rectangle at the first clear bit,
        // which also advances past that white module. For seven bits reading 0011010 from the top,
        // x moves 2 modules, a 2-module bar is drawn, x moves 3, a 1-module bar is drawn at the
        // last bit, and x ends 7 modules (28 units) on.
        int k2 = 0x40;
        int c = 0;
        for (int i2 = 0; i2 < 7; i2++)
        {
          if ((aCode[j, pitch] & (k2 >> i2)) != 0)
          {
            c++;
          }
          else if (c != 0)
          {
            _g.FillRectangle(_foreColor, new RectangleF(x, 0, barWidth[0] * c, h));
            x += (barWidth[0] * c) + barWidth[0];
            c = 0;
          }
          else
          {
            x += barWidth[0];
          }
        }
        // Flushes a run that reaches the seventh bit, since no clear bit followed it to trigger
        // the draw.
        if (c != 0)
        {
          _g.FillRectangle(_foreColor, new RectangleF(x, 0, barWidth[0] * c, h));
          x += barWidth[0] * c;
        }
      }

      ///// END
      kanritu[2] = x;
      // End guard: odd indices 1, 3 and 5 are black, giving white-black-white-black-white-black,
      // each 4 units wide.
      for (int i = 0; i < 6; i++)
      {
        int j = 0;
        if (i % 2 != 0)
        {
          _g.FillRectangle(_foreColor, new RectangleF(x, 0, barWidth[0], h + bottomMarge));
        }
        x += barWidth[j];
      }

      if (this.pTw && !this.pKintou)
      {
        hosei[jj++] = x + cm.CmTo(_g, 0.0625f); // 最後の終了位置
      }
      kanritu[3] = x;

      // Scales the 204-unit-wide _g into pWidth - markin, offset by markin. In image mode the
      // returned stream is handed to SaveRotateImage.
      imgStream = pG.DrawImage(_g, pX + markin, pY, pWidth - markin, pHeight, _imgFilePath, markin);
      // h becomes pHeight rounded to a whole number. The text y positions then multiply by pHeight
      // / h to undo that rounding.
      h = Convert.ToInt32(pHeight);

      if (this.pTw)
      {
        // The digit gap is the scaled width of the digit area, less the font size and 0.1 cm,
        // divided by 4.9. Dividing by 4.9 rather than 5 widens each gap slightly: a 100-unit span
        // gives 20.41 per gap, and the sixth digit lands at 102.04.
        if (!this.pKintou)
        {
          // 枠付き
          float distance = ((kanritu[2] - kanritu[1]) * ((pWidth - markin) / x) - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / 4.9f;
          pG.DrawString(chk.Substring(0, 1), pFont, _foreColor, pX - cm.CmTo(pG, TEXTMARGIN_X) + markin, pY + (h - cm.CmTo(pG, 0.16f)) * pHeight / h);
          for (int i = 0; i < 6; i++)
          {
            pG.DrawString(chk.Substring(i + 1, 1), pFont, _foreColor, pX + markin * 1.2f + kanritu[1] * (pWidth / x) + i * distance, pY + (h - cm.CmTo(pG, 0.16f)) * pHeight / h);
          }
          pG.DrawString(chk.Substring(7, 1), pFont, _foreColor, pX + markin + kanritu[3] * (pWidth / x) + cm.CmTo(pG, 0.16666667f), pY + (h - cm.CmTo(pG, 0.16f)) * pHeight / h);
        }
        else
        {
          // 文字描画 均等表示
          float distance = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (chk.Length - 1);
          for (int i = 0; i < chk.Length; i++)
          {
            pG.DrawString(chk.Substring(i, 1), pFont, _foreColor, pX + i * distance + cm.CmTo(pG, 0.05f), pY + (h + cm.CmTo(pG, 0.01f)) * pHeight / h);
          }
        }
      }

      // Called after the bars and text, so whatever it draws sits on top of them, and before the
      // image is saved.
      Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

      if(this.pImgFilePath != null)
      {
        // Image mode writes the canvas, rotated by pAngle, to pImgFilePath in _imgFormat and
        // stores the result in _imageStream.
        pG.SaveRotateImage(pAngle, pG.Context, pWidth + markin * 2, pHeight, extraHeight, pImgFilePath, this._imgFormat, out _imageStream, _backColor, imgStream);
      }
      else if(pAngle != 0)
      {
        pG.RestoreState();
      }
    }

    ///////////////////////////////////////////////////
    // Draw : 標準べた塗り描画
    // x : 左上のx位置を指定　（余白値等は含まない）
    // y : 左上のｙ位置を指定　（余白値等は含まない）
    // minLineWidth : 最小バーの長さ 
    // height : バーの長さを指定
    ///////////////////////////////////////////////////
    public void DrawDelicate(string code, float x, float y, float minLineWidth, float height)
    {
      // Draws with an explicit module width instead of fitting a requested width, so the symbol is
      // 51 modules plus bar adjustments wide.
      DrawDelicate(code, x, y, minLineWidth, height, (string)null);
    }

    public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath)
    {
      Common cc = null;
      pX = x;
      pY = y;
      pCode = code;
      pMinLineWidth = minLineWidth;
      pHeight = height;

      // A path given to the call overrides the constructor path for this call only; pImgFilePath
      // is recomputed on every call.
      pImgFilePath = this._imgFilePath;
      if(imgFilePath != null)
      {
        pImgFilePath = imgFilePath;
      }
      // Image mode draws from the origin of its own canvas, so the caller's x and y are ignored,
      // and dpi falls back to 600 when it is 0.
      if(pImgFilePath != null)
      {
        cc = cm.Clone();
        if(cm.dpi == 0)
        {
          cm.dpi = 600.0f;
        }
        pX = 0;
        pY = 0;
      }

      // pDrawDelicate replaces pG with an image canvas in image mode. The caller's canvas and the
      // cloned cm are put back only after a normal return.
      MauiGraphics savedG = pG;
      pDrawDelicate();
      if(pImgFilePath != null)
      {
        cm = cc;
        pG = savedG;
      }
    }

    private void pDrawDelicate()
    {
      if(cm.flgDateOut)
        throw new Exception("試用期間が終了しています。");
      if(cm.flgStopLicense)
        throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

      string chk = "";
      float markin = 0;
      string fig = pCode;
      float extraHeight = 0;
      if(this.pImgFilePath != null)
      {
        if (TextWrite)
        {
          extraHeight = 12;
          if (this.pFont != null) extraHeight = this.pFont.Size;
        }

        // With TextKintou on, markin is 0, so minLineWidth 20 gives 51 × 20 = 1020 and the canvas
        // is still 1024 wide. minLineWidth 30 gives 1530.
        if (!this.pKintou)
        {
          markin = cm.CmTo(pG, TEXTMARGIN_X);
        }

        // The canvas is at least 1024 wide and is widened to the 51 modules and margins; codes
        // taller than 1024 are clipped.
        this.pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling(markin * 2 + 51 * (pMinLineWidth + Math.Max(0, Math.Max(KuroBarChousei, ShiroBarChousei))))), 1024);
      }

      if(!cm.IsNumeric(fig))
      {
        throw new errUPC_EBadChar();
      }

      string sc = "";
      if (fig.Length == 6)
      {
      }
      else if (fig.Length == 7)
      {
        fig = fig.Substring(1, 6);
      }
      else if (fig.Length == 8)
      {
        sc = fig.Substring(7, 1);
        fig = fig.Substring(1, 6);
      }
      else
      {
        throw new errUPC_EBadLen();
      }
      chk = "0" + fig;

      CheckDigit cd = new CheckDigit();
      string chk1 = cd.Modulus10W3_UPC_E(chk.Substring(0, 7));
      if (chk1 == "")
      {
        throw new errUPC_E_BadCodeForCheckDigit();
      }
      if (sc != "")
      {
        if (sc != chk1)
          throw new errUPC_ECheckDigit();
      }

      chk = "0" + fig + chk1;
      if (pAngle != 0 && pImgFilePath == null)
      {
        pG.Rotate(pX, pY + pHeight, pAngle);
      }

      // GeneralCode
      int gNo = int.Parse(chk1);
      int[] aG = { 0x7, 0xB, 0xD, 0xE, 0x13, 0x19, 0x1C, 0x15, 0x16, 0x1A }; // GeneralCode:"0"-"9";
      int[,] aCode = { { 0x27, 0x33, 0x1B, 0x21, 0x1D, 0x39, 0x05, 0x11, 0x09, 0x17 }, { 0x0D, 0x19, 0x13, 0x3D, 0x23, 0x31, 0x2F, 0x3B, 0x37, 0x0B } };

      float kuroAdjust = this.KuroBarChousei;
      // A black module is pMinLineWidth + KuroBarChousei wide and a white module is pMinLineWidth
      // + ShiroBarChousei. With minLineWidth 2 and adjustments 0.5 and 0, black modules are 2.5
      // and white modules are 2.
      float k = this.pMinLineWidth + kuroAdjust;
      float m = this.pMinLineWidth * 2.5f + kuroAdjust;

      float shiroAdjust = this.ShiroBarChousei;
      float n = this.pMinLineWidth + shiroAdjust;
      float o = this.pMinLineWidth * 2.5f + shiroAdjust;

      // When pMinLineWidth is not even, the wide entries use 3× instead of 2.5×, so minLineWidth 3
      // gives 9. Only entries 0 and 2 position the bars below.
      if (this.pMinLineWidth % 2 != 0)
      {
        m = this.pMinLineWidth * 3 + kuroAdjust;
        o = this.pMinLineWidth * 3 + shiroAdjust;
      }

      float[] barWidth = new float[] { k, m, n, o };
      // {最小黒バー, 最小黒バー×2.5, 最小白バー, 最小白バー×2.5}

      float x = this.pX;
      float w = 1;

      ///// ガードバーの延長分
      float bottomMarge = 0.0f;
      // Guard bars extend 0.22 cm below the digit bars unless TextKintou is on.
      if (!this.pKintou)
      {
        bottomMarge = cm.CmTo(this.pG, 0.22f);
      }
      else
      {
        bottomMarge = 0;
      }

      if (this.pTw && !this.pKintou)
      {
        // The leading "0" is drawn half a centimetre left of the start guard, before any bars.
        pG.DrawString(chk.Substring(0, 1), pFont, _foreColor, x * w - cm.CmTo(pG, TEXTMARGIN_X) + markin, pY + pHeight + cm.CmTo(pG, 0.01f));
      }

      // Start guard: black at even indices with the black width, white at index 1 with the white
      // width, so adjustments shift everything after it.
      for (int i = 0; i < 3; i++)
      {
        int j = 0;
        int k2 = 2;
        if (i % 2 == 0)
        {
          pG.FillRectangle(_foreColor, new RectangleF(x + markin, pY, barWidth[j], pHeight + bottomMarge));
        }
        if (i % 2 == 0)
          x += barWidth[j];
        else
          x += barWidth[k2];
      }

      // aa is where the six middle digits' text starts: the end of the start guard plus
      // cm.ToCm(pG, 20).
      float aa = x * w + cm.ToCm(pG, 20);
      int iGeneral = 0x20;
      for (int i = 0; i < fig.Length; i++)
      {
        int j = 0;
        if ((aG[gNo] & (iGeneral >> i)) != 0)
        {
          j = 1;
        }
        int pitch = int.Parse(fig.Substring(i, 1));
        int k2 = 0x40;
        int c = 0;
        for (int i2 = 0; i2 < 7; i2++)
        {
          if ((aCode[j, pitch] & (k2 >> i2)) != 0)
          {
            c++;
          }
          else if (c != 0)
          {
            // Black runs use the black module width times the run length. The clear bit that ends
            // the run advances one white module.
            pG.FillRectangle(_foreColor, new RectangleF(x + markin, pY, barWidth[0] * c, pHeight));
            x = x + (barWidth[0] * c) + barWidth[2];
            c = 0;
          }
          else
          {
            x = x + barWidth[2];
          }

        }
        if (c != 0)
        {
          pG.FillRectangle(_foreColor, new RectangleF(x + markin, pY, barWidth[0] * c, pHeight));
          x = x + (barWidth[0] * c);
        }
      }
      float bb = x * w;
      if (this.pTw && !this.pKintou)
      {
        // Spreads six digits over the span between aa and the end of the digit bars, less the font
        // size and 0.1 cm. The divisor 4.9 gives slightly wider gaps than an even split into five.
        float distance = (float)(bb - aa - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / 4.9f;
        for (int j = 0; j < 6; j++)
        {
          pG.DrawString(chk.Substring(j + 1, 1), pFont, _foreColor, aa + markin + j * distance, pY + pHeight + cm.CmTo(pG, 0.01f));
        }
      }

      // End guard: white at even indices and black at odd indices, using the respective module
      // widths.
      for (int i = 0; i < 6; i++)
      {
        int j = 0;
        int k2 = 2;
        if (i % 2 != 0)
        {
          pG.FillRectangle(_foreColor, new RectangleF(x + markin, pY, barWidth[j], pHeight + bottomMarge));
        }
        if (i % 2 != 0)
          x += barWidth[j];
        else
          x += barWidth[k2];
      }

      if (this.pTw && !this.pKintou)
      {
        // The check digit is drawn 0.0625 cm right of the end guard.
        pG.DrawString(chk.Substring(7, 1), pFont, _foreColor, x * w + markin + cm.CmTo(pG, 0.0625f), pY + pHeight + cm.CmTo(pG, 0.01f));
      }

      // Evenly spaced text uses the whole drawn width x - pX. Its eight characters share seven
      // gaps, starting 0.05 cm in.
      if (this.pTw && this.pKintou)
      {
        // 文字描画 均等表示
        float distance = (float)(x - pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (chk.Length - 1);
        for (int i = 0; i < chk.Length; i++)
        {
          pG.DrawString(chk.Substring(i, 1), pFont, _foreColor, pX + i * distance + cm.CmTo(pG, 0.05f), pY + pHeight + cm.CmTo(pG, 0.01f));
        }
      }

      Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

      if(this.pImgFilePath != null)
      {
        // The saved image is as wide as the drawn symbol plus both margins, not a requested width.
        pG.SaveRotateImage(pAngle, pG.Context, (int)(x + markin * 2), pHeight, extraHeight, pImgFilePath, this._imgFormat, out _imageStream, _backColor, null);
      }
      else if (pAngle != 0)
      {
        pG.RestoreState();
      }
    }

    ///////////////////////////////////////////////////
    // Draw : 標準べた塗り描画
    // x : 左上のx位置を指定　（余白値等は含まない）
    // y : 左上のｙ位置を指定　（余白値等は含まない）
    // width : バーの長さを指定
    // height : バーの高さを指定
    ///////////////////////////////////////////////////
    public void DrawDirect(string code, float x, float y, float width, float height)
    {
      // Fits the symbol to the given width by computing the module width itself. An empty code
      // returns without drawing or checking anything.
      DrawDirect(code, x, y, width, height, (string)null);
    }

    public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath)
    {
      Common cc = null;

      pImgFilePath = this._imgFilePath;
      if(imgFilePath != null)
      {
        pImgFilePath = imgFilePath;
      }
      // Image mode draws from the origin, so x and y only apply when drawing onto the canvas.
      if(pImgFilePath != null)
      { // 画像の時は原点から描画する
        cc = cm.Clone();
        if(cm.dpi == 0)
        {
          cm.dpi = 600.0f;
        }
        pX = 0;
        pY = 0;
        pHeight = height;
        pWidth = width;
      }
      else
      { // キャンバスへの描画
        pX = x;
        pY = y;
        pHeight = height;
        pWidth = width;
      }
      pCode = code;
      // Starting value only. pDrawDirect replaces it after measuring the symbol in its first pass.
      pMinLineWidth = 1; // width を自動決定する時の初期値
      if(pCode == "")
        return;

      // As with DrawDelicate, the caller's canvas and the cloned cm are put back after a normal
      // return in image mode.
      MauiGraphics savedG = pG;
      pDrawDirect();
      if(pImgFilePath != null)
      {
        cm = cc;
        pG = savedG;
      }
    }

    //-------------------------------------------------------
    // 直接指定描画用
    //-------------------------------------------------------
    private void pDrawDirect()
    {
      //-----------------------------------
      // ライセンスチェック
      //-----------------------------------
      if(cm.flgDateOut)
        throw new Exception("試用期間が終了しています。");
      if(cm.flgStopLicense)
        throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");
      //-----------------------------------
      // 描画作成処理前の準備
      string chk = "";
      float markin = 0; // 左右マージン値
      string fig = pCode;
      float extraHeight = 0; // 文字描画分高さを調整する

      if(this.pImgFilePath != null)
      {
        if(TextWrite)
        {
          extraHeight = 12;
          if(this.pFont != null) // ユーザー指定のフォントサイズ
            extraHeight = this.pFont.Size;
        }

        if(!this.pKintou) // 枠付きの時のみマージンを設定する
        {
          markin = cm.CmTo(pG, TEXTMARGIN_X); // 左余白 : 0.5cm
        }

        // The image canvas is the requested width plus markin on each side. Its height adds room
        // for the text line.
        this.pG = new MauiGraphics((int)(pWidth) + (int)markin * 2, (int)(pHeight + extraHeight));
      }

      if(!cm.IsNumeric(fig))
      {
        throw new errUPC_EBadChar();
      }

      string sc = "";
      if (fig.Length == 6)
      {
      }
      else if (fig.Length == 7)
      {
        fig = fig.Substring(1, 6);
      }
      else if (fig.Length == 8)
      {
        sc = fig.Substring(7, 1);
        fig = fig.Substring(1, 6);
      }
      else
      {
        throw new errUPC_EBadLen();
      }
      chk = "0" + fig;

      CheckDigit cd = new CheckDigit();
      string chk1 = cd.Modulus10W3_UPC_E(chk.Substring(0, 7));
      if (chk1 == "")
      {
        throw new errUPC_E_BadCodeForCheckDigit();
      }
      if (sc != "")
      {
        if (sc != chk1)
          throw new errUPC_ECheckDigit();
      }
      chk = "0" + fig + chk1;

      // 回転
      if (pAngle != 0 && pImgFilePath == null)
      {
        pG.Rotate(pX, pY + pHeight, pAngle);
      }

      // GeneralCode
      int gNo = int.Parse(chk1);
      int[] aG = { 0x7, 0xB, 0xD, 0xE, 0x13, 0x19, 0x1C, 0x15, 0x16, 0x1A }; // GeneralCode:"0"-"9";
      int[,] aCode = { { 0x27, 0x33, 0x1B, 0x21, 0x1D, 0x39, 0x05, 0x11, 0x09, 0x17 }, { 0x0D, 0x19, 0x13, 0x3D, 0x23, 0x31, 0x2F, 0x3B, 0x37, 0x0B } };

      // 指定幅でバーコード描画ではない　―　長さに合わせてバーコードを作成する
      float kuroAdjust = this.KuroBarChousei;
      float k = this.pMinLineWidth + kuroAdjust;
      float m = this.pMinLineWidth * 2.5f + kuroAdjust;

      float shiroAdjust = this.ShiroBarChousei;
      float n = this.pMinLineWidth + shiroAdjust;
      float o = this.pMinLineWidth * 2.5f + shiroAdjust;

      // Same odd-width rule as DrawDelicate, but applied only when the width is snapped to whole
      // numbers.
      if(!pJustWidth)
      {
        if(this.pMinLineWidth % 2 != 0)
        {
          m = this.pMinLineWidth * 3 + kuroAdjust;
          o = this.pMinLineWidth * 3 + shiroAdjust;
        }
      }

      float[] barWidth = new float[] { k, m, n, o };
      // {最小黒バー, 最小黒バー×2.5, 最小白バー, 最小白バー×2.5}

      // ガードバーの延長分
      float bottomMarge = 0;
      // Guard bars extend 0.22 cm below the digit bars unless TextKintou is on.
      if(!pKintou)
      {
        bottomMarge = cm.CmTo(this.pG, 0.22f);
      }
      else
      {
        bottomMarge = 0;
      }

      float x = 0; // 黒バーの長さを一文字ごとに加算
      float w = 1;

      // Pass 0 lays the symbol out with unit module widths and draws nothing, which yields its
      // width in modules and the counts of black and white modules. Pass 1 draws with the module
      // width derived from those numbers.
      for(int i = 0; i < 2; i++)
      {
        // Every module is 1 wide in this pass, so x ends at 51 for any code, and kuroChars +
        // shiroChars also totals 51.
        if(i == 0)
        { // 長さを取得するための計算
          k = 1.0f;
          n = 1.0f;
          m = 2.5f;
          o = 2.5f;
          if(!pJustWidth)
          {
            if(this.pMinLineWidth % 2 != 0)
            {
              m = 3.0f;
              o = 3.0f;
            }
          }
        }
        else
        { // 本描画
          // Pass 1 rebuilds the widths from the pMinLineWidth computed at the end of pass 0, plus
          // the black and white adjustments.
          k = this.pMinLineWidth + kuroAdjust;
          m = this.pMinLineWidth * 2.5f + kuroAdjust;
          n = this.pMinLineWidth + shiroAdjust;
          o = this.pMinLineWidth * 2.5f + shiroAdjust;

          if(!pJustWidth)
          {
            if(this.pMinLineWidth % 2 != 0)
            {
              m = this.pMinLineWidth * 3 + kuroAdjust;
              o = this.pMinLineWidth * 3 + shiroAdjust;
            }
          }
        }

        barWidth[0] = k;
        barWidth[1] = m;
        barWidth[2] = n;
        barWidth[3] = o;

        x = 0;
        // Counted in both passes, but only the pass-0 counts are used: they weight the adjustments
        // when solving for the module width.
        int kuroChars = 0;
        int shiroChars = 0;
        if(i != 0 && this.pTw && !this.pKintou)
        {
          pG.DrawString(chk.Substring(0, 1), pFont, _foreColor, (this.pX + x) * w + markin - cm.CmTo(this.pG, TEXTMARGIN_X), this.pY + pHeight + cm.CmTo(this.pG, 0.01f)); // アンチエイリアシングを切る前に描画すること
        }

        // Bars are drawn between BeginNoBlur and EndNoBlur. The text around them is drawn outside
        // that span.
        if(i != 0) Util.BeginNoBlur(pG);

        // Start guard: black at indices 0 and 2, white at 1, each counted as one module.
        for(int j = 0; j < 3; j++)
        {
          int q = 0;
          int k1 = 2;
          if(j % 2 == 0)
          {
            if(i != 0)
            {
              pG.FillRectangle(_foreColor, new RectangleF(pX + x + markin, pY, barWidth[q], pHeight + bottomMarge));
            }
            x += barWidth[q];
            kuroChars++;
          }
          else
          {
            x += barWidth[k1];
            shiroChars++;
          }
        }
        // aa marks where the middle digits' text starts: the end of the start guard plus
        // cm.ToCm(pG, 20).
        float aa = x + cm.ToCm(pG, 20);

        int j2 = 0x20;
        for(int j = 0; j < fig.Length; j++)
        {
          int q = 0;
          if((aG[gNo] & (j2 >> j)) != 0)
          {
            q = 1;
          }
          int pitch = int.Parse(fig.Substring(j, 1));
          int k1 = 0x40;
          int c = 0;
          for(int i2 = 0; i2 < 7; i2++)
          {
            // A run of set bits is counted in c, drawn as one bar of c black modules and counted
            // as c black modules. The clear bit that ends it counts as one white module.
            if((aCode[q, pitch] & (k1 >> i2)) != 0)
            {
              c++;
            }
            else if(c != 0)
            {
              if(i != 0)
              {
                pG.FillRectangle(_foreColor, new RectangleF(pX + x + markin, pY, barWidth[0] * c, pHeight));
              }

              x = x + (barWidth[0] * c) + barWidth[2];
              kuroChars += c;
              c = 0;

              shiroChars += 1;
            }
            else
            {
              x += barWidth[2];
              shiroChars += 1;
            }
          }
          if(c != 0)
          {
            if(i != 0)
            {
              pG.FillRectangle(_foreColor, new RectangleF(pX + x + markin, pY, barWidth[0] * c, pHeight));
            }

            x += barWidth[0] * c;
            kuroChars += c;
          }
        }
        float bb = x;
        if(i != 0 && this.pTw && !this.pKintou)
        {
          aa = aa * w;
          bb = bb * w;

          // Five gaps for six digits, divided by 4.9 so the gaps come out slightly wider than an
          // even split of the span.
          float distance = (float)(bb - aa - cm.PointTo(this.pG, sizeinPoint) - cm.CmTo(this.pG, 0.1f)) / 4.9f;
          for(int j = 0; j < 6; j++)
          {
            pG.DrawString(chk.Substring(j + 1, 1), pFont, _foreColor, pX * w + aa + markin + j * distance, pY + pHeight + cm.CmTo(pG, 0.01f));
          }
        }
        /// END

        for(int j = 0; j < 6; j++)
        {
          int q = 0;
          int k1 = 2;
          if(j % 2 != 0)
          {
            if(i != 0)
            {
              pG.FillRectangle(_foreColor, new RectangleF(pX + x + markin, pY, barWidth[q], pHeight + bottomMarge));
            }

            x += barWidth[q];
            kuroChars++;
          }
          else
          {
            x += barWidth[k1];
            shiroChars++;
          }
        }

        if(i != 0) Util.EndNoBlur(pG);

        if(i != 0)
        {
          if(this.pTw && !this.pKintou)
          {
            pG.DrawString(chk.Substring(7, 1), pFont, _foreColor, pX + x + markin + cm.CmTo(this.pG, 0.0625f), pY + pHeight + cm.CmTo(this.pG, 0.01f));
          }

          if(this.pTw && this.pKintou)
          {
            // 文字描画 均等表示
            float distance = (float)(x - cm.PointTo(this.pG, sizeinPoint) - cm.CmTo(this.pG, 0.1f)) / (chk.Length - 1);
            for(int j = 0; j < chk.Length; j++)
            {
              pG.DrawString(chk.Substring(j, 1), pFont, _foreColor, pX + j * distance + cm.CmTo(pG, 0.05f), pY + pHeight + cm.CmTo(pG, 0.01f));
            }
          }
        }
        else if(i == 0)
        {
          // 1回目の実行時＝長さを取得した時にpMinLineWidthを計算する
          if(!pJustWidth) pMinLineWidth = (int)((pWidth - kuroChars * KuroBarChousei - shiroChars * ShiroBarChousei) / x); else pMinLineWidth = (pWidth - kuroChars * KuroBarChousei - shiroChars * ShiroBarChousei) / x;
          // With no adjustments and pWidth 200, the division gives 200/51 = 3.92. That is
          // truncated to 3 (a 153-wide symbol) unless JustWidthInDrawDirect is set, which keeps
          // 3.92 and fills 200. A width under 51 truncates to 0, which is raised to 1 here.
          if(pMinLineWidth == 0) { pMinLineWidth = 1; }
          if(this.pImgFilePath != null)
          {
            // A fresh image canvas of the same size replaces the one made before pass 0, and pass
            // 1 draws into it.
            pG = new MauiGraphics((int)(pWidth) + (int)markin * 2, (int)(pHeight + extraHeight));
          }
        }
      }

      // Drawn after the bars and text and before the image is saved.
      Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));
      if(this.pImgFilePath != null)
      {
        // The saved width is the requested width plus both margins, matching the canvas size made
        // above.
        pG.SaveRotateImage(pAngle, pG.Context, pWidth + markin * 2, pHeight, extraHeight, pImgFilePath, this._imgFormat, out _imageStream, _backColor, null);
      }
      else if(pAngle != 0) // 同じキャンバスに別の角度で描画できるように描画状態を元に戻す
      {
        pG.RestoreState();
      }
    }

    /// <summary>
    /// SVG (Scalable Vector Graphics) ファイルを出力します
    /// </summary>
    /// <param name="code">バーコードデータ（6桁～8桁）</param>
    /// <param name="x">X座標</param>
    /// <param name="y">Y座標</param>
    /// <param name="width">横幅</param>
    /// <param name="height">高さ</param>
    /// <param name="filePath">出力先ファイルパス</param>
    public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
    {
      // The markup is built first, so an invalid code throws before any file is touched. An empty
      // code gives "", which is still written.
      string svgContent = GenerateSVG(code, x, y, width, height);

      // ".svg" is appended unless the name already ends in .svg or .svgz, compared without regard
      // to case.
      if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) && !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
      {
        filePath += ".svg";
      }

      File.WriteAllText(filePath, svgContent, System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// SVGデータを文字列で取得します
    /// </summary>
    /// <param name="code">バーコードデータ（6桁～8桁）</param>
    /// <param name="x">X座標</param>
    /// <param name="y">Y座標</param>
    /// <param name="width">横幅</param>
    /// <param name="height">高さ</param>
    /// <returns>SVG文字列</returns>
    public string WriteSVGToString(string code, float x, float y, float width, float height)
    {
      // Same markup as WriteSVG, returned instead of written.
      return GenerateSVG(code, x, y, width, height);
    }

    private string GenerateSVG(string code, float x, float y, float width, float height)
    {
      // Null or empty code returns "" before the flag checks.
      if (string.IsNullOrEmpty(code)) return string.Empty;

      if (cm.flgDateOut)
        throw new Exception("試用期間が終了しています。");
      if (cm.flgStopLicense)
        throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

      if (!cm.IsNumeric(code))
      {
        throw new errUPC_EBadChar();
      }

      string fig = code;
      string sc = "";
      // Same normalisation as the raster paths: 6 digits as given, 7 drop the first, 8 drop the
      // first and keep the last as the supplied check digit.
      if (fig.Length == 6)
      {
        // OK (UPC-E without check digit)
      }
      else if (fig.Length == 7)
      {
        fig = fig.Substring(1, 6);
      }
      else if (fig.Length == 8)
      {
        sc = fig.Substring(7, 1);
        fig = fig.Substring(1, 6);
      }
      else
      {
        throw new errUPC_EBadLen();
      }

      string chk = "0" + fig;
      CheckDigit cd = new CheckDigit();
      string chk1 = cd.Modulus10W3_UPC_E(chk.Substring(0, 7));
      if (chk1 == "")
      {
        throw new errUPC_E_BadCodeForCheckDigit();
      }
      // A supplied check digit must match the computed one. An empty computed value throws first.
      if (sc != "" && sc != chk1)
      {
        throw new errUPC_ECheckDigit();
      }

      // Always eight characters: "0", the six digits and the check digit.
      string upceFull = "0" + fig + chk1;

      float fontSize = 14;
      string fontFamily = "Arial";
      string fontWeight = "normal";
      string fontStyle = "normal";
      string textDecoration = "none";

      // Font size is 1.5 × the font's Size, and the name and style come from the font. Without a
      // font, 14-unit normal Arial is used.
      if (pFont != null)
      {
        fontSize = pFont.Size * 1.5f;
        fontFamily = pFont.Name;
        fontWeight = pFont.IsBold ? "bold" : "normal";
        fontStyle = pFont.IsItalic ? "italic" : "normal";
      }

      int gNo = int.Parse(chk1);
      int[] aG = { 0x7, 0xB, 0xD, 0xE, 0x13, 0x19, 0x1C, 0x15, 0x16, 0x1A };
      int[,] aCode = { { 0x27, 0x33, 0x1B, 0x21, 0x1D, 0x39, 0x5, 0x11, 0x9, 0x17 }, { 0xD, 0x19, 0x13, 0x3D, 0x23, 0x31, 0x2F, 0x3B, 0x37, 0xB } };

      // The bar area is width split into 51 equal modules; width 102 gives unitW = 2.
      float upceUnitWidth = 51.0f;
      float unitW = width / upceUnitWidth;

      // Despite its name, this value is the extra length of the guard bars below the digit bars,
      // half the font size unless TextKintou is on. It is also added to the SVG height.
      float barLeftAreaW = pKintou ? 0 : (fontSize * 0.5f);
      // Room for the text line, the font size plus 4, reserved only when TextWrite is on.
      float bottomAreaH = pTw ? fontSize + 4 : 0;
      float viewHeight = height + bottomAreaH;

      float textLeftMargin = pKintou ? 0 : (fontSize * 0.8f);
      float textStartX = x + textLeftMargin;
      float textRightMargin = pKintou ? 0 : (fontSize * 0.8f);
      // Leaves 0.8 × font size on each side for the outer digits. With x 0, width 102 and font 14,
      // the view is 11.2 + 102 + 11.2 = 124.4 wide.
      float viewWidth = x + textLeftMargin + width + textRightMargin;
      // Used as the total SVG height. With y 0, height 50 and font 14 without even spacing, this
      // is 50 + 18 + 7 = 75.
      float startY = y + viewHeight + barLeftAreaW;

      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
      // InvariantCulture keeps "." as the decimal separator in every number written, whatever the
      // current culture.
      sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0:F2}\" height=\"{1:F2}\" viewBox=\"0 0 {0:F2} {1:F2}\">\n", viewWidth, startY);

      string backColHex = Util.ColorToSvgString(_backColor);
      sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0:F2}\" height=\"{1:F2}\" fill=\"{2}\"/>\n", viewWidth, startY, backColHex);

      string foreColHex = Util.ColorToSvgString(_foreColor);
      // Bars start after the left text margin.
      float currentX = textStartX;
      float shortHeight = height;
      float longHeight = height + barLeftAreaW;

      // 開始コード（黒・白・黒）
      sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", currentX, y, unitW, longHeight, foreColHex);
      // Start guard: black at module 0, black at module 2, and currentX ends at module 3.
      currentX += unitW * 2;
      sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", currentX, y, unitW, longHeight, foreColHex);
      currentX += unitW;

      // 数字コード
      int iG = 0x20;
      // Each digit takes 7 modules, so the digits cover modules 3 to 44. Every black module
      // becomes its own unitW-wide rect rather than one rect per run.
      for (int i = 0; i < 6; i++)
      {
        int cParity = 0;
        if ((aG[gNo] & (iG >> i)) != 0) cParity = 1;

        int digit = int.Parse(fig.Substring(i, 1));
        int codeVal = aCode[cParity, digit];

        for (int j = 0; j < 7; j++)
        {
          // The mask and shift test bit j counted from the top of the seven bits, so j = 0 reads
          // 0x40 and j = 6 reads 0x01.
          if (((codeVal & (0x40 >> j)) >> (6 - j)) != 0)
          {
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", currentX, y, unitW, shortHeight, foreColHex);
          }
          currentX += unitW;
        }
      }

      // 終了コード（白・黒・白・黒・白・黒）
      currentX += unitW;
      // Skipping one white module puts the end-guard bars at modules 46, 48 and 50, so the last
      // one ends at module 51.
      sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", currentX, y, unitW, longHeight, foreColHex);
      currentX += unitW * 2;
      sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", currentX, y, unitW, longHeight, foreColHex);
      currentX += unitW * 2;
      sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", currentX, y, unitW, longHeight, foreColHex);

      // 下部数字の描画
      if (pTw)
      {
        // The baseline sits one font size below the bars. With even spacing it is dropped a
        // further 0.3 × font size.
        float txtY = y + height + (pKintou ? fontSize * 0.3f : 0) + fontSize;

        if (pKintou)
        {
          // Eight characters share seven gaps across width less one font size; width 102 and font
          // 14 give 88/7 = 12.57 per gap. Math.Max keeps the divisor at least 1.
          float space = (width - fontSize) / Math.Max(1, upceFull.Length - 1);
          for (int i = 0; i < upceFull.Length; i++)
          {
            float txtX = x + (i * space);
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                txtX, txtY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, foreColHex, System.Security.SecurityElement.Escape(upceFull.Substring(i, 1)));
          }
        }
        else
        {
          // 左側の 0
          sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
              x, txtY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, foreColHex, "0");

          // 中央の 6桁
          float digitsStartX = textStartX + unitW * 3; // Start of first 7 modules
          // Each of the six digits gets a 7-module slot, and the text starts 30% into its slot;
          // with unitW 2 the slots are 14 apart, starting 4.2 in.
          float unitGap = (unitW * 42.0f) / 6.0f;
          float marginOffset = unitGap * 0.3f;

          for (int i = 0; i < 6; i++)
          {
            float cx = digitsStartX + (i * unitGap) + marginOffset;
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                cx, txtY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, foreColHex, System.Security.SecurityElement.Escape(fig.Substring(i, 1)));
          }

          // 右端のチェックデジット
          float rightDigitX = textStartX + width + (fontSize * 0.15f);
          // The check digit sits just past the bar area, 0.15 × font size beyond its right edge.
          sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
              rightDigitX, txtY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, foreColHex, chk1);
        }
      }

      // Appended after the bars and text, so its element is drawn on top of them.
      sb.Append(Util.GetTrialTextSvgElement(x, y + 14));

      sb.AppendLine("</svg>");
      return sb.ToString();
    }

  }

}
