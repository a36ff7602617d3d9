using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Wpf.Designer;

internal static class DesignerFormatting
{
    /// <summary>
    /// Records that the user set a property of an object or of the document: the loader's
    /// fill-back records for that key are dropped, so a save writes the value set even where it
    /// equals the value the loader filled in.
    /// </summary>
    internal static void TouchFormatting(this object target, string propertyName)
    {
        var shape = target switch
        {
            ReportObject item => item.SourceShape,
            ReportDocument document => document.SourceShape,
            _ => null
        };
        if (shape is null)
            return;
        shape.Filled.Remove(propertyName);
        shape.FilledStrings.Remove(propertyName);
        shape.Replaced.Remove(propertyName);
    }
}
