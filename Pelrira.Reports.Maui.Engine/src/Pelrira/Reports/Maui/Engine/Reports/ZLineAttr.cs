/*
 * Line style settings, obtained through ZObject.z_LineAttr. The dash pattern is kept as text on
 * the object, and DashLine and DashSpace are views on its first two entries built on DashPattern.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// 線属性
/// </summary>
public class ZLineAttr : ZAttribute
{
    internal ZLineAttr(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// 線の太さ(mm)
    /// </summary>
    public float Width { get => ToSingle(Object.StrokeWidth); set => Object.StrokeWidth = ToDouble(value); }

    /// <summary>
    /// 線の色
    /// </summary>
    public Color Color { get => ParseColor(Object.StrokeColor); set => Object.StrokeColor = FormatColor(value); }

    /// <summary>
    /// 線の記号
    /// </summary>
    public PmLineStyle Style { get => ParseEnum(Object.StrokeStyle, PmLineStyle.Solid); set => Object.StrokeStyle = value.ToString(); }

    /// <summary>
    /// 線の種類
    /// </summary>
    public PmLineType Type { get => ParseEnum(Object.LineType, PmLineType.Single); set => Object.LineType = value.ToString(); }

    /// <summary>
    /// 線の間隔の配列
    /// </summary>
    public float[] DashPattern
    {
        // Splits on commas and spaces and drops empty pieces, so an empty string gives an empty
        // array. Any non-numeric piece makes float.Parse throw FormatException.
        get => Object.StrokeDashPattern.Split([',', ' '], StringSplitOptions.RemoveEmptyEntries).Select(c => float.Parse(c, CultureInfo.InvariantCulture)).ToArray();
        set => Object.StrokeDashPattern = string.Join(StringTable.Text1590(), value.Select(c => ToDouble(c).ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// 線部分の長さ
    /// </summary>
    public float DashLine
    {
        get => DashPattern.FirstOrDefault();
        // Reads the current space before rewriting and always writes exactly two entries: a
        // pattern of 3,1,1,1 becomes 5,1 after DashLine = 5.
        set { float b = DashSpace; DashPattern = new[] { value, b }; }
    }

    /// <summary>
    /// スペース部分の長さ
    /// </summary>
    public float DashSpace
    {
        get => DashPattern.Skip(1).FirstOrDefault();
        // Missing entries read as 0, so on an empty pattern DashSpace = 2 stores 0,2.
        set { float a = DashLine; DashPattern = new[] { a, value }; }
    }
}
