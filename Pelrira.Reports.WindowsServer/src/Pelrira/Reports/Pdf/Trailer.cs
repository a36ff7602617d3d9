/*
 * Builds the PDF trailer text: the trailer dictionary with only the Size, Prev and Root entries
 * that were set, then startxref with the last cross-reference offset (0 if never set), then %%EOF.
 * The text is rendered in memory and written out as one string.
 */
namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// Trailer の概要の説明です。
	/// </summary>
	internal class Trailer {
		private string SIZE = "Size";
		private string PREV = "Prev";
		private string ROOT = "Root";

		private int offdetOfLastXref_;
		private Dictionary dict_ = new Dictionary();

		public Trailer() {
		}

		public int Size {set {dict_.Put(SIZE, value.ToString());}}
		public int Prev {set {dict_.Put(PREV, value.ToString());}}
		public Catalog Root {set {dict_.Put(ROOT, value.GetReference());}}
		public int OffsetOfLastXref {set {offdetOfLastXref_ = value;}}

		public override string ToString() {
			PdfOutputStream os = new PdfOutputStream();
			os.WriteLine("trailer");
			dict_.Write(os);
			os.WriteLine("startxref");
			os.WriteLine(offdetOfLastXref_.ToString());
			os.WriteLine("%%EOF");
			os.Close();

			return os.ToString();
		}

		public virtual void Write(PdfOutputStream ps) {
			ps.Write(ToString());
		}
	}
}
