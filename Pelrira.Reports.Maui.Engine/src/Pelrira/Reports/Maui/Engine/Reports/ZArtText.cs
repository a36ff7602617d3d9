using System.Drawing;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// ArtTextオブジェクトの指定
/// </summary>
public class ZArtText : ZRect
{
    /// <summary>
    /// The delegate is stored by ZAttribute and invoked on every property access, so if it starts
    /// returning a different ReportObject, every property here follows it.
    /// </summary>
    internal ZArtText(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// 表示する文字列
    /// </summary>
    public string Text { get => Object.Text; set => Object.Text = value; }

    /// <summary>
    /// アウトライン文字の線幅(mm)
    /// </summary>
    public float OutLineWidth { get => ToSingle(Object.TextOutlineWidth); set => Object.TextOutlineWidth = ToDouble(value); }

    /// <summary>
    /// アウトライン文字の線色
    /// </summary>
    public Color OutLineColor { get => ParseColor(Object.TextOutlineColor); set => Object.TextOutlineColor = FormatColor(value); }

    /// <summary>
    /// 文字の背景色
    /// </summary>
    public Color BackColor
    {
        // Reads the fill color without consulting the fill-enabled flag, so a disabled fill still
        // returns its stored color.
        get => ParseColor(Object.FillColor);
        // A fully transparent color (alpha 0) turns the fill off but still stores the color; any
        // other alpha turns it on. The style is left alone only when it equals
        // StringTable.Text44(), the value a nonzero HatchDensity writes on circles and squares.
        // Otherwise it is set to StringTable.Text108(), the value a zero density writes, so an
        // existing hatch survives a color change.
        set { Object.FillColor = FormatColor(value); Object.FillEnabled = value.A != 0; if (Object.FillStyle != StringTable.Text44()) Object.FillStyle = StringTable.Text108(); }
    }

    /// <summary>
    /// 反転表示
    /// </summary>
    public bool RevText { get => Object.ArtTextReverse; set => Object.ArtTextReverse = value; }

    /// <summary>
    /// 縦書き表示
    /// </summary>
    public bool WriteVertically { get => Object.ArtTextVertical; set => Object.ArtTextVertical = value; }

    /// <summary>
    /// 表示する文字のフォント
    /// </summary>
    public string FontName { get => Object.FontFamily; set => Object.FontFamily = value; }

    /// <summary>
    /// 太字表示
    /// </summary>
    public bool FontBold { get => Object.ArtTextBold; set => Object.ArtTextBold = value; }

    /// <summary>
    /// 表示する文字を塗る色
    /// </summary>
    public Color Color { get => ParseColor(Object.TextColor); set => Object.TextColor = FormatColor(value); }

    /// <summary>
    /// 文字の角度(°)
    /// </summary>
    public int CharAngle { get => Object.ArtTextCharacterAngle; set => Object.ArtTextCharacterAngle = value; }

    /// <summary>
    /// 区切り文字重なり表示を行うかどうか
    /// </summary>
    public bool DelimiterProcess { get => Object.ArtTextDigitSeparatorOverlap; set => Object.ArtTextDigitSeparatorOverlap = value; }

    /// <summary>
    /// 区切り文字の字形
    /// </summary>
    public string DelimiterString { get => Object.ArtTextDigitSeparatorCharacters; set => Object.ArtTextDigitSeparatorCharacters = value; }

    /// <summary>
    /// 重ね率(区切り文字前)
    /// </summary>
    public int DelimiterPileRatef { get => Object.ArtTextDigitSeparatorBeforeRate; set => Object.ArtTextDigitSeparatorBeforeRate = value; }

    /// <summary>
    /// 重ね率(区切り文字後)
    /// </summary>
    public int DelimiterPileRater { get => Object.ArtTextDigitSeparatorAfterRate; set => Object.ArtTextDigitSeparatorAfterRate = value; }

    /// <summary>
    /// シアリング率(%)
    /// </summary>
    public float ShearX { get => ToSingle(Object.ArtTextShearX); set => Object.ArtTextShearX = ToDouble(value); }

    /// <summary>
    /// シアリング率(%)
    /// </summary>
    public float ShearY { get => ToSingle(Object.ArtTextShearY); set => Object.ArtTextShearY = ToDouble(value); }

    /// <summary>
    /// シアリングストレッチ
    /// </summary>
    public bool ShearStretch { get => Object.ArtTextExpandForShear; set => Object.ArtTextExpandForShear = value; }

    /// <summary>
    /// 文字重ね率
    /// </summary>
    public int PileRate { get => Object.ArtTextOverlapRate; set => Object.ArtTextOverlapRate = value; }

    /// <summary>
    /// 文字重ね前後の表示
    /// </summary>
    public bool PileOrderLeftFront { get => Object.ArtTextOverlapFront; set => Object.ArtTextOverlapFront = value; }

    /// <summary>
    /// 縦方向射影の表示
    /// </summary>
    public bool ProjectionX { get => Object.ArtTextFlipVertical; set => Object.ArtTextFlipVertical = value; }

    /// <summary>
    /// 横方向射影の表示
    /// </summary>
    public bool ProjectionY { get => Object.ArtTextFlipHorizontal; set => Object.ArtTextFlipHorizontal = value; }

    /// <summary>
    /// 文字の影のサイズタイプ。ミリ指定。
    /// </summary>
    public float ShadowX { get => ToSingle(Object.ArtTextShadowX); set => Object.ArtTextShadowX = ToDouble(value); }

    /// <summary>
    /// 文字の影のサイズタイプ。ミリ指定。
    /// </summary>
    public float ShadowY { get => ToSingle(Object.ArtTextShadowY); set => Object.ArtTextShadowY = ToDouble(value); }

    /// <summary>
    /// 文字の影で表示する色
    /// </summary>
    public Color ShadowColor { get => ParseColor(Object.ArtTextShadowTextColor); set => Object.ArtTextShadowTextColor = FormatColor(value); }

    /// <summary>
    /// 文字の影のフチ取りをつける場合の線の色
    /// </summary>
    public Color ShadowLineColor { get => ParseColor(Object.ArtTextShadowOutlineColor); set => Object.ArtTextShadowOutlineColor = FormatColor(value); }

    /// <summary>
    /// 文字の影のフチ取りをつける場合の線の太さ。ミリ指定。
    /// </summary>
    public float ShadowLineWidth { get => ToSingle(Object.ArtTextShadowOutlineWidth); set => Object.ArtTextShadowOutlineWidth = ToDouble(value); }

    /// <summary>
    /// 文字影 部分領域伸長
    /// </summary>
    public bool ShadowStretch { get => Object.ArtTextExpandForShadow; set => Object.ArtTextExpandForShadow = value; }
}
