/*
 * Writes a PdfDocument to a caller's stream. It writes a header line whose text depends on the
 * document's private transparency flag, a binary-marker comment line, each object in enumeration
 * order, and then the cross-reference table and trailer. The byte offsets for the table come from
 * PositionTrackingStream, which counts bytes itself, so destinations that cannot seek still work.
 * An offset above int.MaxValue stops the write with InvalidDataException. The destination is
 * flushed but never closed.
 */
using System.Reflection;
using App.Pdf.Strings;

namespace App.Pdf;

/// <summary>
/// Serializes a <see cref="PdfDocument"/> with a cross-reference table.
/// </summary>
static class PdfWriter
{
    static readonly FieldInfo Transparency =
        typeof(PdfDocument).GetField(StringTable.GetString219(), BindingFlags.NonPublic | BindingFlags.Instance)!;

    internal static void WritePdf(PdfDocument document, Stream destination)
    {
        using var output = new PositionTrackingStream(destination);
        PdfArray2 xref = new();
        // Entry 0 is the free list head with generation 65535; each later entry records where the
        // next enumerated object starts.
        xref.Add(new XrefEntry(0, 65535, false));

        output.WriteLine((bool)Transparency.GetValue(document)! ? StringTable.GetString018() : StringTable.GetString017());
        output.WriteText(StringTable.GetString019());
        // Four bytes with the high bit set on the comment line mark the file as binary.
        output.WriteByte(226);
        output.WriteByte(227);
        output.WriteByte(207);
        output.WriteByte(211);
        output.WriteLine(StringTable.GetString003());

        foreach (PdfObject value in document) {
            // Checked before each object because the cross-reference entries hold int offsets.
            if (output.Position > int.MaxValue)
                throw new InvalidDataException(StringTable.GetString218());

            xref.Add(new XrefEntry((int)output.Position, value.GenerationNumber, true));
            value.WriteTo(output);
        }

        if (output.Position > int.MaxValue)
            throw new InvalidDataException(StringTable.GetString218());

        PdfTrailer trailer = new();
        // The trailer's offset points at the cross-reference table written next, and Size counts
        // entry 0 as well.
        trailer.OffsetOfLastXref = (int)output.Position;
        trailer.Size = xref.Count;
        trailer.Root = document.Catalog!;

        xref.WriteTo(output);
        trailer.WriteTo(output);
        output.Flush();
    }

    /// <summary>
    /// Forwards reads and writes to the destination stream and tracks the position; closing or
    /// disposing leaves the destination open.
    /// </summary>
    sealed class PositionTrackingStream : PdfStream, IDisposable
    {
        readonly Stream target;

        long position;

        internal PositionTrackingStream(Stream target)
        {
            this.target = target;
            // Starting from the target's current position keeps offsets absolute within the
            // target; a non-seekable target starts counting at 0.
            position = target.CanSeek ? target.Position : 0;
        }

        public override bool CanRead => target.CanRead;

        public override bool CanSeek => target.CanSeek;

        public override bool CanWrite => target.CanWrite;

        /// <summary>
        /// Without seeking, the length is taken as the bytes that have passed through.
        /// </summary>
        public override long Length => target.CanSeek ? target.Length : position;

        public override long Position {
            get => position;
            set {
                // A non-seekable target only accepts setting the position it already has.
                if (!target.CanSeek && value != position)
                    throw new NotSupportedException();
                if (target.CanSeek)
                    target.Position = value;
                position = value;
            }
        }

        public override void Flush() => target.Flush();

        public override int Read(byte[] buffer, int offset, int count)
        {
            var result = target.Read(buffer, offset, count);
            position += result;
            return result;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // The tracked position follows the target's reported position; a target that cannot
            // seek fails here.
            position = target.Seek(offset, origin);
            return position;
        }

        public override void SetLength(long value)
        {
            target.SetLength(value);
            // Truncating below the current position moves the tracked position back to the new
            // end.
            if (position > value)
                position = value;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            target.Write(buffer, offset, count);
            position += count;
        }

        public override void WriteByte(byte value)
        {
            target.WriteByte(value);
            position++;
        }

        // Close must never close the caller's stream.
        public override void Close()
        {
        }

        /// <summary>
        /// The explicit re-implementation is what the writer's using statement calls, so disposing
        /// does nothing and the caller's stream stays open.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
