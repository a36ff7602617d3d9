/*
 * Declares the compatibility interfaces through which callers drive reports. IObjects selects an
 * object by name, or by name and index, and exposes one typed accessor per object kind. IReport
 * loads a definition and data from a path, stream or byte array and accepts values through the
 * Write overloads, which sit between PageStart and PageEnd. It produces output as XML, JSON, PDF,
 * SVG, canonical exports, resolved pages, a print document or planned print jobs. State and
 * IsPageOpen report where an instance stands.
 */
using System.Collections.Generic;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Fonts;
using Pelrira.Reports.Maui.Engine.Printing;
using Pelrira.Reports.Maui.Engine.Rendering;

namespace Pelrira.Reports.Maui.Engine.Reports;

public interface IObjects
{
    bool SetObject(string objName);

    bool SetObject(string objName, int index);

    ZText z_Text { get; }

    ZLine z_Line { get; }

    ZSquare z_Square { get; }

    ZCircle z_Circle { get; }

    ZImage z_Image { get; }

    ZBarcode z_Barcode { get; }

    ZArtText z_ArtText { get; }
}

public interface IReport
{
    IObjects z_Objects { get; }

    ReportDocument Definition { get; }

    PrintDataDocument Data { get; }

    int PageCount { get; }

    bool IsPageOpen { get; }

    ReportLifecycleState State { get; }

    void LoadDefFile(string path);

    void LoadDefFile(Stream stream);

    void LoadDefFile(Stream stream, string name);

    void LoadDefFile(byte[] data);

    void LoadData(string path);

    void LoadData(Stream stream);

    void LoadData(byte[] data);

    /// <summary>
    /// maxExpandedBytes is an int, so a limit passed to these overloads cannot exceed int.MaxValue,
    /// about 2 GB.
    /// </summary>
    void LoadData(string path, int maxExpandedBytes);

    void LoadData(Stream stream, int maxExpandedBytes);

    void LoadData(byte[] data, int maxExpandedBytes);

    string GetDefFileName(int page);

    byte[] SaveData();

    bool CutByPage { get; set; }

    bool SwapPdfImage { get; set; }

    void PageStart();

    /// <summary>
    /// Overload resolution prefers int over long: Write(name, value, 3) binds to the int form,
    /// while a long variable or a value above int.MaxValue selects the long form.
    /// </summary>
    void Write(string name, string value);

    void Write(string name, string value, int index);

    void Write(string name, int index);

    void Write(string name, string value, long index);

    void Write(string name, long index);

    void Write(string name, string value, long indexX, long indexY);

    void Write(string name, long indexX, long indexY);

    /// <summary>
    /// WriteAt has its own name, so Write(name, value, 1, 2) always reaches the long pair overload,
    /// the only four-argument Write.
    /// </summary>
    void WriteAt(string name, string value, int indexX, int indexY);

    void PageEnd();

    void ClearData();

    IReadOnlyList<ResolvedReportPage> ResolvePages();

    MauiPrintDocument CreatePrintDocument();

    IReadOnlyList<PlannedPrintJob> PlanPrintJobs(PrintJobOptions options);

    byte[] SaveXml();

    void SaveXml(string path);

    void SaveXml(Stream stream);

    byte[] SaveJson();

    void SaveJson(string path);

    void SaveJson(Stream stream);

    /// <summary>
    /// A call with no arguments binds here. A bare null as the first argument matches options, path
    /// and stream alike, so it does not compile without a cast; the same holds for SavePdfAsync.
    /// </summary>
    byte[] SavePdf(
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default);

    void SavePdf(
        string path,
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default);

    void SavePdf(
        Stream stream,
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default);

    Task<byte[]> SavePdfAsync(
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default);

    Task SavePdfAsync(
        string path,
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default);

    Task SavePdfAsync(
        Stream stream,
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default);

    IReadOnlyList<string> GetSvgPages();

    bool SaveSVGFile(string path);

    bool SaveSVGZFile(string path);

    CanonicalExportResult ExportCanonical(
        string outputDirectory,
        CanonicalExportOptions options);
}
