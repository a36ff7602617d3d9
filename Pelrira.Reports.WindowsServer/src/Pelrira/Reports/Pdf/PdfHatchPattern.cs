/*
 * Builds a colored PDF tiling pattern from a 64-entry bit grid. The constructor turns each set bit
 * into a 1×1 rectangle, fills them all in one RGB color and fixes a matrix. Write then emits the
 * result as a pattern stream object.
 */
using System.Globalization;
using System.Text;

namespace Pelrira.Reports.Pdf {
	internal class PdfHatchPattern : IndirectObject {
		private readonly string content_;
		private readonly string matrix_;

		public PdfHatchPattern(bool[] bits, System.Drawing.Color color, float dotPt, float pageHeight) {
			CultureInfo culture = CultureInfo.InvariantCulture;
			StringBuilder content = new StringBuilder();
			content.AppendFormat(culture, "{0:0.####} {1:0.####} {2:0.####} rg\n", color.R / 255.0, color.G / 255.0, color.B / 255.0);
			for (int y = 0; y < 8; y++) {
				for (int x = 0; x < 8; x++) {
					if (bits[y * 8 + x]) {
						content.AppendFormat(culture, "{0} {1} 1 1 re\n", x, y);
					}
				}
			}
			content.Append("f\n");
			content_ = content.ToString();
			// Each grid cell is scaled to dotPt points, and y is flipped with the origin at
			// pageHeight, so row 0 lies at the top; with dotPt 0.75 one 8-cell tile spans 6 pt.
			matrix_ = string.Format(culture, "{0:0.######} 0 0 {1:0.######} 0 {2:0.####}", dotPt, -dotPt, pageHeight);
		}

		public override void Write(PdfOutputStream ps) {
			byte[] contentBytes = Encoding.ASCII.GetBytes(content_.TrimEnd('\n'));

			StartObject(ps);
			ps.WriteLine("<< /Type /Pattern /PatternType 1 /PaintType 1 /TilingType 1 /BBox [0 0 8 8] /XStep 8 /YStep 8 /Resources << >> /Matrix [" + matrix_ + "] /Length " + contentBytes.Length + " >>");
			ps.WriteLine("stream");
			ps.WriteLine(content_.TrimEnd('\n'));
			ps.WriteLine("endstream");
			EndObject(ps);
		}
	}
}
