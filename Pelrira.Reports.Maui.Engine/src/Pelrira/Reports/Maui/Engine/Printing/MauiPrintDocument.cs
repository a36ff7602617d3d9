/*
 * Holds an ordered list of report pages numbered from 1 and turns them into page information, page
 * selections and PDF files. Pages enter through the constructors or AddPage, and each is stored as
 * the Clone of the given ReportDocument inside a ResolvedReportPage. Print options pick page
 * numbers, and those are mapped back to stored pages and cloned again before they are returned or
 * rendered. Pages and GetPage hand out the stored documents themselves. Both SavePdf overloads
 * refuse an empty document, then create the directory and the file, and stream the pages through
 * SkiaPdfRenderer.
 */
using App.Text;
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Rendering;

namespace Pelrira.Reports.Maui.Engine.Printing;
public sealed class MauiPrintDocument
{
    private readonly List<ResolvedReportPage> resolvedPages = [];

    public MauiPrintDocument()
    {
    }

    public MauiPrintDocument(IEnumerable<ReportDocument> sourcePages)
    {
        Helpers.ThrowIfNull(sourcePages, null);

        // Numbers follow the source order starting at 1, so the third page enumerated gets Index
        // 3.
        resolvedPages.AddRange(
            sourcePages.Select(
                static (page, index) => new ResolvedReportPage
                {
                    Index = index + 1,
                    Document = page.Clone()
                }));
    }

    internal MauiPrintDocument(
        IEnumerable<ResolvedReportPage> pages,
        bool resolved)
    {
        Helpers.ThrowIfNull(pages, null);

        // Each incoming Index is kept as given, and the Diagnostics are copied into a new list, so
        // this document does not share that list with the source page.
        resolvedPages.AddRange(
            pages.Select(
                static page => new ResolvedReportPage
                {
                    Index = page.Index,
                    Document = page.Document.Clone(),
                    Diagnostics = page.Diagnostics.ToList()
                }));
    }

    /// <summary>
    /// Builds a new array on each read, holding the stored Document of each page in list order.
    /// </summary>
    public IReadOnlyList<ReportDocument> Pages
        => resolvedPages.Select(static page => page.Document).ToArray();

    public int PageCount => resolvedPages.Count;

    public void AddPage(ReportDocument page)
    {
        Helpers.ThrowIfNull(page, null);

        // The new page's number is the count before adding, plus one: with two pages stored, it
        // gets Index 3.
        resolvedPages.Add(new ResolvedReportPage
        {
            Index = resolvedPages.Count + 1,
            Document = page.Clone()
        });
    }

    public PrintPageInfo GetPageInfo(int pageNumber)
    {
        var page = GetPage(pageNumber);

        return new PrintPageInfo(
            pageNumber,
            page.WidthMm,
            page.HeightMm);
    }

    public PrintPageInfo GetPageInfo(
        int pageNumber,
        PrintMargins margins)
    {
        var page = GetPage(pageNumber);

        return new PrintPageInfo(
            pageNumber,
            page.WidthMm,
            page.HeightMm,
            PrintableArea.FromMargins(
                page.WidthMm,
                page.HeightMm,
                margins));
    }

    public IReadOnlyList<ReportDocument> SelectPages(
        PrintJobOptions options,
        bool expandCopies = false)
    {
        return SelectResolvedPages(options, expandCopies)
            .Select(static page => page.Document)
            .ToArray();
    }

    private IReadOnlyList<ResolvedReportPage> SelectResolvedPages(
        PrintJobOptions options,
        bool expandCopies = false)
    {
        Helpers.ThrowIfNull(options, null);

        // The numbers from GetPageNumbers are looked up in order through GetResolvedPage, which
        // does no range check of its own.
        IReadOnlyList<ResolvedReportPage> selected =
            options.GetPageNumbers(PageCount, expandCopies)
                .Select(GetResolvedPage)
                .ToArray();

        // The area value is discarded; the call runs only for the checks FromMargins applies to
        // each selected page size with options.Margins, before any clone is made.
        foreach (var page in selected)
            _ = PrintableArea.FromMargins(
                page.Document.WidthMm,
                page.Document.HeightMm,
                options.Margins);

        // Each selected entry is cloned separately, so a page number chosen twice yields two
        // distinct ResolvedReportPage objects.
        return
            selected.Select(
                    static page => new ResolvedReportPage
                    {
                        Index = page.Index,
                        Document = page.Document.Clone(),
                        Diagnostics = page.Diagnostics.ToList()
                    })
                .ToArray();
    }

    public ReportDocument GetPage(int pageNumber)
    {
        // Valid numbers run from 1 to PageCount and map to list slot pageNumber - 1; on an empty
        // document every number is refused.
        if (pageNumber < 1 || pageNumber > resolvedPages.Count)
        {
            throw new ArgumentOutOfRangeException(
                StringTable.gh(),
                pageNumber,
                StringTable.gI());
        }

        return resolvedPages[pageNumber - 1].Document;
    }

    public void SavePdf(
        string path,
        PdfRenderOptions? options = null)
    {
        if (resolvedPages.Count == 0)
        {
            throw new InvalidOperationException(StringTable.gi());
        }

        // The full path gives a bare file name the current folder; only a root path has no
        // directory part and gets the fallback value.
        Directory.CreateDirectory(
            Path.GetDirectoryName(Path.GetFullPath(path)) ?? StringTable.Text2());

        using FileStream stream = File.Create(path);

        // This overload renders the stored pages rather than clones, and the using declaration
        // closes the stream even if Render throws.
        new SkiaPdfRenderer().Render(
            resolvedPages,
            stream,
            options ?? new PdfRenderOptions());
    }

    public void SavePdf(
        string path,
        PrintJobOptions printOptions,
        PdfRenderOptions? options = null)
    {
        if (resolvedPages.Count == 0)
        {
            throw new InvalidOperationException(StringTable.gi());
        }

        Helpers.ThrowIfNull(printOptions, null);

        // The pages and margins are checked before the file is created, so a refused selection
        // leaves an existing file as it was.
        IReadOnlyList<ResolvedReportPage> pages = SelectResolvedPages(printOptions);

        Directory.CreateDirectory(
            Path.GetDirectoryName(Path.GetFullPath(path)) ?? StringTable.Text2());

        using FileStream stream = File.Create(path);

        new SkiaPdfRenderer().Render(
            pages,
            stream,
            options ?? new PdfRenderOptions());
    }

    /// <summary>
    /// Expects pageNumber in 1..PageCount; in this class its only caller feeds it numbers from
    /// GetPageNumbers.
    /// </summary>
    private ResolvedReportPage GetResolvedPage(
        int pageNumber)
        => resolvedPages[pageNumber - 1];
}
