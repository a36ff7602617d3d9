/*
 * Sets a report object's barcode text, caption justification and, for most kinds, caption font and
 * size, all chosen by one switch over the barcode kind. It then sets numeric string encoding for
 * the two GS1-style kinds.
 */
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

/// <summary>
/// Applies sample data and caption defaults for selected barcode types.
/// </summary>
public static class DesignerBarcodeKindDefaults
{
    /// <summary>
    /// Shared sample text for UCCEAN128 and GS1_128.
    /// </summary>
    private const string  Gs1 = "{FNC1}0114938365260100{AI}17120930{FNC1}102D";

    /// <summary>
    /// Installs the sample text and caption settings that match
    /// <paramref name="kind"/>.
    /// </summary>
    public static void  Apply
    (
        ReportObject         obj,
        BarcodeKind          kind
    )
    {
        Helpers.ThrowIfNull(obj, null);

        ( string text, bool justify, double? fontSize ) = kind switch
        {
            BarcodeKind.JAN13 => ("5901234123457", false, 9d),
            BarcodeKind.JAN8 => ("96385074", false, 9d),
            BarcodeKind.UPC_A => ("036000291452", false, 9d),
            BarcodeKind.UPC_E => ("123456", false, 9d),
            BarcodeKind.UCCEAN128 or BarcodeKind.GS1_128 => (Gs1, true, 9d),
            BarcodeKind.QRCode or BarcodeKind.Pdf417 => ("0123456789", true, (double?) null),
            BarcodeKind.DataMatrix => ("{FNC1}0114938365260100", true, (double?) null),
            BarcodeKind.Convenience => ("4912345000000", true, 8d),
            BarcodeKind.DataBarOmnidirectional or BarcodeKind.DataBarStacked or BarcodeKind.DataBarStackedOmnidirectional
                => ("1234567890123", true, 9d),
            BarcodeKind.DataBarLimited => ("123456789012", true, 9d),
            BarcodeKind.DataBarExpanded => ("0123456789012345", true, 9d),
            BarcodeKind.DataBarExpandedStacked => ("(01)15052134123456(3120)211000000202", true, 9d),
            _ => ("5901234123457", true, 9d)
        };

        // Kinds not listed get the 13-digit sample with justification on, unlike JAN13, which sets
        // it off.
        obj.Text = text;
        obj.BarcodeTextJustify = justify;
        // QRCode, Pdf417 and DataMatrix carry no size, so their caption font family and size keep
        // whatever the object already had.
        if (fontSize is { } fs)
        {
            obj.BarcodeTextFontFamily = "Liberation Sans Narrow";
            obj.BarcodeTextFontSizePt = fs;
        }

        // Other kinds leave the encoding unchanged, so switching kinds does not reset it.
        if (kind is BarcodeKind.UCCEAN128 or BarcodeKind.GS1_128)
        {
            obj.BarcodeStringEncoding = "Numeric";
        }
    }
}
