/*
 * Rasterizes one rectangle report object into a transparent bitmap sized to its width and height
 * plus a margin for the stroke. The caller owns the returned instance and must dispose it to free
 * the bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;
using App.Resources;
using Helpers;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Wpf.Windows
{
    /// <summary>Renders a single rectangle object, placed at the origin, into a bitmap.</summary>
    public sealed class RectangleObjectRaster : IDisposable
    {
        public Bitmap Bitmap{get;}
        public RectangleF LocalBoundsMm{get;}
        private RectangleObjectRaster(Bitmap image,RectangleF bounds){Bitmap=image;LocalBoundsMm=bounds;}
        public void Dispose(){Bitmap.Dispose();}
        public static RectangleObjectRaster Render(ReportObject item,float dpi=144f)
        {
            if(item.Kind!=ReportObjectKind.Rectangle)throw new ArgumentException(ResourceStrings.Text217(),ResourceStrings.Text60());
            if(!CoreHelpers.IsFinite(dpi)||dpi<72f||dpi>600f)throw new ArgumentOutOfRangeException(ResourceStrings.Text61());
            // The margin is half the stroke width, or 1.5 times it for double lines, plus one
            // pixel, in pixels. For example, a 1 mm single stroke at 144 dpi gives ceil(0.676 mm ×
            // 5.669) = 4 px.
            int margin=checked((int)Math.Ceiling((Math.Max(0.0,item.StrokeWidth)*(LineGeometry.IsDouble(item)?1.5:.5)+(25.4/dpi))*dpi/25.4));
            // Sizes below 0.1 mm are raised to 0.1 mm, so the bitmap is never empty. A 10 mm width
            // at 144 dpi gives 57 + 8 = 65 px.
            int width=checked((int)Math.Ceiling(Math.Max(.1,item.Width)*dpi/25.4)+2*margin),height=checked((int)Math.Ceiling(Math.Max(.1,item.Height)*dpi/25.4)+2*margin);
            // Caps each side at 16384 px and the area at 16777216 px.
            if(width>16384||height>16384||(long)width*height>16777216L)throw new ArgumentException(ResourceStrings.Text218());
            var bitmap=new Bitmap(width,height,PixelFormat.Format32bppPArgb);
            try{
                bitmap.SetResolution(dpi,dpi);
                using(var g=Graphics.FromImage(bitmap)){
                    // After the scale, one drawing unit is a hundredth of an inch.
                    g.Clear(System.Drawing.Color.Transparent);g.TranslateTransform(margin,margin);g.ScaleTransform(dpi/100f,dpi/100f);
                    // Draws a clone moved to the origin and unrotated, so the caller's object is
                    // left unchanged.
                    var local=item.Clone(false);local.X=local.Y=local.Rotation=0;GdiPageRenderer.DrawObject(g,local);
                    float px=25.4f/dpi;
                    // The bounds start at minus the margin, so the object's own origin stays at
                    // (0,0) in millimetres.
                    return new RectangleObjectRaster(bitmap,new RectangleF(-margin*px,-margin*px,width*px,height*px));
                }
            }catch{bitmap.Dispose();throw;}
        }
    }
}
