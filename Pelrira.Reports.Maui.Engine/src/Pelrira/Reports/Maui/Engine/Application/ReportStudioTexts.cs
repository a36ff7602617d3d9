using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Application;

/// <summary>
/// Named texts of the report studio: object name stems, the values a new object starts with,
/// property names the designer maps between versions, and the reasons shown for multi-selection.
/// </summary>
public static class ReportStudioTexts
{
    // Name stems handed to the designer's name generator when an object is drawn.
    public const string ObjectLine = "線";
    public const string ObjectText = "テキスト";
    public const string ObjectRectangle = "四角形";
    public const string ObjectEllipse = "円";
    public const string ObjectImage = "画像";
    public const string ObjectBarcode = "バーコード";
    public const string ObjectArtText = "アートテキスト";

    // Values a newly drawn object starts with.
    public const string NewText = "テキスト";
    public const string NewBarcode = "1234567890";
    public const string InitialColor = "Black";
    public static string NormalBarcodeWriteMode => ReportWriteModes.Normal;
    public const string ArtTextSample = "12,345";
    public const string ArtTextFont = "Arial";
    public const string ArtTextColor = "Red";
    public const string ArtTextOutline = "Black";
    public const string ArtTextSeparators = ",";
    public const string ArtTextShadow = "Silver";
    public const string ArtTextShadowOutline = "Black";

    // Property names of the earlier designer and the names they stand for now.
    public const string LegacyBorder = "Border";
    public const string Stroke = "Stroke";
    public const string LegacyBorderStyle = "BorderStyle";
    public const string StrokeStyle = nameof(ReportObject.StrokeStyle);
    public const string LegacyPitch = "Pitch";
    public const string FontPitch = "FontPitch";
    public const string LegacyLineMargin = "LineMargin";
    public const string ParagraphLineMargin = "ParagraphLineMargin";
    public const string LegacyArtTextAlignment = "ArtTextAlignment";
    public const string ArtTextAlign = "ArtTextAlign";
    public const string LegacyArtTextKerning = "ArtTextKerning";
    public const string TextKerning = "TextKerning";
    public const string LegacyArtTextTilt = "ArtTextTilt";
    public const string TextTilt = "TextTilt";
    public const string LegacyExpandForTilt = "ExpandForTilt";
    public const string ArtTextExpandForShear = nameof(ReportObject.ArtTextExpandForShear);
    public const string LegacyDigitSeparatorOverlap = "DigitSeparatorOverlap";
    public const string ArtTextDigitSeparatorOverlap = nameof(ReportObject.ArtTextDigitSeparatorOverlap);
    public const string LegacyDigitSeparator = "DigitSeparator";
    public const string ArtTextDigitSeparatorCharacters = nameof(ReportObject.ArtTextDigitSeparatorCharacters);
    public const string LegacyDigitSeparatorRate = "DigitSeparatorRate";
    public const string ArtTextDigitSeparatorAfterRate = nameof(ReportObject.ArtTextDigitSeparatorAfterRate);
    public const string LegacyOverlapRate = "OverlapRate";
    public const string ArtTextOverlapRate = nameof(ReportObject.ArtTextOverlapRate);
    public const string LegacyShadowOffsetX = "ShadowOffsetX";
    public const string ArtTextShadowX = nameof(ReportObject.ArtTextShadowX);
    public const string LegacyShadowOffsetY = "ShadowOffsetY";
    public const string ArtTextShadowY = nameof(ReportObject.ArtTextShadowY);

    // Reasons the property inspector gives for how a property behaves with several objects selected.
    public const string MultiSelectionSingleOnly = "位置と大きさは1つのオブジェクトを選択したときだけ変更できます。";
    public const string MultiSelectionDataBinding = "データの割り当ては1つのオブジェクトを選択したときだけ変更できます。";
    public const string MultiSelectionSourceObject = "元オブジェクトの指定は1つのオブジェクトを選択したときだけ変更できます。";
    public const string MultiSelectionAsset = "画像ファイルは1つのオブジェクトを選択したときだけ変更できます。";
    public const string MultiSelectionImageContent = "画像データは同じ種類のオブジェクトどうしでだけ変更できます。";
    public const string MultiSelectionShared = "選択したすべてのオブジェクトに同じ値を設定できます。";
    public const string MultiSelectionTypeSpecific = "同じ種類のオブジェクトどうしでだけ変更できます。";
}
