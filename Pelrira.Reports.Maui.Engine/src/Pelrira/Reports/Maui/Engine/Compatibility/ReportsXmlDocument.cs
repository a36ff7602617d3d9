/*
 * Loads a whole REPORTS XML document into an XDocument and tags it by its root element's name.
 * DTDs are rejected and external resolution is off. Parse failures surface as InvalidDataException
 * through XmlErrorMapper, using the "Document" context.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Buffers;

namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>In-memory representation of a REPORTS print data or print define XML document.</summary>
public sealed class ReportsXmlDocument
{
    public ReportsXmlDocument(ReportsXmlKind kind, XDocument document)
    {
        Kind = kind;
        Document = document;
    }

    public ReportsXmlKind Kind { get; }

    public XDocument Document { get; }

    public static ReportsXmlDocument Load(string path)
    {
        using FileStream stream = File.OpenRead(path);
        return Load(stream);
    }

    public static ReportsXmlDocument Load(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // leaveOpen keeps the caller's stream open, so the caller still owns and disposes it, as
        // the path overload does; a byte-order mark overrides the UTF-8 default.
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, leaveOpen: true);
        using var xmlReader = new XmlTextReader(reader)
        {
            Normalization = false,
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
        };

        XDocument document;
        try
        {
            // Whitespace and line information are kept, so element positions stay available after
            // loading.
            document = XDocument.Load(xmlReader, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
        }
        catch (XmlException ex)
        {
            throw XmlErrorMapper.Translate("Document", ex);
        }

        // Root names compare case-insensitively: <PrintData> and <printdata> both give PrintData,
        // and any other root gives Unknown.
        ReportsXmlKind kind = document.Root?.Name.LocalName.ToLowerInvariant() switch
        {
            "printdefine" => ReportsXmlKind.PrintDefine,
            "printdata" => ReportsXmlKind.PrintData,
            _ => ReportsXmlKind.Unknown,
        };
        return new ReportsXmlDocument(kind, document);
    }
}
