using SkiaSharp;
using System.IO;
using System.Reflection;

namespace Pelrira.BarCode.Skia;

internal static class FontManager
{
	internal static PelriraFont DefaultFont { get; private set; }

	internal static void LoadDefaultFont()
	{
		// Only the presence of this resource is checked; its bytes are not read, and the font is
		// registered by name alone.
		string resourceName = "Pelrira.BarCode.Skia.fonts.roboto_hinted.Roboto-Regular.ttf";
		Assembly executingAssembly = Assembly.GetExecutingAssembly();
		using (Stream ? stream = executingAssembly.GetManifestResourceStream(resourceName))
		{
			// If the resource is missing, DefaultFont stays null and the PelriraFont constructors
			// fall back on it.
			if (stream != null)
			{
				DefaultFont = new PelriraFont("Roboto-Regular", 12);
			}
		}
	}
}
