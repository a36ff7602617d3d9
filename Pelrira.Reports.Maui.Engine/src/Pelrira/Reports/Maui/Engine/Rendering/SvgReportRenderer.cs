/*
 * Turns a single report page into standalone SVG markup by painting it on SkiaSharp's SVG canvas
 * and then rewriting the resulting XML. Render holds a lock because painting switches static flags
 * on SkiaPagePainter and SkiaFieldRenderer. RenderInternal paints the page and passes the markup
 * through the text-run scope, the id prefixing and the 5pt image step. It then adds a viewBox in
 * points and replaces width and height with millimetres. Save, RenderHtml, SaveHtml and SaveSvgz
 * all build on Render, and the HTML form stacks one inline SVG per page with print page breaks.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Licensing;
using ReportImages;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Rendering
{
    /// <summary>
    /// Rapor sayfasını SVG çıktısına dönüştürür.
    /// </summary>
    public sealed class SvgReportRenderer
    {
        /// <summary>
        /// Shared by all instances, so two SVG renders never run at once and never reset each
        /// other's static drawing flags.
        /// </summary>
        private static readonly object SvgCanvasGate = new();

        /// <summary>Tek rapor sayfasını SVG dizgesine çevirir.</summary>
        public string Render(ReportDocument page)
        {
            Helpers.ThrowIfNull(page, null);
            lock (SvgCanvasGate)
            {
                return RenderInternal(page);
            }
        }

        private static string RenderInternal(ReportDocument page)
        {
            Helpers.ThrowIfNull(page, null);
            var widthPoint = (float)UnitConverter.MmToPoint(page.WidthMm);
            var heightPoint = (float)UnitConverter.MmToPoint(page.HeightMm);
            using var stream = new MemoryStream();
            // Created before painting and disposed after the markup is rewritten, so it spans the
            // whole draw and the ApplyRunsToMarkup call.
            using var runs = new TextRunScope();
            using (var canvas = SKSvgCanvas.Create(SKRect.Create(widthPoint, heightPoint), stream))
            {
                canvas.Clear(SKColors.White);
                SkiaPagePainter.HatchAsColorImage = true;
                SkiaPagePainter.DashedShapesAsPaths = true;
                // SvgOutput is restored to its earlier value, while the two painter flags are
                // simply set back to false.
                var prev = SkiaFieldRenderer.SvgOutput;
                SkiaFieldRenderer.SvgOutput = true;
                // Default options, no cancellation token and no font scope are used, so SVG output
                // cannot be customised the way PDF output can.
                try { SkiaPagePainter.DrawPageLicensed(canvas, page, new PdfRenderOptions(), default, null); }
                finally
                {
                    SkiaPagePainter.HatchAsColorImage = false;
                    SkiaPagePainter.DashedShapesAsPaths = false;
                    SkiaFieldRenderer.SvgOutput = prev;
                }
                // Flush runs inside the canvas block so the stream holds the SVG bytes before
                // ToArray reads them.
                canvas.Flush();
            }

            // Order matters: the runs are applied to the raw markup first, then ids are prefixed,
            // then the 5pt images are adjusted.
            var text = SanitizeId(Prefix(runs.ApplyRunsToMarkup(Encoding.UTF8.GetString(stream.ToArray()))));
            // Sizes use at most two decimals with invariant culture, so 595.2756 becomes "595.28"
            // with a dot in any locale.
            var viewBox = $"viewBox=\"0 0 {widthPoint.ToString("0.##", CultureInfo.InvariantCulture)} {heightPoint.ToString("0.##", CultureInfo.InvariantCulture)}\"";
            text = text.Replace("<svg ", $"<svg {viewBox} ");
            // The trial mark is drawn on the canvas with the page, as on PDF pages.
            return AddMmSize(text, page);
        }

        private static string AddMmSize(string text, ReportDocument page)
        {
            var tag = System.Text.RegularExpressions.Regex.Match(text, "<svg\\b[^>]*>");
            if (!tag.Success) throw new InvalidDataException("SVG kökü bulunamadı.");
            var start = tag.Index;
            // Only the first svg open tag is edited. Its existing width and height attributes are
            // removed before the mm values are added.
            var openTag = System.Text.RegularExpressions.Regex.Replace(tag.Value, "(width|height)=\"[^\"]*\" ?", "");
            var mm = $" width=\"{page.WidthMm.ToString("0.##", CultureInfo.InvariantCulture)}mm\" height=\"{page.HeightMm.ToString("0.##", CultureInfo.InvariantCulture)}mm\"";
            // Index 4 is just after "<svg", so the result starts like <svg width="210mm"
            // height="297mm" ... for a 210 by 297 mm page.
            openTag = openTag.Insert(4, mm);
            return text[..start] + openTag + text[(start + tag.Length)..];
        }

        private static string SanitizeId(string text)
        {
            // The text is parsed as XML only when "5pt" occurs somewhere in it.
            if (text.IndexOf("5pt", StringComparison.Ordinal) < 0) return text;
            var doc = XDocument.Parse(text, LoadOptions.PreserveWhitespace);
            var mediaBox = false;
            foreach (var image in doc.Descendants().Where(x => x.Name.LocalName == "image" && x.Parent?.Name.LocalName == "a").ToList())
            {
                // Only image elements whose direct parent is an "a" element and that are exactly
                // 5pt by 5pt are moved to 0,0. Their parent gets a style only if it has none.
                if ((string?)image.Attribute("width") != "5pt" || (string?)image.Attribute("height") != "5pt") continue;
                image.SetAttributeValue("x", "0pt");
                image.SetAttributeValue("y", "0pt");
                if (image.Parent!.Attribute("style") is null)
                    image.Parent!.SetAttributeValue("style", "stroke:none;stroke-width:" + 0.12f.ToString("0.####", CultureInfo.InvariantCulture) + ")");
                mediaBox = true;
            }
            // When nothing matched, the original string is returned unchanged rather than being
            // reserialized.
            return mediaBox ? doc.ToString(SaveOptions.DisableFormatting) : text;
        }

        private static string Prefix(string text)
        {
            // A fresh GUID per call makes ids unique across pages, so several SVGs inlined into
            // one HTML page cannot clash.
            var prefix = "r" + Guid.NewGuid().ToString("N") + "-";
            var doc = XDocument.Parse(text, LoadOptions.PreserveWhitespace);
            // ToDictionary throws if two elements share the same id value.
            var ids = doc.Descendants().Attributes("id").ToDictionary(x => x.Value, x => prefix + x.Value);
            foreach (var attribute in doc.Descendants().Attributes())
            {
                // Only href values starting with "#" and url(#...) references to known ids are
                // rewritten. Unknown targets keep their original text.
                if (attribute.Name.LocalName == "id") attribute.Value = ids[attribute.Value];
                else if (attribute.Name.LocalName == "href" && attribute.Value.StartsWith("#", StringComparison.Ordinal) && ids.TryGetValue(attribute.Value[1..], out var next)) attribute.Value = "#" + next;
                else if (attribute.Value.IndexOf("url(#", StringComparison.Ordinal) >= 0)
                    attribute.Value = System.Text.RegularExpressions.Regex.Replace(attribute.Value, "url\\(#([^)]+)\\)",
                        match => ids.TryGetValue(match.Groups[1].Value, out var next) ? "url(#" + next + ")" : match.Value);
            }

            return doc.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Rapor sayfasını UTF-8 kodlu .svg dosyası olarak kaydeder.</summary>
        public void Save(ReportDocument page, string path)
        {
            var full = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            // UTF8Encoding(false) writes the file without a byte-order mark.
            File.WriteAllText(full, Render(page), new UTF8Encoding(false));
        }

        /// <summary>Tam rapor sayfalarını tarayıcıda açılabilir HTML belgesi oluşturur.</summary>
        public string RenderHtml(IReadOnlyList<ReportDocument> pages)
        {
            // The print rule starts a new printed page before every rp-page that follows another
            // one.
            var sb = new System.Text.StringBuilder("<!doctype html><html><head><meta charset=\"utf-8\"><style>@media print {.rp-page+.rp-page{break-before:page}}</style></head><body style=\"margin:0;background:#d9dde3\">");
            // Replace affects every "<svg " in the page markup, not only the root tag.
            foreach (var page in pages) sb.Append(Render(page).Replace("<svg ", "<svg class=\"rp-page\" style=\"display:block;margin:8mm auto;box-shadow:0 0 8px #00000033;background:#fff\" "));
            return sb.Append("</body></html>").ToString();
        }

        /// <summary>Tam rapor sayfalarını HTML olarak kaydeder.</summary>
        public void SaveHtml(IReadOnlyList<ReportDocument> pages, string path) => File.WriteAllText(Path.GetFullPath(path), RenderHtml(pages), new UTF8Encoding(false));

        /// <summary>Tam rapor sayfalarını sıkıştırılmış SVGZ olarak kaydeder.</summary>
        public void SaveSvgz(IReadOnlyList<ReportDocument> pages, string path)
        {
            using var fs = File.Create(Path.GetFullPath(path));
            using var gz = new System.IO.Compression.GZipStream(fs, System.IO.Compression.CompressionLevel.Optimal);
            // One page is stored as plain SVG, and any other count, zero included, as the HTML
            // document, then gzip-compressed.
            var bytes = Encoding.UTF8.GetBytes(pages.Count == 1 ? Render(pages[0]) : RenderHtml(pages));
            gz.Write(bytes, 0, bytes.Length);
        }
    }
}
