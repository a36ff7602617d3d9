/*
 * Reads only as far as the first element to tell print data from print define, using the same
 * root-name rules as ReportsXmlDocument.Load. DTDs are prohibited, so a document that declares one
 * fails with XmlException.
 */
using System.Xml;

namespace Pelrira.Reports.Maui.Engine.Compatibility;

public static class ReportsXmlProbe
{
    /// <summary>Detects whether an XML document is print data or print define without buffering the file.</summary>
    public static ReportsXmlKind Detect(string path)
    {
        using FileStream stream = File.OpenRead(path);
        return Detect(stream);
    }

    public static ReportsXmlKind Detect(Stream stream)
    {
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
        };
        using XmlReader reader = XmlReader.Create(stream, settings);
        // Skips the XML declaration, comments and whitespace that come before the root.
        while (reader.Read())
        {
            if (reader.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            // The first element is the root, and its name decides the kind without regard to case.
            return reader.LocalName.ToLowerInvariant() switch
            {
                "printdefine" => ReportsXmlKind.PrintDefine,
                "printdata" => ReportsXmlKind.PrintData,
                _ => ReportsXmlKind.Unknown,
            };
        }
        return ReportsXmlKind.Unknown;
    }
}
