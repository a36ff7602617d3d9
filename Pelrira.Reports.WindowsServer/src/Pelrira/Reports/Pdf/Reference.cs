/*
 * Formats one cross-reference table entry as a ten-digit offset, a five-digit generation, n or f,
 * then CRLF; offset 1234 with generation 0 in use gives 0000001234 00000 n followed by CRLF, 20
 * bytes in all.
 */
namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// Reference の概要の説明です。
	/// </summary>
	internal class Reference {
		private static string EOL = "\r\n";
		private static string IN_USE_ENTRY = "n";
		private static string FREE_ENTRY = "f";

		private int generationNumber_;
		private int offset_;
		private string inUse_ = IN_USE_ENTRY;

		public Reference(int offset, int generationNumber, bool isUsed) {
			offset_ = offset;
			generationNumber_ = generationNumber;
			inUse_ = isUsed ? IN_USE_ENTRY : FREE_ENTRY;
		}

		public override string ToString() {
			PdfOutputStream os = new PdfOutputStream();
			os.Write("{0:0000000000} {1:00000} {2}{3}", offset_, generationNumber_, inUse_, EOL);

			return os.ToString();
		}
	}
}
