using System.Text.Json;
using System.Text.Json.Nodes;

namespace ReportImages;

/// <summary>
/// Load-time snapshot of a JSON object's key order and unknown members, used to re-emit properties in original order.
/// </summary>
internal sealed partial class JsonObjectShape
{
    // Caps the shared-order cache so a corpus of novel key sets cannot grow memory without limit.
    internal const int MaxSharedOrders = 256;

    private Dictionary<string, string>? filledStrings;

    private List<ReportJsonSupport.PreservedObject>? preservedObjects;

    private JsonObjectShape(
        List<string> order,
        Dictionary<string, System.Text.Json.JsonElement> unknown)
    {
        Order = order;
        Unknown = unknown;
    }

    /// <summary>The document's own key order.</summary>
    internal List<string> Order { get; }

    /// <summary>Unknown members captured verbatim from the raw element.</summary>
    internal Dictionary<string, System.Text.Json.JsonElement> Unknown { get; }

    private Dictionary<string, double>? filled;

    internal Dictionary<string, double> Filled => filled ??= new(StringComparer.Ordinal);

    internal Dictionary<string, string> FilledStrings => filledStrings ??= new(StringComparer.Ordinal);

    internal bool NeedsRewrite => true;

    private Dictionary<string, (JsonNode Wire, System.Text.Json.JsonElement Element)>? replaced;

    internal Dictionary<string, (JsonNode Wire, System.Text.Json.JsonElement Element)> Replaced => replaced ??= new(StringComparer.Ordinal);

    internal List<ReportJsonSupport.PreservedObject> PreservedObjects => preservedObjects ??= [];

    /// <summary>Creates a shape with no captured keys.</summary>
    internal static JsonObjectShape CreateEmpty() =>
        new([], new Dictionary<string, System.Text.Json.JsonElement>(StringComparer.Ordinal));

    /// <summary>Places preserved objects back into the array at their recorded indices; an index beyond
    /// the array's count is clamped to the end.</summary>
    internal void InsertPreservedObjects(JsonArray properties)
    {
        // Ascending index order matters: each insert shifts later items, so indices must be
        // applied low to high to land where they were recorded.
        foreach (var preserved in PreservedObjects.OrderBy(static preserved => preserved.Index))
            properties.Insert(Math.Min(preserved.Index, properties.Count),
                JsonNode.Parse(preserved.Raw.GetRawText()));
    }

    /// <summary>Recently seen key orders, shared between shapes whose key sequences are identical.</summary>
    private static readonly LinkedList<List<string>> SharedOrders = new();

    /// <summary>Captures a shape from a raw object element. Only unknown members are cloned.</summary>
    internal static JsonObjectShape FromElement(JsonElement element, Func<string, bool> knownEscaped)
    {
        // A non-object element yields an empty shape, so callers can pass any value kind.
        if (element.ValueKind != JsonValueKind.Object) return new(new(), new(StringComparer.Ordinal));
        // The returned list may be shared with other shapes, so Order must never be mutated in
        // place; Clone copies it instead.
        var order = GetSharedOrder(element);
        Dictionary<string, JsonElement>? unknown = null;
        foreach (var name in order)
        {
            // Only unknown members are cloned, so the shape does not keep the source document
            // alive for known ones.
            if (!knownEscaped(name) &&
                element.TryGetProperty(name, out var value))
                (unknown ??= new(StringComparer.Ordinal))[name] = value.Clone();
        }
        // When nothing is unknown, all such shapes share one empty dictionary, which must stay
        // empty.
        return new(order, unknown ?? NoUnknown);
    }

    /// <summary>Returns a cached key list matching the element's member names in order, or caches a new one.</summary>
    private static List<string> GetSharedOrder(JsonElement element)
    {
        // Counting first lets cached orders of a different length be skipped without comparing
        // names.
        var count = 0;
        foreach (var _ in element.EnumerateObject())
            count++;
        // The cache is shared across threads, so every read and reorder happens under this lock.
        lock (SharedOrders)
        {
            for (var entry = SharedOrders.First; entry is not null; entry = entry.Next)
            {
                var shared = entry.Value;
                if (shared.Count != count) continue;
                var index = 0;
                var matches = true;
                foreach (var member in element.EnumerateObject())
                {
                    // NameEquals compares against the raw member name without allocating a string
                    // for each member.
                    if (!member.NameEquals(shared[index++]))
                    {
                        matches = false;
                        break;
                    }
                }
                if (!matches) continue;
                // A hit moves to the front, so the least recently used order is evicted first.
                if (entry != SharedOrders.First)
                {
                    SharedOrders.Remove(entry);
                    SharedOrders.AddFirst(entry);
                }
                return shared;
            }
        }
        // The new list is built outside the lock to keep the time spent under the lock short.
        var order = new List<string>(count);
        foreach (var member in element.EnumerateObject())
            order.Add(member.Name);
        lock (SharedOrders)
        {
            SharedOrders.AddFirst(order);
            // Eviction trims from the tail until at most MaxSharedOrders lists remain.
            while (SharedOrders.Count > MaxSharedOrders)
                SharedOrders.RemoveLast();
        }
        return order;
    }

    private static readonly HashSet<string> DerivedKeys = new(StringComparer.Ordinal)
    {
        App.Text.StringTable.Text146(), App.Text.StringTable.Text147(),
    };

    internal static readonly HashSet<string> EditionNamespaces = new(StringComparer.Ordinal)
    {
        App.Text.StringTable.Text148(),
        App.Text.StringTable.Text149(),
        App.Text.StringTable.Text150(),
        App.Text.StringTable.Text151(),
        App.Text.StringTable.Text152(),
    };

    private static readonly Dictionary<string, JsonElement> NoUnknown = new(StringComparer.Ordinal);

    /// <summary>Copies the shape together with its fill-back overlays and preserved objects.</summary>
    internal JsonObjectShape Clone()
    {
        // Order and Unknown are copied, so edits to the clone never reach the shared cached list.
        var copy = new JsonObjectShape(Order.ToList(), new(Unknown, StringComparer.Ordinal));
        foreach (var entry in Filled)
            copy.Filled[entry.Key] = entry.Value;
        foreach (var entry in Replaced)
            copy.Replaced[entry.Key] = entry.Value;
        foreach (var entry in FilledStrings)
            copy.FilledStrings[entry.Key] = entry.Value;
        copy.PreservedObjects.AddRange(PreservedObjects);
        return copy;
    }

    /// <summary>Restores replaced values, drops unchanged fill-backs and derived or default-equal keys that were
    /// not captured, then reasserts the captured key order around known and unknown members.</summary>
    /// <param name="defaults">Optional default object; uncaptured members equal to its values are removed.</param>
    internal void ApplyTo(JsonObject node, JsonObject? defaults = null)
    {
        // A value is restored only if it is still exactly what was written to the wire, so user
        // edits are kept.
        foreach (var entry in Replaced)
            if (node.TryGetPropertyValue(entry.Key, out var current)
                && JsonNode.DeepEquals(current, entry.Value.Wire))
                node[entry.Key] = JsonNode.Parse(entry.Value.Element.GetRawText());
        // Fill-backs are compared with a tolerance of 1e-6, so a filled 2.0 read back as 2.0000001
        // is still dropped.
        foreach (var entry in Filled)
            if (node[entry.Key] is JsonValue number && number.TryGetValue<double>(out var value)
                && Math.Abs(value - entry.Value) < 1e-6)
                node.Remove(entry.Key);
        foreach (var entry in FilledStrings)
            if (node[entry.Key] is JsonValue text && text.TryGetValue<string>(out var value)
                && value == entry.Value)
                node.Remove(entry.Key);
        // Keys present in the original document are never dropped here, even when derived or equal
        // to a default.
        var captured = new HashSet<string>(Order, StringComparer.Ordinal);
        foreach (var key in node.ToList())
            if (!captured.Contains(key.Key) &&
                (DerivedKeys.Contains(key.Key) ||
                 (defaults is not null && !Filled.ContainsKey(key.Key) &&
                  !FilledStrings.ContainsKey(key.Key) && defaults.TryGetPropertyValue(key.Key, out var captureDefault) &&
                  JsonNode.DeepEquals(key.Value, captureDefault))))
                node.Remove(key.Key);
        // Without unknown members the serializer's own order is kept, and the captured order is
        // not reasserted.
        if (Unknown.Count == 0) return;
        var stale = node.ToList();
        // All members are detached first so they can be re-added in the captured order.
        foreach (var pair in stale) node.Remove(pair.Key);
        var remaining = stale.ToDictionary(
            pair => pair.Key, pair => pair.Value, StringComparer.Ordinal);
        foreach (var key in Order)
            if (Unknown.TryGetValue(key, out var element))
            {
                // A value already on the node wins over the captured raw unknown value.
                if (!remaining.ContainsKey(key))
                    node[key] = JsonNode.Parse(element.GetRawText());
            }
            else if (remaining.TryGetValue(key, out var retained))
            {
                node[key] = retained;
                remaining.Remove(key);
            }
        // Members absent from the captured order follow in the serializer's order.
        foreach (var pair in stale)
            if (remaining.ContainsKey(pair.Key) && !node.ContainsKey(pair.Key))
                node[pair.Key] = pair.Value;
    }
}
