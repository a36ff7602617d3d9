/*
 * Deflates byte arrays into zlib-format data at the smallest-size level. The same routine also
 * serves PdfStream objects and whole files, which are read and written fully in memory.
 */
using System;
using App.Pdf.Strings;

namespace App.Pdf
{
    internal static class Compressor
    {
        internal static byte[] Compress(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(StringTable.GetString007());
            }

            using (var memoryStream = new System.IO.MemoryStream())
            {
                // leaveOpen is true so that disposing the zlib stream flushes its final block
                // without closing memoryStream, which ToArray still reads afterwards.
                using (var zlibStream = new System.IO.Compression.ZLibStream(memoryStream, System.IO.Compression.CompressionLevel.SmallestSize, true))
                {
                    zlibStream.Write(data, 0, data.Length);
                }

                return memoryStream.ToArray();
            }
        }

        internal static PdfStream CompressStream(PdfStream stream)
        {
            PdfStream result = new PdfStream();
            byte[] compressed = Compress(stream.ToArray());
            result.Write(compressed, 0, compressed.Length);
            return result;
        }

        internal static void CompressFile(string sourcePath, string targetPath)
        {
            // File.WriteAllBytes replaces any existing file at targetPath.
            byte[] compressed = Compress(System.IO.File.ReadAllBytes(sourcePath));
            System.IO.File.WriteAllBytes(targetPath, compressed);
        }
    }
}
