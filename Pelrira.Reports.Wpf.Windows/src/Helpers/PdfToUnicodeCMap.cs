/*
 * Produces a stream, compressed by FlateCompressor, that maps character codes to Unicode values
 * and is written as a PDF stream object. One constructor inverts a given map and compresses the
 * result at once. The other keeps an exact code-to-Unicode Hashtable and rebuilds and compresses
 * it on every WriteTo, so entries added to that table afterwards still appear. Both paths share
 * BuildCMap, which emits sorted entries in blocks.
 */
using App.Resources;
using Pdf.Core;

namespace Helpers
{
    internal class PdfToUnicodeCMap : PdfObject
    {
        private byte[] compressedData_;
        private System.Collections.Hashtable exactCidToUnicode_;
        private PdfDictionary dict_ = new PdfDictionary();
        private static PdfName LENGTH = new PdfName(ResourceStrings.Text384());
        private static PdfName FILTER = new PdfName(ResourceStrings.Text385());
        private static PdfName FLATEDECODE = new PdfName(ResourceStrings.Text386());

        internal PdfToUnicodeCMap(System.Collections.Hashtable exactCidToUnicode, bool exact)
        {
            // Only exact == true is accepted; false throws ArgumentException before the map is
            // stored.
            if (!exact)
            {
                throw new System.ArgumentException(ResourceStrings.Text471());
            }

            exactCidToUnicode_ = exactCidToUnicode;
        }

        internal PdfToUnicodeCMap(System.Collections.Hashtable map)
        {
            // Keys and values swap roles: the original values become the codes and the original
            // keys become the Unicode values. When several keys share a value only one survives,
            // whichever the Hashtable enumerates first.
            var inverted = new System.Collections.Hashtable();
            foreach (System.Collections.DictionaryEntry entry in map)
            {
                // Keys and values must both be boxed ints, or the casts throw
                // InvalidCastException.
                var key = (int)entry.Key;
                var value = (int)entry.Value;
                if (!inverted.ContainsKey(value))
                {
                    inverted[value] = key;
                }
            }

            var cmap = BuildCMap(inverted);
            var bytes = System.Text.Encoding.ASCII.GetBytes(cmap);
            compressedData_ = FlateCompressor.Compress(bytes);
            // Length is the compressed byte count, matching the bytes WriteTo emits.
            dict_.Set(LENGTH, compressedData_.Length.ToString());
            dict_.Set(FILTER, FLATEDECODE);
        }

        private string BuildCMap(System.Collections.Hashtable map)
        {
            var builder = new System.Text.StringBuilder();
            builder.Append(ResourceStrings.Text472());
            builder.Append(ResourceStrings.Text473());
            builder.Append(ResourceStrings.Text474());
            builder.Append(ResourceStrings.Text475());
            builder.Append(ResourceStrings.Text476());
            builder.Append(ResourceStrings.Text477());
            builder.Append(ResourceStrings.Text478());
            builder.Append(ResourceStrings.Text479());
            builder.Append(ResourceStrings.Text480());
            // Boxed ints sort numerically, so entries come out in ascending code order.
            var keys = new System.Collections.ArrayList(map.Keys);
            keys.Sort();
            int start = 0;
            while (start < keys.Count)
            {
                // Blocks hold at most 100 entries: 250 keys give blocks of 100, 100 and 50, each
                // preceded by its count. An empty map emits no block, only the fixed header and
                // trailer text.
                var count = System.Math.Min(100, keys.Count - start);
                builder.Append(count.ToString());
                builder.Append(ResourceStrings.Text481());
                for (int i = 0; i < count; i++)
                {
                    var code = (int)keys[start + i];
                    var unicode = (int)map[code];
                    builder.Append(ResourceStrings.Text132());
                    builder.Append(code.ToString(ResourceStrings.Text482()));
                    builder.Append(ResourceStrings.Text483());
                    // Values above 65535 are split into a UTF-16 surrogate pair, e.g. 0x1F600
                    // becomes 0xD83D then 0xDE00, each formatted separately. ConvertFromUtf32
                    // throws for values above 0x10FFFF.
                    if (unicode <= 65535)
                    {
                        builder.Append(unicode.ToString(ResourceStrings.Text482()));
                    }
                    else
                    {
                        var surrogates = System.Char.ConvertFromUtf32(unicode);
                        builder.Append(((int)surrogates[0]).ToString(ResourceStrings.Text482()));
                        builder.Append(((int)surrogates[1]).ToString(ResourceStrings.Text482()));
                    }

                    builder.Append(ResourceStrings.Text484());
                }

                builder.Append(ResourceStrings.Text485());
                start += count;
            }

            builder.Append(ResourceStrings.Text486());
            builder.Append(ResourceStrings.Text487());
            builder.Append(ResourceStrings.Text488());
            builder.Append(ResourceStrings.Text488());
            return builder.ToString();
        }

        public override void WriteTo(PdfWriter writer)
        {
            // For the exact map the stream is rebuilt here on each call; the other constructor has
            // already filled compressedData_.
            if (exactCidToUnicode_ != null)
            {
                compressedData_ = FlateCompressor.Compress(System.Text.Encoding.ASCII.GetBytes(BuildCMap(exactCidToUnicode_)));
                dict_.Set(LENGTH, compressedData_.Length.ToString());
                dict_.Set(FILTER, FLATEDECODE);
            }

            WriteHeader(writer);
            dict_.WriteTo(writer);
            writer.WriteLine(ResourceStrings.Text302());
            // The compressed bytes go through Write directly, bypassing text encoding.
            writer.Write(compressedData_, 0, compressedData_.Length);
            writer.WriteLine(ResourceStrings.Text3());
            writer.WriteLine(ResourceStrings.Text377());
            WriteFooter(writer);
        }
    }
}
