/*
 * Holds a bitmap along with the left and top pixel values and the dpi given when it was built;
 * Dispose releases the bitmap.
 */
using System.Drawing;

namespace Pelrira.Reports.WindowsServer;

public sealed class ObjectPageRaster : IDisposable
{
    internal ObjectPageRaster(Bitmap bitmap, int pixelLeft, int pixelTop, float dpi)
    {
        Bitmap = bitmap;
        PixelLeft = pixelLeft;
        PixelTop = pixelTop;
        Dpi = dpi;
    }
    public Bitmap Bitmap { get; }
    public int PixelLeft { get; }
    public int PixelTop { get; }
    public float Dpi { get; }
    public void Dispose() => Bitmap.Dispose();
}
