/*
 * Formats one cross-reference entry. The byte offset, generation number, an in-use or free marker
 * and a line ending go, in that order, to a single format string rendered through an in-memory
 * PdfWriter.
 */
using App.Resources;

namespace Pdf.Core
{
    internal class PdfXrefEntry
    {
        private static string EOL = ResourceStrings.Text6();
        private static string IN_USE_ENTRY = ResourceStrings.Text30();
        private static string FREE_ENTRY = ResourceStrings.Text31();
        private int generationNumber_;
        private int offset_;
        /// <summary>
        /// The constructor always replaces this initial value with its own choice.
        /// </summary>
        private string inUse_ = IN_USE_ENTRY;

        public PdfXrefEntry(int offset, int generationNumber, bool inUse)
        {
            offset_ = offset;
            generationNumber_ = generationNumber;
            inUse_ = inUse ? IN_USE_ENTRY : FREE_ENTRY;
        }

        public override string ToString()
        {
            var writer = new PdfWriter();
            // string.Format here uses the current culture, since no provider is passed.
            writer.WriteFormattedArgs(ResourceStrings.Text29(), offset_, generationNumber_, inUse_, EOL);
            return writer.ToString();
        }
    }
}
