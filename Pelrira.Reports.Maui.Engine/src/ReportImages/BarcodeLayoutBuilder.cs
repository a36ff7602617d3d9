/*
 * Turns postal-customer and convenience barcode objects into lists of integer pixel rectangles at
 * a given DPI, wrapped in BarcodeLayout2. A convenience code gets a GS1 check digit and is
 * re-encoded as GS1-128 or Code128 on a cloned object. Each module then becomes a step of fixed
 * width plus a per-colour adjustment. A postal code is drawn once by YubinCustomer into an SVG
 * stream. Its rect elements are reduced to a string of bar kinds '1' to '4', cached per input
 * text. That string is then laid out with bar sizes derived from PostalCustomerPoint.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using App.Text;
using Pelrira.BarCode.Skia;
using Pelrira.Reports.Maui.Engine.Barcodes;
using Pelrira.Reports.Maui.Engine.Core;
using SkiaSharp;

namespace ReportImages;

internal static class BarcodeLayoutBuilder
{
    // Build the XML bar pattern once per unique input — rebuilding per paint/frame was pure waste.
    private static readonly ConcurrentDictionary<string, string> PostalBars = new();

    public static bool IsPostalOrConvenience(BarcodeKind k) => k is BarcodeKind.PostalCustomer or BarcodeKind.Convenience;

    // Builds a postal or convenience barcode as device-independent geometry: each bar becomes one
    // rect in physical pixels at the page resolution. Returns null on unusable input.
    public static BarcodeLayout2? CreateBarcodeLayout(ReportObject obj, double dpi)
    {
        if (obj.Kind != ReportObjectKind.Barcode || string.IsNullOrEmpty(obj.Text)) return null;
        // Only the two kinds that IsPostalOrConvenience accepts produce a layout; every other
        // barcode kind yields null.
        return obj.BarcodeKind switch
        {
            BarcodeKind.PostalCustomer => CreatePostalLayout(obj, dpi),
            BarcodeKind.Convenience => CreateConvenienceLayout(obj, dpi),
            _ => null,
        };
    }

    private static BarcodeLayout2? CreateConvenienceLayout(ReportObject obj, double dpi)
    {
        var data = PelriraBarcodeSkiaRenderer.AppendGs1CheckDigit(obj.Text);
        // A measured width of zero means the data cannot be encoded, so no layout is built.
        if (PelriraBarcodeSkiaRenderer.MeasureGs1Width(data) == 0) return null;

        // The text, kind and code set for encoding are set on the object returned by Clone(false),
        // not on obj.
        var encoded = obj.Clone(false);
        encoded.Text = data;
        // Data starting with the Text418 prefix is encoded as GS1-128; anything else is encoded as
        // Code128 with the code set from Text125.
        var isGs1 = data.StartsWith(StringTable.Text418(), StringComparison.Ordinal);
        encoded.BarcodeKind = isGs1 ? BarcodeKind.GS1_128 : BarcodeKind.Code128;
        if (!isGs1)
            encoded.BarcodeCodeSet = StringTable.Text125();

        var modules = BarcodeEncoder.A(encoded);
        if (modules is null) return null;

        var originX = DimensionScaler.A(obj.X, dpi);
        var originY = DimensionScaler.A(obj.Y, dpi);
        var height = DimensionScaler.A(obj.Height, dpi);
        // A zero or negative scaled height gives null rather than an empty layout.
        if (height <= 0) return null;

        // Widths and adjustments are expressed in 600-DPI units. At 300 DPI, st is 0.5, a module
        // is 2 px wide, and a black adjustment of 1 adds 0.5 px.
        var st = (float)(dpi / 600.0);
        var moduleWidth = 4f * st;
        var blackAdjust = obj.BarcodeBlackBarAdjustment * st;
        var whiteAdjust = obj.BarcodeWhiteBarAdjustment * st;
        var rects = new List<(int Left, int Top, int Right, int Bottom)>();
        var curX = (float)originX;
        foreach (var (isBar, width, _) in modules.Elements)
        {
            // The element width is rounded to a module count and each module is stepped
            // separately, so the adjustment applies once per module. At 300 DPI with black adjust
            // 1, a 3-module bar gives three 2.5 px rects.
            for (var i = 0; i < (int)Math.Round((double)width); i++)
            {
                var step = isBar ? moduleWidth + blackAdjust : moduleWidth + whiteAdjust;
                if (isBar)
                {
                    // Rects that round to zero width are dropped, but curX still advances by the
                    // full step.
                    int left = BarcodeEncoder.A(curX), right = BarcodeEncoder.A(curX + step);
                    if (right > left) rects.Add((left, originY, right, originY + height));
                }
                curX += step;
            }
        }

        // The bottom-left corner (origin x, origin y plus height) and the rotation passed through
        // DimensionScaler.A go with the rects.
        return new BarcodeLayout2(dpi, originX, originY, rects, originX, originY + height,
            DimensionScaler.A(obj.Rotation));
    }

    /// <summary>
    /// GetOrAdd stores whatever the factory returns, including null, so text that failed once stays
    /// null on later calls.
    /// </summary>
    private static string? GetPostalPattern(string text) =>
        BarcodeEncoder.A(PostalBars).GetOrAdd(text, _ =>
        {
            // The library shares static state, hence the lock; malformed XML simply isn't a
            // barcode — treat it as unusable.
            lock (BarcodeEncoder.LibraryLock)
                try
                {
                    using var recording = new MemoryStream();
                    // The huge canvas avoids clipping, and it is disposed before the stream is
                    // rewound and parsed. The fixed origin, size 10 and zero rotation produce the
                    // heights that the constants below match.
                    using (var recorder = SKSvgCanvas.Create(SKRect.Create(100000f, 100000f), recording))
                        new YubinCustomer(recorder) { RotateAngle = 0f }.Draw(text, 0f, 0f, 10f);

                    recording.Position = 0;
                    var parsed = XDocument.Load(recording);
                    const double stepHeight = 13.606299212598426, trackerHeight = 4.535433070866142;
                    var parts = new List<(double X, char Kind)>();
                    foreach (var rect in parsed.Descendants().Where(x => x.Name.LocalName == StringTable.Text2122()))
                    {
                        // A missing attribute falls back to Text302 before parsing. A value that
                        // cannot be parsed throws and ends in the catch, which returns null.
                        double Attr(string a) => double.Parse((string?)rect.Attribute(a) ?? StringTable.Text302(),
                            CultureInfo.InvariantCulture);

                        if (Attr(StringTable.Text385()) > 1000) continue; // ignore detector eyes
                        var yy = Attr(StringTable.Text403());
                        var hh = Attr(StringTable.Text387());
                        // A full-height rect is '1' and a tracker-height rect is '4'. Any other
                        // rect is '2' when it starts at y 0 (an upper half bar), otherwise '3'.
                        parts.Add((Attr(StringTable.Text386()),
                            Math.Abs(hh - stepHeight) < 0.01 ? '1'
                            : Math.Abs(hh - trackerHeight) < 0.01 ? '4'
                            : yy < 0.01 ? '2' : '3'));
                    }

                    // Kinds are read left to right by X; an SVG with no usable rects gives null.
                    return parts.Count == 0 ? null : new string(parts.OrderBy(p => p.X).Select(p => p.Kind).ToArray());
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    return null;
                }
        });

    private static BarcodeLayout2? CreatePostalLayout(ReportObject obj, double dpi)
    {
        var pattern = GetPostalPattern(obj.Text);
        // A point size that is not positive, including NaN, gives null.
        if (pattern is null || !(obj.PostalCustomerPoint > 0d)) return null;

        var vx = DimensionScaler.A(obj.X, dpi);
        var vy = DimensionScaler.A(obj.Y, dpi);
        var point = (float)obj.PostalCustomerPoint;
        var scale = (float)dpi;
        float CmToPixels(float cm) => cm / 2.54f * scale;

        // Sizes scale with the point size. At point 10 and 96 DPI, lm is 0.36 cm, about 13.6 px;
        // wdth is about 4.5 px; th1 is about 2.3 px; halfH is about 9.1 px.
        var lm = CmToPixels(3.6f * point / 10f / 10f);
        var wdth = CmToPixels(1.2f * point / 10f / 10f);
        var th1 = CmToPixels(0.6f * point / 10f / 10f);
        var halfH = lm / 2 + wdth / 2;
        var rects = new List<(int Left, int Top, int Right, int Bottom)>();
        var curX = (float)vx;
        foreach (var c in pattern)
        {
            var full = c is '1' or '2';   // tall upper bar: starts at the rect top
            // With those numbers, a '3' runs from 4.5 to 13.6 px below vy. A '4' runs from 4.5 to
            // 9.1 px, and a '2' from 0 to 9.1 px.
            var lowerTop = full ? vy : vy + (lm - halfH); // descenders/trackers start lower
            var h = c switch { '1' => lm, '4' => wdth, _ => halfH };
            int left = BarcodeEncoder.A(curX), right = BarcodeEncoder.A(curX + th1),
                top = BarcodeEncoder.A(lowerTop), bottom = BarcodeEncoder.A(lowerTop + h);
            if (right > left && bottom > top) rects.Add((left, top, right, bottom));
            curX += th1 * 2f;        // one XML step = a black + a white element
        }

        // The bottom corner is at vy plus lm, the full bar height.
        return new BarcodeLayout2(dpi, vx, vy, rects,
            vx, vy + lm,
            DimensionScaler.A(obj.Rotation));
    }
}
