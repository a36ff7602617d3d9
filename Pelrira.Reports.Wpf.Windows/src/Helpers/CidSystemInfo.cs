/*
 * Builds the system-info dictionary that a CidFont stores under its CIDSystemInfo key. Registry
 * and ordering are stored as text wrapped between two resource strings, and supplement as decimal
 * text, each under a name key built once from a resource string.
 */
namespace Helpers
{
    using App.Resources;
    using Pdf.Core;

    internal class CidSystemInfo : PdfDictionary
    {
        public CidSystemInfo()
        {
        }

        public void SetRegistry(string value)
        {
            // Callers pass bare text; the wrapping is added here, the same way SetOrdering adds
            // it.
            Set(REGISTRY, ResourceStrings.Text312() + value + ResourceStrings.Text313());
        }

        public void SetOrdering(string value)
        {
            Set(ORDERING, ResourceStrings.Text312() + value + ResourceStrings.Text313());
        }

        public void SetSupplement(int value)
        {
            Set(SUPPLEMENT, value.ToString());
        }

        private static PdfName REGISTRY = new PdfName(ResourceStrings.Text314());
        private static PdfName ORDERING = new PdfName(ResourceStrings.Text315());
        private static PdfName SUPPLEMENT = new PdfName(ResourceStrings.Text316());
    }
}
