using App.Pdf;
using App.Pdf.Strings;
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

#pragma warning disable CS0436 // Type conflicts with imported type
#pragma warning disable CS1591 // Missing XML comment

namespace App.Pdf {
	// ---- Source: Resources.cs ----
	internal class PdfResources : PdfObject {
		internal PdfName GetOpacityState(byte alpha) {
			PdfName name=new PdfName(StringTable.GetString372()+alpha.ToString());
			if(!gdiOpacityDictionary_.ContainsKey(name)) {
				PdfDictionary state=new PdfDictionary();
				state.SetValue(new PdfName(StringTable.GetString012()),new PdfName(StringTable.GetString373()));
				string value=(alpha/255.0).ToString(StringTable.GetString374(),System.Globalization.CultureInfo.InvariantCulture);
				state.SetValue(new PdfName(StringTable.GetString375()),value);
				state.SetValue(new PdfName(StringTable.GetString376()),value);
				gdiOpacityDictionary_.SetValue(name,state);
			}
			dict_.SetValue(EXTGSTATE,gdiOpacityDictionary_);
			return name;
		}
		internal PdfName GetHatchPatternName(PdfDocument document,bool[] pattern,System.Drawing.Color color,float cell,float offset) {
			StringBuilder key=new StringBuilder();
			for(int i=0;i < pattern.Length;i++) {
				key.Append(pattern[i] ? '1' : '0');
			}
			key.Append('/').Append(color.ToArgb()).Append('/').Append(cell).Append('/').Append(offset);
			PdfName name=(PdfName)hatchPatternNames_[key.ToString()];
			if(name==null) {
				PatternStream patternStream=new PatternStream(pattern,color,cell,offset);
				document.Add(patternStream);
				name=new PdfName(StringTable.GetString190()+(hatchPatternNames_.Count + 1).ToString());
				hatchPatternNames_[key.ToString()]=name;
				hatchPatternDictionary_.SetValue(name,patternStream.ReferenceString());
			}
			dict_.SetValue(new PdfName(StringTable.GetString377()),hatchPatternDictionary_);
			return name;
		}
		private static PdfName PROCSET=new PdfName(StringTable.GetString380());
		private static PdfName EXTGSTATE=new PdfName(StringTable.GetString373());
		private static PdfName GS1=new PdfName(StringTable.GetString381());
		private static PdfName FONT=new PdfName(StringTable.GetString355());
		private static PdfName XOBJECT=new PdfName(StringTable.GetString365());
		public static readonly PdfName PDF=new PdfName(StringTable.GetString378());
		public static readonly PdfName TEXT=new PdfName(StringTable.GetString382());
		public static readonly PdfName IMAGE_B=new PdfName(StringTable.GetString383());
		public static readonly PdfName IMAGE_C=new PdfName(StringTable.GetString384());
		public static readonly PdfName IMAGE_I=new PdfName(StringTable.GetString385());
		private PdfDictionary dict_=new PdfDictionary();
		private ArrayList fontList_=new ArrayList();
		private PdfDictionary fontDictionary_=new PdfDictionary();
		private PdfDictionary xObjectDictionary_=new PdfDictionary();
		private PdfDictionary gdiOpacityDictionary_=new PdfDictionary();
		private PdfDictionary hatchPatternDictionary_=new PdfDictionary();
		private Hashtable hatchPatternNames_=new Hashtable();
		private PdfArray procSet_=new PdfArray();
		public PdfResources() {
			procSet_.Add(PDF);
		}
		public void AddFont(PdfFont font) {
			if(fontList_.IndexOf(font)==-1) {
				fontList_.Add(font);
			}
		}
		public void AddXObject(ImageXObject image) {
			PdfName name=image.Name;
			if(name==null) {
				name=new PdfName(StringTable.GetString379()+(xObjectDictionary_.Count + 1).ToString());
				image.Name=name;
			} else if(xObjectDictionary_.ContainsKey(name)) {
				// Already registered with this exact name - skip duplicate
				return;
			}
			xObjectDictionary_.SetValue(name,((PdfObject)image).ReferenceString());
		}
		public new void ReferenceString() {
			if(procSet_.IndexOf(TEXT)==-1) {
				procSet_.Add(TEXT);
			}
		}
		public void AddImageBProcSet() {
			if(procSet_.IndexOf(IMAGE_B)==-1) {
				procSet_.Add(IMAGE_B);
			}
		}
		public void AddImageCProcSet() {
			if(procSet_.IndexOf(IMAGE_C)==-1) {
				procSet_.Add(IMAGE_C);
			}
		}
		public void AddImageIProcSet() {
			if(procSet_.IndexOf(IMAGE_I)==-1) {
				procSet_.Add(IMAGE_I);
			}
		}
		public override string ToString() {
			dict_.Remove(PROCSET);
			dict_.SetValue(PROCSET,procSet_);
			foreach(PdfFont font in fontList_) {
				fontDictionary_.SetValue(font.Name,font.ReferenceString());
			}
			if(fontDictionary_.Count > 0) {
				dict_.Remove(FONT);
				dict_.SetValue(FONT,fontDictionary_);
			}
			PdfStream buffer=new PdfStream();
			buffer.WriteLineFormatted(StringTable.GetString021(),new object[]{ObjectNumber,GenerationNumber});
			buffer.WriteLine(dict_.ToString());
			buffer.WriteLine(StringTable.GetString022());
			return buffer.ToString();
		}
		public override void WriteTo(PdfStream stream) {
			dict_.Remove(PROCSET);
			dict_.SetValue(PROCSET,procSet_);
			foreach(PdfFont font in fontList_) {
				fontDictionary_.SetValue(font.Name,font.ReferenceString());
			}
			if(fontDictionary_.Count > 0) {
				dict_.Remove(FONT);
				dict_.SetValue(FONT,fontDictionary_);
			}
			if(xObjectDictionary_.Count > 0) {
				dict_.Remove(XOBJECT);
				dict_.SetValue(XOBJECT,xObjectDictionary_);
			}
			this.WriteHeader(stream);
			dict_.WriteTo(stream);
			this.WriteFooter(stream);
		}
	}
}

namespace App.Pdf {
	// ---- Source: Pattern.cs ----
	internal class PatternStream : PdfObject {
		private readonly string content_;
		private readonly string matrix_;
		public PatternStream(bool[] pattern,System.Drawing.Color color,float cell,float offset) {
			CultureInfo culture=CultureInfo.InvariantCulture;
			StringBuilder buffer=new StringBuilder();
			buffer.AppendFormat(culture,StringTable.GetString386(),color.R / 255.0,color.G / 255.0,color.B / 255.0);
			for(int row=0;row < 8;row++) {
				for(int col=0;col < 8;col++) {
					if(pattern[row * 8 + col])
						buffer.AppendFormat(culture,StringTable.GetString387(),col,row);
				}
			}
			buffer.Append(StringTable.GetString388());
			content_=buffer.ToString();
			matrix_=string.Format(culture,StringTable.GetString389(),cell,-cell,offset);
		}
		public override void WriteTo(PdfStream buffer) {
			byte[] stream=Encoding.ASCII.GetBytes(content_);
			this.WriteHeader(buffer);
			buffer.WriteLine(StringTable.GetString390()+matrix_+StringTable.GetString391()+stream.Length + StringTable.GetString392());
			buffer.WriteLine(StringTable.GetString212());
			buffer.WriteText(content_);
			buffer.WriteLine(StringTable.GetString298());
			this.WriteFooter(buffer);
		}
	}
}

namespace App.Pdf {
	internal class XrefEntry {
		private int generationNumber_;
		private int offset_;
		private string inUse_=IN_USE_ENTRY;
		public XrefEntry(int offset,int generationNumber,bool inUse) {
			offset_=offset;
			generationNumber_=generationNumber;
			inUse_=inUse ? IN_USE_ENTRY : FREE_ENTRY;
		}
		public override string ToString() {
			PdfStream buffer=new PdfStream();
			buffer.WriteFormatted(StringTable.GetString027(),new object[]{offset_,generationNumber_,inUse_,EOL});
			return buffer.ToString();
		}
		private static string EOL=StringTable.GetString006();
		private static string IN_USE_ENTRY=StringTable.GetString028();
		private static string FREE_ENTRY=StringTable.GetString029();
	}
}

namespace App.Pdf {
	// ---- Source: Pdf_NetManualChange.cs ----
	internal class ToUnicodeCMap : PdfObject {
		private static PdfName LENGTH=new PdfName(StringTable.GetString305());
		private static PdfName FILTER=new PdfName(StringTable.GetString306());
		private static PdfName FLATEDECODE=new PdfName(StringTable.GetString307());
		private PdfDictionary dict_=new PdfDictionary();
		private byte[] compressedData_;
		private Hashtable exactCidToUnicode_;
		internal ToUnicodeCMap(Hashtable cidToUnicode,bool exact)
		{
			if(!exact)
			{
				throw new ArgumentException(StringTable.GetString393());
			}
			exactCidToUnicode_=cidToUnicode;
		}
		internal ToUnicodeCMap(Hashtable gidToUnicode) {
			// Invert the map: values become keys, the first key seen wins.
			Hashtable cidToUnicode=new Hashtable();
			foreach(DictionaryEntry entry in gidToUnicode)
			{
				int gid=(int)entry.Key;
				int unicode=(int)entry.Value;
				if(!cidToUnicode.ContainsKey(unicode))
				{
					cidToUnicode[unicode]=gid;
				}
			}
			string cmap=this.BuildCMap(cidToUnicode);
			byte[] buf=Encoding.ASCII.GetBytes(cmap);
			compressedData_=Compressor.Compress(buf);
			dict_.SetValue(LENGTH,compressedData_.Length.ToString());
			dict_.SetValue(FILTER,FLATEDECODE);
		}
		private string BuildCMap(Hashtable cidToUnicode) {
			StringBuilder buf=new StringBuilder();
			buf.Append(StringTable.GetString394());
			buf.Append(StringTable.GetString395());
			buf.Append(StringTable.GetString396());
			buf.Append(StringTable.GetString397());
			buf.Append(StringTable.GetString398());
			buf.Append(StringTable.GetString399());
			buf.Append(StringTable.GetString400());
			buf.Append(StringTable.GetString401());
			buf.Append(StringTable.GetString402());
			// Sort source codes for deterministic output
			ArrayList keys=new ArrayList(cidToUnicode.Keys);
			keys.Sort();
			// Emit mappings in chunks of 100 (PDF cmap limits bfchar blocks to 100 entries each)
			int idx=0;
			while(idx < keys.Count)
			{
				int chunk=System.Math.Min(100,keys.Count - idx);
				buf.Append(chunk.ToString());
				buf.Append(StringTable.GetString403());
				for(int i=0;i < chunk;i++)
				{
					int cid=(int)keys[idx + i];
					int unicode=(int)cidToUnicode[cid];
					buf.Append(StringTable.GetString080());
					buf.Append(cid.ToString(StringTable.GetString404()));
					buf.Append(StringTable.GetString405());
					// Emit UTF-16 code units:
					//  - BMP (0x0000..0xFFFF): single code unit.
					//  - Surrogate pair needed for code points > 0xFFFF.
					if(unicode <= 0xFFFF)
					{
						buf.Append(unicode.ToString(StringTable.GetString404()));
					}
					else
					{
						string s=char.ConvertFromUtf32(unicode);
						buf.Append(((int)s[0]).ToString(StringTable.GetString404()));
						buf.Append(((int)s[1]).ToString(StringTable.GetString404()));
					}
					buf.Append(StringTable.GetString406());
				}
				buf.Append(StringTable.GetString407());
				idx+=chunk;
			}
			buf.Append(StringTable.GetString408());
			buf.Append(StringTable.GetString409());
			buf.Append(StringTable.GetString410());
			buf.Append(StringTable.GetString410());
			return buf.ToString();
		}
		public override void WriteTo(PdfStream output)
		{
			// If exact mapping was provided, build the CMap from it directly.
			if(exactCidToUnicode_!=null)
			{
				var cmap=BuildCMap(exactCidToUnicode_);
				byte[] buf=Encoding.ASCII.GetBytes(cmap);
				compressedData_=Compressor.Compress(buf);
				dict_.SetValue(LENGTH,compressedData_.Length.ToString());
				dict_.SetValue(FILTER,FLATEDECODE);
			}
			this.WriteHeader(output);
			this.dict_.WriteTo(output);
			output.WriteLine(StringTable.GetString212());
			output.Write(compressedData_,0,compressedData_.Length);
			output.WriteLine(StringTable.GetString003());
			output.WriteLine(StringTable.GetString298());
			this.WriteFooter(output);
		}
	}
}

namespace App.Pdf {
	// ---- Source: Trailer.cs ----
	internal class PdfTrailer {
		private int offdetOfLastXref_;
		private PdfDictionary dict_=new PdfDictionary();
		private string SIZE=StringTable.GetString030();
		private string PREV=StringTable.GetString031();
		private string ROOT=StringTable.GetString032();
		public PdfTrailer()
		{
		}
		public int Size 
		{
			set
			{
				this.dict_.SetValue(SIZE,value.ToString());
			}
		}
		public int Prev 
		{
			set
			{
				this.dict_.SetValue(PREV,value.ToString());
			}
		}
		public PdfCatalogReference Root 
		{
			set
			{
				this.dict_.SetValue(ROOT,value.ReferenceString());
			}
		}
		public int OffsetOfLastXref 
		{
			set
			{
				offdetOfLastXref_=value;
			}
		}
		public override string ToString() {
			PdfStream buffer=new PdfStream();
			buffer.WriteLine(StringTable.GetString033());
			this.dict_.WriteTo(buffer);
			buffer.WriteLine(StringTable.GetString034());
			buffer.WriteLine(offdetOfLastXref_.ToString());
			buffer.WriteLine(StringTable.GetString035());
			buffer.Close();
			return buffer.ToString();
		}
		public virtual void WriteTo(PdfStream stream) {
			stream.WriteText(this.ToString());
		}
	}
}

namespace App.Pdf {
	// ---- Source: TtfParser.cs ----
	using System;
	using System.IO;
	using System.Collections;
	using System.Text;

	/// <summary>
	/// Parses TrueType fonts to extract metrics and CMAP data
	/// needed for embedding in PDF documents.
	/// </summary>
	internal class TrueTypeFont
	{
		#region Fields

		private byte[] data_;
		private Hashtable tables_ = new Hashtable();
		private Hashtable unicodeToGlyphId_ = new Hashtable();

		// Head table
		private int unitsPerEm_;
		private short xMin_, yMin_, xMax_, yMax_;
		private int flags_;
		private short indexToLocFormat_;

		// Hhea table
		private short hheaAscent_, hheaDescent_, lineGap_;
		private int numberOfHMetrics_;
		private int numGlyphs_;

		// OS/2 table
		private int os2Version_;
		private short xAvgCharWidth_;
		private int usWeightClass_;
		private short sTypoAscender_, sTypoDescender_, sTypoLineGap_;
		private int usWinAscent_, usWinDescent_;
		private short sCapHeight_;
		private short sxHeight_;
		private int fsSelection_;

		// Post table
		private int italicAngleInt_;
		private int italicAngleFrac_;
		private bool isFixedPitch_;

		// Name strings
		private string fontName_ = StringTable.GetString003();
		private string postScriptName_ = StringTable.GetString003();

		// Advance widths from hmtx
		private int[] advanceWidths_;

		#endregion

		#region Constructors

		/// <summary>
		/// Loads a font from a TrueType font file.
		/// </summary>
		/// <param name="filePath">Path to the font file.</param>
		internal TrueTypeFont(string filePath)
		{
			this.data_ = File.ReadAllBytes(filePath);
			Parse();
		}

		/// <summary>
		/// Loads a font from a byte array.
		/// </summary>
		/// <param name="fontData">The raw font data.</param>
		internal TrueTypeFont(byte[] fontData)
		{
			this.data_ = fontData;
			Parse();
		}

		#endregion

		#region Parsing

		/// <summary>
		/// Main parsing entry point. Reads the table directory, determines
		/// if this is a TrueType Collection, and dispatches to individual
		/// table parsers.
		/// </summary>
		private void Parse()
		{
			int offset = 0;

			uint scalerType = ReadUInt32(offset);
			offset += 4;

			if (scalerType == 0x4F54544F) // 'OTTO'
			{
				throw new Exception(StringTable.GetString036());
			}

			if (scalerType == 0x74746366) // 'ttcf'
			{
				// Use the first font of the collection
				offset = 8;
				uint numFonts = ReadUInt32(offset);
				offset += 4;
				if ((int)numFonts < 1)
				{
					throw new Exception(StringTable.GetString037());
				}
				offset = (int)ReadUInt32(offset);
				ReadUInt32(offset); // sfnt version
				offset += 4;
			}

			// Read table directory
			int numTables = ReadUInt16(offset);
			offset += 2;
			offset += 6; // searchRange, entrySelector, rangeShift

			for (int i = 0; i < numTables; i++)
			{
				string tag = ReadTag(offset);
				offset += 4;
				// checkSum
				offset += 4;
				int tableOffset = (int)ReadUInt32(offset);
				offset += 4;
				int tableLength = (int)ReadUInt32(offset);
				offset += 4;

				tables_[tag] = new int[] { tableOffset, tableLength };
			}

			ParseHead();
			ParseHhea();
			ParseMaxp();
			ParseOS2();
			ParsePost();
			ParseCmap();
			ParseHmtx();
			ParseName();
		}

		/// <summary>
		/// Parses the 'head' table: unitsPerEm, bounding box, indexToLocFormat.
		/// </summary>
		private void ParseHead()
		{
			int[] info = (int[])tables_[StringTable.GetString038()];
			if (info == null) throw new Exception(StringTable.GetString039());

			int offset = info[0];

			offset += 16; // version (4) + fontRevision (4) + checkSumAdjustment (4) + magicNumber (4)

			flags_ = ReadUInt16(offset);
			offset += 2;

			unitsPerEm_ = ReadUInt16(offset);
			offset += 2;

			offset += 16; // created (8) + modified (8)

			xMin_ = ReadInt16(offset);
			offset += 2;
			yMin_ = ReadInt16(offset);
			offset += 2;
			xMax_ = ReadInt16(offset);
			offset += 2;
			yMax_ = ReadInt16(offset);
			offset += 2;

			offset += 6; // macStyle (2) + lowestRecPPEM (2) + fontDirectionHint (2)

			indexToLocFormat_ = ReadInt16(offset);
		}

		/// <summary>
		/// Parses the 'hhea' table: ascent, descent, lineGap, numberOfHMetrics.
		/// </summary>
		private void ParseHhea()
		{
			int[] info = (int[])tables_[StringTable.GetString040()];
			if (info == null) throw new Exception(StringTable.GetString041());

			int offset = info[0];

			offset += 4; // version

			hheaAscent_ = ReadInt16(offset);
			offset += 2;
			hheaDescent_ = ReadInt16(offset);
			offset += 2;
			lineGap_ = ReadInt16(offset);
			offset += 2;

			offset += 24; // advanceWidthMax, minLeftSideBearing, minRightSideBearing, xMaxExtent, caretSlopeRise, caretSlopeRun, caretOffset, reserved1-4, metricDataFormat

			numberOfHMetrics_ = ReadUInt16(offset);
		}

		/// <summary>
		/// Parses the 'maxp' table: numGlyphs.
		/// </summary>
		private void ParseMaxp()
		{
			int[] info = (int[])tables_[StringTable.GetString042()];
			if (info == null) throw new Exception(StringTable.GetString043());

			int offset = info[0];
			offset += 4; // version

			numGlyphs_ = ReadUInt16(offset);
		}

		/// <summary>
		/// Parses the 'OS/2' table (version 0, 2, or 4).
		/// Contains sCapHeight, sxHeight, typo ascender/descender, weight class.
		/// </summary>
		private void ParseOS2()
		{
			int[] info = (int[])tables_[StringTable.GetString044()];
			if (info == null)
			{
				// Derive values from hhea as fallback
				sTypoAscender_ = hheaAscent_;
				sTypoDescender_ = hheaDescent_;
				sCapHeight_ = (short)(unitsPerEm_ * 7 / 10); // Approximate
				sxHeight_ = (short)(unitsPerEm_ / 2);
				usWeightClass_ = 400;
				usWinAscent_ = hheaAscent_;
				usWinDescent_ = Math.Abs(hheaDescent_);
				return;
			}

			int offset = info[0];

			os2Version_ = ReadUInt16(offset);
			offset += 2;

			xAvgCharWidth_ = ReadInt16(offset);
			offset += 2;

			usWeightClass_ = ReadUInt16(offset);
			offset += 2;

			offset += 4; // usWidthClass (2) + fsType (2)
			offset += 22; // 11 x 2 bytes = subscript XY, superscript XY, strikeout XY, firstCharIndex, lastCharIndex
			offset += 10; // panose (10 bytes)
			offset += 16; // ulUnicodeRange1-4 (16 bytes)
			offset += 4; // achVendID (4 bytes)

			fsSelection_ = ReadUInt16(offset);
			offset += 2;

			offset += 4; // usFirstCharIndex, usLastCharIndex

			sTypoAscender_ = ReadInt16(offset);
			offset += 2;
			sTypoDescender_ = ReadInt16(offset);
			offset += 2;
			sTypoLineGap_ = ReadInt16(offset);
			offset += 2;

			usWinAscent_ = ReadUInt16(offset);
			offset += 2;
			usWinDescent_ = ReadUInt16(offset);
			offset += 2;

			if (os2Version_ >= 2 && info[1] >= (offset - info[0] + 8))
			{
				// Version 2+: has sxHeight and sCapHeight
				offset += 8; // ulCodePageRange1-2
				sxHeight_ = ReadInt16(offset);
				offset += 2;
				sCapHeight_ = ReadInt16(offset);
				offset += 2;
			}
			else
			{
				// Approximate from units per em
				sCapHeight_ = (short)(unitsPerEm_ * 7 / 10);
				sxHeight_ = (short)(unitsPerEm_ / 2);
			}
		}

		/// <summary>
		/// Parses the 'post' table: italic angle and fixed pitch flag.
		/// </summary>
		private void ParsePost()
		{
			int[] info = (int[])tables_[StringTable.GetString045()];
			if (info == null)
			{
				return;
			}

			int offset = info[0];

			offset += 4; // version
			italicAngleInt_ = ReadInt16(offset);
			offset += 2;
			italicAngleFrac_ = ReadUInt16(offset);
			offset += 2;

			offset += 4; // underlinePosition (2) + underlineThickness (2)

			uint isFixedPitch = ReadUInt32(offset);
			isFixedPitch_ = (isFixedPitch != 0);
		}

		/// <summary>
		/// Parses the 'cmap' table. Reads Format 12 (full Unicode) and
		/// Format 4 (BMP); Format 12 entries take precedence.
		/// Builds a Hashtable mapping Unicode code point (int) to glyph ID (int).
		/// </summary>
		private void ParseCmap()
		{
			int[] info = (int[])tables_[StringTable.GetString046()];
			if (info == null) throw new Exception(StringTable.GetString047());

			int tableOffset = info[0];
			int offset = tableOffset;

			offset += 2; // version

			int numSubTables = ReadUInt16(offset);
			offset += 2;

			int format12Offset = -1;
			int format4Offset = -1;

			for (int i = 0; i < numSubTables; i++)
			{
				int platformId = ReadUInt16(offset);
				offset += 2;
				int encodingId = ReadUInt16(offset);
				offset += 2;
				uint subTableOffset = ReadUInt32(offset);
				offset += 4;

				int absoluteOffset = tableOffset + (int)subTableOffset;
				int format = ReadUInt16(absoluteOffset);

				// Prefer Unicode full (3,10) -> Format 12
				if (platformId == 3 && encodingId == 10 && format == 12)
				{
					format12Offset = absoluteOffset;
				}
				// Unicode BMP (3,1) -> Format 4
				else if (platformId == 3 && encodingId == 1 && format == 4)
				{
					format4Offset = absoluteOffset;
				}
				// Unicode platform (0,*) Format 4
				else if (platformId == 0 && format == 4 && format4Offset == -1)
				{
					format4Offset = absoluteOffset;
				}
				// Unicode platform (0,*) Format 12
				else if (platformId == 0 && format == 12 && format12Offset == -1)
				{
					format12Offset = absoluteOffset;
				}
			}

			// Prefer Format 12 over Format 4
			if (format12Offset >= 0)
			{
				ParseCmapFormat12(format12Offset);
			}

			if (format4Offset >= 0)
			{
				ParseCmapFormat4(format4Offset);
			}

			if (unicodeToGlyphId_.Count == 0)
			{
				throw new Exception(StringTable.GetString048());
			}
		}

		/// <summary>
		/// Parses cmap Format 4 subtable (segment mapping to delta values).
		/// Populates unicodeToGlyphId_ with BMP mappings only.
		/// </summary>
		private void ParseCmapFormat4(int offset)
		{
			offset += 6; // format(2) + length(2) + language(2)

			int segCountX2 = ReadUInt16(offset);
			offset += 2;
			int segCount = segCountX2 / 2;

			offset += 6; // searchRange(2) + entrySelector(2) + rangeShift(2)

			int endCodesOffset = offset;
			offset += segCount * 2;

			offset += 2; // reservedPad

			int startCodesOffset = offset;
			offset += segCount * 2;

			int idDeltaOffset = offset;
			offset += segCount * 2;

			int idRangeOffsetOffset = offset;

			for (int i = 0; i < segCount; i++)
			{
				int endCode = ReadUInt16(endCodesOffset + i * 2);
				int startCode = ReadUInt16(startCodesOffset + i * 2);
				short idDelta = ReadInt16(idDeltaOffset + i * 2);
				int idRangeOffset = ReadUInt16(idRangeOffsetOffset + i * 2);

				if (startCode == 0xFFFF)
					break;

				for (int code = startCode; code <= endCode; code++)
				{
					int glyphId;

					if (idRangeOffset == 0)
					{
						glyphId = (code + idDelta) & 0xFFFF;
					}
					else
					{
						int glyphIndexAddr = idRangeOffsetOffset + i * 2 + idRangeOffset + (code - startCode) * 2;
						if (glyphIndexAddr + 1 < data_.Length)
						{
							glyphId = ReadUInt16(glyphIndexAddr);
							if (glyphId != 0)
							{
								glyphId = (glyphId + idDelta) & 0xFFFF;
							}
						}
						else
						{
							glyphId = 0;
						}
					}

					if (glyphId != 0 && !unicodeToGlyphId_.ContainsKey(code))
					{
						unicodeToGlyphId_[code] = glyphId;
					}
				}
			}
		}

		/// <summary>
		/// Parses cmap Format 12 subtable (segmented coverage, full Unicode).
		/// Populates unicodeToGlyphId_ with all mappings.
		/// </summary>
		private void ParseCmapFormat12(int offset)
		{
			offset += 12; // format(2) + reserved(2) + length(4) + language(4)

			long numGroups = ReadUInt32(offset);
			offset += 4;

			long maxGroups = Math.Max(0L, ((long)data_.Length - offset) / 12);
			if (numGroups > maxGroups)
			{
				numGroups = maxGroups;
			}

			// Groups are sorted and non-overlapping; codes already covered are not revisited.
			long nextCode = 0;

			for (int i = 0; i < numGroups; i++)
			{
				long startCharCode = ReadUInt32(offset);
				offset += 4;
				long endCharCode = ReadUInt32(offset);
				offset += 4;
				long startGlyphId = ReadUInt32(offset);
				offset += 4;

				if (endCharCode > 0x10FFFF)
				{
					endCharCode = 0x10FFFF;
				}

				long firstCode = Math.Max(startCharCode, nextCode);
				for (long code = firstCode; code <= endCharCode; code++)
				{
					int glyphId = (int)(startGlyphId + (code - startCharCode));
					if (glyphId != 0)
					{
						unicodeToGlyphId_[(int)code] = glyphId;
					}
				}

				if (endCharCode + 1 > nextCode)
				{
					nextCode = endCharCode + 1;
				}
			}
		}

		/// <summary>
		/// Parses the 'hmtx' table to extract advance widths for each glyph.
		/// </summary>
		private void ParseHmtx()
		{
			int[] info = (int[])tables_[StringTable.GetString049()];
			if (info == null) throw new Exception(StringTable.GetString050());

			int offset = info[0];
			advanceWidths_ = new int[numGlyphs_];

			int lastAdvance = 0;

			for (int i = 0; i < numberOfHMetrics_ && i < numGlyphs_; i++)
			{
				int advance = ReadUInt16(offset);
				offset += 2;
				offset += 2; // lsb

				advanceWidths_[i] = advance;
				lastAdvance = advance;
			}

			// Remaining glyphs use the last advance width
			for (int i = numberOfHMetrics_; i < numGlyphs_; i++)
			{
				advanceWidths_[i] = lastAdvance;
			}
		}

		/// <summary>
		/// Parses the 'name' table (format 0 or 1) to extract font name
		/// and PostScript name (nameID 4 = full name, nameID 6 = PostScript name).
		/// </summary>
		private void ParseName()
		{
			int[] info = (int[])tables_[StringTable.GetString051()];
			if (info == null) return;

			int tableOffset = info[0];
			int offset = tableOffset;

			offset += 2; // format (0 or 1)
			int count = ReadUInt16(offset);
			offset += 2;
			int stringOffset = tableOffset + ReadUInt16(offset);
			offset += 2;

			string postScriptNameCandidate = StringTable.GetString003();

			for (int i = 0; i < count; i++)
			{
				int platformId = ReadUInt16(offset);
				offset += 2;
				int encodingId = ReadUInt16(offset);
				offset += 2;
				int languageId = ReadUInt16(offset);
				offset += 2;
				int nameId = ReadUInt16(offset);
				offset += 2;
				int length = ReadUInt16(offset);
				offset += 2;
				int nameOffset = ReadUInt16(offset);
				offset += 2;

				// PostScript name (nameID 6)
				if (nameId == 6 && postScriptName_.Length == 0)
				{
					postScriptName_ = ReadNameString(stringOffset + nameOffset, length, platformId, encodingId);
				}
				// Full name (nameID 4)
				else if (nameId == 4 && fontName_.Length == 0)
				{
					fontName_ = ReadNameString(stringOffset + nameOffset, length, platformId, encodingId);
				}
				// Family name (nameID 1)
				else if (nameId == 1 && postScriptNameCandidate.Length == 0)
				{
					postScriptNameCandidate = ReadNameString(stringOffset + nameOffset, length, platformId, encodingId);
				}
			}

			// Derive the PostScript name from the family name when that table is present
			if (postScriptName_.Length == 0 && tables_[StringTable.GetString052()] != null && postScriptNameCandidate.Length > 0)
			{
				postScriptName_ = postScriptNameCandidate.Replace(StringTable.GetString025(), StringTable.GetString053());
				return;
			}

			// Derive PostScript name from full name as final fallback
			if (postScriptName_.Length == 0 && fontName_.Length > 0)
			{
				postScriptName_ = fontName_.Replace(StringTable.GetString025(), StringTable.GetString053());
			}
		}

		/// <summary>
		/// Reads a name string from the font data, handling UTF-16BE (Windows/Unicode)
		/// and other encodings (Mac Roman / ASCII).
		/// </summary>
		private string ReadNameString(int offset, int length, int platformId, int encodingId)
		{
			if (offset + length > data_.Length)
				return StringTable.GetString003();

			if (platformId == 3 || platformId == 0)
			{
				// Windows or Unicode - UTF-16BE
				return Encoding.BigEndianUnicode.GetString(data_, offset, length);
			}
			else if (platformId == 1)
			{
				// Macintosh - Mac Roman (roughly ASCII compatible for basic Latin)
				return Encoding.ASCII.GetString(data_, offset, length);
			}

			return StringTable.GetString003();
		}

		#endregion

		#region Public API

		/// <summary>
		/// Returns the raw font data as loaded.
		/// </summary>
		internal byte[] RawData { get { return data_; } }

		/// <summary>
		/// Returns the raw font data as loaded (alias for RawData).
		/// </summary>
		internal byte[] FontData { get { return data_; } }

		/// <summary>
		/// Returns the font's design units per em (typically 1000 for CFF, 2048 for TrueType).
		/// Used for scaling glyph widths and metrics.
		/// </summary>
		internal int UnitsPerEm { get { return unitsPerEm_; } }

		internal int Ascent { get { return sTypoAscender_; } }

		internal int Descent { get { return sTypoDescender_; } }

		internal int CapHeight { get { return sCapHeight_; } }

		internal int XHeight { get { return sxHeight_; } }

		internal short BBoxLeft { get { return xMin_; } }

		internal short BBoxBottom { get { return yMin_; } }

		internal short BBoxRight { get { return xMax_; } }

		internal short BBoxTop { get { return yMax_; } }

		internal short XMin { get { return xMin_; } }

		internal short YMin { get { return yMin_; } }

		internal short XMax { get { return xMax_; } }

		internal short YMax { get { return yMax_; } }

		internal int ItalicAngle { get { return italicAngleInt_; } }

		internal int PdfFlags
		{
			get
			{
				int flags = 0;
				if (isFixedPitch_)
					flags |= 1;
				flags |= 4; // Symbolic
				if (italicAngleInt_ != 0)
					flags |= 64;
				return flags;
			}
		}

		internal int StemV
		{
			get
			{
				int stemV = (int)(usWeightClass_ * 0.13 + 40.0);
				if (stemV < 50) stemV = 50;
				if (stemV > 200) stemV = 200;
				return stemV;
			}
		}

		internal int AvgWidth { get { return xAvgCharWidth_; } }

		internal int NumGlyphs { get { return numGlyphs_; } }

		internal string FontName { get { return fontName_; } }

		internal string PostScriptName { get { return postScriptName_; } }

		internal int WinAscent { get { return usWinAscent_; } }

		internal int WinDescent { get { return usWinDescent_; } }

		internal bool IsBold { get { return (fsSelection_ & 0x20) != 0; } }

		/// <summary>
		/// Maps a Unicode code point to its glyph index.
		/// Returns 0 (.notdef) if the code point is not mapped in the font.
		/// </summary>
		/// <param name="codePoint">Unicode code point (U+0000 to U+10FFFF).</param>
		/// <returns>Glyph ID, or 0 if not found.</returns>
		internal int GetGlyphId(int codePoint)
		{
			object glyphId = unicodeToGlyphId_[codePoint];
			if (glyphId != null)
				return (int)glyphId;
			return 0;
		}

		/// <summary>
		/// Returns the advance width of a glyph in font design units.
		/// </summary>
		/// <param name="glyphId">The glyph index.</param>
		/// <returns>Advance width in design units (e.g., 500 for a 1em wide glyph at 1000 upem).</returns>
		internal int GetAdvanceWidth(int glyphId)
		{
			if (glyphId < 0 || glyphId >= advanceWidths_.Length)
				return 0;
			return advanceWidths_[glyphId];
		}

		/// <summary>
		/// Returns the advance width of a glyph in PDF 1000-unit text space.
		/// This is the PDF /W array value: (advanceWidth / unitsPerEm) * 1000.
		/// </summary>
		/// <param name="glyphId">The glyph index.</param>
		/// <returns>Width in PDF 1000-unit space.</returns>
		internal int GetGlyphWidth1000(int glyphId)
		{
			return (int)((long)GetAdvanceWidth(glyphId) * 1000 / unitsPerEm_);
		}

		/// <summary>
		/// Scales a value from font design units to PDF 1000-unit space.
		/// </summary>
		/// <param name="value">Value in font design units.</param>
		/// <returns>Value in PDF 1000-unit space.</returns>
		internal int ScaleToThousand(int value)
		{
			return (int)((long)value * 1000 / unitsPerEm_);
		}

		/// <summary>
		/// Converts a string of text into an array of glyph IDs.
		/// Each character is mapped through the cmap table.
		/// Unmapped characters get glyph 0 (.notdef).
		/// </summary>
		/// <param name="text">The text to convert.</param>
		/// <returns>Array of glyph IDs.</returns>
		internal int[] GetGlyphIds(string text)
		{
			ArrayList ids = new ArrayList();
			for (int i = 0; i < text.Length; i++)
			{
				int codePoint;
				char c = text[i];

				if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
				{
					codePoint = char.ConvertToUtf32(c, text[i + 1]);
					i++; // Skip the low surrogate
				}
				else
				{
					codePoint = (int)c;
				}

				ids.Add(GetGlyphId(codePoint));
			}

			int[] result = new int[ids.Count];
			for (int i = 0; i < ids.Count; i++)
			{
				result[i] = (int)ids[i];
			}
			return result;
		}

		/// <summary>
		/// Returns the gid->unicode mapping (Hashtable of int gid->int unicode)
		/// by inverting the internal unicode->gid mapping.
		/// When multiple unicodes map to the same gid, the first one enumerated is kept.
		/// </summary>
		/// <returns>Hashtable mapping gid (int) to Unicode code point (int).</returns>
		internal Hashtable GetReverseCmap()
		{
			Hashtable result = new Hashtable();
			foreach (DictionaryEntry entry in unicodeToGlyphId_)
			{
				int unicode = (int)entry.Key;
				int gid = (int)entry.Value;
				if (!result.ContainsKey(gid))
				{
					result[gid] = unicode;
				}
			}
			return result;
		}

		internal int DefaultWidth1000
		{
			get { return 1000; }
		}

		internal int ScaleRawWidth(int value)
		{
			return ScaleToThousand(value);
		}

		internal int GetPdfFlags()
		{
			return PdfFlags;
		}

		internal Hashtable CloneUnicodeMap()
		{
			return new Hashtable(unicodeToGlyphId_);
		}

		/// <summary>
		/// Returns the PDF 1000-unit width for a Unicode character.
		/// Looks up the glyph ID in the cmap and returns its advance width
		/// scaled to PDF 1000-unit space.
		/// </summary>
		/// <param name="unicode">Unicode code point.</param>
		/// <returns>Width in PDF 1000-unit space, or 1000 if character is unmapped.</returns>
		internal int GetCharWidth(int unicode)
		{
			int glyphId = GetGlyphId(unicode);
			if (glyphId == 0)
			{
				return 1000;
			}
			return GetGlyphWidth1000(glyphId);
		}

		/// <summary>
		/// Converts a string of text into a hex-encoded glyph-ID string
		/// suitable for use with an Identity-H encoded PDF font.
		/// </summary>
		/// <param name="text">The text to encode.</param>
		/// <returns>Hex string of glyph IDs.</returns>
		internal string ToHexGlyphIds(string text)
		{
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < text.Length; i++)
			{
				int codePoint;
				char c = text[i];

				if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
				{
					codePoint = char.ConvertToUtf32(c, text[i + 1]);
					i++; // Skip the low surrogate
				}
				else
				{
					codePoint = (int)c;
				}

				int glyphId = GetGlyphId(codePoint);
				sb.Append(glyphId.ToString(StringTable.GetString054()));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds a PDF /W (widths) array for all glyphs that have non-default advance widths.
		/// Format: [gid [width1 width2 ...] nextGid [width...] ...]
		/// This is the CID widths array used in the CIDFont dictionary per PDF 32000 spec.
		/// </summary>
		/// <returns>PdfArray containing alternating gid strings and width arrays.</returns>
		internal PdfArray GetWidthArray()
		{
			PdfArray result = new PdfArray();
			int defaultWidth = 1000;
			int gid = 0;

			while (gid < numGlyphs_)
			{
				int width = GetGlyphWidth1000(gid);
				if (width != defaultWidth)
				{
					// Start a new run
					int startGid = gid;
					PdfArray widths = new PdfArray();

					while (gid < numGlyphs_)
					{
						int w = GetGlyphWidth1000(gid);
						if (w == defaultWidth && gid > startGid)
						{
							// End the run at the last glyph or when the next glyph also has default width
							if (gid + 1 >= numGlyphs_ || GetGlyphWidth1000(gid + 1) == defaultWidth)
								break;
							widths.Add(w.ToString());
							gid++;
						}
						else
						{
							widths.Add(w.ToString());
							gid++;

							// Limit run length
							if (gid - startGid >= 200)
								break;
						}
					}

					result.Add(startGid.ToString());
					result.Add(widths);
				}
				else
				{
					gid++;
				}
			}

			return result;
		}

		#endregion

		#region Byte Reading Helpers

		private uint ReadUInt32(int offset)
		{
			return (uint)(data_[offset] << 24 | data_[offset + 1] << 16 | data_[offset + 2] << 8 | data_[offset + 3]);
		}

		private int ReadUInt16(int offset)
		{
			return (data_[offset] << 8 | data_[offset + 1]);
		}

		private short ReadInt16(int offset)
		{
			return (short)(data_[offset] << 8 | data_[offset + 1]);
		}

		private string ReadTag(int offset)
		{
			return Encoding.ASCII.GetString(data_, offset, 4);
		}

		#endregion
	}
}
