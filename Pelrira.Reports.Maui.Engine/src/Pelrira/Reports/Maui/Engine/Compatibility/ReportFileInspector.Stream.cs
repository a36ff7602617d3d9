using System.Text.Json;
using System.Xml;
using Pelrira.Reports.Maui.Engine.Data;

namespace Pelrira.Reports.Maui.Engine.Compatibility;

public static partial class ReportFileInspector
{
    /// <summary>
    /// Tells XML print definitions, XML print data and JSON print data apart by their content. XML
    /// is classified by its root element, JSON print data by its page list, and anything else is
    /// read as compressed legacy print data. Unreadable or unknown content gives an invalid result.
    /// </summary>
    public static ReportFileInspection Inspect(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        byte[] data;
        try
        {
            using var buffer = new MemoryStream();
            // The whole stream is buffered so the content can be read twice. This also works for
            // streams that cannot seek.
            stream.CopyTo(buffer);
            data = buffer.ToArray();
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or ObjectDisposedException)
        {
            // No content was read, so the kind stays Unknown.
            return Invalid(ReportFileKind.Unknown, ex);
        }

        byte first = PrintDataStore.FirstSignificantByte(data);
        // Worked out before parsing so that a failed parse can still report the kind guessed from
        // the first byte. A malformed file starting with '<' is reported as PrintDefineXml, even
        // if it was meant as print data.
        ReportFileKind kind = first switch
        {
            (byte)'<' => ReportFileKind.PrintDefineXml,
            (byte)'{' or (byte)'[' => ReportFileKind.PrintDataJson,
            _ => ReportFileKind.PrintDataXml
        };
        try
        {
            switch (first)
            {
                case (byte)'<':
                    return ReportsXmlProbe.Detect(new MemoryStream(data, false)) switch
                    {
                        ReportsXmlKind.PrintDefine => new(ReportFileKind.PrintDefineXml, true, null),
                        ReportsXmlKind.PrintData => new(ReportFileKind.PrintDataXml, true, null),
                        _ => new(ReportFileKind.Unknown, false, "The XML root is neither a print definition nor print data.")
                    };
                case (byte)'{' or (byte)'[':
                    using (var json = JsonDocument.Parse(data))
                    {
                        return json.RootElement.ValueKind == JsonValueKind.Object
                            && json.RootElement.TryGetProperty(Tokens.DPrintPages, out var pages)
                            && pages.ValueKind == JsonValueKind.Array
                            ? new(ReportFileKind.PrintDataJson, true, null)
                            : new(ReportFileKind.Unknown, false, "The JSON file holds no print data pages.");
                    }
                default:
                    // Loading here only checks that the data can be read. The loaded result is
                    // discarded, and a failure surfaces as an exception caught below.
                    PrintDataStore.Load(data);
                    return new(ReportFileKind.PrintDataXml, true, null);
            }
        }
        catch (Exception ex) when (ex is XmlException or JsonException or InvalidDataException or ArgumentException)
        {
            return Invalid(kind, ex);
        }
    }
}
