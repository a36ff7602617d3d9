/*
 * Base for every report wrapper: holds the delegate that locates the target ReportObject and the
 * shared conversions between public float, Color and enum values and the object's double and
 * string fields.
 */
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;
using System.Drawing;
using System.Globalization;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Zreportクラスの属性ベースクラス
/// </summary>
public abstract class ZAttribute
{
    private protected readonly Func<ReportObject> access;
    /// <summary>
    /// Invoked anew on each use; nothing is cached.
    /// </summary>
    private protected ReportObject Object => access();

    internal ZAttribute(Func<ReportObject> c) => access = c;

    /// <summary>
    /// Strings without the StringTable.Text379() prefix are treated as color names. Otherwise every
    /// character after the first is parsed as hex ARGB, and a 7-character value has its alpha
    /// forced to 0xFF.
    /// </summary>
    private protected static Color ParseColor(string c) => !c.StartsWith(StringTable.Text379(), StringComparison.Ordinal) ? Color.FromName(c) : Color.FromArgb(
        unchecked((int)uint.Parse(c[1..], NumberStyles.HexNumber, CultureInfo.InvariantCulture)) | (c.Length == 7 ? unchecked((int)0xff000000) : 0));

    private protected static string FormatColor(Color c) => StringTable.Text379() + ((uint)c.ToArgb()).ToString(StringTable.Text380(), CultureInfo.InvariantCulture);

    private protected static TEnum ParseEnum<TEnum>(string value, TEnum c = default) where TEnum : struct => Enum.TryParse(value, out TEnum b) ? b : c;
    private protected static float ToSingle(double c) => (float)c;

    /// <summary>
    /// Every float setter passes through here, so NaN or infinity throws before the field changes.
    /// </summary>
    private protected static double ToDouble(float c) =>
        float.IsNaN(c) || float.IsInfinity(c) ? throw new ArgumentOutOfRangeException(StringTable.Text381(), StringTable.Text382()) : c;
}
