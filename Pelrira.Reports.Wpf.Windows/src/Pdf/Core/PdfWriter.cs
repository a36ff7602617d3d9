/*
 * Acts as the byte sink for PDF output in one of two modes. The parameterless constructor buffers
 * in the inherited MemoryStream, while the path constructor sends every write to a newly created
 * file. Every text method encodes with code page 932, and in memory mode it funnels through the
 * overridden Write, which picks the destination. Close and ToString branch on the same mode, so
 * text is read back from whichever store received the writes.
 */
using System.IO;
using System.Text;

namespace Pdf.Core
{
    internal class PdfWriter : MemoryStream
    {
        /// <summary>
        /// Null selects memory mode; when set, the inherited MemoryStream receives nothing and its
        /// Length stays 0.
        /// </summary>
        private FileStream stream_;

        public PdfWriter()
        {
            stream_ = null;
        }

        public PdfWriter(string path)
        {
            // File.Create overwrites any existing file and opens it for reading and writing, which
            // ToString relies on.
            stream_ = File.Create(path);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (stream_ == null)
            {
                base.Write(buffer, offset, count);
            }
            else
            {
                stream_.Write(buffer, offset, count);
            }
        }

        public void WriteText(string text)
        {
            // Code page 932 is a multi-byte encoding, so the byte count can exceed the character
            // count for non-ASCII text.
            var bytes = Encoding.GetEncoding(932).GetBytes(text);
            if (stream_ == null)
            {
                Write(bytes, 0, bytes.Length);
            }
            else
            {
                stream_.Write(bytes, 0, bytes.Length);
            }
        }

        public void WriteFormatted(string format, object arg)
        {
            if (stream_ == null)
            {
                // Formatting uses the current culture, since no format provider is passed.
                WriteText(string.Format(format, arg));
            }
            else
            {
                var bytes = Encoding.GetEncoding(932).GetBytes(string.Format(format, arg));
                stream_.Write(bytes, 0, bytes.Length);
            }
        }

        public void WriteFormattedArgs(string format, params object[] values)
        {
            if (stream_ == null)
            {
                WriteText(string.Format(format, values));
            }
            else
            {
                var bytes = Encoding.GetEncoding(932).GetBytes(string.Format(format, values));
                stream_.Write(bytes, 0, bytes.Length);
            }
        }

        public void WriteLine(string text)
        {
            if (stream_ == null)
            {
                // Environment.NewLine is appended, which is CR LF on Windows.
                WriteText(text + System.Environment.NewLine);
            }
            else
            {
                var bytes = Encoding.GetEncoding(932).GetBytes(text + System.Environment.NewLine);
                stream_.Write(bytes, 0, bytes.Length);
            }
        }

        public void WriteLineFormatted(string format, object arg)
        {
            if (stream_ == null)
            {
                WriteLine(string.Format(format, arg));
            }
            else
            {
                var bytes = Encoding.GetEncoding(932).GetBytes(string.Format(format, arg) + System.Environment.NewLine);
                stream_.Write(bytes, 0, bytes.Length);
            }
        }

        public void WriteLineFormattedArgs(string format, params object[] values)
        {
            if (stream_ == null)
            {
                WriteLine(string.Format(format, values));
            }
            else
            {
                var bytes = Encoding.GetEncoding(932).GetBytes(string.Format(format, values) + System.Environment.NewLine);
                stream_.Write(bytes, 0, bytes.Length);
            }
        }

        public override void Close()
        {
            if (stream_ == null)
            {
                // Memory mode is not closed, only rewound, so ToString can still read the buffer
                // afterwards.
                Position = 0;
            }
            else
            {
                // Only the file is closed; the inherited MemoryStream stays open.
                stream_.Close();
                stream_.Dispose();
            }
        }

        public override string ToString()
        {
            if (stream_ == null)
            {
                // Rewinds and reads the whole buffer, leaving Position at the end, so later writes
                // append after the existing content.
                Position = 0;
                var buffer = new byte[Length];
                Read(buffer, 0, buffer.Length);
                return Encoding.GetEncoding(932).GetString(buffer);
            }
            else
            {
                // Reads the whole file back from its start; Position is left at the end.
                stream_.Position = 0;
                var fileBuffer = new byte[stream_.Length];
                stream_.Read(fileBuffer, 0, fileBuffer.Length);
                return Encoding.GetEncoding(932).GetString(fileBuffer);
            }
        }
    }
}
