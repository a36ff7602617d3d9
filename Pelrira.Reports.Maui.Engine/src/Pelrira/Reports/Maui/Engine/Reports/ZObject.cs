using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// z_FontAttr and z_LineAttr build a fresh wrapper on the same delegate on every read, so keeping
/// one wrapper and reading the property again give the same view.
/// </summary>
public class ZObject : ZAttribute
{
    internal ZObject(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// フォント属性
    /// </summary>
    public ZFontAttr z_FontAttr => new(access);

    /// <summary>
    /// 線属性
    /// </summary>
    public ZLineAttr z_LineAttr => new(access);

    /// <summary>
    /// オブジェクトの左上隅のＸ座標(mm)
    /// </summary>
    public float X { get => ToSingle(Object.X); set => Object.X = ToDouble(value); }

    /// <summary>
    /// オブジェクトの左上隅のＹ座標(mm)
    /// </summary>
    public float Y { get => ToSingle(Object.Y); set => Object.Y = ToDouble(value); }

    /// <summary>
    /// 繰り返し表示時のX方向間隔(mm)
    /// </summary>
    public float IntervalX { get => ToSingle(Object.RepeatIntervalX); set => Object.RepeatIntervalX = ToDouble(value); }

    /// <summary>
    /// 繰り返し表示時のY方向間隔(mm)
    /// </summary>
    public float IntervalY { get => ToSingle(Object.RepeatIntervalY); set => Object.RepeatIntervalY = ToDouble(value); }

    /// <summary>
    /// 繰り返し表示時のX方向、Y方向重複許可
    /// </summary>
    public bool RepeatXYBoth { get => Object.RepeatBothDirections; set => Object.RepeatBothDirections = value; }

    /// <summary>
    /// オブジェクトの繰り返し表示数
    /// </summary>
    public int Repeat { get => Object.RepeatCount; set => Object.RepeatCount = value; }
}
