/*
 * Models a print request in millimetres and page numbers. Margins and a page size become a
 * printable rectangle, and job options are checked and turned into a new normalized instance with
 * a fixed page range, trimmed names and cloned margins. The planner normalizes once and then
 * either returns a single job or splits the range into one single-page job per page. Each of those
 * jobs gets its own normalized copy, so no two jobs share a mutable options or margins instance.
 * The other types only carry data: page sizes, capability flags, cache counters and PNG preview
 * pages.
 */
using SkiaSharp;
using System.Collections.Concurrent;
namespace Pelrira.Reports.Maui.Engine.Printing;

public readonly record struct PrintableArea(
    double PageWidthMm,
    double PageHeightMm,
    double LeftMm,
    double TopMm,
    double WidthMm,
    double HeightMm)
{
    /// <summary>
    /// Derived from what is left of the page. For example, a page 210 wide with left 20 and width
    /// 170 gives a right margin of 20.
    /// </summary>
    public double RightMarginMm => PageWidthMm - LeftMm - WidthMm;
    public double BottomMarginMm => PageHeightMm - TopMm - HeightMm;

    /// <summary>
    /// Margins may each be up to 1000 mm, so they can exceed the page. The width and height check
    /// catches that. For example, 210 x 297 with 10 mm on every side gives a 190 x 277 area at (10,
    /// 10).
    /// </summary>
    public static PrintableArea FromMargins(
        double pageWidthMm,
        double pageHeightMm,
        PrintMargins margins)
    {
        ArgumentNullException.ThrowIfNull(margins);
        margins.Validate();

        if (!double.IsFinite(pageWidthMm) || pageWidthMm <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pageWidthMm));
        }

        if (!double.IsFinite(pageHeightMm) || pageHeightMm <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pageHeightMm));
        }

        var width = pageWidthMm - margins.LeftMm - margins.RightMm;
        var height = pageHeightMm - margins.TopMm - margins.BottomMm;
        if (width <= 0 || height <= 0)
        {
            throw new ArgumentException("Die Margins lassen keinen druckbaren Bereich.", nameof(margins));
        }

        return new PrintableArea(
            pageWidthMm,
            pageHeightMm,
            margins.LeftMm,
            margins.TopMm,
            width,
            height);
    }

    /// <summary>
    /// A tolerance of 0.01 mm lets page sizes that differ only by rounding count as the same page.
    /// The overlap uses the larger left/top and the smaller right/bottom. For example, (10, 10,
    /// 190, 277) and (15, 5, 180, 280) give left 15, top 10, right 195 and bottom 285, so the
    /// result is 180 x 275.
    /// </summary>
    public PrintableArea Intersect(PrintableArea other)
    {
        if (Math.Abs(PageWidthMm - other.PageWidthMm) > 0.01d ||
            Math.Abs(PageHeightMm - other.PageHeightMm) > 0.01d)
        {
            throw new ArgumentException("Nur Bereiche derselben Seite können geschnitten werden.", nameof(other));
        }

        var left = Math.Max(LeftMm, other.LeftMm);
        var top = Math.Max(TopMm, other.TopMm);
        var right = Math.Min(LeftMm + WidthMm, other.LeftMm + other.WidthMm);
        var bottom = Math.Min(TopMm + HeightMm, other.TopMm + other.HeightMm);

        // Rectangles that only touch at an edge have zero width or height, so they count as not
        // overlapping and throw.
        if (right <= left || bottom <= top)
        {
            throw new InvalidOperationException("Die Bereiche überschneiden sich nicht.");
        }

        return new PrintableArea(
            PageWidthMm,
            PageHeightMm,
            left,
            top,
            right - left,
            bottom - top);
    }
}

public sealed record PreviewCacheStatistics(
    int CachedEntryCount,
    long CachedBytes,
    long ByteLimit,
    int InflightRenderCount,
    long CacheHits,
    long CacheMisses,
    long CoalescedRequests,
    long CompletedRenders,
    long Evictions);

public sealed class PrintMargins
{
    public double LeftMm { get; set; }
    public double TopMm { get; set; }
    public double RightMm { get; set; }
    public double BottomMm { get; set; }

    /// <summary>
    /// Each of the four margins must be finite and within 0 to 1000 mm inclusive. NaN and
    /// infinities fail the IsFinite test.
    /// </summary>
    public void Validate()
    {
        foreach (var value in new[]
        {
            LeftMm,
            TopMm,
            RightMm,
            BottomMm
        })
        {
            if (!double.IsFinite(value) || value < 0 || value > 1000)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(PrintMargins),
                    "Alle Print-Margins müssen finit und im Bereich 0..1000 mm liegen.");
            }
        }
    }

    /// <summary>
    /// Gives Normalize a margins object that is independent of the caller's mutable instance.
    /// </summary>
    public PrintMargins Clone() => new()
    {
        LeftMm = LeftMm,
        TopMm = TopMm,
        RightMm = RightMm,
        BottomMm = BottomMm
    };
}

public sealed class PrintJobOptions
{
    public string DocumentName { get; set; } = "Report";
    public string? PrinterName { get; set; }
    public string? PaperName { get; set; }
    public int Copies { get; set; } = 1;
    public bool Collate { get; set; } = true;
    public int FromPage { get; set; } = 1;
    public int? ToPage { get; set; }
    public bool FitToPrintableArea { get; set; } = true;
    public PrintMargins Margins { get; set; } = new();
    public PrintColorMode ColorMode { get; set; } = PrintColorMode.Color;
    public PrintDuplexMode Duplex { get; set; } = PrintDuplexMode.Default;
    public PrintOrientation Orientation { get; set; } = PrintOrientation.Automatic;

    /// <summary>
    /// Leaves this instance unchanged and returns a new one. The page count is checked first, so
    /// ComputePageRange cannot throw here. The returned ToPage is never null, and both
    /// GetPageNumbers and the planner rely on that when they use the null-forgiving operator.
    /// </summary>
    public PrintJobOptions Normalize(int pageCount)
    {
        if (pageCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pageCount), "Die Seitenanzahl muss größer als 0 sein.");
        }

        if (string.IsNullOrWhiteSpace(DocumentName))
        {
            throw new ArgumentException("Der Dokumentname darf nicht leer sein.", nameof(DocumentName));
        }

        // The 256-character limit is measured after trimming, so surrounding whitespace does not
        // count.
        if (DocumentName.Trim().Length > 256)
        {
            throw new ArgumentException(
                "Der Dokumentname darf höchstens 256 Zeichen haben.",
                nameof(DocumentName));
        }

        if (Copies is < 1 or > 999)
        {
            throw new ArgumentOutOfRangeException(nameof(Copies), "Die Anzahl der Kopien muss im Bereich 1..999 liegen.");
        }

        var range = ComputePageRange(FromPage, ToPage, pageCount);

        if (Margins is null)
        {
            throw new ArgumentNullException(nameof(Margins), "Die Margins dürfen nicht null sein.");
        }

        // Rejects integers cast to the enum that match no declared member.
        if (!Enum.IsDefined(typeof(PrintColorMode), ColorMode))
        {
            throw new ArgumentOutOfRangeException(nameof(ColorMode), "Unbekannter Farbmodus.");
        }

        if (!Enum.IsDefined(typeof(PrintDuplexMode), Duplex))
        {
            throw new ArgumentOutOfRangeException(nameof(Duplex), "Unbekannter Duplex-Modus.");
        }

        if (!Enum.IsDefined(typeof(PrintOrientation), Orientation))
        {
            throw new ArgumentOutOfRangeException(nameof(Orientation), "Unbekannte Ausrichtung.");
        }

        Margins.Validate();

        return new PrintJobOptions
        {
            DocumentName = DocumentName.Trim(),
            PrinterName = NormalizeOptionalName(PrinterName),
            PaperName = NormalizeOptionalName(PaperName),
            Copies = Copies,
            Collate = Collate,
            FromPage = range.FromPage,
            ToPage = range.ToPage,
            FitToPrintableArea = FitToPrintableArea,
            Margins = Margins.Clone(),
            ColorMode = ColorMode,
            Duplex = Duplex,
            Orientation = Orientation
        };
    }

    /// <summary>
    /// Copies change the output only when expandCopies is true. For example, pages 2 to 3 with 2
    /// copies give 2, 3, 2, 3 when collated and 2, 2, 3, 3 when not.
    /// </summary>
    public IReadOnlyList<int> GetPageNumbers(int pageCount, bool expandCopies = false)
    {
        var normalized = Normalize(pageCount);
        var range = Enumerable.Range(
            normalized.FromPage,
            normalized.ToPage!.Value - normalized.FromPage + 1).ToArray();

        if (!expandCopies || normalized.Copies == 1)
        {
            return range;
        }

        return normalized.Collate
            ? Enumerable.Range(0, normalized.Copies).SelectMany(_ => range).ToArray()
            : range.SelectMany(page => Enumerable.Repeat(page, normalized.Copies)).ToArray();
    }

    internal static (int FromPage, int ToPage) ComputePageRange(
        int fromPage,
        int? toPage,
        int pageCount)
    {
        if (pageCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pageCount), "Die Seitenanzahl muss größer als 0 sein.");
        }

        // A FromPage of 0 combined with a missing or zero ToPage selects every page. A missing
        // ToPage with any other start runs to the last page.
        var requestedTo = toPage ?? (fromPage == 0 ? 0 : pageCount);
        if (fromPage == 0 && requestedTo == 0)
        {
            return (1, pageCount);
        }

        // Both ends are clamped to 1..pageCount and swapped if reversed. With 5 pages, from 8 to 3
        // becomes (3, 5), from 0 to 4 becomes (1, 4), and from -2 to 0 becomes (1, 1).
        var from = Math.Min(Math.Max(fromPage, 1), pageCount);
        var to = Math.Min(Math.Max(requestedTo, 1), pageCount);
        return to >= from ? (from, to) : (to, from);
    }

    /// <summary>
    /// Whitespace-only names become null, so they are treated the same as names that were never
    /// set.
    /// </summary>
    private static string? NormalizeOptionalName(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

public sealed class PrintPageInfo(
    int pageNumber,
    double widthMm,
    double heightMm,
    PrintableArea? printableArea = null)
{
    public int PageNumber { get; } = pageNumber;
    public double WidthMm { get; } = widthMm;
    public double HeightMm { get; } = heightMm;
    public PrintableArea? PrintableArea { get; } = printableArea;
}

public sealed class PlannedPrintJob
{
    /// <summary>
    /// Only code in this assembly can construct a planned job, which in the code shown here is the
    /// planner.
    /// </summary>
    internal PlannedPrintJob(PrintJobOptions options)
    {
        Options = options;
    }

    public PrintJobOptions Options { get; }
}

public static class PrintJobPlanner
{
    /// <summary>
    /// When cutByPage is false, a single job covers the whole normalized range. When it is true,
    /// there is one job per page in that range, in ascending order.
    /// </summary>
    public static IReadOnlyList<PlannedPrintJob> Plan(
        PrintJobOptions options,
        int pageCount,
        bool cutByPage)
    {
        ArgumentNullException.ThrowIfNull(options);

        var normalized = options.Normalize(pageCount);
        if (!cutByPage)
        {
            return [new PlannedPrintJob(normalized)];
        }

        var jobs = new List<PlannedPrintJob>();
        for (var page = normalized.FromPage; page <= normalized.ToPage!.Value; page++)
        {
            // Normalizing again yields a separate options and margins instance for each job.
            // Setting the page fields on the shared normalized object would leave every job
            // pointing at the last page.
            var job = normalized.Normalize(pageCount);
            job.FromPage = page;
            job.ToPage = page;
            jobs.Add(new PlannedPrintJob(job));
        }

        return jobs;
    }
}

public sealed record PrintPlatformCapabilities(
    PrintPlatform Platform,
    string NativeFramework,
    bool DirectPrintingAvailable,
    bool PrinterSelectionAvailable,
    bool HardwareMarginsAvailable,
    bool PdfFallbackAvailable,
    string Status);

public sealed class PreviewPageImage
{
    public PreviewPageImage(
        int pageNumber,
        byte[] pngBytes,
        int widthPixels,
        int heightPixels,
        IReadOnlyList<string>? diagnostics = null)
    {
        PageNumber = pageNumber;
        PngBytes = pngBytes;
        WidthPixels = widthPixels;
        HeightPixels = heightPixels;
        // A null diagnostics list becomes an empty one, so readers of Diagnostics do not need a
        // null check.
        Diagnostics = diagnostics ?? [];
    }

    public int PageNumber { get; }
    public byte[] PngBytes { get; }
    public int WidthPixels { get; }
    public int HeightPixels { get; }
    public IReadOnlyList<string> Diagnostics { get; }
}
