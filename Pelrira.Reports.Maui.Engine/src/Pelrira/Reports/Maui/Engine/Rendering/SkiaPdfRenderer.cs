/*
 * Writes report pages to a PDF stream using SkiaSharp's PDF document API. Every overload ends in
 * the stream overload that takes a ReportDocument list: the path overload creates the folder and
 * file, the byte overloads buffer into a MemoryStream, and the internal overloads unwrap
 * ResolvedReportPage. That overload builds the metadata and opens one font scope and one
 * text-layer scope for the whole run. Then, page by page, it sizes a canvas from millimetres,
 * paints it white and draws through SkiaPagePainter with the static PdfOutput flag raised. It
 * reports progress after each page and closes the document at the end.
 */
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Fonts;
using Pelrira.Reports.Maui.Engine.Licensing;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Rendering
{
    /// <summary>SkiaSharp-PDF ile multipage PDF üretir.</summary>
    public sealed class SkiaPdfRenderer
    {
        internal void Render(IReadOnlyList<ResolvedReportPage> pages, Stream stream, PdfRenderOptions options, CancellationToken cancellationToken = default)
        {
            Helpers.ThrowIfNull(pages, null);
            // Only each resolved page's Document is used, so resolved and plain pages share one
            // rendering path.
            Render(pages.Select(p => p.Document).ToArray(), stream, options, cancellationToken);
        }

        internal byte[] Render(IReadOnlyList<ResolvedReportPage> pages, PdfRenderOptions options, CancellationToken cancellationToken = default)
        {
            // The PDF is built in memory and copied out with ToArray once the stream overload has
            // returned and the document is closed.
            using var ms = new MemoryStream();
            Render(pages, ms, options, cancellationToken);
            return ms.ToArray();
        }

        /// <summary>Tek page → PDF dosyası.</summary>
        public void Render(ReportDocument document, string path)
            => Render(document, path, new PdfRenderOptions());

        /// <summary>Tek page + özellikler → PDF.</summary>
        public void Render(ReportDocument document, string path, PdfRenderOptions options)
            => Render(new SingleItemList<ReportDocument>(document), path, options);

        /// <summary>Çoklu page → multipage PDF dosyası.</summary>
        public void Render(IReadOnlyList<ReportDocument> documents, string path, PdfRenderOptions options)
        {
            var directory = Path.GetDirectoryName(path);
            // A bare file name has no directory part, so "." is used and creating it changes
            // nothing.
            Directory.CreateDirectory(string.IsNullOrEmpty(directory) ? "." : directory);
            using var stream = File.Create(path);
            Render(documents, stream, options);
        }

        /// <summary>Çoklu page → akıştaki multipage PDF.</summary>
        public void Render(IReadOnlyList<ReportDocument> documents, Stream stream, PdfRenderOptions options, CancellationToken cancellationToken = default)
        {
            Helpers.ThrowIfNull(documents, null);
            Helpers.ThrowIfNull(stream, null);
            // An empty list is rejected before any PDF bytes are written, so the stream is left
            // untouched.
            if (documents.Count == 0) throw new InvalidOperationException("En az bir rapor sayfası gerekli.");

            // Quality is forced into 0..100; for example 150 becomes 100 and -5 becomes 0. An
            // empty or whitespace Title falls back to the first page's Title.
            var metadata = new SkiaSharp.SKDocumentPdfMetadata(options.RasterDpi, Helpers.Clamp(options.EncodingQuality, 0, 100))
            {
                Title = string.IsNullOrWhiteSpace(options.Title) ? documents[0].Title : options.Title,
                Author = options.Author,
                Subject = options.Subject,
                Keywords = options.Keywords,
                Creator = options.Creator,
                Producer = options.Producer,
                PdfA = options.PdfA
            };

            using var document = SkiaSharp.SKDocument.CreatePdf(stream, metadata);
            // Both scopes span all pages and are disposed only after the loop and Close.
            using var fonts = options.Fonts.CreateScope();
            using var textLayers = new TextLayerScope(documents);
            for (var p = 0; p < documents.Count; p++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var page = documents[p];
                var widthPoint = (float)UnitConverter.MmToPoint(page.WidthMm);
                var heightPoint = (float)UnitConverter.MmToPoint(page.HeightMm);
                using var canvas = document.BeginPage(widthPoint, heightPoint);
                canvas.Clear(SkiaSharp.SKColors.White);
                // PdfOutput is static and is reset in finally, so a painting exception does not
                // leave later renders in PDF mode.
                SkiaFieldRenderer.PdfOutput = true;
                try
                {
                    SkiaPagePainter.DrawPageLicensed(canvas, page, options, cancellationToken, fonts);
                }
                finally
                {
                    SkiaFieldRenderer.PdfOutput = false;
                }
                document.EndPage();
                // Progress is 1-based: three pages give (1,3), (2,3), (3,3).
                options.Progress?.Invoke(p + 1, documents.Count);
            }

            // Close finishes the PDF in the stream before the using declarations dispose the
            // scopes and the document.
            document.Close();
        }

        public byte[] Render(IReadOnlyList<ReportDocument> documents, PdfRenderOptions options, CancellationToken cancellationToken = default)
        {
            using var ms = new MemoryStream();
            Render(documents, ms, options, cancellationToken);
            return ms.ToArray();
        }
    }
}
