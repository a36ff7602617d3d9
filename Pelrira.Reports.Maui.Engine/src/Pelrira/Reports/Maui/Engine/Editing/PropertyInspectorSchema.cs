/*
 * Describes how the property inspector presents each property: a record carries one row's
 * settings, and the schema infers an editor kind from a property's type and name, consulting a
 * fixed list of choice values looked up by name.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

/// <summary>
/// A positional record, so descriptors compare by value, with Choices compared by list reference;
/// unset optional members stay null or false.
/// </summary>
public sealed record PropertyInspectorDescriptor(
    string Key,
    string Label,
    string Category,
    PropertyEditorKind EditorKind,
    Type ValueType,
    IReadOnlyList<string>? Choices = null,
    double? Minimum = null,
    double? Maximum = null,
    bool IsReadOnly = false,
    string? Description = null);

public static class PropertyInspectorSchema
{
    /// <summary>
    /// Checks run in a fixed order and the first match wins: type checks come before name checks,
    /// so a string property named FontColor gets Color, not Font.
    /// </summary>
    public static PropertyEditorKind InferEditorKind(Type propertyType, string propertyName)
	{
		// Unwrapping Nullable gives int? and bool? the same editors as int and bool.
		var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
		if (type == typeof(bool))
		{
			return PropertyEditorKind.Boolean;
		}

		// Choice names are consulted for every non-bool type, so a double named TextAngle would
		// get Choice rather than Decimal.
		if (type.IsEnum || Choices(propertyName).Count > 0)
		{
			return PropertyEditorKind.Choice;
		}

		// Integral types not listed here, such as uint or ushort, fall through to the name checks
		// and end as Text unless a name rule applies.
		if (type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long))
		{
			return PropertyEditorKind.Integer;
		}

		if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
		{
			return PropertyEditorKind.Decimal;
		}

		if (propertyName.EndsWith("Color", StringComparison.Ordinal))
		{
			return PropertyEditorKind.Color;
		}

		if (propertyName.Contains("Font", StringComparison.Ordinal) || propertyName == "LineFont")
		{
			return PropertyEditorKind.Font;
		}

		if (propertyName.EndsWith("FileName", StringComparison.Ordinal))
		{
			return PropertyEditorKind.File;
		}

		if (propertyName ==  nameof(ReportObject.Text) ||
			propertyName == "LineMacroText"
			|| propertyName == "ConditionalText")
		{
			return PropertyEditorKind.MultilineText;
		}

		return PropertyEditorKind.Text;
	}

    /// <summary>
    /// Names match exactly and case-sensitively; unknown names give an empty list, which
    /// InferEditorKind treats as having no choices.
    /// </summary>
    public static IReadOnlyList<string> Choices(string propertyName)
    {
        return propertyName switch
        {
            nameof(ReportObject.HorizontalAlignment) => ["Left", "Center", "Right", "Justify"],
            nameof(ReportObject.TextVertical) => ["Top", "Middle", "Bottom"],
            "TextLinePosition" => ["None", "Underline", "Strikeout"],
            "TextAngle" => ["0", "90", "180", "270"],
            "BarcodeEncoding" => ["Auto", "Code128A", "Code128B", "Code128C"],
            nameof(ReportObject.BarcodeStartStopCode) => ["Includes", "None"],
            "ArtTextTrackingMode" => ["NoTracking", "EvenInterval", "LeftAlignTracking", "CenterAlignTracking", "RightAlignTracking"],
            "LineMode" => ["Line", "Circle", "Ellipse", "CircleBulb", "EllipseBulb"],
            "Barcode2DRightAlignmentIDEnabled" => ["Enabled", "Disabled"],
            "Barcode2DEncoding" => ["Automatic", "EightBit", "ShiftJis"],
            "BarcodeDeliveryChkDigit" => ["None", "DeliveryDig", "PostmanDig", "DeliveryTwoDig", "PostmanTwoDig", "Hyphen"],
            "BarcodePDF417EscapeSeqMode" => ["None", "ESCSequenceType1", "ESCSequenceType2", "ECICodeType1", "ECICodeType2"],
            "BarcodeMaxiCodeService" => ["Other", "Top", "Top2", "Top3", "Bottom", "Bottom2"],
            "PrintMode" => ["Normal", "Start", "Delete", "Invisible"],
            _ => []
        };
    }
}
