using System.Drawing;
using App.Pdf;
using App.Pdf.Core;

namespace Pelrira.Reports.Wpf.Windows
{
    internal static partial class GdiPdfFaceText
    {
        /// <summary>
        /// The embedded face of a GDI font, built once per document, family and bold/italic style
        /// and registered with the document. Null when the face cannot be read or may not be
        /// embedded; the face is read through gdi32, so elsewhere than on Windows there is none.
        /// </summary>
        private static Face? FaceFor(PdfDocument document, Font sourceFont)
        {
            var faces = Faces.GetValue(document, _ => new Dictionary<string, Face>(StringComparer.Ordinal));
            var key = sourceFont.FontFamily.Name + "|" + (sourceFont.Style & (FontStyle.Bold | FontStyle.Italic));
            if (faces.TryGetValue(key, out var known))
            {
                return known;
            }
            if (!OperatingSystem.IsWindows() || LoadFace(sourceFont, out var weight, out var italic) is not { } data)
            {
                return null;
            }

            var font = (EmbeddedCidFont)EmbeddedFontConstructor!.Invoke([new TrueTypeFont(data)]);
            font.RegisterObjects(document);
            // Bold or italic asked of a face that does not carry it is drawn synthetically.
            var face = new Face(font, sourceFont.Bold && weight < 600, sourceFont.Italic && !italic);
            faces[key] = face;
            return face;
        }
    }
}
