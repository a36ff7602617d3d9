/*
 * Sets up the standard Times-Italic as a Type1 font with a fixed descriptor at weight 400 and an
 * italic angle of -16 degrees; Flags 32 marks the font nonsymbolic under the PDF font flags.
 */
namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// TimesRomanItalic の概要の説明です。
	/// </summary>
	internal class TimesRomanItalic : TTFont {
		private static Name TIMES_ROMAN_ITALIC = new Name("Times-Italic");

		public TimesRomanItalic() {
			FontDescriptor fd = new FontDescriptor();

			SubType = PdfFont.TYPE1;
			BaseFont = TIMES_ROMAN_ITALIC;
			FontDescriptor = fd;

			fd.FontName = BaseFont;
			fd.Flags = 32;
			fd.ItalicAngle = -16;
			fd.Ascent = 891;
			fd.Descent = -216;
			fd.CapHeight = 694;
			fd.AvgWidth = 402;
			fd.MaxWidth = 1831;
			fd.FontWeight = 400;
			fd.XHeight = 250;
			fd.Leading = 42;
			fd.StemV = 40;
			fd.FontBBox = new PdfRectangle(-498, -216, 1333, 694);
		}
	}
}
