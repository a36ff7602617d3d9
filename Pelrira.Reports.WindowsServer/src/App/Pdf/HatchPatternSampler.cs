using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing;

#nullable disable

namespace App.Pdf {
  /// <summary>
  /// Renders a GDI+ hatch brush into an 8x8 cell and reads it back as a boolean mask, one entry per
  /// pixel in row-major order.
  /// </summary>
  internal static class HatchPatternSampler {

    #region Public fields

    /// <summary>
    /// Dpi of the hatch pattern table image
    /// </summary>
    public const float Dpi = 600;

    #endregion

    #region Public methods

    /// <summary>
    /// Convert to pattern data from HatchStyle enumeration member.
    /// </summary>
    /// <param name="style">
    /// Enumeration member of fill pattern
    /// </param>
    /// <returns>
    /// Pattern data
    /// </returns>
    public static bool[] CreateHatchMask( HatchStyle style)
    {
      bool[] mask=new bool[ 8*8];
      using( Bitmap bitmap=new Bitmap( 8, 8, PixelFormat.Format32bppArgb)){
        using( Graphics graphics=Graphics.FromImage( bitmap)){
          using( HatchBrush brush=new HatchBrush( style, Color.Black, Color.White)){
            // The origin is pinned to zero so the hatch phase in the sampled cell is the same on
            // every call.
            graphics.RenderingOrigin=new Point( 0, 0);
            graphics.FillRectangle( brush, 0, 0, 8, 8);
          }
        }
        for( int row=0; row<8; row++){
          for( int column=0; column<8; column++){
            // A pixel counts as set when its red channel is below 128, so the black foreground
            // becomes true and the white background false; index 10 is row 1, column 2.
            mask[ row*8+column]=bitmap.GetPixel( column, row).R<128;
          }
        }
      }
      return mask;
    }
    #endregion
  }
}
