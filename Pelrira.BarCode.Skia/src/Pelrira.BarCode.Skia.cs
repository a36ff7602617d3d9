/*
 * Declares the members a SkiaSharp barcode renderer exposes, and Code93 implements it. Each
 * drawing style comes in a form with an image path and a form without one. Properties cover
 * colours, text layout, bar adjusters, DPI, rotation and the saved image stream.
 */
using SkiaSharp;
using System.IO;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// SkiaSharpでバーコードを描画するクラスの共通インターフェイス。
    /// </summary>
    public interface IBarCodeSkia
    {
        /// <summary>
        /// In Code93 a null imgFilePath keeps the path chosen at construction, while a non-null one
        /// switches that call to file output.
        /// </summary>
        void Draw(string code, float x, float y, float width, float height, string imgFilePath);
        void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imgFilePath);
        void DrawDirect(string code, float x, float y, float width, float height, string imgFilePath);
        string ImageBase64 { get; }
        MemoryStream ImageStream { get; set; }
        PelriraFont TextFont { get; set; }
        bool JustWidthInDrawDirect { get; set; }
        SKColor BackColor { get; set; }
        SKColor ForeColor { get; set; }
        bool TextWrite { get; set; }
        float WhiteBarAdjusterByDot { get; set; }
        float BlackBarAdjusterByDot { get; set; }
        bool TextKintou { get; set; }
        float ImgDpi { get; set; }
        float RotateAngle { get; set; }
        void Draw(string code, float x, float y, float width, float height);
        void DrawDelicate(string code, float x, float y, float minLineWidth, float height);
        void DrawDirect(string code, float x, float y, float width, float height);
    }
}
