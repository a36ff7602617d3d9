using System.Globalization;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

/// <summary>
/// Maps ReportObject property names to the Japanese labels shown in the property inspector.
/// </summary>
public static class LegacyPropertyLocalization
{
    /// <summary>
    /// Keys come from nameof, so renaming a property renames its key and keeps lookups in step.
    /// Lookups are ordinal, so a name must match the property's exact casing. Entries are added
    /// through the indexer, so a repeated key never throws; the later entry silently replaces the
    /// earlier one. A property with no entry here is shown under its own name.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> JapaneseNames = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        [nameof(ReportObject.AllowShrink)] = "大きさの固定",
        [nameof(ReportObject.AllowShrinkSet)] = "ｵﾌﾞｼﾞｪｸﾄのｻｲｽﾞ固定",
        [nameof(ReportObject.Alpha)] = "透明度",
        [nameof(ReportObject.AngleMode)] = "文字列角度調整モード",
        [nameof(ReportObject.ArtTextDigitales)] = "タイムデジタル設定",
        [nameof(ReportObject.ArtTextDigitSeparator)] = "区切り記号",
        [nameof(ReportObject.ArtTextDigitSeparatorOverlap)] = "区切り記号印刷",
        [nameof(ReportObject.ArtTextRotationAngle)] = "回転角度",
        [nameof(ReportObject.ArtTextShadowColor)] = "影の色",
        [nameof(ReportObject.ArtTextShadowX)] = "影X",
        [nameof(ReportObject.ArtTextShadowY)] = "影Y",
        [nameof(ReportObject.ArtTextShearX)] = "シアーX",
        [nameof(ReportObject.ArtTextShearY)] = "シアーY",
        [nameof(ReportObject.ArtTextStretchMode)] = "引き延ばしモード",
        [nameof(ReportObject.ArtTextTrackingCharSpace)] = "トラッキングの間隔",
        [nameof(ReportObject.ArtTextWordSpace)] = "",
        [nameof(ReportObject.ArtTextText)] = "テキスト",
        [nameof(ReportObject.ArtTextTrackingMode)] = "トラッキングモード",
        [nameof(ReportObject.AutoProportional)] = "比率固定(自動)",
        [nameof(ReportObject.Barcode2DAngle)] = "2Ｄバ－コ－ドの回転方向",
        [nameof(ReportObject.Barcode2DCellSize)] = "2Ｄバ－コ－ドの点画の寸法",
        [nameof(ReportObject.Barcode2DEncoding)] = "2Ｄバ－コ－ドの文字列エンコードタイプ",
        [nameof(ReportObject.Barcode2DRightAlignmentIDEnabled)] = "2Ｄバ－コ－ドの整列",
        [nameof(ReportObject.BarcodeAngle)] = "バ－コ－ドの回転方向",
        [nameof(ReportObject.BarcodeCustomerID)] = "顧客ID",
        [nameof(ReportObject.BarcodeDataTrackerOBJ)] = "バーコードのデータトラッカOBJ",
        [nameof(ReportObject.BarcodeDataTrackerTableColumn)] = "バーコードのバインドするデータテーブルとカラム",
        [nameof(ReportObject.BarcodeDeliveryChkDigit)] = "配達チェックデジット",
        [nameof(ReportObject.BarcodeEncoding)] = "",
        [nameof(ReportObject.BarcodeExtTracker)] = "バーコード文字列(固定部分抜き)のバインドするデータテーブルとカラム",
        [nameof(ReportObject.BarcodeExtTrackerFixStatus)] = "バーコード文字列の固定部分",
        [nameof(ReportObject.BarcodeMaxiCode)] = "マキシコードモード",
        [nameof(ReportObject.BarcodeMaxiCodeClass)] = "郵便番号クラス",
        [nameof(ReportObject.BarcodeMaxiCodeCountry)] = "",
        [nameof(ReportObject.BarcodeMaxiCodeID)] = "マキシコードID",
        [nameof(ReportObject.BarcodeMaxiCodePack)] = "パック",
        [nameof(ReportObject.BarcodeMaxiCodePostcode)] = "",
        [nameof(ReportObject.BarcodeMaxiCodeService)] = "サービス",
        [nameof(ReportObject.BarcodeMaxiCodeSubMode)] = "マキシコードサブモード",
        [nameof(ReportObject.BarcodeMessage)] = "バ－コ－ドの文字列",
        [nameof(ReportObject.BarcodePDF417ErrorCollectionLevel)] = "",
        [nameof(ReportObject.BarcodePDF417EscapeSeqMode)] = "エンコード設定",
        [nameof(ReportObject.BarcodePDF417MacroDetail)] = "",
        [nameof(ReportObject.BarcodePDF417Pages)] = "",
        [nameof(ReportObject.BarcodeStartStopCode)] = "上下の識別線の付ける(付けない)",
        [nameof(ReportObject.Bold)] = "",
        [nameof(ReportObject.TextCharSpacing)] = "文字間の文字数",
        [nameof(ReportObject.CopyNominalLineWidth)] = "出力のﾉｰﾏﾙな太さを元に戻す",
        [nameof(ReportObject.CopyOffsetX)] = "オフセットX",
        [nameof(ReportObject.CopyOffsetY)] = "オフセットY",
        [nameof(ReportObject.CopyWaitTime)] = "表示待ち時間",
        [nameof(ReportObject.FillAreaType)] = "描画パターン",
        [nameof(ReportObject.FillBackColor)] = "の色",
        [nameof(ReportObject.FillForeColor)] = "色",
        [nameof(ReportObject.ImageAreaFrameBM)] = "ベクターモードの有効化",
        [nameof(ReportObject.ImageAreaPrintSize)] = "画像印刷サイズ",
        [nameof(ReportObject.ImageAreaSvgFile)] = "SVGファイルの指定",
        [nameof(ReportObject.ImageAreaZoomX)] = "画像拡大率(X)",
        [nameof(ReportObject.ImageAreaZoomY)] = "画像拡大率(Y)",
        [nameof(ReportObject.ImageAreaFileName)] = "画像ファイルの指定",
        [nameof(ReportObject.TextFontColor)] = "文字の色",
        [nameof(ReportObject.TextDefaultFont)] = "",
        [nameof(ReportObject.TextFontName)] = "",
        [nameof(ReportObject.OutlineColor)] = "縁どり文字の色",
        [nameof(ReportObject.TextOutline)] = "",
        [nameof(ReportObject.TextOutlineWidth)] = "縁どり文字の輪郭の幅",
        [nameof(ReportObject.TextPitchSize1000)] = "",
        [nameof(ReportObject.TextSize)] = "",
        [nameof(ReportObject.TextWordSpacing)] = "文字間の距離",
        [nameof(ReportObject.FrameInsideWidth)] = "外枠の内側の幅",
        [nameof(ReportObject.FrameWidth)] = "",
        [nameof(ReportObject.ImageAreaInsideWidth)] = "画像の内側の幅",
        [nameof(ReportObject.ImageAreaFramWidth)] = "画像を囲む外枠の幅",
        [nameof(ReportObject.LineWidth)] = "",
        [nameof(ReportObject.TextInsideWidth)] = "文字の内側の幅",
        [nameof(ReportObject.InputDataLongMessage)] = "入力データ・長い文",
        [nameof(ReportObject.IsCopyEnabled)] = "コピーの有無",
        [nameof(ReportObject.IsLinked)] = "ﾘﾝｸｵﾌﾞｼﾞｪｸﾄを使用(同じﾘﾝｸ番号を連動させる)",
        [nameof(ReportObject.LastLine)] = "２次元コードの最下部から印刷して下さい",
        [nameof(ReportObject.Left)] = "",
        [nameof(ReportObject.LineLengthRate)] = "ラインの長さの比率",
        [nameof(ReportObject.LineMode)] = "",
        [nameof(ReportObject.LineSegmentPatternCount)] = "点線プロパティ仮引数",
        [nameof(ReportObject.LineSegmentPatternOffset)] = "点線プロパティオフセット",
        [nameof(ReportObject.LineSegmentPatternVisible)] = "点線プロパティ描画フラグ",
        [nameof(ReportObject.LinkID)] = "リンク番号",
        [nameof(ReportObject.Name)] = "",
        [nameof(ReportObject.ObjectDisplayEnabled)] = "画面の位置の制限",
        [nameof(ReportObject.PatchDClickEvent)] = "パッチのダブルクリックイベント",
        [nameof(ReportObject.Preview)] = "",
        [nameof(ReportObject.ScrollBarHPosition)] = "横スクロールバー位置指定",
        [nameof(ReportObject.ScrollBarHVisible)] = "水平スクロールバーを表示",
        [nameof(ReportObject.ScrollBarVPosition)] = "縦スクロールバー位置指定",
        [nameof(ReportObject.ScrollBarVVisible)] = "",
        [nameof(ReportObject.ShowMode)] = "画面表示権限",
        [nameof(ReportObject.Span)] = "",
        [nameof(ReportObject.StartPoint)] = "",
        [nameof(ReportObject.PrintMode)] = "初期印刷状態",
        [nameof(ReportObject.Tag)] = "",
        [nameof(ReportObject.TextAlignment)] = "",
        [nameof(ReportObject.TextAngle)] = "",
        [nameof(ReportObject.TextBorderColor)] = "",
        [nameof(ReportObject.TextBorderWidth)] = "",
        [nameof(ReportObject.Top)] = "",
        [nameof(ReportObject.TopLeftPoint)] = "",
        [nameof(ReportObject.EndPoint)] = "",
        [nameof(ReportObject.Kind)] = "",
        [nameof(ReportObject.Barcode2DLastLine)] = "",
        [nameof(ReportObject.Barcode2DColumns)] = "２Ｄバ－コ－ドの列数",
        [nameof(ReportObject.Barcode2DEccCorrectionLevel)] = "２Ｄバ－コ－ドの誤差訂正レベル",
        [nameof(ReportObject.Barcode2DMode)] = "２Ｄバ－コ－ドのモード",
        [nameof(ReportObject.Barcode2DRows)] = "2Ｄバ－コ－ドの行数",
        [nameof(ReportObject.BarcodeCD74DataFormat)] = "データ形式",
        [nameof(ReportObject.BarcodeCD74DelimiterType)] = "区切りコード",
        [nameof(ReportObject.BarcodeCD74FirstCharType)] = "先頭印字符",
        [nameof(ReportObject.BarcodeCD74Message)] = "明示文字列",
        [nameof(ReportObject.BarcodeCD74Version)] = "バージョン",
        [nameof(ReportObject.BarcodeCD74WideMode)] = "ライン幅",
        [nameof(ReportObject.BarcodeAspect)] = ""
    };

    /// <summary>
    /// A label is returned only when the current UI culture's two-letter language is "ja", compared
    /// ignoring case. For any other culture, or for a name with no entry, propertyName comes back
    /// unchanged. The culture is read on every call, so a culture change applies from the next
    /// lookup.
    /// </summary>
    public static string DisplayName(string propertyName)
    {
        return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("ja", StringComparison.OrdinalIgnoreCase) &&
            JapaneseNames.TryGetValue(propertyName, out var label)
            ? label
            : propertyName;
    }

    /// <summary>
    /// Exposes the whole table whatever the current culture. It is handed out as a read-only
    /// interface over the same dictionary the lookups use.
    /// </summary>
    public static IReadOnlyDictionary<string, string> AllJapaneseNames => JapaneseNames;
}
