namespace Pelrira.Reports.Wpf.Designer;

/// <summary>
/// Design file extensions besides ".xml" and ".json". Path.GetExtension gives only the last
/// extension, so the relative form is the compound one the dialogs list and the absolute form is
/// the bare design extension, which is read as JSON.
/// </summary>
internal static class DesignFilePatterns
{
    internal const string RelativeJsonExtension = ".rcdesign.json";
    internal const string AbsoluteJsonExtension = ".rcdesign";
}

/// <summary>Command ids of the canvas context menu's arrange entries, passed to ExecuteArrange.</summary>
internal static class ArrangeActionIds
{
    internal const string BringToFront = "BringToFront";
    internal const string SendToBack = "SendToBack";
    internal const string AlignTop = "AlignTop";
    internal const string AlignBottom = "AlignBottom";
    internal const string AlignLeft = "AlignLeft";
    internal const string AlignRight = "AlignRight";
    internal const string AlignCenterVertical = "AlignCenterVertical";
    internal const string AlignCenterHorizontal = "AlignCenterHorizontal";
    internal const string AlignSameWidth = "AlignSameWidth";
    internal const string AlignSameHeight = "AlignSameHeight";
    internal const string DistributeHorizontally = "DistributeHorizontally";
    internal const string DistributeLeftSpacing = "DistributeLeftSpacing";
    internal const string DistributeCenterSpacing = "DistributeCenterSpacing";
    internal const string DistributeRightSpacing = "DistributeRightSpacing";
    internal const string DistributeVerticalSpacing = "DistributeVerticalSpacing";
    internal const string DistributeVertically = "DistributeVertically";
    internal const string PageBounds = "PageBounds";
}

/// <summary>A clip raster that would exceed the designer's size or memory limits.</summary>
internal sealed class DesignerClipAllocationException(string message) : Exception(message);
