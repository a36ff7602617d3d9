/*
 * Draws a 20-slot barcode of vertical bars from a string of digits, '-' and letters, either onto a
 * caller's Graphics, into an image file, or as SVG line elements. Draw and WriteSVG first store
 * the code, position and size in fields. The private Draw or SVG_Main then turns each character
 * into three-digit bar patterns, pads unused slots, appends a mod-19 check pattern between start
 * and stop patterns, and passes each digit to FillBarCodeBar or FillBarCodeBar_XML, which read
 * those fields to size and place one bar. Every size is derived from the point value through
 * _LICENSE.CmToPageUnits on the shared _Graphics, which the image and SVG paths swap out and
 * restore around their work. Rotation, scale and the black bar adjustment apply only to Draw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;
using System.Xml;

namespace Postal.BarCode
{
/// <summary>
/// Each call writes its inputs into the fields below, and the bar methods read those fields rather
/// than taking parameters, so one instance draws one barcode at a time.
/// </summary>
public class YubinCustomer
{
    //
    //クラスの宣言
    //
    private string _filePath;                   //ファイルパス
    /// <summary>
    /// Set by SVG_Main before its first bar; FillBarCodeBar_XML writes every line element through
    /// it.
    /// </summary>
    private XmlTextWriter _objXmlWriter = null;      //XmlTextWriterオブジェクト
    /// <summary>
    /// Target for every fill and every unit conversion. The file constructor leaves it null, and
    /// image output in Draw and SVG_Main each put a surface of their own here for the duration of
    /// the call.
    /// </summary>
    private Graphics _Graphics = null;          //Graphicsオブジェクト
    private string _Code = "";                  //印刷文字番号
    private float _X = 0F;                      //印刷X座標(mm)
    private float _Y = 0F;                      //印刷Y座標(mm)
    /// <summary>
    /// Size value: 8.5 gives bars 0.51 mm wide and 3.06 mm tall, and every other dimension scales
    /// linearly with it.
    /// </summary>
    private float _Point = 8.5F;                //追加時のポイント
    private float _RotateAngle = 0F;            //回転角度の変数定義
    /// <summary>
    /// Used by Draw both in ScaleTransform and to scale the rotation pivot; SVG output ignores it.
    /// </summary>
    private float _XYTaisyouTdFctr = 1.0f;       //描画比を大きくする場合に使用
    /// <summary>
    /// Supplies the DPI, bitmap creation, the rotation matrix, cm-to-page-unit conversion and the
    /// flags checked before and after drawing; both constructors replace this initial instance.
    /// </summary>
    private BarCodeWriter _LICENSE = new BarCodeWriter();   //ライセンスクラス
    /// <summary>
    /// Multiplies a width step of 0.0009999999 cm, about 0.01 mm, that FillBarCodeBar adds to every
    /// black bar; FillBarCodeBar_XML does not read it.
    /// </summary>
    private int _KuroBarChousei = 0;            //バー同士の離れに対する調整値
    private string _ImgFilePath = null;         //JPEGファイルのパス
    private ImageFormat _ImgFormat = null;      //ImageFormat
    /// <summary>
    /// Path for the current Draw call: the per-call argument if one is given, otherwise
    /// _ImgFilePath. A non-null value switches the private Draw into bitmap mode.
    /// </summary>
    private string _ImgFilePathTmp = null;      //JPEGファイルのパス
    /// <summary>
    /// The private Draw forces this to Millimeter at each call before it is passed to CreateBitmap.
    /// </summary>
    private GraphicsUnit _ImgDrawUnit;          //画像化の際の描画単位

    //
    //    <<<Graphics>>>
    //
    //    ■コンストラクター（Graphics）
    //
    //        Graphicsに描画する場合は、必ずこのコンストラクターを使用して下さい。
    //
    //    ○引き数
    //
    //        GraphicsがPrintPageEventArgs.Graphicsのようにimmutableの場合はnewしなければならないので、
    //        このようになります。使用方法は下のように可変にして下さい。
    //
    //        Graphics graphic = Graphics.FromImage(new Bitmap(19, 600, PixelFormat.Format32bppArgb));
    //        ・・・
    //        YubinCustomer customer; 
    //        customer = new YubinCustomer(graphic);
    //
    public YubinCustomer(Graphics g)
    {
        // CustomDpi keeps the starting value of a new BarCodeWriter; Draw raises it to 600 only
        // while making an image, and only when it is 0.
        _Graphics = g;
        _LICENSE = new BarCodeWriter();
        _ImgFilePath = null;
        _ImgFormat = ImageFormat.Png;
        _ImgDrawUnit = GraphicsUnit.Millimeter;
    }

    //
    //    <<<ファイル>>>
    //
    //    ■コンストラクター（ファイル）
    //
    //        ファイルに直接描写する場合に使用
    //
    //    ○引き数
    //
    //        <imgFilePath> ------ ファイルパス
    //        <imgFormat> ------ ImageFormat
    //
    public YubinCustomer(string imgFilePath, ImageFormat imgFormat)
    {
        // No Graphics is kept, so output has to go to a file. A Draw call with a null path falls
        // back to the _ImgFilePath set here, and WriteSVG takes x and y in mm.
        _LICENSE = new BarCodeWriter();
        _LICENSE.CustomDpi = 600F;
        _ImgFilePath = imgFilePath;
        _ImgFormat = imgFormat;
        _ImgDrawUnit = GraphicsUnit.Millimeter;
    }

    //
    //    ■バー同士の離れに対する調整値を取得、設定するプロパティです。
    //
    //    ○設定値
    //        バー同士が離れるので、バーを太くする必要がある場合に設定します。
    //        通常は0で構いません。
    //        -3から3の範囲で設定して下さい。
    //
    public int KuroBarChousei
    {
        get
        {
            return _KuroBarChousei;
        }
        set
        {
            // Stored as given. The value multiplies the width step in FillBarCodeBar, so 2 widens
            // each black bar by about 0.02 mm and -1 narrows it by about 0.01 mm.
            _KuroBarChousei = value;
        }
    }

    //
    //    ■回転角度を取得、設定するプロパティです。
    //
    //    ○設定値
    //        回転させる角度の設定をできます。
    //        -360 ～ 360 を設定できます。
    //
    public float RotateAngle
    {
        get
        {
            return _RotateAngle;
        }
        set
        {
            // Read only by the private Draw, which passes it to CreateRotationMatrix; WriteSVG
            // output is never rotated.
            _RotateAngle = value;
        }
    }

    /// <summary>
    /// Internal access to the draw scale factor; 1.0 leaves all sizes as computed from the point
    /// value.
    /// </summary>
    internal float Scale
    {
        get
        {
            return _XYTaisyouTdFctr;
        }
        set
        {
            _XYTaisyouTdFctr = value;
        }
    }

    //
    //    ■DPI解像度を取得、設定するプロパティです。
    //
    //    ○設定値
    //        JPEG作成時のDPIを設定できます。
    //        1 ～ 2400 の見込みです。
    //
    //    ○デフォルト値
    //        600
    //
    public float ImgDpi
    {
        get
        {
            return _LICENSE.CustomDpi;
        }
        set
        {
            // Writes straight into _LICENSE, so the value persists between calls. Draw and
            // WriteSVG change it only for the length of a call.
            _LICENSE.CustomDpi = value;
        }
    }

    //
    //    ●Draw①
    //
    //    ○機能
    //        イメージとして作成、もしくはGraphicsに直接描写を行います。
    //        描写対象はGraphicsですので、PrintPageEventArgsに対してなどに
    //        使用することが可能です。
    //
    //    ○引き数
    //        <code>   :        印刷データストリング
    //        <x>      :        印刷位置
    //        <y>      :        印刷位置
    //        <point>  :        印刷倍率＝８．５（正規サイズ）
    //
    public void Draw(string code, float x, float y, float point)
    {
        // A null path leaves the choice to the path given at construction, if there is one.
        Draw(code, x, y, point, (string)null);
    }

    //
    //    ●Draw②
    //
    //    ○機能
    //        イメージとして作成、もしくはGraphicsに直接描写を行います。
    //        描写対象はGraphicsですので、PrintPageEventArgsに対してなどに
    //        使用することが可能です。
    //   
    //    ○引き数
    //        <code>   :        印刷データストリング
    //        <x>      :        印刷位置
    //        <y>      :        印刷位置
    //        <point>  :        印刷倍率＝８．５（正規サイズ）
    //        <imgFilePath> ------ Jpeg, Bmp, Png ファイルパス
    public void Draw(string code, float x, float y, float point, string imgFilePath)
    {
        BarCodeWriter tmplic = null;

        // x and y are in the page units of the target surface, because they are added directly to
        // widths returned by CmToPageUnits.
        _X = x;
        _Y = y;
        _Code = code;
        _Point = point;

        //データ未入力チェック
        if (_Code == "") return;
        // An empty code or a zero or negative size returns without drawing and without an error.
        if (_Point <= 0)
        {
            return;
        }

        _ImgFilePathTmp = _ImgFilePath;
        if (imgFilePath != null)
        {
            _ImgFilePathTmp = imgFilePath;
        }

        if (_ImgFilePathTmp != null)
        {
            // The clone is taken before the DPI default is set, so restoring it at the end leaves
            // the instance's DPI as it was once the call completes.
            tmplic = _LICENSE.Clone();

            if (_LICENSE.CustomDpi == 0)
            {
                _LICENSE.CustomDpi = 600;
            }

            // The bars start at the bitmap's origin, so the caller's x and y play no part in image
            // output.
            _X = 0;
            _Y = 0;
        }

        //印刷バーコードクラスＣＡＬＬ　≪印刷実行部≫
        Draw();

        if (_ImgFilePathTmp != null)
        {
            // Puts back the state cloned above, undoing any DPI default set for this image.
            _LICENSE = tmplic;
        }
    }

    //
    //    ●Draw
    //
    private void Draw()
    {
        //ライセンスチェック
        if (_LICENSE.IsExpired) throw new Exception("試用期間が終了しています。");
        if (_LICENSE.IsDemo) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

        // Fixed here so CreateBitmap always receives millimetres as the unit of imgWidth and
        // imgHeight.
        _ImgDrawUnit = GraphicsUnit.Millimeter;

        Bitmap bitmap = null;
        Graphics savedGraphic = null;

        // For point 8.5 and y 0, the height is 3.06 + 1 = 4.06 and the width is 260 bar widths,
        // 132.6. The bars themselves span 67 bars × 2 widths = 134 widths, 68.34, so the saved
        // image is cropped later.
        float imgHeight = 3.6F * _Point / 10 + _Y + 1;
        float imgWidth = 0.6F * _Point / 10 * 260 + _X;
        if (_ImgFilePathTmp != null)
        {
            savedGraphic = _Graphics;
            // imgWidth and imgHeight are passed by ref, so CreateBitmap may change them; imgHeight
            // is used again as the crop height.
            _Graphics = _LICENSE.CreateBitmap(ref imgWidth, ref imgHeight, _ImgDrawUnit, _LICENSE.CustomDpi * 10, false, (Font)null, _ImgFormat, ref bitmap);
        }

        // Kept, together with the page unit below, so that both the invalid-character exit and the
        // normal end can hand the caller's surface back unchanged.
        Matrix matrix = _Graphics.Transform;

        float tmpHeight = 3.6F * _Point / 10;


        //回転用マトリックス作成（引き数：回転度、X座標、Y座標）
        Matrix mtxNew = _LICENSE.CreateRotationMatrix(_RotateAngle, _X * _XYTaisyouTdFctr, _Y * _XYTaisyouTdFctr, tmpHeight * _XYTaisyouTdFctr);
        _Graphics.Transform = mtxNew;
        mtxNew.Dispose();
        _Graphics.ScaleTransform(_XYTaisyouTdFctr, _XYTaisyouTdFctr);

        GraphicsUnit oldPageUnit = _Graphics.PageUnit;


        //<<<<<<<<<<<START>>>>>>>>>>>
        const string strBlackBar = "144";
        const string strWhiteBar = "114";
        const string strHanbar = "132";
        const string str2bar = "312";
        const string str3bar = "123";
        const string str4bar = "141";
        const string str5bar = "321";
        const string str6bar = "213";
        const string str7bar = "231";
        const string str9bar = "411";

        const string strBlackLong = "324";
        const string str2bit = "342";
        const string str3bit = "234";
        const string str4bit = "432";
        const string str5bit = "243";
        const string str6bit = "423";
        const string str7bit = "441";
        const string strTumeRead = "111";

        // The start and stop patterns have two bars each and mirror one another.
        const string strScanCode = "13";
        const string strEndStartcode = "31";
        const string str9barPlus3bar = "414";

        // A character's index here selects its pattern in baKisoStr: 0 to 9 and '-' take one
        // three-digit pattern each, so '7' uses str7bar.
        const string baKisoArray = "0123456789-ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        // Letters take two patterns. A to J pair strBlackLong with the patterns for 0 to 9, K to T
        // pair str2bit with them, and U to Z pair str3bit with those for 0 to 5. For example, 'C'
        // at index 13 becomes 324132.
        string[] baKisoStr = {strBlackBar, strWhiteBar, strHanbar, str2bar,
			str3bar, str4bar, str5bar, str6bar, str7bar,
			str9bar, str9barPlus3bar,
			strBlackLong + strBlackBar, strBlackLong + strWhiteBar,  strBlackLong + strHanbar,  strBlackLong + str2bar,
			strBlackLong + str3bar,  strBlackLong + str4bar,  strBlackLong + str5bar,  strBlackLong + str6bar,  strBlackLong + str7bar,  strBlackLong + str9bar,
			str2bit + strBlackBar,  str2bit + strWhiteBar,  str2bit + strHanbar,  str2bit + str2bar,  str2bit + str3bar,  str2bit + str4bar,  str2bit + str5bar,  str2bit + str6bar,  str2bit + str7bar,  str2bit + str9bar,
			str3bit + strBlackBar,  str3bit + strWhiteBar,  str3bit + strHanbar,  str3bit + str2bar,  str3bit + str3bar,  str3bit + str4bar
		};

        // An entry's position is the value a pattern adds to the check sum: 0 to 9 for digits, 10
        // for '-', and 11 to 18 for strBlackLong through strTumeRead. str4bit, the padding
        // pattern, therefore counts 14.
        string[] baKenBarstr = {strBlackBar, strWhiteBar, strHanbar, str2bar,
			str3bar, str4bar, str5bar, str6bar, str7bar,
			str9bar, str9barPlus3bar, strBlackLong, str2bit,
			str3bit, str4bit, str5bit, str6bit, str7bit, strTumeRead
		};


        //印刷データ
        string tmpStr = _Code.ToUpper();


        //tmpLeft    DPIからパスの幅を算出
        float tmpBarWidth = _LICENSE.CmToPageUnits(_Graphics, 0.6F * _Point / 10 / 10);

        // tmpLeft is the running x of the next bar. Every bar advances it by two bar widths, one
        // for the bar and one for the gap: 1.02 mm at point 8.5.
        float tmpLeft = _X;

        // Collects every data and padding digit drawn so the check value can be computed; its
        // length always stays three times intCount.
        string baDrawMode = "";
        long ii;
        int n;
        // Slots used out of 20: a digit or '-' takes one slot, a letter takes two.
        int intCount = 0;

        //バーコードスタートビット
        for (ii = 0; ii <= strScanCode.Length - 1; ii++)
        {
            FillBarCodeBar(strScanCode.Substring((int)ii, 1), tmpLeft);
            tmpLeft = tmpLeft + tmpBarWidth * 2;
        }

        //印刷データからバーコードデザインの作成≪１≫
        for (ii = 0; ii <= tmpStr.Length - 1; ii++)
        {
            string strKigou = tmpStr.Substring((int)ii, 1);
            int tmpNO = baKisoArray.IndexOf(strKigou);
            if (tmpNO == -1)
            {
                // Bars for earlier characters are already on the surface; only the transform and
                // the page unit are put back before throwing.
                _Graphics.Transform = matrix;
                _Graphics.PageUnit = oldPageUnit;
                throw new InvalidBarCodeCharException(strKigou);
            }
            // Only one slot is left but a letter needs two, so just its first symbol (its control
            // code) is drawn and encoding stops there.
            if (intCount == 19 && baKisoStr[tmpNO].Length > 3)
            {
                for (n = 0; n <= 2; n++)
                {
                    FillBarCodeBar(baKisoStr[tmpNO].Substring(n, 1), tmpLeft);
                    tmpLeft = tmpLeft + tmpBarWidth * 2;
                    baDrawMode = baDrawMode + baKisoStr[tmpNO].Substring(n, 1);
                }

                intCount++;

                break;
            }
            else
            {
                for (n = 0; n <= baKisoStr[tmpNO].Length - 1; n++)
                {
                    FillBarCodeBar(baKisoStr[tmpNO].Substring(n, 1), tmpLeft);
                    tmpLeft = tmpLeft + tmpBarWidth * 2;
                    baDrawMode = baDrawMode + baKisoStr[tmpNO].Substring(n, 1);
                }

                // A three-digit pattern fills one slot and a six-digit letter fills two, so a
                // letter at slot 18 ends exactly on 20.
                if (baKisoStr[tmpNO].Length <= 3)
                {
                    intCount++;
                }
                else
                {
                    intCount = intCount + 2;
                }

                // Input beyond 20 slots is dropped: 25 digits encode only the first 20.
                if (intCount >= 20)
                {
                    break;
                }
            }
        }


        int iii;
        int ji;
        //印刷データ長さが十九以下（二つ分減らす＝２５個分） ⇒ ｚｚｚｚｚ作成
        if (intCount < 20)
        {
            // For example, "12-3" uses 4 slots, so 16 str4bit patterns follow, each worth 14 in
            // the check sum.
            for (iii = intCount; iii <= 20 - 1; iii++)
            {
                for (n = 0; n <= str4bit.Length - 1; n++)
                {
                    FillBarCodeBar(str4bit.Substring(n, 1), tmpLeft);
                    tmpLeft = tmpLeft + tmpBarWidth * 2;
                }
                baDrawMode = baDrawMode + str4bit;
                intCount++;
            }
        }

        //作成したバーコードデザインより合計値を算出
        int intTumeCount = 0;
        ji = 0;
        // Walks baDrawMode three digits at a time, adding the index of the matching baKenBarstr
        // entry. A letter adds its two patterns separately, so 'C' adds 11 + 2 = 13.
        while (ji < intCount * 3)
        {
            int jj;
            for (jj = 0; jj <= 9; jj++)
            {
                if (baDrawMode.Substring(ji, 3) == baKenBarstr[jj])
                {
                    intTumeCount = intTumeCount + jj;
                    break;
                }
            }
            // jj reaching 10 means no digit pattern matched, so the '-' pattern is tried next,
            // then entries 11 to 18.
            if (jj < 10)
            {
            }

            else if (baDrawMode.Substring(ji, 3) == str9barPlus3bar)
            {
                intTumeCount = intTumeCount + 10;
            }
            else
            {
                for (jj = 11; jj <= 19 - 1; jj++)
                {
                    if (baDrawMode.Substring(ji, 3) == baKenBarstr[jj])
                    {
                        intTumeCount = intTumeCount + jj;
                        break;
                    }
                }
            }
            ji = ji + 3;
        }

        //チェックサム作成（切り捨て）再利用：ii
        ii = 19 - intTumeCount % 19;
        // For code "1": 1 + 19 × 14 = 267, and 267 % 19 = 1, so ii is 18 and strTumeRead is drawn,
        // making the total 285, a multiple of 19. A sum that is already a multiple of 19 gives 19
        // here, which is folded to 0.
        if (ii == 19) ii = 0;

        //チェックサム作成
        for (int ki = 0; ki <= strTumeRead.Length - 1; ki++)
        {
            // Only three digits are read, the length of strTumeRead, because every baKenBarstr
            // entry is three digits long.
            FillBarCodeBar(baKenBarstr[ii].Substring(ki, 1), tmpLeft);
            tmpLeft = tmpLeft + tmpBarWidth * 2;
        }

        //バーコードエンドビット
        for (int ki = 0; ki <= strEndStartcode.Length - 1; ki++)
        {
            FillBarCodeBar(strEndStartcode.Substring(ki, 1), tmpLeft);
            tmpLeft = tmpLeft + tmpBarWidth * 2;
        }

        //<<<<<<<<<<< END >>>>>>>>>>
        if (_LICENSE.IsSuspended)
        {
            // Drawn at the barcode's position under the rotated, scaled transform, before the
            // caller's transform returns; IsSuspended takes precedence over the other flag.
            _Graphics.DrawString("OLD LICENSE", new Font("Times New Roman", 12, FontStyle.Bold), Brushes.Red, _X, _Y);
        }
        else if (_LICENSE.IsUnlicensed == false)
        {
            _Graphics.DrawString("SAMPLE", new Font("Times New Roman", 12, FontStyle.Bold), Brushes.Red, _X, _Y);
        }

        _Graphics.Transform = matrix;
        _Graphics.PageUnit = oldPageUnit;

        if (_ImgFilePathTmp != null)
        {
            // Keeps the area from the origin to the end of the last bar, with tmpLeft and
            // imgHeight truncated to whole numbers, and saves only that clone.
            Rectangle cloneRect = new Rectangle(0, 0, (int)tmpLeft, (int)imgHeight);
            Bitmap srcBitmap = bitmap.Clone(cloneRect, bitmap.PixelFormat);
            srcBitmap.Save(_ImgFilePathTmp, _ImgFormat);
            // Only the surface from CreateBitmap is disposed; the caller's surface is put back,
            // not disposed.
            _Graphics.Dispose();
            bitmap.Dispose();
            srcBitmap.Dispose();

            _Graphics = savedGraphic;
        }
    }

    //
    //    ●WriteSVG
    //
    //    ○機能
    //        SVGファイルを作成します。
    //
    //    ○引き数
    //        <code>   :        印刷データストリング
    //        <x>      :        印刷位置
    //        <y>      :        印刷位置
    //        <point>  :        印刷倍率＝８．５（正規サイズ）
    //        <filePath>  :        保存ファイルのパス
    //    

    public void WriteSVG(string code, float x, float y, float point, string filePath)
    {
        // The position is taken in the caller's page units and turned into mm for the SVG output;
        // an instance made with the file constructor has no caller's surface and takes it in mm.
        _X = _Graphics == null ? x : _LICENSE.PageUnitsToCm(_Graphics, x) * 10;
        _Y = _Graphics == null ? y : _LICENSE.PageUnitsToCm(_Graphics, y) * 10;
        _Code = code;
        _Point = point;
        _filePath = filePath;

        // An empty code returns before any file is created; unlike Draw, the point value is not
        // checked here.
        if (_Code == "") return;
        // SVG_Main swaps in its own surface and sets the image DPI (which would turn mm into
        // pixels) to 0; the caller's surface and DPI are put back when it ends or throws.
        Graphics savedGraphic = _Graphics;
        float savedDpi = _LICENSE.CustomDpi;
        try
        {
            SVG_Main();
        }
        finally
        {
            _Graphics = savedGraphic;
            _LICENSE.CustomDpi = savedDpi;
        }
    }

    /// <summary>
    /// Writes the svg root, then emits the bars through FillBarCodeBar_XML with the same encoding
    /// as Draw. The temporary surface is used only for unit conversion and receives no drawing, and
    /// neither rotation nor scale is applied.
    /// </summary>
    private void SVG_Main()
    {
        // A name ending in .svgz is used unchanged. Any other name without .svg gets it appended,
        // so "out" becomes "out.svg", while "a.SVG" is kept because the test is made on the
        // lower-cased name.
        if (_filePath.ToLower().EndsWith(".svgz"))
        {
            //nothing
        }
        else if (!_filePath.ToLower().EndsWith(".svg"))
        {
            _filePath = _filePath + ".svg";
        }


        XmlTextWriter objXmlWriter = new XmlTextWriter(_filePath, Encoding.UTF8);
        // Shared with FillBarCodeBar_XML, which has no other way to reach the writer; it must be
        // set before the first bar.
        _objXmlWriter = objXmlWriter;
        objXmlWriter.Formatting = Formatting.Indented;
        objXmlWriter.WriteStartDocument();
        objXmlWriter.WriteStartElement("svg");
        objXmlWriter.WriteAttributeString("xmlns", "http://www.w3.org/2000/svg");
        objXmlWriter.WriteAttributeString("xmlns:xlink", "http://www.w3.org/1999/xlink");

        _LICENSE.CustomDpi = 0;
        // Nothing is drawn on this bitmap; its surface only gives CmToPageUnits a millimetre page
        // unit.
        _Graphics = Graphics.FromImage(new Bitmap(2000, 300));
        _Graphics.PageUnit = GraphicsUnit.Millimeter;

        //<<<<<<<<<<<START>>>>>>>>>>>
        const string strBlackBar = "144";
        const string strWhiteBar = "114";
        const string strHanbar = "132";
        const string str2bar = "312";
        const string str3bar = "123";
        const string str4bar = "141";
        const string str5bar = "321";
        const string str6bar = "213";
        const string str7bar = "231";
        const string str9bar = "411";

        const string strBlackLong = "324";
        const string str2bit = "342";
        const string str3bit = "234";
        const string str4bit = "432";
        const string str5bit = "243";
        const string str6bit = "423";
        const string str7bit = "441";
        const string strTumeRead = "111";

        const string strScanCode = "13";
        const string strEndStartcode = "31";
        const string str9barPlus3bar = "414";

        const string baKisoArray = "0123456789-ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        // Same tables as in Draw; a change to one set must be made in the other, or the bitmap and
        // SVG outputs will encode differently.
        string[] baKisoStr = {strBlackBar, strWhiteBar, strHanbar, str2bar,
			str3bar, str4bar, str5bar, str6bar, str7bar,
			str9bar, str9barPlus3bar,
			strBlackLong + strBlackBar, strBlackLong + strWhiteBar,  strBlackLong + strHanbar,  strBlackLong + str2bar,
			strBlackLong + str3bar,  strBlackLong + str4bar,  strBlackLong + str5bar,  strBlackLong + str6bar,  strBlackLong + str7bar,  strBlackLong + str9bar,
			str2bit + strBlackBar,  str2bit + strWhiteBar,  str2bit + strHanbar,  str2bit + str2bar,  str2bit + str3bar,  str2bit + str4bar,  str2bit + str5bar,  str2bit + str6bar,  str2bit + str7bar,  str2bit + str9bar,
			str3bit + strBlackBar,  str3bit + strWhiteBar,  str3bit + strHanbar,  str3bit + str2bar,  str3bit + str3bar,  str3bit + str4bar
		};


        string[] baKenBarstr = {strBlackBar, strWhiteBar, strHanbar, str2bar,
			str3bar, str4bar, str5bar, str6bar, str7bar,
			str9bar, str9barPlus3bar, strBlackLong, str2bit,
			str3bit, str4bit, str5bit, str6bit, str7bit, strTumeRead
		};


        //印刷データ
        string tmpStr = _Code.ToUpper();

        //tmpLeft    DPIからパスの幅を算出
        float tmpBarWidth = _LICENSE.CmToPageUnits(_Graphics, 0.6F * _Point / 10 / 10);
        // Starts at the position in mm computed by WriteSVG; each bar advances it by two bar
        // widths, as in Draw.
        float tmpLeft = _X;

        string baDrawMode = "";
        int ii;
        int n;
        int intCount = 0;

        //バーコードスタートビット
        for (ii = 0; ii <= strScanCode.Length - 1; ii++)
        {
            FillBarCodeBar_XML(strScanCode.Substring(ii, 1), tmpLeft);
            tmpLeft += tmpBarWidth * 2;
        }

        //印刷データからバーコードデザインの作成≪１≫
        for (ii = 0; ii <= tmpStr.Length - 1; ii++)
        {
            string strKigou = tmpStr.Substring(ii, 1);

            int tmpNO = baKisoArray.IndexOf(strKigou);

            if (tmpNO == -1)
            {
                throw new InvalidBarCodeCharException(strKigou);
            }
            else if (intCount == 19 && baKisoStr[tmpNO].Length > 3)
            {
                // As in Draw: only the letter's control code fills the 20th slot.
                for (n = 0; n <= 2; n++)
                {
                    FillBarCodeBar_XML(baKisoStr[tmpNO].Substring(n, 1), tmpLeft);
                    tmpLeft += tmpBarWidth * 2;
                    baDrawMode += baKisoStr[tmpNO].Substring(n, 1);
                }
                intCount++;
                break;
            }
            else
            {
                for (n = 0; n <= baKisoStr[tmpNO].Length - 1; n++)
                {
                    FillBarCodeBar_XML(baKisoStr[tmpNO].Substring(n, 1), tmpLeft);
                    tmpLeft += tmpBarWidth * 2;
                    baDrawMode += baKisoStr[tmpNO].Substring(n, 1);
                }
                if (baKisoStr[tmpNO].Length <= 3)
                {
                    intCount++;
                }
                else
                {
                    intCount+=2;
                }

                if (intCount >= 20)
                {
                    break;
                }
            }
        }

        //印刷データ長さが十九以下（二つ分減らす＝２５個分） ⇒ ｚｚｚｚｚ作成
        if (intCount < 20)
        {
            // Pads to 20 slots with str4bit, exactly as Draw does, so the check sum below covers
            // the same 60 digits.
            for (ii = intCount; ii <= 20 - 1; ii++)
            {
                for (n = 0; n <= str4bit.Length - 1; n++)
                {
                    FillBarCodeBar_XML(str4bit.Substring(n, 1), tmpLeft);
                    tmpLeft += tmpBarWidth * 2;
                }
                baDrawMode += str4bit;
                intCount++;
            }
        }

        //作成したバーコードデザインより合計値を算出
        int intTumeCount = 0;
        int ji = 0;
        // Same check computation as Draw: the sum of the baKenBarstr indices over every
        // three-digit group.
        while (ji < intCount * 3)
        {
            int jj;
            for (jj = 0; jj <= 9; jj++)
            {
                if (baDrawMode.Substring(ji, 3) == baKenBarstr[jj])
                {
                    intTumeCount += jj;
                    break;
                }
            }
            if (jj < 10)
            {
            }
            else if (baDrawMode.Substring(ji, 3) == str9barPlus3bar)
            {
                intTumeCount += 10;
            }
            else
            {
                for (jj = 11; jj <= 19 - 1; jj++)
                {
                    if (baDrawMode.Substring(ji, 3) == baKenBarstr[jj])
                    {
                        intTumeCount += jj;
                        break;
                    }
                }
            }
            ji += 3;
        }


        //チェックサム作成（切り捨て）再利用：ii
        ii = 19 - intTumeCount % 19;
        // A sum that is a multiple of 19 yields 19 here, folded to 0 so it indexes strBlackBar.
        if (ii == 19) ii = 0;

        //チェックサム作成
        for (int ki = 0; ki <= strTumeRead.Length - 1; ki++)
        {
            FillBarCodeBar_XML(baKenBarstr[ii].Substring(ki, 1), tmpLeft);
            tmpLeft += tmpBarWidth * 2;
        }

        //バーコードエンドビット
        for (int ki = 0; ki <= strEndStartcode.Length - 1; ki++)
        {
            FillBarCodeBar_XML(strEndStartcode.Substring(ki, 1), tmpLeft);
            tmpLeft += tmpBarWidth * 2;
        }

        // Emitted as an SVG text element after the bars, under the same flag test Draw uses for
        // its SAMPLE text.
        if (_LICENSE.IsUnlicensed == false)
        {
            Font textFont = new Font("Times New Roman", 9);
            objXmlWriter.WriteStartElement("text");
            objXmlWriter.WriteAttributeString(DrawingAttribute.Y.Name, System.Convert.ToString(_Y - 5) + "px");
            objXmlWriter.WriteAttributeString(DrawingAttribute.X.Name, System.Convert.ToString(_X) + "px");
            objXmlWriter.WriteAttributeString(DrawingAttribute.FontFamily.Name, textFont.FontFamily.GetName(1033));
            objXmlWriter.WriteAttributeString(DrawingAttribute.FontSize.Name, System.Convert.ToString(textFont.Size) + "pt");
            objXmlWriter.WriteAttributeString(DrawingAttribute.FillColor.Name, "RED");
            objXmlWriter.WriteString("SAMPLE");
            objXmlWriter.WriteEndElement();
        }

        // Closes the svg root opened at the start; the writer is flushed and closed right after,
        // ending the file.
        objXmlWriter.WriteEndElement();
        objXmlWriter.WriteEndDocument();
        objXmlWriter.Flush();
        objXmlWriter.Close();
    }

    ///
    ///
    ///     各バーの黒い長さにより描画形態が変化（CASE）
    ///     DPIからバーの位置が確認できているのでタテの描画単位変更可能
    ///     
    ///
    private void FillBarCodeBar(string enableBar, float bar_X)
    {
        // Recomputed for every bar from point 8.5: codeH is 3.06 mm, barSpace 1.02 mm, and
        // halfBarwidth 1.53 + 0.51 = 2.04 mm.
        float codeH = _LICENSE.CmToPageUnits(_Graphics, 3.6F * _Point / 10 / 10);
        float barSpace = _LICENSE.CmToPageUnits(_Graphics, 1.2F * _Point / 10 / 10);
        float halfBarwidth = codeH / 2 + barSpace / 2;
        float BarWidth = _LICENSE.CmToPageUnits(_Graphics, 0.6F * _Point / 10 / 10);

        float bar_Y = 0;
        float bar_Height = 0;
        // With those values, 1 spans the full 3.06; 2 runs from the top down 2.04; 3 starts 1.02
        // down and reaches the bottom; 4 covers only the middle, from 1.02 to 2.04.
        switch (enableBar)
        {
            case "1":
                bar_Y = _Y;
                bar_Height = codeH;
                break;
            case "2":
                bar_Y = _Y;
                bar_Height = halfBarwidth;
                break;
            case "3":
                bar_Y = _Y + (codeH - halfBarwidth);
                bar_Height = halfBarwidth;
                break;
            case "4":
                bar_Y = _Y + (codeH - halfBarwidth);
                bar_Height = barSpace;
                break;
            // Any other digit leaves a zero-height rectangle at y 0, so nothing shows.
            default:
                break;
        }

        // About 0.01 mm in page units; multiplied by _KuroBarChousei, it widens or narrows the
        // filled rectangle.
        float tmpPen = _LICENSE.CmToPageUnits(_Graphics, 0.0009999999f);
        _Graphics.FillRectangle(Brushes.Black, bar_X, bar_Y, BarWidth + tmpPen * _KuroBarChousei, bar_Height);
    }

    ///
    ///
    ///     各バーの黒い長さにより描画形態が変化（CASE）
    ///     DPIからバーの位置が確認できているのでタテの描画単位変更可能
    ///
    ///
    private void FillBarCodeBar_XML(string enableBar, float bar_X)
    {
        // The same geometry as FillBarCodeBar; the two must change together, or the SVG bars will
        // differ from the drawn ones.
        float codeH = _LICENSE.CmToPageUnits(_Graphics, 3.6F * _Point / 10 / 10);
        float barSpace = _LICENSE.CmToPageUnits(_Graphics, 1.2F * _Point / 10 / 10);
        float halfBarwidth = codeH / 2 + barSpace / 2;
        float BarWidth = _LICENSE.CmToPageUnits(_Graphics, 0.6F * _Point / 10 / 10);

        float bar_Y = 0;
        float bar_Height = 0;
        switch (enableBar)
        {
            case "1":
                bar_Y = _Y;
                bar_Height = codeH;
                break;
            case "2":
                bar_Y = _Y;
                bar_Height = halfBarwidth;
                break;
            case "3":
                bar_Y = _Y + (codeH - halfBarwidth);
                bar_Height = halfBarwidth;
                break;
            case "4":
                bar_Y = _Y + (codeH - halfBarwidth);
                bar_Height = barSpace;
                break;
            default:
                break;
        }

        // Serves here as both the spacing and the stroke width of the lines that make up one bar.
        float tmpPen = _LICENSE.CmToPageUnits(_Graphics, 0.0009999999f);

        // Fills the bar with vertical lines, each one tmpPen apart and tmpPen wide; at point 8.5
        // that is about 51 lines per bar, and _KuroBarChousei plays no part.
        for (float slope = 0; slope < BarWidth; slope += tmpPen)
        {
            //線の描画
            _objXmlWriter.WriteStartElement("line");
            // InvariantCulture keeps '.' as the decimal separator whatever the current culture is,
            // so the mm values stay readable as SVG numbers.
            _objXmlWriter.WriteAttributeString(DrawingAttribute.X1.Name, (bar_X + slope).ToString(System.Globalization.CultureInfo.InvariantCulture) + "mm");
            _objXmlWriter.WriteAttributeString(DrawingAttribute.Y1.Name, bar_Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "mm");
            _objXmlWriter.WriteAttributeString(DrawingAttribute.X2.Name, (bar_X + slope).ToString(System.Globalization.CultureInfo.InvariantCulture) + "mm");
            _objXmlWriter.WriteAttributeString(DrawingAttribute.Y2.Name, (bar_Y + bar_Height).ToString(System.Globalization.CultureInfo.InvariantCulture) + "mm");
            _objXmlWriter.WriteAttributeString(DrawingAttribute.Stroke.Name, "black");
            _objXmlWriter.WriteAttributeString(DrawingAttribute.StrokeWidth.Name, tmpPen.ToString(System.Globalization.CultureInfo.InvariantCulture) + "mm");
            _objXmlWriter.WriteEndElement();
        }
    }
}
}
