/*
 * Computes pixel geometry for a barcode object at a given dpi: bar runs, module width, advance, an
 * extra amount and normalized rotation. In one write mode, bars are laid out at 600 dpi and
 * scaled; otherwise they are laid out directly in device pixels.
 */
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages;

internal static class BarcodeLayouts
{
    public static BarcodeLayout? ComputeLayout(ReportObject obj, double dpi)
    {
        // Non-barcode objects, objects with no pattern, and boxes that round to a zero or negative
        // size give no layout.
        if (obj.Kind != ReportObjectKind.Barcode)
        {
            return null;
        }

        var pattern = BarcodeEncoder.GetPattern(obj);
        if (pattern == null)
        {
            return null;
        }

        var x = DimensionScaler.ToDevicePixels(obj.X, dpi);
        var y = DimensionScaler.ToDevicePixels(obj.Y, dpi);
        var width = DimensionScaler.ToDevicePixels(obj.Width, dpi);
        var height = DimensionScaler.ToDevicePixels(obj.Height, dpi);

        if (width <= 0 || height <= 0)
        {
            return null;
        }

        var isDirectWrite = string.Equals(obj.BarcodeWriteMode, StringTable.Text123(), StringComparison.OrdinalIgnoreCase);
        // This scales from 600 dpi to the target. At 300 dpi it is 0.5, so a 600-dpi run from 40
        // to 46 lands at x+20 to x+23.
        var millimetersDot = (float)(dpi / 600.0);
        var blackAdjustment = obj.BarcodeBlackBarAdjustment;
        var whiteAdjustment = obj.BarcodeWhiteBarAdjustment;

        float moduleW, advance;
        List<(float Start, float End, bool Black)> runs;

        // Direct write sizes the bars against the object width at 600 dpi with unscaled
        // adjustments. It then maps each run and the advance into device space, offset by x.
        if (isDirectWrite)
        {
            var widthMilliplayback = DimensionScaler.ToDevicePixels(obj.Width, 600);
            var nativeModuleW = BarcodeEncoder.ComputeModuleWidth(pattern, widthMilliplayback, true, blackAdjustment, whiteAdjustment);
            var (nativeRuns, nativeAdvance) = BarcodeEncoder.LayoutBars(pattern, 0f, nativeModuleW, true, blackAdjustment, whiteAdjustment);
            runs = nativeRuns
                .Select(b => (Start: x + (b.Item1 * millimetersDot), End: x + (b.Item2 * millimetersDot), Black: b.Item3)).ToList();
            advance = x + (nativeAdvance * millimetersDot);
            moduleW = nativeModuleW * millimetersDot;
        }
        else
        {
            // Here the adjustments are scaled to device pixels, and the bars start at x directly.
            moduleW = BarcodeEncoder.ComputeModuleWidth(pattern, width, false, blackAdjustment * millimetersDot, whiteAdjustment * millimetersDot);
            var bars = BarcodeEncoder.LayoutBars(pattern, x, moduleW, false, blackAdjustment * millimetersDot, whiteAdjustment * millimetersDot);
            runs = bars.Item1;
            advance = bars.Item2;
        }

        // The run positions are kept, but every run is marked white.
        if (obj.BarcodeKind is BarcodeKind.Code128 && obj.BarcodeTextJustify)
        {
            runs = runs.Select(b => (b.Start, b.End, false)).ToList();
        }

        // Extra is a fixed multiple of dpi only when a black run remains, so the Code128 case
        // above always gets 0.
        var extra = runs.Any(b => b.Black) ? (float)(0.08661417322834646 * dpi) : 0f;
        return new BarcodeLayout(dpi, x, y, width, height, moduleW, runs, advance, extra, DimensionScaler.NormalizeRotation(obj.Rotation));
    }
}
