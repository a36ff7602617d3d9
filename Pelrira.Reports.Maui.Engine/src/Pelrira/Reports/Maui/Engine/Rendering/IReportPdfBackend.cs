/*
 * Contract for rendering a list of report pages into a PDF stream, with options and cancellation.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Rendering;

public interface IReportPdfBackend
{
    bool SupportsImageSpill { get; }

    void Render(
        IReadOnlyList<ReportDocument> pages,
        Stream destination,
        PdfRenderOptions options,
        bool swapPdfImage,
        CancellationToken cancellationToken);
}
