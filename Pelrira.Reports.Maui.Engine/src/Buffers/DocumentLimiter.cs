using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;

namespace Buffers;

/// <summary>
/// Size limits a document must keep before it is resolved or drawn, so that hostile data fails
/// early instead of exhausting memory or time.
/// </summary>
internal static class DocumentLimiter
{
    internal const int MaxPages = 100_000;
    internal const int MaxObjects = 100_000;
    internal const int MaxValueLength = 16 * 1024 * 1024;
    internal const int MaxImageBase64Length = 256 * 1024 * 1024;
    /// <summary>Longest single text line the layout accepts.</summary>
    internal const int MaxLineLength = 65_536;

    /// <summary>
    /// Checks page, object and value counts and sizes of print data; embedded images are checked
    /// too unless relaxImages is set.
    /// </summary>
    internal static void ValidateDocument(PrintDataDocument data, bool relaxImages)
    {
        Helpers.ThrowIfNull(data, null);
        if (data.Pages.Count > MaxPages)
            throw new InvalidDataException($"Too many pages: {data.Pages.Count} (limit {MaxPages}).");
        if (data.Definition is { } definition)
            ValidateDefinition(definition, relaxImages);
        foreach (var page in data.Pages)
        {
            if (page.Definition is { } pageDefinition)
                ValidateDefinition(pageDefinition, relaxImages);
            foreach (var value in page.Values)
            {
                if ((value.Value?.Length ?? 0) > MaxValueLength)
                    throw new InvalidDataException($"Value of {value.Name} is too long (limit {MaxValueLength} characters).");
            }
        }
    }

    private static void ValidateDefinition(ReportDocument definition, bool relaxImages)
    {
        if (definition.Objects.Count > MaxObjects)
            throw new InvalidDataException($"Too many objects: {definition.Objects.Count} (limit {MaxObjects}).");
        foreach (var obj in definition.Objects)
        {
            if (!relaxImages && (obj.ImageDataBase64?.Length ?? 0) > MaxImageBase64Length)
                throw new InvalidDataException($"Image of {obj.Name} is too large.");
        }
        ValidateLongLines(definition);
    }

    /// <summary>Rejects object text with a line longer than <see cref="MaxLineLength"/>.</summary>
    internal static void ValidateLongLines(ReportDocument document)
    {
        foreach (var obj in document.Objects)
        {
            var text = obj.Text;
            if (string.IsNullOrEmpty(text) || text.Length <= MaxLineLength) continue;
            var start = 0;
            while (start < text.Length)
            {
                var end = text.IndexOfAny(['\r', '\n'], start);
                if (end < 0) end = text.Length;
                if (end - start > MaxLineLength)
                    throw new InvalidDataException($"Text of {obj.Name} has a line longer than {MaxLineLength} characters.");
                start = end + 1;
            }
        }
    }
}
