/*
 * Encodes up to 13 digits as a GS1 DataBar-14 symbol and renders it on a SkiaSharp canvas, into a
 * bitmap saved as an image file, or as SVG text. Each drawing path runs encode first. encode fills
 * the shared fields pattern, row_height and hrt. The drawing code then reads each pattern string
 * as run widths, fills the even positions as bars and stacks the rows by row_height. The
 * image-file paths replace pG and cm with a fresh bitmap and cloned settings, then put the old
 * ones back, while the canvas paths draw straight into the canvas given to the constructor.
 * Because pattern, grid and the placement fields are instance state, each draw overwrites the
 * results of the previous call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using SkiaSharp;

namespace Pelrira.BarCode.Skia {

  /// <summary>
  /// GS1-DataBar-14 バーコードを描画するクラス
  /// </summary>
  public class GS1_DataBar_14 : IBarCodeSkia {
    // 配置位置
    private float pX;

    /// <summary>
    /// Together with pX, this is the top-left corner used by the canvas paths. The image-file paths
    /// force both to 0, because the bitmap is sized to the symbol alone.
    /// </summary>
    private float pY;

    /// <summary>
    /// Target width. pDrawDirect divides it by the measured module count to get the module width,
    /// and pDraw scales its intermediate bitmap to it.
    /// </summary>
    private float pWidth;

    /// <summary>
    /// Full bar height. The OMNIDIRECTIONAL row uses all of it, and STACKED_OMNIDIRECTIONAL splits
    /// what is left after three one-module separator rows between its two data rows.
    /// </summary>
    private float pHeight;

    /// <summary>
    /// Its dpi is set by the constructors and by ImgDpi. Image-file draws take a Clone before dpi
    /// may be changed and assign the clone back afterwards, so the 600 dpi fallback does not
    /// outlive the draw.
    /// </summary>
    private Common cm;

    /// <summary>
    /// Wraps the canvas given to the first constructor and stays null for the others. Image-file
    /// draws replace it with a new bitmap graphics and restore the previous value afterwards.
    /// </summary>
    private MauiGraphics pG = null;

    /// <summary>
    /// Font for the human-readable line. The raster paths pass it to DrawString as it is, and
    /// GenerateSVG falls back to 14-unit Arial when it is null.
    /// </summary>
    private PelriraFont pFont = null;

    /// <summary>
    /// Font size times FontScale, subtracted from the width available to the text line. The
    /// TextFont setter keeps it in step with the font.
    /// </summary>
    private float sizeinPoint = 12f * PelriraFont.FontScale;

    /// <summary>
    /// Module width in drawing units. pDraw forces it to 2, DrawDelicate takes the caller's value,
    /// and pDrawDirect sets it to the width-fitting rate, so it only has meaning during a single
    /// draw.
    /// </summary>
    private float pMinLineWidth = 2;

    /// <summary>
    /// Digits to encode, stored by the public draw methods before their private counterparts read
    /// it.
    /// </summary>
    private string pCode = "";

    private bool pTw = true;

    private bool pKintou = true;

    /// <summary>
    /// Rotation angle. With 0 the canvas paths skip both the rotate and the restore steps.
    /// </summary>
    private float pAngle = 0f;

    private float _scale = 1f;

    private string pFilePath;

    private bool pDispStartStopCode = true;

    /// <summary>
    /// Backing field shared by KuroBarChousei and BlackBarAdjusterByDot, so setting either property
    /// changes both.
    /// </summary>
    private float pKuroBarChousei = 0f;

    /// <summary>
    /// Backing field shared by ShiroBarChousei and WhiteBarAdjusterByDot.
    /// </summary>
    private float pShiroBarChousei = 0f;

    /// <summary>
    /// Encoded image bytes, assigned through the out parameter of SaveRotateImage after each
    /// image-file draw and read by ImageStream and ImageBase64.
    /// </summary>
    private MemoryStream _imageStream;

    /// <summary>
    /// Default output path from the constructor. Null means canvas drawing unless a draw call
    /// passes its own path.
    /// </summary>
    private string _imgFilePath = null;

    private SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;

    /// <summary>
    /// Effective path for the current draw: the per-call path when it is non-null, otherwise
    /// _imgFilePath. Any non-null value selects bitmap drawing and saving.
    /// </summary>
    private string pImgFilePath = null;

    /// <summary>
    /// Background used when saving an image and for the SVG background rectangle. The canvas paths
    /// never fill a background.
    /// </summary>
    private SKColor _backColor = SKColors.Transparent;

    private SKColor _foreColor = SKColors.Black;

    // 描画時に幅指定が""のとき文字列長さ合わせを行わない
    private bool pJustWidth = false;

    //
    // GS1 DataBar-14の表示形式
    //
    public enum DatabarType {
      OMNIDIRECTIONAL,          // 全方位(標準)形式
      STACKED,                  // 段積み形式
      STACKED_OMNIDIRECTIONAL   // 全方位・段積み形式
    }

    /// <summary>
    /// GS1 DataBar-14の表示形式
    /// </summary>
    public DatabarType SymbolType;

    /// <summary>
    /// Lowest group_val of each width group. Indexes 0-4 are the outer-character groups and 5-8 the
    /// inner ones, matching the range checks in encode. For example, group 2 starts at 961.
    /// </summary>
    private int[] g_sum_table = new int[] { 0, 161, 961, 2015, 2715, 0, 336, 1036, 1516 };

    /// <summary>
    /// Divisor that splits a group offset into its odd and even values. For example, outer value
    /// 500 falls in group 1, 500 - 161 = 339, which gives 33 and 9 with divisor 10.
    /// </summary>
    private int[] t_table = new int[] { 1, 10, 34, 70, 126, 4, 20, 48, 81 };

    /// <summary>
    /// Output buffer of getWidths, overwritten by each call. That is why encode copies its four
    /// entries into s right after every call.
    /// </summary>
    private int[] widths = new int[8];

    /// <summary>
    /// Odd-side module totals per group. Adding modules_even gives 16 for the outer groups 0-4 and
    /// 15 for the inner groups 5-8.
    /// </summary>
    private int[] modules_odd = new int[] { 12, 10, 8, 6, 4, 5, 7, 9, 11};

    private int[] modules_even = new int[] { 4, 6, 8, 10, 12, 10, 8, 6, 4};

    /// <summary>
    /// Widest single element allowed on the odd side for each group, passed to getWidths as
    /// maxWidth.
    /// </summary>
    private int[] widest_odd = new int[] { 8, 6, 4, 3, 1, 2, 4, 6, 8};

    /// <summary>
    /// Widest element allowed on the even side for each group, also passed as maxWidth.
    /// </summary>
    private int[] widest_even = new int[] { 1, 3, 5, 6, 8, 7, 5, 3, 1};

    /// <summary>
    /// Weights for the 32 element widths, eight per data character in character order 0 to 3.
    /// encode sums each weight times its width and reduces the total modulo 79.
    /// </summary>
    private int[] checksum_weight = new int[32] {
        1, 3, 9, 27, 2, 6, 18, 54, 4, 12, 36, 29, 8, 24, 72, 58, 16, 48, 65, 37,
        32, 17, 51, 74, 64, 34, 23, 69, 49, 68, 46, 59 };

    /// <summary>
    /// Nine finder patterns of five widths each, and every row sums to 15 modules. encode picks the
    /// left one by check value / 9 and the right one, read backwards, by check value % 9.
    /// </summary>
    private int[] finder_pattern = new int[45]
    {
        3, 8, 2, 1, 1,
        3, 5, 5, 1, 1,
        3, 3, 7, 1, 1,
        3, 1, 9, 1, 1,
        2, 7, 4, 1, 1,
        2, 5, 6, 1, 1,
        2, 3, 8, 1, 1,
        1, 5, 7, 1, 1,
        1, 3, 9, 1, 1
    };
    /// <summary>
    /// Per-row run-width strings built by encode. The drawing code reads each character as one run
    /// width and fills the even positions.
    /// </summary>
    private string[] pattern;
    /// <summary>
    /// Row heights matched to pattern by index. -1 marks a row that takes a share of the given
    /// height, and positive values are multiples of the module width.
    /// </summary>
    private int[] row_height;
    /// <summary>
    /// Fourteen-digit text: the input left-padded with zeros to 13 digits, plus the computed check
    /// digit.
    /// </summary>
    private string hrt;
    /// <summary>
    /// When true, encode adds 10^13 to the value and emits an extra leading separator row. Only the
    /// private set and unset methods change it.
    /// </summary>
    private bool linkageFlag;
    /// <summary>
    /// Module grid of up to 5 rows by 100 columns, with true for dark. encode clears it at the
    /// start of every call.
    /// </summary>
    private bool[,] grid = new bool[5, 100];
    /// <summary>
    /// Linkage separator row, written and emitted only when linkageFlag is set.
    /// </summary>
    private bool[] seperator = new bool[100];
    /// <summary>
    /// Reason for the last encode failure. The draw methods throw it as the exception message.
    /// </summary>
    private string error_msg = "";

    /// <summary>
    /// キャンバスをセットしてコンストラクタで初期化する
    /// </summary>
    /// <param name="canvas">描画先のキャンバス</param>
    public GS1_DataBar_14(SKCanvas canvas) {
      // No image path is set here, so draws stay on this canvas unless a call passes its own file
      // path.
      pG = new MauiGraphics(canvas);
      cm = new Common();
      cm.dpi = 96f;
      _imgFilePath = null;
    }

    /// <summary>
    /// 指定したイメージ保存先とイメージ形式を指定して，GS1-DataBar-14オブジェクトを初期化する．
    /// 既定の分解能は600dpiです．
    /// </summary>
    /// <param name="imgFilePath">描画後のイメージを保存するためのパス</param>
    /// <param name="imgFormat">描画後のイメージ形式</param>
    public GS1_DataBar_14(string imgFilePath, SKEncodedImageFormat imgFormat) {
      cm = new Common();
      cm.dpi = 600f;
      // An empty path from the format-only constructors is still non-null, so every draw from
      // those instances takes the bitmap branch. pG stays null until such a draw creates one.
      _imgFilePath = imgFilePath;
      _imgFormat = imgFormat;
      linkageFlag = false;
      SymbolType = DatabarType.OMNIDIRECTIONAL;
    }

    /// <summary>
    /// 指定したイメージ形式を指定して，GS1-DataBar-14オブジェクトを初期化する．
    /// 既定の分解能は600dpiです．
    /// </summary>
    /// <param name="imgFormat">描画後のイメージ形式</param>
    public GS1_DataBar_14(SKEncodedImageFormat imgFormat)
        : this("", imgFormat) {
    }

    /// <summary>
    /// GS1-DataBar-14オブジェクトをpng形式で初期化する．
    /// 既定の分解能は600dpi（dot/inch）です
    /// </summary>
    public GS1_DataBar_14()
        : this(SKEncodedImageFormat.Png) {
    }

    /// <summary>
    /// これ以外のキャンバスに描画するときのキャンバスの背景色．既定の画像形式がpngならば，既定値は透明で他形式ならば白です
    /// </summary>
    public SKColor BackColor {
      get {
        return _backColor;
      }
      set {
        _backColor = value;
      }
    }

    /// <summary>
    /// 描画時の文字色，線等の色．既定値は黒色です
    /// </summary>
    public SKColor ForeColor {
      get {
        return _foreColor;
      }
      set {
        _foreColor = value;
      }
    }

    /// <summary>
    /// 文字を出力するかどうか
    /// </summary>
    public bool TextWrite {
      get {
        return pTw;
      }
      set {
        pTw = value;
      }
    }

    /// <summary>
    /// 文字を均等割り付けするかどうかのフラグプロパティ
    /// </summary>
    public bool TextKintou {
      get {
        return pKintou;
      }
      set {
        pKintou = value;
      }
    }

    /// <summary>
    /// 文字出力時の文字フォントを指定するプロパティ
    /// </summary>
    public PelriraFont TextFont {
      get {
        return pFont;
      }
      set {
        pFont = value;
        // Assigning null throws NullReferenceException at this line, because the size is read from
        // the new font.
        sizeinPoint = pFont.Size * PelriraFont.FontScale;
      }
    }

    /// <summary>
    /// バーコードの描画角度
    /// </summary>
    public float RotateAngle {
      get {
        return pAngle;
      }
      set {
        pAngle = value;
      }
    }

    /// <summary>
    /// Draw でバーコードを描画するときに指定幅(width)にバーコード幅(width)を合わせる
    /// なお、Draw ではない、DrawDirect メソッドで幅(width)を"" に指定してもバーコード幅を文字列長に合わせる。
    /// </summary>
    public bool JustWidthInDrawDirect {
      get {
        return pJustWidth;
      }
      set {
        pJustWidth = value;
      }
    }

    /// <summary>
    /// 描画時の拡大率
    /// </summary>
    internal float DrawScale {
      get {
        return _scale;
      }
      set {
        _scale = value;
      }
    }

    /// <summary>
    /// バーコードの開始／終了コードを文字出力するかどうか
    /// </summary>
    public bool DispStartStopCode {
      get {
        return pDispStartStopCode;
      }
      set {
        pDispStartStopCode = value;
      }
    }

    /// <summary>
    /// プリンタによらない出来上がりバーコードの黒バー幅をドット単位で調整する
    /// ですので1しか変化しないans(細くなる)というような指定はできません
    /// </summary>
    public float KuroBarChousei {
      get {
        return pKuroBarChousei;
      }
      set {
        pKuroBarChousei = value;
      }
    }

    /// <summary>
    /// プリンタによらない出来上がりバーコードの黒バー幅をドット単位で調整する
    /// </summary>
    public float BlackBarAdjusterByDot {
      get {
        return pKuroBarChousei;
      }
      set {
        pKuroBarChousei = value;
      }
    }

    /// <summary>
    /// プリンタによらない出来上がりバーコードの白バー幅をドット単位で調整するプロパティ
    /// ですので1しか変化しないans(細くなる)というような指定はできません
    /// </summary>
    public float ShiroBarChousei {
      get {
        return pShiroBarChousei;
      }
      set {
        pShiroBarChousei = value;
      }
    }

    /// <summary>
    /// プリンタによらない出来上がりバーコードの白バー幅をドット単位で調整するプロパティ
    /// </summary>
    public float WhiteBarAdjusterByDot {
      get {
        return pShiroBarChousei;
      }
      set {
        pShiroBarChousei = value;
      }
    }

    /// <summary>
    /// 作成したバーコードのイメージバイナリを格納しているメモリストリームを取得する．
    /// </summary>
    public MemoryStream ImageStream {
      get {
        return _imageStream;
      }
      set {
        _imageStream = value;
      }
    }

    /// <summary>
    /// 作成したバーコードのイメージバイナリをBase64文字列型で取得する．
    /// </summary>
    public string ImageBase64 {
      get {
        // Stays empty until an image-file draw has stored a stream.
        if (_imageStream == null) {
          return string.Empty;
        } else {
          _imageStream.Position = 0;
          byte[] bcdImgBinary = _imageStream.ToArray();
          return Convert.ToBase64String(bcdImgBinary);
        }
      }
    }

    /// <summary>
    /// 作成してイメージファイルにするときのDPI値
    /// </summary>
    public float ImgDpi {
      get {
        return cm.dpi;
      }
      set {
        cm.dpi = value;
      }
    }

    /// <summary>
    /// draw
    /// 指定した位置に指定した大きさのGS1-DataBar-14バーコードを描画する
    /// 指定した大きさより幅が広いときには，横方向に縮めて表示し，指定した大きさより幅が狭いときには，横方向に引き延ばす．
    /// そのため線の太さは一律にはならない
    /// </summary>
    /// <param name="code">14桁すべての数字が入ったコード文字列</param>
    /// <param name="x">バーコード描画位置左上のx座標</param>
    /// <param name="y">バーコード描画位置左上のy座標</param>
    /// <param name="width">バーコードの幅</param>
    /// <param name="height">バーコードの高さ</param>
    public void Draw(string code, float x, float y, float width, float height) {
      // Passes no per-call path, so the constructor's _imgFilePath decides between canvas and
      // bitmap.
      Draw(code, x, y, width, height, null);
    }

    /// <summary>
    /// draw
    /// 指定した位置に指定した大きさのGS1-DataBar-14バーコードを描画し，指定したイメージファイルに描画結果を保存する．
    /// 指定した大きさより幅が広いときには，横方向に縮めて表示し，指定した大きさより幅が狭いときには，横方向に引き延ばす．
    /// そのため線の太さは一律にはならない
    /// </summary>
    /// <param name="code">14桁すべての数字が入ったコード文字列</param>
    /// <param name="x">バーコード描画位置左上のx座標</param>
    /// <param name="y">バーコード描画位置左上のy座標</param>
    /// <param name="width">バーコードの幅．拡大率</param>
    /// <param name="height">バーコードの高さ．拡大率</param>
    /// <param name="imgFilePath">バーコードイメージを保存するファイルパス</param>
    public void Draw(string code, float x, float y, float width, float height, string imgFilePath) {
      // Leaves pJustWidth set to true and then behaves exactly like DrawDirect, including
      // stretching the modules to the given width.
      pJustWidth = true;
      DrawDirect(code, x, y, width, height, imgFilePath);
    }

    //内部用で利用
    private void pDraw() {
      // Every drawing entry checks both flags on cm and throws before anything is encoded.
      if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
      if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");
      // ToUpper leaves digits unchanged, and encode rejects anything that is not a digit.
      string str = this.pCode.ToUpper();
      float textheight = 0;
      // Bitmap mode sizes the bitmap to pWidth by the bar height plus one text line (12, or the
      // font size). Canvas mode instead passes the bars' lower-left corner and the angle to
      // pG.Rotate, and RestoreState at the end is its counterpart.
      if (pImgFilePath != null) {
        // 画像ファイル作成
        if (this.TextWrite) {
          textheight = 12;
          if (this.pFont != null) textheight = pFont.Size;
        }
        //------------------
        // pG bitmapに
        pG = new MauiGraphics((int)pWidth, (int)(pHeight + textheight));
      } else if (pAngle != 0f) {
        pG.Rotate(pX, pY + pHeight, pAngle);
      }

      int realheight;

      realheight = (int)pHeight;

      // 描画に使用
      pMinLineWidth = 2;

      // バーコード文字列から描画情報を作成
      if (!this.encode(str)) {
        throw new Exception(this.error_msg);
      }

      float ttltwidth = 0;
      float pt = 0f;
      float[] row_h = new float[row_height.Length];
      float[] wh = new float[2];
      // The first pass only measures: ttltwidth ends as the last row's width in units, and pt sums
      // the row heights. For STACKED_OMNIDIRECTIONAL each -1 row becomes (realheight - 6) / 2.
      for (int i = 0; i < pattern.Length; i++) {
        ttltwidth = 0.0f;
        if (this.SymbolType == DatabarType.OMNIDIRECTIONAL) {
          row_h[0] = realheight;
        } else if (this.SymbolType == DatabarType.STACKED) {
          row_h[i] = pMinLineWidth * row_height[i];
        } else if (this.SymbolType == DatabarType.STACKED_OMNIDIRECTIONAL) {
          row_h[i] = pMinLineWidth * row_height[i];
          if (row_h[i] < 0) {
            row_h[i] = (realheight - pMinLineWidth * 3) / 2;
            wh[1] = row_h[i];
          } else {
            wh[0] = row_h[i];
          }
        }
        for (int j = 0; j < pattern[i].Length; j++) {
          int val = pattern[i][j] - '0';
          ttltwidth += (val * pMinLineWidth);
        }
        pt += row_h[i];
      }
      // Bars are drawn into a separate bitmap at their natural size and then scaled onto pG at
      // pWidth by pHeight, so module widths need not be whole pixels.
      MauiGraphics barimgG = new MauiGraphics((int)ttltwidth, realheight);

      float nwidth = (float)realheight / ((float)ttltwidth / pMinLineWidth) * pMinLineWidth;
      // バーコードイメージを作成
      float orgttltwidth = ttltwidth;
      float heightttl = pt;
      ttltwidth = 0.0f;
      pt = 0f;
      // The second pass draws. STACKED uses heightttl / 13 per unit because its row weights 5, 1
      // and 7 sum to 13; for example, heightttl 26 gives rows of 10, 2 and 14.
      for (int i = 0; i < pattern.Length; i++) {
        ttltwidth = 0;
        if (this.SymbolType == DatabarType.OMNIDIRECTIONAL) {
          row_h[0] = realheight;
        } else if (this.SymbolType == DatabarType.STACKED) {
          float hh = heightttl / Convert.ToSingle(13);
          row_h[i] = row_height[i] * hh;
        } else if (this.SymbolType == DatabarType.STACKED_OMNIDIRECTIONAL) {
          // wrate is pWidth per module, so the separator rows come out one module tall at the
          // final scale.
          float wrate = pWidth / (orgttltwidth / pMinLineWidth);
          row_h[i] = row_height[i] * wrate;
          if (row_h[i] < 0) {
            row_h[i] = (realheight - wrate * 3) / 2;
          }
        }
        for (int j = 0; j < pattern[i].Length; j++) {
          int val = pattern[i][j] - '0';
          // Even positions are bars and odd positions are gaps, so a gap only advances x.
          if ((j & 1) == 0) {
            barimgG.FillRectangle(_foreColor, new RectangleF(ttltwidth, pt, (val * pMinLineWidth), row_h[i]));
            ttltwidth += (val * pMinLineWidth);
          } else {
            ttltwidth += (val * pMinLineWidth);
          }
        }
        pt += row_h[i];
      }

      MemoryStream rotStream = pG.DrawImage(barimgG, pX, pY, pWidth, pHeight, _imgFilePath, 0);

      //プリンタの直線補正処理省略
      //文字の書き込み
      realheight = Convert.ToInt32(pHeight);
      if (pTw) {
        string htext = "(01)" + hrt;
        // htext is always 18 characters, so the remaining width is split into 17 equal steps, and
        // the first character sits a small margin in from pX.
        float charWidth = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (htext.Length - 1);
        for (int j = 0; j < htext.Length; j++) {
          pG.DrawString(htext.Substring(j, 1), pFont, _foreColor,
              pX + j * charWidth + cm.CmTo(pG, 0.05f), pY + (realheight + cm.CmTo(pG, 0.01f)) * pHeight / realheight);
        }
      }

      // 試用版シール貼付け
      Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 6f));
      // Bitmap mode hands the rotation, the background and the scaled bars to SaveRotateImage,
      // which also fills _imageStream. Canvas mode undoes the rotation set up at the start.
      if (pImgFilePath != null) {
        pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, textheight, pImgFilePath, _imgFormat, out _imageStream, _backColor, rotStream);
      } else if (pAngle != 0f) {
        pG.RestoreState();
      }
    }

    /// <summary>
    /// 指定した位置に最小線幅を指定してGS1-DataBar-14バーコードを描画する
    /// 印刷用除き印刷確認程度の利用ならば，最小線幅は指定しなくてよい．指定された値で描画します．
    /// 出来上がりはプリンタの特性によりずれます。そういう場合は_kuroBarChoseiプロパティ_shiroBarChoseiプロパティで調整する
    /// </summary>
    /// <param name="code">14桁すべての数字が入ったコード文字列</param>
    /// <param name="x">バーコード描画位置左上のx座標</param>
    /// <param name="y">バーコード描画位置左上のy座標</param>
    /// <param name="minLineWidth">最小線幅</param>
    /// <param name="height">バーコードの高さ</param>
    public void DrawDelicate(string code, float x, float y, float minLineWidth, float height) {
      DrawDelicate(code, x, y, minLineWidth, height, null);
    }

    /// <summary>
    /// 指定した位置に最小線幅を指定してGS1-DataBar-14バーコードを描画し，指定したイメージファイルに描画結果を保存する．
    /// 印刷用除き印刷確認程度の利用ならば，最小線幅は指定しなくてよい．指定された値で描画します．
    /// 出来上がりはプリンタの特性によりずれます。そういう場合は_kuroBarChoseiプロパティ_shiroBarChoseiプロパティで調整する
    /// </summary>
    /// <param name="code">14桁すべての数字が入ったコード文字列</param>
    /// <param name="x">バーコード描画位置左上のx座標</param>
    /// <param name="y">バーコード描画位置左上のy座標</param>
    /// <param name="minLineWidth">最小線幅</param>
    /// <param name="height">バーコードの高さ．拡大率</param>
    /// <param name="imgFilePath">バーコードイメージを保存するファイルパス</param>
    public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath) {
      Common saveCommon = null;

      pX = x;
      pY = y;
      pCode = code;

      pMinLineWidth = minLineWidth;

      pHeight = height;

      // 出力イメージファイルを保存する場合には，解像度を解析できるように単位をinchにしておく．
      pImgFilePath = _imgFilePath;
      // A per-call path overrides the constructor path, and either one switches to bitmap mode.
      if (imgFilePath != null) {
        pImgFilePath = imgFilePath;
      }
      if (pImgFilePath != null) {
        // The clone is taken before dpi may be raised to 600 and is assigned back after drawing,
        // so that change does not persist.
        saveCommon = cm.Clone();
        if (cm.dpi == 0f) {
          cm.dpi = 600f;
        }
        pX = 0f;
        pY = 0f;
      }

      // pDrawDelicate replaces pG with a bitmap in image mode. Saving it here lets the canvas
      // wrapper be restored afterwards.
      MauiGraphics savedG = pG;
      pDrawDelicate();

      if (pImgFilePath != null) {
        cm = saveCommon;
        pG = savedG;
      }
    }

    //内部用で利用
    private void pDrawDelicate() {
      if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
      if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");
      string str = this.pCode.ToUpper();
      float textheight = 0;
      if (pImgFilePath != null) {
        // 画像ファイル作成
        if (this.TextWrite) {
          textheight = 12;
          if (this.pFont != null) textheight = pFont.Size;
        }
        //------------------
        // pG bitmap に (at least 1024 wide, widened to the 96 modules)
        pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling(96 * pMinLineWidth)), 1024);
      } else if (pAngle != 0f) {
        pG.Rotate(pX, pY + pHeight, pAngle);
      }

      // バーコード文字列から描画情報を作成
      if (!this.encode(str)) {
        throw new Exception(this.error_msg);
      }
      // バーコード描画情報を描画
      float bufX = pX;
      float bufY = pY;
      float[] row_hi = new float[row_height.Length];
      // Modules are exactly pMinLineWidth wide, so a 96-module OMNIDIRECTIONAL row at 2 units is
      // 192 wide. STACKED rows are 5, 1 and 7 modules tall, and the STACKED_OMNIDIRECTIONAL
      // separators are 1 module tall.
      for (int i = 0; i < pattern.Length; i++) {
        bufX = pX;
        if (this.SymbolType == DatabarType.OMNIDIRECTIONAL) {
          row_hi[0] = pHeight;
        } else if (this.SymbolType == DatabarType.STACKED) {
          row_hi[i] = pMinLineWidth * row_height[i];
        } else if (this.SymbolType == DatabarType.STACKED_OMNIDIRECTIONAL) {
          row_hi[i] = pMinLineWidth * row_height[i];
          if (row_hi[i] < 0) {
            row_hi[i] = (pHeight - pMinLineWidth * 3) / 2;
          }
        }
        for (int j = 0; j < pattern[i].Length; j++) {
          int val = pattern[i][j] - '0';
          if ((j & 1) == 0) {
            //黒描画
            pG.FillRectangle(_foreColor, new RectangleF(bufX, bufY, (val * pMinLineWidth), row_hi[i]));
          }
          // x advances for bars and gaps alike. After the loop bufX marks the end of the last row,
          // which sets the text width and the saved image width.
          bufX += (val * pMinLineWidth);
        }
        bufY += row_hi[i];
      }
      //プリンタの直線補正処理省略
      //文字の書き込み
      if (pTw) {
        string htext = "(01)" + hrt;
        float charWidth = (bufX - pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (htext.Length - 1);
        for (int j = 0; j < htext.Length; j++) {
          pG.DrawString(htext.Substring(j, 1), pFont, _foreColor,
              pX + j * charWidth + cm.CmTo(pG, 0.05f), bufY + cm.CmTo(pG, 0.01f));
        }
      }

      Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 6f));
      if (pImgFilePath != null) {
        // bufX is the absolute end of the row. It equals the row width here because pX was forced
        // to 0 in bitmap mode.
        pG.SaveRotateImage(pAngle, pG.Context, (int)bufX, pHeight, textheight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
      } else if (pAngle != 0f) {
        pG.RestoreState();
      }
    }

    /// <summary>
    /// 指定した位置に指定した大きさのGS1-DataBar-14バーコードを描画する
    /// 指定した大きさに対して特性上幅が広いときには，横方向に縮めてしまう可能性があります
    /// 本メソッドは印刷描画のときに利用してください． 。
    /// 指定した大きさより幅が狭いときには，引き延ばします．そのため線の太さは一律にはならない
    /// </summary>
    /// <param name="code">14桁すべての数字が入ったコード文字列</param>
    /// <param name="x">バーコード描画位置左上のx座標</param>
    /// <param name="y">バーコード描画位置左上のy座標</param>
    /// <param name="width">バーコードの幅</param>
    /// <param name="height">バーコードの高さ</param>
    public void DrawDirect(string code, float x, float y, float width, float height) {
      DrawDirect(code, x, y, width, height, null);
    }

    /// <summary>
    /// 指定した位置に指定した大きさのGS1-DataBar-14バーコードを描画し，指定したイメージファイルに描画結果を保存する．
    /// 指定した大きさに対して特性上幅が広いときには，横方向に縮めてしまう可能性があります
    /// 本メソッドは印刷描画のときに利用してください． 。
    /// 指定した大きさより幅が狭いときには，引き延ばします．そのため線の太さは一律にはならない
    /// </summary>
    /// <param name="code">14桁すべての数字が入ったコード文字列</param>
    /// <param name="x">バーコード描画位置左上のx座標</param>
    /// <param name="y">バーコード描画位置左上のy座標</param>
    /// <param name="width">バーコードの幅．拡大率</param>
    /// <param name="height">バーコードの高さ．拡大率</param>
    /// <param name="imgFilePath">バーコードイメージを保存するファイルパス</param>
    public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath) {
      Common saveCommon = null;

      // 出力イメージファイルを保存する場合には，解像度を解析できるように単位をinchにしておく．
      pImgFilePath = _imgFilePath;
      if (imgFilePath != null) {
        pImgFilePath = imgFilePath;
      }
      // Bitmap mode draws at the origin of its own bitmap, while canvas mode uses the given
      // position. Both keep the requested size.
      if (pImgFilePath != null) {
        // Same save and restore of cm and pG as in DrawDelicate.
        saveCommon = cm.Clone();
        if (cm.dpi == 0f) {
          cm.dpi = 600f;
        }
        pX = 0f;
        pY = 0f;
        pHeight = height;
        pWidth = width;
      } else {
        pX = x;
        pY = y;
        pHeight = height;
        pWidth = width;
      }
      pCode = code;
      pMinLineWidth = 1f;
      // Only the empty string is caught here and returns without drawing or throwing. A null code
      // reaches ToUpper in pDrawDirect and throws NullReferenceException.
      if (pCode == "") return;
      MauiGraphics savedG = pG;
      pDrawDirect();

      if (pImgFilePath != null) {
        cm = saveCommon;
        pG = savedG;
      }
    }

    //内部用で利用
    private void pDrawDirect() {
      if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
      if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");
      string str = this.pCode.ToUpper();
      float textheight = 0;
      if (pImgFilePath != null) {
        // 画像ファイル作成
        if (this.TextWrite) {
          textheight = 12;
          if (this.pFont != null) textheight = pFont.Size;
        }
        //------------------
        // pG bitmapに
        pG = new MauiGraphics((int)pWidth, (int)(pHeight + textheight)); // 最初だけ初期化
      } else if (pAngle != 0f) {
        pG.Rotate(pX, pY + pHeight, pAngle);
      }
      // バーコード文字列から描画情報を作成
      if (!this.encode(str)) {
        throw new Exception(this.error_msg);
      }
      float bufX = pX;
      float bufY = pY;
      // The first pass runs at one unit per module purely to measure, and it fills nothing.
      pMinLineWidth = 1f;
      float[] row_hi = new float[row_height.Length];
      for (int i = 0; i < pattern.Length; i++) {
        bufX = pX;
        if (this.SymbolType == DatabarType.OMNIDIRECTIONAL) {
          row_hi[0] = pHeight;
        } else if (this.SymbolType == DatabarType.STACKED) {
          row_hi[i] = pMinLineWidth * row_height[i];
        } else if (this.SymbolType == DatabarType.STACKED_OMNIDIRECTIONAL) {
          row_hi[i] = pMinLineWidth * row_height[i];
          if (row_hi[i] < 0) {
            row_hi[i] = (pHeight - pMinLineWidth * 3) / 2;
          }
        }
        for (int j = 0; j < pattern[i].Length; j++) {
          int val = pattern[i][j] - '0';
          bufX += (val * pMinLineWidth);
        }
        bufY += row_hi[i];
      }
      // 描画倍率を算出
      float rate = pWidth / (bufX - pX);
      pMinLineWidth = rate;

      // The bitmap is created again, so the second pass starts from an empty one.
      if (pImgFilePath != null) {
        pG = new MauiGraphics((int)pWidth, (int)(pHeight + textheight)); // 最初だけ初期化
      }

      bufX = pX;
      bufY = pY;

      // Only the bar fills run between BeginNoBlur and EndNoBlur. The text and the seal are drawn
      // after EndNoBlur.
      Util.BeginNoBlur(pG);

      for (int i = 0; i < pattern.Length; i++) {
        bufX = pX;
        if (this.SymbolType == DatabarType.OMNIDIRECTIONAL) {
          row_hi[0] = pHeight;
        } else if (this.SymbolType == DatabarType.STACKED) {
          row_hi[i] = pMinLineWidth * row_height[i];
        } else if (this.SymbolType == DatabarType.STACKED_OMNIDIRECTIONAL) {
          row_hi[i] = pMinLineWidth * row_height[i];
          if (row_hi[i] < 0) {
            row_hi[i] = (pHeight - pMinLineWidth * 3) / 2;
          }
        }
        for (int j = 0; j < pattern[i].Length; j++) {
          int val = pattern[i][j] - '0';
          if ((j & 1) == 0) {
            //黒で描画
            pG.FillRectangle(_foreColor, new RectangleF(bufX, bufY, (val * pMinLineWidth), row_hi[i]));
          }
          bufX += (val * pMinLineWidth);
        }
        bufY += row_hi[i];
      }

      Util.EndNoBlur(pG);

      //文字の書き込み
      if (pTw) {
        string htext = "(01)" + hrt;
        float charWidth = (bufX - pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / (htext.Length - 1);
        for (int j = 0; j < htext.Length; j++) {
          pG.DrawString(htext.Substring(j, 1), pFont, _foreColor,
              pX + j * charWidth + cm.CmTo(pG, 0.05f), bufY + cm.CmTo(pG, 0.01f));
        }
      }

      // 試用版シール貼付け
      Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 6f));
      if (pImgFilePath != null) {
        pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, textheight, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
      } else if (pAngle != 0f) {
        pG.RestoreState();
      }
    }

    /// <summary>
    /// SVG（Scalable Vector Graphics）ファイルを生成し、指定したファイルパスに保存する。
    /// 印刷描画と同様に、指定した幅・高さに対してバーコードを描画する。
    /// </summary>
    /// <param name="code">バーコード文字列（14桁の数字）</param>
    /// <param name="x">バーコードのX座標（左上）</param>
    /// <param name="y">バーコードのY座標（左上）</param>
    /// <param name="width">バーコードの幅</param>
    /// <param name="height">バーコードの高さ</param>
    /// <param name="filePath">保存先のファイルパス（.svgまたは.svgz）</param>
    public void WriteSVG(string code, float x, float y, float width, float height, string filePath) {
      // A null or empty code gives an empty string, and that empty content is still written to the
      // file.
      string svgContent = GenerateSVG(code, x, y, width, height);
      // .svg is appended only when neither .svg nor .svgz ends the path, compared
      // case-insensitively. For example, out.SVG is kept as it is and out.txt becomes out.txt.svg.
      if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) && !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase)) {
        filePath += ".svg";
      }
      System.IO.File.WriteAllText(filePath, svgContent, Encoding.UTF8);
    }

    /// <summary>
    /// SVG（Scalable Vector Graphics）ファイル形式の文字列を生成して返す
    /// </summary>
    /// <param name="code">バーコード文字列（14桁の数字）</param>
    /// <param name="x">バーコードのX座標（左上）</param>
    /// <param name="y">バーコードのY座標（左上）</param>
    /// <param name="width">バーコードの幅</param>
    /// <param name="height">バーコードの高さ</param>
    /// <returns>SVG（Scalable Vector Graphics）ファイル形式の文字列</returns>
    public string WriteSVGToString(string code, float x, float y, float width, float height) {
      return GenerateSVG(code, x, y, width, height);
    }

    /// <summary>
    /// 指定されたパラメータからSVG形式のバーコードを生成する。
    /// </summary>
    /// <param name="code">バーコード文字列</param>
    /// <param name="x">描画開始位置X</param>
    /// <param name="y">描画開始位置Y</param>
    /// <param name="width">バーコード幅</param>
    /// <param name="height">バーコード高さ</param>
    /// <returns>SVG形式の文字列</returns>
    private string GenerateSVG(string code, float x, float y, float width, float height) {
      // Unlike the draw methods, a null or empty code returns an empty string here, before the
      // flags on cm are checked.
      if (string.IsNullOrEmpty(code)) return string.Empty;

      if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
      if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

      string str = code.ToUpper();

      if (!this.encode(str)) {
        throw new Exception(this.error_msg);
      }

      // フォントパラメータの抽出
      float fontSize = 14f;
      string fontFamily = "Arial";
      string fontWeight = "normal";
      string fontStyle = "normal";
      string textDecoration = "none";

      // A given font's size is scaled by 1.5 for SVG units, and textDecoration always stays none.
      if (pFont != null) {
        fontSize = pFont.Size * 1.5f;
        fontFamily = pFont.Name;
        fontWeight = pFont.IsBold ? "bold" : "normal";
        fontStyle = pFont.IsItalic ? "italic" : "normal";
      }

      float ttltwidth = 0;

      // The module count is taken from row 0 only, for example 96 for OMNIDIRECTIONAL, so width
      // 192 gives nwidth of 2 units per module.
      for (int j = 0; j < pattern[0].Length; j++) {
        int val = pattern[0][j] - '0';
        ttltwidth += val;
      }

      float nwidth = (float)width / ttltwidth;

      float[] row_h = new float[pattern.Length];
      float tolalBarHeight = 0f;

      // Row heights follow pDrawDirect: OMNIDIRECTIONAL takes the full height, STACKED uses 5, 1
      // and 7 modules, and the two -1 rows of STACKED_OMNIDIRECTIONAL share the height minus three
      // module rows.
      for (int i = 0; i < pattern.Length; i++) {
        if (this.SymbolType == DatabarType.OMNIDIRECTIONAL) {
          row_h[i] = height;
        } else if (this.SymbolType == DatabarType.STACKED) {
          row_h[i] = nwidth * row_height[i];
        } else if (this.SymbolType == DatabarType.STACKED_OMNIDIRECTIONAL) {
          row_h[i] = nwidth * row_height[i];
          if (row_h[i] < 0) {
            row_h[i] = (height - nwidth * 3) / 2;
          }
        }
        tolalBarHeight += row_h[i];
      }

      // The document size includes x and y, so the symbol sits inside the viewBox at its offset,
      // and the text area adds fontSize + 4.
      float textAreaHeight = pTw ? (fontSize + 4f) : 0f;
      float svgWidth = x + width;
      float svgHeight = y + tolalBarHeight + textAreaHeight;

      StringBuilder sb = new StringBuilder();

      sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
      // InvariantCulture keeps the decimal separator a dot in every numeric attribute, whatever
      // the current culture.
      sb.AppendFormat(CultureInfo.InvariantCulture,
          "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" " +
          "width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n",
          svgWidth, svgHeight);

      // 背景色の描画
      string bgColor = Util.ColorToSvgString(_backColor);
      sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n", svgWidth, svgHeight, bgColor);

      string foreColorSvg = Util.ColorToSvgString(_foreColor);

      // バーコード本体の描画
      float bufY = y;
      for (int i = 0; i < pattern.Length; i++) {
        float bufX = x;
        for (int j = 0; j < pattern[i].Length; j++) {
          int val = pattern[i][j] - '0';
          float barWidth = val * nwidth;
          if ((j & 1) == 0) {
            sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n", bufX, bufY, barWidth, row_h[i], foreColorSvg);
          }
          bufX += barWidth;
        }
        bufY += row_h[i];
      }

      // 出力（ 1 次元テキスト）の描画
      if (pTw) {
        string htext = "(01)" + hrt;

        // バーの下端からフォントサイズ分下に描画
        float textY = bufY + fontSize;
        // Characters are placed at fixed steps over width minus one font size. Math.Max guards the
        // divisor, although htext is always 18 characters here.
        float charWidth = (width - fontSize) / Math.Max(1, htext.Length - 1);

        for (int j = 0; j < htext.Length; j++) {
          float charX = x + j * charWidth;
          // Each character becomes its own text element at its own x, with its content escaped for
          // XML.
          sb.AppendFormat(CultureInfo.InvariantCulture,
              "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
              charX, textY, fontFamily, fontSize, fontWeight, fontStyle, textDecoration, foreColorSvg,
              System.Security.SecurityElement.Escape(htext.Substring(j, 1)));
        }
      }

      // 試用版シールの描画
      sb.Append(Util.GetTrialTextSvgElement(x, y + 14f));

      sb.AppendLine("</svg>");

      return sb.ToString();
    }

    /// <summary>
    /// Makes the next encode add 10^13 and emit a linkage separator row.
    /// </summary>
    private void setLinkageFlag() {
      linkageFlag = true;
    }

    private void unsetLinkageFlag() {
      linkageFlag = false;
    }

    /// <summary>
    /// 符号化処理
    /// </summary>
    /// <param name="content">符号化対象文字列</param>
    /// <returns>true/false(成功/失敗)</returns>
    private bool encode(string content) {
      // Works in stages. The numeric value is split into four characters, each character into odd
      // and even width sets, and a check value then picks two finder patterns. The resulting 46
      // element widths are laid into grid rows for SymbolType and turned into pattern strings and
      // row heights, and hrt receives the padded digits plus the check digit.
      BigInteger value, d1, d2;
      int[] group_val = new int[4];
      int[] group_widths = new int[4];
      int[] g_sum = new int[4];
      int[] v_r = new int[4];
      int i;
      int full_width = 0;
      int[,] s = new int[8, 4];
      uint c = 0;
      int check_widths, c_left;
      int[] data_chars = new int[46];
      int loop, loop2, loop3;
      int indexchar;
      char latch;
      int v, n, t;
      string btext;
      string jsegari;

      // At most 13 digits are accepted, because the fourteenth digit, the check digit, is computed
      // below from hrt.
      if (content.Length > 13) {
        error_msg = "Input too long";
        return false;
      }
      // 数字以外が混入しているとき
      if (!Regex.IsMatch(content, @"^[0-9]+$")) {
        // The regex also fails on an empty string, so empty input reports this message.
        error_msg = "Invalid characters in input";
        return false;
      }

      // grid is shared between calls and rows are only partly rewritten, so every module is
      // cleared first.
      for (i = 0; i < 100; i++) {
        for (int j = 0; j < 5; j++) {
          grid[j, i] = false;
        }
      }

      // A 13-digit value stays below 10^13, and with linkage below 2 times 10^13, so d1, d2 and
      // the four quotients below fit in int.
      value = BigInteger.Parse(content);
      if (linkageFlag) {
        // 最上位ビットが立つ（1桁目に1が立つ）
        value += BigInteger.Parse("10000000000000");
        full_width = 1;
      }

      // Divide by 1597 by breaking it down into two steps (1597 * 2840 = 4537077)
      d1 = value / BigInteger.Parse("4537077");
      d2 = value % BigInteger.Parse("4537077");

      // group_val[0] and [1] are the quotient and remainder of d1 by 1597, and [2] and [3] those
      // of d2. For example, value 1 gives 0, 0, 0, 1.
      value = d1 / BigInteger.Parse("1597");
      group_val[0] = (int)value;
      value = d1 % BigInteger.Parse("1597");
      group_val[1] = (int)value;
      value = d2 / BigInteger.Parse("1597");
      group_val[2] = (int)value;
      value = d2 % BigInteger.Parse("1597");
      group_val[3] = (int)value;

      string dbgg;
      dbgg = "";
      dbgg += "Data characters: ";
      for (n = 0; n < 4; n++)
        dbgg = dbgg + group_val[n].ToString() + " ";
      dbgg += "\n";

      // group_widths について
      // group_val が表にあてはまれば その表番号を group_widths に入れる
      if (group_val[0] >= 0 && group_val[0] <= 160) {
        group_widths[0] = 0;
      }
      if (group_val[0] >= 161 && group_val[0] <= 960) {
        group_widths[0] = 1;
      }
      if (group_val[0] >= 961 && group_val[0] <= 2014) {
        group_widths[0] = 2;
      }
      if (group_val[0] >= 2015 && group_val[0] <= 2714) {
        group_widths[0] = 3;
      }
      if (group_val[0] >= 2715 && group_val[0] <= 2840) {
        group_widths[0] = 4;
      }
      // The remainders 1 and 3 can only be 0..1596, so they use the inner groups 5-8. Characters 0
      // and 2 use the outer groups 0-4.
      if (group_val[1] >= 0 && group_val[1] <= 335) {
        group_widths[1] = 5;
      }
      if (group_val[1] >= 336 && group_val[1] <= 1035) {
        group_widths[1] = 6;
      }
      if (group_val[1] >= 1036 && group_val[1] <= 1515) {
        group_widths[1] = 7;
      }
      if (group_val[1] >= 1516 && group_val[1] <= 1596) {
        group_widths[1] = 8;
      }
      if (group_val[3] >= 0 && group_val[3] <= 335) {
        group_widths[3] = 5;
      }
      if (group_val[3] >= 336 && group_val[3] <= 1035) {
        group_widths[3] = 6;
      }
      if (group_val[3] >= 1036 && group_val[3] <= 1515) {
        group_widths[3] = 7;
      }
      if (group_val[3] >= 1516 && group_val[3] <= 1596) {
        group_widths[3] = 8;
      }
      if (group_val[2] >= 0 && group_val[2] <= 160) {
        group_widths[2] = 0;
      }
      if (group_val[2] >= 161 && group_val[2] <= 960) {
        group_widths[2] = 1;
      }
      if (group_val[2] >= 961 && group_val[2] <= 2014) {
        group_widths[2] = 2;
      }
      if (group_val[2] >= 2015 && group_val[2] <= 2714) {
        group_widths[2] = 3;
      }
      if (group_val[2] >= 2715 && group_val[2] <= 2840) {
        group_widths[2] = 4;
      }

      // This loop first splits every character the outer way (quotient is the odd value, remainder
      // the even value), and the lines after it redo 1 and 3 the inner way round. For example,
      // inner value 400 is in group 6: 400 - 336 = 64, so the odd value is 64 % 20 = 4 and the
      // even value 64 / 20 = 3.
      for (i = 0; i < 4; i++) {
        v_r[i] = (group_val[i] - g_sum_table[group_widths[i]]) / t_table[group_widths[i]];
        g_sum[i] = (group_val[i] - g_sum_table[group_widths[i]]) % t_table[group_widths[i]];
      }
      v_r[1] = (group_val[1] - g_sum_table[group_widths[1]]) % t_table[group_widths[1]];
      g_sum[1] = (group_val[1] - g_sum_table[group_widths[1]]) / t_table[group_widths[1]];
      v_r[3] = (group_val[3] - g_sum_table[group_widths[3]]) % t_table[group_widths[3]];
      g_sum[3] = (group_val[3] - g_sum_table[group_widths[3]]) / t_table[group_widths[3]];
      v_r[2] = (group_val[2] - g_sum_table[group_widths[2]]) / t_table[group_widths[2]];
      g_sum[2] = (group_val[2] - g_sum_table[group_widths[2]]) % t_table[group_widths[2]];

      // chars変換（v_r[i], g_sum[i]）
      for (i = 0; i < 4; i++) {
        // The last getWidths argument 0 excludes width sets without a one-module element. Outer
        // characters apply that to their even set and inner characters to their odd set. Odd-set
        // widths go to even rows of s and even-set widths to odd rows, so s[0..7, i] alternates
        // the two sets.
        if ((i == 0) || (i == 2)) {
          getWidths(v_r[i], modules_odd[group_widths[i]], 4, widest_odd[group_widths[i]], 1);
          s[0, i] = widths[0];
          s[2, i] = widths[1];
          s[4, i] = widths[2];
          s[6, i] = widths[3];
          getWidths(g_sum[i], modules_even[group_widths[i]], 4, widest_even[group_widths[i]], 0);
          s[1, i] = widths[0];
          s[3, i] = widths[1];
          s[5, i] = widths[2];
          s[7, i] = widths[3];
        } else {
          getWidths(v_r[i], modules_odd[group_widths[i]], 4, widest_odd[group_widths[i]], 0);
          s[0, i] = widths[0];
          s[2, i] = widths[1];
          s[4, i] = widths[2];
          s[6, i] = widths[3];
          getWidths(g_sum[i], modules_even[group_widths[i]], 4, widest_even[group_widths[i]], 1);
          s[1, i] = widths[0];
          s[3, i] = widths[1];
          s[5, i] = widths[2];
          s[7, i] = widths[3];
        }
      }

      // Calculate check character
      //   CHECKSUM THE FIRST VALUE OF EACH CHARACTER PAIR
      //  AND MULTIPLY BY 1
      //  CHECKSUM THE SECOND VALUE OF EACH CHARACTER PAIR
      //  AND MULTIPLY BY 3
      c = 0;
      // Character 0 uses weights 0-7, character 1 uses 8-15, and so on, with one weight per
      // element width.
      for (i = 0; i < 8; i++) {
        c += (uint)(checksum_weight[i] * s[i, 0]);
        c += (uint)(checksum_weight[i + 8] * s[i, 1]);
        c += (uint)(checksum_weight[i + 16] * s[i, 2]);
        c += (uint)(checksum_weight[i + 24] * s[i, 3]);
      }
      // Calculate check character value; modulo 79 of the entire message    
      c %= 79;
      // Results 8 and 72 are skipped: 7 stays 7, 8 becomes 9, 71 becomes 73, and the largest, 78,
      // becomes 80, keeping c within the 81 finder combinations.
      if (c >= 8)
        c++;
      if (c >= 72)
        c++;

      // Calculate check character widths; derived from 9x2 grid
      // (see 5.2.6.5 of the spec)
      check_widths = (int)c / 9;
      // For example, c = 20 picks finder row 2 on the left and row 2 backwards on the right, and c
      // = 80 picks row 8 on both sides.
      c_left = (int)c % 9;

      dbgg = dbgg + "Checksum: " + c.ToString() + "\n";

      // Fill out characters
      //  CHARACTER ARRANGEMENT: LEFT 01 RIGHT
      //  
      // DATA:0..10　FINDER:11..15　DATA:16..30
      // CHECKSUM:31..35　DATA:36..45
      // FINDER:46..50　DATA:51..65
      data_chars[0] = 1;
      data_chars[1] = 1;
      data_chars[44] = 1;
      data_chars[45] = 1;
      // Element layout: 0-1 guard, 2-9 character 0, 10-14 left finder, 15-22 character 1
      // backwards, 23-30 character 3, 31-35 right finder backwards, 36-43 character 2 backwards,
      // 44-45 guard. The widths total 96 modules.
      for (i = 0; i < 8; i++) {
        data_chars[i + 2] = s[i, 0];
        data_chars[i + 15] = s[7 - i, 1];
        data_chars[i + 23] = s[i, 3];
        data_chars[i + 36] = s[7 - i, 2];
      }
      // Finder pattern
      for (i = 0; i < 5; i++) {
        data_chars[i + 10] = finder_pattern[i + 5 * check_widths];
        data_chars[i + 31] = finder_pattern[4 - i + 5 * c_left];
      }

      int row_count = 0;
      int max_width = 0;
      // Seperator pattern
      for (i = 0; i < 100; i++) {
        seperator[i] = false;
      }

      if (this.SymbolType == DatabarType.OMNIDIRECTIONAL) {
        // Element 0 is a space. latch starts at '0' and flips after each element, and only the
        // modules under '1' are set, so spaces rely on the cleared grid.
        indexchar = 0;
        latch = '0';
        for (loop = 0; loop < 46; loop++) {
          for (loop2 = 0; loop2 < data_chars[loop]; loop2++) {
            if (latch == '1') {
              setGridModule(row_count, indexchar);
            }
            indexchar++;
          }
          if (latch == '1') {
            latch = '0';
          } else {
            latch = '1';
          }
        }
        // For this layout max_width becomes 96, the number of columns emitted per row.
        if (max_width < indexchar) {
          max_width = indexchar;
        }

        if (linkageFlag) {
          // The linkage row is the inverse of row 0 over columns 4-91. Over each finder area it
          // alternates dark and light across light modules, restarting after each dark one.
          for (i = 4; i < 92; i++) {
            seperator[i] = !grid[0, i];
          }
          latch = '1';
          for (i = 16; i < 32; i++) {
            if (!grid[0, i]) {
              if (latch == '1') {
                seperator[i] = true;
                latch = '0';
              } else {
                seperator[i] = false;
                latch = '1';
              }
            } else {
              seperator[i] = false;
              latch = '1';
            }
          }
          latch = '1';
          for (i = 63; i < 78; i++) {
            if (!grid[0, i]) {
              if (latch == '1') {
                seperator[i] = true;
                latch = '0';
              } else {
                seperator[i] = false;
                latch = '1';
              }
            } else {
              seperator[i] = false;
              latch = '1';
            }
          }
        }
        row_count++;

        //////////////////////////////////////////////////////
        // Generate the human readable form
        //////////////////////////////////////////////////////
        t = 0;
        v = 0;
        btext = "(01)";
        hrt = "";
        for (i = content.Length; i < 13; i++) {
          hrt += "0";
        }
        hrt += content;
        for (i = 0; i < 13; i++) {
          t += hrt[i] - '0';
          if ((i & 1) == 0) {
            t += 2 * (hrt[i] - '0');
          }
        }
        v = 10 - t % 10;
        if (v == 10)
          v = 0;

        hrt = hrt + (char)(v + '0');
        btext += hrt;
      }
      ////////////////////
      // IS THE STACKED
      ////////////////////
      t = 0;
      v = 0;
      hrt = "";
      for (i = content.Length; i < 13; i++) {
        hrt += "0";
      }
      hrt += content;
      // hrt is rebuilt here for every symbol type. The check digit weights even indexes by 3 and
      // odd ones by 1; for example, "1" pads to 0000000000001, the sum is 3 and the check digit 7,
      // giving 00000000000017.
      for (i = 0; i < 13; i++) {
        t += hrt[i] - '0';
        if ((i & 1) == 0) {
          t += 2 * (hrt[i] - '0');
        }
      }
      v = 10 - t % 10;
      if (v == 10)
        v = 0;

      hrt = hrt + (char)(v + '0');
      if (this.SymbolType == DatabarType.STACKED) {
        // The STACKED top row holds elements 0-22 (guard, character 0, left finder, character 1)
        // starting with a space at column 0. A bar and a space are then added as the right guard,
        // making 50 columns.
        indexchar = 0;
        latch = '0';
        for (loop = 0; loop < 23; loop++) {
          for (loop2 = 0; loop2 < data_chars[loop]; loop2++) {
            if (latch == '1') {
              setGridModule(row_count, indexchar);
            } else {
              unsetGridModule(row_count, indexchar);
            }
            indexchar++;
          }
          if (latch == '1') {
            latch = '0';
          } else {
            latch = '1';
          }
        }

        setGridModule(row_count, indexchar);
        unsetGridModule(row_count, indexchar + 1);

        // Row 1 is left for the separator. The bottom row starts with a bar and a space as its
        // left guard, then places elements 23-45 from column 2, beginning with a bar.
        row_count += 2;
        setGridModule(row_count, 0);
        unsetGridModule(row_count, 1);
        indexchar = 0;
        latch = '1';
        for (loop = 23; loop < 46; loop++) {
          for (loop2 = 0; loop2 < data_chars[loop]; loop2++) {
            if (latch == '1') {
              setGridModule(row_count, indexchar + 2);
            } else {
              unsetGridModule(row_count, indexchar + 2);
            }
            indexchar++;
          }
          if (latch == '1') {
            latch = '0';
          } else {
            latch = '1';
          }
        }
        // Separator Pattern Row
        for (i = 4; i < 46; i++) {
          // Where the top and bottom rows agree, the separator is dark only when both are light.
          // Where they differ, it is dark unless the module to its left is dark, which makes it
          // alternate.
          if (gridModuleIsSet((row_count - 2), i) == gridModuleIsSet(row_count, i)) {
            if (!gridModuleIsSet((row_count - 2), i)) {
              setGridModule(row_count - 1, i);
            }
          } else {
            if (!gridModuleIsSet(row_count - 1, i - 1)) {
              setGridModule(row_count - 1, i);
            }
          }
        }

        // SetLinkageFor Stacked
        if (linkageFlag) {
          // Same linkage rule as the single-row form, limited to the 46 columns of the top row.
          for (i = 4; i < 46; i++) {
            seperator[i] = !grid[0, i];
          }
          latch = '1';
          for (i = 16; i < 32; i++) {
            if (!grid[0, i]) {
              if (latch == '1') {
                seperator[i] = true;
                latch = '0';
              } else {
                seperator[i] = false;
                latch = '1';
              }
            } else {
              seperator[i] = false;
              latch = '1';
            }
          }
        }
        row_count++;

        // max_width is still 0 here for the stacked types, so it becomes the 50-column stacked
        // width.
        if (max_width < 50) {
          max_width = 50;
        }
      }
      if (this.SymbolType == DatabarType.STACKED_OMNIDIRECTIONAL) {
        /////////////////
        // 段積み全方位 //
        /////////////////
        indexchar = 0;
        // Builds the same top and bottom rows as STACKED, but puts them in grid rows 0 and 4,
        // leaving rows 1-3 for the separators.
        latch = '0';
        for (loop = 0; loop < 23; loop++) {
          for (loop2 = 0; loop2 < data_chars[loop]; loop2++) {
            if (latch == '1') {
              setGridModule(row_count, indexchar);
            } else {
              unsetGridModule(row_count, indexchar);
            }
            indexchar++;
          }
          latch = (latch == '1') ? '0' : '1';
        }
        setGridModule(row_count, indexchar);
        unsetGridModule(row_count, indexchar + 1);

        row_count += 4;
        setGridModule(row_count, 0);
        unsetGridModule(row_count, 1);
        indexchar = 0;
        latch = '1';
        for (loop = 23; loop < 46; loop++) {
          for (loop2 = 0; loop2 < data_chars[loop]; loop2++) {
            if (latch == '1') {
              setGridModule(row_count, indexchar + 2);
            } else {
              unsetGridModule(row_count, indexchar + 2);
            }
            indexchar++;
          }
          if (latch == '1') {
            latch = '0';
          } else {
            latch = '1';
          }
        }
        // Separator Pattern Row (between rows 2 and 3)
        for (loop = 5; loop < 46; loop += 2) {
          // The middle separator is dark at odd columns 5 to 45 and light elsewhere.
          setGridModule(row_count - 2, loop);
        }
        // Separator Pattern Row (between rows 1 and 2)
        for (i = 4; i < 46; i++) {
          // Row 1 is the inverse of the top row from column 4 to 45. Over columns 17-32 its dark
          // modules are then thinned, so a run of light modules in the top row gets alternating
          // dark and light.
          if (!gridModuleIsSet(row_count - 4, i)) {
            setGridModule(row_count - 3, i);
          }
        }

        latch = '1';
        for (i = 17; i < 33; i++) {
          if (!gridModuleIsSet(row_count - 4, i)) {
            if (latch == '1') {
              setGridModule(row_count - 3, i);
              latch = '0';
            } else {
              unsetGridModule(row_count - 3, i);
              latch = '1';
            }
          } else {
            unsetGridModule(row_count - 3, i);
            latch = '1';
          }
        }
        // Separator Pattern Row (between rows 1 and 2)
        for (i = 4; i < 46; i++) {
          // Row 3 is built the same way against the bottom row, thinning over columns 16-31.
          if (!gridModuleIsSet(row_count, i)) {
            setGridModule(row_count - 1, i);
          }
        }
        latch = '1';
        for (i = 16; i < 32; i++) {
          if (!gridModuleIsSet(row_count, i)) {
            if (latch == '1') {
              setGridModule(row_count - 1, i);
              latch = '0';
            } else {
              unsetGridModule(row_count - 1, i);
              latch = '1';
            }
          } else {
            unsetGridModule(row_count - 1, i);
            latch = '1';
          }
        }
        if (max_width < 50) {
          max_width = 50;
        }

        // SetLinkageFor Stacked
        if (linkageFlag) {
          for (i = 4; i < 46; i++) {
            seperator[i] = !grid[0, i];
          }
          latch = '1';
          for (i = 16; i < 32; i++) {
            if (!grid[0, i]) {
              if (latch == '1') {
                seperator[i] = true;
                latch = '0';
              } else {
                seperator[i] = false;
                latch = '1';
              }
            } else {
              seperator[i] = false;
              latch = '1';
            }
          }
        }
        row_count++;
      }

      // full_width is 1 only with linkageFlag. It shifts every data row down by one, leaving
      // pattern[0] for the linkage separator.
      pattern = new string[row_count + full_width];
      row_height = new int[row_count + full_width];

      if (linkageFlag) {
        jsegari = "";
        for (i = 0; i < max_width; i++) {
          if (seperator[i]) {
            jsegari += "1";
          } else {
            jsegari += "0";
          }
        }
        pattern[0] = cm.bin2pat(jsegari);
        row_height[0] = 1;
      }

      // Each grid row goes to cm.bin2pat as a string of exactly max_width characters, 1 for dark
      // and 0 for light.
      for (loop3 = 0; loop3 < row_count; loop3++) {
        jsegari = "";
        for (i = 0; i < max_width; i++) {
          if (grid[loop3, i]) {
            jsegari += "1";
          } else {
            jsegari += "0";
          }
        }
        pattern[loop3 + full_width] = cm.bin2pat(jsegari);
      }

      // -1 rows take the height given to the drawing methods, and positive values count module
      // widths. STACKED totals 13 modules, which pDraw relies on.
      if (this.SymbolType == DatabarType.OMNIDIRECTIONAL) {
        row_height[full_width] = -1;
      }
      if (this.SymbolType == DatabarType.STACKED) {
        row_height[0 + full_width] = 5;
        row_height[1 + full_width] = 1;
        row_height[2 + full_width] = 7;
      }
      if (this.SymbolType == DatabarType.STACKED_OMNIDIRECTIONAL) {
        row_height[0 + full_width] = -1;
        row_height[1 + full_width] = 1;
        row_height[2 + full_width] = 1;
        row_height[3 + full_width] = 1;
        row_height[4 + full_width] = -1;
      }

      if (linkageFlag) {
        row_count++;
      }

      return true;
    }

    /// <summary>
    /// Returns n choose r by multiplying n down to the larger of r and n - r while dividing by 1, 2
    /// and so on. Each division is exact because a product of k consecutive integers is divisible
    /// by k!. For example, C(5,2): 5 / 1 = 5, then 5 * 4 / 2 = 10. r = 0 returns 1.
    /// </summary>
    private int getCombinations(int n, int r) {
      int top, bottom, result, divisor, i;

      if ((n - r) > r) {
        bottom = r;
        top = n - r;
      } else {
        bottom = n - r;
        top = r;
      }

      result = 1;
      divisor = 1;
      for (i = n; i > top; i--) {
        result *= i;
        if (divisor <= bottom) {
          result /= divisor;
          divisor++;
        }
      }
      for (; divisor <= bottom; divisor++) {
        result /= divisor;
      }
      return result;
    }

    /// <summary>
    /// Turns the index val into element widths that sum to n, none wider than maxWidth, and writes
    /// them to the widths field. For each element it tries widths 1, 2 and so on, subtracting the
    /// number of sets that start with each width until val would go negative. It then keeps that
    /// width and continues with the remaining modules.
    /// </summary>
    private void getWidths(int val, int n, int elements, int maxWidth, int noNarrow) {
      int bar, elmWidth, mxwElement, subVal, lessVal;
      uint narrowMask = 0;

      for (bar = 0; bar < (elements - 1); bar++) {
        elmWidth = 1;
        narrowMask |= (uint)(1 << bar);
        while (true) {
          subVal = getCombinations(n - elmWidth - 1, elements - bar - 2);

          // While no element so far is one module wide, the sets whose remaining elements are all
          // wider than one module are left out of the count.
          if ((noNarrow == 0) && (narrowMask == 0)
               && (n - elmWidth - (elements - bar - 1) >= (elements - bar - 1))) {
            subVal -= getCombinations(n - elmWidth - (elements - bar), elements - bar - 2);
          }
          // Sets in which a remaining element would exceed maxWidth are removed. For the
          // second-to-last element this reduces to one check on the leftover width.
          if ((elements - bar - 1) > 1) {
            lessVal = 0;
            mxwElement = n - elmWidth - (elements - bar - 2);
            while (mxwElement > maxWidth) {
              lessVal += getCombinations(n - elmWidth - mxwElement - 1, elements - bar - 3);
              mxwElement--;
            }
            subVal -= lessVal * (elements - 1 - bar);
          } else if ((n - elmWidth) > maxWidth) {
            subVal--;
          }
          val -= subVal;
          if (val < 0)
            break;
          elmWidth++;
          narrowMask &= (uint)~(1 << bar);
        }
        // Undoes the last subtraction, leaving val as the index within the chosen width.
        val += subVal;
        n -= elmWidth;
        widths[bar] = elmWidth;
      }
      // bar equals elements - 1 here, so the final element gets the modules the others did not
      // use.
      widths[bar] = n;
    }

    private void setGridModule(int row, int column) {
      grid[row, column] = true;
    }

    private void unsetGridModule(int row, int column) {
      grid[row, column] = false;
    }

    private bool gridModuleIsSet(int row, int column) {
      return grid[row, column];
    }
  }
}
