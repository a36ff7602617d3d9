/*
 * Emits the document catalog, a dictionary whose type entry is fixed at construction. ToString
 * frames the dictionary with a formatted header carrying the object and generation numbers and a
 * closing line, while Write uses the base WriteBegin and WriteEnd framing.
 */
namespace Helpers
{
    using App.Resources;
    using Pdf.Core;

    internal class DocumentCatalog : PdfObject
    {
        private PdfDocument document_;
        private PdfDictionary dict_ = new PdfDictionary();

        public DocumentCatalog(PdfDocument document)
        {
            document_ = document;
            dict_.Set(PdfDictionary.TYPE, CATALOG);
        }

        public override string ToString()
        {
            // The pages entry is set again on every output, so a root pages object replaced after
            // construction is still picked up. RootPages must be non-null by this point, and Write
            // repeats this step.
            dict_.Set(PAGES, document_.RootPages.GetReference());
            PdfWriter writer = new PdfWriter();
            writer.WriteLineFormattedArgs(ResourceStrings.Text23(), new object[] { ObjectNumber, GenerationNumber });
            dict_.Write(writer);
            writer.WriteLine(ResourceStrings.Text24());
            return writer.ToString();
        }

        public override void Write(PdfWriter writer)
        {
            dict_.Set(PAGES, document_.RootPages.GetReference());
            WriteBegin(writer);
            dict_.Write(writer);
            WriteEnd(writer);
        }

        private static PdfName CATALOG = new PdfName(ResourceStrings.Text310());
        private static PdfName PAGES = new PdfName(ResourceStrings.Text311());
    }
}
