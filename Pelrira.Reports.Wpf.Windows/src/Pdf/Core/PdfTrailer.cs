/*
 * Renders a trailer block: a dictionary holding whichever entries were set, then the stored
 * cross-reference offset. Each setter writes straight into the dictionary, as text or as a
 * reference. ToString builds the whole block in a fresh in-memory PdfWriter, and WriteTo copies
 * that same text into the target writer.
 */
using App.Resources;

namespace Pdf.Core
{
    internal class PdfTrailer
    {
        private int offdetOfLastXref_;
        private PdfDictionary dict_ = new PdfDictionary();
        private string SIZE = ResourceStrings.Text32();
        private string PREV = ResourceStrings.Text33();
        private string ROOT = ResourceStrings.Text34();

        public PdfTrailer()
        {
        }

        public int Size
        {
            // Values are stored as decimal strings, not numbers.
            set { dict_.Set(SIZE, value.ToString()); }
        }

        public int Prev
        {
            set { dict_.Set(PREV, value.ToString()); }
        }

        public global::Helpers.DocumentCatalog Root
        {
            set { dict_.Set(ROOT, value.GetReference()); }
        }

        /// <summary>
        /// Kept outside the dictionary and printed on its own line after it; it is 0 if never set.
        /// </summary>
        public int OffsetOfLastXref
        {
            set { offdetOfLastXref_ = value; }
        }

        public override string ToString()
        {
            var writer = new PdfWriter();
            writer.WriteLine(ResourceStrings.Text35());
            dict_.WriteTo(writer);
            writer.WriteLine(ResourceStrings.Text36());
            writer.WriteLine(offdetOfLastXref_.ToString());
            writer.WriteLine(ResourceStrings.Text37());
            // Close on an in-memory writer only rewinds it, so ToString below can still read the
            // buffer.
            writer.Close();
            return writer.ToString();
        }

        public virtual void WriteTo(PdfWriter writer)
        {
            writer.WriteText(ToString());
        }
    }
}
