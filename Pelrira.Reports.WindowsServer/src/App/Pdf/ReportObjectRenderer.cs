/*
 * Draws one report object's frame and text into PDF content, measuring with a 600 dpi pixel
 * Graphics and multiplying device units by 0.12 to get points. Within one saved state it rotates,
 * fills, strokes and marks the box. It then either fills a glyph path stretched to the box
 * (elastic text) or lets TextRenderer.JustifyLines drive a local callback that writes real text or
 * falls back to glyph outlines.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Globalization;
using App.Pdf.Strings;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Wpf.Windows;

namespace App.Pdf;

internal static class ReportObjectRenderer
{
	internal static void Draw(PdfGraphics2D contents, ReportObject obj)
	{
		if(string.IsNullOrEmpty(obj.Text))
			return;

		string text=TextRenderer.NormalizeText(obj.Text);
		// The 1x1 bitmap only supplies a 600 dpi Graphics for measuring; nothing is painted on it.
		using var referenceBitmap=new Bitmap(1, 1);
		referenceBitmap.SetResolution(600F, 600F);
		using var g=Graphics.FromImage(referenceBitmap);
		g.PageUnit=GraphicsUnit.Pixel;
		g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.SystemDefault;
		float x=ToDeviceUnits(obj.X), y=ToDeviceUnits(obj.Y), width=ToDeviceUnits(obj.Width), height=ToDeviceUnits(obj.Height);
		FontStyle style=(obj.FontBold ? FontStyle.Bold : FontStyle.Regular)
			| (obj.FontItalic ? FontStyle.Italic : FontStyle.Regular)
			| (obj.FontUnderline ? FontStyle.Underline : FontStyle.Regular)
			| (obj.FontStrikeout ? FontStyle.Strikeout : FontStyle.Regular);
		using var font=new Font(string.IsNullOrWhiteSpace(obj.FontFamily)? StringTable.GetString057(): obj.FontFamily, (float) Math.Max(1, obj.FontSizePt), style);
		using var brush=new SolidBrush(ParseColor(obj.TextColor, Color.Black));
		// Every exit, including the early returns below, reaches the RestoreState in the finally
		// that pairs with this call.
		contents.ReferenceString();
		try
		{
			if(obj.Rotation!=0)
				contents.RotateAround((float)obj.Rotation, x*0.12F, (y+height)*0.12F);
			if(obj.FillEnabled)
			{
				using var fill=new SolidBrush(ParseColor(obj.FillColor, Color.Transparent));
				contents.SetExtGState(fill.Color.A);
				contents.FillRectangle(fill, x*0.12F, y*0.12F, width*0.12F, height*0.12F);
			}
			if(obj.StrokeWidth>0)
			{
				// Pen width is StrokeWidth*72/25.4, while PenFactory's dash scaling works from the
				// same StrokeWidth rounded through the 23.622047 factor.
				using var pen=PenFactory.CreatePen(ParseColor(obj.StrokeColor, Color.Black), obj, (float)(obj.StrokeWidth*72D/25.4D));
				contents.SetExtGState(pen.Color.A);
				using var path=new GraphicsPath(); path.AddRectangle(new RectangleF(x*0.12F, y*0.12F, width*0.12F, height*0.12F));
				contents.StrokeClosedPath(pen, path);
			}
			if(obj.PdfClipOverflow)
				contents.AppendRectangle(new RectangleF(x*0.12F, y*0.12F, width*0.12F, height*0.12F));
			contents.SetExtGState(brush.Color.A);
			if(TextRenderer.IsElasticAllowed(obj))
			{
				if(width<=0 || height<=0) return;
				using var refFont=new Font(font.Name, 50F, font.Style, GraphicsUnit.World);
				SizeF refSize=g.MeasureString(text, refFont);
				if(refSize.Width<=0 || refSize.Height<=0) return;
				float relativeHeight=font.GetHeight(g);
				// With a fixed font height the line is offset by height minus line height for one
				// alignment string, by half that for two others, and by zero otherwise; stretched
				// text always uses zero.
				float plotY=obj.FixedFontHeight
					? (obj.VerticalAlignment==StringTable.GetString063()? height-relativeHeight: obj.VerticalAlignment==StringTable.GetString065() || obj.VerticalAlignment==StringTable.GetString064()? (height-relativeHeight)/2.0F: 0F)
					: 0F;
				float scaleX=width/refSize.Width;
				// Example: a box width of 1200 over a measured width of 600 gives scaleX 2.
				float scaleY=(obj.FixedFontHeight? relativeHeight: height)/refSize.Height;
				// For vertical text scaleX grows and scaleY shrinks by the character count: four
				// characters multiply scaleX by 4 and divide scaleY by 4.
				if(obj.TextVertical) {scaleX*=text.Length;scaleY/=text.Length;}
				using var vectorPath=new GraphicsPath();
				using var cellFormat=new StringFormat{ FormatFlags= obj.TextVertical? StringFormatFlags.DirectionVertical: 0};
				vectorPath.AddString(text, font.FontFamily, (int)font.Style, 50F, new PointF(0, 0), cellFormat);
				const float gdi600ToPdfPointMatrixScale=72F/600F;
				using(var pdfPointScale=new Matrix(gdi600ToPdfPointMatrixScale,0,0,gdi600ToPdfPointMatrixScale,0,0)) vectorPath.Transform(pdfPointScale);
				contents.Translate(x * 0.12F, (y + plotY) * 0.12F);
				contents.Scale(scaleX, scaleY);
				contents.FillPath(brush,vectorPath);
				if(obj.TextOutlineWidth>0)
				{
					using var outlinePen=new Pen(ParseColor(obj.TextOutlineColor, Color.Black), (float)obj.TextOutlineWidth * 0.12F);
					contents.SetExtGState(outlinePen.Color.A);
					contents.StrokePathWithWidth(outlinePen,vectorPath);
				}
				GdiPdfSearchText.Write(contents, obj.TextVertical ? text.Replace(StringTable.GetString004(), StringTable.GetString003()).Replace(StringTable.GetString005(), StringTable.GetString003()) : text, font, 6F, obj.TextVertical ? 3 : 0, 0, obj.TextVertical);
				return;
			}
			if (obj.Justify)
			{
				contents.PdfFontName=obj.PdfFontFamily;
				contents.PdfDefaultFontName=obj.FontFamily;
				using var pdfFont=new Font(font.FontFamily, 100F, font.Style, GraphicsUnit.Point);
				// Text is set in a 100pt font and scaled down: a 12pt font gives pdfScale 0.12.
				var pdfScale=font.SizeInPoints/pdfFont.Size;
				void RenderString(string text, float x, float y, StringFormat format)
				{
					// A non-empty line made only of tabs draws nothing; an empty string carries
					// on.
					if(text.Length>0)
						if(text.All(c=>c=='\t')) return;
					float height=font.GetHeight(g);
					// Ascent in 600 dpi pixels: size/72*600 times cell ascent over em height.
					float baseline=font.SizeInPoints/72F*600F*font.FontFamily.GetCellAscent(style)/font.FontFamily.GetEmHeight(style);
					float lineOffset=format?.LineAlignment switch{StringAlignment.Center=>height/2F,StringAlignment.Far=>height,_=>0F};
					y-=lineOffset;
					// PDF cursor positions are baseline-based. Convert GDI's top position before writing text.
					float cursorY=y+baseline;
					// With the 100pt font this is 11; it is subtracted from x and added to y in
					// the scaled space.
					int shift=1+(int)(pdfFont.Size/10F);
					if(!GdiPdfTextLayer.CanUseWriterFont(contents,pdfFont,text))
					{
						using var path=new GraphicsPath();
						using var pathFormat=format==null? new StringFormat(): (StringFormat)format.Clone();
						// AddString applies the format's alignment itself, so the path starts from
						// the unadjusted y rather than the shifted one.
						path.AddString(text, font.FontFamily, (int)font.Style, font.SizeInPoints/72F*600F, new PointF(x, y+lineOffset), pathFormat);
						using var pathScale=new Matrix(0.12F, 0, 0, 0.12F, 0, 0);
						path.Transform(pathScale);
						contents.FillPath(brush,path);
						GdiPdfTextLayer.Write(contents,new SingleItemList<GdiPdfTextLayer.Piece>(new GdiPdfTextLayer.Piece(text,x*0.12F+font.SizeInPoints/6F,(y+baseline)*0.12F,0)),font.SizeInPoints,false);
						return;
					}
					contents.ReferenceString();
					try
					{
						contents.Scale(pdfScale,pdfScale);
						// Coordinates are divided by pdfScale because the Scale just applied
						// multiplies them back.
						contents.DrawTextLines(text,pdfFont,brush,(x*0.12F+font.SizeInPoints/6F)/pdfScale-shift,(cursorY*0.12F)/pdfScale-pdfFont.Size+shift);
					}
					finally { contents.RestoreState(); }
				}
				TextRenderer.JustifyLines(g, obj, font, x, y, width, height, RenderString);
			}
		} finally { contents.RestoreState(); }
	}

	static Color ParseColor(string value, Color fallback)
	{
		// A plain integer is read as packed ARGB. Eight hex digits are read as AARRGGBB. Anything
		// else is parsed as an HTML colour. An unset colour gives the fallback.
		if(value==null)
			return fallback;
		// Integers are tried first: "12345678" is read as a decimal number, not as AARRGGBB.
		if(int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int raw))
			return Color.FromArgb(raw);
		string hex=value.TrimStart('#');
		if(hex.Length==8 && hex.All(Uri.IsHexDigit))
			return Color.FromArgb((int)Convert.ToUInt32(hex, 16));
		return ColorTranslator.FromHtml(value);
	}

	internal static float ToDeviceUnits(double value)
	{
		// Rounds to the nearest integer with halves going toward zero: 1.0 gives 23.62, then 24;
		// points of -2.5 give -2 and -2.7 give -3.
		float points = (float)value * 23.622047F;
		int intPart=(int)points;
		int nextPart=intPart+(points<0? -1: 1);
		float diffFloor=points-intPart, diffNext=nextPart-points;
		if(points<0)
			return diffFloor>=diffNext ? intPart : nextPart;
		if(diffFloor<=diffNext)
			return intPart;
		return nextPart;
	}
}
