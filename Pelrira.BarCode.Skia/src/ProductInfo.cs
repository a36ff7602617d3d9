using System;
using SkiaSharp;

namespace Pelrira.BarCode.Skia;

/// <summary>
/// 製品の情報を取得する
/// </summary>
public static class ProductInfo {

    // 製品名
    private const string PRODUCT_NAME = "Barcode.NET";
    // バージョン
    private const string VERSION = "1.0.0";
    // 製造者
    private const string MANUFACTURER = "Pelrira@Office";

    /// <summary>
    /// 試用文字
    /// </summary>
    /// <returns></returns>
    internal static int GetTrialChar1() {
        // Returns the stored number as it stands. Callers use it through this method only.
        return _pt1;
    }

    /// <summary>
    /// 試用文字
    /// </summary>
    /// <returns></returns>
    internal static int GetTrialChar2() {
        return _pt2;
    }

    // ライセンスのメールアドレス
    private static readonly String LICENSE_EMAIL_ADDR = "Unlicensed (Trial Version)";
    // ライセンス番号
    private static readonly int LICENSE_NUM = 0;
    /// <summary>
    /// These two values are fixed at type initialisation and are only returned, never changed here.
    /// </summary>
    private static readonly int _pt1 = 246;
    private static readonly int _pt2 = 228;

    /// <summary>
    /// ライセンスのメールアドレスを返します
    /// </summary>
    /// <returns>LICENSE_EMAIL_ADDR</returns>
    public static String getLicenseEmailAddr() {
        return LICENSE_EMAIL_ADDR;
    }

    /// <summary>
    /// ライセンス番号を返します
    /// </summary>
    /// <returns>LICENSE_NUM</returns>
    public static int getLicenseNum() {
        // This is 0 in this build, whatever isLicensed reports.
        return LICENSE_NUM;
    }

    /// <summary>
    /// ライセンスの情報を取得する
    /// </summary>
    /// <returns>ライセンスの情報</returns>
    public static bool isLicensed() {
        // C# compares these strings by value. While LICENSE_EMAIL_ADDR holds the trial text, this
        // returns false; any other text makes it true. The license number plays no part in the
        // check.
        return ("Unlicensed (Trial Version)" != LICENSE_EMAIL_ADDR);
    }

    /// <summary>
    /// 製品名を返します
    /// </summary>
    /// <returns>PRODUCT_NAME</returns>
    public static String getProductName() {
        return PRODUCT_NAME;
    }

    /// <summary>
    /// バージョンを返します
    /// </summary>
    /// <returns>VERSION</returns>
    public static String getVersion() {
        return VERSION;
    }

    /// <summary>
    /// 製造者名を返します
    /// </summary>
    /// <returns>MANUFACTURER</returns>
    public static String getManufacturer() {
        return MANUFACTURER;
    }
}
