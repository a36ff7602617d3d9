/*
 * Sorts JSON paths that could not be round-tripped into two caller-owned lists, then reports the
 * serialization-only list as a trace warning or an exception. CollectPaths sends captured unknown
 * members and preserved objects to the validation-only list. Extension-data keys found in
 * EditionNamespaces go to the serialization-only list, and all other extension keys go to the
 * validation-only list. Both reporters print the count and at most eight paths.
 */
using System.IO;
using System.Text.Json;

namespace ReportImages;

internal sealed partial class JsonObjectShape
{
    /// <summary>
    /// Collects the paths of captured unknown members, preserved objects and extension data.
    /// </summary>
    internal static void CollectPaths(
        JsonObjectShape? shape,
        IReadOnlyDictionary<string, JsonElement>? extensionData,
        string parent,
        List<string> validationOnly,
        List<string> serializationOnly)
    {
        // A null shape is skipped, so only extension data is examined.
        if (shape is not null)
        {
            // Walking Order rather than Unknown keeps paths in document key order; ordered keys
            // without an Unknown entry are known members and produce nothing.
            foreach (var key in shape.Order)
                if (shape.Unknown.ContainsKey(key))
                    validationOnly.Add(parent + App.Text.StringTable.Text2() + key);
            // Each preserved-object path carries its recorded index and name.
            foreach (var object_ in shape.PreservedObjects)
                validationOnly.Add($"{parent}{App.Text.StringTable.Text53()}{object_.Index}{App.Text.StringTable.Text133()}{object_.Name}{App.Text.StringTable.Text134()}");
        }
        // Lists are only appended to, so one pair can accumulate paths across several parents.
        if (extensionData is not null)
            foreach (var key in extensionData.Keys)
                (EditionNamespaces.Contains(key) ? serializationOnly : validationOnly).Add(parent + App.Text.StringTable.Text135() + key);
    }

    /// <summary>
    /// Writes a trace warning listing unmatched serialization-only paths.
    /// </summary>
    internal static void WarnUnmatched(string surface, string parent, List<string> serializationOnly)
    {
        // An empty list writes no trace at all.
        if (serializationOnly.Count == 0) return;
        // With 11 paths, the message shows the count 11, lists the first eight, then appends the
        // overflow suffix.
        System.Diagnostics.Trace.TraceWarning(
            $"{App.Text.StringTable.Text136()}{surface}{App.Text.StringTable.Text137()}{parent}{App.Text.StringTable.Text138()}{serializationOnly.Count}{App.Text.StringTable.Text139()}" + string.Join(App.Text.StringTable.Text140(), serializationOnly.Take(8)) +
            (serializationOnly.Count > 8 ? App.Text.StringTable.Text141() : App.Text.StringTable.Text62()) + App.Text.StringTable.Text142());
    }

    /// <summary>
    /// Creates the exception for serialization-only paths that could not be kept.
    /// </summary>
    internal static InvalidDataException CreateInvalidDataException(
        string surface,
        string parent,
        string detail,
        List<string> serializationOnly) => new(
            $"{App.Text.StringTable.Text136()}{surface}{App.Text.StringTable.Text137()}{parent}{App.Text.StringTable.Text143()}{serializationOnly.Count}{App.Text.StringTable.Text139()}" +
            string.Join(App.Text.StringTable.Text140(), serializationOnly.Take(8)) +
            (serializationOnly.Count > 8 ? App.Text.StringTable.Text141() : App.Text.StringTable.Text62()) +
            App.Text.StringTable.Text144() + detail + App.Text.StringTable.Text145());
}
