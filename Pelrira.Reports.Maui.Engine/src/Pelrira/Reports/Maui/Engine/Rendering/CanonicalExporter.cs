using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Pelrira.Reports.Maui.Engine.Rendering;

/// <summary>
/// One recorded report call (load a definition, start or end a page, write a value), kept so an
/// export can replay the report's calls.
/// </summary>
public sealed record CanonicalOperation(string Kind, string? Path = null, string? Name = null, string? Value = null, int? Index = null, int? IndexX = null, int? IndexY = null)
{
    public const string LoadDefinition = "LoadDefinition";
    public const string PageStart = "PageStart";
    public const string Write = "Write";
    public const string PageEnd = "PageEnd";
}

/// <summary>
/// Writes a report's canonical export: the recorded operations, the PDF, the HTML with one SVG a
/// page and each page's SVG, with SHA-256 hashes of the PDF and the HTML.
/// </summary>
public static class CanonicalExporter
{
    public const string OperationsFileName = "operations.json";
    public const string PdfFileName = "report.pdf";
    public const string HtmlFileName = "report.html";

    /// <summary>
    /// The framework-exact exporter is a separate Windows host program that this engine does not
    /// carry, so the export is written by the engine's own vector renderers, which the options
    /// must allow.
    /// </summary>
    public static CanonicalExportResult Export(
        string outputDirectory,
        double widthMm,
        double heightMm,
        IReadOnlyList<CanonicalOperation> operations,
        CanonicalExportOptions options,
        Action<string, string> writePdfAndHtml)
    {
        ArgumentNullException.ThrowIfNull(outputDirectory);
        ArgumentNullException.ThrowIfNull(operations);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(writePdfAndHtml);
        if (!options.AllowNativeVectorFallback)
        {
            throw new InvalidOperationException("The framework exporter is not available; set AllowNativeVectorFallback to export with the engine's own renderers.");
        }

        var directory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);
        var document = new
        {
            WidthMm = widthMm.ToString("0.###", CultureInfo.InvariantCulture),
            HeightMm = heightMm.ToString("0.###", CultureInfo.InvariantCulture),
            options.Dpi,
            Operations = operations,
        };
        File.WriteAllText(System.IO.Path.Combine(directory, OperationsFileName),
            JsonSerializer.Serialize(document, new JsonSerializerOptions { WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull }),
            new UTF8Encoding(false));

        var pdfPath = System.IO.Path.Combine(directory, PdfFileName);
        var htmlPath = System.IO.Path.Combine(directory, HtmlFileName);
        writePdfAndHtml(pdfPath, htmlPath);

        // Each page's svg element of the HTML is also written as its own file.
        var html = File.ReadAllText(htmlPath);
        var pagePaths = new List<string>();
        for (var start = html.IndexOf("<svg", StringComparison.Ordinal); start >= 0; start = html.IndexOf("<svg", start + 1, StringComparison.Ordinal))
        {
            var end = html.IndexOf("</svg>", start, StringComparison.Ordinal);
            if (end < 0) break;
            var pagePath = System.IO.Path.Combine(directory, $"page-{pagePaths.Count + 1}.svg");
            File.WriteAllText(pagePath, html[start..(end + 6)], new UTF8Encoding(false));
            pagePaths.Add(pagePath);
            start = end;
        }

        return new CanonicalExportResult(pdfPath, htmlPath, pagePaths, Sha256(pdfPath), Sha256(htmlPath), false, "SkiaSharp");
    }

    private static string Sha256(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexStringLower(SHA256.HashData(stream));
    }
}
