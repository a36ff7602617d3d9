/*
 * Maps a key name plus Control and Shift flags to a designer command, checking fixed keys first,
 * then Control letter shortcuts, then arrow and page keys.
 */
namespace Pelrira.Reports.Maui.Engine.Editing;

public static class DesignerShortcut
{
    public static DesignerCommand Resolve(string key, bool control, bool shift)
    {
        // Upper-casing makes key names case-insensitive; a null key throws here.
        var normalized = key.ToUpperInvariant();
        // Function keys and Delete win regardless of Control or Shift.
        if (normalized == "F1")
        {
            return DesignerCommand.Help;
        }

        if (normalized == "F2")
        {
            return DesignerCommand.EditText;
        }

        if (normalized == "DELETE")
        {
            return DesignerCommand.Delete;
        }

        if (control)
        {
            // Shift only changes Z (Undo to Redo) and S (Save to SaveAs); Ctrl+Shift+Y still gives
            // Redo.
            var commandAfterControl = normalized switch
            {
                "Z" => shift ? DesignerCommand.Redo : DesignerCommand.Undo,
                "Y" => DesignerCommand.Redo,
                "X" => DesignerCommand.Cut,
                "C" => DesignerCommand.Copy,
                "V" => DesignerCommand.Paste,
                "A" => DesignerCommand.SelectAll,
                "N" => DesignerCommand.New,
                "O" => DesignerCommand.Open,
                "S" => shift ? DesignerCommand.SaveAs : DesignerCommand.Save,
                "P" => DesignerCommand.Print,
                _ => DesignerCommand.None
            };
            // An unmapped Control combination falls through, so Ctrl+Left can still reach the
            // arrow handling below.
            if (commandAfterControl != DesignerCommand.None)
            {
                return commandAfterControl;
            }
        }

        // Arms are tried in order, so Control beats Shift: Ctrl+Shift+Left moves rather than
        // resizes; page keys ignore modifiers, and anything else gives None.
        return normalized switch
        {
            "LEFT" when control => DesignerCommand.MoveLeft,
            "RIGHT" when control => DesignerCommand.MoveRight,
            "UP" when control => DesignerCommand.MoveUp,
            "DOWN" when control => DesignerCommand.MoveDown,
            "LEFT" when shift => DesignerCommand.ResizeLeft,
            "RIGHT" when shift => DesignerCommand.ResizeRight,
            "UP" when shift => DesignerCommand.ResizeUp,
            "DOWN" when shift => DesignerCommand.ResizeDown,
            "LEFT" => DesignerCommand.ScrollLeft,
            "RIGHT" => DesignerCommand.ScrollRight,
            "UP" => DesignerCommand.ScrollUp,
            "DOWN" => DesignerCommand.ScrollDown,
            "PAGEUP" => DesignerCommand.PageUp,
            "PAGEDOWN" => DesignerCommand.PageDown,
            _ => DesignerCommand.None
        };
    }
}
