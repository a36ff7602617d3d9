/*
 * Builds, once when the type is first used, an ordinal (case-sensitive) string set from an array
 * property of an embedded JSON resource's root object.
 */
using System.Text.Json;
using App.Text;

namespace Buffers;

internal static class EmbeddedNameList
{
    internal static readonly HashSet<string> Names = Load();

    private static HashSet<string> Load()
    {
        // A missing resource throws here, so the first access to Names fails instead of yielding
        // an empty set.
        using var stream = typeof(EmbeddedNameList).Assembly.GetManifestResourceStream(StringTable.Nu())
            ?? throw new InvalidOperationException(StringTable.NV());
        using var doc = JsonDocument.Parse(stream);
        var root = doc.RootElement;
        return new HashSet<string>(
            root.GetProperty(StringTable.Nv()).EnumerateArray().Select(h => h.GetString()!),
            StringComparer.Ordinal);
    }
}
