/*
 * Describes a line by its start point, inherited as X and Y, and an end point kept as offsets in
 * Width and Height. EndX and EndY convert using the current start, so X and Y should be set first.
 * With X = 10, setting EndX = 30 stores Width 20, and moving X to 15 afterwards makes EndX read
 * 35.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Lineオブジェクトの指定
/// </summary>
public class ZLine : ZObject
{
    internal ZLine(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// 線の太さ
    /// </summary>
    public float Thick { get => ToSingle(Object.LineThickness); set => Object.LineThickness = ToDouble(value); }

    /// <summary>
    /// 終点Ｘ座標の値
    /// </summary>
    public float EndX { get => ToSingle(Object.X + Object.Width); set => Object.Width = ToDouble(value) - Object.X; }

    /// <summary>
    /// 終点Ｙ座標の値
    /// </summary>
    public float EndY { get => ToSingle(Object.Y + Object.Height); set => Object.Height = ToDouble(value) - Object.Y; }
}
