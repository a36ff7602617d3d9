/*
 * Predicates the designer uses to decide which property groups apply, keyed either on a barcode
 * kind or on the current state of a report object.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

public static class DesignerPropertyVisibility
{
    public static bool UsesCodeSet(BarcodeKind kind)
    {
        return kind is BarcodeKind.Code128 or BarcodeKind.GS1_128 or BarcodeKind.UCCEAN128 or BarcodeKind.Convenience;
    }

    public static bool UsesPostalPoint(BarcodeKind kind)
    {
        return kind == BarcodeKind.PostalCustomer;
    }

    public static bool UsesQrSettings(BarcodeKind kind)
    {
        return kind == BarcodeKind.QRCode;
    }

    public static bool UsesDataMatrixSettings(BarcodeKind kind)
    {
        return kind == BarcodeKind.DataMatrix;
    }

    public static bool UsesPdf417Settings(BarcodeKind kind)
    {
        return kind == BarcodeKind.Pdf417;
    }

    public static bool UsesStringEncoding(BarcodeKind kind)
    {
        return kind is BarcodeKind.JAN13 or BarcodeKind.ITF or BarcodeKind.NW7;
    }

    /// <summary>
    /// Matches on the enum value's name text, so it is true only when BarcodeKind's ToString yields
    /// one of these two names; a value with no defined name formats as digits and never matches.
    /// </summary>
    public static bool UsesStartStopCode(BarcodeKind kind)
    {
        return kind.ToString() is "MailerBarcode" or "OneTimeTicket";
    }

    public static bool UsesRepeatCountX(ReportObject obj)
    {
        return obj.RepeatBothDirections;
    }

    public static bool UsesArtTextDelimiterSettings(ReportObject obj)
    {
        return obj.Kind == ReportObjectKind.ArtText && obj.ArtTextDigitSeparatorOverlap;
    }

    /// <summary>
    /// The shear group applies only to ArtText objects with a nonzero shear on either axis; setting
    /// both back to exactly 0 hides it again.
    /// </summary>
    public static bool UsesArtTextShearSettings(ReportObject obj)
    {
        return obj.Kind == ReportObjectKind.ArtText && (obj.ArtTextShearX != 0d || obj.ArtTextShearY != 0d);
    }

    public static bool UsesArtTextShadowSettings(ReportObject obj)
    {
        return obj.Kind == ReportObjectKind.ArtText && (obj.ArtTextShadowX != 0d || obj.ArtTextShadowY != 0d);
    }

    /// <summary>
    /// True only for a width above zero; zero, negative and NaN widths all hide the outline colour.
    /// </summary>
    public static bool UsesOutlineColor(ReportObject obj)
    {
        return obj.TextOutlineWidth > 0d;
    }
}
