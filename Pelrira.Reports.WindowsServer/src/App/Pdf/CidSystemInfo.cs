/*
 * Fills a dictionary with three entries naming a font's character collection. Registry and
 * ordering are wrapped between the same two string-table pieces, and the supplement is stored as
 * decimal text.
 */
using App.Pdf.Strings;

namespace App.Pdf
{
    internal class CidSystemInfo : PdfDictionary
    {
        /// <summary>
        /// Keys are static, resolved once from the string table and shared by every instance.
        /// </summary>
        private static PdfName REGISTRY = new PdfName(StringTable.GetString234());
        private static PdfName ORDERING = new PdfName(StringTable.GetString235());
        private static PdfName SUPPLEMENT = new PdfName(StringTable.GetString236());
        
        public CidSystemInfo()
        {
        }
        
        public void SetRegistry(string registry)
        {
            SetValue(REGISTRY, StringTable.GetString232() + registry + StringTable.GetString233());
        }
        
        public void SetOrdering(string ordering)
        {
            SetValue(ORDERING, StringTable.GetString232() + ordering + StringTable.GetString233());
        }
        
        public void SetSupplement(int supplement)
        {
            SetValue(SUPPLEMENT, supplement.ToString());
        }
    }
}
