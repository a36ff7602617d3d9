/*
 * Holds the result of DesignerLayoutPolicy.Evaluate: the compact flag plus the tools, properties
 * and canvas widths.
 */
namespace Pelrira.Reports.Maui.Engine.Editing;

public readonly record struct DesignerLayoutState(bool IsCompact, double ToolsPaneWidth, double PropertiesPaneWidth, double CanvasWidth);
