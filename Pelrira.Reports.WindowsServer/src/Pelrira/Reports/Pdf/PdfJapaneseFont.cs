/*
 * Provides two Type0 Japanese fonts, looked up by index 0 or 1 through the indexer. Each uses the
 * 90ms-RKSJ-H encoding and takes its ascent and descent from its CID descendant font.
 */
namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// PdfJapaneseFont の概要の説明です。
	/// </summary>
	internal class PdfJapaneseFont {
		private PdfFont[] fonts_ = {
			new JFont(JFont.HeiseiMinchoW3),
			new JFont(JFont.HeiseiKakuGothicW5) };

		public PdfJapaneseFont() {
		}

		public PdfFont this[int index] {
			get {
				return fonts_[index];
			}
		}

		public static readonly int HeiseiMinchoW3 = 0;
		public static readonly int HeiseiKakuGothicW5 = 1;

		private class JFont : PdfFont {
			public static readonly int HeiseiMinchoW3 = 0;
			public static readonly int HeiseiKakuGothicW5 = 1;

			private static string[] baseFontName_ = {
				"HeiseiMincho-W3",
				"HeiseiKakuGothic-W5" };

			private CIDFont descendantFont_;
			private CIDFont[] cidFont_ = {
				new HeiseiMinchoW3(),
				new HeiseiKakuGothicW5() };

			public JFont(int index) {
				SubType = PdfFont.TYPE0;
				// Resource names are 1-based: index 0 gives JF1, and index 1 gives JF2.
				Name = new Name("JF" + (index + 1));
				BaseFont = new Name(baseFontName_[index]);
				EncodingName = new Name("90ms-RKSJ-H");
				DescendantFont = cidFont_[index];
				Size = 12;
			}

			public override CIDFont DescendantFont {set {base.DescendantFont = value; descendantFont_ = value;}}
			public override int Ascent {get {return descendantFont_.Ascent;}}
			public override int Descent {get {return descendantFont_.Descent;}}

			/// <summary>
			/// Printable ASCII from space to tilde and half-width katakana U+FF62 to U+FF9F get
			/// 500, half of the 1000 returned for every other character.
			/// </summary>
			public override int CharWidth(char ch) {
				if (' ' <= ch && ch <= '~') {
					//半角ANK
					return 500;
				}

				if (0xff62 <= ch && ch <= 0xff9f) {
					//半角カタカナ
					return 500;
				}

				//上記以外は全角幅
				return 1000;
			}
		}
	}
}
