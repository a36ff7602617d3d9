/*
 * Reads and writes print-data documents, which hold pages of values and dynamic attributes tied to
 * a report definition, as plain XML, JSON or a zlib-compressed legacy form. The Load overloads
 * collect at most a size limit of bytes, and DetectAndLoad picks the parser from the first
 * significant byte. If that byte is not one that starts XML or JSON, the data is inflated first.
 * Saving rebases image and file paths, embeds images through ResolveDocument, and writes XML.
 * Writing to a file path also runs CheckDocument and writes atomically.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Linq;
using Buffers;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Services;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Data;

public static partial class PrintDataStore
{
    /// <summary>
    /// Default cap of 256 MiB, applied both to raw input and to inflated output.
    /// </summary>
    public const int DefaultMaxExpandedBytes = 256 * 1024 * 1024;
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true, WriteIndented = true };
    private const string FormatName = "Reports.net PrintData";
    private static readonly string[] DynamicTextAlignments = [__Strings.L1, __Strings.L2, __Strings.L3];
    private static readonly string[] DynamicTextVerticalAlignments = [__Strings.L4, __Strings.L5, __Strings.L6, __Strings.L2];

    /// <summary>
    /// The static constructor runs before the class is first used, so the custom double converter
    /// is in JsonOptions before any serialization uses them.
    /// </summary>
    static PrintDataStore() => JsonOptions.Converters.Add(new DoubleJsonConverter());

    public static PrintDataDocument LoadXml(string path) => LoadXml(path, false);

    public static PrintDataDocument LoadXml(byte[] data) => LoadXml(data, false);

    public static PrintDataDocument LoadXml(Stream stream) => LoadXml(stream, false);

    public static PrintDataDocument LoadJson(string path) => LoadJson(path, false);

    public static PrintDataDocument LoadJson(byte[] data) => LoadJson(data, false);

    public static PrintDataDocument LoadJson(Stream stream) => LoadJson(stream, false);

    public static PrintDataDocument LoadXml(string path, bool preserveArtText)
    {
        using FileStream input = File.OpenRead(path);
        var document = LoadXml(input, preserveArtText);
        // SourceDirectory is set after parsing, so relative paths in the document later resolve
        // against the folder of the loaded file.
        document.SourceDirectory = Path.GetDirectoryName(Path.GetFullPath(path));
        return document;
    }

    public static PrintDataDocument Load(string path) => Load(path, false, DefaultMaxExpandedBytes);

    public static PrintDataDocument Load(string path, int maxExpandedBytes) => Load(path, false, maxExpandedBytes);

    public static PrintDataDocument Load(string path, bool preserveArtText) => Load(path, preserveArtText, DefaultMaxExpandedBytes);

    public static PrintDataDocument Load(string path, bool preserveArtText, int maxExpandedBytes)
    {
        using FileStream input = File.OpenRead(path);
        // The stream overload does the bounded read and format detection; this overload only adds
        // the source directory.
        var document = Load(input, preserveArtText, maxExpandedBytes);
        document.SourceDirectory = Path.GetDirectoryName(Path.GetFullPath(path));
        return document;
    }

    public static PrintDataDocument Load(byte[] data) => Load(data, false, DefaultMaxExpandedBytes);

    public static PrintDataDocument Load(byte[] data, int maxExpandedBytes) => Load(data, false, maxExpandedBytes);

    public static PrintDataDocument Load(byte[] data, bool preserveArtText) => Load(data, preserveArtText, DefaultMaxExpandedBytes);

    public static PrintDataDocument Load(byte[] data, bool preserveArtText, int maxExpandedBytes)
    {
        ArgumentNullException.ThrowIfNull(data);
        RequirePositiveLimit(maxExpandedBytes);
        // Raw input over the limit is rejected before any format detection or inflation is
        // attempted.
        if (data.Length > maxExpandedBytes) throw new InvalidDataException(__Strings.L7);
        return DetectAndLoad(data, preserveArtText, maxExpandedBytes);
    }

    public static PrintDataDocument Load(Stream stream) => Load(stream, false, DefaultMaxExpandedBytes);

    public static PrintDataDocument Load(Stream stream, int maxExpandedBytes) => Load(stream, false, maxExpandedBytes);

    public static PrintDataDocument Load(Stream stream, bool preserveArtText) => Load(stream, preserveArtText, DefaultMaxExpandedBytes);

    public static PrintDataDocument Load(Stream stream, bool preserveArtText, int maxExpandedBytes)
    {
        ArgumentNullException.ThrowIfNull(stream);
        RequirePositiveLimit(maxExpandedBytes);
        // ReadBounded throws once the stream yields more than maxExpandedBytes, so an endless or
        // oversized stream is never fully buffered.
        var data = ReadBounded(stream, maxExpandedBytes, __Strings.L7);
        return DetectAndLoad(data, preserveArtText, maxExpandedBytes);
    }

    /// <summary>
    /// Chooses a parser from the leading byte: 60, 91 and 123 are the ASCII codes for '&lt;', '['
    /// and '{'. Any other byte, including the 0 returned for empty or all-whitespace input, is
    /// treated as zlib data. It is inflated once and then checked again, so compressed input whose
    /// content is not XML or JSON ends in the format error.
    /// </summary>
    private static PrintDataDocument DetectAndLoad(byte[] data, bool preserveArtText, int maxExpandedBytes)
    {
        byte first = FirstSignificantByte(data);
        if (first is not (60 or 91 or 123))
        {
            data = InflateZlib(data, maxExpandedBytes);
            first = FirstSignificantByte(data);
        }

        return first switch
        {
            60 => LoadXml(data, preserveArtText),
            91 or 123 => LoadJsonSafe(data, preserveArtText),
            _ => throw new InvalidDataException(__Strings.L8)
        };
    }

    /// <summary>
    /// Only ArgumentExceptions whose message contains a specific text become InvalidDataException;
    /// ArgumentNullException and every other exception pass through unchanged.
    /// </summary>
    private static PrintDataDocument LoadJsonSafe(byte[] data, bool preserveArtText)
    {
        try { return LoadJson(data, preserveArtText); }
        catch (ArgumentException ex) when (ex is not ArgumentNullException && ex.Message.IndexOf(__Strings.L9, StringComparison.OrdinalIgnoreCase) >= 0)
        {
            throw new InvalidDataException(__Strings.L10, ex);
        }
    }

    /// <summary>
    /// Prepends a UTF-8 byte order mark to the XML and zlib-compresses the result. Load reads this
    /// back because FirstSignificantByte skips the mark after inflation.
    /// </summary>
    public static byte[] SaveLegacy(PrintDataDocument document)
    {
        byte[] payload = [.. new byte[] { 0xEF, 0xBB, 0xBF }.Concat(SaveXml(document))];
        using var output = new MemoryStream();
        // leaveOpen is true so the MemoryStream survives the disposal of the ZLibStream. The using
        // block must end before ToArray, because disposal writes the rest of the compressed data.
        using (var zlib = new ZLibStream(output, CompressionLevel.Optimal, true))
            zlib.Write(payload, 0, payload.Length);
        return output.ToArray();
    }

    private static byte[] InflateZlib(byte[] data, int maxExpandedBytes)
    {
        RequirePositiveLimit(maxExpandedBytes);
        // Six bytes is the smallest size that holds the two-byte header and the four-byte checksum
        // trailer.
        if (data.Length < 6) throw new InvalidDataException(__Strings.L44);
        byte header = data[0];
        byte flags = data[1];
        // Checks the zlib header before decompressing: the method nibble must be 8 (deflate), the
        // window field at most 7, and the two header bytes read as a big-endian number must be a
        // multiple of 31. The preset-dictionary flag (bit 32) must not be set.
        if ((header & 15) != 8 || header >> 4 > 7 || (header << 8 | flags) % 31 != 0 || (flags & 32) != 0)
            throw new InvalidDataException(__Strings.L45);

        try
        {
            using var input = new MemoryStream(data, false);
            byte[] inflated;
            using (var zlib = new ZLibStream(input, CompressionMode.Decompress))
                inflated = ReadBounded(zlib, maxExpandedBytes, FormatSizeLimit(maxExpandedBytes));
            // The Adler-32 checksum is read big-endian from the last four bytes of the input, so
            // the comparison holds only when the zlib stream ends exactly at the end of data.
            uint expected = (uint)data[^4] << 24 | (uint)data[^3] << 16 | (uint)data[^2] << 8 | data[^1];
            if (ComputeAdler32(inflated) != expected) throw new InvalidDataException(__Strings.L46);
            return inflated;
        }
        catch (InvalidDataException) { throw; }
        catch (Exception ex) { throw new InvalidDataException(__Strings.L46, ex); }
    }

    /// <summary>
    /// Whole mebibytes, at least 1: a limit of 268435456 gives 256, and a limit of 1000 gives 0,
    /// which Math.Max raises to 1.
    /// </summary>
    private static string FormatSizeLimit(int maxExpandedBytes) => $"{__Strings.L47}{Math.Max(1, maxExpandedBytes / 1048576)}{__Strings.L48}";

    private static void RequirePositiveLimit(int maxExpandedBytes)
    {
        if (maxExpandedBytes <= 0) throw new ArgumentOutOfRangeException(__Strings.L49, maxExpandedBytes, __Strings.L50);
    }

    /// <summary>
    /// Copies the stream in chunks of 81920 bytes and fails once the total would exceed limit. When
    /// fewer bytes than a full buffer remain, it asks for one byte more than allowed, so the
    /// overrun shows up. For example, with limit 100 and 95 bytes already copied, count is 6; if
    /// all 6 arrive, 101 &gt; 100 and it throws. A stream of exactly limit bytes then reads 0 and
    /// succeeds.
    /// </summary>
    private static byte[] ReadBounded(Stream stream, int limit, string message)
    {
        using var output = new MemoryStream(Math.Min(limit, 81920));
        byte[] buffer = new byte[81920];
        while (true)
        {
            long remaining = limit - output.Length;
            int count = remaining >= buffer.Length ? buffer.Length : (int)remaining + 1;
            int read = stream.Read(buffer, 0, count);
            if (read == 0) break;
            if (output.Length + read > limit) throw new InvalidDataException(message);
            output.Write(buffer, 0, read);
        }
        return output.ToArray();
    }

    /// <summary>
    /// Adler-32: a runs as 1 plus the sum of the bytes and b as the sum of the running a values,
    /// both modulo 65521. b goes in the high 16 bits. For the single byte 1, a = 2 and b = 2,
    /// giving 0x00020002.
    /// </summary>
    private static uint ComputeAdler32(byte[] data)
    {
        uint a = 1;
        uint b = 0;
        foreach (byte value in data)
        {
            a = (a + value) % 65521;
            b = (b + a) % 65521;
        }
        return b << 16 | a;
    }

    /// <summary>
    /// Skips a leading UTF-8 byte order mark, then any whitespace, and returns the first byte left.
    /// It returns 0 when nothing is left.
    /// </summary>
    internal static byte FirstSignificantByte(byte[] data)
    {
        int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
        for (int i = start; i < data.Length; i++)
        {
            if (!char.IsWhiteSpace((char)data[i])) return data[i];
        }
        return 0;
    }

    public static PrintDataDocument LoadXml(byte[] data, bool preserveArtText) => LoadXml(new MemoryStream(data, false), preserveArtText);

    /// <summary>
    /// The whole stream is buffered first, with no size limit here. DTD processing is prohibited
    /// and no resolver is set, so no external entities are fetched. Normalization is off so that
    /// text content keeps its exact characters.
    /// </summary>
    public static PrintDataDocument LoadXml(Stream stream, bool preserveArtText)
    {
        byte[] xmlBytes;
        using (var buffered = new MemoryStream())
        {
            stream.CopyTo(buffered);
            xmlBytes = buffered.ToArray();
        }

        using var xmlStream = new MemoryStream(xmlBytes, false);
        using var reader = new XmlTextReader(xmlStream) { Normalization = false, DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        XDocument xml;
        try { xml = XDocument.Load(reader, LoadOptions.PreserveWhitespace); }
        catch (XmlException ex) { throw XmlErrorMapper.Translate(__Strings.L11, ex); }
        var root = xml.Root ?? throw new InvalidDataException(__Strings.L12);
        if (root.Name.LocalName != __Strings.L13) throw new InvalidDataException(__Strings.L14 + root.Name.LocalName + __Strings.L15);
        // A definition element applies to its own print-data element and to each later one until
        // another definition replaces it. Document.Definition keeps only the first definition
        // found.
        var document = new PrintDataDocument { CompactSharedDefinition = true };
        ReportDocument? sharedDefinition = null;
        var sharedAttributes = new List<PrintDataSharedAttribute>();
        foreach (var printData in root.Elements().Where(e => e.Name.LocalName == __Strings.L16))
        {
            var defineElement = printData.Elements().FirstOrDefault(e => e.Name.LocalName == __Strings.L17);
            if (defineElement is not null)
            {
                sharedDefinition = PrintDefineXmlReader.Read(new XDocument(new XElement(defineElement)), preserveArtText);
                document.Definition ??= sharedDefinition;
                sharedAttributes = [.. defineElement.Descendants(__Strings.L18).Elements().Select(ReadAttribute)];
            }

            // Page Index is 1-based in reading order. Shared attributes are cloned per page so
            // that edits to one page do not change the others.
            var page = new PrintDataPage { Index = document.Pages.Count + 1, Definition = sharedDefinition, PrintAttributes = [.. sharedAttributes.Select(Clone)] };
            foreach (var value in printData.Descendants().Where(e => e.Name.LocalName == __Strings.L19))
            {
                string type = GetAttributeValue(value, __Strings.L20, __Strings.L21);
                page.Values.Add(new PrintDataValue
                {
                    Name = GetAttributeValue(value, __Strings.L22, __Strings.L23), Type = type, Index = GetIntAttribute(value, __Strings.L24, 0),
                    IndexX = GetNullableIntAttribute(value, __Strings.L25), IndexY = GetNullableIntAttribute(value, __Strings.L26),
                    Drawing = value.Attribute(__Strings.L27) is not null && GetBoolAttribute(value, __Strings.L27, true), Value = NormalizeValue(value.Value, type)
                });
            }
            foreach (var node in printData.Descendants().Where(e => e.Name.LocalName == __Strings.L28))
            {
                string selector = GetAttributeValue(node, __Strings.L24, __Strings.L29);
                // A numeric selector is used directly as a zero-based index. Any other selector
                // goes through ParsePageIndex, which is treated as 1-based: 1 is subtracted and
                // the result is clamped at 0.
                int parsedIndex = int.TryParse(selector, NumberStyles.Integer, CultureInfo.InvariantCulture, out int zeroBasedIndex) ? zeroBasedIndex : Math.Max(0, ParsePageIndex(selector) - 1);
                var attribute = new PrintDataAttribute { ElementName = node.Name.LocalName, Selector = selector, Name = GetAttributeValue(node, __Strings.L22, __Strings.L23), Type = GetAttributeValue(node, __Strings.L20, __Strings.L23), Index = parsedIndex };
                foreach (var extra in node.Attributes())
                {
                    // Every attribute other than name, type and index is copied into Values. One
                    // attribute has a specific value replaced, matched without regard to case.
                    if (extra.Name.LocalName != __Strings.L22 && extra.Name.LocalName != __Strings.L20 && extra.Name.LocalName != __Strings.L24)
                        attribute.Values[extra.Name.LocalName] = extra.Name.LocalName == __Strings.L30 && extra.Value.Equals(__Strings.L31, StringComparison.OrdinalIgnoreCase) ? __Strings.L32 : extra.Value;
                }
                page.DynamicAttributes.Add(attribute);
            }
            document.Pages.Add(page);
        }
        if (document.Pages.Count == 0) throw new InvalidDataException(__Strings.L33);
        return document;
    }

    public static void SaveXml(PrintDataDocument document, string path)
    {
        ArgumentNullException.ThrowIfNull(document);
        // Paths are rebased onto the target file's folder, and the document is checked before
        // anything is written. An unsupported key then throws without touching the existing file.
        PrintDataDocument prepared = PathRewriter.RebasePrintDataDocument(ResolveDocument(document), Path.GetDirectoryName(Path.GetFullPath(path)));
        CheckDocument(prepared, true);
        FileWriter.WriteAtomically(path, stream => SaveXml(prepared, stream));
    }

    public static byte[] SaveXml(PrintDataDocument document)
    {
        using var stream = new MemoryStream();
        SaveXml(document, stream);
        return stream.ToArray();
    }

    public static void SaveXml(PrintDataDocument document, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(document);
        // Unlike the path overload, this runs no CheckDocument, and the rebase gets null as its
        // base directory.
        WriteXml(PathRewriter.RebasePrintDataDocument(ResolveDocument(document), null), stream, true);
    }


    /// <summary>
    /// Gathers unsupported and unknown JSON keys from the document, its definition and each page.
    /// Unsupported keys throw; unknown ones are only warned about, once each after Distinct, and
    /// only when collectUnknown is true.
    /// </summary>
    private static void CheckDocument(PrintDataDocument document, bool collectUnknown = true)
    {
        var unsupported = new List<string>();
        var unknown = new List<string>();
        JsonObjectShape.CollectPaths(document.SourceShape, document.ExtensionData, __Strings.L34,
            unsupported, unknown);

        if (document.Definition is not null)
            JsonDesignStore.CollectShapeKeys(document.Definition, __Strings.L35,
                unsupported, unknown);

        for (int i = 0; i < document.Pages.Count; i++)
        {
            PrintDataPage page = document.Pages[i];
            JsonObjectShape pageShape = page.SourceShape;
            IReadOnlyDictionary<string, System.Text.Json.JsonElement> pageExtensions = page.ExtensionData;
            JsonObjectShape.CollectPaths(pageShape, pageExtensions, $"{__Strings.L36}{i}{__Strings.L43}",
                unsupported, unknown);

            // A page definition that is the same object as the document definition is skipped, so
            // its keys are not reported twice.
            if (page.Definition is not null && !ReferenceEquals(page.Definition, document.Definition))
                JsonDesignStore.CollectShapeKeys(page.Definition, $"{__Strings.L36}{i}{__Strings.L37}",
                    unsupported, unknown);
        }

        if (unsupported.Count > 0)
            throw JsonObjectShape.CreateInvalidDataException(
                __Strings.L11, __Strings.L38,
                __Strings.L39, unsupported);

        if (collectUnknown)
            JsonObjectShape.WarnUnmatched(__Strings.L11,
                __Strings.L38, unknown.Distinct().ToList());
    }



    /// <summary>
    /// Rebases paths against the source directory, then embeds images from the document definition,
    /// each page definition and every non-null image value. The context is passed by ref, so work
    /// done in one call carries over to later calls.
    /// </summary>
    private static PrintDataDocument ResolveDocument(PrintDataDocument source)
    {
        var context = new DocumentHolder { source = source };
        PrintDataDocument document = PathRewriter.RebasePrintDataDocument(context.source, context.source.SourceDirectory);
        EmbedImages(document.Definition, ref context);
        foreach (PrintDataPage page in document.Pages)
        {
            EmbedImages(page.Definition, ref context);
            foreach (PrintDataValue value in page.Values.Where(value => value.Type == __Strings.L42 && value.Value is not null))
                value.Value = ResolveImageData(value.Value, ref context);
        }
        return document;
    }

    /// <summary>
    /// Defaults the second argument to false.
    /// </summary>
    public static PrintDataDocument Validate(PrintDataDocument document) => Validate(document, false);

}
