using Pelrira.Reports.Maui.Engine.Core;
using ZXing;
using ZXing.Common;
using ZXing.OneD;
using ZXing.PDF417;
using ZXing.PDF417.Internal;

namespace Pelrira.Reports.Maui.Engine.Barcodes;

/// <summary>
/// The engine's own encoders for the kinds the barcode library has no class for: Code 128 with
/// FNC1 for GS1-128, UCC/EAN-128 and convenience store data (the library's Code128 has no FNC1),
/// and PDF417. The symbol patterns
/// come from ZXing.Net.
/// </summary>
internal static class Gs1Encoder
{
    /// <summary>ZXing's escape character for FNC1 inside Code 128 contents.</summary>
    internal const char Fnc1 = '\u00f1';

    /// <summary>
    /// Total lengths (AI included) of the application identifiers with a predefined length, by
    /// their first two digits; no FNC1 follows these.
    /// </summary>
    private static readonly Dictionary<string, int> PredefinedLengths = new()
    {
        ["00"] = 20, ["01"] = 16, ["02"] = 16, ["03"] = 16, ["04"] = 18,
        ["11"] = 8, ["12"] = 8, ["13"] = 8, ["14"] = 8, ["15"] = 8, ["16"] = 8, ["17"] = 8, ["18"] = 8, ["19"] = 8,
        ["20"] = 4, ["31"] = 10, ["32"] = 10, ["33"] = 10, ["34"] = 10, ["35"] = 10, ["36"] = 10, ["41"] = 16,
    };

    /// <summary>Dark/light modules of the object's GS1-128 symbol, quiet zones excluded.</summary>
    public static bool[] EncodeCode128(ReportObject obj) => obj.BarcodeKind switch
    {
        BarcodeKind.Convenience => EncodeGs1(PelriraBarcodeSkiaRenderer.AppendGs1CheckDigit(obj.Text)),
        _ => EncodeGs1(obj.Text),
    };

    /// <summary>
    /// GS1-128 modules of data written as "(AI)value(AI)value" or as a bare element string,
    /// with FNC1 first and after every variable-length element that is not the last.
    /// </summary>
    public static bool[] EncodeGs1(string data)
    {
        var hints = new Dictionary<EncodeHintType, object> { [EncodeHintType.GS1_FORMAT] = true };
        return Trim(new Code128Writer().encode(ToElementString(data), hints));
    }

    /// <summary>Element string with FNC1 separators, without the leading FNC1.</summary>
    internal static string ToElementString(string data)
    {
        if (!data.Contains('(')) return data;
        var parts = new List<(string Ai, string Value)>();
        var i = 0;
        while (i < data.Length)
        {
            if (data[i] != '(') throw new System.FormatException(data);
            var close = data.IndexOf(')', i);
            if (close < 0) throw new System.FormatException(data);
            var ai = data[(i + 1)..close];
            var next = data.IndexOf('(', close);
            if (next < 0) next = data.Length;
            parts.Add((ai, data[(close + 1)..next]));
            i = next;
        }

        var text = new System.Text.StringBuilder();
        for (var p = 0; p < parts.Count; p++)
        {
            text.Append(parts[p].Ai).Append(parts[p].Value);
            var fixedLength = parts[p].Ai.Length >= 2 && PredefinedLengths.ContainsKey(parts[p].Ai[..2]);
            if (!fixedLength && p < parts.Count - 1) text.Append(Fnc1);
        }

        return text.ToString();
    }

    /// <summary>GS1 modulo-10 check digit: weights 3, 1, 3, ... from the rightmost digit.</summary>
    public static char CheckDigit(string digits)
    {
        var sum = 0;
        for (var i = 0; i < digits.Length; i++)
        {
            var digit = digits[digits.Length - 1 - i] - '0';
            sum += i % 2 == 0 ? digit * 3 : digit;
        }

        return (char)('0' + (10 - sum % 10) % 10);
    }

    /// <summary>
    /// PDF417 module matrix of the object's text with its error level (unless automatic) and
    /// column count; no quiet zone.
    /// </summary>
    public static BitMatrix EncodePdf417(ReportObject obj)
    {
        var hints = new Dictionary<EncodeHintType, object> { [EncodeHintType.MARGIN] = 0, [EncodeHintType.CHARACTER_SET] = "UTF-8" };
        if (!obj.Pdf417AutoErrorLevel) hints[EncodeHintType.ERROR_CORRECTION] = Math.Clamp(obj.Pdf417ErrorLevel, 0, 8);
        if (obj.Pdf417Columns > 0) hints[EncodeHintType.PDF417_DIMENSIONS] = new Dimensions(obj.Pdf417Columns, obj.Pdf417Columns, 3, 90);
        return new PDF417Writer().encode(obj.Text, BarcodeFormat.PDF_417, 1000, 1, hints);
    }

    /// <summary>Drops the light quiet zone modules at both ends.</summary>
    private static bool[] Trim(bool[] modules)
    {
        var first = Array.IndexOf(modules, true);
        var last = Array.LastIndexOf(modules, true);
        return first < 0 ? [] : modules[first..(last + 1)];
    }
}
