/*
 * Checks a JSON report definition against the public settable properties of ReportDocument and
 * ReportObject, which are read by reflection once into static lookup tables. ValidateDocument
 * parses the text and hands the root to ValidateDocumentElement, which checks required members and
 * value kinds, walks each Objects entry with the object tables, and then rejects a Version string
 * newer than supported. Each failure throws InvalidDataException through Invalid with a slash path
 * to the offending value, so checking stops at the first problem. Property names not in the tables
 * are ignored.
 */
using System.Reflection;
using System.Text.Json;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Services;

namespace ReportImages;

internal static class ReportJsonValidator
{
    /// <summary>
    /// The document table adds PaperWidth and PaperHeight as numbers on top of the reflected
    /// properties.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Type> DocumentProperties = BuildDocumentProperties();
    private static readonly IReadOnlyDictionary<string, Type> ObjectProperties = BuildProperties(typeof(ReportObject));
    private static readonly string[] RequiredDocumentProperties =
    {
        "Version",
        nameof(ReportDocument.Title),
        nameof(ReportDocument.CustomWidthMm),
        nameof(ReportDocument.Objects)
    };
    private static readonly string[] RequiredObjectProperties =
    {
        nameof(ReportObject.Name),
        nameof(ReportObject.Kind),
        nameof(ReportObject.X),
        nameof(ReportObject.Y),
        nameof(ReportObject.Width),
        nameof(ReportObject.Height)
    };

    /// <summary>
    /// Lookups use ordinal keys, so "title" does not match "Title".
    /// </summary>
    internal static bool HasDocumentProperty(string name)
    {
        return DocumentProperties.ContainsKey(name);
    }

    internal static bool HasObjectProperty(string name)
    {
        return ObjectProperties.ContainsKey(name);
    }

    public static void ValidateDocument(string json)
    {
        // Malformed JSON text throws from Parse before any path-based check runs; disposing the
        // document releases its parse buffers.
        using var document = JsonDocument.Parse(json);
        ValidateDocumentElement(document.RootElement, "/");
    }

    internal static void ValidateDocumentElement(JsonElement element, string path)
    {
        // Invalid throws, so a non-object root never reaches ValidateObject, whose TryGetProperty
        // calls need an object.
        if (element.ValueKind != JsonValueKind.Object)
        {
            Invalid(path, "コレクション項目はオブジェクトである必要があります。");
        }

        ValidateObject(element, DocumentProperties, RequiredDocumentProperties, path, isReportObject: false);
        // A string Version that IsNewerThanSupported finds newer is rejected here; non-string or absent
        // values pass this check, though a missing Version already failed the required check.
        if (element.TryGetProperty("Version", out var versionElement)
            && versionElement.ValueKind == JsonValueKind.String
            && JsonDesignStore.IsNewerThanSupported(versionElement.GetString()))
        {
            Invalid(path + "/Version", "サポートされていないバージョン '" + versionElement.GetString() + "' です。");
        }
    }

    private static void ValidateObject(
        JsonElement element,
        IReadOnlyDictionary<string, Type> properties,
        string[] requiredProperties,
        string path,
        bool isReportObject)
    {
        // Presence is checked before types, so a missing member is reported ahead of a wrongly
        // typed one; a member present with a JSON null passes here but fails ValidateValue if its
        // name is known.
        foreach (var requiredProperty in requiredProperties)
        {
            if (!element.TryGetProperty(requiredProperty, out _))
            {
                Invalid(path, $"必須プロパティ '{requiredProperty}' がありません。");
            }
        }

        foreach (var property in element.EnumerateObject())
        {
            var propertyPath = path + "/" + property.Name;
            // Unknown names are skipped, so extra members are accepted.
            if (!properties.TryGetValue(property.Name, out var expectedType))
            {
                continue;
            }

            ValidateValue(property.Value, expectedType, propertyPath);
            // Only the document level recurses into Objects; ValidateValue has already confirmed
            // an array, which EnumerateArray needs.
            if (!isReportObject
                && string.Equals(property.Name, nameof(ReportDocument.Objects), StringComparison.Ordinal))
            {
                var index = 0;
                foreach (var child in property.Value.EnumerateArray())
                {
                    // At the root the path is "/", so the third entry is reported as
                    // "//Objects[2]".
                    var childPath = $"{propertyPath}[{index++}]";
                    if (child.ValueKind != JsonValueKind.Object)
                    {
                        Invalid(childPath, "コレクション項目はオブジェクトである必要があります。");
                    }

                    ValidateObject(child, ObjectProperties, RequiredObjectProperties, childPath, isReportObject: true);
                }
            }
        }
    }

    private static void ValidateValue(JsonElement value, Type expectedType, string path)
    {
        // Since && binds tighter than ||, each line is one alternative pairing a CLR type with the
        // JSON kinds it accepts. Numbers must be finite for double fields, and int fields reject
        // values such as 2.5 or 3000000000 that TryGetInt32 cannot hold.
        var valid = expectedType == typeof(string) && value.ValueKind == JsonValueKind.String
            || expectedType == typeof(bool) && value.ValueKind is JsonValueKind.True or JsonValueKind.False
            || expectedType == typeof(double) && value.ValueKind == JsonValueKind.Number
                && value.TryGetDouble(out var number) && double.IsFinite(number)
            || expectedType == typeof(int) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out _)
            || expectedType == typeof(List<ReportObject>) && value.ValueKind == JsonValueKind.Array
            || expectedType == typeof(Dictionary<string, JsonElement>) && value.ValueKind == JsonValueKind.Object
            || expectedType.IsEnum && IsValidEnum(value, expectedType);

        if (!valid)
        {
            Invalid(path, $"値の種類が不正です。{DescribeExpectedType(expectedType)}が必要です。");
        }
    }

    private static bool IsValidEnum(JsonElement value, Type enumType)
    {
        // Enums must be written as numbers; a name such as "Text" is rejected, as is any integer
        // that is not a declared member.
        return value.ValueKind == JsonValueKind.Number
            && value.TryGetInt32(out var number)
            && Enum.IsDefined(enumType, number);
    }

    /// <summary>
    /// Types with no case here, such as the dictionary type, fall through to the generic wording at
    /// the end.
    /// </summary>
    private static string DescribeExpectedType(Type type)
    {
        if (type == typeof(string))
        {
            return "文字列";
        }

        if (type == typeof(bool))
        {
            return "ブール値";
        }

        if (type == typeof(double))
        {
            return "有限の数値";
        }

        if (type == typeof(int))
        {
            return "整数";
        }

        if (type == typeof(List<ReportObject>))
        {
            return "オブジェクト配列";
        }

        if (type.IsEnum)
        {
            return type.Name + "（定義済みの列挙値）";
        }

        return "JSON値";
    }

    private static IReadOnlyDictionary<string, Type> BuildProperties(Type type)
    {
        // Only public instance properties with a public setter count, so read-only properties are
        // treated as unknown names and skipped.
        return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(property => property.SetMethod?.IsPublic == true)
            .ToDictionary(property => property.Name, property => property.PropertyType, StringComparer.Ordinal);
    }

    private static IReadOnlyDictionary<string, Type> BuildDocumentProperties()
    {
        // The reflected table is copied into a mutable dictionary so the two paper entries can be
        // added; indexer assignment overwrites any same-named reflected entry.
        var properties = BuildProperties(typeof(ReportDocument))
            .ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.Ordinal);
        properties["PaperWidth"] = typeof(double);
        properties["PaperHeight"] = typeof(double);
        return properties;
    }

    private static void Invalid(string path, string message)
    {
        // Never returns, which lets callers go on after a failed check as if it had passed.
        throw new InvalidDataException($"Invalid JSON report definition at {path}: {message}");
    }
}
