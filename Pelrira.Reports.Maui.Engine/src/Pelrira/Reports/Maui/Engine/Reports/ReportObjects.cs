/*
 * Tracks which report object the z_XYZ accessors act on, and keeps per-row copies of objects so
 * they can be written to a print page. A selection resolves a name against the prepared
 * definition, preferring certain kinds when names repeat. Without an index, or with index 0, the
 * live document object is selected. A positive index selects a cached clone keyed by name and
 * index, creating it on first use. Each accessor captures the current generation, so any later
 * selection, reset or failed selection makes it throw. WritePrintData turns every cached clone
 * into print attributes for one page and then empties the cache.
 */
using System.Globalization;
using System.Xml.Linq;
using App.Text;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Dynamic-object collection. The <c>z_XYZ</c> accessors return the object chosen by
/// <see cref="SetObject(string)"/>: without an index this is the document's live object,
/// with an index it is a per-row clone that <see cref="WritePrintData(PrintDataPage)"/>
/// writes into the print page's dynamic attributes.
/// </summary>
public sealed class ReportObjects : IObjects
{
    private readonly Report report;
    /// <summary>
    /// Keyed by (name, index). Repeated selections of the same key reuse one clone, so edits made
    /// through accessors accumulate on it.
    /// </summary>
    private readonly Dictionary<(string Name, int Index), ReportObject> rows = [];
    private ReportObject? selected;
    /// <summary>
    /// Incremented by every selection attempt, every negative-index call and every reset. Accessors
    /// compare it with the value they captured.
    /// </summary>
    private int generation;

    internal ReportObjects(Report owner)
    {
        report = owner;
    }

    /// <summary>
    /// Drops all row clones and the selection, and invalidates every accessor handed out so far.
    /// </summary>
    internal void Reset()
    {
        rows.Clear();
        selected = null;
        generation++;
    }

    /// <inheritdoc />
    public bool SetObject(string objName) => SelectObject(objName, null);

    /// <inheritdoc />
    public bool SetObject(string objName, int index)
    {
        // A negative index clears the selection and returns false, so accessors created earlier
        // stop working.
        if (index < 0)
        {
            selected = null;
            generation++;
            return false;
        }

        // Index 0 maps to the live object, so SetObject("A", 0) behaves like SetObject("A").
        return SelectObject(objName, index == 0 ? null : index);
    }

    // When several objects share a name, the one whose kind comes first in this order wins.
    private static readonly ReportObjectKind[] SetObjectKindOrder =
    [
        ReportObjectKind.Text,
        ReportObjectKind.Line,
        ReportObjectKind.Rectangle,
        ReportObjectKind.Image,
        ReportObjectKind.Ellipse,
        ReportObjectKind.Barcode,
        ReportObjectKind.ArtText,
    ];

    private bool SelectObject(string objName, int? rowIndex)
    {
        // The selection is cleared and the generation bumped before the lookup, so even a failed
        // lookup invalidates earlier accessors.
        selected = null;
        generation++;

        // The position found in this list is later used to index the list returned by
        // PrepareDefinition(true).
        ReportDocument document = report.PrepareDefinition(false);
        int index = FindObjectIndex(document.Objects, objName);
        if (index < 0)
        {
            return false;
        }

        ReportObject template = document.Objects[index];
        if (rowIndex is null)
        {
            selected = report.PrepareDefinition(true).Objects[index];
            return true;
        }

        report.ClearPendingOperations();
        var key = (objName, rowIndex.Value);
        if (!rows.TryGetValue(key, out selected))
        {
            // A new clone is taken from the definition's object only the first time this name and
            // index pair is selected.
            rows.Add(key, selected = template.Clone(false));
        }

        return true;
    }

    /// <summary>
    /// Returns the position of the object with this name whose kind ranks earliest in
    /// SetObjectKindOrder, or -1 if none match. Kinds not in the table rank after all listed kinds.
    /// For example, an Image named "A" at 0 and a Text named "A" at 3 give ranks 3 and 0, so the
    /// result is 3.
    /// </summary>
    internal static int FindObjectIndex(IReadOnlyList<ReportObject> objects, string name)
    {
        int result = -1;
        int i2 = int.MaxValue;
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i].Name != name)
            {
                continue;
            }

            int index = Array.IndexOf(SetObjectKindOrder, objects[i].Kind);
            if (index < 0)
            {
                index = SetObjectKindOrder.Length;
            }

            // The strict comparison keeps the earliest position among objects of equal rank.
            if (index < i2)
            {
                result = i;
                i2 = index;
            }
        }

        return result;
    }

    private Func<ReportObject> CreateAccessor(ReportObjectKind kind)
    {
        int token = generation;

        ReportObject GetSelectedObject()
        {
            if (token != generation || selected is null || selected.Kind != kind)
            {
                throw new InvalidOperationException(StringTable.ObjectNotSelectedMessage());
            }

            return selected;
        }

        // Called once immediately so that reading a property throws at once if the selection does
        // not match, such as z_Line while a Text is selected.
        GetSelectedObject();
        return GetSelectedObject;
    }

    /// <inheritdoc />
    public ZText z_Text => new(CreateAccessor(ReportObjectKind.Text));

    /// <inheritdoc />
    public ZLine z_Line => new(CreateAccessor(ReportObjectKind.Line));

    /// <inheritdoc />
    public ZSquare z_Square => new(CreateAccessor(ReportObjectKind.Rectangle));

    /// <inheritdoc />
    public ZCircle z_Circle => new(CreateAccessor(ReportObjectKind.Ellipse));

    /// <inheritdoc />
    public ZImage z_Image => new(CreateAccessor(ReportObjectKind.Image));

    /// <inheritdoc />
    public ZBarcode z_Barcode => new(CreateAccessor(ReportObjectKind.Barcode));

    /// <inheritdoc />
    public ZArtText z_ArtText => new(CreateAccessor(ReportObjectKind.ArtText));

    // Each selected row becomes its own set of shared attributes plus one dynamic attribute
    // whose references to those shared attributes are renamed to their generated names.
    internal void WritePrintData(PrintDataPage c)
    {
        // The counter runs across all rows, so every generated shared name on this page is
        // distinct.
        int n = 0;
        foreach (var row in rows)
        {
            var siblingNames = new Dictionary<string, string>(StringComparer.Ordinal);
            var document = new ReportDocument
            {
                Objects = [row.Value],
            };

            // Each clone is serialized alone inside a one-object document. Single() requires
            // exactly one collection element and one shared element in the output.
            XDocument xml = PrintDefineXmlWriter.ToXml(document);
            XElement collection = xml.Descendants(StringTable.CollectionElementName()).Single();
            foreach (XElement e in collection.Elements())
            {
                // Maps the element's key attribute, or a fallback string when it has none, to the
                // generated name. The key attribute itself is left out of the copied values.
                string seed = (string?)e.Attribute(StringTable.KeyAttributeName()) ?? StringTable.Text62();
                string envelope = StringTable.SharedNamePrefix();
                int index = c.Index;
                string name = envelope + index.ToString(CultureInfo.InvariantCulture) + StringTable.SharedNameSeparator() + (++n).ToString(CultureInfo.InvariantCulture);
                siblingNames[seed] = name;
                c.PrintAttributes.Add(new PrintDataSharedAttribute
                {
                    Type = e.Name.LocalName,
                    Name = name,
                    Values = e
                        .Attributes()
                        .Where(a => a.Name.LocalName != StringTable.KeyAttributeName())
                        .ToDictionary(
                            static a => a.Name.LocalName,
                            static a => a.Value,
                            StringComparer.Ordinal),
                });
            }

            XElement shared = xml.Descendants(StringTable.SharedElementName()).Elements().Single();
            Dictionary<string, string> values = shared
                .Attributes()
                .Where(static a => a.Name.LocalName != StringTable.Text61())
                .ToDictionary(
                    a => a.Name.LocalName,
                    a =>
                    {
                        string localName = a.Name.LocalName;
                        bool isReference = localName == StringTable.Text198()
                            || localName == StringTable.Text199()
                            || localName == StringTable.Text200();
                        // Only the three reference attributes are renamed, and only when their
                        // value matches a key from this row. All other values are copied
                        // unchanged.
                        return isReference && siblingNames.TryGetValue(a.Value, out string? seed) ? seed : a.Value;
                    },
                    StringComparer.Ordinal);

            string t = shared.Name.LocalName;
            List<PrintDataAttribute> attributes = c.DynamicAttributes;

            // The stored index is one less than the selection index, so row 1 is written as 0. The
            // selector combines kind, object name, page index and row index.
            attributes.Add(
                new PrintDataAttribute
                {
                    ElementName = StringTable.Text223(),
                    Name = row.Key.Name,
                    Type = StringTable.SharedTypePrefix() + t,
                    Index = row.Key.Index - 1,
                    Selector = StringTable.SelectorPrefix() + t
                        + StringTable.SelectorSeparator() + row.Key.Name
                        + StringTable.SelectorSeparator() + c.Index.ToString(CultureInfo.InvariantCulture)
                        + StringTable.SelectorSeparator() + row.Key.Index.ToString(CultureInfo.InvariantCulture),
                    Values = values,
                });
        }

        // Emptying the cache after writing means the next page starts with no rows, and all
        // current accessors become invalid.
        Reset();
    }
}
