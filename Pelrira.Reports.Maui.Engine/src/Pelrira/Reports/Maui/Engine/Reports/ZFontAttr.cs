/*
 * Font settings for a report object, obtained through ZObject.z_FontAttr on the same delegate.
 * Style flags and color always write the common font fields. Name and Size check the object's kind
 * on every call and use separate barcode-text fields for barcode objects.
 */
using System.Drawing;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// フォント属性
/// </summary>
public class ZFontAttr : ZAttribute
{
    internal ZFontAttr(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// フォントスタイル：斜体
    /// </summary>
    public bool Italic { get => Object.FontItalic; set => Object.FontItalic = value; }

    /// <summary>
    /// フォントスタイル：太字
    /// </summary>
    public bool Bold { get => Object.FontBold; set => Object.FontBold = value; }

    /// <summary>
    /// オブジェクトのフォント色
    /// </summary>
    public Color Color { get => ParseColor(Object.TextColor); set => Object.TextColor = FormatColor(value); }

    /// <summary>
    /// フォントスタイル：下線
    /// </summary>
    public bool UnderLine { get => Object.FontUnderline; set => Object.FontUnderline = value; }

    /// <summary>
    /// フォントスタイル：打ち消し線
    /// </summary>
    public bool Strikeout { get => Object.FontStrikeout; set => Object.FontStrikeout = value; }

    /// <summary>
    /// フォントのファミリー名
    /// </summary>
    public string Name
    {
        // Because the kind is checked per call, a later change of the object's kind switches which
        // family field is visible; the other field keeps its value.
        get => Object.Kind == ReportObjectKind.Barcode ? Object.BarcodeTextFontFamily : Object.FontFamily;
        set { if (Object.Kind == ReportObjectKind.Barcode) Object.BarcodeTextFontFamily = value; else Object.FontFamily = value; }
    }

    /// <summary>
    /// フォントのポイントサイズ
    /// </summary>
    public float Size
    {
        get => ToSingle(Object.Kind == ReportObjectKind.Barcode ? Object.BarcodeTextFontSizePt : Object.FontSizePt);
        set { if (Object.Kind == ReportObjectKind.Barcode) Object.BarcodeTextFontSizePt = ToDouble(value); else Object.FontSizePt = ToDouble(value); }
    }

    /// <summary>
    /// フォントのグラフィック単位値
    /// </summary>
    public GraphicsUnit Unit
    {
        // An unrecognised or null unit string reads as Point; the setter stores the enum name.
        get => ParseEnum(Object.FontUnit, GraphicsUnit.Point);
        set => Object.FontUnit = value.ToString();
    }
}
