/*
 * Maps a text object's settings onto its ReportObject: alignment, content, vertical writing,
 * stretching, justification options, outline and background. Alignments are stored as enum names
 * and read back through ParseEnum, so an unknown or null name reads as Left or Top instead of
 * throwing. Justification is made of separate flags plus the excluded characters and the end-space
 * count, and each is written on its own, with NumOfSpaceFrontBack stored as given. BackColor
 * follows the same rule as the other fill colors: alpha 0 disables the fill, and the style becomes
 * StringTable.Text108() unless it already equals StringTable.Text44().
 */
using System.Drawing;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Textオブジェクトの指定
/// </summary>
public class ZText : ZRect
{
    internal ZText(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// 文字列の水平方向の配置
    /// </summary>
    public PmAlignType TextAlign { get => ParseEnum(Object.HorizontalAlignment, PmAlignType.Left); set => Object.HorizontalAlignment = value.ToString(); }

    /// <summary>
    /// 文字列の垂直方向の配置
    /// </summary>
    public PmVAlignType TextVAlign { get => ParseEnum(Object.VerticalAlignment, PmVAlignType.Top); set => Object.VerticalAlignment = value.ToString(); }

    /// <summary>
    /// 表示する文字列
    /// </summary>
    public string Text { get => Object.Text; set => Object.Text = value; }

    /// <summary>
    /// 縦書き表示を行うかどうか
    /// </summary>
    public bool IsVertical { get => Object.TextVertical; set => Object.TextVertical = value; }

    /// <summary>
    /// 文字の伸張を行うかどうか
    /// </summary>
    public bool IsElastic { get => Object.Elastic; set => Object.Elastic = value; }

    /// <summary>
    /// 文字のサイズを固定するか
    /// </summary>
    public bool FixingFontHeight { get => Object.FixedFontHeight; set => Object.FixedFontHeight = value; }

    /// <summary>
    /// 均等割付
    /// </summary>
    public bool IsKintou { get => Object.Justify; set => Object.Justify = value; }

    /// <summary>
    /// 半角除外文字間隔通常
    /// </summary>
    public bool IsKintou_Hankaku { get => Object.JustifyHalfWidth; set => Object.JustifyHalfWidth = value; }

    /// <summary>
    /// 半角除外文字間隔カタカナ
    /// </summary>
    public bool IsKintou_Hankaku_Kana { get => Object.JustifyHalfWidthKana; set => Object.JustifyHalfWidthKana = value; }

    /// <summary>
    /// 均等割付から除外する文字
    /// </summary>
    public string Char_OutOfKintou { get => Object.JustifyExcludedCharacters; set => Object.JustifyExcludedCharacters = value; }

    /// <summary>
    /// 均等割付の前後の半角スペース
    /// </summary>
    public bool IsKintouFrontBack { get => Object.AutoJustifyEnds; set => Object.AutoJustifyEnds = value; }

    /// <summary>
    /// 均等割付の前後の半角スペース設定値
    /// </summary>
    public int NumOfSpaceFrontBack { get => Object.EndSpaceCount; set => Object.EndSpaceCount = value; }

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
    public Color BackColor { get => ParseColor(Object.FillColor); set { Object.FillColor = FormatColor(value); Object.FillEnabled = value.A != 0; if (Object.FillStyle != StringTable.Text44()) Object.FillStyle = StringTable.Text108(); } }
}
