using App.Text;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;
using System;
using System.Globalization;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>
/// Barcodeオブジェクトの指定
/// </summary>
public class ZBarcode : ZRect
{
    internal ZBarcode(Func<ReportObject> c) : base(c) { }

    /// <summary>
    /// 表示するバーコード
    /// </summary>
    public string Code { get => Object.Text; set => Object.Text = value; }

    /// <summary>
    /// 下部文字列の表示
    /// </summary>
    public bool Soeji { get => Object.BarcodeTextVisible; set => Object.BarcodeTextVisible = value; }

    /// <summary>
    /// バーコード文字列の均等割付
    /// </summary>
    public bool Kintou { get => Object.BarcodeTextJustify; set => Object.BarcodeTextJustify = value; }

    /// <summary>
    /// スタートストップコードの表示
    /// </summary>
    public bool DispStartStop { get => Object.BarcodeStartStopCode; set => Object.BarcodeStartStopCode = value; }

    /// <summary>
    /// 黒バー幅増減値
    /// </summary>
    public int KuroBar { get => Object.BarcodeBlackBarAdjustment; set => Object.BarcodeBlackBarAdjustment = value; }

    /// <summary>
    /// 白バー幅増減値
    /// </summary>
    public int ShiroBar { get => Object.BarcodeWhiteBarAdjustment; set => Object.BarcodeWhiteBarAdjustment = value; }

    /// <summary>
    /// バーコード下部文字列絶対位置ポイント
    /// </summary>
    public float Point { get => ToSingle(Object.PostalCustomerPoint); set => Object.PostalCustomerPoint = ToDouble(value); }

    /// <summary>
    /// QRコードバージョン
    /// </summary>
    public int QrVersion { get => Object.QrVersion; set => Object.QrVersion = value; }

    /// <summary>
    /// QRコードエラー補正
    /// </summary>
    public string QrErrCorrect { get => Object.QrErrorLevel; set => Object.QrErrorLevel = value; }

    /// <summary>
    /// 表示する文字列のエンコード
    /// </summary>
    public string StringEncoding { get => Object.BarcodeStringEncoding; set => Object.BarcodeStringEncoding = value; }

    /// <summary>
    /// PDFコードの行数
    /// </summary>
    public int PDF417_CodeRows { get => Object.Pdf417Rows; set => Object.Pdf417Rows = value; }

    /// <summary>
    /// PDFコードの列数
    /// </summary>
    public int PDF417_CodeColumns { get => Object.Pdf417Columns; set => Object.Pdf417Columns = value; }

    /// <summary>
    /// PDFコードのエラー訂正レベル
    /// </summary>
    public int PDF417_ErrorLevel { get => Object.Pdf417ErrorLevel; set => Object.Pdf417ErrorLevel = value; }

    /// <summary>
    /// PDFコードのエラー訂正レベル自動指定
    /// </summary>
    public bool PDF417_UseAutoErrorLevel { get => Object.Pdf417AutoErrorLevel; set => Object.Pdf417AutoErrorLevel = value; }

    /// <summary>
    /// PDFコードのアスペクト比
    /// </summary>
    public float PDF417_AspectRatio { get => ToSingle(Object.Pdf417AspectRatio); set => Object.Pdf417AspectRatio = ToDouble(value); }

    /// <summary>
    /// バーコードの種類
    /// </summary>
    public PmBarcodeType Kind
    {
        // Eight kinds whose names differ between the two enums are mapped explicitly. Every other
        // BarcodeKind is converted by its name, and a name with no PmBarcodeType member reads as
        // JAN13. An undefined numeric BarcodeKind prints as digits, which Enum.TryParse accepts,
        // so it comes back as an unnamed PmBarcodeType value rather than JAN13.
        get => Object.BarcodeKind switch { BarcodeKind.PostalCustomer => PmBarcodeType.Post, BarcodeKind.Convenience => PmBarcodeType.Convi, BarcodeKind.DataBarOmnidirectional => PmBarcodeType.Databar14Omni, BarcodeKind.DataBarStacked => PmBarcodeType.Databar14Stacked, BarcodeKind.DataBarStackedOmnidirectional => PmBarcodeType.Databar14StackedOmni, BarcodeKind.DataBarLimited => PmBarcodeType.DatabarLimited, BarcodeKind.DataBarExpanded => PmBarcodeType.DatabarExpanded, BarcodeKind.DataBarExpandedStacked => PmBarcodeType.DatabarExpandedStacked, _ => ParseEnum(Object.BarcodeKind.ToString(), PmBarcodeType.JAN13), };
        // Maps the same eight kinds explicitly and the rest by name through Enum.Parse. That call
        // throws ArgumentException when the PmBarcodeType name has no BarcodeKind member, and the
        // object's kind then stays unchanged because the assignment never runs.
        set { Object.BarcodeKind = value switch { PmBarcodeType.Post => BarcodeKind.PostalCustomer, PmBarcodeType.Convi => BarcodeKind.Convenience, PmBarcodeType.Databar14Omni => BarcodeKind.DataBarOmnidirectional, PmBarcodeType.Databar14Stacked => BarcodeKind.DataBarStacked, PmBarcodeType.Databar14StackedOmni => BarcodeKind.DataBarStackedOmnidirectional, PmBarcodeType.DatabarLimited => BarcodeKind.DataBarLimited, PmBarcodeType.DatabarExpanded => BarcodeKind.DataBarExpanded, PmBarcodeType.DatabarExpandedStacked => BarcodeKind.DataBarExpandedStacked, _ => (BarcodeKind)Enum.Parse(typeof(BarcodeKind), value.ToString()), }; }
    }

    /// <summary>
    /// バーコードイメージの書き込みタイプ
    /// </summary>
    public bool IsWriteDirect { get => Object.BarcodeWriteMode == StringTable.Text123(); set => Object.BarcodeWriteMode = value ? StringTable.Text123() : StringTable.Text79(); }

    /// <summary>
    /// バーコード書き込みに使用するコードセット
    /// </summary>
    public int CodeSetABC
    {
        // Each of three stored strings maps to 1, 2 or 3; anything else, including null, reads as
        // 0.
        get { string d = Object.BarcodeCodeSet; return d == StringTable.Text126() ? 1 : d == StringTable.Text127() ? 2 : d == StringTable.Text88() ? 3 : 0; }
        // Every value outside 1 to 3, such as 0 or -1, writes StringTable.Text125(), so the
        // original number is not kept.
        set { Object.BarcodeCodeSet = value switch { 1 => StringTable.Text126(), 2 => StringTable.Text127(), 3 => StringTable.Text88(), _ => StringTable.Text125(), }; }
    }

    /// <summary>
    /// PDFコードのサイズ区分
    /// </summary>
    public int PDF417_SizeKind
    {
        get
        {
            // A numeric string is checked first: a stored "2" returns 2 without looking at the
            // named forms. Only non-numeric text is compared with the three names below, and
            // anything that matches none of them yields 0.
            if (int.TryParse(Object.Pdf417SizeKind, out int a)) return a;
            string f = Object.Pdf417SizeKind;
            return f == StringTable.Text131() ? 1 : f == StringTable.Text130() ? 2 : f == StringTable.Text132() ? 3 : 0;
        }
        // Always writes the invariant-culture number, so after any set the getter takes the
        // numeric branch; negative or out-of-range numbers are stored as given.
        set => Object.Pdf417SizeKind = value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// データ消失コードのサイズ
    /// </summary>
    public int DataMatrix_CodeSize { get => PrintDefineXmlWriter.ParseDataMatrixSize(Object.DataMatrixCodeSize); set => Object.DataMatrixCodeSize = value.ToString(CultureInfo.InvariantCulture); }
}
