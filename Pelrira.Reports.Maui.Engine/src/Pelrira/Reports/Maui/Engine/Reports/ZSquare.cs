/*
 * A rectangle with corner rounding and fill. CornerRadius sets the rounding size, and CornerType
 * exposes per-corner flags on the same object. PaintColor and HatchDensity control the fill as
 * they do on ZCircle.
 */
using System.Drawing;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Squareオブジェクトの指定
/// </summary>
public class ZSquare : ZRect
{
    internal ZSquare(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// 角丸度合(mm)
    /// </summary>
    public float CornerRadius { get => ToSingle(Object.CornerRadius); set => Object.CornerRadius = ToDouble(value); }

    /// <summary>
    /// ペイントする色
    /// </summary>
    public Color PaintColor
    {
        get => ParseColor(Object.FillColor);
        // Alpha 0 stores the color but disables the fill; the style stays if it is
        // StringTable.Text44(), otherwise it becomes StringTable.Text108().
        set { Object.FillColor = FormatColor(value); Object.FillEnabled = value.A != 0; if (Object.FillStyle != StringTable.Text44()) Object.FillStyle = StringTable.Text108(); }
    }

    /// <summary>
    /// ペイント部分のハッチパターン密度
    /// </summary>
    public int HatchDensity
    {
        get => Object.HatchDensity;
        // Fill is forced on whatever the color, so set HatchDensity before a transparent
        // PaintColor if the fill must end up off.
        set { Object.HatchDensity = value; Object.FillStyle = value == 0 ? StringTable.Text108() : StringTable.Text44(); Object.FillEnabled = true; }
    }

    /// <summary>
    /// 角の形状指定
    /// </summary>
    public ZCornerType CornerType => new(access);
}
