/*
 * Draws an NEC 2-of-5 barcode for a digit string in one of three ways: onto a Skia canvas passed
 * in, into an encoded image kept in ImageStream when a file path is in force, or as SVG markup.
 * Each public draw method stores its arguments in the shared position, size, code and path fields
 * and then calls a private worker that reads them, so those fields must be set before any worker
 * runs. Each digit becomes five elements (bar, space, bar, space, bar), each narrow or wide by one
 * bit of a table entry. The digits sit between three-element start and stop patterns, with a
 * narrow white gap after the start and after every digit. DrawDirect (and Draw, which calls it)
 * fits the bars to a given width, DrawDelicate builds from a fixed narrowest bar, and the SVG path
 * scales unit widths to the width given. In file mode the drawing goes to a fresh surface, a zero
 * dpi is raised to 600 for that draw, and the caller's graphics and settings are put back
 * afterwards.
 */
namespace Pelrira.BarCode.Skia;

using System;
using System.Security;
#pragma warning disable   //警告を表示しないように分ける

/// <summary>NEC2of5</summary>
public class NEC2of5 : IBarCodeSkia
{
    /// <summary>
    /// Set by the canvas constructor; a file-mode draw uses a fresh image surface and then puts the
    /// canvas back.
    /// </summary>
    private MauiGraphics pG = null;
    /// <summary>
    /// Font for the digits under the bars. While it is null, file mode reserves 12 as the text
    /// height below the bars, and the SVG path uses Arial at 14.
    /// </summary>
    private PelriraFont pFont = null;
    /// <summary>
    /// The font size scaled by PelriraFont.FontScale. The even-spacing layouts convert it through
    /// PointTo and keep that much width free after the last digit.
    /// </summary>
    private float sizeinPoint = 12f * PelriraFont.FontScale;
    /// <summary>
    /// Origin and size shared between the public draw methods and the private workers. Canvas mode
    /// takes x and y as given; file mode forces both to 0.
    /// </summary>
    private float pX;
    private float pY;
    private float pWidth;
    private float pHeight;
    /// <summary>
    /// Narrowest bar width in pixels. DrawDelicate takes it from the caller, while DrawDirect
    /// resets it to 1 and pDrawDirect then replaces it with the fitted value.
    /// </summary>
    private float pMinLineWidth = 2;
    private string pCode = "";
    /// <summary>
    /// Both the raster and the SVG paths read these flags. pTw decides whether digits are drawn at
    /// all, and pKintou whether they are spread evenly across the width or placed at each digit's
    /// own left edge.
    /// </summary>
    private bool pTw = true;
    private bool pKintou = true;
    private float pAngle = 0f;
    private float _scale = 1;
    private Common cm = new Common();
    /// <summary>
    /// The raster paths add these to every black or white element width; the SVG path ignores them.
    /// </summary>
    private float pKuroBarChousei = 0f;
    private float pShiroBarChousei = 0f;

    /// <summary>バーコードを描画する</summary>
    /// <param name="canvas">描画先</param>
    /// <remarks></remarks>
    public NEC2of5(SkiaSharp.SKCanvas canvas)
    {
        // Wraps the caller's canvas. Because _imgFilePath is null here, draws go straight onto
        // this canvas unless a path is passed to the draw call itself.
        pG = new MauiGraphics(canvas);
        cm = new Common();
        cm.dpi = 96;//dpi指定が出来ないのでこれに固定。
        _imgFilePath = null;
    }
    /// <summary>
    /// _imgFilePath is the path set at construction and pImgFilePath is the one in force for the
    /// current draw, where a non-null path given to the draw call wins. A non-null pImgFilePath
    /// switches every worker into file mode.
    /// </summary>
    private string _imgFilePath = null;
    private string pImgFilePath = null;
    private SkiaSharp.SKEncodedImageFormat _imgFormat = SkiaSharp.SKEncodedImageFormat.Png;
    private SkiaSharp.SKColor _backColor = SkiaSharp.SKColors.Transparent;
    private SkiaSharp.SKColor _foreColor = SkiaSharp.SKColors.Black;
    /// <summary>バーコードを描画する</summary>
    /// <param name="imgFilePath">ファイルに出力する時のパス</param>
    /// <param name="imgFormat">ファイルに出力する時のファイルフォーマット</param>
    public NEC2of5(string imgFilePath, SkiaSharp.SKEncodedImageFormat imgFormat)
    {
        cm = new Common();
        // File-mode instances start at 600 dpi. ImgDpi can change this, and a zero value is raised
        // to 600 only for the length of a file draw.
        cm.dpi = 600;
        _imgFilePath = imgFilePath;
        _imgFormat = imgFormat;
    }

    /// <summary>バーコードを描画する</summary>
    /// <param name="imgFormat">ファイルに出力する時のファイルフォーマット</param>
    public NEC2of5(SkiaSharp.SKEncodedImageFormat imgFormat) : this("", imgFormat) { }

    /// <summary>バーコードを描画する</summary>
    /// <remarks></remarks>
    public NEC2of5() : this(SkiaSharp.SKEncodedImageFormat.Png) { }

    /// <summary>
    /// Used only when a file image is saved and for the full-size SVG background rectangle;
    /// canvas-mode draws never paint a background.
    /// </summary>
    public SkiaSharp.SKColor BackColor
    {
        get { return _backColor; }
        set { _backColor = value; }
    }

    /// <summary>
    /// Colour of every bar, every digit and every SVG bar and text fill.
    /// </summary>
    public SkiaSharp.SKColor ForeColor
    {
        get { return _foreColor; }
        set { _foreColor = value; }
    }

    /// <summary>コードの値を表示する</summary>
    public bool TextWrite
    {
        get { return pTw; }
        set { pTw = value; }
    }

    /// <summary>横幅で均等にする</summary>
    public bool TextKintou
    {
        get { return pKintou; }
        set { pKintou = value; }
    }

    /// <summary>TextWriteの時のフォント指定</summary>
    public PelriraFont TextFont
    {
        get { return pFont; }
        set
        {
            pFont = value;
            // Setting the font also updates sizeinPoint, which the even-spacing pitch uses. A null
            // value throws NullReferenceException when Size is read.
            sizeinPoint = pFont.Size * PelriraFont.FontScale;
        }
    }

    /// <summary>バーコードを回転する角度</summary><remarks>初期値：0</remarks>
    public float RotateAngle
    {
        get { return pAngle; }
        set { pAngle = value; }
    }

    /// <summary>DrawDirect時の太さを幅のみで決める。X、Y、高さは数字部分にも影響を与える。</summary>
    public bool JustWidthInDrawDirect
    {
        // Draw sets this field to true and nothing resets it, so after one Draw call every later
        // DrawDirect on the same instance also fits widths exactly.
        get { return pJustWidth; }
        set { pJustWidth = value; }
    }
    private bool pJustWidth = false;

    internal float DrawScale { get { return _scale; } set { _scale = value; } }

    /// <summary>黒バーの調整用(ドット単位)</summary>
    public float KuroBarChousei
    {
        // KuroBarChousei and BlackBarAdjusterByDot read and write the same field, so setting
        // either one changes both.
        get { return pKuroBarChousei; }
        set { pKuroBarChousei = value; }
    }

    /// <summary>黒バーの調整用(ドット単位)</summary>
    public float BlackBarAdjusterByDot
    {
        get { return pKuroBarChousei; }
        set { pKuroBarChousei = value; }
    }

    /// <summary>白バーの調整用(ドット単位)</summary>
    public float ShiroBarChousei
    {
        // ShiroBarChousei and WhiteBarAdjusterByDot share pShiroBarChousei in the same way.
        get { return pShiroBarChousei; }
        set { pShiroBarChousei = value; }
    }
    /// <summary>白バーの調整用(ドット単位)</summary>
    public float WhiteBarAdjusterByDot
    {
        get { return pShiroBarChousei; }
        set { pShiroBarChousei = value; }
    }

    /// <summary>Draw関数の結果で出来るイメージのMemoryStream</summary>
    public System.IO.MemoryStream ImageStream { get { return _imageStream; } set { _imageStream = value; } }
    /// <summary>
    /// Assigned through the out argument of SaveRotateImage at the end of each file-mode draw.
    /// Canvas-mode draws and empty DrawDirect calls leave it as it was.
    /// </summary>
    private System.IO.MemoryStream _imageStream = null;
    /// <summary>Draw関数の結果で出来るイメージのBase64形式のstring</summary>
    public string ImageBase64
    {
        get
        {
            // Returns an empty string, not null, until a file-mode draw has produced a stream.
            if (_imageStream == null) { return string.Empty; }

            // ToArray copies the whole buffer whatever the position; resetting the position leaves
            // the stream at its start for a caller that reads it next.
            _imageStream.Position = 0;
            var b = _imageStream.ToArray();
            return System.Convert.ToBase64String(b);
        }
    }
    public float ImgDpi
    {
        // Backed by the same Common.dpi that file-mode draws test for zero and put back
        // afterwards.
        get { return cm.dpi; }
        set { cm.dpi = value; }
    }
    /// <summary>描画する。</summary>
    /// <param name="code">描画する数字文字列</param>
    /// <param name="x">描画位置(ピクセル)</param>
    /// <param name="y">描画位置(ピクセル)</param>
    /// <param name="width">描画横幅(ピクセル)</param>
    /// <param name="height">描画高さ(ピクセル)</param>
    public void Draw(string code, float x, float y, float width, float height)
    {
        // Passing null lets the constructor's path decide between canvas output and file output.
        Draw(code, x, y, width, height, null);
    }
    public void Draw(string code, float x, float y, float width, float height, string imgFilePath)
    {
        // Draw always fits bar widths exactly to the width, without truncating the unit to whole
        // pixels, and leaves the flag set.
        pJustWidth = true;
        DrawDirect(code, x, y, width, height, imgFilePath);
    }
    private void pDraw()
    {
        if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
        if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

        if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
        if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");


        // Draws the pattern into a strip image at 4 units narrow and 10 wide, one unit high, and
        // then stretches the strip over pWidth by pHeight, so bar widths follow that ratio rather
        // than whole pixels.
        string s = pCode;
        //
        float th = 0f;
        // In file mode the surface is pWidth wide and tall enough for the bars plus a text line:
        // the font size, or 12 when no font is set.
        if (pImgFilePath != null)
        {
            if (TextWrite)
            {
                th = 12;
                if (pFont != null) th = pFont.Size;
            }
            pG = new MauiGraphics((int)pWidth, (int)(pHeight + th));
        }
        else
        {

            if (pAngle != 0f)
            {
                // Rotates about the bottom-left corner of the bars. The RestoreState near the end
                // runs under the same angle test, so each Rotate is matched by one restore.
                pG.Rotate(pX, pY + pHeight, pAngle);
            }
        }

        // Height of the strip image. After DrawImage the variable is reused to hold pHeight,
        // rounded, for the text offset.
        int dbWidth = 1;//上部バーコード描画の時の高さ
        float b = 4;//黒太文字
        float w = 10;//白太文字
        // bw[0] is the narrow width and bw[1] the wide one; a set pattern bit selects index 1.
        float[] bw = { b, w };
        //値
        string numch = "0123456789";
        // Each entry's five low bits give a digit's elements from the most significant bit down,
        // with 1 meaning wide. For example 0x3 is 00011, so digit 1 is narrow bar, narrow space,
        // narrow bar, wide space, wide bar.
        int[] charcode = { 0x18, 0x3, 0x5, 0x6, 0x9, 0xa, 0xc, 0x11, 0x12, 0x14 };
        //スタートコード/ストップコード
        int start = 0x5;
        // The three-bit patterns are read with the mask 0x4 >> i. Start 0x5 gives wide bar, narrow
        // space, wide bar; stop 0x3 gives narrow bar, wide space, wide bar.
        int stop = 0x3;
        //カウンタ
        float count = 0;
        int f;
        //なんちゃって描画範囲を最初から算出しておく。(image使わない方法だとNG)
        for (var i = 0; i < 3; i++)
        {
            f = 0;
            if ((start & (int)(0x0004 >> i)) != 0) { f = 1; }
            count += bw[f];
        }
        count += b;
        for (var j = 0; j < s.Length; j++)
        {
            string dch = s.Substring(j, 1);
            int dcno = numch.IndexOf(dch);
            if (dcno == -1)
            {
                throw new errNEC2of5BadChar();
            }
            int ch = charcode[dcno];
            for (var i = 0; i < 5; i++)
            {
                f = 0;
                if ((ch & (int)(0x0010 >> i)) != 0) { f = 1; }
                count += bw[f];
            }
            count += b;
        }
        for (var i = 0; i < 3; i++)
        {
            f = 0;
            if ((stop & (int)(0x0004 >> i)) != 0) { f = 1; }
            count += bw[f];
        }
        //画像用意
        MauiGraphics img = new MauiGraphics((int)count, dbWidth);
        //上部バーコード描画
        //余白
        //fill bw0
        count = 0;
        for (var i = 0; i < 3; i++)
        {
            f = 0;
            if ((start & (int)(0x0004 >> i)) != 0) { f = 1; }
            if ((i % 2) == 0)
            {
                img.FillRectangle(_foreColor, new RectangleF(count, 0, bw[f], dbWidth));
            }
            count += bw[f];
        }
        //fill b
        count += b;
        float[] charPos = new float[s.Length];
        //値
        for (var j = 0; j < s.Length; j++)
        {
            //描画位置
            if (TextWrite == true && TextKintou == false)
            {
                // Records each digit's left edge in strip units; the text code scales it to pixels
                // by pWidth / count.
                charPos[j] = count;
            }
            string dch = s.Substring(j, 1);
            int dcno = numch.IndexOf(dch);
            int ch = charcode[dcno];
            for (var i = 0; i < 5; i++)
            {
                f = 0;
                if ((ch & (int)(0x0010 >> i)) != 0) { f = 1; }
                if ((i % 2) == 0)
                {
                    img.FillRectangle(_foreColor, new RectangleF(count, 0, bw[f], dbWidth));
                }
                count += bw[f];
            }
            count += b;
        }
        //余白
        //fill bw1
        for (var i = 0; i < 3; i++)
        {
            f = 0;
            if ((stop & (int)(0x0004 >> i)) != 0) { f = 1; }
            if ((i % 2) == 0)
            {
                img.FillRectangle(_foreColor, new RectangleF(count, 0, bw[f], dbWidth));
            }
            count += bw[f];
        }
        //画像保存及び最後に描画
        var ms = pG.DrawImage(img, pX, pY, pWidth, pHeight, _imgFilePath, 0);
        dbWidth = Convert.ToInt32(pHeight);
        //文字
        if (TextWrite)
        {
            if (!TextKintou)
            {
                for (var j = 0; j < s.Length; j++)
                {
                    // With dbWidth equal to pHeight, the expression (dbWidth + c) * pHeight /
                    // dbWidth reduces to pHeight + c, so the digits sit 0.01 cm below the bars.
                    pG.DrawString(s.Substring(j, 1), pFont, _foreColor, pX + charPos[j] * pWidth / count, pY + (dbWidth + cm.CmTo(pG, 0.01f)) * pHeight / dbWidth);
                }
            }
            else
            {
                // Five digits give four gaps, so pitch is the remaining width divided by 4. A
                // single digit divides by 1 through Math.Max and stands 0.05 cm from the left
                // edge.
                float pitch = (pWidth - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / Math.Max(1, s.Length - 1);//ポイント→ミリ→ピクセルへ余白を用意してセンタリングする
                for (var j = 0; j < s.Length; j++)
                {
                    pG.DrawString(s.Substring(j, 1), pFont, _foreColor, pX + j * pitch + cm.CmTo(pG, 0.05f), pY + (dbWidth + cm.CmTo(pG, 0.01f)) * pHeight / dbWidth);
                }
            }
        }

        // Drawn after the bars and digits on the same surface, 14 points above the bottom of the
        // bars.
        Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));
        if (pImgFilePath != null)
        {
            // Saves the surface with the rotation applied; th is the extra height below the bars
            // kept for the text.
            pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, th, pImgFilePath, _imgFormat, out _imageStream, _backColor, ms);
        }
        else
        {
            if (pAngle != 0f)
            {
                pG.RestoreState();
            }
        }

    }
    /// <summary>描画する。(弊社以前の標準方式。7つ並ぶと8-9mmくらいの大きさにしかならない)</summary>
    /// <param name="code">描画する数字文字列</param>
    /// <param name="x">描画位置(ピクセル)</param>
    /// <param name="y">描画位置(ピクセル)</param>
    /// <param name="minLineWidth">最低のバーの太さ(ピクセル)</param>
    /// <param name="height">描画高さ(ピクセル)</param>
    public void DrawDelicate(string code, float x, float y, float minLineWidth, float height)
    {
        // Passing null lets the constructor's path decide between canvas output and file output.
        DrawDelicate(code, x, y, minLineWidth, height, null);
    }
    public void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath)
    {
        Common cmOld = null;
        pX = x;
        pY = y;
        pCode = code;
        pMinLineWidth = minLineWidth;
        pHeight = height;
        pImgFilePath = _imgFilePath;
        // A non-null path passed to this call overrides the path set at construction.
        if (imgFilePath != null) { pImgFilePath = imgFilePath; }
        if (pImgFilePath != null)
        {
            // The clone lets the dpi change for this file draw be undone once it has finished.
            cmOld = cm.Clone();
            if (cm.dpi == 0)
            {
                cm.dpi = 600;
            }
            // File images start at the top-left of their own surface, so the x and y passed in are
            // ignored.
            pX = 0;
            pY = 0;
        }
        // pDrawDelicate replaces pG with a new surface in file mode, so the canvas graphics are
        // kept here and put back only in that mode.
        MauiGraphics savedG = pG;
        pDrawDelicate();
        if (pImgFilePath != null) { cm = cmOld; pG = savedG; }
    }
    private void pDrawDelicate()
    {
        if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
        if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

        string s = pCode;

        float th = 0;
        if (pImgFilePath != null)
        {
            if (TextWrite)
            {
                th = 12;
                if (pFont != null) th = pFont.Size;
            }
            // File mode draws on a surface at least 1024 wide, widened to an upper bound (six
            // elements a character, each at most wide). Only count pixels of width are passed on
            // when saving.
            pG = new MauiGraphics(Math.Max(1024, (int)Math.Ceiling(6 * (s.Length + 2) * (pMinLineWidth * 3 + Math.Max(0, Math.Max(KuroBarChousei, ShiroBarChousei))))), 1024);
        }
        else
        {
            if (pAngle != 0f)
            {
                pG.Rotate(pX, pY + pHeight, pAngle);
            }

        }
        // Each element width comes from the narrowest bar: narrow is pMinLineWidth and wide is 2.5
        // times it, each plus the black or white adjuster.
        float kl = pMinLineWidth + KuroBarChousei;//黒字小部
        float kh = pMinLineWidth * 2.5f + KuroBarChousei;//黒字大部
        float sl = pMinLineWidth + ShiroBarChousei;//白字小部
        float sh = pMinLineWidth * 2.5f + ShiroBarChousei;//白字大部
        // Any width that is not an even number, fractions included, uses 3 times instead of 2.5.
        // For example 2 gives narrow 2 and wide 5, 3 gives 3 and 9, and 1.5 gives 1.5 and 4.5.
        if ((pMinLineWidth % 2) != 0)
        {
            kh = pMinLineWidth * 3f + KuroBarChousei;
            sh = pMinLineWidth * 3f + ShiroBarChousei;
        }
        // Indices 0 and 1 are black and 2 and 3 are white, so f picks a bar width and nf, which is
        // always f + 2, picks the matching space width.
        float[] bw = { kl, kh, sl, sh };
        //値
        string numch = "0123456789";
        int[] charcode = { 0x18, 0x3, 0x5, 0x6, 0x9, 0xa, 0xc, 0x11, 0x12, 0x14 };
        //スタートコード/ストップコード
        int start = 0x5;
        int stop = 0x3;
        //カウンタ
        float count = pX;
        float usepitch = 1;
        int f;
        //開始コード
        for (var i = 0; i < 3; i++)
        {
            f = 0;
            int nf = 2;
            if ((start & (int)(0x0004 >> i)) != 0)
            {
                f = 1;
                nf = 3;
            }
            if ((i % 2) == 0)
            {
                // Bars are filled at the full pHeight from pY; spaces only move count forward.
                pG.FillRectangle(_foreColor, new RectangleF(count, pY, bw[f], pHeight));
                count += bw[f];
            }
            else
            {
                count += bw[nf];
            }
        }
        //空け
        count += sl;
        //本体
        for (var j = 0; j < s.Length; j++)
        {
            //描画位置
            if (TextWrite == true && TextKintou == false)
            {
                // Text that is not evenly spaced goes to each digit's left edge and is drawn
                // before that digit's bars move count on.
                pG.DrawString(s.Substring(j, 1), pFont, _foreColor, count * usepitch, pY + pHeight + cm.CmTo(pG, 0.01f));
            }
            string dch = s.Substring(j, 1);
            int dcno = numch.IndexOf(dch);
            if (dcno == -1)
            {
                // The check runs inside the drawing loop, so digits before a bad character are
                // already drawn when the exception is thrown.
                throw new errNEC2of5BadChar();
            }
            int ch = charcode[dcno];
            for (var i = 0; i < 5; i++)
            {
                f = 0;
                int nf = 2;
                if ((ch & (int)(0x0010 >> i)) != 0)
                {
                    f = 1;
                    nf = 3;
                }
                if ((i % 2) == 0)
                {
                    pG.FillRectangle(_foreColor, new RectangleF(count, pY, bw[f], pHeight));
                    count += bw[f];
                }
                else
                {
                    count += bw[nf];
                }
            }

            count += sl;//空け
        }
        //終了コード
        for (var i = 0; i < 3; i++)
        {
            f = 0;
            int nf = 2;
            if ((stop & (int)(0x0004 >> i)) != 0)
            {
                f = 1;
                nf = 3;
            }
            if ((i % 2) == 0)
            {
                pG.FillRectangle(_foreColor, new RectangleF(count, pY, bw[f], pHeight));
                count += bw[f];
            }
            else
            {
                count += bw[nf];
            }
        }

        //文字
        if (TextWrite && TextKintou)
        {
            // Even spacing here uses the width actually drawn, count - pX, because this method has
            // no requested width.
            float pitch = (count - pX - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / Math.Max(1, s.Length - 1);//ポイント→ミリ→ピクセルへ余白を用意してセンタリングする
            for (var j = 0; j < s.Length; j++)
            {
                pG.DrawString(s.Substring(j, 1), pFont, _foreColor, pX + j * pitch + cm.CmTo(pG, 0.05f), pY + pHeight + cm.CmTo(pG, 0.01f));
            }
        }
        Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));
        if (pImgFilePath != null)
        {
            // In file mode pX is 0, so (int)count is the barcode's drawn width and is passed as
            // the image width.
            pG.SaveRotateImage(pAngle, pG.Context, (int)count, pHeight, th, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
        }
        else
        {
            if (pAngle != 0f)
            {
                pG.RestoreState();
            }
        }
    }

    /// <summary>描画する</summary>
    /// <param name="code">描画する数字文字列</param>
    /// <param name="x">描画位置(ピクセル)</param>
    /// <param name="y">描画位置(ピクセル)</param>
    /// <param name="width">描画横幅(ピクセル)</param>
    /// <param name="height">描画高さ(ピクセル)</param>
    public void DrawDirect(string code, float x, float y, float width, float height)
    {
        // Passing null lets the constructor's path decide between canvas output and file output.
        DrawDirect(code, x, y, width, height, null);
    }
    public void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath)
    {
        Common cmOld = null;
        pImgFilePath = _imgFilePath;
        if (imgFilePath != null) { pImgFilePath = imgFilePath; }
        if (pImgFilePath != null)
        {
            // The clone lets the dpi change for this file draw be undone once it has finished.
            cmOld = cm.Clone();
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
        // The reset gives the sizing pass a known start. Because 1 counts as odd, the measuring
        // pass takes wide elements as 3 units unless JustWidthInDrawDirect is set.
        pMinLineWidth = 1f;
        // An empty code returns before anything is drawn or swapped, so ImageStream and pG keep
        // their previous values. A null code gets past this test.
        if (pCode == "") return;
        // pDrawDirect replaces pG in file mode, so the canvas graphics are kept here and put back
        // only in that mode.
        MauiGraphics savedG = pG;
        pDrawDirect();
        if (pImgFilePath != null) { cm = cmOld; pG = savedG; }
    }
    private void pDrawDirect()
    {
        if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
        if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

        string s = pCode;

        float th = 0f;
        if (pImgFilePath != null)
        {
            if (TextWrite)
            {
                th = 12f;
                if (pFont != null) th = pFont.Size;
            }
            // This first surface serves only the unit conversions of the measuring pass; the
            // drawing pass gets a new one.
            pG = new MauiGraphics((int)pWidth, (int)(pHeight + th));
        }
        else
        {
            if (pAngle != 0f)
            {
                pG.Rotate(pX, pY + pHeight, pAngle);
            }

        }
        // These starting values are overwritten inside the loop; they exist so that bw can be
        // declared with four entries.
        float kl = pMinLineWidth + KuroBarChousei;//黒字小部
        float kh = pMinLineWidth * 2.5f + KuroBarChousei;//黒字大部
        float sl = pMinLineWidth + ShiroBarChousei;//白字小部
        float sh = pMinLineWidth * 2.5f + ShiroBarChousei;//白字大部
        if (!pJustWidth)
        {
            if ((pMinLineWidth % 2d) != 0)
            {
                kh = pMinLineWidth * 3f + KuroBarChousei;
                sh = pMinLineWidth * 3f + ShiroBarChousei;
            }
        }
        float[] bw = { kl, kh, sl, sh };
        //値
        string numch = "0123456789";
        int[] charcode = { 0x18, 0x3, 0x5, 0x6, 0x9, 0xa, 0xc, 0x11, 0x12, 0x14 };
        //スタートコード/ストップコード
        int start = 0x5;
        int stop = 0x3;
        //カウンタ
        float count_h = 0f;
        //なんちゃって描画範囲を最初から算出しておく。

        for (int dummyDraw = 0; dummyDraw < 2; dummyDraw++)
        {
            if ((dummyDraw) == 0)
            {
                // Unit widths for measuring: narrow 1, wide 2.5, or 3 when not fitting exactly and
                // pMinLineWidth is odd.
                kl = 1;
                sl = 1;
                kh = 2.5f;
                sh = 2.5f;
                if (!pJustWidth)
                {
                    if ((pMinLineWidth % 2) != 0)
                    {
                        kh = 3f;
                        sh = 3f;
                    }
                }
            }
            else
            {
                kl = pMinLineWidth + KuroBarChousei;//黒字小部
                kh = pMinLineWidth * 2.5f + KuroBarChousei;//黒字大部
                sl = pMinLineWidth + ShiroBarChousei;//白字小部
                sh = pMinLineWidth * 2.5f + ShiroBarChousei;//白字大部
                if (!pJustWidth)
                {
                    if ((pMinLineWidth % 2) != 0)
                    {
                        kh = pMinLineWidth * 3f + KuroBarChousei;
                        sh = pMinLineWidth * 3f + ShiroBarChousei;
                    }
                }
            }
            bw[0] = kl;
            bw[1] = kh;
            bw[2] = sl;
            bw[3] = sh;
            // Both passes restart the walk at 0; pass 1 adds pX when placing bars.
            count_h = 0f;
            // nc counts black elements and fc counts white elements inside the patterns; the
            // narrow gaps after the start and after each digit are not counted in fc.
            int nc = 0;
            int fc = 0;
            // Only the drawing pass is wrapped in BeginNoBlur, and the matching EndNoBlur runs
            // after the stop pattern.
            if (dummyDraw > 0) Util.BeginNoBlur(pG);
            int f;
            //開始コード
            int cd = start;
            for (var i = 0; i < 3; i++)
            {
                f = 0;
                int nf = 2;
                if ((cd & (int)(0x0004 >> i)) != 0)
                {
                    f = 1;
                    nf = 3;
                }
                if ((i % 2) == 0)
                {
                    if (dummyDraw > 0)
                    {
                        pG.FillRectangle(_foreColor, new RectangleF(pX + count_h, pY, bw[f], pHeight));
                    }

                    count_h += bw[f];
                    nc += 1;
                }
                else
                {
                    count_h += bw[nf];
                    fc += 1;
                }
            }
            //空け
            count_h += sl;
            //本体
            for (var j = 0; j < s.Length; j++)
            {
                //描画位置
                if (dummyDraw > 0 && TextWrite == true && TextKintou == false)
                {
                    // Drawn at the digit's left edge before its bars advance count_h, 0.01 cm
                    // below the bars.
                    pG.DrawString(s.Substring(j, 1), pFont, _foreColor, pX + count_h, pY + pHeight + cm.CmTo(pG, 0.01f));
                }
                string dch = s.Substring(j, 1);
                int dcno = numch.IndexOf(dch);
                if (dcno == -1)
                {
                    // Pass 0 visits every digit before pass 1 draws anything, so a bad character
                    // throws before any bar appears.
                    throw new errNEC2of5BadChar();
                }
                int ch = charcode[dcno];
                for (var i = 0; i < 5; i++)
                {
                    f = 0;
                    int nf = 2;
                    if ((ch & (int)(0x0010 >> i)) != 0)
                    {
                        f = 1;
                        nf = 3;
                    }
                    if ((i % 2) == 0)
                    {
                        if (dummyDraw > 0)
                        {
                            pG.FillRectangle(_foreColor, new RectangleF(pX + count_h, pY, bw[f], pHeight));
                        }

                        count_h += bw[f];
                        nc += 1;
                    }
                    else
                    {
                        count_h += bw[nf];
                        fc += 1;
                    }
                }

                count_h += sl;//空け
            }            
            cd = stop;
            for (var i = 0; i < 3; i++)
            {
                f = 0;
                int nf = 2;
                if ((cd & (int)(0x0004 >> i)) != 0)
                {
                    f = 1;
                    nf = 3;
                }
                if ((i % 2) == 0)
                {
                    if (dummyDraw > 0)
                    {
                        pG.FillRectangle(_foreColor, new RectangleF(pX + count_h, pY, bw[f], pHeight));
                    }

                    count_h += bw[f];
                    nc += 1;
                }
                else
                {
                    count_h += bw[nf];
                    fc += 1;
                }
            }
            if (dummyDraw > 0) Util.EndNoBlur(pG);
            //文字
            if (dummyDraw > 0 && TextWrite && TextKintou)
            {
                // The pitch is taken over count_h, the width actually drawn in pass 1, less one
                // glyph and 0.1 cm.
                float pitch = (count_h - cm.PointTo(pG, sizeinPoint) - cm.CmTo(pG, 0.1f)) / Math.Max(1, s.Length - 1);//ポイント→ミリ→ピクセルへ余白を用意してセンタリングする
                for (var j = 0; j < s.Length; j++)
                {
                    pG.DrawString(s.Substring(j, 1), pFont, _foreColor, pX + j * pitch+cm.CmTo(pG,0.05f), pY + pHeight + cm.CmTo(pG,0.01f));
                }
            }
            //再描画の時は出力ファイルを切り替える
            if (dummyDraw == 0)
            {
                // For "1" with pWidth 220 and no adjusters, exact mode measures 6+1+8+1+6 = 22
                // units, giving 10. The other mode measures 25 units with wide elements at 3,
                // giving 220 / 25 = 8.8, truncated to 8.
                if (!pJustWidth)
                    pMinLineWidth = (int)((pWidth - nc * KuroBarChousei - fc * ShiroBarChousei) / count_h);
                else
                    pMinLineWidth = (pWidth - nc * KuroBarChousei - fc * ShiroBarChousei) / count_h;

                // Truncation gives 0 when pWidth is less than count_h units; 1 is used instead,
                // and the symbol is then drawn wider than pWidth.
                if (pMinLineWidth == 0) { pMinLineWidth = 1; }
                // In file mode the drawing pass starts on a fresh surface of the same size.
                if (pImgFilePath != null) { pG = new MauiGraphics((int)pWidth, (int)(pHeight + th)); }
            }
        }

        // Placed 14 points above the bottom of the bars, after every bar and digit.
        Util.DrawRedText(pG, pX, pY + pHeight - cm.PointTo(pG, 14));
        if (pImgFilePath != null)
        {
            // Saves using the requested pWidth; th adds room below the bars for the text.
            pG.SaveRotateImage(pAngle, pG.Context, pWidth, pHeight, th, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
        }
        else
        {
            if (pAngle != 0f)
            {
                pG.RestoreState();
            }
        }

    }
    /// <summary>SVGファイルとして描画する（描画先をSVGファイルにする）</summary>
    /// <param name="code">描画する数字文字列</param>
    /// <param name="x">描画開始X座標（ピクセル）</param>
    /// <param name="y">描画開始Y座標（ピクセル）</param>
    /// <param name="width">描画横幅（ピクセル）</param>
    /// <param name="height">描画高さ（ピクセル）</param>
    /// <param name="filePath">SVGファイルの出力先パス</param>
    public void WriteSVG(string code, float x, float y, float width, float height, string filePath)
    {
        // GenerateSVG checks the code before anything is written, and an empty or null code
        // produces an empty file.
        string svgContent = GenerateSVG(code, x, y, width, height);
        // The extension test ignores case; any other name gets ".svg" appended.
        if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) && !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
        {
            filePath += ".svg";
        }
        System.IO.File.WriteAllText(filePath, svgContent, System.Text.Encoding.UTF8);
    }

    /// <summary>SVG文字列として取得する（Base64エンコードなし、ベクター情報のまま渡せます）</summary>
    /// <param name="code">描画する数字文字列</param>
    /// <param name="x">描画開始X座標（ピクセル）</param>
    /// <param name="y">描画開始Y座標（ピクセル）</param>
    /// <param name="width">描画横幅（ピクセル）</param>
    /// <param name="height">描画高さ（ピクセル）</param>
    /// <returns>SVGのXML形式文字列</returns>
    public string WriteSVGToString(string code, float x, float y, float width, float height)
    {
        // Returns the same markup WriteSVG writes, or an empty string for a null or empty code.
        return GenerateSVG(code, x, y, width, height);
    }

    /// <summary>NEC2of5のSVGデータ生成用ロジック</summary>
    private string GenerateSVG(string code, float x, float y, float width, float height)
    {
        if (string.IsNullOrEmpty(code)) return string.Empty;

        if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
        if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

        // Defaults used when no font is set. With a font, the SVG size is 1.5 times its Size, and
        // its name, weight and style are carried over.
        float tpPt = 14f;
        string ffName = "Arial";
        string fws = "normal";
        string fst = "normal";
        string fidec = "none";
        if (pFont != null)
        {
            tpPt = pFont.Size * 1.50f;
            ffName = pFont.Name;
            fws = pFont.IsBold ? "bold" : "normal";
            fst = pFont.IsItalic ? "italic" : "normal";
        }

        string s = code;
        string numch = "0123456789";
        int[] charcode = { 0x18, 0x3, 0x5, 0x6, 0x9, 0xa, 0xc, 0x11, 0x12, 0x14 };
        int start = 0x5;
        int stop = 0x3;

        // Every character is checked before any markup is built, so a bad character leaves no
        // partial output.
        foreach (char c in s)
        {
            if (numch.IndexOf(c) == -1)
            {
                throw new errNEC2of5BadChar();
            }
        }

        // Counts units at narrow 1 and wide 2.5 always, with no odd-width rule and no adjusters.
        // "1" totals 22, so a width of 220 gives a unitWidth of 10.
        float count = 0;
        for (var i = 0; i < 3; i++)
        {
            if ((start & (int)(0x0004 >> i)) != 0) count += 2.5f; else count += 1f;
        }
        count += 1f;
        for (var j = 0; j < s.Length; j++)
        {
            string dch = s.Substring(j, 1);
            int dcno = numch.IndexOf(dch);
            int ch = charcode[dcno];
            for (var i = 0; i < 5; i++)
            {
                if ((ch & (int)(0x0010 >> i)) != 0) count += 2.5f; else count += 1f;
            }
            count += 1f;
        }
        for (var i = 0; i < 3; i++)
        {
            if ((stop & (int)(0x0004 >> i)) != 0) count += 2.5f; else count += 1f;
        }

        float unitWidth = width / count;

        // The canvas size includes the x and y offsets, plus room for one text line (tpPt + 4)
        // when digits are shown.
        float totalWidth = x + width;
        float totalHeight = y + height + (pTw ? (tpPt + 4f) : 0f);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        // The invariant culture keeps '.' as the decimal separator in coordinates whatever the
        // thread's culture is.
        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n", totalWidth, totalHeight);

        string backStr = Util.ColorToSvgString(_backColor);
        // The background rectangle covers the whole canvas, including the offset margins.
        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n", totalWidth, totalHeight, backStr);

        string foreStr = Util.ColorToSvgString(_foreColor);

        // The bars walk from x and end at x + width, because unitWidth was derived from that same
        // walk.
        float curX = x;

        for (var i = 0; i < 3; i++)
        {
            float bw = unitWidth;
            if ((start & (int)(0x0004 >> i)) != 0) bw = unitWidth * 2.5f;
            if ((i % 2) == 0)
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n", curX, y, bw, height, foreStr);
            }
            curX += bw;
        }
        curX += unitWidth;

        for (var j = 0; j < s.Length; j++)
        {
            string dch = s.Substring(j, 1);
            int dcno = numch.IndexOf(dch);
            int ch = charcode[dcno];
            for (var i = 0; i < 5; i++)
            {
                float bw = unitWidth;
                if ((ch & (int)(0x0010 >> i)) != 0) bw = unitWidth * 2.5f;
                if ((i % 2) == 0)
                {
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n", curX, y, bw, height, foreStr);
                }
                curX += bw;
            }
            curX += unitWidth;
        }

        for (var i = 0; i < 3; i++)
        {
            float bw = unitWidth;
            if ((stop & (int)(0x0004 >> i)) != 0) bw = unitWidth * 2.5f;
            if ((i % 2) == 0)
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n", curX, y, bw, height, foreStr);
            }
            curX += bw;
        }

        if (pTw)
        {
            // The text baseline sits tpPt below the bars, inside the tpPt + 4 reserved for it.
            float textY = y + height + tpPt;
            if (pKintou)
            {
                // Spreads the digits from x over width less one font size; a single digit divides
                // by 1 and sits at x.
                float pitch = (width - tpPt) / Math.Max(1, s.Length - 1);
                for (var j = 0; j < s.Length; j++)
                {
                    float charPosX = x + j * pitch;
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                        charPosX, textY, ffName, tpPt, fws, fst, fidec, foreStr, SecurityElement.Escape(s.Substring(j, 1)));
                }
            }
            else
            {
                // Walks the same unit widths as the bars so that each digit starts at its own
                // pattern's left edge.
                float tempX = x;
                for (var i = 0; i < 3; i++)
                {
                    if ((start & (int)(0x0004 >> i)) != 0) tempX += unitWidth * 2.5f; else tempX += unitWidth;
                }
                tempX += unitWidth;
                for (var j = 0; j < s.Length; j++)
                {
                    // SecurityElement.Escape escapes XML special characters; validated digits pass
                    // through unchanged.
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "  <text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}\" font-weight=\"{4}\" font-style=\"{5}\" text-decoration=\"{6}\" fill=\"{7}\">{8}</text>\n",
                        tempX, textY, ffName, tpPt, fws, fst, fidec, foreStr, SecurityElement.Escape(s.Substring(j, 1)));

                    string dch = s.Substring(j, 1);
                    int dcno = numch.IndexOf(dch);
                    int ch = charcode[dcno];
                    for (var i = 0; i < 5; i++)
                    {
                        if ((ch & (int)(0x0010 >> i)) != 0) tempX += unitWidth * 2.5f; else tempX += unitWidth;
                    }
                    tempX += unitWidth;
                }
            }
        }

        // Appended after the bars and text, at x and 14 below y.
        sb.Append(Util.GetTrialTextSvgElement(x, y + 14f));

        sb.AppendLine("</svg>");
        return sb.ToString();
    }
}
