/*
 * Holds the settings for a print job and wraps a PrintController so a job can be cancelled while
 * it runs. CancellablePrintController forwards the start, page and end calls to an inner
 * controller, by default StandardPrintController, until Cancel is called. After that, pages
 * receive a throwaway 1x1 bitmap Graphics instead of the printer's, and the inner controller sees
 * only the calls that belong to what it started.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.Maui.Engine.Printing;

namespace Pelrira.Reports.Wpf.Windows
{
    public sealed class WindowsPrintOptions
    {
        public string PrinterName { get; set; } = string.Empty;
        public int Copies { get; set; } = 1;
        public bool Collate { get; set; } = true;
        public int FromPage { get; set; } = 1;
        public int? ToPage { get; set; }
        public int LeftHundredthsInch { get; set; }
        public int RightHundredthsInch { get; set; }
        public int TopHundredthsInch { get; set; }
        public int BottomHundredthsInch { get; set; }
        public Boolean ScaleToFitMargins { get; set; }
        public Boolean CutByPage { get; set; }
        public PrintController Controller { get; set; }

        /// <summary>
        /// Rejects a non-positive count, lets PrintJobOptions.Normalize settle the range, and lists
        /// every page from FromPage to ToPage inclusive; a normalized range of 2 to 4 gives [2, 3,
        /// 4].
        /// </summary>
        public IReadOnlyList<Int32> GetPageNumbers(Int32 pageCount)
        {
            if (pageCount <= 0) throw new ArgumentOutOfRangeException(nameof(pageCount));
            var normalized = new PrintJobOptions { FromPage = FromPage, ToPage = ToPage }.Normalize(pageCount);
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Range(normalized.FromPage, normalized.ToPage.Value - normalized.FromPage + 1));
        }

        /// <summary>
        /// The copy keeps every printer, copy and margin setting but prints only page 1 and always
        /// turns CutByPage off.
        /// </summary>
        internal WindowsPrintOptions CloneSinglePage(Int32 logicalPage) => new WindowsPrintOptions
        {
            PrinterName = PrinterName,
            Copies = Copies,
            Collate = Collate,
            FromPage = 1,
            ToPage = 1,
            LeftHundredthsInch = LeftHundredthsInch,
            RightHundredthsInch = RightHundredthsInch,
            TopHundredthsInch = TopHundredthsInch,
            BottomHundredthsInch = BottomHundredthsInch,
            ScaleToFitMargins = ScaleToFitMargins,
            CutByPage = false,
            Controller = Controller,
        };
    }
    public sealed class CancellablePrintController : PrintController
    {
        /// <summary>
        /// Volatile so that a Cancel call from another thread is seen by the printing callbacks.
        /// </summary>
        private volatile Boolean cancellationRequested;
        /// <summary>
        /// Records whether the inner controller received OnStartPrint, so OnEndPrint is forwarded
        /// only in that case.
        /// </summary>
        private Boolean innerStarted;
        private Bitmap cancelledPageBitmap;
        private Graphics cancelledPageGraphics;
        private readonly PrintController inner;
        public event EventHandler PageStarted;

        public CancellablePrintController() : this(new StandardPrintController()) { }

        internal CancellablePrintController(PrintController inner) => this.inner = inner;

        public void Cancel() => cancellationRequested = true;

        public override void OnStartPrint(PrintDocument document, PrintEventArgs e)
        {
            // The cancellation flag is ORed in, so a cancel already set by another handler is
            // kept.
            e.Cancel |= cancellationRequested;
            innerStarted = !e.Cancel;
            if (innerStarted) inner.OnStartPrint(document, e);
        }

        public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
        {
            // PageStarted fires for every page, including those cancelled here.
            if (cancellationRequested) e.Cancel = true;
            PageStarted?.Invoke(this, EventArgs.Empty);
            if (!e.Cancel) return inner.OnStartPage(document, e) ?? throw new InvalidOperationException("Printer did not provide a Graphics handle.");
            // A cancelled page still receives a Graphics, backed by a 1x1 bitmap, so page drawing
            // can run without reaching the printer; OnEndPage or OnEndPrint disposes it.
            cancelledPageBitmap = new Bitmap(1, 1);
            return cancelledPageGraphics = Graphics.FromImage(cancelledPageBitmap);
        }

        public override void OnEndPage(PrintDocument document, PrintPageEventArgs e)
        {
            // The inner controller ends only pages it was allowed to start.
            if (!e.Cancel) inner.OnEndPage(document, e);
            cancelledPageGraphics?.Dispose();
            cancelledPageBitmap?.Dispose();
            cancelledPageGraphics = null;
            cancelledPageBitmap = null;
        }

        public override void OnEndPrint(PrintDocument document, PrintEventArgs e)
        {
            cancelledPageGraphics?.Dispose();
            cancelledPageBitmap?.Dispose();
            cancelledPageGraphics = null;
            cancelledPageBitmap = null;
            if (innerStarted) inner.OnEndPrint(document, e);
            // The flag is cleared so a later job starts from a clean state.
            innerStarted = false;
        }
    }
}
