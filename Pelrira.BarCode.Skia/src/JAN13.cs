/*
 * Renders a 13-digit JAN code as bars and digits onto a SkiaSharp canvas, into an encoded raster
 * image, or as SVG markup. The raster entry points copy their arguments into the p-prefixed
 * fields, and a private worker reads them back. Each worker checks the digits, completes or
 * verifies the 13th digit, then lays out 95 modules: start guard, six left digits, center guard,
 * six right digits, end guard. When an image path is in effect, the worker draws on a new
 * MauiGraphics surface and passes it to SaveRotateImage, which fills ImageStream; the public
 * wrapper then restores the previous Common and surface. DrawDirect fits the symbol to a width
 * with a counting pass, DrawDelicate uses a fixed dot width per module, and GenerateSVG splits the
 * width evenly into modules.
 */
namespace Pelrira.BarCode.Skia {
	/// <summary>
	/// All options live in instance fields shared by every draw call, so settings made through the
	/// properties apply to every later draw on the same instance.
	/// </summary>
	public class JAN13 : IBarCodeSkia {
		/// <summary>
		/// Target surface: the canvas wrapper from the canvas constructor, or, during image output,
		/// a surface the worker creates; DrawDirect and DrawDelicate put the previous one back
		/// after image output.
		/// </summary>
		private MauiGraphics pG = null;
		private PelriraFont pFont = null;
		/// <summary>
		/// Font size in points, converted through cm.PointTo to estimate one digit's width when
		/// label digits are spaced; the TextFont setter keeps it in step with the font.
		/// </summary>
		private float sizeinPoint = 12 * PelriraFont.FontScale;

		private float pHeight;
		private float pMinLineWidth = 2;
		private float pWidth;
		private string pCode = "";
		private float pX = 0;
		private float pY = 0;

		/// <summary>
		/// When true, digits are printed below the bars.
		/// </summary>
		private bool pTw = true;
		/// <summary>
		/// When true, all 13 digits are spread evenly across the symbol and the guard bars are not
		/// lengthened; when false, the leading digit sits left of the bars and each half gets its
		/// own six digits.
		/// </summary>
		private bool pKintou = false;
		private float pAngle = 0;

		/// <summary>
		/// Width in centimetres, converted through cm.CmTo, of the left margin moji reserved for
		/// the leading digit in image output.
		/// </summary>
		private const float TEXTMARGIN_X = 0.5F;

		private float _scale = 1;
		private Common cm = new Common();
		/// <summary>
		/// Dot amounts added to every dark module (Kuro) and every light module (Shiro); the
		/// English-named properties below read and write these same two fields.
		/// </summary>
		private float pKuroBarChousei = 0;
		private float pShiroBarChousei = 0;
		/// <summary>
		/// _imgFilePath is the constructor default, and pImgFilePath is the path for the current
		/// call, which a per-call argument overrides; a null path means drawing goes straight onto
		/// pG.
		/// </summary>
		private string _imgFilePath = null;
		private string pImgFilePath = null;
		private string pFilePath;

		/// <summary>
		/// Set through the out argument of SaveRotateImage after each image draw.
		/// </summary>
		private System.IO.MemoryStream _imageStream;

		private bool _imageWidthIncludeLeftChar = true;

		private SkiaSharp.SKEncodedImageFormat _imgFormat = SkiaSharp.SKEncodedImageFormat.Png;

		private SkiaSharp.SKColor _backColor = SkiaSharp.SKColors.Transparent;

		private SkiaSharp.SKColor _foreColor = SkiaSharp.SKColors.Black;

		/// <summary>
		/// Direct mode: draws go onto this canvas with conversions at 96 dpi, unless a per-call
		/// image path is given.
		/// </summary>
		public JAN13(SkiaSharp.SKCanvas canvas) {
			pG = new MauiGraphics(canvas);
			cm = new Common();
			cm.dpi = 96;
			_imgFilePath = null;
		}
		/// <summary>
		/// Image mode: draws render to a new surface, with conversions at 600 dpi, and are encoded
		/// in imgFormat.
		/// </summary>
		public JAN13(string imgFilePath, SkiaSharp.SKEncodedImageFormat imgFormat) {
			cm = new Common();
			cm.dpi = 600;
			_imgFilePath = imgFilePath;
			_imgFormat = imgFormat;
		}
		/// <summary>
		/// Chains with a non-null path, so draws take the image branch and the result is read from
		/// ImageStream or ImageBase64.
		/// </summary>
		public JAN13(SkiaSharp.SKEncodedImageFormat imgFormat) : this("", imgFormat) {
		}
		public JAN13() : this(SkiaSharp.SKEncodedImageFormat.Png) {
		}
		public SkiaSharp.SKColor BackColor {
			get { return _backColor; }
			set { _backColor = value; }
		}
		public SkiaSharp.SKColor ForeColor {
			get { return _foreColor; }
			set { _foreColor = value; }
		}
		public bool TextWrite {
			get { return pTw; }
			set { pTw = value; }
		}
		public bool TextKintou {
			get { return pKintou; }
			set { pKintou = value; }
		}
		public PelriraFont TextFont {
			get { return pFont; }
			// The new font must not be null, because its Size is read at once to refresh
			// sizeinPoint.
			set { pFont = value;
				sizeinPoint = pFont.Size * PelriraFont.FontScale;
			}
		}
		public float RotateAngle {
			get { return pAngle; }
			set { pAngle = value; }
		}
		private bool pJustWidth = false;
		/// <summary>
		/// When true, DrawDirect keeps the fractional module width it computes instead of cutting
		/// it down to whole dots.
		/// </summary>
		public bool JustWidthInDrawDirect {
			get { return pJustWidth; }
			set { pJustWidth = value; }
		}
		internal float DrawScale {
			get { return _scale; }
			set { _scale = value; }
		}
		public float KuroBarChousei {
			get { return pKuroBarChousei; }
			set { pKuroBarChousei = value; }
		}
		public float BlackBarAdjusterByDot {
			get { return pKuroBarChousei; }
			set { pKuroBarChousei = value; }
		}
		public float ShiroBarChousei {
			get { return pShiroBarChousei; }
			set { pShiroBarChousei = value; }
		}
		public float WhiteBarAdjusterByDot {
			get { return pShiroBarChousei; }
			set { pShiroBarChousei = value; }
		}
		public System.IO.MemoryStream ImageStream {
			get {
				return _imageStream;
			}
			set {
				_imageStream = value;
			}
		}
		public string ImageBase64 {
			get {
				// Without an image stream the result is an empty string; otherwise the whole
				// buffer of the last image is encoded.
				if (_imageStream == null) {
					return string.Empty;
				} else {
					_imageStream.Position = 0;
					byte[] bytes = _imageStream.ToArray();
					return System.Convert.ToBase64String(bytes);
				}
			}
		}

		/// <summary>
		/// Resolution used by Common's unit conversions; image draws turn a value of 0 into 600 for
		/// that call only, because the Common object is restored afterwards.
		/// </summary>
		public float ImgDpi {
			get { return cm.dpi; }
			set { cm.dpi = value; }
		}

		public bool ImageWidthIncludeLeftChar {
			get { return _imageWidthIncludeLeftChar; }
			set { _imageWidthIncludeLeftChar = value; }
		}

		/// <summary>
		/// Same as the overload below with no per-call path, so the constructor's default path
		/// decides between canvas and image output.
		/// </summary>
		public void Draw(string code, float x, float y, float width, float height) {
			Draw(code, x, y, width, height, null);
		}

		/// <summary>
		/// Width-fitted drawing with fractional module widths: it switches JustWidthInDrawDirect
		/// on, and the flag stays on for later DrawDirect calls on this instance.
		/// </summary>
		public void Draw(string code, float x, float y, float width, float height, string imgFilePath) {
			pJustWidth = true;
			DrawDirect(code, x, y, width, height, imgFilePath);
		}

		/// <summary>
		/// Scaled renderer: draws the bars at 4 units per module into a separate picture g, lets
		/// pG.DrawImage stretch it to pWidth by pHeight at (pX + moji, pY), and prints the digits
		/// on pG using the same ratio pWidth / x2.
		/// </summary>
		private void pDraw() {
			// Either Common flag stops drawing before any output is made.
			if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
			if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

			float moji = 0;
			string code = pCode;
			float textHeight = 0;

			// In image mode, the surface is the requested size plus the leading-digit margin and a
			// text band below; textHeight is 12 when no font is set.
			if (pImgFilePath != null) {
				if (TextWrite) {
					textHeight = 12;
					if (pFont != null) textHeight = pFont.Size;
				}
				if (pTw && !pKintou) {
					moji = cm.CmTo(pG, TEXTMARGIN_X);
				}
				pG = new MauiGraphics((int)(pWidth + moji), (int)(pHeight + textHeight));
			}

			// Only digits are accepted. A 13-digit code must end with the digit cd.Modulus10W3
			// gives for its first 12, a 12-digit code has that digit appended, and any other
			// length throws.
			if (!cm.IsNumeric(code)) {
				throw new errJAN13BadChar();
			}

			CheckDigit cd = new CheckDigit();
			if (code.Length == 13) {
				if (code.Substring(12, 1) != cd.Modulus10W3(code.Substring(0, 12))) {
					throw new errJAN13CheckDigit();
				}
			} else if (code.Length == 12) {
				code = code + cd.Modulus10W3(code.Substring(0, 12));
			} else {
				throw new errJAN13BadLen();
			}

			// Rotation applies to the canvas only when drawing directly, about the bottom-left
			// corner (pX, pY + pHeight); RestoreState at the end undoes it, and image output
			// rotates inside SaveRotateImage instead.
			if (pAngle != 0 && pImgFilePath == null) {
				pG.Rotate(pX, pY + pHeight, pAngle);
			}

			// ============ DRAW_BARCODE ==============

			float h = pHeight;
			// c0, the first digit, gets no bars of its own; it selects which cde row encodes each
			// of the left digits c1, while c2 holds the right six, including the check digit.
			int c0 = int.Parse(code.Substring(0, 1));
			string c1 = code.Substring(1, 6);
			string c2 = code.Substring(7, 6);

			// hTable holds six-bit row selectors indexed by c0, cde holds the two left-side
			// pattern sets, and aTable the right-side set; in every pattern, bit 6 is the first of
			// seven modules and a set bit is dark.
			int[] hTable = { 0b00000000, 0b00001011, 0b00001101, 0b00001110, 0b00010011, 0b00011001, 0b00011100, 0b00010101, 0b00010110, 0b00011010 };

			int[,] cde = new int[,] {
				{ 0b00001101, 0b00011001, 0b00010011, 0b00111101, 0b00100011, 0b00110001, 0b00101111, 0b00111011, 0b00110111, 0b00001011 },
				{ 0b00100111, 0b00110011, 0b00011011, 0b00100001, 0b00011101, 0b00111001, 0b00000101, 0b00010001, 0b00001001, 0b00010111 }
			};

			int[] aTable = { 0b01110010, 0b01100110, 0b01101100, 0b01000010, 0b01011100, 0b01001110, 0b01010000, 0b01000100, 0b01001000, 0b01110100 };

			// Only x1[0], 4 units per module, is used; the loops add 3 + 6×7 + 5 + 6×7 + 3 = 95
			// modules, so x2 ends at 380 units.
			float[] x1 = new float[] { 4, 10 };
			float x2 = 0;
			for (int i = 0; i < 3; i++) {
				x2 += x1[0];
			}
			int f = 0b00100000;
			for (int i = 0; i < c1.Length; i++) {
				for (int j = 0; j < 7; j++) {
					x2 += x1[0];
				}
			}
			for (int i = 0; i < 5; i++) {
				x2 += x1[0];
			}
			for (int i = 0; i < c2.Length; i++) {
				for (int j = 0; j < 7; j++) {
					x2 += x1[0];
				}
			}
			for (int i = 0; i < 3; i++) {
				x2 += x1[0];
			}

			// -------------------------------------------
			float wm;
			// wm makes the guard bars 0.2 cm longer than the digit bars, unless the digits are
			// spread evenly.
			if (!pKintou) {
				wm = cm.CmTo(pG, 0.2f);
			} else {
				wm = 0;
			}
			// Unscaled picture, 380 units wide, reset below so that x2 can serve as the drawing
			// position.
			MauiGraphics g = new MauiGraphics((int)x2, (int)(h + wm));

			float[] x = new float[4];

			x2 = 0;
			float[] u = new float[code.Length + 1];
			int q = 0;

			if (pTw && !pKintou) {
				u[q++] = x2 - cm.CmTo(g, 0.5f);
			}

			// Start guard: modules 0 and 2 are dark, so bars are filled at 0 and 8, and x2 ends at
			// 12.
			for (int i = 0; i < 3; i++) {
				int m = 0;
				if (i % 2 == 0) {
					g.FillRectangle(_foreColor, new RectangleF(x2, 0, x1[0], h + wm));
				}
				x2 += x1[m];
			}
			x[0] = x2;

			for (int i = 0; i < c1.Length; i++) {
				if (pTw && !pKintou) {
					u[q++] = x2;
				}
				int z = 0;
				// Bit (5 − i) of hTable[c0] picks the row for left digit i: i = 0 tests 0b100000
				// and i = 5 tests 0b000001.
				if ((hTable[c0] & (f >> i)) != 0) {
					z = 1;
				}
				int c = int.Parse(c1.Substring(i, 1));
				int bit = 0b01000000;
				int unit = 0;
				// Consecutive dark modules merge into one rectangle. For the generic pattern
				// 0011001 at 4 units, two light bits bring x2 to 8, the two-module run is filled 8
				// wide and x2 jumps to 20, one light bit gives 24, and the last run is filled
				// after the loop, ending at 28 = 7 × 4.
				for (int j = 0; j < 7; j++) {
					if ((cde[z, c] & (bit >> j)) != 0) {
						unit++;
					} else if (unit != 0) {
						g.FillRectangle(_foreColor, new RectangleF(x2, 0, x1[0] * unit, h));
						x2 += x1[0] * unit + x1[0];
						unit = 0;
					} else {
						x2 += x1[0];
					}
				}
				// A run that reaches the seventh module has no light module after it, so it is
				// filled here.
				if (unit != 0) {
					g.FillRectangle(_foreColor, new RectangleF(x2, 0, x1[0] * unit, h));
					x2 += x1[0] * unit;
					unit = 0;
				}
			}
			x[1] = x2;

			// Center guard: odd positions 1 and 3 of its five modules are dark and lengthened by
			// wm, like the outer guards.
			for (int i = 0; i < 5; i++) {
				int m = 0;
				if (i % 2 != 0) {
					g.FillRectangle(_foreColor, new RectangleF(x2, 0, x1[0], h + wm));
				}
				x2 += x1[m];
			}
			x[2] = x2;

			for (int i = 0; i < c2.Length; i++) {
				if (pTw && !pKintou) {
					u[q++] = x2;
				}
				int c = int.Parse(c2.Substring(i, 1));

				int bit = 0b01000000;
				int unit = 0;
				for (int j = 0; j < 7; j++) {
					if ((aTable[c] & (bit >> j)) != 0) {
						unit++;
					} else if (unit != 0) {
						g.FillRectangle(_foreColor, new RectangleF(x2, 0, x1[0] * unit, h));
						x2 += x1[0] * unit + x1[0];
						unit = 0;
					} else {
						x2 += x1[0];
					}
				}
				if (unit != 0) {
					g.FillRectangle(_foreColor, new RectangleF(x2, 0, x1[0] * unit, h));
					x2 += x1[0] * unit;
					unit = 0;
				}
			}
			x[3] = x2;

			for (int i = 0; i < 3; i++) {
				int m = 0;
				if (i % 2 == 0) {
					g.FillRectangle(_foreColor, new RectangleF(x2, 0, x1[0], h + wm));
				}
				x2 += x1[m];
			}

			// -------------------------------------------
			System.IO.MemoryStream gImgStrm = pG.DrawImage(g, pX + moji, pY, pWidth, pHeight, _imgFilePath, 0);

			// h is pHeight rounded to a whole number, so (h − 0.16 cm) · pHeight / h puts the
			// digit row near the bottom edge, scaled back to the exact height.
			h = System.Convert.ToInt32(pHeight);
			if (pTw) {
				if (!pKintou) {
					// Moves the left anchor one module (4 units) right and the right anchor one
					// module left before they place the digits.
					x[0] = x[0] + 4;
					x[3] = x[3] - 4;
					pG.DrawString(code.Substring(0, 1), pFont, _foreColor, pX - cm.CmTo(pG, 0.5F) + moji, pY + (h - cm.CmTo(pG, 0.16f)) * pHeight / h);
					// n spreads six digits over the scaled left half: its width, less one digit
					// and a 0.1 cm inset, divided by 4.9.
					float n = ((x[1] - x[0]) * ((pWidth - moji) / x2) - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (6 - 1.1f);
					for (int i = 0; i < 6; i++) {
						pG.DrawString(code.Substring(i + 1, 1), pFont, _foreColor, pX + moji + x[0] * (pWidth / x2) + i * n + cm.CmTo(pG, 0.1f), pY + (h - cm.CmTo(pG, 0.16f)) * pHeight / h);
					}
					n = ((x[3] - x[2]) * ((pWidth - moji) / x2) - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (6 - 1.1f);
					for (int i = 0; i < 6; i++) {
						pG.DrawString(code.Substring(i + 7, 1), pFont, _foreColor, pX + moji + x[2] * (pWidth / x2) + i * n + cm.CmTo(pG, 0.1f), pY + (h - cm.CmTo(pG, 0.16f)) * pHeight / h);
					}
				} else {
					// Evenly spread digits: 13 across pWidth, less one digit width and 0.1 cm,
					// giving 12 equal gaps.
					float n = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (code.Length - 1);
					for (int i = 0; i < code.Length; i++) {
						pG.DrawString(code.Substring(i, 1), pFont, _foreColor, pX + i * n + cm.CmTo(pG, 0.05f), pY + (h + cm.CmTo(pG, 0.01f)) * pHeight / h);
					}
				}
			}
			Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

			// Image output encodes pG, rotated by pAngle, into _imageStream; direct output undoes
			// the rotation started above.
			if (pImgFilePath != null) {
				pG.SaveRotateImage(pAngle, pG.Context, pWidth + moji, pHeight, textHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, gImgStrm);
			} else if (pAngle != 0) {
				pG.RestoreState();
			}
		}

		/// <summary>
		/// Same as the overload below with no per-call path.
		/// </summary>
		public void DrawDelicate(string code, float x, float y, float minLineWidth, float height) {
			DrawDelicate(code, x, y, minLineWidth, height, null);
		}

		/// <summary>
		/// Fixed-size drawing: each module is minLineWidth dots plus its adjuster, and the symbol
		/// width follows from that. In image mode the origin becomes (0, 0), dpi 0 falls back to
		/// 600, and cm and pG are put back after the worker returns.
		/// </summary>
		public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath) {
			Common cmOld = null;

			pX = x;
			pY = y;
			pCode = code;
			pMinLineWidth = minLineWidth;
			pHeight = height;
			pImgFilePath = _imgFilePath;
			if (imgFilePath != null) {
				pImgFilePath = imgFilePath;
			}
			if (pImgFilePath != null) {
				cmOld = cm.Clone();
				if (cm.dpi == 0) {
					cm.dpi = 600;
				}
				pX = 0;
				pY = 0;
			}

			MauiGraphics savedG = pG;
			pDrawDelicate();

			if (pImgFilePath != null) {
				cm = cmOld;
				pG = savedG;
			}
		}
		/// <summary>
		/// Draws directly at pos, starting from pX. Dark modules are x[0] wide and light modules
		/// x[2], and the digit labels are placed from positions recorded at the edges of each half.
		/// </summary>
		private void pDrawDelicate() {
			if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
			if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

			float moji = 0;
			string code = pCode;
			float textHeight = 0;

			if (pImgFilePath != null) {
				if (TextWrite) {
					textHeight = 12;
					if (pFont != null) textHeight = pFont.Size;
				}
				// moji is 0.5 cm at the current dpi; it stays 0 when digits are spread evenly,
				// because no leading digit is drawn outside the bars.
				if (!pKintou) { moji = cm.CmTo(pG, TEXTMARGIN_X); }
				// The surface is at least 1024 wide and is widened to the 95 modules plus moji. The
				// saved image is later cropped to the drawn width, pos, plus the left margin moji.
				pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling(moji + 95 * (pMinLineWidth + Math.Max(0, Math.Max(KuroBarChousei, ShiroBarChousei))))), 1024);
			}

			if (!cm.IsNumeric(code)) {
				throw new errJAN13BadChar();
			}

			CheckDigit cd = new CheckDigit();
			if (code.Length == 13) {
				if (code.Substring(12, 1) != cd.Modulus10W3(code.Substring(0, 12))) {
					throw new errJAN13CheckDigit();
				}
			} else if (code.Length == 12) {
				code = code + cd.Modulus10W3(code.Substring(0, 12));
			} else {
				throw new errJAN13BadLen();
			}

			if (pAngle != 0 && pImgFilePath == null) {
				pG.Rotate(pX, pY + pHeight, pAngle);
			}

			// ============ DRAW_BARCODE ==============
			int c0 = int.Parse(code.Substring(0, 1));
			string c1 = code.Substring(1, 6);
			string c2 = code.Substring(7, 6);

			// w1 is the dark-module width and w3 the light-module width, each minLineWidth plus
			// its adjuster; only x[0] and x[2] are read below. Example: minLineWidth 2 with Kuro
			// −0.5 gives dark modules of 1.5 and light modules of 2.
			float w1 = pMinLineWidth + KuroBarChousei;
			float w2 = pMinLineWidth * 2.5f + KuroBarChousei;
			float w3 = pMinLineWidth + ShiroBarChousei;
			float w4 = pMinLineWidth * 2.5f + ShiroBarChousei;
			if (pMinLineWidth % 2 != 0) {
				w2 = pMinLineWidth * 3 + KuroBarChousei;
				w4 = pMinLineWidth * 3 + ShiroBarChousei;
			}

			float[] x = new float[] { w1, w2, w3, w4 };
			float pos = pX;

			int[] hTable = { 0b00000000, 0b00001011, 0b00001101, 0b00001110, 0b00010011, 0b00011001, 0b00011100, 0b00010101, 0b00010110, 0b00011010 };
			int[,] cde = new int[,] {
				{ 0b00001101, 0b00011001, 0b00010011, 0b00111101, 0b00100011, 0b00110001, 0b00101111, 0b00111011, 0b00110111, 0b00001011 },
				{ 0b00100111, 0b00110011, 0b00011011, 0b00100001, 0b00011101, 0b00111001, 0b00000101, 0b00010001, 0b00001001, 0b00010111 }
			};
			int[] aTable = { 0b01110010, 0b01100110, 0b01101100, 0b01000010, 0b01011100, 0b01001110, 0b01010000, 0b01000100, 0b01001000, 0b01110100 };

			float dotscale = 1;

			// lblhm makes the guard bars 0.22 cm longer than the digit bars when the leading digit
			// is printed outside.
			float lblhm;
			if (!pKintou) {
				lblhm = cm.CmTo(pG, 0.22f);
			} else {
				lblhm = 0;
			}

			// head-left
			if (pTw && !pKintou) {
				// Leading digit goes 0.5 cm left of the first bar, inside the moji margin, just
				// below the bar bottom.
				pG.DrawString(c0.ToString(), pFont, _foreColor, pos * dotscale - cm.CmTo(pG, TEXTMARGIN_X) + moji, pY + pHeight + cm.CmTo(pG, 0.01f));
			}
			// Start guard: positions 0 and 2 are dark (x[0] each), and position 1 is a light
			// module of x[2].
			for (int i = 0; i < 3; i++) {
				int m = 0;
				int n = 2;
				if (i % 2 == 0) {
					pG.FillRectangle(_foreColor, new RectangleF(pos + moji, pY, x[m], pHeight + lblhm));
				}
				if (i % 2 == 0) { pos += x[m]; } else { pos += x[n]; }
			}

			// left C1
			float lblxp = pos * dotscale;
			// lblxp, recorded just above, marks where the left digits begin; f is shifted right by
			// the digit index to test the hTable bit for that digit.
			int f = 0b00100000;
			for (int i = 0; i < c1.Length; i++) {
				int z = 0;
				if ((hTable[c0] & (f >> i)) != 0) {
					z = 1;
				}
				int c = int.Parse(c1.Substring(i, 1));
				int g = cde[z, c];
				int bit = 0b01000000;
				int unit = 0;
				// A run of k dark modules becomes one rectangle k·w1 wide, and each light module
				// adds w3, so the adjusters apply per module rather than per bar.
				for (int j = 0; j < 7; j++) {
					if ((g & (bit >> j)) != 0) {
						unit++;
					} else if (unit != 0) {
						pG.FillRectangle(_foreColor, new RectangleF(pos + moji, pY, x[0] * unit, pHeight));
						pos += x[0] * unit + x[2];
						unit = 0;
					} else {
						pos += x[2];
					}
				}
				if (unit != 0) {
					pG.FillRectangle(_foreColor, new RectangleF(pos + moji, pY, x[0] * unit, pHeight));
					pos += x[0] * unit;
				}
			}
			float lblxp2 = pos * dotscale;

			if (pTw && !pKintou) {
				// Five gaps for six digits: the half's width less one digit. For a half 84 dots
				// wide and a digit 12 dots wide, ptw is (84 − 12) / 5 = 14.4.
				float ptw = (lblxp2 - lblxp - cm.PointTo(pG, sizeinPoint)) / (7 - 2);
				for (int i = 1; i < 7; i++) {
					pG.DrawString(code.Substring(i, 1), pFont, _foreColor, lblxp + moji + (i - 1) * ptw + cm.CmTo(pG, 0.1f), pY + pHeight + cm.CmTo(pG, 0.01f));
				}
			}

			// center
			for (int i = 0; i < 5; i++) {
				int m = 0;
				int n = 2;

				// Center guard: odd positions 1 and 3 are dark and lengthened by lblhm; even
				// positions advance by the light width.
				if (i % 2 != 0) {
					pG.FillRectangle(_foreColor, new RectangleF(pos + moji, pY, x[m], pHeight + lblhm));
				}

				if (i % 2 != 0) { pos += x[m]; } else { pos += x[n]; }
			}
			lblxp = pos * dotscale;

			// right C2
			for (int i = 0; i < c2.Length; i++) {
				int c = int.Parse(c2.Substring(i, 1));
				int g = aTable[c];
				int bit = 0b01000000;
				int unit = 0;
				for (int j = 0; j < 7; j++) {
					if ((g & (bit >> j)) != 0) {
						unit++;
					} else if (unit != 0) {
						pG.FillRectangle(_foreColor, new RectangleF(pos + moji, pY, x[0] * unit, pHeight));
						pos += x[0] * unit + x[2];
						unit = 0;
					} else {
						pos += x[2];
					}
				}
				if (unit != 0) {
					pG.FillRectangle(_foreColor, new RectangleF(pos + moji, pY, x[0] * unit, pHeight));
					pos += x[0] * unit;
				}
			}
			lblxp2 = pos * dotscale;

			if (pTw && !pKintou) {
				// Right half uses the same five-gap rule, measured from lblxp, which is set after
				// the center guard.
				float ptw = (lblxp2 - lblxp - cm.PointTo(pG, sizeinPoint)) / (13 - 8);
				for (int i = 7; i < 13; i++) {
					pG.DrawString(code.Substring(i, 1), pFont, _foreColor, lblxp + moji + (i - 7) * ptw + cm.CmTo(pG, 0.1f), pY + pHeight + cm.CmTo(pG, 0.01f));
				}
			}

			// tail-right
			for (int i = 0; i < 3; i++) {
				int m = 0;
				int n = 2;

				if (i % 2 == 0) {
					pG.FillRectangle(_foreColor, new RectangleF(pos + moji, pY, x[m], pHeight + lblhm));
				}

				if (i % 2 == 0) { pos += x[m]; } else { pos += x[n]; }
			}
			// Evenly spread digits start at pX with no moji, which is 0 whenever TextKintou is on.
			if (pTw && pKintou) {
				float ptw = (pos - pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (code.Length - 1);
				for (int i = 0; i < code.Length; i++) {
					pG.DrawString(code.Substring(i, 1), pFont, _foreColor, pX + i * ptw + cm.CmTo(pG, 0.05f), pY + pHeight + cm.CmTo(pG, 0.01f));
				}
			}

			Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));

			if (pImgFilePath != null) {
				// The saved width is the drawn extent pos plus the margin, not the width of the
				// surface.
				pG.SaveRotateImage(pAngle, pG.Context, (int)(pos + moji), pHeight, textHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
			} else if (pAngle != 0) {
				pG.RestoreState();
			}
		}

		/// <summary>
		/// Same as the overload below with no per-call path.
		/// </summary>
		public void DrawDirect(string code, float x, float y, float width, float height) {
			DrawDirect(code, x, y, width, height, null);
		}

		/// <summary>
		/// Width-fitted drawing: stores the arguments and resets pMinLineWidth to 1 for the
		/// counting pass. In image mode the origin becomes (0, 0) and dpi 0 becomes 600 for this
		/// call only.
		/// </summary>
		public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath) {
			Common? cmOld = null;
			pImgFilePath = _imgFilePath;
			if (imgFilePath != null) {
				pImgFilePath = imgFilePath;
			}
			if (pImgFilePath != null) {
				cmOld = cm.Clone();
				if (cm.dpi == 0) {
					cm.dpi = 600;
				}
				pX = 0;
				pY = 0;
				pHeight = height;
				pWidth = width;
			} else {
				pX = x;
				pY = y;
				pHeight = height;
				pWidth = width;
			}
			pCode = code;
			pMinLineWidth = 1;
			// An empty code returns before any surface or stream is touched, so ImageStream keeps
			// its previous value.
			if (pCode == "") return;

			MauiGraphics savedG = pG;
			pDrawDirect();

			if (pImgFilePath != null) {
				cm = cmOld!;
				pG = savedG;
			}
		}

		/// <summary>
		/// Walks the layout twice: pass 0 only measures in unit widths, and pass 1 draws with the
		/// module width derived from that measurement.
		/// </summary>
		private void pDrawDirect() {
			if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
			if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

			float moji = 0;
			string code = pCode;
			float textHeight = 0;

			if (pImgFilePath != null) {
				if (TextWrite) {
					textHeight = 12;
					if (pFont != null) textHeight = pFont.Size;
				}
				if (!pKintou) { moji = cm.CmTo(pG, TEXTMARGIN_X); }
				pG = new MauiGraphics((int)(pWidth + moji), (int)(pHeight + textHeight));
			}

			if (!cm.IsNumeric(code)) {
				throw new errJAN13BadChar();
			}

			CheckDigit cd = new CheckDigit();
			if (code.Length == 13) {
				if (code.Substring(12, 1) != cd.Modulus10W3(code.Substring(0, 12))) {
					throw new errJAN13CheckDigit();
				}
			} else if (code.Length == 12) {
				code = code + cd.Modulus10W3(code.Substring(0, 12));
			} else {
				throw new errJAN13BadLen();
			}

			if (pAngle != 0 && pImgFilePath == null) {
				pG.Rotate(pX, pY + pHeight, pAngle);
			}

			// ============ DRAW_BARCODE ==============
			int c0 = int.Parse(code.Substring(0, 1));
			string c1 = code.Substring(1, 6);
			string c2 = code.Substring(7, 6);

			// These initial widths are replaced at the start of each pass of the loop below.
			float w1 = pMinLineWidth + KuroBarChousei;
			float w2 = pMinLineWidth * 2.5f + KuroBarChousei;
			float w3 = pMinLineWidth + ShiroBarChousei;
			float w4 = pMinLineWidth * 2.5f + ShiroBarChousei;

			if (!pJustWidth) {
				if (pMinLineWidth % 2 != 0) {
					w2 = pMinLineWidth * 3 + KuroBarChousei;
					w4 = pMinLineWidth * 3 + ShiroBarChousei;
				}
			}
			float[] x = new float[] { w1, w2, w3, w4 };

			int[] hTable = { 0b00000000, 0b00001011, 0b00001101, 0b00001110, 0b00010011, 0b00011001, 0b00011100, 0b00010101, 0b00010110, 0b00011010 };
			int[,] cde = new int[,] {
				{ 0b00001101, 0b00011001, 0b00010011, 0b00111101, 0b00100011, 0b00110001, 0b00101111, 0b00111011, 0b00110111, 0b00001011 },
				{ 0b00100111, 0b00110011, 0b00011011, 0b00100001, 0b00011101, 0b00111001, 0b00000101, 0b00010001, 0b00001001, 0b00010111 }
			};
			int[] aTable = { 0b01110010, 0b01100110, 0b01101100, 0b01000010, 0b01011100, 0b01001110, 0b01010000, 0b01000100, 0b01001000, 0b01110100 };

			float lblhm;
			if (!pKintou) {
				lblhm = cm.CmTo(pG, 0.22f);
			} else {
				lblhm = 0;
			}

			float dotscale = 1;
			float xend = 0;
			// Pass 0 uses unit widths and draws nothing, so xend comes to 95, and the dark count
			// bframe plus the light count wframe also sum to 95.
			for (int i = 0; i < 2; i++) {
				if (i == 0) {
					w1 = 1;
					w3 = 1;
					w2 = 2.5f;
					w4 = 2.5f;
					if (!pJustWidth) {
						if (pMinLineWidth % 2 != 0) {
							w2 = 3f;
							w4 = 3f;
						}
					}
				} else {
					w1 = pMinLineWidth + KuroBarChousei;
					w2 = pMinLineWidth * 2.5f + KuroBarChousei;
					w3 = pMinLineWidth + ShiroBarChousei;
					w4 = pMinLineWidth * 2.5f + ShiroBarChousei;
					if (!pJustWidth) {
						if (pMinLineWidth % 2 != 0) {
							w2 = pMinLineWidth * 3 + KuroBarChousei;
							w4 = pMinLineWidth * 3 + ShiroBarChousei;
						}
					}
				}
				x[0] = w1;
				x[1] = w2;
				x[2] = w3;
				x[3] = w4;

				xend = 0;
				int bframe = 0;
				int wframe = 0;

				// head-left
				if (i > 0 && pTw && !pKintou) {
					pG.DrawString(c0.ToString(), pFont, _foreColor, (pX + xend) * dotscale + moji - cm.CmTo(pG, TEXTMARGIN_X), pY + pHeight + cm.CmTo(pG, 0.01f));
				}
				// Bar fills in pass 1 are wrapped between Util.BeginNoBlur and Util.EndNoBlur.
				if (i > 0)
					Util.BeginNoBlur(pG);
				// Start guard: even positions are dark and counted in bframe, and the odd one is
				// light and counted in wframe.
				for (int z = 0; z < 3; z++) {
					int m = 0;
					int n = 2;
					if (z % 2 == 0) {
						if (i > 0) {
							pG.FillRectangle(_foreColor, new RectangleF(pX + xend + moji, pY, x[m], pHeight + lblhm));
						}
						xend += x[m];
						bframe++;
					} else {
						xend += x[n];
						wframe++;
					}
				}

				// left C1
				float lblen = xend * dotscale;
				int f = 0b00100000;
				for (int z = 0; z < c1.Length; z++) {
					int s = 0;
					// Row choice for each left digit, as in the other renderers: bit (5 − z) of
					// hTable[c0].
					if ((hTable[c0] & (f >> z)) != 0) s = 1;
					int c = int.Parse(c1.Substring(z, 1));
					int g = cde[s, c];
					int bit = 0b01000000;
					int unit = 0;
					// Same run merging as the other renderers; in addition, bframe grows by each
					// run's length and wframe by one per light module, which the width formula
					// after pass 0 needs.
					for (int j = 0; j < 7; j++) {
						if ((g & (bit >> j)) != 0) {
							unit++;
						} else if (unit != 0) {
							if (i > 0) {
								pG.FillRectangle(_foreColor, new RectangleF(pX + xend + moji, pY, x[0] * unit, pHeight));
							}
							xend += x[0] * unit + x[2];
							bframe += unit;
							unit = 0;
							wframe++;
						} else {
							xend += x[2];
							wframe++;
						}
					}
					if (unit != 0) {
						if (i > 0) {
							pG.FillRectangle(_foreColor, new RectangleF(pX + xend + moji, pY, x[0] * unit, pHeight));
						}
						xend += x[0] * unit;
						bframe += unit;
					}
				}
				float lblen2 = xend * dotscale;

				if (i > 0 && pTw && !pKintou) {
					// Text Area Width Adjust Start
					lblen = lblen * dotscale;
					lblen2 = lblen2 * dotscale;
					// Six left digits over five gaps: the half's width less one estimated digit
					// width.
					float ptw = (lblen2 - lblen - cm.PointTo(pG, sizeinPoint)) / (7 - 2);
					for (int z = 1; z < 7; z++) {
						pG.DrawString(code.Substring(z, 1), pFont, _foreColor, (pX * dotscale + moji) + lblen + (z - 1) * ptw + cm.CmTo(pG, 0.1f), pY + pHeight + cm.CmTo(pG, 0.01f));
					}
				}

				// center
				for (int z = 0; z < 5; z++) {
					int m = 0;
					int n = 2;

					if (z % 2 != 0) {
						if (i > 0) {
							pG.FillRectangle(_foreColor, new RectangleF(pX + xend + moji, pY, x[m], pHeight + lblhm));
						}
						xend += x[m];
						bframe++;
					} else {
						xend += x[n];
						wframe++;
					}
				}
				// right C2
				lblen = xend * dotscale;
				for (int z = 0; z < c2.Length; z++) {
					int c = int.Parse(c2.Substring(z, 1));
					int g = aTable[c];
					int bit = 0b01000000;
					int unit = 0;
					for (int j = 0; j < 7; j++) {
						if ((g & (bit >> j)) != 0) {
							unit++;
						} else if (unit != 0) {
							if (i > 0) {
								pG.FillRectangle(_foreColor, new RectangleF(pX + xend + moji, pY, x[0] * unit, pHeight));
							}
							xend += x[0] * unit + x[2];
							bframe += unit;
							unit = 0;
							wframe++;
						} else {
							xend += x[2];
							wframe++;
						}
					}
					if (unit != 0) {
						if (i > 0) {
							pG.FillRectangle(_foreColor, new RectangleF(pX + xend + moji, pY, x[0] * unit, pHeight));
						}
						xend += x[0] * unit;
						bframe += unit;
					}
				}
				lblen2 = xend * dotscale;

				if (i > 0 && pTw && !pKintou) {
					// Text Area Width Adjust Start
					lblen = lblen * dotscale;
					lblen2 = lblen2 * dotscale;
					// The right half takes off a further 0.1 cm before dividing, so its digits sit
					// slightly closer together than the left half's.
					float ptw = (lblen2 - lblen - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (13 - 8);
					for (int i2 = 7; i2 < 13; i2++) {
						pG.DrawString(code.Substring(i2, 1), pFont, _foreColor, pX * dotscale + moji + lblen + (i2 - 7) * ptw + cm.CmTo(pG, 0.1f), pY + pHeight + cm.CmTo(pG, 0.01f));
					}
				}

				// tail-right
				for (int z = 0; z < 3; z++) {
					int m = 0;
					int n = 2;

					if (z % 2 == 0) {
						if (i > 0) {
							pG.FillRectangle(_foreColor, new RectangleF(pX + xend + moji, pY, x[m], pHeight + lblhm));
						}
						xend += x[m];
						bframe++;
					} else {
						xend += x[n];
						wframe++;
					}
				}
				if (i > 0)
					Util.EndNoBlur(pG);

				// Text Area Width Adjust End

				if (i > 0) {
					if (pTw && pKintou) {
						// Evenly spread digits use the drawn extent xend, measured from pX, for 12
						// gaps.
						float ptw = (xend - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (code.Length - 1);
						for (int i2 = 0; i2 < code.Length; i2++) {
							pG.DrawString(code.Substring(i2, 1), pFont, _foreColor, pX + i2 * ptw + cm.CmTo(pG, 0.05f), pY + pHeight + cm.CmTo(pG, 0.01f));
						}
					}
				} else if (i == 0) {
					// Module width from pass 0: the adjusters are removed per dark and light
					// module, and the rest is divided by xend = 95. Example: pWidth 400 with no
					// adjusters gives 4.21, cut to 4 unless JustWidthInDrawDirect is on; a width
					// under 95 gives 0 here, which is raised to 1.
					if (!pJustWidth)
						pMinLineWidth = (int)((pWidth - bframe * KuroBarChousei - wframe * ShiroBarChousei) / xend);
					else
						pMinLineWidth = (pWidth - bframe * KuroBarChousei - wframe * ShiroBarChousei) / xend;
					if (pMinLineWidth == 0) {
						pMinLineWidth = 1;
					}
					if (pImgFilePath != null) {
						pG = new MauiGraphics((int)(pWidth + moji), (int)(pHeight + textHeight));
					}
				}
			}
			// Called once, after both passes, on the surface used by pass 1.
			Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));
			if (pImgFilePath != null) {
				// The saved width is pWidth + moji whatever the drawn extent is, so with a module
				// width cut to 4, a 400-wide request holds 380 dots of bars.
				pG.SaveRotateImage(pAngle, pG.Context, pWidth + moji, pHeight, textHeight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
			} else if (pAngle != 0) {
				pG.RestoreState();
			}
		}

		/// <summary>
		/// Appends .svg unless the path already ends in .svg or .svgz (any case), then writes UTF-8
		/// text; an empty or null code produces an empty string, which is still written.
		/// </summary>
		public void WriteSVG(string code, float x, float y, float width, float height, string filePath) {
			string svgContent = GenerateSVG(code, x, y, width, height);
			if (!filePath.EndsWith(".svg", System.StringComparison.OrdinalIgnoreCase) &&
				!filePath.EndsWith(".svgz", System.StringComparison.OrdinalIgnoreCase)) {
				filePath += ".svg";
			}
			System.IO.File.WriteAllText(filePath, svgContent, System.Text.Encoding.UTF8);
		}

		public string WriteSVGToString(string code, float x, float y, float width, float height) {
			return GenerateSVG(code, x, y, width, height);
		}

		/// <summary>
		/// Builds the SVG as text: every module is moduleWidth = width / 95 wide, and every dark
		/// module gets its own rect. Guards reach lower than the digit bars, and digits are emitted
		/// as text elements placed by module counts.
		/// </summary>
		private string GenerateSVG(string code, float x, float y, float width, float height) {
			if (string.IsNullOrEmpty(code)) return string.Empty;
			if (cm.flgDateOut) throw new System.Exception("試用期間が終了しています。");
			if (cm.flgStopLicense) throw new System.Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

			if (!cm.IsNumeric(code)) {
				throw new errJAN13BadChar();
			}

			CheckDigit cd = new CheckDigit();
			string codeWithCheckDigit;
			if (code.Length == 13) {
				if (code.Substring(12, 1) != cd.Modulus10W3(code.Substring(0, 12))) {
					throw new errJAN13CheckDigit();
				}
				codeWithCheckDigit = code;
			} else if (code.Length == 12) {
				codeWithCheckDigit = code + cd.Modulus10W3(code.Substring(0, 12));
			} else {
				throw new errJAN13BadLen();
			}

			// Defaults of 14 and Arial apply without a font; with a font, the size is 1.5 times
			// Font.Size and the bold and italic flags are carried over.
			float fontSize = 14;
			string fontFamily = "Arial";
			string fontWeight = "normal";
			string fontStyle = "normal";
			string textDecoration = "none";
			if (pFont != null) {
				fontSize = pFont.Size * 1.5f;
				fontFamily = pFont.Name;
				fontWeight = pFont.IsBold ? "bold" : "normal";
				fontStyle = pFont.IsItalic ? "italic" : "normal";
			}

			int c0 = int.Parse(codeWithCheckDigit.Substring(0, 1));
			string c1 = codeWithCheckDigit.Substring(1, 6);
			string c2 = codeWithCheckDigit.Substring(7, 6);

			int[] hTable = { 0b00000000, 0b00001011, 0b00001101, 0b00001110, 0b00010011, 0b00011001, 0b00011100, 0b00010101, 0b00010110, 0b00011010 };
			int[,] cde = new int[,] {
				{ 0b00001101, 0b00011001, 0b00010011, 0b00111101, 0b00100011, 0b00110001, 0b00101111, 0b00111011, 0b00110111, 0b00001011 },
				{ 0b00100111, 0b00110011, 0b00011011, 0b00100001, 0b00011101, 0b00111001, 0b00000101, 0b00010001, 0b00001001, 0b00010111 }
			};
			int[] aTable = { 0b01110010, 0b01100110, 0b01101100, 0b01000010, 0b01011100, 0b01001110, 0b01010000, 0b01000100, 0b01001000, 0b01110100 };

			float totalModules = 95;
			// Example: width 190 gives modules of 2.
			float moduleWidth = width / totalModules;

			// Calculate the height for bars and marginal zones
			float lblHeight = pKintou ? 0 : fontSize * 0.275f;
			float topMarginHeight = pTw ? fontSize + 4 : 0;
			float barsTotalHeight = height + topMarginHeight;

			// This shifts the bars right to leave room for the leading digit, which is drawn at x.
			float qzNudge = pKintou ? 0 : fontSize * 0.8f;
			// With font 14, qzNudge is 11.2 and endX is x + 11.2 + width + 4.2; both endX and
			// totalHeight count from 0, so they include x and y.
			float startX = x + qzNudge;
			float endX = x + qzNudge + width + (fontSize * 0.3f);
			float totalHeight = y + barsTotalHeight + lblHeight;

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			// InvariantCulture keeps a dot as the decimal separator in every number written.
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0:F2}\" height=\"{1:F2}\" viewBox=\"0 0 {0:F2} {1:F2}\">\n", endX, totalHeight);

			// Background
			string bgColor = Util.ColorToSvgString(_backColor);
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0:F2}\" height=\"{1:F2}\" fill=\"{2}\"/>\n", endX, totalHeight, bgColor);

			string fgColor = Util.ColorToSvgString(_foreColor);

			// Guard rects are barY tall, and digit rects are height tall, so the guards extend by
			// lblHeight.
			float barY = height + lblHeight;

			// Start Guard Bars (101)
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", startX, y, moduleWidth, barY, fgColor);
			// Skipping two modules passes the guard's light middle; after the second bar, startX
			// is 3 modules in.
			startX += moduleWidth * 2;
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", startX, y, moduleWidth, barY, fgColor);
			startX += moduleWidth;

			// Left side C1
			int f = 0b00100000;
			// Each set bit becomes its own one-module rect; runs are not merged as in the raster
			// renderers, so k dark modules become k touching rects.
			for (int i = 0; i < c1.Length; i++) {
				int z = 0;
				if ((hTable[c0] & (f >> i)) != 0) z = 1;
				int c = int.Parse(c1.Substring(i, 1));
				int pattern = cde[z, c];
				int bit = 0b01000000;
				for (int j = 0; j < 7; j++) {
					if ((pattern & (bit >> j)) != 0) {
						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", startX, y, moduleWidth, height, fgColor);
					}
					startX += moduleWidth;
				}
			}

			// Center Guard Bars (01010)
			startX += moduleWidth;
			// One module is skipped first, so the center guard's dark modules are its second and
			// fourth; startX goes from module 45 to module 50.
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", startX, y, moduleWidth, barY, fgColor);
			startX += moduleWidth * 2;
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", startX, y, moduleWidth, barY, fgColor);
			startX += moduleWidth * 2;

			// Right side C2
			for (int i = 0; i < c2.Length; i++) {
				int c = int.Parse(c2.Substring(i, 1));
				int pattern = aTable[c];
				int bit = 0b01000000;
				for (int j = 0; j < 7; j++) {
					if ((pattern & (bit >> j)) != 0) {
						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", startX, y, moduleWidth, height, fgColor);
					}
					startX += moduleWidth;
				}
			}

			// End Guard Bars (101)
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", startX, y, moduleWidth, barY, fgColor);
			// End guard: dark modules at positions 92 and 94, the last of the 95.
			startX += moduleWidth * 2;
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0:F2}\" y=\"{1:F2}\" width=\"{2:F2}\" height=\"{3:F2}\" fill=\"{4}\"/>\n", startX, y, moduleWidth, barY, fgColor);

			// Text
			if (pTw) {
				// SVG text y is the baseline, so the digits sit one font size below the bars, plus
				// 0.3 × fontSize when spread evenly.
				float textTopY = pKintou ? fontSize * 0.3f : 0;
				float tw = y + height + textTopY + fontSize;

				if (pKintou) {
					// Evenly spaced text
					float totalTextWidth = width - fontSize;
					// Example: width 190 with font 14 gives 176 / 12 ≈ 14.67 between digits,
					// starting at x.
					float charWidth = totalTextWidth / System.Math.Max(1, codeWithCheckDigit.Length - 1);

					for (int i = 0; i < codeWithCheckDigit.Length; i++) {
						float charX = x + i * charWidth;
						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
							charX, tw, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, fgColor, System.Security.SecurityElement.Escape(codeWithCheckDigit.Substring(i, 1)));
					}
				} else {
					// Standard text
					sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
						x, tw, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, fgColor, c0.ToString());

					// C1 text
					float c1Width = moduleWidth * 42;
					// Left digits fill the 42 modules after the start guard, inset by nudge at
					// both ends and split into six cells: width 190 and font 14 give 84 − 8.4 =
					// 75.6, so each cell is 12.6.
					float nudge = fontSize * 0.3f;
					float c1TotalWidth = c1Width - 2 * nudge;
					float ptw1 = c1TotalWidth / (6f);
					float l_c1 = x + qzNudge + moduleWidth * 3 + nudge;

					for (int i = 0; i < 6; i++) {
						float charX = l_c1 + i * ptw1;
						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
							charX, tw, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, fgColor, System.Security.SecurityElement.Escape(c1.Substring(i, 1)));
					}

					// C2 text
					float l_c2 = x + qzNudge + moduleWidth * 50 + nudge;
					// Right digits start at module 50, after the center guard, and reuse the left
					// cell width.
					for (int i = 0; i < 6; i++) {
						float charX = l_c2 + i * ptw1;
						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0:F2}\" y=\"{1:F2}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
							charX, tw, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, fgColor, System.Security.SecurityElement.Escape(c2.Substring(i, 1)));
					}
				}
			}


			// Util.GetTrialTextSvgElement's output is appended at (x, y + 14) after all bars and
			// digits, just before the closing tag.
			sb.Append(Util.GetTrialTextSvgElement(x, y + 14));
			sb.AppendLine("</svg>");
			return sb.ToString();
		}
	}
}
