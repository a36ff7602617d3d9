/*
 * Moves a document's in-memory image data into private temporary files, writes a document to a
 * stream while tracking byte offsets, and holds small rounding helpers. ImageSpiller owns one
 * temporary directory. Its SpillImages copies each image's stream into a delete-on-close file,
 * points the image at that file and empties the memory buffers, and its Dispose closes every file
 * and removes the directory. WriteDocument wraps the caller's stream in PositionTrackingStream, so
 * each object's starting offset is known even when the output cannot seek, and it leaves the
 * caller's stream open. ImageLimits and DpiRounding hold standalone scaling and rounding
 * arithmetic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Helpers
{
    /// <summary>The sole owner of one spilled document's snapshot files.
    /// Disposal is the only path that deletes a snapshot.</summary>
    internal sealed class ImageSpiller : IDisposable
    {
        /// <summary>
        /// Unique to each instance, so two snapshots never share files; it is created in the
        /// constructor and removed only by Dispose.
        /// </summary>
        private readonly string directory;
        /// <summary>
        /// Kept across calls, so an image already handled by an earlier SpillImages call is skipped
        /// rather than spilled twice.
        /// </summary>
        private readonly HashSet<PdfImage> spilled = new HashSet<PdfImage>();
        /// <summary>
        /// Every spill file created, held so Dispose can release them; the images keep pointing at
        /// these streams after spilling.
        /// </summary>
        private readonly List<SpillFileStream> streams = new List<SpillFileStream>();
        private bool disposed;

        internal ImageSpiller()
        {
            // A fresh GUID in the folder name keeps each instance's directory distinct under the
            // shared temp path.
            directory = Path.Combine(Path.GetTempPath(),
                "Pelrira.Reports.Wpf.Windows print snapshots " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
        }

        internal string DirectoryPath => directory;

        internal void SpillImages(global::Pdf.Core.PdfDocument document)
        {
            // Setting disposed in Dispose makes any later spill attempt fail here instead of
            // writing into a deleted directory.
            if (disposed)
                throw new ObjectDisposedException("A print snapshot has already been released.");
            bool spilledAny = false;
            // Deduplicate repeated resources by XObject identity.
            foreach (PdfImage image in document.OfType<PdfImage>())
            {
                // Add returns false for a repeat, so each image is spilled once; an image with a
                // null stream is still recorded as seen, so later calls skip it too.
                if (!spilled.Add(image) || image.ImageStream == null)
                    continue;
                var source = image.ImageStream;
                // Rewound so the whole buffer is copied, whatever position an earlier reader left
                // it at.
                source.Position = 0L;
                // Delete-on-close and exclusive creation keep each snapshot file private.
                var spill = new SpillFileStream(Path.Combine(directory, Guid.NewGuid().ToString("N") + ".spool"));
                // Registered before copying so Dispose still releases the file if CopyTo throws.
                streams.Add(spill);
                source.CopyTo(spill);
                // Rewound so the next reader of the image starts at the first spilled byte.
                spill.Position = 0L;
                // Both the public property and the private field reached through ImageContent are
                // pointed at the file, so readers of either get the spilled bytes.
                image.ImageStream = spill;
                ImageContent.SetValue(image, spill);
                // With the data now in the file, shrinking the old buffer to zero length and zero
                // capacity releases its memory.
                source.SetLength(0L);
                source.Capacity = 0;
                // Replace a separately held alpha container with a fresh one-byte mask
                // and release the old container's memory.
                if (AlphaContent.GetValue(image) is global::Pdf.Core.PdfWriter oldAlpha && !ReferenceEquals(oldAlpha, source))
                {
                    var opaque = new global::Pdf.Core.PdfWriter();
                    // The replacement holds the single byte 0 and is rewound so it reads from its
                    // start.
                    opaque.WriteByte(0);
                    opaque.Position = 0L;
                    AlphaContent.SetValue(image, opaque);
                    oldAlpha.SetLength(0L);
                    oldAlpha.Capacity = 0;
                }
                spilledAny = true;
            }
            // A blocking generation 2 collection is requested only when something was spilled, so
            // the freed buffers can be reclaimed; Optimized mode lets the runtime decide whether
            // to collect, and false skips compaction.
            if (spilledAny)
                GC.Collect(2, GCCollectionMode.Optimized, true, false);
        }

        public void Dispose()
        {
            // Repeat calls do nothing.
            if (disposed) return;
            disposed = true;
            // Each file was opened with DeleteOnClose, so disposing its FileStream removes the
            // file; Close alone does not, as SpillFileStream shows.
            foreach (SpillFileStream stream in streams)
                stream.DisposeFile();
            try { if (Directory.Exists(directory)) Directory.Delete(directory, true); }
            catch
            {
                // Delete-on-close has already unlinked the snapshots; a stale empty
                // directory must not replace the primary print or cancellation outcome.
            }
        }

        /// <summary>
        /// Private fields of PdfImage looked up once by name; SpillImages reads and replaces them
        /// alongside the public ImageStream.
        /// </summary>
        private static readonly FieldInfo ImageContent = typeof(PdfImage).GetField("zz",
            BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo AlphaContent = typeof(PdfImage).GetField("mk",
            BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A PdfWriter subclass backed by a file instead of memory, so it can be assigned wherever
        /// a PdfWriter is held; each member forwards to the FileStream.
        /// </summary>
        private sealed class SpillFileStream : global::Pdf.Core.PdfWriter
        {
            private readonly FileStream file;

            internal SpillFileStream(string path)
            {
                // CreateNew fails if the path already exists, FileShare.Read lets others read but
                // not write, and DeleteOnClose removes the file once the handle is disposed.
                file = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite,
                    FileShare.Read, 81920, FileOptions.DeleteOnClose | FileOptions.SequentialScan);
            }

            public override bool CanRead => file.CanRead;
            public override bool CanSeek => file.CanSeek;
            public override bool CanWrite => file.CanWrite;
            public override long Length => file.Length;
            public override long Position { get => file.Position; set => file.Position = value; }
            public override void Flush() => file.Flush();
            public override int Read(byte[] buffer, int offset, int count) => file.Read(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => file.Seek(offset, origin);
            public override void SetLength(long value) => file.SetLength(value);
            public override void Write(byte[] buffer, int offset, int count) => file.Write(buffer, offset, count);
            public override void WriteByte(byte value) => file.WriteByte(value);
            /// <summary>
            /// Close only rewinds, so a consumer that closes the stream after reading leaves the
            /// file alive and readable again; DisposeFile is the only way to release it.
            /// </summary>
            public override void Close() { Position = 0L; }
            internal void DisposeFile() => file.Dispose();
        }
    }

    /// <summary>
    /// Shares its name with the library's PdfWriter type, which is why library types in this file
    /// are written with global::.
    /// </summary>
    internal static class PdfWriter
    {
        // Writes one finalized document with a classic cross-reference table.
        internal static void WriteDocument(global::Pdf.Core.PdfDocument document, Stream output)
        {
            // The wrapper's Dispose and Close do nothing, so the using block leaves output open
            // for the caller.
            using (var stream = new PositionTrackingStream(output))
            {
                var xref = new global::Pdf.Core.y();
                // Object 0 with generation 65535 marked not in use, the head entry that a classic
                // cross-reference table begins with.
                xref.Add(new global::Pdf.Core.PdfXrefEntry(0, ushort.MaxValue, false));
                // The header version follows the boolean read through the Transparency field: true
                // gives 1.7, false gives 1.5.
                stream.WriteLine((bool)Transparency.GetValue(document) ? "%PDF-1.7\r\n" : "%PDF-1.5\r\n");
                stream.WriteText("%\r\n");
                // Four bytes above 127 follow the comment marker so readers treat the file as
                // binary, as the PDF format recommends.
                stream.WriteByte(0xe2);
                stream.WriteByte(0xe3);
                stream.WriteByte(0xcf);
                stream.WriteByte(0xd3);
                stream.WriteLine("\r\n");
                foreach (global::Pdf.Core.PdfObject item in document)
                {
                    // A classic xref only holds int offsets. Refuse rather than letting
                    // the writer truncate object/trailer offsets through an explicit cast.
                    if (stream.Position > int.MaxValue)
                        throw new System.IO.InvalidDataException("The rendered print stream exceeded classic xref offset capacity.");
                    // Recorded before the object is given the stream, so the entry holds the
                    // object's first byte; the check just above keeps the cast from overflowing.
                    xref.Add(new global::Pdf.Core.PdfXrefEntry((int)stream.Position, item.GenerationNumber, true));
                    item.A(stream);
                }
                // Checked again because the last object may have pushed the position past int
                // range, and the trailer offset is cast below.
                if (stream.Position > int.MaxValue)
                    throw new System.IO.InvalidDataException("The rendered print stream exceeded classic xref offset capacity.");
                var trailer = new global::Pdf.Core.PdfTrailer();
                // Taken before xref is given the stream, so it is the first byte after the last
                // object.
                trailer.OffsetOfLastXref = (int)stream.Position;
                // Count includes the object 0 entry, so a document with 5 objects gives Size 6.
                trailer.Size = xref.Count;
                trailer.Root = document.Catalog;
                xref.A(stream);
                trailer.WriteTo(stream);
                stream.Flush();
            }
        }

        private static readonly FieldInfo Transparency = typeof(global::Pdf.Core.PdfDocument).GetField("d",
            BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Counts bytes itself rather than asking the target, so offsets work on outputs that
        /// cannot seek or report a Position.
        /// </summary>
        private sealed class PositionTrackingStream : global::Pdf.Core.PdfWriter, IDisposable
        {
            private readonly Stream target;
            private long position;

            internal PositionTrackingStream(Stream output)
            {
                target = output;
                // Starts from the target's current position when it can seek, so offsets account
                // for data already in the output; otherwise counting starts at 0.
                position = output.CanSeek ? output.Position : 0L;
            }

            public override bool CanRead => target.CanRead;
            public override bool CanSeek => target.CanSeek;
            public override bool CanWrite => target.CanWrite;
            public override long Length => target.CanSeek ? target.Length : position;
            public override long Position
            {
                get { return position; }
                set
                {
                    // On a non-seekable target, Position may only be set to its current value.
                    if (!target.CanSeek && value != position) throw new NotSupportedException();
                    if (target.CanSeek) target.Position = value;
                    position = value;
                }
            }
            public override void Flush() => target.Flush();
            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = target.Read(buffer, offset, count);
                position += read;
                return read;
            }
            public override long Seek(long offset, SeekOrigin origin)
            {
                position = target.Seek(offset, origin);
                return position;
            }
            public override void SetLength(long value)
            {
                target.SetLength(value);
                // Truncating below the tracked position pulls the position back to the new length.
                if (position > value) position = value;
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
            /// <summary>
            /// Both are empty so closing or disposing the wrapper never closes the caller's stream.
            /// </summary>
            public override void Close() { }
            void IDisposable.Dispose() { }
        }
    }

    internal static class ImageLimits
    {
        private const long MaximumEncodedBytes = 33554432L;
        private const long MaximumBmpBytes = 67174400L;

        // BMP signature 'BM'.
        private static bool IsBmp(byte[] data) => data.Length >= 2 && data[0] == 0x42 && data[1] == 0x4d;

        /// <summary>
        /// Scales by the constant, then rounds by hand: a fractional part above 0.5 moves away from
        /// zero, while exactly 0.5 or less truncates; 2.5 gives 2, 2.6 gives 3 and -2.6 gives -3.
        /// </summary>
        private static float ScaleToDevice(float value)
        {
            float scaled = value * 23.622047f;
            float whole = (float)Math.Truncate(scaled);
            if (!(Math.Abs(scaled - whole) > 0.5f)) return whole;
            return whole + Math.Sign(scaled);
        }
    }

    internal static class DpiRounding
    {
        internal const float Inset = 0.0001f;

        /// <summary>
        /// Snaps a point value to the nearest multiple of 72/600 = 0.12 using Math.Round's default
        /// half-to-even rounding; 10 becomes 83.33 steps, rounded to 83, which converts back to
        /// 9.96.
        /// </summary>
        internal static double RoundPointsToDevice(double value) => Math.Round(value * 600d / 72d) * 72d / 600d;
        internal static float NudgeUp(float value) => value + Inset;
        /// <summary>
        /// Moves down by twice Inset, 0.0002, while NudgeUp moves up by Inset alone.
        /// </summary>
        internal static float NudgeDown(float value) => value - (2f * Inset);
    }
}
