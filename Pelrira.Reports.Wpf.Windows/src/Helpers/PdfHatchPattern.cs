/*
 * Turns an 8-by-8 on/off grid into a small ASCII content stream drawn in one RGB color, then
 * writes it as a PDF object. The object's first line carries a scaled transform and the stream's
 * byte length. The constructor does all the formatting once; WriteTo only measures and emits the
 * stored text, so one instance can be written repeatedly with identical output.
 */
using System.Drawing;
using System.Globalization;
using System.Text;
using App.Resources;
using Pdf.Core;

namespace Helpers
{
    internal class PdfHatchPattern : PdfObject
    {
        private readonly string content_;
        private readonly string matrix_;

        public PdfHatchPattern(bool[] pattern, Color color, float scale, float offset)
        {
            var culture = CultureInfo.InvariantCulture;
            var builder = new StringBuilder();
            // Each channel is scaled to 0..1, e.g. R = 128 gives about 0.502; the invariant
            // culture keeps a period as decimal separator on any locale.
            builder.AppendFormat(culture, ResourceStrings.Text464(), color.R / 255.0, color.G / 255.0, color.B / 255.0);
            for (int row = 0; row < 8; row++)
            {
                for (int column = 0; column < 8; column++)
                {
                    // Cells are read row-major, so pattern needs at least 64 entries; a shorter
                    // array throws IndexOutOfRangeException. Only set cells emit a fragment, with
                    // column passed before row.
                    if (pattern[row * 8 + column])
                    {
                        builder.AppendFormat(culture, ResourceStrings.Text465(), column, row);
                    }
                }
            }

            builder.Append(ResourceStrings.Text466());
            content_ = builder.ToString();
            // The second value is the negated scale, e.g. scale 2 gives 2 and -2.
            matrix_ = string.Format(culture, ResourceStrings.Text467(), scale, -scale, offset);
        }

        public override void WriteTo(PdfWriter writer)
        {
            // Length is the ASCII byte count of the same content written below.
            var bytes = Encoding.ASCII.GetBytes(content_);
            WriteHeader(writer);
            writer.WriteLine(ResourceStrings.Text468() + matrix_ + ResourceStrings.Text469() + bytes.Length + ResourceStrings.Text470());
            writer.WriteLine(ResourceStrings.Text302());
            writer.WriteText(content_);
            writer.WriteLine(ResourceStrings.Text377());
            WriteFooter(writer);
        }
    }
}
