using System.IO;
using System.Xml.Linq;
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages;

/// <summary>
/// Describes legacy XML elements and rejects documents that still carry them.
/// </summary>
internal static class XmlElementDescriptions
{
    /// <summary>Describes an element by its local name and, when present, its identifying attribute.</summary>
    internal static string DescribeElement(XElement element)
    {
        var attribute = (string?)element.Attribute(AppDefaults.StringTable.Text59());
        // An empty attribute is treated as absent.
        if (!string.IsNullOrEmpty(attribute))
            return $"{AppDefaults.StringTable.Text153()}{element.Name.LocalName}{AppDefaults.StringTable.Text154()}{attribute}{AppDefaults.StringTable.Text155()}";
        return AppDefaults.StringTable.Text153() + element.Name.LocalName + AppDefaults.StringTable.Text156();
    }

    /// <summary>Wraps the element description in its reference form.</summary>
    internal static string FormatElementReference(XElement element)
        => AppDefaults.StringTable.Text157() + DescribeElement(element) + AppDefaults.StringTable.Text158();

    /// <summary>Throws when any of the documents carries legacy unknown elements, listing up to eight of them.</summary>
    internal static void ThrowForUnknownElements(IEnumerable<ReportDocument> documents, string surface)
    {
        var described = documents
            .Where(static document => document is not null)
            .SelectMany(static document => document.LegacyUnknownElements)
            .Select(static item => DescribeElement(item.Item2))
            .Distinct(StringComparer.Ordinal)
            .ToList();
        // Returning silently here means saving goes ahead only when no legacy elements remain.
        if (described.Count == 0) return;
        throw new InvalidDataException(
            $"{AppDefaults.StringTable.Text159()}{surface}{AppDefaults.StringTable.Text160()}{described.Count}{AppDefaults.StringTable.Text161()}" +
            string.Join(AppDefaults.StringTable.Text140(), described.Take(8)) +
            (described.Count > 8 ? AppDefaults.StringTable.Text141() : AppDefaults.StringTable.Text62()) +
            AppDefaults.StringTable.Text162());
    }
}
