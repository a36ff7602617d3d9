/*
 * Collects PDF text either in its own memory buffer or, when built with a file name, in a newly
 * created file, encoding every string with code page 932. Each Write and WriteLine overload
 * formats with String.Format under the current culture, and the line forms append
 * Environment.NewLine. The bytes then go to whichever target was chosen, and ToString decodes the
 * whole target back into a string.
 */
using System;
using System.IO;
using System.Text;

namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// PdfOutputStream の概要の説明です。
	/// </summary>
	internal class PdfOutputStream : MemoryStream {
		private FileStream stream_;

		public PdfOutputStream() {
			stream_ = null;
		}

		public PdfOutputStream(string filename) {
			// File.Create creates or overwrites the file, and in this mode the string overloads
			// write to it rather than to the inherited memory buffer.
			stream_ = File.Create(filename);
		}

		public void Write(string value) {
			byte[] bytes = Encoding.GetEncoding(932).GetBytes(value);

			if (stream_ == null) {
				Write(bytes, 0, bytes.Length);
			} else {
				stream_.Write(bytes, 0, bytes.Length);
			}
		}

		public void Write(string format, object value) {
			if (stream_ == null) {
				Write(String.Format(format, value));
			} else {
				byte[] bytes = Encoding.GetEncoding(932).GetBytes(String.Format(format, value));
				stream_.Write(bytes, 0, bytes.Length);
			}
		}

		public void Write(string format, params object[] values) {
			if (stream_ == null) {
				Write(String.Format(format, values));
			} else {
				byte[] bytes = Encoding.GetEncoding(932).GetBytes(String.Format(format, values));
				stream_.Write(bytes, 0, bytes.Length);
			}
		}

		public void WriteLine(string value) {
			if (stream_ == null) {
				Write(value + Environment.NewLine);
			} else {
				byte[] bytes = Encoding.GetEncoding(932).GetBytes(value + Environment.NewLine);
				stream_.Write(bytes, 0, bytes.Length);
			}
		}

		public void WriteLine(string format, object value) {
			if (stream_ == null) {
				WriteLine(String.Format(format, value));
			} else {
				byte[] bytes = Encoding.GetEncoding(932).GetBytes(String.Format(format, value) + Environment.NewLine);
				stream_.Write(bytes, 0, bytes.Length);
			}
		}

		public void WriteLine(string format, params object[] values) {
			if (stream_ == null) {
				WriteLine(String.Format(format, values));
			} else {
				byte[] bytes = Encoding.GetEncoding(932).GetBytes(String.Format(format, values) + Environment.NewLine);
				stream_.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// In memory mode Close only rewinds to position 0 and keeps the buffer open, so ToString
		/// can still read it afterwards, as Trailer relies on.
		/// </summary>
		public override void Close() {
			if (stream_ == null) {
				Position = 0;
				return;
			}

			stream_.Close();
			stream_.Dispose();
		}

		/// <summary>
		/// Reads from position 0 to the end of the chosen target and leaves the position at the
		/// end.
		/// </summary>
		public override string ToString() {
			if (stream_ == null) {
				Position = 0;
				byte[] bytes = new byte[Length];
				Read(bytes, 0, bytes.Length);
				return Encoding.GetEncoding(932).GetString(bytes);
			} else {
				stream_.Position = 0;
				byte[] bytes = new byte[stream_.Length];
				stream_.Read(bytes, 0, bytes.Length);
				return Encoding.GetEncoding(932).GetString(bytes);
			}
		}
	}
}
