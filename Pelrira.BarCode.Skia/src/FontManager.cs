using SkiaSharp;
using System.IO;
using System.Reflection;

namespace Pelrira.BarCode.Skia;

internal static class FontManager
{
	internal static PelriraFont DefaultFont { get; private set; }

	/// <summary>
	/// The default font is loaded on first use of DefaultFont. The PelriraFont made inside
	/// LoadDefaultFont sees DefaultFont still null and takes its "Roboto-Regular" branch.
	/// </summary>
	static FontManager()
	{
		LoadDefaultFont();
	}

	internal static void LoadDefaultFont()
	{
		// Only the presence of this resource is checked; its bytes are not read, and the font is
		// registered by name alone.
		string resourceName = "Pelrira.BarCode.Skia.fonts.roboto_hinted.Roboto-Regular.ttf";
		Assembly executingAssembly = Assembly.GetExecutingAssembly();
		using (Stream ? stream = executingAssembly.GetManifestResourceStream(resourceName))
		{
			// The resource is embedded from src/fonts/roboto_hinted; were it missing, DefaultFont
			// would stay null.
			if (stream != null)
			{
				DefaultFont = new PelriraFont("Roboto-Regular", 12);
			}
		}
	}
}
