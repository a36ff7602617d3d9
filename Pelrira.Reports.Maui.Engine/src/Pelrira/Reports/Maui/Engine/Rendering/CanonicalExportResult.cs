/*
 * Immutable result of one export: PDF and SVG output paths, their SHA-256 hashes, an exactness
 * flag and the exporter's name.
 */
using System.Collections.Generic;

namespace Pelrira.Reports.Maui.Engine.Rendering;

public sealed record CanonicalExportResult(
    string PdfPath,
    string SvgHtmlPath,
    IReadOnlyList<string> SvgPagePaths,
    string PdfSha256,
    string SvgSha256,
    bool IsFrameworkExact,
    string Exporter);
