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
        var attribute = (string?)element.Attribute(App.Text.StringTable.Text59());
        // An empty attribute is treated as absent.
        if (!string.IsNullOrEmpty(attribute))
            return $"{App.Text.StringTable.Text153()}{element.Name.LocalName}{App.Text.StringTable.Text154()}{attribute}{App.Text.StringTable.Text155()}";
        return App.Text.StringTable.Text153() + element.Name.LocalName + App.Text.StringTable.Text156();
    }

    /// <summary>Wraps the element description in its reference form.</summary>
    internal static string FormatElementReference(XElement element)
        => App.Text.StringTable.Text157() + DescribeElement(element) + App.Text.StringTable.Text158();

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
            $"{App.Text.StringTable.Text159()}{surface}{App.Text.StringTable.Text160()}{described.Count}{App.Text.StringTable.Text161()}" +
            string.Join(App.Text.StringTable.Text140(), described.Take(8)) +
            (described.Count > 8 ? App.Text.StringTable.Text141() : App.Text.StringTable.Text62()) +
            App.Text.StringTable.Text162());
    }
}
