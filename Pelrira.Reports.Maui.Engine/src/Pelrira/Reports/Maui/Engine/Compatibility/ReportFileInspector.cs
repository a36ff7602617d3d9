/*
 * Classifies report files by kind and validity and reports unreadable files as a result rather
 * than throwing. The path and byte-array overloads hand a stream to the stream overload; IsDefine
 * and IsPrintData hold only for valid results of the matching kind.
 */
namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>Cross-platform result from inspecting a selected report file.</summary>
public sealed record ReportFileInspection(ReportFileKind Kind, bool IsValid, string? Error)
{
    public bool IsDefine => IsValid && Kind == ReportFileKind.PrintDefineXml;
    public bool IsPrintData => IsValid && Kind is ReportFileKind.PrintDataXml or ReportFileKind.PrintDataJson;
}

/// <summary>Classifies user-selected files without requiring a file-system path.</summary>
public static partial class ReportFileInspector
{
    public static ReportFileInspection Inspect(string path)
    {
        try
        {
            using FileStream stream = File.OpenRead(path);
            return Inspect(stream);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Invalid(ReportFileKind.Unknown, ex);
        }
    }

    public static ReportFileInspection Inspect(byte[] data) => Inspect(new MemoryStream(data, writable: false));

    private static ReportFileInspection Invalid(ReportFileKind kind, Exception ex) => new(kind, false, ex.Message);
}
