namespace Pelrira.Reports.Maui.Engine.Localization;

/// <summary>Named designer texts: the window title, automation ids and arrange command labels.</summary>
public static class PelriraResources
{
    public const string DesignerTitle = "Pelrira Reports Designer";
    /// <summary>
    /// Unlike the other entries, this one is an automation id rather than visible text.
    /// </summary>
    public const string AutomationDesignerScroll = "DesignerScroll";
    public const string ArrangeBringToFront = "Bring to front";
    public const string ArrangeSendToBack = "Send to back";
    public const string ArrangeBringForward = "Bring forward";
    public const string ArrangeSendBackward = "Send backward";
    public const string ArrangeResetRotation = "Reset rotation";
    public const string ToolbarDisplayModeTooltip = "Show text";
}

/// <summary>Named texts of the canvas: context menu headers and the automation ids of canvas helpers.</summary>
public static class HostTextCatalog
{
    /// <summary>
    /// Each menu header is also used, after ContextMenuAutomationIdPrefix, as that item's
    /// automation id, so changing a header changes the id.
    /// </summary>
    public const string ContextCut = "Cut";
    public const string ContextCopy = "Copy";
    public const string ContextPaste = "Paste";
    public const string ContextDelete = "Delete";
    /// <summary>
    /// These repeat texts in PelriraResources but are separate constants, and the canvas menu uses
    /// these ones.
    /// </summary>
    public const string ContextBringToFront = "Bring to front";
    public const string ContextSendToBack = "Send to back";
    public const string ContextAlign = "Align";
    public const string ContextTopEdges = "Top edges";
    public const string ContextBottomEdges = "Bottom edges";
    public const string ContextLeftEdges = "Left edges";
    public const string ContextRightEdges = "Right edges";
    public const string ContextVerticalCenters = "Vertical centers";
    public const string ContextHorizontalCenters = "Horizontal centers";
    public const string ContextSameWidth = "Same width";
    public const string ContextSameHeight = "Same height";
    public const string ContextDistribute = "Distribute";
    public const string ContextHorizontalEqually = "Horizontally, equally";
    public const string ContextLeftSpacing = "Left edges, equal spacing";
    public const string ContextHorizontalSpacing = "Horizontal centers, equal spacing";
    public const string ContextRightSpacing = "Right edges, equal spacing";
    public const string ContextVerticalSpacing = "Vertical centers, equal spacing";
    public const string ContextVerticalEqually = "Vertically, equally";
    public const string ContextPageBounds = "Fit inside page";
    /// <summary>
    /// The prefix is joined directly to the header, for example "DesignerContextMenu.Cut".
    /// </summary>
    public const string ContextMenuAutomationIdPrefix = "DesignerContextMenu.";
    public const string RubberBandAutomationId = "DesignerRubberBand";
    /// <summary>
    /// While a creation drag is in progress, the active tool's name follows this prefix in the
    /// canvas help text.
    /// </summary>
    public const string CreationHelpTextPrefix = "Creating: ";
    public const string CreationGuideAutomationId = "DesignerCreationGuide";
}
