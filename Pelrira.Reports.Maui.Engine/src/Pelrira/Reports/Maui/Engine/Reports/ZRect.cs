/*
 * Adds width, height and rotation to the position settings, converting through float and rejecting
 * NaN or infinity on write.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Rectangleオブジェクトの指定
/// </summary>
public class ZRect : ZObject
{
    internal ZRect(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// オブジェクトの幅(mm)
    /// </summary>
    public float Width { get => ToSingle(Object.Width); set => Object.Width = ToDouble(value); }

    /// <summary>
    /// オブジェクトの高さ(mm)
    /// </summary>
    public float Height { get => ToSingle(Object.Height); set => Object.Height = ToDouble(value); }

    /// <summary>
    /// オブジェクトの回転角度(°)
    /// </summary>
    public float Angle { get => ToSingle(Object.Rotation); set => Object.Rotation = ToDouble(value); }
}
