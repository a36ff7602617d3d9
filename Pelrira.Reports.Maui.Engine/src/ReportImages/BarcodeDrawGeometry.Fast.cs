/*
 * Turns a barcode object into a pattern of modules and then into bar positions. GetPattern draws
 * the symbol once through the barcode library onto an SVG canvas and reads the rectangles back. It
 * divides them by the library's pixel size, giving a BarcodeModuleSet of bars and spaces in
 * half-module steps. The set is cached by kind, text, code set and start/stop code.
 * ComputeModuleWidth derives a module width from an available width and per-bar and per-space
 * strokes. LayoutBars then places absolute bar edges from that width.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Xml.Linq;
using App.Text;
using Pelrira.BarCode.Skia;
using Pelrira.Reports.Maui.Engine.Barcodes;
using Pelrira.Reports.Maui.Engine.Core;
using SkiaSharp;

namespace ReportImages;

/// <summary>Caches barcode module patterns and computes bar layouts.</summary>
internal static partial class BarcodeEncoder
{
    /// <summary>
    /// Shared across threads. When tracing fails, the factory's null is stored like any other
    /// value, so that key is not traced again until the cache is cleared.
    /// </summary>
    static readonly ConcurrentDictionary<string, BarcodeModuleSet> Patterns = new();

    /// <summary>
    /// Bounds the cache crudely: once it holds more than 4096 entries, every entry is dropped at
    /// once. The same instance is returned so the call can chain straight into GetOrAdd.
    /// </summary>
    internal static ConcurrentDictionary<string, T> ClearIfOversized<T>(ConcurrentDictionary<string, T> aa)
    {
        if (aa.Count > 4096)
        {
            aa.Clear();
        }

        return aa;
    }

    /// <summary>
    /// Serialises every drawing pass through the barcode library. ConcurrentDictionary may run the
    /// GetOrAdd factory concurrently for different keys, or more than once for one key, so the
    /// cache alone does not keep library calls apart.
    /// </summary>
    internal static readonly object LibraryLock = new();

    /// <summary>
    /// Parses the named attribute of the wrapped rectangle with invariant culture. A missing
    /// attribute falls back to StringTable.Text302(). Text that does not parse throws, and
    /// TraceCount turns that into a null result.
    /// </summary>
    static double ReadAttribute(string aa, ref RectHolder ab)
    {
        return double.Parse((string?)ab.rect.Attribute(aa) ?? StringTable.Text302(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Snaps to the nearest half unit. Math.Round sends midpoints to even, so 2.3 gives 2.5 while
    /// 1.25 (doubled to 2.5, rounded to 2) gives 1.0.
    /// </summary>
    internal static float RoundToHalf(double aa)
    {
        return (float)(Math.Round(aa * 2) / 2);
    }

    /// <summary>
    /// Snaps to the nearest sixteenth, then rounds up to a whole number. A value up to a
    /// thirty-second above an integer stays on it: 3.02 gives 3, but 3.04 becomes 3.0625 and then
    /// 4.
    /// </summary>
    public static int CeilingSixteenth(float aa)
    {
        return (int)Math.Ceiling(Math.Floor(aa * 16f + 0.5) / 16d);
    }

    public static BarcodeModuleSet? GetPattern(ReportObject aa)
    {
        // Unsupported kinds and null or empty text return null without touching the cache.
        if (!IsSupportedKind(aa.BarcodeKind) || string.IsNullOrEmpty(aa.Text))
        {
            return null;
        }

        string ae = StringTable.dj();
        // Every input that changes the drawn pattern goes into the key, joined with the separator
        // from StringTable.dj().
        string ac = string.Join(
            ae,
            aa.BarcodeKind,
            aa.Text,
            aa.BarcodeCodeSet,
            aa.BarcodeStartStopCode);
        return ClearIfOversized(Patterns).GetOrAdd(ac, _ =>
        {
            lock (LibraryLock)
            {
                return TraceCount(aa);
            }
        });
    }

    static BarcodeModuleSet? TraceCount(ReportObject aa)
    {
        try
        {
            using MemoryStream stream = new();
            IBarCodeSkia barCode;

            // The canvas must be disposed before the stream is read, because SKSvgCanvas finishes
            // writing its SVG document only on disposal.
            using (SKCanvas canvas = SKSvgCanvas.Create(SKRect.Create(200000, 2000), stream))
            {
                barCode = PelriraBarcodeSkiaRenderer.CreateBarcode(canvas, aa);
                // Text, rotation and the KuroBarChousei and ShiroBarChousei values are zeroed, so
                // the SVG holds only the unrotated bar rectangles.
                barCode.TextWrite = false;
                barCode.KuroBarChousei = 0;
                barCode.ShiroBarChousei = 0;
                barCode.RotateAngle = 0;
                barCode.Draw(aa.Text, 0, 0, 100000, 1000);
            }

            // Reads a private float instance field, named by StringTable.dK(), by reflection;
            // every SVG coordinate below is divided by it. A missing field, a non-float value, or
            // zero or less gives null.
            object? native = barCode.GetType().GetField(StringTable.dK(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(barCode);

            if (native is not float pixelSizeX || pixelSizeX <= 0)
            {
                return null;
            }

            stream.Position = 0;
            XDocument document = XDocument.Load(stream);
            List<(float Position, float Width, bool IsBar)> trace = [];

            foreach (XElement rect in document.Descendants().Where(tmp => tmp.Name.LocalName == StringTable.UV()))
            {
                RectHolder info = new() { rect = rect };

                // Rectangles whose dk() attribute is 150000 or more are skipped. The rest are
                // converted to module units and rounded to halves.
                if (!(ReadAttribute(StringTable.dk(), ref info) >= 150000))
                {
                    // The third value is true when the dl() attribute exceeds 1000.5; it later
                    // becomes the element's Long flag.
                    trace.Add((
                        RoundToHalf(ReadAttribute(StringTable.dL(), ref info) / pixelSizeX),
                        RoundToHalf(ReadAttribute(StringTable.dk(), ref info) / pixelSizeX),
                        ReadAttribute(StringTable.dl(), ref info) > 1000.5));
                }
            }

            if (trace.Count == 0)
            {
                return null;
            }

            // Sorting by position lets the loop below insert spaces in one left-to-right pass.
            trace.Sort((a, b) => a.Position.CompareTo(b.Position));
            // The drawn width of 100000 in module units; the trailing space pads up to it, and it
            // becomes Modules.
            float nativeTotal = RoundToHalf(100000 / pixelSizeX);
            List<(bool IsBar, float Width, bool Long)> elements = [];
            float next = 0;

            // A space element fills each stretch between the previous bar's end and the next
            // start; overlapping bars add none. Example: with pixelSizeX 1000 the total is 100,
            // and bars at 0 width 1 and at 2 width 2 give bar 1, space 1, bar 2, then a trailing
            // space of 96.
            foreach ((float Position, float Width, bool IsBar) entry in trace)
            {
                if (entry.Position > next)
                {
                    elements.Add((false, entry.Position - next, false));
                }

                elements.Add((true, entry.Width, entry.IsBar));
                next = entry.Position + entry.Width;
            }

            if (nativeTotal > next)
            {
                elements.Add((false, nativeTotal - next, false));
            }

            return new BarcodeModuleSet(aa.BarcodeKind, elements, nativeTotal);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>
    /// Counts bar modules of an EAN or UPC pattern by painting bars into a per-module row and
    /// walking it in blocks from module 0. The blocks are 3 start-guard modules and 7 per left
    /// digit. UPC_E then has 6 end modules; other kinds have 5 centre modules, 7 per right digit
    /// and 3 end modules. The tuple holds the left and right digit counts per kind.
    /// </summary>
    static int CountEanBarModules(BarcodeModuleSet aa)
    {
        ScanState ab = new();
        (int, int) ac = aa.Kind switch
        {
            BarcodeKind.JAN8 => (4, 4),
            BarcodeKind.UPC_E => (6, 0),
            _ => (6, 6)
        };
        int left = ac.Item1;
        int right = ac.Item2;
        ab.row = new bool[(int)aa.Modules];
        float start = 0;

        foreach ((bool IsBar, float Width, bool Long) in aa.Elements)
        {
            if (IsBar)
            {
                // A bar marks modules from its truncated start up to its truncated end, exclusive,
                // so half-module widths are dropped. Indices past Modules are ignored.
                for (int index = (int)start; index < (int)(start + Width) && index < ab.row.Length; index++)
                {
                    ab.row[index] = true;
                }
            }

            start += Width;
        }

        ab.count = 0;
        ab.cursor = 0;
        CountModules(3, ref ab);
        CountDigitBars(left, ref ab);

        if (aa.Kind == BarcodeKind.UPC_E)
        {
            CountModules(6, ref ab);
        }
        else
        {
            CountModules(5, ref ab);
            CountDigitBars(right, ref ab);
            CountModules(3, ref ab);
        }

        return ab.count;
    }

    /// <summary>
    /// Counts bars in the next aa modules and advances the shared cursor, stopping at the row's
    /// end.
    /// </summary>
    static void CountModules(int aa, ref ScanState ab)
    {
        for (int index = 0; index < aa && ab.cursor < ab.row.Length; index++)
        {
            if (ab.row[ab.cursor])
            {
                ab.count++;
            }

            ab.cursor++;
        }
    }

    /// <summary>
    /// Each digit spans 7 modules, but only the run of bars ending at its last module counts. For
    /// 0110111 the scan walks back from the right, meets three bars then a space, and adds 3. The
    /// cursor always advances 7.
    /// </summary>
    static void CountDigitBars(int aa, ref ScanState ab)
    {
        for (int index = 0; index < aa; index++)
        {
            int survivor = 0;

            while (survivor < 7 && ab.cursor + 6 - survivor < ab.row.Length && ab.row[ab.cursor + 6 - survivor])
            {
                survivor++;
            }

            ab.count += survivor;
            ab.cursor += 7;
        }
    }

    /// <summary>
    /// Bars never qualify. A space qualifies for NW7 when it is 2 modules wide, and for Code39 at
    /// element index 9, 19, 29 and so on.
    /// </summary>
    static bool IsInterCharacterGap(BarcodeModuleSet aa, int ab, (bool IsBar, float Width, bool Long) e)
    {
        if (e.IsBar)
        {
            return false;
        }

        return aa.Kind == BarcodeKind.NW7 && e.Width == 2 ||
            aa.Kind == BarcodeKind.Code39 && ab % 10 == 9;
    }

    /// <summary>
    /// Solves module = (ab − bars·ad − gaps·ae) / units. Example: 100 modules with 50 bar modules,
    /// ab 400, ad 1 and ae 0 give 3.5, or 3 when ac truncates.
    /// </summary>
    public static float ComputeModuleWidth(BarcodeModuleSet aa, float ab, bool ac, float ad, float ae)
    {
        float units;
        float getBars;
        float gaps;

        if (IsWidthRatioKind(aa.Kind))
        {
            float aj = ac ? 3 : 2.5f;
            units = 0;
            getBars = 0;
            gaps = 0;

            for (int index = 0; index < aa.Elements.Count; index++)
            {
                (bool IsBar, float Width, bool Long) = aa.Elements[index];
                bool nw7 = aa.Kind == BarcodeKind.NW7 && !IsBar && Width == 2;
                // Width-ratio units: 2 for a two-module NW7 gap, the wide factor for wide
                // elements, 1 for narrow. Bars and non-gap spaces count once each toward the
                // strokes.
                units += nw7 ? 2 : Width > 1 ? aj : 1;

                if (IsBar)
                {
                    getBars++;
                }
                else if (!IsInterCharacterGap(aa, index, (IsBar, Width, Long)))
                {
                    gaps++;
                }
            }
        }
        else
        {
            units = aa.Modules;
            getBars = aa.Elements.Where(tmp => tmp.IsBar).Sum(tmp => tmp.Width);
            gaps = units - getBars;
            // For EAN and UPC, only bars found by the block scan take a stroke; gaps keep the
            // plain count.
            if (IsEanUpcKind(aa.Kind))
            {
                getBars = CountEanBarModules(aa);
            }
        }

        float module = (ab - getBars * ad - gaps * ae) / units;

        if (ac)
        {
            module = (int)module;
        }

        // A result truncated to zero becomes 1. A negative result is left as it is.
        if (module == 0)
        {
            module = 1;
        }

        return module;
    }

    /// <summary>
    /// Places elements left to right from ab with module width ac, adding ae to each bar and af to
    /// each space. It returns each bar's absolute start, end and Long flag, plus the end of the
    /// last element, trailing space included.
    /// </summary>
    public static (List<(float Start, float End, bool Long)> Bars, float End) LayoutBars(BarcodeModuleSet aa, float ab, float ac, bool ad, float ae, float af)
    {
        bool subject = IsWidthRatioKind(aa.Kind);
        // The wide factor is 3 only in integer mode with an odd module width, where 2.5 would
        // leave a fraction. Module 3 gives 7.5, so 9 is used instead, while module 4 gives a whole
        // 10.
        float getWide = ad && (int)ac % 2 != 0 ? 3 : 2.5f;
        List<(float Start, float End, bool Long)> bars = [];
        float cursor = 0;

        foreach ((bool IsBar, float Width, bool Long) in aa.Elements)
        {
            float stroke = IsBar ? ae : af;
            float width;

            if (subject && !IsBar && aa.Kind == BarcodeKind.NW7 && Width == 2)
            {
                // A two-module NW7 gap takes twice the module width plus space stroke.
                width = (ac + af) * 2;
            }
            else if (subject)
            {
                width = ac * (Width > 1 ? getWide : 1) + stroke;
            }
            else
            {
                // Other kinds scale module width plus stroke by the element's module count.
                width = (ac + stroke) * Width;
            }

            if (IsBar)
            {
                bars.Add((ab + cursor, ab + (cursor + width), Long));
            }

            cursor += width;
        }

        return (bars, ab + cursor);
    }
}
