/*
 * Builds Report instances wired to a private PDF backend that hands each render to a new
 * WindowsServerPdfExporter.
 */
namespace Pelrira.Reports.Wpf.Windows;

using global::Pelrira.Reports.Maui.Engine.Core;
using global::Pelrira.Reports.Maui.Engine.Reports;
using global::Pelrira.Reports.Maui.Engine.Rendering;

using System.Collections.Generic;
using System.IO;
using System.Threading;

public static class WindowsReportFactory
{
    /// <summary>
    /// preserveArtText is passed straight to the Report constructor.
    /// </summary>
    public static global::Pelrira.Reports.Maui.Engine.Reports.Report Create(bool preserveArtText = true)
    {
        return new global::Pelrira.Reports.Maui.Engine.Reports.Report(preserveArtText, new PdfBackend());
    }

    private sealed class PdfBackend : IReportPdfBackend
    {
        public bool SupportsImageSpill => true;

        public void Render(IReadOnlyList<ReportDocument> pages, Stream destination, PdfRenderOptions options, bool swapPdfImage, CancellationToken cancellationToken)
        {
            // Each call builds its own exporter with SwapPdfImage set from the argument, and
            // forwards pages, stream, options and token unchanged.
            new global::Pelrira.Reports.WindowsServer.WindowsServerPdfExporter { SwapPdfImage = swapPdfImage }.Render(pages, destination, options, cancellationToken);
        }
    }
}
