/*
 * Writes the document catalog object. Its Type entry is fixed at construction, and its pages entry
 * is refreshed from the document's root pages every time the object is serialized, through either
 * ToString or WriteTo.
 */
using App.Pdf.Strings;

namespace App.Pdf
{
    internal class PdfCatalogReference : PdfObject
    {
        private static PdfName CATALOG = new PdfName(StringTable.GetString230());
        private static PdfName PAGES = new PdfName(StringTable.GetString231());
        
        private PdfDocument document_;
        private PdfDictionary dict_ = new PdfDictionary();
        
        public PdfCatalogReference(PdfDocument document)
        {
            document_ = document;
            dict_.SetValue(PdfDictionary.TYPE, CATALOG);
        }
        
        public override string ToString()
        {
            // Set here rather than in the constructor so that it names whatever RootPages the
            // document holds at output time; WriteTo repeats this step for the same reason.
            dict_.SetValue(PAGES, document_.RootPages.ReferenceString());
            PdfStream stream = new PdfStream();
            stream.WriteLineFormatted(StringTable.GetString021(), new object[]{ObjectNumber, GenerationNumber});
            dict_.WriteTo(stream);
            stream.WriteLine(StringTable.GetString022());
            return stream.ToString();
        }

        public override void WriteTo(PdfStream stream)
        {
            dict_.SetValue(PAGES, document_.RootPages.ReferenceString());
            this.WriteHeader(stream);
            dict_.WriteTo(stream);
            this.WriteFooter(stream);
        }
    }
}
