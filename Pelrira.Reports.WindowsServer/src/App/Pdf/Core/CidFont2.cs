/*
 * Wraps a PDF font dictionary. Its write-only properties store widths and vertical metrics
 * straight into the inherited dict_, under names built once from the string table. Ascent and
 * Descent are read from the font descriptor instead.
 */
namespace App.Pdf.Core
{
    using App.Pdf;
    using App.Pdf.Strings;

    internal class CidFont2 : PdfFont
    {
        private static PdfName DW_KEY = new PdfName(StringTable.GetString413());
        private static PdfName W_KEY = new PdfName(StringTable.GetString414());
        private static PdfName DW2_KEY = new PdfName(StringTable.GetString415());
        private static PdfName W2_KEY = new PdfName(StringTable.GetString416());
        private static PdfName CIDTOGIDMAP = new PdfName(StringTable.GetString417());

        public int DefaultWidth
        {
            set
            {
                // The width is written as its ToString text, while the other setters store the
                // PdfArray itself.
                this.dict_.SetValue(DW_KEY, value.ToString());
            }
        }

        public PdfArray Widths2
        {
            set
            {
                this.dict_.SetValue(W_KEY, value);
            }
        }

        public PdfArray DefaultVerticalMetrics
        {
            set
            {
                this.dict_.SetValue(DW2_KEY, value);
            }
        }

        public PdfArray VerticalMetrics
        {
            set
            {
                this.dict_.SetValue(W2_KEY, value);
            }
        }

        public override int Ascent =>
            base.FontDescriptor.Ascent;

        public override int Descent =>
            base.FontDescriptor.Descent;
    }
}
