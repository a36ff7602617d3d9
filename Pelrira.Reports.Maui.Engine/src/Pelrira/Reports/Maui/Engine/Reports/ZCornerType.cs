/*
 * Presents the four corner flags of a square object as PmCornerType values, reading and writing
 * the same ReportObject as the ZSquare that creates it through CornerType. Each corner is stored
 * as one boolean. Round sets it and any other PmCornerType value clears it, so such a value reads
 * back as Angle.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Squareオブジェの角の形状指定
/// </summary>
public class ZCornerType : ZAttribute
{
    internal ZCornerType(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// 左上の部分の角の形状
    /// </summary>
    public PmCornerType TopLeft { get => Object.RoundTopLeft ? PmCornerType.Round : PmCornerType.Angle; set => Object.RoundTopLeft = value == PmCornerType.Round; }

    /// <summary>
    /// 右上の部分の角の形状
    /// </summary>
    public PmCornerType TopRight { get => Object.RoundTopRight ? PmCornerType.Round : PmCornerType.Angle; set => Object.RoundTopRight = value == PmCornerType.Round; }

    /// <summary>
    /// 左下の部分の角の形状
    /// </summary>
    public PmCornerType BottomLeft { get => Object.RoundBottomLeft ? PmCornerType.Round : PmCornerType.Angle; set => Object.RoundBottomLeft = value == PmCornerType.Round; }

    /// <summary>
    /// 右下の部分の角の形状
    /// </summary>
    public PmCornerType BottomRight { get => Object.RoundBottomRight ? PmCornerType.Round : PmCornerType.Angle; set => Object.RoundBottomRight = value == PmCornerType.Round; }
}
