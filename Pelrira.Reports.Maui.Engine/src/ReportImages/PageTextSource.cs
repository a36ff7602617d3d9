/*
 * Lazily yields a labelled name for each visible rich-text object whose font size is zero or
 * negative, skipping NaN sizes, hidden objects and other kinds.
 */
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace ReportImages;
internal static class PageTextSource
{
    internal static IEnumerable<string> EnumerateTextNames(ReportDocument document)
    {
        foreach (var reportObject in document.Objects)
            if (reportObject.Visible &&
                reportObject.Kind == ReportObjectKind.RichText &&
                double.IsNaN(reportObject.FontSizePt) == false &&
                reportObject.FontSizePt <= 0)
                yield return StringTable.uf() + reportObject.Name + StringTable.uG();
    }
}
