/*
 * Decides how the designer is laid out for a given logical width. The tools pane either sits
 * beside the canvas or, in compact mode, moves above it. The side layout needs room for the tools
 * pane, two splitters, the minimum canvas and the properties pane, with each pane counted at no
 * less than its minimum. Any width narrower than that switches to top tools. The other helpers
 * size the top tool dock from a button count.
 */
namespace Pelrira.Reports.Maui.Engine.Editing;

public static class DesignerLayoutPolicy
{
    public const double MinimumToolsPaneWidth = 72, DefaultToolsPaneWidth = 236, SplitterWidth = 14, MinimumCanvasWidth = 508, DefaultPropertiesPaneWidth = 450, MinimumPropertiesPaneWidth = 240;
    public static double SplitterSeparationWidth => 28;
    /// <summary>
    /// The threshold is the sum of the defaults: 236 + 14 + 508 + 14 + 450 = 1222.
    /// </summary>
    public const double CompactThreshold = DefaultToolsPaneWidth + SplitterWidth + MinimumCanvasWidth + SplitterWidth + DefaultPropertiesPaneWidth;

    public static double RequiredSideLayoutWidth(double toolsPaneWidth)
        => RequiredSideLayoutWidth(toolsPaneWidth, DefaultPropertiesPaneWidth);

    /// <summary>
    /// Panes narrower than their minimums are counted at the minimum. For example, tools 50 and
    /// properties 450 need 72 + 14 + 508 + 14 + 450 = 1058.
    /// </summary>
    public static double RequiredSideLayoutWidth(double toolsPaneWidth, double propertiesPaneWidth)
        => Math.Max(MinimumToolsPaneWidth, toolsPaneWidth) + SplitterWidth + MinimumCanvasWidth + SplitterWidth + Math.Max(MinimumPropertiesPaneWidth, propertiesPaneWidth);

    public static bool ShouldUseTopTools(double logicalWidth, double toolsPaneWidth)
        => ShouldUseTopTools(logicalWidth, toolsPaneWidth, DefaultPropertiesPaneWidth);

    public static bool ShouldUseTopTools(double logicalWidth, double toolsPaneWidth, double propertiesPaneWidth)
    {
        if (!double.IsFinite(logicalWidth) || logicalWidth <= 0) throw new ArgumentOutOfRangeException(nameof(logicalWidth));
        if (!double.IsFinite(toolsPaneWidth) || toolsPaneWidth <= 0) throw new ArgumentOutOfRangeException(nameof(toolsPaneWidth));
        if (!double.IsFinite(propertiesPaneWidth) || propertiesPaneWidth <= 0) throw new ArgumentOutOfRangeException(nameof(propertiesPaneWidth));
        return logicalWidth < RequiredSideLayoutWidth(toolsPaneWidth, propertiesPaneWidth);
    }

    public static double CalculateTopDockWidth(int toolCount, double buttonSize, double outerSpacing, double panePadding)
    {
        if (toolCount <= 0) throw new ArgumentOutOfRangeException(nameof(toolCount));
        if (!double.IsFinite(buttonSize) || buttonSize <= 0) throw new ArgumentOutOfRangeException(nameof(buttonSize));
        if (!double.IsFinite(outerSpacing) || outerSpacing < 0) throw new ArgumentOutOfRangeException(nameof(outerSpacing));
        if (!double.IsFinite(panePadding) || panePadding < 0) throw new ArgumentOutOfRangeException(nameof(panePadding));
        // Each button adds its size plus spacing, and the padding is added once. Ten buttons of 40
        // with spacing 4 and padding 8 give 8 + 10 × 44 = 448.
        return panePadding + toolCount * (buttonSize + outerSpacing);
    }

    public static double CalculateSideToTopDockWidth(int toolCount, double buttonSize, double outerSpacing, double panePadding)
    {
        if (toolCount <= 0) throw new ArgumentOutOfRangeException(nameof(toolCount));
        // Sizes the dock for half the tools, rounded up, so 7 tools are measured as 4. The count
        // is checked here first because the halved value would turn 0 into 0 but would not catch
        // negatives uniformly.
        return CalculateTopDockWidth((int)Math.Ceiling(toolCount / 2d), buttonSize, outerSpacing, panePadding);
    }

    public static DesignerLayoutState Evaluate(double logicalWidth)
    {
        if (!double.IsFinite(logicalWidth) || logicalWidth <= 0) throw new ArgumentOutOfRangeException(nameof(logicalWidth));
        // In compact mode the tools pane and the canvas take the full width, and the properties
        // pane gets the width minus 24, kept within 280 to 380. Otherwise the panes use their
        // defaults and the canvas gets the remainder, never less than 320. At width 1000, which is
        // below 1222, properties = min(380, max(280, 976)) = 380.
        var compact = ShouldUseTopTools(logicalWidth, DefaultToolsPaneWidth);
        return new(
            compact,
            compact ? logicalWidth : DefaultToolsPaneWidth,
            compact ? Math.Min(380, Math.Max(280, logicalWidth - 24)) : DefaultPropertiesPaneWidth,
            compact ? logicalWidth : Math.Max(320, logicalWidth - DefaultToolsPaneWidth - SplitterWidth - SplitterWidth - DefaultPropertiesPaneWidth));
    }
}
