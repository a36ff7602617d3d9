/*
 * Extends the font dictionary with CID-specific entries. Write-only properties store the default
 * width, the width arrays, the collection info and the CID-to-glyph map under fixed keys. Ascent
 * and Descent are not stored here; they are read from the font descriptor.
 */
using App.Pdf;
using App.Pdf.Strings;

namespace App.Pdf.Core
{
    internal class CidFont : PdfFont
    {
        public CidFont()
        {
        }

        public CidSystemInfo CIDSystemInfo
        {
            set
            {
                dict_.SetValue(CIDSYSTEMINFO, value);
            }
        }

        public int DW
        {
            set
            {
                // DW is written as decimal text rather than as a number object.
                dict_.SetValue(DW_KEY, value.ToString());
            }
        }

        public PdfArray W
        {
            set
            {
                dict_.SetValue(W_KEY, value);
            }
        }

        public PdfArray DW2
        {
            set
            {
                dict_.SetValue(DW2_KEY, value);
            }
        }

        public PdfArray W2
        {
            set
            {
                dict_.SetValue(W2_KEY, value);
            }
        }

        public PdfName CIDToGIDMap
        {
            set
            {
                dict_.SetValue(CIDTOGIDMAP, value);
            }
        }

        /// <summary>
        /// Writes the text from map.ReferenceString() under the same key the CIDToGIDMap setter
        /// uses, so the two set one entry in different forms.
        /// </summary>
        internal void SetCidToGidMap(CompressedStream map)
        {
            dict_.SetValue(CIDTOGIDMAP, map.ReferenceString());
        }

        public override int Ascent
        {
            get
            {
                // Delegates to FontDescriptor, so the value follows whichever descriptor is
                // assigned when it is read; Descent below works the same way.
                return FontDescriptor.Ascent;
            }
        }

        public override int Descent
        {
            get
            {
                return FontDescriptor.Descent;
            }
        }

        private static PdfName CIDSYSTEMINFO = new PdfName(StringTable.GetString412());
        private static PdfName DW_KEY = new PdfName(StringTable.GetString413());
        private static PdfName W_KEY = new PdfName(StringTable.GetString414());
        private static PdfName DW2_KEY = new PdfName(StringTable.GetString415());
        private static PdfName W2_KEY = new PdfName(StringTable.GetString416());
        private static PdfName CIDTOGIDMAP = new PdfName(StringTable.GetString417());
    }
}
