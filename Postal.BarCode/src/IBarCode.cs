/*
 * Public contract for a barcode drawer. Properties control the printed text and its font, the
 * rotation, the black and white bar adjustments, and the unit and DPI used when an image is made.
 * Each of the three drawing methods also has an overload that takes an image file path.
 */
using System.Drawing;

namespace Postal.BarCode
{
public interface IBarCode
{
    bool TextWrite { get; set; }
    bool TextKintou { get; set; }
    Font TextFont { get; set; }
    float RotateAngle { get; set; }
    int KuroBarChousei { get; set; }
    int ShiroBarChousei { get; set; }
    GraphicsUnit ImgDrawUnit { get; set; }

    float ImgDpi { get; set; }
    void Draw(string code, float x, float y, float width, float height);
    void Draw(string code, float x, float y, float width, float height, string imageFilePath);
    /// <summary>
    /// Takes a minimum line width where Draw and DrawDirect take an overall width.
    /// </summary>
    void DrawDelicate(string code, float x, float y, float minLineWidth, float height);
    void DrawDelicate(string code, float x, float y, float minLineWidth, float height, string imageFilePath);
    void DrawDirect(string code, float x, float y, float width, float height);
    void DrawDirect(string code, float x, float y, float width, float height, string imageFilePath);
}
}
