/*
 * Parses a PDF's raw bytes as Latin-1 text and fills a PdfDocumentInspection record using static
 * compiled regular expressions and fixed substring checks. One PdfPageBox is collected for each
 * four-number box match. The resource and font counts are the number of matches of one pattern
 * each. There is no object parsing, so the counts are counts of occurrences in the text, wherever
 * they appear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Pelrira.Reports.Maui.Engine.Rendering;

/// <summary>
/// Immutable result of one inspection; every count field holds a number of text matches, not of
/// resolved objects.
/// </summary>
public sealed record PdfDocumentInspection(
    string Version,
    IReadOnlyList<PdfPageBox> Pages,
    int FontResourceCount,
    int ImageResourceCount,
    int ContentStreamCount,
    int EmbeddedFontFileCount,
    int ToUnicodeMapCount,
    int Type0FontCount,
    int CidFontCount,
    int Type3FontCount,
    int SubsetFontCount,
    bool HasCrossReference,
    bool HasEndOfFileMarker,
    bool IsPdfA,
    bool UsesTransparency)
{
    /// <summary>
    /// Derived from Pages, so it always agrees with the collected boxes.
    /// </summary>
    public int PageCount => Pages.Count;
}

public static class PdfDocumentInspector
{
    /// <summary>
    /// Built once per process and shared by every Inspect call; culture-invariant so results do not
    /// depend on the machine's locale.
    /// </summary>
    private static readonly Regex PdfVersionPattern = new(ZtString.CS(1179547148833036301UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex MediaBoxPattern = new(ZtString.CS(1179547148833036362UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex NumberPattern = new(ZtString.CS(1179547148833036254UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex FontPattern = new(ZtString.CS(1179547148833036200UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex ImagePattern = new(ZtString.CS(1179547148833036219UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex ContentsPattern = new(ZtString.CS(1179547148833036239UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex EmbeddedFontPattern = new(ZtString.CS(1179547148833036291UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex ToUnicodePattern = new(ZtString.CS(1179547148833036195UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex Type0FontPattern = new(ZtString.CS(1179547148833036215UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex CidFontPattern = new(ZtString.CS(1179547148833036246UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex Type3FontPattern = new(ZtString.CS(1179547148833036225UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex SubsetFontPattern = new(ZtString.CS(1179547148833036298UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex TransparencyPattern = new(ZtString.CS(1179547148833036204UL), RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Loads the whole file into memory before inspecting it.
    /// </summary>
    public static PdfDocumentInspection Inspect(string path) => Inspect(File.ReadAllBytes(path));

    public static PdfDocumentInspection Inspect(byte[] data)
    {
        ArgumentNullException.ThrowIfNull(data);
        // Input shorter than eight bytes, or whose first four bytes differ from the fixed header
        // values, is rejected before any decoding.
        if (data.Length < 8 || data[0] != 37 || data[1] != 80 || data[2] != 68 || data[3] != 70) throw new InvalidDataException(ZtString.CS(1179547148833036281UL));
        // Latin-1 maps each byte to exactly one char, so binary stream data survives decoding and
        // cannot cause decode errors.
        var text = Encoding.Latin1.GetString(data);
        // When the pattern does not match, the group value is an empty string rather than null.
        var version = PdfVersionPattern.Match(text).Groups[1].Value;
        var pages = new List<PdfPageBox>();
        foreach (Match match in MediaBoxPattern.Matches(text))
        {
            // Numbers are parsed with the invariant culture, so a decimal point is always read as
            // a point.
            var numbers = NumberPattern.Matches(match.Groups[1].Value).Cast<Match>().Select(item => double.Parse(item.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // A box match that yields a number of values other than four, such as three, is
            // skipped without failing.
            if (numbers.Length == 4) pages.Add(new PdfPageBox(numbers[0], numbers[1], numbers[2], numbers[3]));
        }
        if (pages.Count == 0) throw new InvalidDataException(ZtString.CS(1179547148833036351UL));
        // HasCrossReference accepts either of two markers. The end marker is checked only after
        // trailing whitespace is trimmed. IsPdfA combines one case-insensitive check with one
        // ordinal check.
        return new PdfDocumentInspection(version, pages, FontPattern.Matches(text).Count, ImagePattern.Matches(text).Count, ContentsPattern.Matches(text).Count, EmbeddedFontPattern.Matches(text).Count, ToUnicodePattern.Matches(text).Count, Type0FontPattern.Matches(text).Count, CidFontPattern.Matches(text).Count, Type3FontPattern.Matches(text).Count, SubsetFontPattern.Matches(text).Count, text.Contains(ZtString.CS(1179547148833036348UL), StringComparison.Ordinal) || text.Contains(ZtString.CS(1179547148833036263UL), StringComparison.Ordinal), text.TrimEnd().EndsWith(ZtString.CS(1179547148833036209UL), StringComparison.Ordinal), text.Contains(ZtString.CS(1179547148833036197UL), StringComparison.OrdinalIgnoreCase) || text.Contains(ZtString.CS(1179547148833036344UL), StringComparison.Ordinal), TransparencyPattern.IsMatch(text));
    }
}
