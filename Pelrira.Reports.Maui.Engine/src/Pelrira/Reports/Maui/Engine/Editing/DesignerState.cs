using System.Collections.Generic;
using System.Linq;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

/// <summary>Enablement state for source-provided designer commands.</summary>
/// <param name="CanUndo">Indicates whether undo is available.</param>
/// <param name="CanRedo">Indicates whether redo is available.</param>
/// <param name="CanCut">Indicates whether cut is available.</param>
/// <param name="CanCopy">Indicates whether copy is available.</param>
/// <param name="CanPaste">Indicates whether paste is available.</param>
/// <param name="CanDelete">Indicates whether delete is available.</param>
/// <param name="CanArrange">Indicates whether arrange commands are available.</param>
/// <param name="CanRotate">Indicates whether rotate is available.</param>
/// <param name="CanToggleLock">Indicates whether lock/unlock is available.</param>
/// <param name="CanSelectAll">Indicates whether select all is available.</param>
/// <param name="CanReorder">Indicates whether z-order commands are available.</param>
public readonly record struct DesignerCommandState(
    bool CanUndo,
    bool CanRedo,
    bool CanCut,
    bool CanCopy,
    bool CanPaste,
    bool CanDelete,
    bool CanArrange,
    bool CanRotate,
    bool CanToggleLock,
    bool CanSelectAll,
    bool CanReorder);

/// <summary>Evaluates toolstrip, toolbar, and context-menu command enablement.</summary>
public static class DesignerCommandStateEvaluator
{
    /// <summary>Evaluates command enablement from an immutable selection snapshot.</summary>
    /// <param name="selection">The selected report objects, locked ones included.</param>
    /// <param name="canUndo">Whether undo history contains entries.</param>
    /// <param name="canRedo">Whether redo history contains entries.</param>
    /// <param name="clipboardMayContainData">Whether paste may have data to offer.</param>
    /// <param name="documentObjectCount">The total object count used to decide whether select all is available.</param>
    /// <returns>The command enablement state.</returns>
    public static DesignerCommandState Evaluate(IReadOnlyCollection<ReportObject> selection, bool canUndo, bool canRedo, bool clipboardMayContainData,
        int documentObjectCount = 0)
    {
        // Locked objects stay in the selection but never count toward editing, so two locked plus
        // one unlocked gives a count of 1.
        int editableSelectionCount = selection.Count(obj => !obj.Locked);
        bool hasSelection = editableSelectionCount > 0;
        // Arrange commands compare objects against each other, so at least two unlocked ones are
        // needed.
        bool hasMultiSelection = editableSelectionCount >= 2;
        // True only when the whole selection is one unlocked non-line object; one unlocked object
        // alongside a locked one does not qualify.
        bool singleNonLine = selection.Count == 1 && editableSelectionCount == 1 && selection.Single().Kind != ReportObjectKind.Line;
        // The default count of zero always disables select all. Otherwise it is offered while the
        // selection is smaller, e.g. 3 of 5 selected gives true, 5 of 5 gives false.
        bool hasUnselectedObject = documentObjectCount > 0 && selection.Count < documentObjectCount;
        // Positional order must match the record: cut, copy, delete and reorder need an unlocked
        // object, while copy and lock toggling also accept a selection made only of locked
        // objects.
        return new DesignerCommandState(canUndo, canRedo, hasSelection, selection.Count > 0, clipboardMayContainData, hasSelection, hasMultiSelection, singleNonLine, selection.Count > 0,
            hasUnselectedObject, hasSelection);
    }
}

/// <summary>Provides stable command identifiers for designer context menus.</summary>
public static class DesignerContextCommandProvider
{
    /// <summary>Returns command identifiers enabled for a selection snapshot.</summary>
    /// <param name="state">The source command state.</param>
    /// <returns>Stable command identifiers.</returns>
    public static IReadOnlyList<string> GetAvailableCommands(DesignerCommandState state)
    {
        // The list order is the menu order, and the identifiers are stable strings that callers
        // match on.
        List<string> commands = [];
        if (state.CanCut) commands.Add("Cut");
        if (state.CanCopy) commands.Add("Copy");
        if (state.CanPaste) commands.Add("Paste");
        if (state.CanDelete) commands.Add("Delete");
        if (state.CanReorder)
        {
            commands.Add("BringToFront");
            commands.Add("SendToBack");
        }
        if (state.CanToggleLock) commands.Add("ToggleLock");
        // All arrange entries share the single multi-selection flag, so they appear or vanish
        // together.
        if (state.CanArrange) commands.AddRange(["AlignLeft", "AlignRight", "AlignTop", "AlignBottom", "AlignMiddle", "AlignCenter", "SameWidth", "SameHeight", "SameSize", "CenterHorizontally", "CenterVertically", "GridLayout"]);
        return commands;
    }
}
