namespace Pelrira.Reports.Wpf.Windows;

using global::App.Resources;
using global::Helpers;

using System;

public static class WpfUnitConverter
{
    /// <summary>
    /// WPF DIP — 1/96 inch. Physical device pixels = DIP × monitor (or preview zoom) DPI / 96.
    /// </summary>
    public static double MmToDip(double millimetres) => millimetres / 25.4 * 96.0;

    /// <summary>
    /// This is the inverse of MmToDip: 96 DIP equals 25.4 mm.
    /// </summary>
    public static double DipToMm(double dip) => dip / 96.0 * 25.4;

    public static double DipToPhysicalPixel(double dip, double monitorDpi)
    {
        // A DPI that is zero, negative, NaN or infinite throws instead of returning a meaningless
        // pixel count. For example, 100 DIP at 144 DPI gives 150 pixels.
        if (!CoreHelpers.IsFinite(monitorDpi) || monitorDpi <= 0)
            throw new ArgumentOutOfRangeException(ResourceStrings.Text306());
        return dip * monitorDpi / 96.0;
    }
}
