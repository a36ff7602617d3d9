/*
 * Scans report XML documents, counting elements and attributes and flagging names that are not
 * string constants of ReportsXmlNames. It also checks cross-references: an attribute named
 * TableStyle, Table or TableColumn must match the TableName of an element with that name. Both
 * public Audit overloads feed one private worker that adds to a single result object, so totals
 * sum across files. Unknown names collect in sorted sets, while broken references are listed in
 * full.
 */
using System.Xml.Linq;
using System.Reflection;

namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>
/// Result of a compatibility audit of patch documents.
/// </summary>
public sealed class PrintDefineCompatibilityAuditResult
{
    /// <summary>Gets how many documents contributed to this audit.</summary>
    public int FileCount { get; internal set; }
    /// <summary>Gets the total element count scanned.</summary>
    public int ElementCount { get; internal set; }
    /// <summary>Gets the total attribute count scanned.</summary>
    public int AttributeCount { get; internal set; }
    /// <summary>Gets how many attributes have an empty value.</summary>
    public int EmptyAttributeCount { get; internal set; }
    /// <summary>Gets how many shared references were found.</summary>
    public int SharedReferenceCount { get; internal set; }
    /// <summary>Gets unknown element names.</summary>
    public SortedSet<string> UnknownElements { get; } = new(StringComparer.Ordinal);
    /// <summary>Gets unknown attribute names.</summary>
    public SortedSet<string> UnknownAttributes { get; } = new(StringComparer.Ordinal);
    /// <summary>Gets references that point to missing targets.</summary>
    public List<string> BrokenReferences { get; } = [];
}

/// <summary>
/// Audits XML patch documents against the known element and attribute names.
/// </summary>
public static class PrintDefineCompatibilityAudit
{
    /// <summary>
    /// The set holds the values of every public const string on ReportsXmlNames, so a known name is
    /// accepted both as an element and as an attribute.
    /// </summary>
    private static readonly HashSet<string> KnownNames = typeof(ReportsXmlNames)
        .GetFields(BindingFlags.Public | BindingFlags.Static)
        .Where(d => d.IsLiteral && d.FieldType == typeof(string))
        .Select(d => (string)d.GetRawConstantValue()!)
        .ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Scans the given patch files.
    /// </summary>
    public static PrintDefineCompatibilityAuditResult Audit(IEnumerable<string> paths)
    {
        var d = new PrintDefineCompatibilityAuditResult();
        foreach (var path in paths)
        {
            var document = ReportsXmlDocument.Load(path).Document;
            // Files whose root local name is not Document, or that have no root, are left out of
            // all counts, including FileCount.
            if (document.Root?.Name.LocalName != ReportsXmlNames.Document)
            {
                continue;
            }

            d.FileCount++;
            Audit(document, path, d);
        }
        return d;
    }

    /// <summary>
    /// Audits an in-memory XML document.
    /// </summary>
    public static PrintDefineCompatibilityAuditResult Audit(XDocument xml, string sourceName = "<memory>")
    {
        // An in-memory document counts as one file whatever its root is.
        var d = new PrintDefineCompatibilityAuditResult { FileCount = 1 };
        Audit(xml, sourceName, d);
        return d;
    }

    private static void Audit(
        XDocument xml,
        string sourceName,
        PrintDefineCompatibilityAuditResult d)
    {
        // XDocument.Descendants includes the root, so the root is counted and checked too.
        foreach (var element in xml.Descendants())
        {
            d.ElementCount++;
            if (!KnownNames.Contains(element.Name.LocalName))
            {
                d.UnknownElements.Add(element.Name.LocalName);
            }

            foreach (var attribute in element.Attributes())
            {
                d.AttributeCount++;
                // An empty attribute is still counted in AttributeCount and still checked by name.
                if (attribute.Value.Length == 0)
                {
                    d.EmptyAttributeCount++;
                }
                if (!KnownNames.Contains(attribute.Name.LocalName))
                {
                    d.UnknownAttributes.Add(attribute.Name.LocalName);
                }
            }
        }

        // Each key is both the name of the target element and the name of the referring attribute.
        var targetSets = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal)
        {
            [ReportsXmlNames.TableStyle] = Targets(xml, ReportsXmlNames.TableStyle),
            [ReportsXmlNames.Table] = Targets(xml, ReportsXmlNames.Table),
            [ReportsXmlNames.TableColumn] = Targets(xml, ReportsXmlNames.TableColumn)
        };
        foreach (var pair in targetSets)
        {
            // Elements of the three target kinds are never checked as referrers, so a Table's own
            // TableStyle attribute is not checked.
            foreach (var element in xml.Descendants()
                .Where(d => d.Name.LocalName is
                    not ReportsXmlNames.TableStyle
                    and not ReportsXmlNames.Table
                    and not ReportsXmlNames.TableColumn))
            {
                var reference = element.Attributes()
                    .FirstOrDefault(d => d.Name.LocalName == pair.Key)?.Value;
                // A missing or empty reference is neither counted nor checked.
                if (string.IsNullOrEmpty(reference))
                {
                    continue;
                }

                d.SharedReferenceCount++;
                if (!pair.Value.Contains(reference))
                {
                    // For example, a Cell with TableStyle="Grid" and no TableStyle element named
                    // Grid adds "file.xml: Cell.TableStyle references missing 'Grid'".
                    d.BrokenReferences.Add(
                        $"{sourceName}: {element.Name.LocalName}.{pair.Key} references missing '{reference}'");
                }
            }
        }
    }

    /// <summary>
    /// Collects the non-empty TableName values of elements with the given local name, matching by
    /// local name only; repeated names collapse into one entry.
    /// </summary>
    private static HashSet<string> Targets(XDocument xml, string elementName)
    {
        return xml.Descendants()
            .Where(d => d.Name.LocalName == elementName)
            .Select(d => d.Attributes()
                .FirstOrDefault(d => d.Name.LocalName == ReportsXmlNames.TableName)?.Value)
            .Where(d => !string.IsNullOrEmpty(d))
            .Cast<string>()
            .ToHashSet(StringComparer.Ordinal);
    }
}
