/*
 * Enumerations shared by the report designer for property editors, drawing tools, directions,
 * multi-selection support, resize handles, unsaved-change answers and commands.
 */
using System.ComponentModel;
using SkiaSharp;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

public enum PropertyEditorKind
{
    Boolean,
    Choice,
    Integer,
    Decimal,
    Text,
    MultilineText,
    Color,
    Font,
    File,
    ReadOnly
}

public enum DesignerObjectTool
{
    Text,
    Line,
    Rectangle,
    Ellipse,
    Image,
    Barcode,
    ArtText
}

public enum DesignerDirection
{
    Left,
    Right,
    Up,
    Down
}

public enum DesignerMultiSelectionSupport
{
    Supported,
    TypeSpecific,
    SingleSelectionOnly
}

public enum DesignerResizeHandle
{
    /// <summary>
    /// None is the zero value; the eight edge and corner handles then run clockwise from TopLeft,
    /// and ArcMidpoint comes last.
    /// </summary>
    None,
    TopLeft,
    Top,
    TopRight,
    Right,
    BottomRight,
    Bottom,
    BottomLeft,
    Left,
    ArcMidpoint
}

public enum UnsavedChangesChoice
{
    Save,
    Discard,
    Cancel
}

public enum DesignerCommand
{
    None,
    Help,
    EditText,
    Delete,
    Undo,
    Redo,
    Cut,
    Copy,
    Paste,
    SelectAll,
    New,
    Open,
    Save,
    SaveAs,
    Print,
    MoveLeft,
    MoveRight,
    MoveUp,
    MoveDown,
    ResizeLeft,
    ResizeRight,
    ResizeUp,
    ResizeDown,
    ScrollLeft,
    ScrollRight,
    ScrollUp,
    ScrollDown,
    PageUp,
    PageDown
}
