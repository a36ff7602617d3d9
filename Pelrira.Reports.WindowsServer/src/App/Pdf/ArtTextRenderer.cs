/*
 * Draws decorative text for a report item with GDI+ and measures the area that drawing covers.
 * DrawArtText and MeasureBounds both lead into RenderText. RenderText lays out the characters one
 * by one, scales and shears the run to fill the item's box, and passes each character to
 * DrawCharacters, first for the shadow and then for the main text. When MeasureBounds supplies a
 * callback, DrawCharacters hands each glyph path to it instead of painting, so one layout produces
 * both the pixels and the bounds. Millimetre sizes and offsets become device pixels through the
 * Graphics vertical DPI.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using App.Pdf.Strings;
using Pelrira.Reports.Maui.Engine.Core;

namespace App.Pdf;

/// <summary>アート文字を描画し、その描画範囲を測定する。</summary>
internal static class ArtTextRenderer
{
    /// <summary>
    /// Replays the whole layout on a 1×1 bitmap at the requested DPI. It unions each glyph path's
    /// transformed bounds, including pen width when an outline pen exists, into a rectangle that
    /// starts as the item box, then returns the result in millimetres. The clone sits at the origin
    /// with no rotation, so the result is relative to the item's own corner. Shear, flips, shadow
    /// and per-character angles still count, so the result can reach past the box or start at
    /// negative coordinates.
    /// </summary>
    internal static RectangleF MeasureBounds(ReportObject item, float dpi)
    {
        using Bitmap bitmap = new( 1, 1 );
        // Setting the resolution makes graphics.DpiY equal dpi, which the ToPixels calls inside
        // RenderText depend on.
        bitmap.SetResolution( dpi, dpi );
        using Graphics graphics = Graphics.FromImage( bitmap );
        graphics.PageUnit = GraphicsUnit.Pixel;
        ReportObject clone = item.Clone( false );
        clone.X = 0;
        clone.Y = 0;
        clone.Rotation = 0;
        // Starting from the item box keeps the result from being smaller than the box; at 96 DPI a
        // 10 mm width is 10 × 96 / 25.4 ≈ 37.8 px.
        RectangleF bounds = new( 0, 0, (float)item.Width * dpi / 25.4F, (float)item.Height * dpi / 25.4F );
        RenderText( graphics, clone, (path, pen) => bounds = RectangleF.Union( bounds, path.GetBounds( graphics.Transform, pen ) ) );
        // Adds one pixel on every side before 25.4 / dpi converts pixels back to millimetres.
        bounds.Inflate( 1, 1 );
        float scale = 25.4F / dpi;
        return new RectangleF( bounds.X * scale, bounds.Y * scale, bounds.Width * scale, bounds.Height * scale );
    }

    /// <summary>
    /// Rebuilds the transform so the item can be laid out in device pixels while keeping the
    /// caller's placement, then draws it. The caller's Graphics state is restored even if drawing
    /// throws.
    /// </summary>
    internal static void DrawArtText(Graphics graphics, ReportObject item)
    {
        // Null or empty text draws nothing, not even the background fill.
        if (string.IsNullOrEmpty( item.Text )) return;

        GraphicsState state = graphics.Save();
        try
        {
            PointF[] points =
            [
            new(0, 0),
            new(1, 0),
            new(0, 1)
            ];
            // Mapping the page origin and the two unit vectors into device space gives the
            // page-to-device matrix for the current PageUnit and PageScale. Appending it to the
            // world transform yields a single world-to-device matrix.
            graphics.TransformPoints( CoordinateSpace.Device, CoordinateSpace.Page, points );
            using Matrix itemMatrix = new(points[1].X - points[0].X, points[1].Y - points[0].Y, points[2].X - points[0].X, points[2].Y - points[0].Y, points[0].X, points[0].Y);
            using Matrix ctm = graphics.Transform;
            ctm.Multiply( itemMatrix, MatrixOrder.Append );
            float[] elements = ctm.Elements;
            // The linear part is divided by DpiY / 100 and the translation is kept. With PageUnit
            // Pixel and PageScale 1, the page step then adds no further scaling.
            float render = graphics.DpiY / 100F;
            using Matrix normalized = new(elements[0] / render, elements[1] / render, elements[2] / render, elements[3] / render, elements[4], elements[5]);
            graphics.PageUnit = GraphicsUnit.Pixel;
            graphics.PageScale = 1;
            graphics.Transform = normalized;
            RenderText( graphics, item );
        }
        finally
        {
            graphics.Restore( state );
        }
    }

    /// <summary>
    /// Lays out and draws the item, or only measures it when measure is set, and leaves the
    /// Graphics transform changed. Callers therefore use either a saved state or a throwaway
    /// Graphics.
    /// </summary>
    private static void RenderText(Graphics graphics, ReportObject item, Action<GraphicsPath, Pen?>? measure = null)
    {
        float x = ToPixels( item.X, graphics );
        float y = ToPixels( item.Y, graphics );
        float width = ToPixels( item.Width, graphics );
        float height = ToPixels( item.Height, graphics );
        float outlineWidth = ToPixels( item.TextOutlineWidth, graphics );
        float shadowX = ToPixels( item.ArtTextShadowX, graphics );
        float shadowY = ToPixels( item.ArtTextShadowY, graphics );
        float shadowOutlineWidth = ToPixels( item.ArtTextShadowOutlineWidth, graphics );
        // Shear factors are plain ratios and stay unconverted.
        float shearX = (float)item.ArtTextShearX;
        float shearY = (float)item.ArtTextShearY;
        using Matrix m = new();
        using GraphicsPath path = new();
        // Rotation pivots on the box's bottom-left corner (0, height); the flips multiplied in
        // afterwards act inside the rotated box.
        graphics.TranslateTransform( x, y );
        m.RotateAt( (float)item.Rotation, new PointF( 0, height ) );
        graphics.MultiplyTransform( m );
        // m goes back to identity because DrawCharacters reuses it and expects it empty.
        m.Reset();
        // The vertical flip maps y to height − y; the horizontal flip below maps x to width − x.
        if (item.ArtTextFlipVertical)
        {
            using Matrix fm = new(1, 0, 0, -1, 0, height);
            graphics.MultiplyTransform( fm );
        }

        if (item.ArtTextFlipHorizontal)
        {
            using Matrix fm = new(-1, 0, 0, 1, width, 0);
            graphics.MultiplyTransform( fm );
        }

        // The background covers the whole box before any text is drawn. It is drawn only when fill
        // is enabled and the color parses to something other than the Color.Transparent fallback.
        Color fillColor = item.FillEnabled ? ParseColor( item.FillColor, Color.Transparent ) : Color.Transparent;
        if (fillColor != Color.Transparent)
        {
            using SolidBrush fill = new(fillColor);
            graphics.FillRectangle( fill, 0, 0, width, height );
        }

        FontFamily? family = null;
        Font? font = null;
        try
        {
            try
            {
                // The font's size equals DpiY in world units, the same em size AddString uses
                // later, so measured cell sizes match the glyph paths.
                family = new FontFamily( item.FontFamily );
                font = new Font( family, graphics.DpiY, GraphicsUnit.World );
            }
            catch
            {
                using Font replacement = new( StringTable.GetString097(), 12, GraphicsUnit.Point );
                using SolidBrush warning = new( Color.Black );
                // If the family or font cannot be created, a table string is drawn in black at the
                // origin and nothing else is drawn; the outer finally still disposes whatever was
                // created.
                graphics.DrawString( StringTable.GetString147(), replacement, warning, 0, 0 );
                return;
            }

            // A vertical direction stacks characters and switches the layout loop below onto the Y
            // axis.
            StringFormat format = item.ArtTextVertical ? new( StringFormatFlags.DirectionVertical ) : new();
            try
            {
                int style = item.ArtTextBold ? (int)FontStyle.Bold : 0;
                string? text = item.Text;
                if (string.IsNullOrEmpty( text )) return;
                // Three parallel arrays hold one slot per UTF-16 char: its string, its measured
                // cell size and its integer position along the run.
                Point[] points = new Point[text.Length];
                SizeF[] sizes = new SizeF[text.Length];
                string[] characters = new string[text.Length];
                SizeF textSize = SizeF.Empty;
                int left = 0;
                int right = 0;
                // Each character starts at the run's current extent minus two pull-backs. right is
                // OverlapRate % of the previous character's side; before carries the previous
                // separator's AfterRate % plus this character's own BeforeRate % when it is a
                // separator. Example, horizontal, 20 px cells, OverlapRate 10, no separators: x =
                // 0, then 20 − 2 = 18, then 38 − 2 = 36, ending at width 56.
                for (int i = 0; i < text.Length; i++)
                {
                    // With ArtTextReverse the characters are taken from last to first, so
                    // positions follow the reversed order.
                    characters[i] = text.Substring( item.ArtTextReverse ? text.Length - i - 1 : i, 1 );
                    sizes[i] = graphics.MeasureString( characters[i], font );
                    int before = left;
                    left = 0;
                    float side = item.ArtTextVertical ? sizes[i].Height : sizes[i].Width;
                    if (item.ArtTextDigitSeparatorOverlap && item.ArtTextDigitSeparatorCharacters.IndexOf( characters[i] ) != -1)
                    {
                        // The (int) casts truncate these pull-backs to whole pixels.
                        before += (int)(side * item.ArtTextDigitSeparatorBeforeRate / 100);
                        left = (int)(side * item.ArtTextDigitSeparatorAfterRate / 100);
                    }

                    if (!item.ArtTextVertical)
                    {
                        points[i].X = (int)textSize.Width - before - right;
                        textSize.Width = points[i].X + sizes[i].Width;
                        if (textSize.Height < sizes[i].Height) textSize.Height = sizes[i].Height;
                    }
                    else
                    {
                        points[i].Y = (int)textSize.Height - before - right;
                        if (textSize.Width < sizes[i].Width) textSize.Width = sizes[i].Width;
                        textSize.Height = points[i].Y + sizes[i].Height;
                    }

                    // right is recomputed after placement, so it always refers to the character
                    // just placed.
                    right = (int)(side * item.ArtTextOverlapRate / 100);
                }

                float totalWidth = textSize.Width;
                float totalHeight = textSize.Height;
                // These optional additions reserve room so that the shadow offset and the shear
                // slant still fit inside the box after scaling.
                if (item.ArtTextExpandForShadow)
                {
                    totalWidth += Math.Abs( shadowX );
                    totalHeight += Math.Abs( shadowY );
                }

                if (item.ArtTextExpandForShear)
                {
                    // Horizontal shear shifts x by up to height × shearX, so the width grows with
                    // the text height; vertical shear grows the height with the width in the same
                    // way.
                    totalWidth += Math.Abs( textSize.Height * shearX );
                    totalHeight += Math.Abs( textSize.Width * shearY );
                }

                // Non-uniform scaling stretches the run and its additions to fill the box exactly;
                // a 56 px run in a 112 px box gives scaleX 2.
                float scaleX = width / totalWidth;
                float scaleY = height / totalHeight;
                graphics.ScaleTransform( scaleX, scaleY );
                // height / scaleY equals totalHeight, so dx cancels the most negative shift,
                // shearX × totalHeight, and keeps slanted text at non-negative x. dy does the same
                // for vertical shear.
                float dx = shearX < 0 ? -shearX * height / scaleY : 0;
                float dy = shearY < 0 ? -shearY * width / scaleX : 0;
                using (Matrix shearMatrix = new(1, shearY, shearX, 1, dx, dy))
                {
                    graphics.MultiplyTransform( shearMatrix );
                }

                // The shadow is the same layout drawn first, offset in the scaled and sheared
                // space so the main text lands on top of it; the offset is undone afterwards.
                if (shadowX != 0 || shadowY != 0)
                {
                    graphics.TranslateTransform( shadowX, shadowY );
                    using SolidBrush shadowBrush = new(ParseColor( item.ArtTextShadowTextColor, Color.Gray ));
                    using Pen? shadowPen = outlineWidth > 0 ? new( ParseColor( item.ArtTextShadowOutlineColor, Color.Black ), shadowOutlineWidth ) : null;
                    // The shadow pen exists only when the main outline width is positive; with a
                    // zero shadow outline width it becomes a zero-width transparent pen that
                    // paints nothing visible.
                    if (shadowPen != null && shadowOutlineWidth == 0)
                    {
                        shadowPen.Width = 0;
                        shadowPen.Color = Color.Transparent;
                    }

                    DrawCharacters( shadowBrush, shadowPen, item, graphics, m, path, points, sizes, characters, family, style, format, measure );
                    graphics.TranslateTransform( -shadowX, -shadowY );
                }

                // The main text uses TextColor with a black fallback, and gets an outline pen only
                // when the outline width is positive.
                using (SolidBrush brush = new(ParseColor( item.TextColor, Color.Black )))
                using (Pen? pen = outlineWidth > 0 ? new( ParseColor( item.TextOutlineColor, Color.Black ), outlineWidth ) : null)
                {
                    DrawCharacters( brush, pen, item, graphics, m, path, points, sizes, characters, family, style, format, measure );
                }
            }
            finally
            {
                format.Dispose();
            }
        }
        finally
        {
            // Runs on every exit, including the fallback return, and copes with either object
            // never having been created.
            font?.Dispose();
            family?.Dispose();
        }
    }

    /// <summary>
    /// Rounds to the nearest integer, with exact halves going toward zero: 2.5 → 2, 2.6 → 3, −2.5 →
    /// −2, −2.7 → −3.
    /// </summary>
    private static float Round(float value)
    {
        int whole = (int)value;
        int counterpart = whole + (value < 0 ? -1 : 1);
        return value < 0
            ? value - whole >= counterpart - value ? whole : counterpart
            : value - whole <= counterpart - value ? whole : counterpart;
    }

    /// <summary>
    /// Accepts a decimal ARGB integer, an eight-digit AARRGGBB hex value with or without '#', or
    /// anything ColorTranslator.FromHtml accepts. Blank input or any exception yields fallback. For
    /// example, "#80FF0000" gives alpha 128, red 255, green 0, blue 0.
    /// </summary>
    private static Color ParseColor(string? value, Color fallback)
    {
        if (string.IsNullOrWhiteSpace( value )) return fallback;
        if (int.TryParse( value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb ))
            return Color.FromArgb( argb );
        try
        {
            string hex = value[0] == '#' ? value[1..] : value;
            // The eight-digit check runs before FromHtml so that the first byte is read as alpha.
            if (hex.Length == 8 && hex.All( Uri.IsHexDigit ))
            {
                byte alpha = Convert.ToByte( hex[..2], 16 );
                byte red = Convert.ToByte( hex.Substring( 2, 2 ), 16 );
                byte green = Convert.ToByte( hex.Substring( 4, 2 ), 16 );
                byte blue = Convert.ToByte( hex.Substring( 6, 2 ), 16 );
                return Color.FromArgb( alpha, red, green, blue );
            }

            return ColorTranslator.FromHtml( value );
        }
        catch
        {
            return fallback;
        }
    }

    /// <summary>
    /// Converts millimetres to device pixels: 0.03937008 inches per millimetre times DpiY, then
    /// rounded. 10 mm at 96 DPI is 37.795…, which gives 38.
    /// </summary>
    private static float ToPixels(double value, Graphics graphics)
    {
        return Round( (float)value * (0.03937008F * graphics.DpiY) );
    }

    /// <summary>
    /// Draws each character as its own path at its stored position. matrix must arrive as identity
    /// and is reset after every use; path is reset after each character so glyphs never accumulate.
    /// </summary>
    private static void DrawCharacters(Brush brush, Pen? pen, ReportObject item, Graphics graphics, Matrix matrix, GraphicsPath path, Point[] points, SizeF[] sizes, string[] characters, FontFamily family, int style, StringFormat format, Action<GraphicsPath, Pen?>? measure)
    {
        for (int i = 0; i < points.Length; i++)
        {
            // With ArtTextOverlapFront the loop runs backwards, so earlier characters are painted
            // last and sit on top where cells overlap.
            int j = item.ArtTextOverlapFront ? points.Length - i - 1 : i;
            // The cell's center, truncated to whole pixels, is the pivot for the character's own
            // rotation.
            Point center = new(
                (int)(points[j].X + (sizes[j].Width / 2)),
                (int)(points[j].Y + (sizes[j].Height / 2)) );
            if (item.ArtTextCharacterAngle != 0)
            {
                // This rotation is multiplied into the Graphics transform and undone after drawing
                // by the opposite angle about the same center.
                matrix.RotateAt( (float)item.ArtTextCharacterAngle, center );
                graphics.MultiplyTransform( matrix );
                matrix.Reset();
            }

            path.AddString( characters[j], family, style, graphics.DpiY, points[j], format );
            // In measure mode the path and pen go to the callback so the bounds include the
            // outline, and nothing is painted.
            if (measure != null)
                measure( path, pen );
            else
                graphics.FillPath( brush, path );

            // The outline is drawn after the fill so it lies over the glyph edges.
            if (measure == null && pen != null)
                graphics.DrawPath( pen, path );

            path.Reset();
            if (item.ArtTextCharacterAngle != 0)
            {
                matrix.RotateAt( (float)-item.ArtTextCharacterAngle, center );
                graphics.MultiplyTransform( matrix );
                matrix.Reset();
            }
        }
    }
}
