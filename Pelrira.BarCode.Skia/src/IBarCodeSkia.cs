/*
 * Declares the members a Skia barcode drawer offers: foreground and background colours, text
 * printing options and font, rotation, two bar adjustments, and image output as a stream, Base64
 * text and dpi. It also declares three drawing calls, each with an image-path overload, and SVG
 * output to a file or to a string.
 */
using SkiaSharp;
using System.IO;

namespace Pelrira.BarCode.Skia
{
    public interface IBarCodeSkia
    {
        // 描画色
        SKColor BackColor { get; set; }
        SKColor ForeColor { get; set; }

        // 文字情報の各種パラメータ
        bool TextWrite { get; set; }    // 文字を印字するフラグ
        bool TextKintou { get; set; }    // 文字位置を等倍にするフラグ
        PelriraFont TextFont { get; set; }      // 文字フォント情報

        float RotateAngle { get; set; }

        // 黒バー、白バー調整値
        /// <summary>描画時のおまけ設定</summary> 
        float KuroBarChousei { get; set; }

        /// <summary>描画時のおまけ設定</summary> 
        float ShiroBarChousei { get; set; }

        #region "// --- 画像イメージファイル生成時のみ使用可 --- //"

        MemoryStream ImageStream { get; set; }

        string ImageBase64 { get; }

        float ImgDpi { get; set; }

        #endregion

        #region "// --- 描画 --- //"

        /// <summary>
        /// Each drawing call has a twin that adds imageFilePath. DrawDelicate takes minLineWidth in
        /// the place where Draw and DrawDirect take width.
        /// </summary>
        void Draw(string code, float x, float y, float width, float height);
        void Draw(string code, float x, float y, float width, float height, string imageFilePath);
        void DrawDelicate(string code, float x, float y, float minLineWidth, float height);
        void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imageFilePath);
        void DrawDirect(string code, float x, float y, float width, float height);
        void DrawDirect(string code, float x, float y, float width, float height, string imageFilePath);

        #endregion

        #region "// -- ネイティブWindows表示非対応 -- //> ForDotNetCore <"

        bool JustWidthInDrawDirect { get; set; }

        void WriteSVG(string code, float x, float y, float width, float height, string filePath);
        string WriteSVGToString(string code, float x, float y, float width, float height);

        #endregion
    }
}
