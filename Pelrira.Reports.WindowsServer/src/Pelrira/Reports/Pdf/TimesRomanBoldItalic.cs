/*
 * Sets up the standard Times-BoldItalic as a Type1 font with a fixed descriptor at weight 700 and
 * an italic angle of -16 degrees; Flags 32 marks the font nonsymbolic under the PDF font flags.
 */
namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// TimesRomanBoldItalic の概要の説明です。
	/// </summary>
	internal class TimesRomanBoldItalic : TTFont {
		private static Name TIMES_ROMAN_BOLD_ITALIC = new Name("Times-BoldItalic");

		public TimesRomanBoldItalic() {
			FontDescriptor fd = new FontDescriptor();

			SubType = PdfFont.TYPE1;
			BaseFont = TIMES_ROMAN_BOLD_ITALIC;
			FontDescriptor = fd;

			fd.FontName = BaseFont;
			fd.Flags = 32;
			fd.ItalicAngle = -16;
			fd.Ascent = 891;
			fd.Descent = -216;
			fd.CapHeight = 667;
			fd.AvgWidth = 412;
			fd.MaxWidth = 1948;
			fd.FontWeight = 700;
			fd.XHeight = 250;
			fd.Leading = 42;
			fd.StemV = 41;
			fd.FontBBox = new PdfRectangle(-547, -216, 1401, 677);
		}
	}
}
