/*
 * Supplies Japanese display labels for designer property names, falling back to the raw property
 * name whenever the UI language is not Japanese, the name is not in the table, or its label is
 * empty. The table is built once in a static initializer and is also exposed read-only for callers
 * that need every entry, empty labels included.
 */
using System.Globalization;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

/// <summary>
/// Property names are the lookup keys; keys written with nameof follow renames of ReportObject
/// members automatically, while string literal keys must be updated by hand if the matching
/// property is renamed.
/// </summary>
public static class LegacyPropertyLocalization
{
    /// <summary>
    /// The ordinal comparer makes lookups case-sensitive, so "alpha" misses the "Alpha" entry. The
    /// initializer uses indexer assignment, so a repeated key would not throw; the later label
    /// would silently replace the earlier one. Entries whose label is an empty string act as
    /// placeholders that DisplayName treats exactly like missing keys.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> JapaneseNames = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["AllowShrink"] = "大きさの固定",
        ["AllowShrinkSet"] = "ｵﾌﾞｼﾞｪｸﾄのｻｲｽﾞ固定",
        ["Alpha"] = "透明度",
        ["AngleMode"] = "文字列角度調整モード",
        ["ArtTextDigitales"] = "タイムデジタル設定",
        [nameof(ReportObject.ArtTextDigitSeparatorCharacters)] = "区切り記号",
        [nameof(ReportObject.ArtTextDigitSeparatorOverlap)] = "区切り記号印刷",
        ["ArtTextRotationAngle"] = "回転角度",
        [nameof(ReportObject.ArtTextShadowTextColor)] = "影の色",
        [nameof(ReportObject.ArtTextShadowX)] = "影X",
        [nameof(ReportObject.ArtTextShadowY)] = "影Y",
        [nameof(ReportObject.ArtTextShearX)] = "シアーX",
        [nameof(ReportObject.ArtTextShearY)] = "シアーY",
        ["ArtTextStretchMode"] = "引き延ばしモード",
        ["ArtTextTrackingCharSpace"] = "トラッキングの間隔",
        ["ArtTextWordSpace"] = "",
        ["ArtTextText"] = "テキスト",
        ["ArtTextTrackingMode"] = "トラッキングモード",
        ["AutoProportional"] = "比率固定(自動)",
        ["Barcode2DAngle"] = "2Ｄバ－コ－ドの回転方向",
        ["Barcode2DCellSize"] = "2Ｄバ－コ－ドの点画の寸法",
        ["Barcode2DEncoding"] = "2Ｄバ－コ－ドの文字列エンコードタイプ",
        ["Barcode2DRightAlignmentIDEnabled"] = "2Ｄバ－コ－ドの整列",
        ["BarcodeAngle"] = "バ－コ－ドの回転方向",
        ["BarcodeCustomerID"] = "顧客ID",
        ["BarcodeDataTrackerOBJ"] = "バーコードのデータトラッカOBJ",
        ["BarcodeDataTrackerTableColumn"] = "バーコードのバインドするデータテーブルとカラム",
        ["BarcodeDeliveryChkDigit"] = "配達チェックデジット",
        ["BarcodeEncoding"] = "",
        ["BarcodeExtTracker"] = "バーコード文字列(固定部分抜き)のバインドするデータテーブルとカラム",
        ["BarcodeExtTrackerFixStatus"] = "バーコード文字列の固定部分",
        ["BarcodeMaxiCode"] = "マキシコードモード",
        ["BarcodeMaxiCodeClass"] = "郵便番号クラス",
        ["BarcodeMaxiCodeCountry"] = "",
        ["BarcodeMaxiCodeID"] = "マキシコードID",
        ["BarcodeMaxiCodePack"] = "パック",
        ["BarcodeMaxiCodePostcode"] = "",
        ["BarcodeMaxiCodeService"] = "サービス",
        ["BarcodeMaxiCodeSubMode"] = "マキシコードサブモード",
        ["BarcodeMessage"] = "バ－コ－ドの文字列",
        [nameof(ReportObject.Pdf417ErrorLevel)] = "",
        ["BarcodePDF417EscapeSeqMode"] = "エンコード設定",
        ["BarcodePDF417MacroDetail"] = "",
        ["BarcodePDF417Pages"] = "",
        [nameof(ReportObject.BarcodeStartStopCode)] = "上下の識別線の付ける(付けない)",
        [nameof(ReportObject.FontBold)] = "",
        ["TextCharSpacing"] = "文字間の文字数",
        ["CopyNominalLineWidth"] = "出力のﾉｰﾏﾙな太さを元に戻す",
        ["CopyOffsetX"] = "オフセットX",
        ["CopyOffsetY"] = "オフセットY",
        ["CopyWaitTime"] = "表示待ち時間",
        [nameof(ReportObject.FillStyle)] = "描画パターン",
        ["FillBackColor"] = "の色",
        ["FillForeColor"] = "色",
        ["ImageAreaFrameBM"] = "ベクターモードの有効化",
        ["ImageAreaPrintSize"] = "画像印刷サイズ",
        ["ImageAreaSvgFile"] = "SVGファイルの指定",
        ["ImageAreaZoomX"] = "画像拡大率(X)",
        ["ImageAreaZoomY"] = "画像拡大率(Y)",
        [nameof(ReportObject.ImagePath)] = "画像ファイルの指定",
        [nameof(ReportObject.TextColor)] = "文字の色",
        ["TextDefaultFont"] = "",
        [nameof(ReportObject.FontFamily)] = "",
        [nameof(ReportObject.TextOutlineColor)] = "縁どり文字の色",
        ["TextOutline"] = "",
        [nameof(ReportObject.TextOutlineWidth)] = "縁どり文字の輪郭の幅",
        ["TextPitchSize1000"] = "",
        [nameof(ReportObject.FontSizePt)] = "",
        ["TextWordSpacing"] = "文字間の距離",
        ["FrameInsideWidth"] = "外枠の内側の幅",
        ["FrameWidth"] = "",
        ["ImageAreaInsideWidth"] = "画像の内側の幅",
        ["ImageAreaFramWidth"] = "画像を囲む外枠の幅",
        [nameof(ReportObject.StrokeWidth)] = "",
        ["TextInsideWidth"] = "文字の内側の幅",
        ["InputDataLongMessage"] = "入力データ・長い文",
        ["IsCopyEnabled"] = "コピーの有無",
        ["IsLinked"] = "ﾘﾝｸｵﾌﾞｼﾞｪｸﾄを使用(同じﾘﾝｸ番号を連動させる)",
        ["LastLine"] = "２次元コードの最下部から印刷して下さい",
        [nameof(ReportObject.X)] = "",
        ["LineLengthRate"] = "ラインの長さの比率",
        ["LineMode"] = "",
        ["LineSegmentPatternCount"] = "点線プロパティ仮引数",
        ["LineSegmentPatternOffset"] = "点線プロパティオフセット",
        ["LineSegmentPatternVisible"] = "点線プロパティ描画フラグ",
        ["LinkID"] = "リンク番号",
        [nameof(ReportObject.Name)] = "",
        ["ObjectDisplayEnabled"] = "画面の位置の制限",
        ["PatchDClickEvent"] = "パッチのダブルクリックイベント",
        ["Preview"] = "",
        ["ScrollBarHPosition"] = "横スクロールバー位置指定",
        ["ScrollBarHVisible"] = "水平スクロールバーを表示",
        ["ScrollBarVPosition"] = "縦スクロールバー位置指定",
        ["ScrollBarVVisible"] = "",
        ["ShowMode"] = "画面表示権限",
        ["Span"] = "",
        ["StartPoint"] = "",
        ["PrintMode"] = "初期印刷状態",
        ["Tag"] = "",
        [nameof(ReportObject.HorizontalAlignment)] = "",
        ["TextAngle"] = "",
        ["TextBorderColor"] = "",
        ["TextBorderWidth"] = "",
        [nameof(ReportObject.Y)] = "",
        ["TopLeftPoint"] = "",
        ["EndPoint"] = "",
        [nameof(ReportObject.Kind)] = "",
        ["Barcode2DLastLine"] = "",
        ["Barcode2DColumns"] = "２Ｄバ－コ－ドの列数",
        ["Barcode2DEccCorrectionLevel"] = "２Ｄバ－コ－ドの誤差訂正レベル",
        ["Barcode2DMode"] = "２Ｄバ－コ－ドのモード",
        ["Barcode2DRows"] = "2Ｄバ－コ－ドの行数",
        ["BarcodeCD74DataFormat"] = "データ形式",
        ["BarcodeCD74DelimiterType"] = "区切りコード",
        ["BarcodeCD74FirstCharType"] = "先頭印字符",
        ["BarcodeCD74Message"] = "明示文字列",
        ["BarcodeCD74Version"] = "バージョン",
        ["BarcodeCD74WideMode"] = "ライン幅",
        ["BarcodeAspect"] = ""
    };

    /// <summary>
    /// A null name throws only under a Japanese UI culture, where the dictionary lookup runs; under
    /// any other culture the null is returned unchanged.
    /// </summary>
    public static string DisplayName(string propertyName)
    {
        // The language check comes first and reads CurrentUICulture on every call, so changing the
        // UI culture at runtime changes labels at once; e.g. under ja-JP "FillStyle" gets its
        // Japanese label, while "FrameWidth", mapped to an empty string, comes back as
        // "FrameWidth".
        return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("ja", StringComparison.OrdinalIgnoreCase) &&
            JapaneseNames.TryGetValue(propertyName, out var label) && !string.IsNullOrEmpty(label)
            ? label
            : propertyName;
    }

    /// <summary>
    /// Returns the same dictionary instance, not a copy, so enumerating it includes the empty-label
    /// entries; callers wanting display text should go through DisplayName.
    /// </summary>
    public static IReadOnlyDictionary<string, string> AllJapaneseNames => JapaneseNames;
}
