/*
 * Rewrites and checks a JSON report description held as UTF-8 bytes. NormalizeJson strips a UTF-8
 * byte order mark and asks HasRootShape whether anything needs changing. If so, it renames keys
 * that differ from a known name only by a lowercase first letter, turns a numeric Text35 value
 * into a string and inserts a default Text35 when none exists, then serializes the tree again.
 * ValidateDocument, reached directly or through ValidateBytes, walks the same structure read-only:
 * the root, the optional Text167 holder, and each page with its Text172, Text174 and Text176
 * arrays. It stops at the first broken rule. Validation does not normalize on its own, so a
 * lowercase-first key that normalization would fix fails its required-property check there.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using App.Text;

namespace ReportImages
{
    /// <summary>
    /// Holds no instance state: every member is static, and the name sets are built once, when the
    /// class is first used.
    /// </summary>
    internal static class JsonNormalizer
    {
        /// <summary>
        /// Bound in millimetres for geometry checks. ValidateMillimeters rejects magnitudes
        /// strictly above it, so 10000 passes and 10000.01 fails. The version-12 width check in
        /// ValidateGeometry also uses it as an inclusive upper limit.
        /// </summary>
        internal const double MaxAbsoluteGeometryMm = 10000d;

        /// <summary>
        /// Exact root-level names, compared ordinally and case-sensitively. A root key is renamed
        /// only when upper-casing its first character turns it into one of these names.
        /// </summary>
        private static readonly HashSet<string> RootNames = new HashSet<string>
        {
            StringTable.Text165(), StringTable.Text35(),
            StringTable.Text237(), StringTable.Text167(),
            StringTable.Text169(), StringTable.Text238()
        };

        /// <summary>
        /// Names for each page object, used both to rename page keys and, in HasRootShape, to
        /// detect that renaming is needed.
        /// </summary>
        private static readonly HashSet<string> PageNames = new HashSet<string>
        {
            StringTable.Text191(),
            StringTable.Text167(),
            StringTable.Text172(),
            StringTable.Text174(),
            StringTable.Text176(),
            StringTable.Text238()
        };

        /// <summary>
        /// Names for each object in a page's Text172 array. Unlike AttributeNames, this set
        /// includes Text212 and Text219 but lacks Text222, Text224 and Text172.
        /// </summary>
        private static readonly HashSet<string> ValueNames = new HashSet<string>
        {
            StringTable.Text61(),
            StringTable.Text196(),
            StringTable.Text191(),
            StringTable.Text215(),
            StringTable.Text216(),
            StringTable.Text212(),
            StringTable.Text219()
        };

        /// <summary>
        /// Names for each object in a page's Text174 array.
        /// </summary>
        private static readonly HashSet<string> AttributeNames = new HashSet<string>
        {
            StringTable.Text222(),
            StringTable.Text224(),
            StringTable.Text61(),
            StringTable.Text196(),
            StringTable.Text191(),
            StringTable.Text215(),
            StringTable.Text216(),
            StringTable.Text172()
        };

        /// <summary>
        /// Serves twice: as rename targets for Text176 entries, and, through RequireKnown in
        /// ValidatePage, as the complete set of keys a shared attribute may carry. Any other key
        /// there is rejected.
        /// </summary>
        private static readonly HashSet<string> SharedAttributeNames = new HashSet<string>
        {
            StringTable.Text196(),
            StringTable.Text61(),
            StringTable.Text172()
        };

        /// <summary>
        /// Tested with IsMatch against the root Text35 string. IsMatch succeeds on a match anywhere
        /// in the string unless the pattern itself is anchored.
        /// </summary>
        private static readonly Regex VersionPattern = new Regex(StringTable.Text239());

        /// <summary>
        /// Segment properties that ValidateGeometry scales by the unit factor and bounds to plus or
        /// minus MaxAbsoluteGeometryMm, with negatives allowed.
        /// </summary>
        private static readonly string[] GeometryNames =
        {
            StringTable.Text19(), StringTable.Text20(), StringTable.Text21(),
            StringTable.Text22(), StringTable.Text27(), StringTable.Text28()
        };

        /// <summary>
        /// Segment properties that must be zero or more. They are compared as given, without the
        /// unit scale.
        /// </summary>
        private static readonly string[] NonNegativeNames =
        {
            StringTable.Text240(), StringTable.Text23(), StringTable.Text26(),
            StringTable.Text25(), StringTable.Text241(), StringTable.Text242(),
            StringTable.Text243(), StringTable.Text244(), StringTable.Text245()
        };

        /// <summary>
        /// Applied to coordinates and segment geometry when the holder's Text205 equals Text46,
        /// ignoring case. For example, a coordinate of 30000 becomes 7937.5 mm and passes, while
        /// 40000 becomes about 10583.3 mm and fails the bound.
        /// </summary>
        private const double MillimetersPerPixel = 0.26458333333333334;

        /// <summary>
        /// Exact membership tests for callers elsewhere. No first-letter renaming is applied, so a
        /// lowercase-first name returns false.
        /// </summary>
        internal static bool IsRootName(string name)
        {
            return RootNames.Contains(name);
        }

        internal static bool IsPageName(string name)
        {
            return PageNames.Contains(name);
        }

        internal static bool IsValueName(string name)
        {
            return ValueNames.Contains(name);
        }

        internal static bool IsAttributeName(string name)
        {
            return AttributeNames.Contains(name);
        }

        /// <summary>
        /// Returns either the input minus any byte order mark, when nothing needs changing, or a
        /// newly serialized document. Invalid JSON surfaces from the parsers as JsonException;
        /// renaming clashes surface as InvalidDataException.
        /// </summary>
        internal static byte[] NormalizeJson(byte[] contentBytes)
        {
            // Bytes EF BB BF are the UTF-8 byte order mark. Dropping them here means both the
            // unchanged return and the rebuilt output come back without it.
            if (contentBytes.Length >= 3 &&
                contentBytes[0] == 239 && //239="0xEF” hex
                contentBytes[1] == 187 && //187="0xBB" hex
                contentBytes[2] == 191)   //191="0xBF" hex
            {
                contentBytes = contentBytes.Skip(3).ToArray();
            }

            // A read-only parse runs first, so documents needing no change are handed back without
            // building a mutable tree. A root that is not an object is also passed back as is.
            using (JsonDocument firstDocument = JsonDocument.Parse(contentBytes))
            {
                if (firstDocument.RootElement.ValueKind != JsonValueKind.Object ||
                    !HasRootShape(firstDocument.RootElement))
                {
                    return contentBytes;
                }
            }

            JsonObject previewJson;
            try
            {
                previewJson = JsonNode.Parse(contentBytes).AsObject();
                // Reading Count makes the lazily parsed object build its property table here,
                // inside the try. An ArgumentException raised while building it, such as for a
                // repeated key, is therefore turned into InvalidDataException.
                _ = previewJson.Count;
            }
            catch (ArgumentException exception)
            {
                throw new InvalidDataException(
                    StringTable.Text163(), exception);
            }

            // Root keys are renamed before Text35 is looked up, so a key that only needs its first
            // letter upper-cased to become Text35 is found by the steps below.
            NormalizeProperties(previewJson, RootNames, StringTable.Text164());

            // A numeric Text35 is replaced by a string holding its JSON text, so 3 becomes "3".
            // ValidateDocument requires this string form.
            if (previewJson[StringTable.Text35()] is JsonValue versionValue &&
                versionValue.GetValueKind() == JsonValueKind.Number)
            {
                previewJson[StringTable.Text35()] = versionValue.ToJsonString();
            }

            if (!previewJson.ContainsKey(StringTable.Text35()))
            {
                // To place the new key at a chosen position, every property is snapshotted,
                // removed and re-added in its original order, with the default slotted in among
                // them.
                List<KeyValuePair<string, JsonNode>> properties = previewJson.ToList();
                foreach (KeyValuePair<string, JsonNode> property in properties)
                {
                    previewJson.Remove(property.Key);
                }

                bool versionInserted = false;
                foreach (KeyValuePair<string, JsonNode> property in properties)
                {
                    // The default goes just before the first key other than Text165. Keys
                    // [Text165, Text169] become [Text165, Text35, Text169], while [Text169,
                    // Text165] become [Text35, Text169, Text165].
                    if (!versionInserted && property.Key != StringTable.Text165())
                    {
                        previewJson[StringTable.Text35()] = StringTable.Text166();
                        versionInserted = true;
                    }

                    previewJson[property.Key] = property.Value;
                }

                // Reached when the object was empty or held only Text165; the default is then
                // appended last.
                if (!versionInserted)
                {
                    previewJson[StringTable.Text35()] = StringTable.Text166();
                }
            }

            // The root Text167 object is renamed against ReportJsonValidator's document-property
            // test, and each object in its Text39 array against its object-property test.
            if (previewJson[StringTable.Text167()] is JsonObject jPreview)
            {
                NormalizeProperties(jPreview, StringTable.Text168());
            }

            if (previewJson[StringTable.Text169()] is JsonArray pagesPreview)
            {
                for (int pageIndex = 0; pageIndex < pagesPreview.Count; pageIndex++)
                {
                    // Non-object entries are left as they are here; ValidatePage is where they get
                    // rejected.
                    if (pagesPreview[pageIndex] is not JsonObject pageObject)
                    {
                        continue;
                    }

                    // This prefix, Text170 plus the page index plus Text54, starts every error
                    // raised for this page, so the message points at the page's position.
                    string context =
                        StringTable.Text170() + pageIndex + StringTable.Text54();

                    NormalizeProperties(pageObject, PageNames, context);

                    if (pageObject[StringTable.Text167()] is JsonObject pageAttributes)
                    {
                        NormalizeProperties(
                            pageAttributes,
                            context + StringTable.Text171());
                    }

                    // Each of the three arrays may be missing or not an array;
                    // NormalizeNamedPropertyArray then leaves the page unchanged.
                    NormalizeNamedPropertyArray(
                        pageObject[StringTable.Text172()], ValueNames,
                        context + StringTable.Text173());

                    NormalizeNamedPropertyArray(
                        pageObject[StringTable.Text174()], AttributeNames,
                        context + StringTable.Text175());

                    NormalizeNamedPropertyArray(
                        pageObject[StringTable.Text176()], SharedAttributeNames,
                        context + StringTable.Text177());
                }
            }

            // The whole tree is serialized again, so the input's whitespace and formatting are not
            // kept, even in parts that needed no renaming.
            return System.Text.Encoding.UTF8.GetBytes(previewJson.ToJsonString());
        }

        /// <summary>
        /// Returns true at the first sign that NormalizeJson would change something. It checks, in
        /// order: a missing or numeric Text35, renamable root keys, the root Text167 holder, and
        /// then each page, its Text167 holder and its three named arrays.
        /// </summary>
        private static bool HasRootShape(JsonElement root)
        {
            if (!root.TryGetProperty(StringTable.Text35(), out var version) ||
                version.ValueKind == JsonValueKind.Number)
            {
                return true;
            }

            if (HasRenamableKey(root, RootNames))
            {
                return true;
            }

            if (root.TryGetProperty(StringTable.Text167(), out var jElement) &&
                HasAttributeHolderShape(jElement))
            {
                return true;
            }

            // Without a Text169 array there are no pages to inspect, so false here means
            // NormalizeJson returns the input untouched.
            if (!root.TryGetProperty(StringTable.Text169(), out var pages) ||
                pages.ValueKind != JsonValueKind.Array)
            {
                return false;
            }

            foreach (JsonElement page in pages.EnumerateArray())
            {
                if (page.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                if (HasRenamableKey(page, PageNames))
                {
                    return true;
                }

                if (page.TryGetProperty(StringTable.Text167(), out var attributes) &&
                    HasAttributeHolderShape(attributes))
                {
                    return true;
                }

                // Pairs each page array with its name set, the same pairs NormalizeJson later
                // passes to NormalizeNamedPropertyArray.
                var propertyArrays = new (string Name, HashSet<string> Known)[]
                {
                    (StringTable.Text172(), ValueNames),
                    (StringTable.Text174(), AttributeNames),
                    (StringTable.Text176(), SharedAttributeNames)
                };

                foreach (var propertyArray in propertyArrays)
                {
                    if (page.TryGetProperty(
                            propertyArray.Name,
                            out var properties) &&
                        properties.ValueKind == JsonValueKind.Array)
                    {
                        foreach (JsonElement property in
                                 properties.EnumerateArray())
                        {
                            if (property.ValueKind ==
                                    JsonValueKind.Object &&
                                HasRenamableKey(property, propertyArray.Known))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Repeats the tests that NormalizeProperties(JsonObject, string) acts on. It looks for
        /// renamable keys on the holder, using HasDocumentProperty, or on any object in its Text39
        /// array, using HasObjectProperty. A non-object element yields false.
        /// </summary>
        private static bool HasAttributeHolderShape(JsonElement element)
        {
            if (element.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            if (HasRenamableKey(
                    element,
                    ReportJsonValidator.HasDocumentProperty))
            {
                return true;
            }

            if (element.TryGetProperty(StringTable.Text39(), out var attributes) &&
                attributes.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement attribute in attributes.EnumerateArray())
                {
                    if (attribute.ValueKind == JsonValueKind.Object &&
                        HasRenamableKey(
                            attribute,
                            ReportJsonValidator.HasObjectProperty))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool HasRenamableKey(
            JsonElement element,
            HashSet<string> knownNames)
        {
            return HasRenamableKey(element, knownNames.Contains);
        }

        /// <summary>
        /// True only if some key is not already known but becomes known after GetKnownName. Keys
        /// already known are never counted, so a document already in canonical form yields false.
        /// </summary>
        private static bool HasRenamableKey(
            JsonElement element,
            Func<string, bool> isKnown)
        {
            if (element.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (!isKnown(property.Name) &&
                    GetKnownName(property.Name, isKnown) != null)
                {
                    return true;
                }
            }

            return false;
        }

        private static string GetKnownName(
            string actualName,
            Func<string, bool> isKnown)
        {
            // Only the first character is upper-cased, with the invariant culture: "abc" becomes
            // "Abc" and "aBC" becomes "ABC". An empty name stays empty.
            string normalizedName = actualName.Length == 0
                ? actualName
                : char.ToUpperInvariant(actualName[0]) +
                    actualName.Substring(1);
            // The candidate is returned only if isKnown accepts it; otherwise null, which callers
            // treat as "leave the key as it is".
            return isKnown(normalizedName)
                ? normalizedName
                : null;
        }

        /// <summary>
        /// Renames a Text167 holder and the objects in its Text39 array. Each array entry's context
        /// gets Text53, its index and Text54 appended, so errors name the entry's position.
        /// </summary>
        private static void NormalizeProperties(
            JsonObject properties,
            string context)
        {
            NormalizeProperties(properties, ReportJsonValidator.HasDocumentProperty, context);

            if (properties[StringTable.Text39()] is JsonArray attributes)
            {
                for (int index = 0; index < attributes.Count; index++)
                {
                    if (attributes[index] is JsonObject attribute)
                    {
                        NormalizeProperties(
                            attribute,
                            ReportJsonValidator.HasObjectProperty,
                            context + $"{StringTable.Text53()}{index}{StringTable.Text54()}");
                    }
                }
            }
        }

        /// <summary>
        /// Input that is not an array, including null, is ignored, as are non-object entries. Each
        /// object entry is renamed against knownNames with Text178, its index and Text54 appended
        /// to the context.
        /// </summary>
        private static void NormalizeNamedPropertyArray(
            JsonNode items,
            HashSet<string> knownNames,
            string context)
        {
            if (items is not JsonArray properties)
            {
                return;
            }

            for (int index = 0; index < properties.Count; index++)
            {
                if (properties[index] is JsonObject property)
                {
                    NormalizeProperties(
                        property,
                        knownNames,
                        context + StringTable.Text178() + index + StringTable.Text54());
                }
            }
        }

        private static void NormalizeProperties(
            JsonObject properties,
            HashSet<string> knownNames,
            string context)
        {
            NormalizeProperties(
                properties,
                knownNames.Contains,
                context);
        }

        /// <summary>
        /// Core rename step shared by every overload. Keys that are known keep their name, keys
        /// that become known by upper-casing their first letter are renamed, and all other keys
        /// pass through unchanged, in the original order.
        /// </summary>
        private static void NormalizeProperties(
            JsonObject properties,
            Func<string, bool> isKnown,
            string context)
        {
            // This early exit leaves the object, including its key order, untouched when nothing
            // would be renamed.
            if (properties.Any(property =>
                    !isKnown(property.Key) &&
                    GetKnownName(property.Key, isKnown) != null) == false)
            {
                return;
            }

            // Every key is removed first, so the ContainsKey check below sees only keys already
            // re-added in this loop.
            List<KeyValuePair<string, JsonNode>> originalProperties = properties.ToList();
            foreach (KeyValuePair<string, JsonNode> property in originalProperties)
            {
                properties.Remove(property.Key);
            }

            foreach (KeyValuePair<string, JsonNode> property in originalProperties)
            {
                string normalizedName = isKnown(property.Key)
                    ? property.Key
                    : GetKnownName(property.Key, isKnown) ?? property.Key;

                // A clash means two input keys map to one name, such as "abc" and "Abc" when "Abc"
                // is known. Whichever of them comes second throws.
                if (properties.ContainsKey(normalizedName))
                {
                    ThrowContractViolation(
                        context + StringTable.Text2() + property.Key,
                        StringTable.Text179() + normalizedName + StringTable.Text180());
                }

                properties[normalizedName] = property.Value;
            }
        }

        public static void ValidateBytes(ReadOnlySpan<byte> contentBytes)
        {
            // Copies the span into an array because ValidateDocument works on byte[]; the copy is
            // made on every call.
            ValidateDocument(contentBytes.ToArray());
        }

        /// <summary>
        /// Fails fast with InvalidDataException on the first broken rule; malformed JSON fails
        /// earlier, inside JsonDocument.Parse. The context strings passed down build the path shown
        /// in each message.
        /// </summary>
        internal static void ValidateDocument(byte[] contentBytes)
        {
            using var document = JsonDocument.Parse(contentBytes);
            var root = document.RootElement;

            RequireObject(
                root,
                JsonValueKind.Object,
                StringTable.Text164(),
                StringTable.Text181());

            // Checks presence only; a null Text35 or Text169 passes here and is caught by the kind
            // checks further down.
            RequireRequired(
                root,
                StringTable.Text164(),
                StringTable.Text35(),
                StringTable.Text169());

            // Text165 is optional, but when present it must be a string equal to Text184.
            if (root.TryGetProperty(StringTable.Text165(), out var align))
            {
                RequireObject(
                    align,
                    JsonValueKind.String,
                    StringTable.Text182(),
                    StringTable.Text183());

                if (align.GetString() != StringTable.Text184())
                {
                    ThrowContractViolation(StringTable.Text182(), StringTable.Text185());
                }
            }

            // Must run before the pattern test: it guarantees Text35 is a string, so GetString
            // below cannot fail on another kind.
            RequireNonBlankString(
                root.GetProperty(StringTable.Text35()),
                StringTable.Text186());

            if (!VersionPattern.IsMatch(root.GetProperty(StringTable.Text35()).GetString()))
            {
                ThrowContractViolation(StringTable.Text186(), StringTable.Text187());
            }

            // A null Text167 counts as absent. The holder goes through ReportJsonValidator first,
            // then through the geometry bounds here.
            if (root.TryGetProperty(StringTable.Text167(), out var jElement) &&
                jElement.ValueKind != JsonValueKind.Null)
            {
                ReportJsonValidator.ValidateDocumentElement(jElement, StringTable.Text168());
                ValidateGeometry(jElement, StringTable.Text168());
            }

            var pages = root.GetProperty(StringTable.Text169());
            RequireObject(
                pages,
                JsonValueKind.Array,
                StringTable.Text188(),
                StringTable.Text189());

            // An empty Text169 array is rejected, so at least one page is required.
            if (pages.GetArrayLength() == 0)
            {
                ThrowContractViolation(StringTable.Text188(), StringTable.Text190());
            }

            // Increments after use, so the first page is reported as index 0.
            int pageIndex = 0;
            foreach (JsonElement page in pages.EnumerateArray())
            {
                ValidatePage(
                    page,
                    StringTable.Text170() + pageIndex++ + StringTable.Text54());
            }
        }

        private static void ValidatePage(JsonElement page, string context)
        {
            RequireObject(page, JsonValueKind.Object, context, StringTable.Text181());
            RequireRequired(page, context, StringTable.Text191(), StringTable.Text172(), StringTable.Text174());

            // A page's Text191 must be an Int32 of at least 1, whereas value and attribute entries
            // allow 0.
            RequireInt(
                page.GetProperty(StringTable.Text191()),
                context + StringTable.Text192(),
                1);

            // Like the root holder, a null Text167 on a page is skipped.
            if (page.TryGetProperty(StringTable.Text167(), out var jElement) &&
                jElement.ValueKind != JsonValueKind.Null)
            {
                ReportJsonValidator.ValidateDocumentElement(jElement, context + StringTable.Text171());
                ValidateGeometry(jElement, context + StringTable.Text171());
            }

            var values = page.GetProperty(StringTable.Text172());
            RequireObject(
                values,
                JsonValueKind.Array,
                context + StringTable.Text173(),
                StringTable.Text189());

            int valueIndex = 0;
            foreach (JsonElement value in values.EnumerateArray())
            {
                ValidateValue(
                    value,
                    context + StringTable.Text193() + valueIndex++ + StringTable.Text54());
            }

            var attributes = page.GetProperty(StringTable.Text174());
            RequireObject(
                attributes,
                JsonValueKind.Array,
                context + StringTable.Text175(),
                StringTable.Text189());

            int attributeIndex = 0;
            foreach (JsonElement attribute in attributes.EnumerateArray())
            {
                ValidateAttribute(
                    attribute,
                    context + StringTable.Text194() + attributeIndex++ + StringTable.Text54());
            }

            // Shared attributes are optional on a page.
            if (page.TryGetProperty(StringTable.Text176(), out var sharedAttributes))
            {
                RequireObject(
                    sharedAttributes,
                    JsonValueKind.Array,
                    context + StringTable.Text177(),
                    StringTable.Text189());

                // Each entry must be an object, carry only SharedAttributeNames keys and have all
                // three of them.
                foreach (JsonElement sharedAttribute in
                         sharedAttributes.EnumerateArray())
                {
                    RequireObject(
                        sharedAttribute,
                        JsonValueKind.Object,
                        context + StringTable.Text195(),
                        StringTable.Text181());

                    // The only place unknown keys are rejected; value and attribute entries may
                    // carry extra keys.
                    RequireKnown(
                        sharedAttribute,
                        SharedAttributeNames,
                        context + StringTable.Text195());

                    RequireRequired(
                        sharedAttribute,
                        context + StringTable.Text195(),
                        StringTable.Text196(),
                        StringTable.Text61(),
                        StringTable.Text172());

                    RequireNonBlankString(
                        sharedAttribute.GetProperty(StringTable.Text61()),
                        context + StringTable.Text197());

                    // This reads Text196 only after RequireRequired has ensured it exists. The
                    // value must then be exactly one of Text198, Text199 or Text200.
                    string alignment = sharedAttribute
                        .GetProperty(StringTable.Text196()).GetString();

                    if (alignment != StringTable.Text198() &&
                        alignment != StringTable.Text199() &&
                        alignment != StringTable.Text200())
                    {
                        ThrowContractViolation(
                            context + StringTable.Text201(),
                            StringTable.Text202());
                    }

                    // Text172 here is an object whose every property value must be a string. An
                    // empty object passes.
                    RequireObject(
                        sharedAttribute.GetProperty(StringTable.Text172()),
                        JsonValueKind.Object,
                        context + StringTable.Text203(),
                        StringTable.Text181());

                    foreach (JsonProperty formatProperty in
                             sharedAttribute.GetProperty(StringTable.Text172())
                                 .EnumerateObject())
                    {
                        RequireObject(
                            formatProperty.Value,
                            JsonValueKind.String,
                            context + StringTable.Text204() +
                            formatProperty.Name,
                            StringTable.Text183());
                    }
                }
            }
        }

        private static void ValidateGeometry(JsonElement value, string context)
        {
            // The default of 1 leaves values as given; only the Text46 unit switches to the pixel
            // factor.
            double valueScale = 1d;
            if (value.TryGetProperty(StringTable.Text205(), out var sourceUnitJElement) &&
                sourceUnitJElement.ValueKind == JsonValueKind.String &&
                string.Equals(sourceUnitJElement.GetString(), StringTable.Text46(), StringComparison.OrdinalIgnoreCase))
            {
                valueScale = MillimetersPerPixel;
            }

            // Width bounds apply only when Text206 is the integer 12. They are checked unscaled
            // and must be above zero and at most MaxAbsoluteGeometryMm, so 0 fails and 10000
            // passes.
            if (value.TryGetProperty(StringTable.Text206(), out var versionJElement) &&
                versionJElement.TryGetInt32(out int schemaVersion) &&
                schemaVersion == 12)
            {
                foreach (string width in new[] { StringTable.Text11(), StringTable.Text12() })
                {
                    if (value.TryGetProperty(width, out var widthValue))
                    {
                        if (widthValue.GetDouble() <= 0d ||
                            widthValue.GetDouble() > MaxAbsoluteGeometryMm)
                        {
                            ThrowContractViolation(
                                context + StringTable.Text2() + width,
                                StringTable.Text207() + MaxAbsoluteGeometryMm + StringTable.Text208());
                        }
                    }
                }
            }

            // Each coordinate is scaled before the bound check. A name ending with Text21 or
            // Text22 may be negative; every other coordinate must be zero or more.
            foreach (string coordinate in
                     new[] { StringTable.Text15(), StringTable.Text16(), StringTable.Text17(), StringTable.Text18() })
            {
                if (value.TryGetProperty(coordinate, out var coordinateValue))
                {
                    ValidateMillimeters(
                        coordinateValue.GetDouble() * valueScale,
                        context + StringTable.Text2() + coordinate,
                        !coordinate.EndsWith(StringTable.Text21(), StringComparison.Ordinal) &&
                        !coordinate.EndsWith(StringTable.Text22(), StringComparison.Ordinal));
                }
            }

            // Without Text39 there are no segments to check.
            if (!value.TryGetProperty(StringTable.Text39(), out var segments))
            {
                return;
            }

            int segmentIndex = 0;
            foreach (JsonElement segment in segments.EnumerateArray())
            {
                string segmentContext =
                    context + $"{StringTable.Text53()}{segmentIndex++}{StringTable.Text54()}";

                // Geometry names are scaled and bounded but may be negative, which is why true is
                // passed for canBeNegative.
                foreach (string geometry in GeometryNames)
                {
                    if (segment.TryGetProperty(geometry, out var geometryValue))
                    {
                        ValidateMillimeters(
                            geometryValue.GetDouble() * valueScale,
                            segmentContext + StringTable.Text2() + geometry,
                            true);
                    }
                }

                // Non-negative names are compared raw, so the unit scale never changes whether
                // they pass.
                foreach (string nonNegative in NonNegativeNames)
                {
                    if (segment.TryGetProperty(nonNegative, out var nonNegativeValue) &&
                        nonNegativeValue.GetDouble() < 0d)
                    {
                        ThrowContractViolation(
                            segmentContext + StringTable.Text2() + nonNegative,
                            StringTable.Text209());
                    }
                }
            }
        }

        /// <summary>
        /// The magnitude test runs first, so -20000 fails on the bound even where negatives are
        /// allowed. Exactly 10000 passes because the test is strictly greater.
        /// </summary>
        private static void ValidateMillimeters(
            double millimeters,
            string context,
            bool canBeNegative)
        {
            if (Math.Abs(millimeters) > MaxAbsoluteGeometryMm)
            {
                ThrowContractViolation(
                    context,
                    StringTable.Text210() + MaxAbsoluteGeometryMm + StringTable.Text211());
            }

            if (!canBeNegative && millimeters < 0d)
            {
                ThrowContractViolation(
                    context,
                    StringTable.Text209());
            }
        }

        /// <summary>
        /// Requires Text61, Text196, Text191 and Text212. Both strings must be non-blank and
        /// Text191 must be an Int32 of at least 0.
        /// </summary>
        private static void ValidateValue(JsonElement value, string context)
        {
            RequireObject(value, JsonValueKind.Object, context, StringTable.Text181());
            RequireRequired(
                value,
                context,
                StringTable.Text61(),
                StringTable.Text196(),
                StringTable.Text191(),
                StringTable.Text212());

            RequireNonBlankString(
                value.GetProperty(StringTable.Text61()),
                context + StringTable.Text213());

            RequireNonBlankString(
                value.GetProperty(StringTable.Text196()),
                context + StringTable.Text214());

            RequireInt(
                value.GetProperty(StringTable.Text191()),
                context + StringTable.Text192(),
                0);

            // For these optional integers, absent or null is accepted; anything else must be an
            // Int32 of at least 0.
            RequireOptionalInt(value, StringTable.Text215(), context, 0);
            RequireOptionalInt(value, StringTable.Text216(), context, 0);

            // Text212 must be a JSON boolean; the kind array accepts either literal.
            RequireObject(
                value.GetProperty(StringTable.Text212()),
                new[] { JsonValueKind.True, JsonValueKind.False },
                context + StringTable.Text217(),
                StringTable.Text218());

            // Text219 may be absent, null or a string; any other kind fails.
            if (value.TryGetProperty(StringTable.Text219(), out var format) &&
                format.ValueKind != JsonValueKind.String &&
                format.ValueKind != JsonValueKind.Null)
            {
                ThrowContractViolation(
                    context + StringTable.Text220(),
                    StringTable.Text221());
            }
        }

        /// <summary>
        /// Attribute entries follow rules close to those for values, with extra conditions on
        /// Text222, Text224 and the paired Text215 and Text216.
        /// </summary>
        private static void ValidateAttribute(
            JsonElement attribute,
            string context)
        {
            RequireObject(
                attribute,
                JsonValueKind.Object,
                context,
                StringTable.Text181());

            RequireRequired(
                attribute,
                context,
                StringTable.Text61(),
                StringTable.Text191(),
                StringTable.Text172());

            RequireNonBlankString(
                attribute.GetProperty(StringTable.Text61()),
                context + StringTable.Text213());

            // When Text222 is the string Text223, Text196 becomes optional. In every other case,
            // including a non-string Text222, Text196 must be present and non-blank.
            bool hasAttributeType =
                attribute.TryGetProperty(StringTable.Text222(), out var attributeType) &&
                attributeType.ValueKind == JsonValueKind.String &&
                attributeType.GetString() == StringTable.Text223();

            if (!hasAttributeType)
            {
                RequireRequired(
                    attribute,
                    context,
                    StringTable.Text196());
            }

            if (!hasAttributeType)
            {
                RequireNonBlankString(
                    attribute.GetProperty(StringTable.Text196()),
                    context + StringTable.Text214());
            }

            // Unlike Text219 on values, Text224 rejects null too: any present non-string kind
            // fails.
            if (attribute.TryGetProperty(StringTable.Text224(), out var iconName) &&
                iconName.ValueKind != JsonValueKind.String)
            {
                ThrowContractViolation(
                    context + StringTable.Text225(),
                    StringTable.Text226());
            }

            RequireInt(
                attribute.GetProperty(StringTable.Text191()),
                context + StringTable.Text192(),
                0);

            RequireOptionalInt(attribute, StringTable.Text215(), context, 0);
            RequireOptionalInt(attribute, StringTable.Text216(), context, 0);

            // Text215 and Text216 must both be set or both be absent or null. For example, Text215
            // = 2 with Text216 null throws.
            if (HasValue(StringTable.Text215()) != HasValue(StringTable.Text216()))
            {
                ThrowContractViolation(
                    context,
                    StringTable.Text227());
            }

            JsonElement values = attribute.GetProperty(StringTable.Text172());
            RequireObject(
                values,
                JsonValueKind.Object,
                context + StringTable.Text173(),
                StringTable.Text181());

            // Every property of Text172 must be a string; an empty object passes.
            foreach (JsonProperty property in values.EnumerateObject())
            {
                if (property.Value.ValueKind != JsonValueKind.String)
                {
                    ThrowContractViolation(
                        context + StringTable.Text228() + property.Name,
                        StringTable.Text226());
                }
            }

            // Null counts as absent here, matching RequireOptionalInt.
            bool HasValue(string name)
            {
                return attribute.TryGetProperty(name, out var property) &&
                       property.ValueKind != JsonValueKind.Null;
            }
        }

        /// <summary>
        /// Expects an object; the only caller checks that first, since EnumerateObject throws on
        /// other kinds.
        /// </summary>
        private static void RequireKnown(
            JsonElement element,
            HashSet<string> knownNames,
            string context)
        {
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (!knownNames.Contains(property.Name))
                {
                    ThrowContractViolation(
                        context + StringTable.Text2() + property.Name,
                        StringTable.Text229());
                }
            }
        }

        /// <summary>
        /// Checks presence only, in the given order, and reports the first missing name. A property
        /// set to null still counts as present.
        /// </summary>
        private static void RequireRequired(
            JsonElement element,
            string context,
            params string[] names)
        {
            foreach (string requiredName in names)
            {
                if (!element.TryGetProperty(
                        requiredName,
                        out _))
                {
                    ThrowContractViolation(
                        context,
                        StringTable.Text230() +
                        requiredName +
                        StringTable.Text231());
                }
            }
        }

        /// <summary>
        /// Rejects non-strings, including null, as well as strings that are empty or whitespace
        /// only.
        /// </summary>
        private static void RequireNonBlankString(JsonElement value, string context)
        {
            if (value.ValueKind != JsonValueKind.String ||
                string.IsNullOrWhiteSpace(value.GetString()))
            {
                ThrowContractViolation(context, StringTable.Text232());
            }
        }

        /// <summary>
        /// Absent or null passes. Otherwise the value goes to RequireInt, with Text2 and the
        /// property name added to the context.
        /// </summary>
        private static void RequireOptionalInt(
            JsonElement element,
            string propertyName,
            string context,
            int minimum)
        {
            if (element.TryGetProperty(propertyName, out var value) &&
                value.ValueKind != JsonValueKind.Null)
            {
                RequireInt(
                    value,
                    context + StringTable.Text2() + propertyName,
                    minimum);
            }
        }

        /// <summary>
        /// Needs a number that fits in Int32 with no fraction and is at least minimum. With minimum
        /// 1, both 0 and 1.5 fail and 3 passes. The message starts with the minimum.
        /// </summary>
        private static void RequireInt(
            JsonElement value,
            string context,
            int minimum)
        {
            if (value.ValueKind != JsonValueKind.Number ||
                !value.TryGetInt32(out int integer) ||
                integer < minimum)
            {
                ThrowContractViolation(
                    context,
                    minimum + StringTable.Text233());
            }
        }

        /// <summary>
        /// Checks an element's kind against a single expected kind. It is used for strings and
        /// arrays as well as objects.
        /// </summary>
        private static void RequireObject(
            JsonElement value,
            JsonValueKind expectedKind,
            string context,
            string requirement)
        {
            RequireObject(
                value,
                new[] { expectedKind },
                context,
                requirement);
        }

        /// <summary>
        /// Passes when the element's kind is any of expectedKinds; otherwise the requirement text
        /// is reported with Text234 appended.
        /// </summary>
        private static void RequireObject(
            JsonElement value,
            JsonValueKind[] expectedKinds,
            string context,
            string requirement)
        {
            if (!expectedKinds.Contains(value.ValueKind))
            {
                ThrowContractViolation(
                    context,
                    requirement + StringTable.Text234());
            }
        }

        /// <summary>
        /// Never returns: every call ends in InvalidDataException, so callers do not return or
        /// branch after calling it.
        /// </summary>
        private static void ThrowContractViolation(string context, string violation)
        {
            throw new InvalidDataException(
                StringTable.Text235() + context +
                StringTable.Text236() + violation + StringTable.Text142());
        }
    }
}
