/*
 * An ArrayList that writes itself to a PdfStream as two string-table header lines, the second
 * formatted with Count, then each element's ToString text in index order.
 */
namespace App.Pdf
{
    using App.Pdf.Strings;
    using System;

    internal class PdfArray2 : System.Collections.ArrayList
    {
        public virtual void WriteTo(PdfStream stream)
        {
            stream.WriteLine(StringTable.GetString055());
            stream.WriteLineFormatted(StringTable.GetString056(), this.Count);
            for (int i = 0; i < this.Count; i++)
            {
                stream.WriteText(base[i].ToString());
            }
        }
    }
}
