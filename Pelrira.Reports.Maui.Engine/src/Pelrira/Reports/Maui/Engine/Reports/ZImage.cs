/*
 * Image object settings: the image content as a Base64 string, placement and mirroring stored as
 * enum names, and a background fill color.
 */
using System.Drawing;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Imageオブジェクトの指定
/// </summary>
public class ZImage : ZRect
{
    internal ZImage(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// 表示する画像データ
    /// </summary>
    public string ImageData { get => Object.ImageDataBase64; set => Object.ImageDataBase64 = value; }

    /// <summary>
    /// 画像の配置
    /// </summary>
    public PmImgAlignType ImageAlign { get => ParseEnum(Object.ImagePosition, PmImgAlignType.LeftTop); set => Object.ImagePosition = value.ToString(); }

    /// <summary>
    /// 画像の反転指示
    /// </summary>
    public PmImgRevType ImageRev { get => ParseEnum(Object.ImageReverse, PmImgRevType.NoRev); set => Object.ImageReverse = value.ToString(); }

    /// <summary>
    /// 背景色
    /// </summary>
    public Color BackColor
    {
        get => ParseColor(Object.FillColor);
        // Alpha 0 stores the color but disables the fill; the fill style becomes
        // StringTable.Text108() unless it already equals StringTable.Text44().
        set { Object.FillColor = FormatColor(value); Object.FillEnabled = value.A != 0; if (Object.FillStyle != StringTable.Text44()) Object.FillStyle = StringTable.Text108(); }
    }
}
