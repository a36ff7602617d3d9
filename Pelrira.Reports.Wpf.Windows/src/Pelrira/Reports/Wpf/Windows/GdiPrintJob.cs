using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.WindowsServer;

namespace Pelrira.Reports.Wpf.Windows
{
    public static class GdiPrintJobs
    {
        /// <summary>
        /// One job for the page range, or with CutByPage one single-page job for each page of the
        /// range; each job prints its pages Copies times, collated or not as the options say.
        /// </summary>
        public static IReadOnlyList<GdiPrintJob> CreatePrintJobs(this GdiPageRenderer renderer, IReadOnlyList<ReportDocument> pages, string title, WindowsPrintOptions options)
        {
            if (pages == null) throw new ArgumentNullException(nameof(pages));
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (!options.CutByPage)
                return new[] { new GdiPrintJob(pages, title, options) };
            // With CutByPage each number of the range, 1-based into pages, becomes its own job
            // over a one-page list, so pages 2 to 4 of 5 give three jobs over pages[1], pages[2]
            // and pages[3].
            return options.GetPageNumbers(pages.Count)
                .Select(number => new GdiPrintJob(new[] { pages[number - 1] }, title, options.CloneSinglePage(number)))
                .ToArray();
        }
    }

    /// <summary>
    /// A PrintDocument that draws report pages with GdiPageRenderer.DrawPage, in the printer's
    /// hundredths of an inch.
    /// </summary>
    public sealed class GdiPrintJob : IDisposable
    {
        private readonly IReadOnlyList<ReportDocument> pages;
        private readonly WindowsPrintOptions options;
        private readonly int[] sequence;
        private int next;

        /// <summary>
        /// Pages is expected to be non-empty and the range inside it, since sequence[0] is read
        /// below.
        /// </summary>
        internal GdiPrintJob(IReadOnlyList<ReportDocument> pages, string title, WindowsPrintOptions options)
        {
            this.pages = pages;
            this.options = options;
            // Sequence holds 1-based page numbers, one entry per printed sheet, so copies come
            // from repeating entries rather than from the printer's copy count.
            var range = options.GetPageNumbers(pages.Count);
            var copies = Math.Max(options.Copies, 1);
            // Collated copies repeat the range (1,2,1,2); uncollated ones repeat each page (1,1,2,2).
            sequence = options.Collate
                ? Enumerable.Range(0, copies).SelectMany(_ => range).ToArray()
                : range.SelectMany(number => Enumerable.Repeat(number, copies)).ToArray();
            Document = new PrintDocument();
            if (!string.IsNullOrWhiteSpace(title)) Document.DocumentName = title;
            if (!string.IsNullOrWhiteSpace(options.PrinterName)) Document.PrinterSettings.PrinterName = options.PrinterName;
            if (options.Controller != null) Document.PrintController = options.Controller;
            // The paper size is taken from the first page printed and kept for the whole job;
            // PrintPage never changes it for later pages.
            var first = pages[sequence[0] - 1];
            Document.DefaultPageSettings.PaperSize = new PaperSize("Custom", ToHundredthsInch(first.WidthMm), ToHundredthsInch(first.HeightMm));
            Document.DefaultPageSettings.Margins = new Margins(options.LeftHundredthsInch, options.RightHundredthsInch, options.TopHundredthsInch, options.BottomHundredthsInch);
            // Drawing starts at the top-left margin, so DrawPage's origin lies inside the margins.
            Document.OriginAtMargins = true;
            Document.BeginPrint += OnBeginPrint;
            Document.PrintPage += OnPrintPage;
        }

        public PrintDocument Document { get; }

        public void Print() => Document.Print();

        public void Dispose() => Document.Dispose();

        /// <summary>
        /// Rewinding here lets the same document print again from the start of the sequence.
        /// </summary>
        internal void OnBeginPrint(object sender, PrintEventArgs e) => next = 0;

        internal void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            var page = pages[sequence[next] - 1];
            var graphics = e.Graphics;
            var state = graphics.Save();
            try
            {
                if (options.ScaleToFitMargins)
                {
                    // The whole page is scaled into the margins, keeping its proportions.
                    var scale = Math.Min(e.MarginBounds.Width / (page.WidthMm / 25.4 * 100), e.MarginBounds.Height / (page.HeightMm / 25.4 * 100));
                    graphics.ScaleTransform((float)scale, (float)scale);
                }
                GdiPageRenderer.DrawPage(graphics, page);
            }
            finally { graphics.Restore(state); }
            next++;
            // The job ends after the last entry of sequence, so copies times the range length
            // pages are drawn in all.
            e.HasMorePages = next < sequence.Length;
        }

        /// <summary>
        /// 210 mm is 826.77 hundredths of an inch and rounds to 827.
        /// </summary>
        private static int ToHundredthsInch(double millimetres) => (int)Math.Round(millimetres / 25.4 * 100);
    }
}
