/*
 * Declares marker attributes placed on properties to choose and configure the editor that the
 * control factory builds: fixed choices, multiline text, file paths with a dialog filter, font
 * families, color strings and numeric ranges.
 */
namespace Pelrira.PropertyInspector.Wpf;

[AttributeUsage(AttributeTargets.Property)]
public sealed class PropertyChoicesAttribute(params object[] choices) : Attribute
{
    public IReadOnlyList<object> Choices { get; } = choices;
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class MultilineTextAttribute : Attribute;

/// <summary>
/// The filter uses the file-dialog form of description and pattern separated by a bar; the default
/// admits any file.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class FilePathAttribute(string filter = "All files|*.*") : Attribute
{
    public string Filter { get; } = filter;
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class FontFamilyAttribute : Attribute;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ColorStringAttribute : Attribute;

/// <summary>
/// Minimum and Maximum become the spin editor's bounds and Increment its small change, one step by
/// default.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NumericRangeAttribute(double minimum, double maximum, double increment = 1) : Attribute
{
    public double Minimum { get; } = minimum;
    public double Maximum { get; } = maximum;
    public double Increment { get; } = increment;
}
