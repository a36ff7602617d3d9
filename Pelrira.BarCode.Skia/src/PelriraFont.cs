/*
 * Describes a font by name, size and style; the constructors fall back to
 * FontManager.DefaultFont's values for names they don't accept.
 */
namespace Pelrira.BarCode.Skia;

public class PelriraFont
{
	static internal readonly float FontScale = 0.6f;

	public string Name { get; set; }
	public float Size { get; set; }

	internal float SizeInPoint
	{
		get
		{
			return Size;
		}
	}

	public FontStyle Style { get; set; }

	public PelriraFont() { }

	public PelriraFont(string fontName, float fontSize)
	{
		// Keeps any name that differs from the default's; the default's own name is kept only if
		// it is Roboto-Regular.
		if (FontManager.DefaultFont != null && FontManager.DefaultFont.Name != fontName)
		{
			Name = fontName;
			Size = fontSize;
		}
		else
		{
			if (fontName == "Roboto-Regular")
			{
				Name = fontName;
				Size = fontSize;
			}
			else
			{
				// Not reached while the embedded default loads, as its name is "Roboto-Regular".
				Name = FontManager.DefaultFont.Name;
				Size = FontManager.DefaultFont.Size;
			}
		}
		Style = FontStyle.Regular;
	}
	public PelriraFont(string fontName, float fontSize, FontStyle fontStyle = FontStyle.Regular)
	{
		// Unlike the two-argument form, this keeps only the default's name or Roboto-Regular. With
		// a Roboto-Regular default, ("Arial", 10, Bold) takes the default's name, size and style.
		if (FontManager.DefaultFont != null && FontManager.DefaultFont.Name == fontName)
		{
			Name = fontName;
			Size = fontSize;
			Style = fontStyle;
		}
		else
		{
			if(fontName == "Roboto-Regular")
			{
				Name = fontName;
				Size = fontSize;
				Style = fontStyle;
			}
			else
			{
				Name = FontManager.DefaultFont.Name;
				Size = FontManager.DefaultFont.Size;
				Style = FontManager.DefaultFont.Style;
			}
		}
	}

	internal bool IsBold
	{
		get
		{
			// BoldItalic counts as both bold and italic.
			if (this.Style == FontStyle.Bold) return true;
			else if (this.Style == FontStyle.BoldItalic) return true;
			else return false;
		}
	}
	internal bool IsItalic
	{
		get
		{
			if (this.Style == FontStyle.Italic) return true;
			else if (this.Style == FontStyle.BoldItalic) return true;
			else return false;
		}
	}

}
