/*
 * Produces a ToUnicode CMap stream that maps two-byte glyph or CID codes to Unicode text. The CMap
 * source is encoded as ASCII and compressed with ZipUtil, and the stream is declared with a
 * FlateDecode filter. One constructor inverts a Unicode-to-glyph table at once; the other keeps an
 * exact code-to-Unicode table and builds the stream only when Write runs.
 */
using System;
using System.Collections;
using System.Text;

namespace Pelrira.Reports.Pdf {
	internal class ToUnicodeCMap : IndirectObject {
		private static Name LENGTH = new Name("Length");
		private static Name FILTER = new Name("Filter");
		private static Name FLATEDECODE = new Name("FlateDecode");

		private byte[] compressedData_;
		private Hashtable exactCidToUnicode_;
		private Dictionary dict_ = new Dictionary();

		/// <summary>
		/// Keeps a reference to the caller's table, so entries changed before Write are included;
		/// passing exactInput as false throws ArgumentException.
		/// </summary>
		internal ToUnicodeCMap(Hashtable cidToUnicode, bool exactInput) {
			if (!exactInput)
				throw new ArgumentException("Exact input CID map required.");

			exactCidToUnicode_ = cidToUnicode;
		}

		internal ToUnicodeCMap(Hashtable unicodeToGid) {
			// gid -> representative unicode (first one wins)
			Hashtable gidToUnicode = new Hashtable();
			// When several code points share a glyph, the first one enumerated wins, and because
			// Hashtable order is unspecified, which one that is is not fixed.
			foreach (DictionaryEntry de in unicodeToGid) {
				int unicode = (int)de.Key;
				int gid = (int)de.Value;
				if (!gidToUnicode.ContainsKey(gid))
					gidToUnicode[gid] = unicode;
			}

			string cmapData = BuildCMap(gidToUnicode);
			byte[] cmapBytes = Encoding.ASCII.GetBytes(cmapData);
			compressedData_ = ZipUtil.Compress(cmapBytes);

			dict_.Put(LENGTH, compressedData_.Length.ToString());
			dict_.Put(FILTER, FLATEDECODE);
		}

		private string BuildCMap(Hashtable gidToUnicode) {
			StringBuilder sb = new StringBuilder();
			sb.Append("/CIDInit /ProcSet findresource begin\n");
			sb.Append("12 dict begin\n");
			sb.Append("begincmap\n");
			sb.Append("/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n");
			sb.Append("/CMapName /Adobe-Identity-UCS def\n");
			sb.Append("/CMapType 2 def\n");
			sb.Append("1 begincodespacerange\n");
			sb.Append("<0000> <FFFF>\n");
			sb.Append("endcodespacerange\n");

			// Output sorted by GID
			ArrayList gids = new ArrayList(gidToUnicode.Keys);
			gids.Sort();

			// Write in chunks (PDF limits entries per section to 100)
			int offset = 0;
			// Emits bfchar blocks of at most 100 entries in ascending code order, so 250 codes
			// give blocks of 100, 100 and 50.
			while (offset < gids.Count) {
				int count = Math.Min(100, gids.Count - offset);
				sb.Append(count.ToString());
				sb.Append(" beginbfchar\n");
				for (int i = 0; i < count; i++) {
					int gid = (int)gids[offset + i];
					int unicode = (int)gidToUnicode[gid];
					sb.Append("<");
					sb.Append(gid.ToString("X4"));
					sb.Append("> <");
					if (unicode <= 0xFFFF) {
						sb.Append(unicode.ToString("X4"));
					} else {
						// 補助多言語面（0x10000–0x10FFFF）は
						// UTF-16 surrogate pair で書く。
						string s = char.ConvertFromUtf32(unicode);
						sb.Append(((int)s[0]).ToString("X4"));
						sb.Append(((int)s[1]).ToString("X4"));
					}
					sb.Append(">\n");
				}
				sb.Append("endbfchar\n");
				offset += count;
			}

			sb.Append("endcmap\n");
			sb.Append("CMapName currentdict /CMap defineresource pop\n");
			sb.Append("end\n");
			sb.Append("end\n");

			return sb.ToString();
		}

		public override void Write(PdfOutputStream ps) {
			// An exact table is rebuilt and recompressed on each Write.
			if (exactCidToUnicode_ != null) {
				compressedData_ = ZipUtil.Compress(Encoding.ASCII.GetBytes(BuildCMap(exactCidToUnicode_)));
				dict_.Put(LENGTH, compressedData_.Length.ToString());
				dict_.Put(FILTER, FLATEDECODE);
			}
			StartObject(ps);
			dict_.Write(ps);
			ps.WriteLine("stream");
			ps.Write(compressedData_, 0, compressedData_.Length);
			// The empty line ends the binary data with a newline before endstream.
			ps.WriteLine("");
			ps.WriteLine("endstream");
			EndObject(ps);
		}
	}
}
