/*
 * Sets up the standard Times-Bold as a Type1 font with a fixed descriptor at weight 700 and no
 * italic angle; Flags 32 marks the font nonsymbolic in the PDF font descriptor flags.
 */
namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// TimesRomanBold の概要の説明です。
	/// </summary>
	internal class TimesRomanBold : TTFont {
		private static Name TIMES_ROMAN_BOLD = new Name("Times-Bold");

		public TimesRomanBold() {
			FontDescriptor fd = new FontDescriptor();

			SubType = PdfFont.TYPE1;
			BaseFont = TIMES_ROMAN_BOLD;
			FontDescriptor = fd;

			fd.FontName = BaseFont;
			fd.Flags = 32;
			fd.ItalicAngle = 0;
			fd.Ascent = 891;
			fd.Descent = -216;
			fd.CapHeight = 677;
			fd.AvgWidth = 427;
			fd.MaxWidth = 2558;
			fd.FontWeight = 700;
			fd.XHeight = 250;
			fd.Leading = 42;
			fd.StemV = 42;
			fd.FontBBox = new PdfRectangle(-558, -216, 2000, 677);
		}
	}
}
