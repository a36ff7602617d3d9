/*
 * Builds a page resource dictionary that collects fonts, images, ProcSet names, opacity graphics
 * states and hatch patterns, then writes it as an indirect object. The Use and Add methods
 * register entries and drop duplicates. ToString and Write copy the procedure sets and font
 * references into the main dictionary just before output, so both reflect everything registered up
 * to that call.
 */
using System;
using System.Collections;

namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// PdfResources の概要の説明です。
	/// </summary>
	internal class PdfResources : IndirectObject {
		/// <summary>
		/// Keeps one ExtGState per alpha value, named after it: alpha 128 gives GdiTextAlpha128
		/// with ca and CA both 0.501961 (128/255 to six places), and a repeat call reuses the
		/// entry.
		/// </summary>
		internal Name UseGdiOpacity(byte alpha) {
			Name name = new Name("GdiTextAlpha" + alpha);
			if (!gdiOpacityDictionary_.ContainsKey(name)) {
				Dictionary opacity = new Dictionary();
				opacity.Put(new Name("Type"), new Name("ExtGState"));
				string opacityValue = (alpha / 255.0).ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);
				opacity.Put(new Name("ca"), opacityValue);
				opacity.Put(new Name("CA"), opacityValue);
				gdiOpacityDictionary_.Put(name, opacity);
			}

			dict_.Put(EXTGSTATE, gdiOpacityDictionary_);
			return name;
		}

		/// <summary>
		/// Patterns are cached by a key built from the 0/1 bit string, the ARGB color, the dot size
		/// and the page height, so equal requests share one object that is added to the document
		/// once; new names run Hatch1, Hatch2 and onward from the cache count.
		/// </summary>
		internal Name UseHatchPattern(Document document, bool[] bits, System.Drawing.Color color, float dotPt, float pageHeight) {
			System.Text.StringBuilder key = new System.Text.StringBuilder();
			for (int i = 0; i < bits.Length; i++) {
				key.Append(bits[i] ? '1' : '0');
			}
			key.Append('/').Append(color.ToArgb()).Append('/').Append(dotPt).Append('/').Append(pageHeight);

			Name name = (Name)hatchPatternNames_[key.ToString()];
			if (name == null) {
				PdfHatchPattern pattern = new PdfHatchPattern(bits, color, dotPt, pageHeight);
				document.Add(pattern);
				name = new Name("Hatch" + (hatchPatternNames_.Count + 1));
				hatchPatternNames_[key.ToString()] = name;
				hatchPatternDictionary_.Put(name, pattern.GetReference());
			}

			dict_.Put(new Name("Pattern"), hatchPatternDictionary_);
			return name;
		}

		private static Name PROCSET = new Name("ProcSet");
		private static Name EXTGSTATE = new Name("ExtGState");
		private static Name GS1 = new Name("GS1");

		private static Name FONT = new Name("Font");
		private static Name XOBJECT = new Name("XObject");

		public static readonly Name PDF = new Name("PDF");
		public static readonly Name TEXT = new Name("Text");
		public static readonly Name IMAGE_B = new Name("ImageB");
		public static readonly Name IMAGE_C = new Name("ImageC");
		public static readonly Name IMAGE_I = new Name("ImageI");

		private Dictionary dict_ = new Dictionary();
		private ArrayList fontList_ = new ArrayList();
		private Dictionary fontDictionary_ = new Dictionary();
		private Dictionary xObjectDictionary_ = new Dictionary();
		private Dictionary gdiOpacityDictionary_ = new Dictionary();
		private Dictionary hatchPatternDictionary_ = new Dictionary();
		private Hashtable hatchPatternNames_ = new Hashtable();

		private PdfArray procSet_ = new PdfArray();

		/// <summary>
		/// ProcSet starts with PDF, and each Use method below adds its name at most once.
		/// </summary>
		public PdfResources() {
			procSet_.Add(new Name("PDF"));
		}

		/// <summary>
		/// Duplicates are dropped by ArrayList.IndexOf, which compares with Equals.
		/// </summary>
		public void AddFont(PdfFont font) {
			if (fontList_.IndexOf(font) == -1) {
				fontList_.Add(font);
			}
		}

		/// <summary>
		/// An unnamed image gets Im plus the next dictionary count, for example Im1 when the
		/// dictionary is empty; a named image that is already present is left unchanged.
		/// </summary>
		public void AddImage(PdfImage image) {
			Name name = image.Name;
			if (name == null) {
				name = new Name("Im" + (xObjectDictionary_.Count + 1));
				image.Name = name;
			} else if (xObjectDictionary_.ContainsKey(name)) {
				return;
			}

			xObjectDictionary_.Put(name, image.GetReference());
		}

		public void UseText() {
			if (procSet_.IndexOf(TEXT) == -1) {
				procSet_.Add(TEXT);
			}
		}

		public void UseImageB() {
			if (procSet_.IndexOf(IMAGE_B) == -1) {
				procSet_.Add(IMAGE_B);
			}
		}

		public void UseImageC() {
			if (procSet_.IndexOf(IMAGE_C) == -1) {
				procSet_.Add(IMAGE_C);
			}
		}

		public void UseImageI() {
			if (procSet_.IndexOf(IMAGE_I) == -1) {
				procSet_.Add(IMAGE_I);
			}
		}

		public override string ToString() {
			// 常設ではないといけない！
			// 実ファイルに書き込むなどの出力操作に伴う変更が累積してしまう
			dict_.Remove(PROCSET);
			dict_.Put(PROCSET, procSet_);

			// Font references are gathered here at output time, and the Font entry appears only
			// when at least one font was added.
			foreach (PdfFont font in fontList_) {
				fontDictionary_.Put(font.Name, font.GetReference());
			}
			if (fontDictionary_.Count > 0) {
				dict_.Remove(FONT);
				dict_.Put(FONT, fontDictionary_);
			}

			PdfOutputStream ps = new PdfOutputStream();
			ps.WriteLine("{0} {1} obj", ObjectNumber, GenerationNumber);
			ps.WriteLine(dict_.ToString());
			ps.WriteLine("endobj");

			return ps.ToString();
		}

		public override void Write(PdfOutputStream ps) {
			dict_.Remove(PROCSET);
			dict_.Put(PROCSET, procSet_);

			foreach (PdfFont font in fontList_) {
				fontDictionary_.Put(font.Name, font.GetReference());
			}
			if (fontDictionary_.Count > 0) {
				dict_.Remove(FONT);
				dict_.Put(FONT, fontDictionary_);
			}

			// Unlike ToString, Write also attaches the XObject entry, and only when some image was
			// registered.
			if (xObjectDictionary_.Count > 0) {
				dict_.Remove(XOBJECT);
				dict_.Put(XOBJECT, xObjectDictionary_);
			}

			StartObject(ps);
			dict_.Write(ps);
			EndObject(ps);
		}
	}
}
