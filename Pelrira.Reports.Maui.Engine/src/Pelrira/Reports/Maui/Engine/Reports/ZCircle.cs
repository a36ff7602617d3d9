/*
 * Adds fill settings to a circle object: a paint color and a hatch density that together decide
 * the fill style and whether filling is on.
 */
using System.Drawing;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Circleオブジェクトの指定
/// </summary>
public class ZCircle : ZRect
{
    internal ZCircle(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// ペイントする色
    /// </summary>
    public Color PaintColor
    {
        get => ParseColor(Object.FillColor);
        set { Object.FillColor = FormatColor(value); Object.FillEnabled = value.A != 0; if (Object.FillStyle != StringTable.Text44()) Object.FillStyle = StringTable.Text108(); }
    }

    /// <summary>
    /// ペイント部分のハッチパターン密度
    /// </summary>
    public int HatchDensity
    {
        get => Object.HatchDensity;
        // Density 0 selects StringTable.Text108() and any other value StringTable.Text44(). Fill
        // is switched on unconditionally, so setting this after a transparent PaintColor turns
        // filling back on.
        set { Object.HatchDensity = value; Object.FillStyle = value == 0 ? StringTable.Text108() : StringTable.Text44(); Object.FillEnabled = true; }
    }
}
