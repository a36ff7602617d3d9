/*
 * Defines four fixed variants of one standard font family. Each class derives from CidFont2, marks
 * its subtype as TYPE1 and takes its base font name from StringTable. It then fills a new
 * FontDescriptor2 with constant metrics instead of reading a font file. The variants differ only
 * in name, weight, italic angle, stem width, cap height, widths and bounding box.
 */
using App.Pdf.Core;
using App.Pdf.Strings;

namespace App.Pdf.StandardFonts {
	// ---- Source: Base14Font.cs ----
	using System;
	internal class TimesRomanFont:CidFont2 {
		private static PdfName TIMES_ROMAN=new PdfName(StringTable.GetString444());
		public TimesRomanFont() {
			FontDescriptor2 md=new FontDescriptor2();
			this.SubType=PdfFont.TYPE1;
			this.BaseFont=TIMES_ROMAN;
			FontDescriptor=md;
			// FontName copies BaseFont, so BaseFont must be assigned first; swapping the two lines
			// would copy the earlier value.
			md.FontName=BaseFont;
			md.Flags=32;
			md.ItalicAngle=0;
			// Ascent and Descent span 891 + 216 = 1107 units; the descent is negative because it
			// lies below the baseline.
			md.Ascent=891;
			md.Descent=-216;
			md.CapHeight=693;
			md.AvgWidth=401;
			md.MaxWidth=2568;
			md.FontWeight=400;
			md.XHeight=250;
			md.Leading=42;
			md.StemV=40;
			md.FontBBox=new PdfRectangle(-568,-216,2000,693);
		}

	}
	internal class TimesBoldFont:CidFont2 {
		private static PdfName TIMES_ROMAN_BOLD=new PdfName(StringTable.GetString445());
		public TimesBoldFont() {
			FontDescriptor2 md=new FontDescriptor2();
			this.SubType=PdfFont.TYPE1;
			this.BaseFont=TIMES_ROMAN_BOLD;
			FontDescriptor=md;
			md.FontName=BaseFont;
			md.Flags=32;
			md.ItalicAngle=0;
			md.Ascent=891;
			md.Descent=-216;
			md.CapHeight=677;
			md.AvgWidth=427;
			md.MaxWidth=2558;
			// Weight 700, against 400 in the roman variant; StemV rises from 40 to 42 alongside
			// it.
			md.FontWeight=700;
			md.XHeight=250;
			md.Leading=42;
			md.StemV=42;
			md.FontBBox=new PdfRectangle(-558,-216,2000,677);
		}

	}
	internal class TimesItalicFont:CidFont2 {
		private static PdfName TIMES_ROMAN_ITALIC=new PdfName(StringTable.GetString446());
		public TimesItalicFont() {
			FontDescriptor2 md=new FontDescriptor2();
			this.SubType=PdfFont.TYPE1;
			this.BaseFont=TIMES_ROMAN_ITALIC;
			FontDescriptor=md;
			md.FontName=BaseFont;
			md.Flags=32;
			// A negative italic angle slopes glyphs to the right.
			md.ItalicAngle= -16;
			md.Ascent=891;
			md.Descent=-216;
			md.CapHeight=694;
			md.AvgWidth=402;
			md.MaxWidth=1831;
			md.FontWeight=400;
			md.XHeight=250;
			md.Leading=42;
			md.StemV=40;
			md.FontBBox=new PdfRectangle(-498,-216,1333,694);
		}

	}
	internal class TimesBoldItalicFont:CidFont2 {
		private static PdfName TIMES_ROMAN_BOLD_ITALIC=new PdfName(StringTable.GetString447());
		public TimesBoldItalicFont() {
			FontDescriptor2 md=new FontDescriptor2();
			this.SubType=PdfFont.TYPE1;
			this.BaseFont=TIMES_ROMAN_BOLD_ITALIC;
			FontDescriptor=md;
			md.FontName=BaseFont;
			md.Flags=32;
			md.ItalicAngle= -16;
			md.Ascent=891;
			md.Descent=-216;
			md.CapHeight=667;
			md.AvgWidth=412;
			md.MaxWidth=1948;
			md.FontWeight=700;
			md.XHeight=250;
			md.Leading=42;
			md.StemV=41;
			md.FontBBox=new PdfRectangle(-547,-216,1401,677);
		}

	}
}
