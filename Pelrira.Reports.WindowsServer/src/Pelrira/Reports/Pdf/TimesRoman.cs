/*
 * Sets up the standard Times-Roman as a Type1 font with a fixed descriptor of weight-400 metrics
 * and no italic angle; Flags 32 marks the font nonsymbolic under the PDF font flags.
 */
namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// TimesRoman の概要の説明です。
	/// </summary>
	internal class TimesRoman : TTFont {
		private static Name TIMES_ROMAN = new Name("Times-Roman");

		public TimesRoman() {
			FontDescriptor fd = new FontDescriptor();

			SubType = PdfFont.TYPE1;
			BaseFont = TIMES_ROMAN;
			FontDescriptor = fd;

			fd.FontName = BaseFont;
			fd.Flags = 32;
			fd.ItalicAngle = 0;
			fd.Ascent = 891;
			fd.Descent = -216;
			fd.CapHeight = 693;
			fd.AvgWidth = 401;
			fd.MaxWidth = 2568;
			fd.FontWeight = 400;
			fd.XHeight = 250;
			fd.Leading = 42;
			fd.StemV = 40;
			fd.FontBBox = new PdfRectangle(-568, -216, 2000, 693);
		}
	}
}
