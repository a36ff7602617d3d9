/*
 * Holds the CID-font entries of a PDF font. Each write-only property stores its value in the
 * inherited dictionary under a name key built from a resource string. Nothing can be read back
 * except Ascent and Descent, which come from the font descriptor.
 */
namespace PdfFonts
{
    using App.Resources;
    using Helpers;
    using Pdf.Core;

    internal class CidFont : PdfFont
    {
        public CidFont()
        {
        }

        public CidSystemInfo CIDSystemInfo
        {
            set { dict_.Set(CIDSYSTEMINFO, value); }
        }

        public int DefaultWidth
        {
            // Stored as decimal text; for example, 1000 becomes "1000".
            set { dict_.Set(DW_KEY, value.ToString()); }
        }

        public PdfArray Widths2
        {
            set { dict_.Set(W_KEY, value); }
        }

        public PdfArray DefaultVerticalMetrics
        {
            set { dict_.Set(DW2_KEY, value); }
        }

        public PdfArray VerticalWidths
        {
            set { dict_.Set(W2_KEY, value); }
        }

        public PdfName CIDToGIDMap
        {
            set { dict_.Set(CIDTOGIDMAP, value); }
        }

        internal void SetCidToGidMap(CidGidMapSource source)
        {
            // Writes the same key as the CIDToGIDMap property, so whichever is called last decides
            // the entry.
            dict_.Set(CIDTOGIDMAP, source.CreateMap());
        }

        public override int Ascent
        {
            // FontDescriptor must be assigned first; if it is null, this throws
            // NullReferenceException.
            get { return FontDescriptor.Ascent; }
        }

        public override int Descent
        {
            get { return FontDescriptor.Descent; }
        }

        private static PdfName CIDSYSTEMINFO = new PdfName(ResourceStrings.Text517());
        private static PdfName DW_KEY = new PdfName(ResourceStrings.Text518());
        private static PdfName W_KEY = new PdfName(ResourceStrings.Text519());
        private static PdfName DW2_KEY = new PdfName(ResourceStrings.Text520());
        private static PdfName W2_KEY = new PdfName(ResourceStrings.Text521());
        private static PdfName CIDTOGIDMAP = new PdfName(ResourceStrings.Text522());
    }
}
