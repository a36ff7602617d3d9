/*
 * Draws barcode output through SkiaSharp, onto either a canvas the caller supplies or an offscreen
 * surface created here, and turns rendered surfaces into encoded image streams. Rotate saves the
 * canvas state before it transforms, so each call needs a matching RestoreState. DrawImage
 * snapshots another instance's Context and then disposes that surface, so that instance can't draw
 * afterwards. SaveRotateImage draws a surface snapshot, optionally over a decoded background
 * image, into a rotated bitmap whose sides are rounded up to multiples of 8, and encodes the
 * result. The trial-mark typeface is loaded once into a static field that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Pelrira.BarCode.Skia;

internal class MauiGraphics
{
  internal SKCanvas Canvas { get; set; }
  /// <summary>
  /// Set only by the width/height constructor and left null by the canvas constructor; DrawImage
  /// reads it from its g argument.
  /// </summary>
  internal SKSurface Context { get; set; }

	static private SKTypeface _trialMarkTypeface;

	internal MauiGraphics(SKCanvas canvas)
  {
    this.Canvas = canvas;
  }

  internal MauiGraphics(int width, int height)
  {
    var info = new SKImageInfo(width, height);
    this.Context = SKSurface.Create(info);
    this.Canvas = this.Context.Canvas;
  }
  internal void Rotate(float centerX, float centerY, float angle)
  {
    // Rotates about (centerX, centerY) by moving the origin there, rotating, and moving it back;
    // the Save pushed here stays in place until RestoreState pops it.
    this.Canvas.Save();
    this.Canvas.Translate(centerX, centerY);
    this.Canvas.RotateDegrees(angle);
    this.Canvas.Translate(-centerX, -centerY);
  }
  internal void RestoreState()
  {
    this.Canvas.Restore();
  }

	/// <summary>
	/// 2D バーコードの四角領域全体に薄く大きな「試用」印を描く（可用領域に収まる最大フォント）
	/// </summary>
	internal void DrawTrialMark2D(string text, float x, float y, float width, float height)
	{
		if (Canvas == null || string.IsNullOrEmpty(text) || width <= 0 || height <= 0)
			return;
		using (var paint = new SKPaint())
		{
			paint.IsAntialias = true;
			paint.Color = new SKColor(0xff, 0x00, 0x00, 0x4d); // 30 % 不透明度
			paint.Typeface = TrialMarkTypeface();
			// Measures at size 100 so that measured.Width / 100 is the text width per unit of
			// size. For example, a width of 250 at size 100 gives 2.5, which goes to
			// Util.TrialMark2DEmSize along with the box size and 8f.
			paint.TextSize = 100f;
			var measured = new SKRect();
			paint.MeasureText(text, ref measured);
			// Text with no visible glyph bounds would give a zero width per unit, so nothing is
			// drawn.
			if (measured.Width <= 0 || measured.Height <= 0)
				return;
			paint.TextSize = Util.TrialMark2DEmSize(width, height, measured.Width / 100f, 8f);
			paint.MeasureText(text, ref measured);
			// Measured bounds are relative to the baseline origin, so subtracting their midpoint
			// centres the glyph box itself in the rectangle, not the baseline.
			float tx = x + width / 2 - measured.MidX;
			float ty = y + height / 2 - measured.MidY;
			Canvas.DrawText(text, tx, ty, paint);
		}
	}

	private static SKTypeface TrialMarkTypeface()
	{
		// The first successful lookup is cached, and every later call reuses it.
		if (_trialMarkTypeface != null)
		{
			return _trialMarkTypeface;
		}
		SKTypeface tf = null;
		try
		{
			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			foreach (var name in assembly.GetManifestResourceNames())
			{
				// Takes the first resource whose name ends with this suffix and stops there, even
				// if its stream comes back null.
				if (name.EndsWith(".Roboto-Bold.ttf", StringComparison.Ordinal))
				{
					using (var stream = assembly.GetManifestResourceStream(name))
					{
						using (var ms = new System.IO.MemoryStream())
						{
							if (stream != null)
							{
								stream.CopyTo(ms);
								tf = SKTypeface.FromData(SKData.CreateCopy(ms.ToArray()));
							}
						}
					}
					break;
				}
			}
		}
		catch
		{
			// Any failure while reading or decoding the resource falls through to the Arial Bold
			// lookup below.
			tf = null;
		}
		if (tf == null)
		{
			// Use Arial Bold for TrialMessage if embedded Roboto Bold fails
			tf = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
		}
		_trialMarkTypeface = tf;
		return tf;
	}

	internal void FillRectangle(SKColor color, RectangleF rect)
	{
		// Antialiasing is off, so bar edges are filled as whole pixels rather than blended into
		// the background.
		var paint = new SKPaint
		{
			Style = SKPaintStyle.Fill,
			Color = color,
			IsAntialias = false,
		};
		using (paint)
		{
			// Converts position and size into Skia's left, top, right, bottom: (2, 3, 4, 5)
			// becomes (2, 3, 6, 8).
			var rectangle = new SKRect(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
			this.Canvas.DrawRect(rectangle, paint);
		}
	}
	internal void FillRectangle(SKColor color, float x, float y, float w, float h)
	{
		var paint = new SKPaint
		{
			Style = SKPaintStyle.Fill,
			Color = color,
			IsAntialias = false,
		};
		using (paint)
		{
			var rectangle = new SKRect(x, y, x + w, y + h);
			this.Canvas.DrawRect(rectangle, paint);
		}
	}

	internal void DrawString(string text, PelriraFont font, SKColor color, float x, float y)
	{
		if (Canvas != null)
		{
			using (var paint = new SKPaint())
			{
				paint.Color = color;

				if (font != null)
				{
					try
					{
						// Each style maps to a weight and slant of the named family; the default
						// case leaves the paint's typeface unset.
						switch (font.Style)
						{
							case FontStyle.Regular:
								paint.Typeface = SKTypeface.FromFamilyName(font.Name, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
								break;
							case FontStyle.Bold:
								paint.Typeface = SKTypeface.FromFamilyName(font.Name, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
								break;
							case FontStyle.Italic:
								paint.Typeface = SKTypeface.FromFamilyName(font.Name, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Italic);
								break;
							case FontStyle.BoldItalic:
								paint.Typeface = SKTypeface.FromFamilyName(font.Name, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Italic);
								break;
							default:
								break;
						}
					}
					catch
					{
						// If the family lookup throws, Roboto-Regular is requested instead, at the
						// font's own size.
						paint.Typeface = SKTypeface.FromFamilyName("Roboto-Regular", SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
					}
					paint.TextSize = font.Size;
				}
				else
				{
					// With no font given, Roboto-Regular at size 16 is requested.
					paint.Typeface = SKTypeface.FromFamilyName("Roboto-Regular", SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
					paint.TextSize = 16;
				}
				// DrawText takes the baseline's y, so adding the text size treats y as roughly the
				// top of the text.
				Canvas.DrawText(text, x, y + paint.TextSize, paint);

			}
		}
	}
	/// <summary>
	/// 大きい場合に回転させる場合、サイズ変更した画像を読み取る場合はstreamにイメージを格納する
	/// java.awt対応
	/// </summary>
	internal MemoryStream DrawImage(MauiGraphics g, float x, float y, float width, float height, string path, float upc_x = 0)
  {
    MemoryStream stream = new MemoryStream();
    // A non-zero x together with a path crops the image. The region (x, y, width, height) of g's
    // surface is copied to the origin of a new surface whose width also covers x + upc_x; with x
    // 10, upc_x 5 and width 100, that surface is 115 wide.
    if (x != 0 && path != null)
    {
      MauiGraphics MauiGraphics = new MauiGraphics((int)(x + upc_x + width), (int)height);
      using (var image = g.Context.Snapshot())
      {
	      var source = new SKRect(x, y, x + width, y + height);
	      var destination = new SKRect(0, 0, width, height);

				MauiGraphics.Canvas.DrawImage(image, source, destination);
      }
      using (var image = MauiGraphics.Context.Snapshot())
      {
	      using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
	      {
		      data.SaveTo(stream);
	      }
      }
      MauiGraphics.Context.Dispose();
    }
    else
    {
      using (var image = g.Context.Snapshot())
      {
	      using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
	      {
		      data.SaveTo(stream);
	      }
      }
    }
    // g's surface is disposed on every path, so g must not draw or snapshot again.
    g.Context.Dispose();
    // path is only tested for null here. With a path, the PNG stream is returned as written,
    // without the rewind below; without one, the PNG is decoded, drawn onto this canvas at (x, y,
    // width, height), and null is returned.
    if (path != null)
    {
      return stream;
    }
    stream.Position = 0;

    using (var image2 = SKImage.FromEncodedData(stream))
    {
	    var destRect = new SKRect(x, y, x + width, y + height);
	    Canvas.DrawImage(image2, destRect);

    }
    return null;
  }

	/// <summary>
	/// SaveRotateImage
	/// </summary>
	internal void SaveRotateImage(float inAngle, SKSurface surface, float width, float height, float fontSize, string path, SKEncodedImageFormat imageFormat, out MemoryStream memory, SKColor backColor , MemoryStream inStream = null)
  {
    memory = null;
    // Moves fontSize 9% toward 16: 12 becomes 13.08 and 20 becomes about 18.35, while 16 and 0
    // stay unchanged.
    if (fontSize != 0)
    {
      if (fontSize < 16)
      {
        fontSize *= 1.09f;
      }
      else if (fontSize > 16)
      {
        fontSize /= 1.09f;
      }
    }

    var align8Width = (int)width;
    // The label's full height counts the text band, so it is height + fontSize.
    var align8Height = (int)(height + fontSize);

    if (inAngle != 0)
    {
      float radians = inAngle * ((float)Math.PI / 180f);
      var cos = Math.Abs(Math.Cos(radians));
      var sin = Math.Abs(Math.Sin(radians));

      // The bounding box of the rotated label: width 100, height 50, fontSize 0 at 90 degrees
      // gives 50 by 100.
      align8Width = (int)(width * cos + (height + fontSize) * sin);
      align8Height = (int)(width * sin + (height + fontSize) * cos);
    }
    const int _ALIGN = 8;
    const int _MASK = ~(_ALIGN - 1);
    // Rounds each side up to a multiple of 8 by adding 7 and clearing the low three bits: 50
    // becomes 56 and 100 becomes 104.
    var alignedWidth = (align8Width + _ALIGN - 1) & _MASK;

    var alignedHeight = (align8Height + _ALIGN - 1) & _MASK;

		var image2 = surface.Snapshot();
    using (var rotatedImage = new SKBitmap(alignedWidth, alignedHeight))
    {
	    using (var context = new SKCanvas(rotatedImage))
	    {
		    // A non-transparent backColor fills the bitmap. Otherwise formats other than PNG and
		    // GIF get white, and PNG and GIF keep their transparency.
		    if (backColor != SKColors.Transparent)
		    {
			    context.Clear(backColor);
		    }
		    else
		    {
			    //書き込むなら白背景ビットマップ以外もこの処理を行う
			    if (imageFormat != SKEncodedImageFormat.Png && imageFormat != SKEncodedImageFormat.Gif)
			    {
				    context.Clear(SKColors.White);
			    }
		    }


		    if (inStream != null)
		    {
			    inStream.Position = 0;
			    using (var backgroundImage = SKImage.FromEncodedData(inStream))
			    {

				    // The transform moves to the centre of the unaligned output, rotates, and then
				    // offsets by half the label so the label's centre lands there; integer
				    // division applies to align8Width / 2.
				    if (inAngle != 0)
				    {
					    context.Translate(align8Width / 2, align8Height / 2);
					    context.RotateDegrees(inAngle);
					    //ラベル画像座標調整
					    context.Translate(-width / 2, -(height + fontSize) / 2);
				    }
				    // The background is scaled into (0, 0, width, height) under the rotation that
				    // is now active.
				    context.DrawImage(backgroundImage, new SKRect(0, 0, backgroundImage.Width, backgroundImage.Height), new SKRectI(0, 0, (int)width, (int)height));
			    }
		    }
		    // The transform from the background branch is never restored, so it is applied a
		    // second time only when there was no background.
		    if (inAngle != 0 && inStream == null)
		    {
			    context.Translate(align8Width / 2, align8Height / 2);
			    context.RotateDegrees(inAngle);
			    //ラベル画像座標調整
			    context.Translate(-width / 2, -(height + fontSize) / 2);
		    }

		    // The surface snapshot is drawn at the origin under whichever rotation is active, on
		    // top of any background.
		    context.DrawImage(image2, 0, 0);

		    using (var skImage = SKImage.FromBitmap(rotatedImage))
		    {
			    memory = EncodeSkImageToStream(skImage, imageFormat, path);
		    }
	    }
    }
  }
	private MemoryStream EncodeSkImageToStream(SKImage image, SKEncodedImageFormat imageformat, string path)
	{
		// Encodes at quality 100 into a new stream rewound to position 0, which the caller owns; a
		// non-empty path also gets the same bytes written to that file.
		using (var skData = image.Encode(imageformat, 100))
		{
			MemoryStream stream = new MemoryStream();

			skData.SaveTo(stream);
			stream.Seek(0, System.IO.SeekOrigin.Begin);
			if (!string.IsNullOrEmpty(path)) System.IO.File.WriteAllBytes(path, skData.ToArray());
			return stream;
		}
	}

}

internal class RectangleF
{
  private SKRect _rect;

  internal RectangleF(float x, float y, float width, float height)
  {
    _rect = new SKRect(x, y, x + width, y + height);
  }

  public float X
  {
    get { return _rect.Left; }
    // Moves only the left edge, so Width changes: with a left of 10 and a width of 20, setting X =
    // 15 gives a width of 15. Y affects Height the same way.
    set { _rect.Left = value; }
  }
  public float Y
  {
    get { return _rect.Top; }
    set { _rect.Top = value; }
  }
  public float Width { get { return _rect.Width; } }
  public float Height { get { return _rect.Height; } }
}
