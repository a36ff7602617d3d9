/*
 * Draws NW7 barcodes with SkiaSharp in three ways: onto a caller's canvas, into an image that is
 * saved and exposed through ImageStream and ImageBase64, or as SVG text. Draw, DrawDelicate and
 * DrawDirect first store the code, position and size in shared fields, letting a per-call image
 * path override the constructor's, and then hand off to a private routine. That routine checks the
 * start/stop characters, walks a seven-element bit pattern per character to place black bars and
 * white gaps, and prints the readable text beneath. With an image path, the routines build a fresh
 * MauiGraphics and save it through SaveRotateImage, while the DrawDelicate and DrawDirect wrappers
 * clone cm beforehand and restore it and the previous pG afterwards. Without one, a nonzero
 * RotateAngle rotates the canvas before drawing and RestoreState undoes it after; GenerateSVG
 * applies the same encoding rules on its own and ignores the bar adjusters.
 */
using System;
using System.IO;

namespace Pelrira.BarCode.Skia
{
	public class NW7 : IBarCodeSkia
	{
		//NW7バーコードの描画

		private float pHeight;		//バーコードの高さ
		private float pWidth;		//バーコードの幅
		private string pFilePath;		//バーコード画像の保存パス
		/// <summary>
		/// Receives the encoded image through the out parameter of SaveRotateImage whenever a draw
		/// runs with an image path; canvas-only draws leave it as it was, so an earlier image can
		/// still be read back.
		/// </summary>
		private MemoryStream _imageStream;		//指定が無い場合に生成されるImageのストリーム
		/// <summary>
		/// Set by the canvas constructor and left null by the others; in image mode the private
		/// routines replace it, and the DrawDelicate and DrawDirect wrappers put the previous value
		/// back afterwards.
		/// </summary>
		private MauiGraphics pG = null;		//Graphicsオブジェクト
		private PelriraFont pFont = null;		//フォントの種類とサイズ

		/// <summary>
		/// Point size used only to reserve one character width when labels are spaced evenly; it
		/// starts from 12 points and follows TextFont.Size once a font is assigned.
		/// </summary>
		private float sizeinPoint = 12f * PelriraFont.FontScale;		//文字サイズ(ポイント)
		/// <summary>
		/// Width in dots of a thin element; DrawDelicate takes it from the caller, while DrawDirect
		/// resets it to 1 and then replaces it with a width derived from the requested barcode
		/// width.
		/// </summary>
		private float pMinLineWidth = 2;	//線幅の最小値
		private string pCode = "";			//コード
		private float pX = 0;				//印刷位置(X)
		private float pY = 0;				//印刷位置(Y)
		private bool pTw = true;			//文字を印刷するか
		private bool pKintou = true;		//文字を等間隔にするか
		private float pAngle = 0;			//回転角度
		private float _scale = 1;         //拡大率 (分子／分母)
		private Common cm = new Common();

		// 追加
		private bool pDispStartStopCode = true;		//スタート･ストップコードを表示するか 2016/12/28
		/// <summary>
		/// Dot offsets added to each black bar and each white element in the bitmap routines; they
		/// may be negative, and GenerateSVG does not use them.
		/// </summary>
		private float pKuroBarChousei = 0;			//黒部分の幅調整値				2017/11/30
		private float pShiroBarChousei = 0;			//白部分の幅調整値				2017/11/30

		/// <summary>
		/// Default save path fixed by the constructor; draw methods copy it into pImgFilePath, let
		/// a non-null per-call path override it, and switch from canvas drawing to image creation
		/// when the result is non-null.
		/// </summary>
		private string _imgFilePath = null;				//画像ファイルを保存する先（コンストラクターで指定）

		private string pImgFilePath = null;				//画像ファイルを保存する先

		//Skiaライブラリで新たな変数
		private SkiaSharp.SKEncodedImageFormat _imgFormat = SkiaSharp.SKEncodedImageFormat.Png;
		private SkiaSharp.SKColor _backColor = SkiaSharp.SKColors.Transparent;
		private SkiaSharp.SKColor _foreColor = SkiaSharp.SKColors.Black;
		/// <summary>
		/// When true, DrawDirect keeps the computed thin width fractional and makes thick elements
		/// 2.5 times it; when false the width is truncated to whole dots and odd widths get 3x
		/// thick elements. Draw sets it to true and does not reset it, so later DrawDirect calls
		/// keep it on.
		/// </summary>
		private bool pJustWidth = false;                        //DrawDirectで幅を指定値に合わせるか

		//Constractor 

		public NW7(SkiaSharp.SKCanvas canvas)
		{
			//渡されたCanvasに，バーコードを描画するコンストラクター

			pG = new MauiGraphics(canvas);
			// Canvas mode: with no default image path, draws go straight to the supplied canvas,
			// with cm.dpi at 96.
			cm = new Common();
			cm.dpi = 96f;

			_imgFilePath = null;
		}

		/// <summary>
		/// Image mode: pG stays null and is created only on the image branch, so every draw here
		/// needs a non-null path from this constructor or from the call; cm.dpi starts at 600.
		/// </summary>
		public NW7(string imgFilePath, SkiaSharp.SKEncodedImageFormat imgFormat)
		{
			//画像ファイルの保存先と形式を指定するコンストラクター

			cm = new Common();
			cm.dpi = 600;

			_imgFilePath = imgFilePath;
			_imgFormat = imgFormat;
		}

		//2020/7/7
		public NW7(SkiaSharp.SKEncodedImageFormat imgFormat) : this("", imgFormat)
		{
		}

		/// <summary> 2020/7/15。ストリームに保存する場合に使うコンストラクタ。 </summary>
		public NW7() : this(SkiaSharp.SKEncodedImageFormat.Png)
		{

		}

		public SkiaSharp.SKColor BackColor
		{
			//2020/6/22 CodeUPDATE:バーコードの背景色を設定できる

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
			//2020/6/22 CodeUPDATE:バーコードの文字・バーの色を決める

			get
			{
				return _foreColor;
			}
			set
			{
				_foreColor = value;
			}
		}

		public bool TextWrite 
		{
			//2020/6/29 CodeUPDATE:バーコードの文字を印刷するかどうか

			get
			{
				return pTw;
			}
			set
			{
				pTw = value;
			}
		}

		public bool TextKintou
		{
			//2020/6/22 CodeUPDATE:バーコードの文字の印刷方法
			//true:バーコードに合わせて等間隔に印刷
			//false:文字はバーの下に1文字ずつ印刷（バーの時と同じ間隔）

			get
			{
				return pKintou;
			}
			set
			{
				pKintou = value;
			}
		}

		public PelriraFont TextFont
		{
			//2020/6/22 CodeUPDATE:バーコードの文字のフォント設定（既存の）

			get
			{
				return pFont;
			}
			set
			{
				pFont = value;
				// Reading Size means assigning null throws NullReferenceException; the image text
				// height itself falls back to 12 when pFont is null.
				sizeinPoint = pFont.Size * PelriraFont.FontScale;	//2021/3/15 印字時のフォントサイズが有効になっていない問題
			}
		}

		public float RotateAngle
		{
			//2020/6/22 CodeUPDATE:バーコードの回転角度設定（既存の）

			get
			{
				return pAngle;
			}
			set
			{
				pAngle = value;
			}
		}

		public bool JustWidthInDrawDirect
		{
			//2020/7/8。DrawDirectで幅だけピッタリ作る
			get
			{
				return pJustWidth;
			}
			set
			{
				pJustWidth = value;
			}
		}

		internal float DrawScale
		{
			//内部関数

			get
			{
				return _scale;
			}
			set
			{
				_scale = value;
			}
		}

		public bool DispStartStopCode
		{
			//2020/6/22 CodeUPDATE:バーコードのデータ部の前後にあるスタートコード、ストップコードを印刷するかどうかの設定

			get
			{
				return pDispStartStopCode;
			}
			set
			{
				pDispStartStopCode = value;
			}
		}

		/// <summary>
		/// KuroBarChousei and BlackBarAdjusterByDot read and write the same field, as do
		/// ShiroBarChousei and WhiteBarAdjusterByDot.
		/// </summary>
		public float KuroBarChousei
		{
			//バーコードの黒線の調整
			//2020/6/29 CodeUPDATE:これからは単位 dot だけ

			get
			{
				return pKuroBarChousei;
			}
			set
			{
				pKuroBarChousei = value;
			}
		}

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

		public float ShiroBarChousei
		{
			//バーコードの白線の調整
			//2020/6/29 CodeUPDATE:これからは単位 dot だけ

			get
			{
				return pShiroBarChousei;
			}
			set
			{
				pShiroBarChousei = value;
			}
		}

		public float WhiteBarAdjusterByDot
		{
			get
			{
				return pShiroBarChousei;
			}
			set
			{
				pShiroBarChousei = value;
			}
		}

		/// <summary>
		/// Holds the result of the last image-producing draw; a stream assigned here is replaced by
		/// the next such draw.
		/// </summary>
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
		/// Gives an empty string until an image has been produced or a stream assigned.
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
					// ToArray copies the whole buffer whatever Position is; the reset leaves the
					// stream at its start for anyone reading it afterwards.
					_imageStream.Position = 0;

					byte[] arr = _imageStream.ToArray();
					return Convert.ToBase64String(arr);
				}
			}
		}

		/// <summary>
		/// Writes cm.dpi directly; during an image draw the wrappers clone cm and restore the clone
		/// afterwards, so a value of 0 is raised to 600 only for that call and the stored setting
		/// stays 0.
		/// </summary>
		public float ImgDpi
		{
			//2020/7/7。画像作成時のDPIをユーザーが設定できる
			get
			{
				return cm.dpi;
			}
			set
			{
				cm.dpi = value;
			}
		}


		//Methods


		//Draw
		public void Draw(string code, float x, float y, float width, float height) 
		{
			//指定の幅に合わせてバーコードを作成
			//2020/6/22 CodeUPDATE:返答のバーコードはImageStreamに保存されます。

			Draw(code, x, y, width, height, null);
		}	

		/// <summary>
		/// Fits the barcode to the given width by turning on pJustWidth before delegating to
		/// DrawDirect, so bar widths may be fractional dots.
		/// </summary>
		public void Draw(string code, float x, float y, float width, float height, string imgFilePath)
		{
			//指定の幅に合わせてバーコードを作成（保存先指定）
			//2020/6/22 CodeUPDATE:返答のバーコードはImageStreamに保存されます。

			pJustWidth = true;
			DrawDirect(code, x, y, width, height, imgFilePath);
		}

		/// <summary>
		/// Bitmap variant that renders the bars into a one-pixel-high strip with fixed 4 and 10
		/// unit widths and lets DrawImage stretch it to pWidth by pHeight; label positions are
		/// scaled by the same ratio. It reads the shared fields directly and restores neither pG
		/// nor cm itself.
		/// </summary>
		private void pDraw()
		{
			//バーコードの描画(CodeTable使用)

			if (cm.flgDateOut) throw (new System.Exception("試用期間が終了しています。"));
			if (cm.flgStopLicense) throw (new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));

			//逐次比較用文字列
			string tmpString = pCode;
			// Taken before ToUpper, so the start/stop letter printed below the bars keeps the
			// caller's case.
			string sTop = tmpString.Substring(0, 1);
			string sEnd = tmpString.Substring(tmpString.Length - 1, 1);

			bool flgStartStopChar = false;
			tmpString = tmpString.ToUpper();

			//文字を印刷する場合の文字（１行取り）の高さ
			float fontHeight = 0;

			//画像ファイル作成時は、文字部分の高さを含めた画像を作る
			if (pImgFilePath != null )
			{ 
				if (pTw)
				{
					fontHeight = 12;

					if (pFont != null)
						fontHeight = pFont.Size;
				}

				//指定のサイズ＋文字部分の高さ=画像ファイル
				pG = new MauiGraphics((int)pWidth, (int)(pHeight + fontHeight));
			}
			else if (pAngle != 0)
			{
				//## 中心ではなく左下を起点とする
				pG.Rotate(pX, pY + pHeight, pAngle);
			}

			//先頭と末尾の文字がスタート・ストップコード(ABCD)か確認し、片方だけならエラーになる

			string codeTable, checkChar;

			string sTopUpper = tmpString.Substring(0, 1);
			string sEndUpper = tmpString.Substring(tmpString.Length - 1, 1);

			// Both ends in A-D: the code is used as is. Exactly one end in A-D: errNW7BadChar with
			// the whole string. Neither: the code is wrapped in C, e.g. "123" becomes "C123C".
			// Inner characters are checked later.
			if ((sTopUpper == "A" || sTopUpper == "B" || sTopUpper == "C" || sTopUpper == "D")
				&& ((sEndUpper == "A" || sEndUpper == "B" || sEndUpper == "C") || sEndUpper == "D"))
			{
				codeTable = tmpString;
				checkChar = sTopUpper;
				flgStartStopChar = true;
			}
			else if ((sTopUpper == "A" || sTopUpper == "B" || sTopUpper == "C" || sTopUpper == "D")
				|| ((sEndUpper == "A" || sEndUpper == "B" || sEndUpper == "C") || sEndUpper == "D"))
			{
				throw (new errNW7BadChar(tmpString));
			}
			else
			{
				codeTable = "C" + tmpString + "C";
				checkChar = "C";
			}

			//バーコードの縦棒テーブル準備

			string BarcodeAvailableChars = "ABCD.+:/$-0123456789";

			// Indexed by a character's position in BarcodeAvailableChars; the seven low bits are
			// read from bit 6 down to bit 0, element tp being black when tp is even and wide when
			// its bit is 1.
			int[] NW7Pattern = new int[]{
				0b0011010, 0b0101001, 0b0001011, 0b0001110,
				0b1010100, 0b0010101, 0b1000101, 0b1010001,
				0b0011000, 0b0001100, 0b0000011, 0b0000110,
				0b0001001, 0b1100000, 0b0010010, 0b1000010,
				0b0100001, 0b0100100, 0b0110000, 0b1001000
			};

			//1	2	3	4	5	6	7
			//黒	白	黒	白	黒	白	黒

			int lineWidthTypeA = 1;		//バー用画像の高さ
			float lineWidthTypeB = 4;	//細い線の幅
			// Strip units only: the strip is stretched later, so just the ratio between these
			// widths and their sum matter.
			float lineWidthTypeC = 10;	//太い線の幅

			float[] lineWidth = new float[]{ lineWidthTypeB, lineWidthTypeC };

			float totalWidth = 0f;

			// Sizing pass: each character adds its seven elements plus an 8-unit gap, e.g. a
			// pattern with two set bits gives 5*4 + 2*10 + 8 = 48 units. Invalid characters throw
			// errNW7BadChar here, before anything is drawn.
			for (int i = 0; i < codeTable.Length; i++)
			{
				string codeChar = codeTable.Substring(i, 1);

				int tmp = BarcodeAvailableChars.IndexOf(codeChar);

				if (tmp == -1)
				{
					throw (new errNW7BadChar(codeChar));
				}

				int tt = 64;

				for (int tp = 0; tp < 7; tp++)
				{     //７は該当文字表示に必要な分のバーの数

					int p = 0;
					// Shift binds tighter than &, so this tests NW7Pattern[tmp] & (64 >> tp): tp 0
					// tests 64 and tp 6 tests 1.
					if ((NW7Pattern[tmp] & tt >> tp) != 0)
					{    //1なら太い線
						p = 1;
					}

					totalWidth += lineWidth[p];
				}

				//文字間の白
				totalWidth += (float)(lineWidthTypeB * 2);
			}

			//高さ1ドットのバー画像を作り、指定サイズに拡大して描画する
			MauiGraphics barGraphics = new MauiGraphics((int)totalWidth, lineWidthTypeA);

			// Running x in strip units; after the loop it equals totalWidth and serves as the
			// divisor when label positions are scaled to pWidth.
			float PageNo = 0;
			int tmpflgStartStopChar = 0;
			int tmpcodeTable = codeTable.Length;

			int lstCodeCnt = 0;
			// Strip x of each character whose label is printed under its own bars; two slots
			// shorter when start/stop labels are hidden, so lstCodeCnt counts printed characters
			// only.
			float[] lst = new float[codeTable.Length];

			if (!pDispStartStopCode)
			{
				tmpflgStartStopChar = 1; //スタート・ストップコードを除いた分だけ実行
				tmpcodeTable = codeTable.Length - 1;

				lst = new float[codeTable.Length - 2]; //Stop、Startコードを含まない
			}

			//NW7Patternの数値を使って、バーコードのバー（縦棒）の横幅を指定しドローする
			for (int i = 0; i <= codeTable.Length - 1; i++)
			{//コードの文字数だけ実行
				if (pTw && !pKintou)
				{
					if (i >= tmpflgStartStopChar && i < tmpcodeTable)
					{ //文字の印刷位置を記録
						lst[lstCodeCnt++] = PageNo;
					}
				}

				string codeChar = codeTable.Substring(i, 1);

				int tm = BarcodeAvailableChars.IndexOf(codeChar);

				int tt = 64;

				for (int tp = 0; tp < 7; tp++)
				{ //７は該当文字表示に必要な分のバーの数

					int p = 0;

					if ((NW7Pattern[tm] & tt >> tp) != 0)
					{  //1なら太い線
						p = 1;
					}

					// 偶数の場合、黒
					if ((tp % 2) == 0)
					{
						// Only even positions are filled; white positions just advance PageNo and
						// leave the strip background.
						barGraphics.FillRectangle(_foreColor, new RectangleF(PageNo, 0, lineWidth[p], lineWidthTypeA));
					}

					PageNo += lineWidth[p];

				}

				// 文字間の白
				PageNo += lineWidthTypeB * 2;
			}

			// Stretches the strip onto pG at pX, pY over pWidth by pHeight; the returned stream is
			// passed to SaveRotateImage in image mode.
			MemoryStream imageStream = pG.DrawImage(barGraphics, pX, pY, pWidth, pHeight, _imgFilePath, 0);

			// f is pHeight rounded, so (f + margin) * pHeight / f is close to pHeight plus the
			// margin and puts labels just under the bars; a height that rounds f to 0 divides by
			// zero.
			int f = Convert.ToInt32(pHeight);

			//読み取れる文字を、下に印刷
			if (pTw)
			{
				if (!pKintou)
				{ //2020/7/11

					//バーコードの場所に印刷
					for (int i = tmpflgStartStopChar; i < tmpcodeTable; i++)
					{
						if (pDispStartStopCode)
						{
							if ((flgStartStopChar) && i == tmpflgStartStopChar)
							{
								pG.DrawString(sTop, pFont, _foreColor,
								   pX + lst[i] * pWidth / PageNo,
								   pY + (f + cm.CmTo(pG, 0.01f)) * (float)pHeight / (float)f);  //2020/7/30			
							}
							else if ((flgStartStopChar) && i == tmpcodeTable - 1)
							{
								pG.DrawString(sTop, pFont, _foreColor,
								   pX + lst[i] * pWidth / PageNo,
								   pY + (f + cm.CmTo(pG, 0.01f)) * (float)pHeight / (float)f);  //2020/7/30				
							}
							else
							{
								pG.DrawString(codeTable.Substring(i, 1), pFont, _foreColor,
								pX + lst[i] * pWidth / PageNo,
								pY + (f + cm.CmTo(pG, 0.01f)) * (float)pHeight / (float)f);	//2020/7/30                
							}
						}
						else
						{
							pG.DrawString(codeTable.Substring(i, 1), pFont, _foreColor,
							pX + lst[i - 1] * pWidth / PageNo,
							pY + (f + cm.CmTo(pG, 0.01f)) * (float)pHeight / (float)f);	//2020/7/30                
						}
					}
				}
				else
				{
					if (pDispStartStopCode)
					{
						// Even spacing: the width less one character width and a small margin is
						// split into codeTable.Length - 1 steps, so the first label sits at the
						// left edge; e.g. 5 characters use 4 steps.
						float DrawPtn = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (codeTable.Length - 1);

						for (int i = tmpflgStartStopChar; i < tmpcodeTable; i++)
						{
							if (flgStartStopChar && i == tmpflgStartStopChar)
							{
								pG.DrawString(sTop, pFont, _foreColor,
							   pX + i * DrawPtn + cm.CmTo(pG, 0.05f),
							   pY + (f + cm.CmTo(pG, 0.01f)) * (float)pHeight / (float)f);	//2020/7/30
							}
							else if (flgStartStopChar && i == tmpcodeTable - 1)
							{
								pG.DrawString(sTop, pFont, _foreColor,
							   pX + i * DrawPtn + cm.CmTo(pG, 0.05f),
							   pY + (f + cm.CmTo(pG, 0.01f)) * (float)pHeight / (float)f);	//2020/7/30						
							}
							else
							{
								pG.DrawString(codeTable.Substring(i, 1), pFont, _foreColor,
								pX + i * DrawPtn + cm.CmTo(pG, 0.05f),
								pY + (f + cm.CmTo(pG, 0.01f)) * (float)pHeight / (float)f);	//2020/7/30														
							}
						}
					}
					else
					{
						// With start/stop labels hidden, two fewer labels share the width, so the
						// step count drops by two and i - 1 moves the first printed character to
						// step 0.
						float DrawPtn = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (codeTable.Length - 2 - 1);

						for (int i = tmpflgStartStopChar; i < tmpcodeTable; i++)
						{
							pG.DrawString(codeTable.Substring(i, 1), pFont, _foreColor,
							pX + (i - 1) * DrawPtn + cm.CmTo(pG, 0.05f),
							pY + (f + cm.CmTo(pG, 0.01f)) * (float)pHeight / (float)f);	//2020/7/30
						}
					}
				}
			}

			Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

			//2020/7/7 SaveRotateImageを改造したのでここも修正した
			if (pImgFilePath != null)
			{
				pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight,
					fontHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, imageStream);
			}
			else if (pAngle != 0)
			{
				pG.RestoreState();
			}
		}

		///<summary>
		///最小線幅を指定してバーコードを描画する
		///</summary>
		public void DrawDelicate(string code, float x, float y, float minLineWidth, float height)
		{
			//2020/7/6。Skiaに変わったので、必要なのは画像データだけにした

			DrawDelicate(code, x, y, minLineWidth, height, null);
		}

		/// <summary>
		/// Draws with a caller-chosen thin width instead of fitting a target width, so the result
		/// is as wide as the pattern needs. In image mode the position is forced to 0,0 and cm and
		/// pG are saved here and restored after pDrawDelicate.
		/// </summary>
		public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath)
		{
			//2020/7/6。Skiaに変わったので、必要なのは画像データだけにした

			Common o_cm = null;

			pX = x;
			pY = y;
			pCode = code;
			pMinLineWidth = minLineWidth;
			pHeight = height;
			// The constructor path is the default; a non-null argument overrides it, and a
			// non-null result selects image mode.
			pImgFilePath = _imgFilePath;

			//メソッドに保存先指定がある場合は、そちらを使う

			if (imgFilePath != null)
			{
				pImgFilePath = imgFilePath;
			}

			//画像ファイルを作る場合は、位置は０が指定される
			if (pImgFilePath != null)
			{
				//DPIを元に戻すために保存
				o_cm = cm.Clone();

				// 600 replaces a cleared dpi for this call only, since the clone taken above is
				// restored afterwards.
				if (cm.dpi == 0)
				{
					cm.dpi = 600;
				}

				pX = 0;
				pY = 0;
			}

			// In image mode pDrawDelicate replaces pG with an image surface, so the caller's
			// object is kept here and put back below; an exception thrown in between skips that
			// restore.
			MauiGraphics savedG = pG;
			pDrawDelicate();

			if (pImgFilePath != null)
			{
				cm = o_cm;
				pG = savedG;
			}

		}

		/// <summary>
		/// Draws bars directly on pG at their final dot widths, starting at pX, with no scaling;
		/// the saved image is then cut to the drawn width.
		/// </summary>
		private void pDrawDelicate()
		{
			//2020/7/6。Skiaに変わったので、必要なのは画像データだけにした

			//最小線幅を指定したバーコードを描画(CodeTable使用)

			if (cm.flgDateOut) throw (new System.Exception("試用期間が終了しています。"));
			if (cm.flgStopLicense) throw (new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));

			//逐次比較用文字列
			string tmpString = pCode.ToUpper();

			//文字を印刷する場合の文字（１行取り）の高さ
			float fontHeight = 0;

			//画像ファイル作成時は、文字部分の高さを含めた画像を作る
			if (pImgFilePath != null)
			{

				if (pTw)
				{
					fontHeight = 12;

					if (pFont != null)
						fontHeight = pFont.Size;
				}

				// The canvas is sized to an upper bound (at least 1024 x 1024) because the final
				// width is only known after drawing. The image is then cut to (int)PageNo wide on saving.
				pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling((pCode.Length + 2) * (4 * (pMinLineWidth * 3 + Math.Max(0, pKuroBarChousei)) + 5 * (pMinLineWidth * 3 + Math.Max(0, pShiroBarChousei)))) + 1),
					Math.Max(1024, (int)Math.Ceiling(pHeight + fontHeight) + 1));
			}
			else if (pAngle != 0)
			{
				//## 中心ではなく左下を起点とする
				pG.Rotate(pX, pY + pHeight, pAngle);
			}

			string codeTable, checkChar;

			string sTop = tmpString.Substring(0, 1);
			string sEnd = tmpString.Substring(tmpString.Length - 1, 1);

			if ((sTop == "A" || sTop == "B" || sTop == "C" || sTop == "D")
				&& (sEnd == "A" || sEnd == "B" || sEnd == "C" || sEnd == "D"))
			{
				codeTable = tmpString;
				checkChar = sTop;
			}
			else if ((sTop == "A" || sTop == "B" || sTop == "C" || sTop == "D")
				|| (sEnd == "A" || sEnd == "B" || sEnd == "C" || sEnd == "D"))
			{
				throw (new errNW7BadChar(tmpString));
			}
			else
			{
				codeTable = "C" + tmpString + "C";
				checkChar = "C"; ;
			}

			//バーコードの縦棒テーブル準備

			float kuroWidth = pMinLineWidth + pKuroBarChousei;				// バーコードのデータ部分の黒棒 ≒ 小
			float kuroWidthS = pMinLineWidth * 2.5f + pKuroBarChousei;		// バーコードのデータ部分の黒棒 ≒ 大
			float shiroWidth = pMinLineWidth + pShiroBarChousei;			// バーコードのデータ部分の白棒 ≒ 小
			float shiroWidthS = pMinLineWidth * 2.5f + pShiroBarChousei;	// バーコードのデータ部分の白棒 ≒ 大

			// Float remainder: even widths get 2.5x thick elements and other widths 3x, e.g. 2
			// gives 5 and 3 gives 9, plus the adjuster; a fractional width such as 1.5 also counts
			// as odd and gives 4.5.
			if (pMinLineWidth % 2 != 0)
			{
				kuroWidthS = pMinLineWidth * 3 + pKuroBarChousei;
				shiroWidthS = pMinLineWidth * 3 + pShiroBarChousei;
			}

			// Indices 0-1 are black thin/thick and 2-3 white thin/thick; the loop picks p for
			// black positions and p2 for white ones.
			float[] lineWidth = new float[] { kuroWidth, kuroWidthS, shiroWidth, shiroWidthS };

			string BarCodeAvailableChars = "ABCD.+:/$-0123456789";

			int[] NW7Pattern = new int[]{ 0b0011010, 0b0101001, 0b0001011, 0b0001110,
									0b1010100, 0b0010101, 0b1000101, 0b1010001,
									0b0011000, 0b0001100, 0b0000011, 0b0000110,
									0b0001001, 0b1100000, 0b0010010, 0b1000010,
									0b0100001, 0b0100100, 0b0110000, 0b1001000 };

			int tmpflgStartStopChar = 0;
			int tmpcodeTable = codeTable.Length;

			if (!pDispStartStopCode)
			{
				tmpflgStartStopChar = 1; //スタート・ストップコードを除いた分だけ実行
				tmpcodeTable = codeTable.Length - 1;
			}

			// tmpCodeの文字数分実行
			float PageNo = (float)pX;
			// Fixed at 1, so uneven labels land exactly at each character's starting x.
			float widthUnit = 1;

			// PageNo advances by each element and then by two thin white widths between
			// characters, ending at pX plus the full barcode width.
			for (int i = 0; i < codeTable.Length; i++)
			{
				if (pTw)
				{
					if (!pKintou)
					{
						if (i >= tmpflgStartStopChar && i < tmpcodeTable)
						{ //スタートストップの部分は処理しない
							pG.DrawString(codeTable.Substring(i, 1), pFont, _foreColor, PageNo * (float)widthUnit, pY + pHeight + cm.CmTo(pG, 0.01f));
						}
					}
				}

				// 文字取り出し
				string ff = codeTable.Substring(i, 1);

				//文字が有効かどうかを確かめ、パターンのインデックスを得る
				int tmp = BarCodeAvailableChars.IndexOf(ff);

				if (tmp == -1)
				{
					throw (new errNW7BadChar(ff));
				}

				int tt = 64;

				// 7本のバーをドローする
				for (int tp = 0; tp < 7; tp++)
				{

					int p = 0;
					int p2 = 2;

					//パターンのビットが１なら太い線
					if ((NW7Pattern[tmp] & tt >> tp) != 0)
					{
						p = 1;
						p2 = 3;
					}

					//偶数は黒、奇数は白
					if ((tp % 2) == 0)
					{
						pG.FillRectangle(_foreColor, new RectangleF(PageNo, pY, lineWidth[p], pHeight));
						PageNo += lineWidth[p];
					}
					else
					{
						PageNo += lineWidth[p2];
					}
				}

				//文字間の白
				PageNo += shiroWidth * 2;
			}

			if (pTw)
			{
				if (pKintou)
				{
					int tmpiStart = 0;
					if (pDispStartStopCode == false)
					{
						tmpiStart = 2;
					}

					// Spacing comes from the drawn width PageNo - pX; a tmpiStart of 2 takes the
					// hidden start and stop characters out of the step count.
					float DrawPtn = (PageNo - pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (codeTable.Length - tmpiStart - 1);

					// tmpiStart / 2 is 1 when hiding, so the loop covers indices 1 to Length - 2
					// and renumbers them from step 0; e.g. "C123C" prints 1, 2, 3 at steps 0, 1,
					// 2.
					for (int i = tmpiStart / 2; i < codeTable.Length - tmpiStart / 2; i++)
					{
						pG.DrawString(codeTable.Substring(i, 1), pFont, _foreColor, pX + ((i - tmpiStart / 2) * DrawPtn) + cm.CmTo(pG, 0.05f),
									pY + (pHeight + cm.CmTo(pG, 0.01f)));
					}
				}
			}

			Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

			//画像の最後に必要なのは、幅と高さだけ 20200621 

			if (pImgFilePath != null)

			{
				//バーコードが描かれた部分だけを画像ファイルにする
				pG.SaveRotateImage(pAngle, pG.Context, (int)PageNo, pHeight,
					fontHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
			}
			else if (pAngle != 0)
			{
				pG.RestoreState();
			}
		}

		//「指定の座標に指定の幅のバーコード」「直接バーコード描画」
		//2020/7/11。外部から呼び出すメインの描画メソッド

		public void DrawDirect(string code, float x, float y, float width, float height)
		{
			//2020/7/30 CodeUPDATE：これからは、単位は dot、CmやMM、PointtToは全部ダメだ

			DrawDirect(code, x, y, width, height, null);
		}

		/// <summary>
		/// Fits the code to the width by measuring once and drawing once. An empty code returns
		/// after the fields are set and draws nothing; a null code passes that test and fails at
		/// ToUpper in pDrawDirect.
		/// </summary>
		public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath)
		{
			//2020/6/29 CodeUPDATE：これからは、単位は dot だけ

			Common o_cm = null;

			pImgFilePath = _imgFilePath;

			//メソッドに保存先指定がある場合は、そちらを使う

			if (imgFilePath != null)
			{
				pImgFilePath = imgFilePath;
			}

			if (pImgFilePath != null)
			{
				//DPIを元に戻すために保存
				o_cm = cm.Clone();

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
			// Reset so pass 0 measures with a known thin width of 1, which is odd and so makes
			// thick elements 3 units unless pJustWidth is set.
			pMinLineWidth = 1;

			if (pCode == "")
				return;

			MauiGraphics savedG = pG;
			pDrawDirect();

			if (pImgFilePath != null)
			{
				cm = o_cm;
				pG = savedG;
			}
		}

		/// <summary>
		/// Pass 0 lays the code out in thin-width units without drawing and counts black and white
		/// elements; from that it derives pMinLineWidth so the bars plus adjusters fill pWidth.
		/// Pass 1 recomputes the widths from that value and draws the bars, then the labels.
		/// </summary>
		private void pDrawDirect()
		{
			//指定の座標に指定の幅のバーコードを描画(CodeTable使用)

			if (cm.flgDateOut) throw (new System.Exception("試用期間が終了しています。"));
			if (cm.flgStopLicense) throw (new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));

			//逐次比較用文字列
			string tmpString = pCode.ToUpper();

			//文字を印刷する場合の文字（１行取り）の高さ
			float fontHeight = 0;

			//画像ファイル作成時は、文字部分の高さを含めた画像を作る
			if (pImgFilePath != null)
			{

				if (pTw)
				{
					fontHeight = 12;

					if (pFont != null)
						fontHeight = pFont.Size;
				}

				//指定のサイズ＋文字部分の高さ=画像ファイル
				pG = new MauiGraphics((int)pWidth, (int)(pHeight + fontHeight));
			}
			else if (pAngle != 0)
			{
				//## 中心ではなく左下を起点とする
				pG.Rotate(pX, pY + pHeight, pAngle);
			}

			string codeTable, checkChar;

			string sTop = tmpString.Substring(0, 1);
			string sEnd = tmpString.Substring(tmpString.Length - 1, 1);

			if ((sTop == "A" || sTop == "B" || sTop == "C" || sTop == "D")
				&& (sEnd == "A" || sEnd == "B" || sEnd == "C" || sEnd == "D"))
			{
				codeTable = tmpString;
				checkChar = sTop;
			}
			else if ((sTop == "A" || sTop == "B" || sTop == "C" || sTop == "D")
				|| (sEnd == "A" || sEnd == "B" || sEnd == "C" || sEnd == "D"))
			{
				throw (new errNW7BadChar(tmpString));
			}
			else
			{
				codeTable = "C" + tmpString + "C";
				checkChar = "C";
			}

			//バーコードの縦棒テーブル準備

			float kuroWidth = pMinLineWidth + (float)pKuroBarChousei;   // バーコードのデータ部分の黒棒	   ≒ 小
			float kuroWidthS = (float)(pMinLineWidth * 2.5f) + pKuroBarChousei; // バーコードのデータ部分の黒棒	   ≒ 大
			float shiroWidth = pMinLineWidth + (float)pShiroBarChousei; // バーコードのデータ部分の白棒		≒ 小
			float shiroWidthS = (float)(pMinLineWidth * 2.5f) + pShiroBarChousei;    // バーコードのデータ部分の白棒		≒ 大

			if (pJustWidth == false)
			{
				if (pMinLineWidth % 2 == 0)
				{
					kuroWidthS = (float)(pMinLineWidth * 2.5f) + pKuroBarChousei;
					shiroWidthS = (float)(pMinLineWidth * 2.5f) + pShiroBarChousei;
				}
				else
				{
					kuroWidthS = (float)(pMinLineWidth * 3) + pKuroBarChousei;
					shiroWidthS = (float)(pMinLineWidth * 3) + pShiroBarChousei;
				}
			}

			//線の幅（黒小、黒大、白小、白大）
			float[] lineWidth = new float[] { kuroWidth, kuroWidthS, shiroWidth, shiroWidthS };

			string BarCodeAvailableChars = "ABCD.+:/$-0123456789";

			int[] NW7Pattern = new int[]{ 0b0011010, 0b0101001, 0b0001011, 0b0001110,
									0b1010100, 0b0010101, 0b1000101, 0b1010001,
									0b0011000, 0b0001100, 0b0000011, 0b0000110,
									0b0001001, 0b1100000, 0b0010010, 0b1000010,
									0b0100001, 0b0100100, 0b0110000, 0b1001000 };

			float PageNo = 0;

			//1回目は全体の幅を計算、2回目に描画
			for (int pass = 0; pass < 2; pass++)
			{

				// Unit widths: thin 1, thick 2.5, or 3 when pJustWidth is false and pMinLineWidth
				// is odd; adjusters stay out here because they are subtracted from pWidth
				// separately.
				if (pass == 0)
				{
					kuroWidth = 1;
					shiroWidth = 1;
					kuroWidthS = 2.5f;
					shiroWidthS = 2.5f;

					if (pJustWidth == false)
					{
						if (pMinLineWidth % 2 != 0)
						{
							kuroWidthS = 3;
							shiroWidthS = 3;
						}
					}
				}
				else
				{
					kuroWidth = pMinLineWidth + pKuroBarChousei;                                   // バーコードのデータ部分の黒棒 ≒ 小
					kuroWidthS = (pMinLineWidth * 2.5f) + pKuroBarChousei;                          // バーコードのデータ部分の黒棒 ≒ 大
					shiroWidth = pMinLineWidth + pShiroBarChousei;                                   // バーコードのデータ部分の白棒 ≒ 小
					shiroWidthS = (pMinLineWidth * 2.5f) + pShiroBarChousei;                          // バーコードのデータ部分の白棒 ≒ 大

					if (pJustWidth == false)
					{
						if (pMinLineWidth % 2 != 0)
						{
							kuroWidthS = (pMinLineWidth * 3) + pKuroBarChousei;					// バーコードのデータ部分の黒棒	 ≒ 大
							shiroWidthS = (pMinLineWidth * 3) + pShiroBarChousei;				// バーコードのデータ部分の白棒  ≒ 大
						}
					}
				}

				lineWidth[0] = kuroWidth;
				lineWidth[1] = kuroWidthS;
				lineWidth[2] = shiroWidth;
				lineWidth[3] = shiroWidthS;

				PageNo = 0;

				// Counted per element, excluding the gap between characters, so each character
				// adds 4 black and 3 white; "C123C" gives 20 and 15.
				int kuroCount = 0;
				int shiroCount = 0;

				int tmpflgStartStopChar = 0;
				int tmpcodeTable = codeTable.Length;

				if (!pDispStartStopCode)
				{
					tmpflgStartStopChar = 1; //スタート・ストップコードを除いた分だけ実行
					tmpcodeTable = codeTable.Length - 1;
				}

				// Bar fills and the labels of the uneven layout fall between BeginNoBlur and
				// EndNoBlur; evenly spaced labels are drawn after EndNoBlur.
				if (pass > 0)
				{
					Util.BeginNoBlur(pG);
				}

				//NW7Patternの数値を使って、バーコードのバー（縦棒）の横幅を指定しドローする
				for (int i = 0; i <= codeTable.Length - 1; i++)
				{//コードの文字数だけ実行

					// Each label is drawn at its character's starting x, before PageNo moves past
					// that character's bars.
					if (pass != 0)
					{
						if (pTw)
						{
							if (!pKintou)
							{ //2020/7/11

								if (i >= tmpflgStartStopChar && i < tmpcodeTable)
								{ //スタートストップの部分は処理しない
									pG.DrawString(codeTable.Substring(i, 1), pFont, _foreColor,	pX + PageNo, pY + pHeight + cm.CmTo(pG, 0.01f));
								}
							}
						}
					}

					string sVari = codeTable.Substring(i, 1);

					//文字が有効かどうかを確かめ、パターンのインデックスを得る
					int tm = BarCodeAvailableChars.IndexOf(sVari);

					if (tm == -1)
					{
						throw (new errNW7BadChar(sVari));
					}

					int tt = 64;

					for (int tp = 0; tp < 7; tp++)
					{ //７は該当文字表示に必要な分のバーの数

						int p = 0;
						int p2 = 2;

						//パターンのビットが１なら太い線
						if ((NW7Pattern[tm] & (tt >> tp)) != 0)
						{
							p = 1;
							p2 = 3;
						}

						//偶数は黒、奇数は白
						if ((tp % 2 == 0))
						{
							// Pass 0 only advances PageNo, so its total stays in thin-width units.
							if (pass > 0)
							{
								pG.FillRectangle(_foreColor, new RectangleF(pX + PageNo, pY, lineWidth[p], pHeight));
							}

							PageNo += lineWidth[p];
							kuroCount++;
						}
						else
						{
							PageNo += lineWidth[p2];
							shiroCount++;
						}
					}

					//文字間の白
					PageNo += shiroWidth * 2;

				}

				if (pass > 0)
				{
					Util.EndNoBlur(pG);
				}

				if (pass > 0)
				{
					if (pTw)
					{
						if (pKintou)
						{ //2020/7/11

							int tmpiStart = 0;
							if (pDispStartStopCode == false)
							{ //2020/7/11
								tmpiStart = 2;
							}

							// PageNo starts at 0 here, unlike in pDrawDelicate, so it is already
							// the drawn width.
							float DrawPtn = (PageNo - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (codeTable.Length - tmpiStart - 1);

							for (int i = tmpiStart / 2; i < codeTable.Length - tmpiStart / 2; i++)
							{
								pG.DrawString(codeTable.Substring(i, 1), pFont, _foreColor,
											pX + ((i - tmpiStart / 2) * DrawPtn) + cm.CmTo(pG, 0.05f),
											pY + (pHeight + cm.CmTo(pG, 0.01f)));
							}
						}
					}
				}

				if (pass == 0)
				{
					//指定の幅から最小線幅を求める
					if (pJustWidth == false)
					{
						// Example: pass 0 gives PageNo 120 with 20 black and 15 white elements,
						// pWidth 400 and no adjusters, so 400/120 = 3.33 is truncated to 3 dots,
						// or kept as 3.33 with pJustWidth. A black adjuster of 1 first takes 20
						// dots off: 380/120 = 3.17 becomes 3.
						pMinLineWidth = (int)((pWidth - kuroCount * pKuroBarChousei - shiroCount * pShiroBarChousei) / PageNo);
					}
					else
					{
						pMinLineWidth = (pWidth - kuroCount * pKuroBarChousei - shiroCount * pShiroBarChousei) / PageNo;
					}

					// A requested width below the unit total truncates to 0; 1 dot is used
					// instead, and the barcode can then come out wider than pWidth.
					if (pMinLineWidth == 0)
						pMinLineWidth = 1;

					// Gives pass 1 a fresh image surface of pWidth by pHeight plus the text
					// height.
					if (pImgFilePath != null)
					{
						//2020/7/11
						pG = new MauiGraphics((int)pWidth, (int)(pHeight + fontHeight));
					}
				}
			}

			Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

			//2020/7/7 SaveRotateImageを改造したのでここも修正した
			if (pImgFilePath != null)
			{
				// The image is saved at the requested pWidth, not the measured width, so with
				// truncated widths the bars can end before the right edge.
				pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight,
					fontHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
			}
			else if (pAngle != 0)
			{
				pG.RestoreState();
			}
		}

		/// <summary>
		/// Writes the text from GenerateSVG as UTF-8; an empty or null code still creates the file,
		/// with no SVG content.
		/// </summary>
		public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
		{
			// ### 2020/11/17

			string svgContent = GenerateSVG(code, x, y, width, height);

			// ファイルに書き出し
			if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) &&
				!filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
			{
				// Any other or missing extension gets .svg appended, e.g. "code.txt" becomes
				// "code.txt.svg".
				filePath += ".svg";
			}

			System.IO.File.WriteAllText(filePath, svgContent, System.Text.Encoding.UTF8);
		}

		public string WriteSVGToString(string code, float x, float y, float width, float height)
		{
			// ### 2020/11/17
			return GenerateSVG(code, x, y, width, height);
		}

		/// <summary>
		/// Builds the SVG apart from the bitmap routines: thin 1 and thick 2.5 units in every case,
		/// no adjusters and no pG, with units scaled to the requested width. A null or empty code
		/// returns an empty string before any other check.
		/// </summary>
		private string GenerateSVG(string code, float x, float y, float width, float height)
		{
			// ### 2020/11/17
			if (string.IsNullOrEmpty(code))
				return string.Empty;

			// 試用期間のチェック
			if (cm.flgDateOut) throw (new System.Exception("試用期間が終了しています。"));
			if (cm.flgStopLicense) throw (new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。"));

			// フォント設定の取得
			float fontSize = 14f;
			string fontFamily = "Arial";
			string fontWeight = "normal";
			string fontStyle = "normal";
			string textDecoration = "none";

			if (pFont != null)
			{
				// The font's Size is enlarged 1.5 times; without a font, 14 and Arial are used.
				fontSize = pFont.Size * 1.5f;
				fontFamily = pFont.Name;
				fontWeight = pFont.IsBold ? "bold" : "normal";
				fontStyle = pFont.IsItalic ? "italic" : "normal";
			}

			// バーコードコードテーブル作成
			string codeTable;

			// Lower-case input is accepted and both checked and drawn in upper case.
			string tmpString = code.ToUpper();
			string sbStr = tmpString.Substring(0, 1);
			string sbEnd = tmpString.Substring(tmpString.Length - 1, 1);

			if ((sbStr == "A" || sbStr == "B" || sbStr == "C" || sbStr == "D")
				&& (sbEnd == "A" || sbEnd == "B" || sbEnd == "C" || sbEnd == "D"))
			{
				codeTable = tmpString;
			}
			else if ((sbStr == "A" || sbStr == "B" || sbStr == "C" || sbStr == "D")
				|| (sbEnd == "A" || sbEnd == "B" || sbEnd == "C" || sbEnd == "D"))
			{
				throw (new errNW7BadChar(tmpString));
			}
			else
			{
				codeTable = "C" + tmpString + "C";
			}

			string BarcodeAvailableChars = "ABCD.+:/$-0123456789";
			int[] NW7Pattern = { 0b0011010, 0b0101001, 0b0001011, 0b0001110,
				0b1010100, 0b0010101, 0b1000101, 0b1010001,
				0b0011000, 0b0001100, 0b0000011, 0b0000110,
				0b0001001, 0b1100000, 0b0010010, 0b1000010,
				0b0100001, 0b0100100, 0b0110000, 0b1001000 };

			// TypeA is the thin unit and TypeB the thick one; TypeC is half the gap between
			// characters.
			int lineWidthTypeA = 1;
			float lineWidthTypeB = 2.5f;
			float lineWidthTypeC = 1f;

			int startAt = 0;
			int endAt = codeTable.Length;
			int dw = 0;

			if (!pDispStartStopCode)
			{
				startAt = 1;
				endAt = codeTable.Length - 1;
				dw = 2;
			}

			// 全体のバーの幅を計算
			float totalWidth = 0;

			for (int i = 0; i < codeTable.Length; i++)
			{
				string codeChar = codeTable.Substring(i, 1);
				int tmp = BarcodeAvailableChars.IndexOf(codeChar);

				if (tmp == -1)
				{
					throw (new errNW7BadChar(codeChar));
				}

				for (int bitPos = 0; bitPos < 7; bitPos++)
				{
					float currentWidth = lineWidthTypeA;

					if ((NW7Pattern[tmp] & 64 >> bitPos) != 0)
					{
						currentWidth = lineWidthTypeB;
					}

					totalWidth += currentWidth;
				}

				totalWidth += lineWidthTypeC * 2; // 文字間の白

			}

			// No gap follows the last character, so one is removed; unitWidth = width / totalWidth
			// then maps units to SVG user units, e.g. 150 units over a width of 300 gives 2 per
			// unit.
			totalWidth -= lineWidthTypeC * 2;

			// バー単位幅の計算
			float unitWidth = (float)width / totalWidth;

			// フォント高さ
			float fontHeight = pTw ? fontSize + 4 : 0;

			// SVGのサイズ計算
			float svgWidth = x + width;
			// The SVG starts at the origin, so x and y act as a margin; the text band adds
			// fontSize + 4 only when labels are printed.
			float svgHeight = y + height + fontHeight;

			// SVGの開始
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			// InvariantCulture keeps a decimal point in numbers whatever the current culture is.
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n",
				svgWidth, svgHeight);

			// 背景色
			string bgColorStr = Util.ColorToSvgString(_backColor);
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n",
				svgWidth, svgHeight, bgColorStr);

			// バーの色
			string barColorStr = Util.ColorToSvgString(_foreColor);

			// バーの描画
			float currentX = x;

			for (int i = 0; i < codeTable.Length; i++)
			{
				string codeChar = codeTable.Substring(i, 1);

				int tmp = BarcodeAvailableChars.IndexOf(codeChar);

				for (int bitPos = 0; bitPos < 7; bitPos++)
				{
					float currentWidth = unitWidth;

					if ((NW7Pattern[tmp] & 64 >> bitPos) != 0)
					{
						currentWidth = unitWidth * 2.5f;
					}

					if (bitPos % 2 == 0)
					{
						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
							currentX, y, currentWidth, height, barColorStr);
					}

					currentX += currentWidth;
				}

				// Matches the removed trailing gap, so the last bar ends at x + width.
				if (i < codeTable.Length - 1)
				{
					currentX += unitWidth * 2;
				}
			}

			// テキスト描画
			if (pTw)
			{
				float textY = y + height + fontSize;

				// Hidden start/stop labels are cut from both ends of the displayed string.
				string codeToDisplay = pDispStartStopCode ? codeTable : codeTable.Substring(1, codeTable.Length - 2);

				if (pKintou)
				{
					// Spreads labels from x to width - fontSize; Math.Max keeps a one-character
					// string from dividing by zero.
					float DrawPtn = (width - fontSize) / Math.Max(1, codeToDisplay.Length - 1);

					for (int i = 0; i < codeToDisplay.Length; i++)
					{
						float charX = x + i * DrawPtn;

						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
							charX, textY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, barColorStr,
							System.Security.SecurityElement.Escape(codeToDisplay.Substring(i, 1)));
					}

				}
				else
				{
					// バーの下に直接配置
					float currentXText = x;

					// Re-walks the bar widths to find each character's starting x, printing only
					// indices from startAt up to endAt.
					for (int i = 0; i < codeTable.Length; i++)
					{
						if ((pDispStartStopCode && i >= startAt && i < endAt) ||
							(!pDispStartStopCode && i >= startAt && i < endAt))
						{

							sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
								currentXText, textY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, barColorStr,
								System.Security.SecurityElement.Escape(codeTable.Substring(i, 1)));
						}

						string codeChar = codeTable.Substring(i, 1);
						int tmp = BarcodeAvailableChars.IndexOf(codeChar);

						// バーの幅を加算
						for (int bitPos = 0; bitPos < 7; bitPos++)
						{
							float currentWidth = unitWidth;
							if ((NW7Pattern[tmp] & 64 >> bitPos) != 0)
							{
								currentWidth = unitWidth * 2.5f;
							}
							currentXText += currentWidth;
						}

						if (i < codeTable.Length - 1)
						{
							currentXText += unitWidth * 2;
						}
					}
				}
			}
			sb.Append(Util.GetTrialTextSvgElement(x, y + 14f));
			sb.AppendLine("</svg>");

			return sb.ToString();
		}
	}
}
