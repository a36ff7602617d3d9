/*
 * Groups barcode kinds: width-ratio kinds sized per narrow or wide element, EAN/UPC kinds whose
 * bars are scanned by module, and the full set GetPattern accepts.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages;

internal static partial class BarcodeEncoder
{
    static bool IsWidthRatioKind(BarcodeKind aa)
    {
        return aa is BarcodeKind.NW7 or BarcodeKind.Code39 or BarcodeKind.ITF;
    }

    static bool IsEanUpcKind(BarcodeKind aa)
    {
        return aa is BarcodeKind.JAN13 or BarcodeKind.JAN8 or BarcodeKind.UPC_A or BarcodeKind.UPC_E;
    }

    public static bool IsSupportedKind(BarcodeKind aa)
    {
        return IsWidthRatioKind(aa) || IsEanUpcKind(aa) || aa is BarcodeKind.Code93 or BarcodeKind.Code128 or BarcodeKind.UCCEAN128;
    }
}
