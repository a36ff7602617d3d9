/*
 * Takes report objects whose kind value is not a defined ReportObjectKind out of report JSON
 * before loading, and keeps their raw JSON so it can be carried on the loaded document.
 * ExtractPreservedByPageWithKinds first rejects repeated property names and runs a read-only check
 * on each page, then parses a mutable tree and runs ExtractPreservedAll on the root page and on
 * each listed object's page. Barcodes with an undefined numeric style get Code128Number instead,
 * and normalizer messages join those substitution rows. The AddPreservedObjects overloads attach
 * the rows to a ReportDocument as source-shape data, load diagnostics and trace warnings, which
 * the TRACE symbol defined here keeps compiled in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

using Code128Enum = Pelrira.Reports.Maui.Engine.Core.BarcodeKind;

using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages
{
    internal static class ReportJsonSupport
    {
        /// <summary>
        /// The value written into the style property of a barcode whose numeric style is not
        /// defined, and recorded as the replacement value in the object's SourceShape.
        /// </summary>
        private const int Code128Number = 10;

        /// <summary>
        /// Returns only the preserved rows and discards the substitution and normalization rows,
        /// though the page is still changed in place.
        /// </summary>
        internal static List<PreservedObject> ExtractPreserved(JsonObject page)
        {
            return ExtractPreservedWithKinds(page, out _);
        }

        internal static List<PreservedObject> ExtractPreservedWithKinds(JsonObject page, out List<SubstitutedValue> substituted)
        {
            return ExtractPreservedAll(page, out substituted, out _);
        }

        // Removes objects whose kind is not recognised (returned as preserved rows), substitutes unrecognised barcode styles
        // with Code128 (returned as substituted rows) and normalizes the remaining objects.
        internal static List<PreservedObject> ExtractPreservedAll(JsonObject page, out List<SubstitutedValue> substituted, out bool changed)
        {
            changed = false;
            var preserved = new List<PreservedObject>();
            substituted = new List<SubstitutedValue>();

            // A page without an objects array, or with that property set to some other JSON type,
            // yields no rows and is left unchanged.
            if (page[StringTable.Text39()] is not JsonArray objects)
                return preserved;

            for (var index = 0; index < objects.Count; index++)
            {
                // Entries that are not JSON objects are skipped but left in the array, so they
                // still count toward the indices of later entries.
                if (objects[index] is not JsonObject item)
                    continue;

                var message = GetUnrecognizedKindMessage(item);
                if (message != null)
                {
                    // Clone detaches the element from the pooled document, which the using
                    // declaration disposes at the end of this block.
                    using var document = JsonDocument.Parse(item.ToJsonString());
                    preserved.Add(new PreservedObject(index, GetObjectName(item), document.RootElement.Clone(), message));
                }
                else
                {
                    var style = GetUnrecognizedBarcodeStyle(item);
                    if (style != null)
                    {
                        var name = GetObjectName(item);
                        using var document = JsonDocument.Parse(style.ToJsonString());
                        // The index is the object's position after the preserved objects before it
                        // are removed; for [A unknown, B bad barcode] B is at 1 and gets 1 - 1 =
                        // 0.
                        substituted.Add(new SubstitutedValue(
                            index - preserved.Count,
                            name,
                            document.RootElement.Clone(),
                            $"{StringTable.Text262()}{name}{StringTable.Text263()}{ToRawText(style)}{StringTable.Text264()}"));
                        item[StringTable.Text60()] = Code128Number;
                    }
                }

                // The last preserved row has this index only when the current item was just
                // preserved; such an item is removed, so it is not normalized.
                if (preserved.Count <= 0 || preserved[preserved.Count - 1].Index != index)
                {
                    foreach (var normalized in ReportJsonNormalizer.NormalizeObject(item, ref changed))
                        substituted.Add(new SubstitutedValue(index - preserved.Count, GetObjectName(item), null, normalized));
                }
            }

            // Preserved indices are ascending original positions, so removing from the end keeps
            // the earlier ones valid.
            for (var i = preserved.Count - 1; i >= 0; i--)
                objects.RemoveAt(preserved[i].Index);

            return preserved;
        }

        internal static Dictionary<int, List<PreservedObject>> ExtractPreservedByPage(ref byte[] json)
        {
            return ExtractPreservedByPageWithKinds(ref json, out _);
        }

        // Same as ExtractPreservedByPage, but also returns the substituted rows, keyed by the page index (root page -1, object i).
        internal static Dictionary<int, List<PreservedObject>> ExtractPreservedByPageWithKinds(ref byte[] json, out Dictionary<int, List<SubstitutedValue>> kinds)
        {
            // found and kinds are shared by reference with the caller, so assigning kinds before
            // any early return still hands back the dictionary that ProcessPage fills.
            var state = new ScanState
            {
                found = [],
                kinds = []
            };
            kinds = state.kinds;

            // This check throws when a property name repeats, and when it finds nothing the byte
            // array is returned untouched.
            if (!ContainsPreservableContent(json))
                return state.found;

            var node = JsonNode.Parse(json);
            // A root that is not an object passes the check but yields no rows here.
            if (node is not JsonObject root)
                return state.found;

            state.changed = false;

            // The root page is keyed -1, so it cannot clash with the non-negative indices of
            // listed objects.
            if (root[StringTable.Text167()] is JsonObject rootPage)
                ProcessPage(-1, rootPage, ref state);

            if (root[StringTable.Text169()] is JsonArray objects)
            {
                for (var index = 0; index < objects.Count; index++)
                {
                    if (objects[index] is JsonObject item)
                    {
                        if (item[StringTable.Text167()] is JsonObject page)
                            ProcessPage(index, page, ref state);
                    }
                }
            }

            // Reserialize only when something changed, so unchanged documents keep their original bytes.
            if (state.changed)
                json = Encoding.UTF8.GetBytes(root.ToJsonString());

            return state.found;
        }

        private static bool ContainsPreservableContent(byte[] json)
        {
            // Throws ArgumentException on a repeated name before any page is examined, so such
            // input never reaches the tree parse.
            ValidateUniquePropertyNames(json);
            var document = JsonDocument.Parse(json);
            try
            {
                var root = document.RootElement;

                // A non-object root reports content so the caller parses it; the caller then
                // returns empty results.
                if (root.ValueKind != JsonValueKind.Object)
                    return true;

                if (root.TryGetProperty(StringTable.Text167(), out var page) && HasPreservableContent(page))
                    return true;

                if (root.TryGetProperty(StringTable.Text169(), out var objects) && objects.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in objects.EnumerateArray())
                    {
                        if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty(StringTable.Text167(), out var itemPage) && HasPreservableContent(itemPage))
                            return true;
                    }
                }

                return false;
            }
            finally
            {
                document.Dispose();
            }
        }

        // Rejects a property name that occurs twice in the same object (compared by its unescaped UTF-8 bytes).
        internal static void ValidateUniquePropertyNames(byte[] json)
        {
            // Disallow makes the reader throw on JSON comments instead of skipping them.
            var reader = new Utf8JsonReader(json, new JsonReaderOptions { CommentHandling = JsonCommentHandling.Disallow });
            // Empty input or a root that is not an object is not checked.
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                return;

            // Four slots cover the deepest path: root 0, page 1, definition 2, object 3; a
            // definition directly under the root uses slot 1.
            ScanObject(ref reader, json, [null, null, null, null], 0, ScanScope.Root);
        }

        // sets holds one HashSet per object depth (reused, cleared on entry): root, page, definition, object.
        private static void ScanObject(ref Utf8JsonReader reader, byte[] source, HashSet<PropertyNameSpan>[] sets, int depth, ScanScope scope)
        {
            // Clearing on entry lets sibling objects at one depth share a set, while a child scan
            // uses depth + 1 and leaves the parent's names intact for later keys.
            var seen = sets[depth] ??= new HashSet<PropertyNameSpan>(new PropertyNameComparer());
            seen.Clear();

            // The loop stops at the EndObject token, which leaves the reader on it for the
            // caller's next Read.
            while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
            {
                var name = ReadPropertyName(ref reader, source);
                if (!seen.Add(name))
                    throw new ArgumentException(StringTable.Text265() + Encoding.UTF8.GetString(name.Source, name.Start, name.Length));

                ScanScope? childScope = null;
                bool isArray = false;

                // Only the Definition, Pages and Objects paths are descended; every other value,
                // including nested values inside objects, is skipped without checking its names.
                if ((scope == ScanScope.Root || scope == ScanScope.Page) && reader.ValueTextEquals("Definition"u8))
                    childScope = ScanScope.Definition;
                else if (scope == ScanScope.Root && reader.ValueTextEquals("Pages"u8))
                {
                    childScope = ScanScope.Page;
                    isArray = true;
                }
                else if (scope == ScanScope.Definition && reader.ValueTextEquals("Objects"u8))
                {
                    childScope = ScanScope.Object;
                    isArray = true;
                }

                // Moves from the property name to its value, which one of the branches below
                // consumes.
                reader.Read();

                if (childScope is { } objectScope && !isArray && reader.TokenType == JsonTokenType.StartObject)
                {
                    ScanObject(ref reader, source, sets, depth + 1, objectScope);
                }
                else if (childScope is { } elementScope && isArray && reader.TokenType == JsonTokenType.StartArray)
                {
                    // Non-object array elements are skipped whole so the reader stays in step with
                    // the array.
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                    {
                        if (reader.TokenType == JsonTokenType.StartObject)
                            ScanObject(ref reader, source, sets, depth + 1, elementScope);
                        else
                            reader.Skip();
                    }
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        // An unescaped name is a view into the source bytes; an escaped name is decoded once to standalone UTF-8.
        private static PropertyNameSpan ReadPropertyName(ref Utf8JsonReader reader, byte[] source)
        {
            if (!reader.ValueIsEscaped)
                return new PropertyNameSpan(source, checked((int)reader.TokenStartIndex) + 1, reader.ValueSpan.Length);

            byte[] decoded = Encoding.UTF8.GetBytes(reader.GetString());
            return new PropertyNameSpan(decoded, 0, decoded.Length);
        }

        // Records each substituted value on the object's SourceShape and surfaces it as a load diagnostic and trace warning.
        internal static void AddPreservedObjects(ReportDocument document, IReadOnlyList<SubstitutedValue> substituted)
        {
            if (document is null || substituted is null)
                return;

            foreach (var item in substituted)
            {
                // Only barcode substitutions carry Raw; rows whose index is past the object list,
                // or whose object has no JsonObjectShape, are still reported below.
                if (item.Raw is { } raw && item.Index < document.Objects.Count && document.Objects[item.Index].SourceShape is JsonObjectShape shape)
                    shape.Replaced[StringTable.Text60()] = (JsonValue.Create(Code128Number), raw);

                document.LoadDiagnostics.Add(item.Message);
                System.Diagnostics.Trace.TraceWarning(item.Message);
            }
        }

        // Adds the preserved objects to the document's SourceShape and surfaces each as a load diagnostic and trace warning.
        internal static void AddPreservedObjects(ReportDocument document, IReadOnlyList<PreservedObject> preserved)
        {
            if (document is null || preserved is null || preserved.Count == 0)
                return;

            // The shape is created only when there is at least one preserved object to hold.
            document.SourceShape ??= JsonObjectShape.CreateEmpty();

            foreach (var item in preserved)
            {
                document.SourceShape.PreservedObjects.Add(item);
                document.LoadDiagnostics.Add(item.Message);
                System.Diagnostics.Trace.TraceWarning(item.Message);
            }
        }

        /// <summary>
        /// A null document or SourceShape gives an empty set; names compare ordinally and repeated
        /// names collapse to one entry.
        /// </summary>
        internal static HashSet<string> GetPreservedNames(ReportDocument document)
            => new(document?.SourceShape?.PreservedObjects.Select(p => p.Name) ?? Array.Empty<string>(), StringComparer.Ordinal);

        private static string GetObjectName(JsonObject item)
            => item[StringTable.Text61()] is JsonValue value && value.TryGetValue(out string name) ? name : StringTable.Text62();

        // Returns a diagnostic message when the object has a kind value that is not a defined ReportObjectKind; null otherwise.
        private static string GetUnrecognizedKindMessage(JsonObject item)
        {
            // An object with no kind property is never reported, while a kind that is null, a
            // string or non-integer, such as 2.5, is.
            if (!item.TryGetPropertyValue(StringTable.Text59(), out var kind))
                return null;

            var name = GetObjectName(item);

            return TryGetDefinedEnum(kind, out ReportObjectKind _)
                ? null
                : $"{StringTable.Text66()}{name}{StringTable.Text266()}{ToRawText(kind)}{StringTable.Text267()}";
        }

        // Returns the style node when the object is a barcode whose numeric style is not a defined barcode kind; null otherwise.
        private static JsonNode GetUnrecognizedBarcodeStyle(JsonObject item)
        {
            if (!item.TryGetPropertyValue(StringTable.Text59(), out var kind) || !TryGetDefinedEnum(kind, out ReportObjectKind objectKind) || objectKind != ReportObjectKind.Barcode)
                return null;

            // A missing or non-numeric style is left alone, so only an undefined number is
            // replaced.
            if (!item.TryGetPropertyValue(StringTable.Text60(), out var style) || style is not JsonValue value || value.GetValueKind() != JsonValueKind.Number)
                return null;

            return TryGetDefinedEnum(style, out Code128Enum _) ? null : style;
        }

        private static bool TryGetDefinedEnum<TEnum>(JsonNode node, out TEnum result) where TEnum : struct, Enum
        {
            result = default;
            // The number must fit an int and be a defined member; for 3.0 TryGetValue<int> fails,
            // so the value counts as undefined.
            if (node is not JsonValue value || value.GetValueKind() != JsonValueKind.Number || !value.TryGetValue(out int number) || !Enum.IsDefined(typeof(TEnum), number))
                return false;

            result = (TEnum)Enum.ToObject(typeof(TEnum), number);
            return true;
        }

        /// <summary>
        /// A JSON null property value reaches here as a null node and shows as the StringTable
        /// fallback text.
        /// </summary>
        private static string ToRawText(JsonNode node) => node?.ToJsonString() ?? StringTable.Text268();

        private static void ProcessPage(int index, JsonObject page, ref ScanState state)
        {
            List<PreservedObject> preserved = ExtractPreservedAll(page, out List<SubstitutedValue> substituted, out bool changed);

            // Pages with no rows get no dictionary entry, so a key is present only when its list
            // is non-empty.
            if (preserved.Count > 0)
                state.found[index] = preserved;

            if (substituted.Count > 0)
                state.kinds[index] = substituted;

            // Any removal or substitution changes the tree, so the caller reserializes whenever a
            // page had rows or the normalizer reported a change.
            state.changed |= preserved.Count > 0 || substituted.Count > 0 || changed;
        }

        internal static bool HasPreservableContent(JsonElement page)
        {
            // Runs the full extraction on a separate parsed copy, so the element is unchanged; the
            // real pass then repeats the work on the mutable tree.
            if (page.ValueKind == JsonValueKind.Object && JsonNode.Parse(page.GetRawText()) is JsonObject pageObject)
            {
                var preserved = ExtractPreservedAll(pageObject, out List<SubstitutedValue> substituted, out bool changed);
                return preserved.Count > 0 || substituted.Count > 0 || changed;
            }

            return false;
        }

        /// <summary>
        /// Index is the object's original position in its page's array, and Raw is a clone
        /// independent of any disposed document.
        /// </summary>
        internal sealed record PreservedObject(
            int Index,
            string Name,
            JsonElement Raw,
            string Message);

        /// <summary>
        /// Index is the position after preserved objects are removed; Raw is null for normalization
        /// rows.
        /// </summary>
        internal sealed record SubstitutedValue(
            int Index,
            string Name,
            JsonElement? Raw,
            string Message);

        /// <summary>
        /// Holds a name as a slice of a byte array, so unescaped names need no copy.
        /// </summary>
        private readonly struct PropertyNameSpan
        {
            public PropertyNameSpan(byte[] source, int start, int length)
            {
                Source = source;
                Start = start;
                Length = length;
            }

            internal byte[] Source { get; }

            internal int Start { get; }

            internal int Length { get; }

            internal ReadOnlySpan<byte> Span => Source.AsSpan(Start, Length);
        }

        private sealed class PropertyNameComparer : IEqualityComparer<PropertyNameSpan>
        {
            public bool Equals(PropertyNameSpan x, PropertyNameSpan y)
                => x.Length == y.Length && x.Span.SequenceEqual(y.Span);

            public int GetHashCode(PropertyNameSpan key)
            {
                var hash = default(HashCode);
                // Hashes the name's bytes, so equal content gives equal hashes whichever array
                // holds it.
                hash.AddBytes(key.Span);
                return hash.ToHashCode();
            }
        }

        /// <summary>
        /// Marks which part of the document an object belongs to, which decides the properties
        /// ScanObject descends into.
        /// </summary>
        private enum ScanScope
        {
            Root = 0,
            Page = 1,
            Definition = 2,
            Object = 3,
        }

        /// <summary>
        /// Passed by ref so the changed flag set by ProcessPage persists across pages.
        /// </summary>
        private struct ScanState
        {
            public Dictionary<int, List<PreservedObject>> found;
            public Dictionary<int, List<SubstitutedValue>> kinds;
            public bool changed;
        }
    }
}
