/*
 * Copies the bytes of every image object in a document into its own file under a fresh temp
 * directory. It then swaps the in-memory stream for a file-backed PdfStream, so the document can
 * be written without holding image data in memory. SpillImageStreams may be called again on the
 * same document; the spilled set moves each image only once. Dispose should come after writing,
 * because the images then read from these files; it closes each file, which deletes it, and
 * removes the directory.
 */
using System.Reflection;
using App.Pdf.Strings;

namespace App.Pdf;

/// <summary>
/// Moves the bytes of each image stream to a temporary file so they need not stay in memory while
/// the document is written. One instance serves one document.
/// </summary>
sealed class ImageSpooler : IDisposable
{
    static readonly FieldInfo ImageContent = typeof(ImageXObject).GetField(StringTable.GetString087(), BindingFlags.NonPublic | BindingFlags.Instance)!;
    static readonly FieldInfo AlphaContent = typeof(ImageXObject).GetField(StringTable.GetString217(), BindingFlags.NonPublic | BindingFlags.Instance)!;

    readonly string directory;
    bool disposed;

    readonly HashSet<ImageXObject> spilled = new();

    readonly List<TempFileStream> streams = new();

    internal ImageSpooler()
    {
        // A new Guid in the directory name keeps each instance's files apart from every other
        // instance's.
        directory = Path.Combine(Path.GetTempPath(), StringTable.GetString213() + Guid.NewGuid().ToString(StringTable.GetString214()));
        Directory.CreateDirectory(directory);
    }

    internal string DirectoryPath => directory;

    internal void SpillImageStreams(PdfDocument document)
    {
        if (disposed) throw new ObjectDisposedException(StringTable.GetString215());

        var releasedAny = false;

        foreach (var image in document.OfType<ImageXObject>()) {
            // An image without a stream is still recorded as spilled, so it is not checked again.
            if (!spilled.Add(image) || image.ImageStream == null)
                continue;

            var memory = image.ImageStream;
            // Rewinds so the whole stream is copied, whatever it was last used for.
            memory.Position = 0;

            var file = new TempFileStream(Path.Combine(directory, Guid.NewGuid().ToString(StringTable.GetString214()) + StringTable.GetString216()));
            streams.Add(file);
            memory.CopyTo(file);
            file.Position = 0;

            // Both the property and the private field are pointed at the file, so either way of
            // reaching the content sees it.
            image.ImageStream = file;
            ImageContent.SetValue(image, file);

            // Empties and shrinks the old stream so its buffer can be collected; anything still
            // holding it now sees an empty stream.
            memory.SetLength(0);
            memory.Capacity = 0;

            // A separate alpha stream is replaced by a one-byte stream and its bytes are released.
            if (AlphaContent.GetValue(image) is PdfStream alpha && !ReferenceEquals(alpha, memory)) {
                PdfStream emptyAlpha = new();
                emptyAlpha.WriteByte(0);
                emptyAlpha.Position = 0;
                AlphaContent.SetValue(image, emptyAlpha);
                alpha.SetLength(0);
                alpha.Capacity = 0;
            }

            releasedAny = true;
        }

        if (releasedAny) {
            // A blocking, non-compacting generation-2 collection runs only when some buffer was
            // actually released.
            GC.Collect(2, GCCollectionMode.Optimized, blocking: true, compacting: false);
        }
    }

    public void Dispose()
    {
        // Repeated calls do nothing.
        if (disposed) {
            return;
        }

        disposed = true;

        // Each file was opened with DeleteOnClose, so disposing it removes it from disk.
        foreach (var stream in streams) {
            stream.DisposeFile();
        }

        try {
            if (Directory.Exists(directory)) {
                Directory.Delete(directory, recursive: true);
            }
        } catch {
            // Temp-directory cleanup is best effort.
        }
    }

    /// <summary>
    /// A PdfStream whose every read, write and seek goes to a temp FileStream instead of memory.
    /// </summary>
    sealed class TempFileStream : PdfStream
    {
        readonly FileStream file;

        internal TempFileStream(string path)
        {
            // CreateNew fails if the file already exists. FileShare.Read lets other readers open
            // it, and DeleteOnClose ties the file's life to DisposeFile.
            file = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read,
                bufferSize: 81920, FileOptions.DeleteOnClose | FileOptions.SequentialScan);
        }

        public override bool CanRead => file.CanRead;

        public override bool CanSeek => file.CanSeek;

        public override bool CanWrite => file.CanWrite;

        public override long Length => file.Length;

        public override long Position {
            get => file.Position;
            set => file.Position = value;
        }

        public override void Flush() => file.Flush();

        public override int Read(byte[] buffer, int offset, int count) => file.Read(buffer, offset, count);

        public override long Seek(long offset, SeekOrigin origin) => file.Seek(offset, origin);

        public override void SetLength(long value) => file.SetLength(value);

        public override void Write(byte[] buffer, int offset, int count) => file.Write(buffer, offset, count);

        public override void WriteByte(byte value) => file.WriteByte(value);

        // Closing only rewinds; the file is released by DisposeFile.
        public override void Close() => Position = 0;

        internal void DisposeFile() => file.Dispose();
    }
}
