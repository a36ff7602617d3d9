/*
 * Restores saved pane widths and clamps pane widths while a splitter is dragged, leaving room for
 * the splitters, the other pane and, for the properties pane, the minimum canvas.
 */
namespace Pelrira.Reports.Maui.Engine.Editing;

public static class DesignerPaneLayoutController
{
    /// <summary>
    /// A stored width that is non-finite or below the minimum falls back to the default, so 50
    /// restores as 236.
    /// </summary>
    public static double RestoreToolsWidth(double persistedWidth)
        => double.IsFinite(persistedWidth) && persistedWidth >= DesignerLayoutPolicy.MinimumToolsPaneWidth ? persistedWidth : DesignerLayoutPolicy.DefaultToolsPaneWidth;

    public static double RestorePropertiesWidth(double persistedWidth)
        => double.IsFinite(persistedWidth) && persistedWidth >= DesignerLayoutPolicy.MinimumPropertiesPaneWidth ? persistedWidth : DesignerLayoutPolicy.DefaultPropertiesPaneWidth;

    public static double ResizeTools(double startWidth, double delta, double logicalWidth, double propertiesWidth, bool isTopDocked)
    {
        // The tools pane may grow until only the splitters and the properties pane remain, less a
        // further 28 when top-docked, but the maximum never falls below 72. At width 1200 with
        // properties 450, not docked, the tools pane can reach 1200 − 28 − 450 = 722.
        var maximum = Math.Max(
            DesignerLayoutPolicy.MinimumToolsPaneWidth,
            logicalWidth - 2 * DesignerLayoutPolicy.SplitterWidth - propertiesWidth
            - (isTopDocked ? DesignerLayoutPolicy.SplitterSeparationWidth : 0));
        return Buffers.Helpers.Clamp(startWidth + delta, DesignerLayoutPolicy.MinimumToolsPaneWidth, maximum);
    }

    public static double ResizeProperties(double startWidth, double delta, double logicalWidth, double toolsWidth, bool isTopDocked)
    {
        // When top-docked, the tools pane is not beside the canvas, so only its width and splitter
        // are dropped from the deduction.
        var maximum = Math.Max(
            DesignerLayoutPolicy.MinimumPropertiesPaneWidth,
            logicalWidth - DesignerLayoutPolicy.MinimumCanvasWidth - DesignerLayoutPolicy.SplitterWidth
            - (isTopDocked ? 0 : toolsWidth + DesignerLayoutPolicy.SplitterWidth));
        // The delta is subtracted, so a positive drag narrows this pane, the opposite of
        // ResizeTools.
        return Buffers.Helpers.Clamp(startWidth - delta, DesignerLayoutPolicy.MinimumPropertiesPaneWidth, maximum);
    }

    /// <summary>
    /// Top docking applies when the tools pane is at least as wide as the top dock would be, or
    /// when the side layout does not fit. The latter throws for a non-positive or non-finite width.
    /// </summary>
    public static bool IsTopDocked(double logicalWidth, double toolsWidth, double propertiesWidth, double dynamicTopDockWidth)
        => toolsWidth >= dynamicTopDockWidth || DesignerLayoutPolicy.ShouldUseTopTools(logicalWidth, toolsWidth, propertiesWidth);
}
