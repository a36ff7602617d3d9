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
        if (shape is not null)
        {
            // Iterating Order instead of Unknown keeps the reported paths in document order.
            foreach (var key in shape.Order)
                if (shape.Unknown.ContainsKey(key))
                    validationOnly.Add(parent + AppDefaults.StringTable.Text2() + key);
            foreach (var object_ in shape.PreservedObjects)
                validationOnly.Add($"{parent}{AppDefaults.StringTable.Text53()}{object_.Index}{AppDefaults.StringTable.Text133()}{object_.Name}{AppDefaults.StringTable.Text134()}");
        }
        if (extensionData is not null)
            foreach (var key in extensionData.Keys)
                (EditionNamespaces.Contains(key) ? serializationOnly : validationOnly).Add(parent + AppDefaults.StringTable.Text135() + key);
    }

    /// <summary>
    /// Writes a trace warning listing unmatched serialization-only paths.
    /// </summary>
    internal static void WarnUnmatched(string surface, string parent, List<string> serializationOnly)
    {
        // With nothing unmatched, no warning is written.
        if (serializationOnly.Count == 0) return;
        System.Diagnostics.Trace.TraceWarning(
            $"{AppDefaults.StringTable.Text136()}{surface}{AppDefaults.StringTable.Text137()}{parent}{AppDefaults.StringTable.Text138()}{serializationOnly.Count}{AppDefaults.StringTable.Text139()}" + string.Join(AppDefaults.StringTable.Text140(), serializationOnly.Take(8)) +
            (serializationOnly.Count > 8 ? AppDefaults.StringTable.Text141() : AppDefaults.StringTable.Text62()) + AppDefaults.StringTable.Text142());
    }

    /// <summary>
    /// Creates the exception for serialization-only paths that could not be kept.
    /// </summary>
    internal static InvalidDataException CreateInvalidDataException(
        string surface,
        string parent,
        string detail,
        List<string> serializationOnly) => new(
            $"{AppDefaults.StringTable.Text136()}{surface}{AppDefaults.StringTable.Text137()}{parent}{AppDefaults.StringTable.Text143()}{serializationOnly.Count}{AppDefaults.StringTable.Text139()}" +
            string.Join(AppDefaults.StringTable.Text140(), serializationOnly.Take(8)) +
            (serializationOnly.Count > 8 ? AppDefaults.StringTable.Text141() : AppDefaults.StringTable.Text62()) +
            AppDefaults.StringTable.Text144() + detail + AppDefaults.StringTable.Text145());
}
