namespace Pelrira.Reports.Maui.Engine.Editing;

/// <summary>
/// Stores bounded undo and redo snapshots for an editable value.
/// </summary>
public sealed class DesignerHistory<T>
{
    private readonly int capacity;
    private readonly Func<T, T> clone;
    private readonly LinkedList<T> undo = new();
    private readonly Stack<T> redo = new();

    /// <summary>
    /// Initializes a bounded history.
    /// </summary>
    /// <param name="capacity">The maximum number of undo snapshots.</param>
    /// <param name="clone">The deep-copy function for values.</param>
    public DesignerHistory(int capacity, Func<T, T> clone)
    {
        if (capacity < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity));
        }

        this.capacity = capacity;
        this.clone = clone ?? throw new ArgumentNullException(nameof(clone));
    }

    /// <summary>
    /// Gets the number of available undo snapshots.
    /// </summary>
    public int UndoCount => undo.Count;

    /// <summary>
    /// Gets the number of available redo snapshots.
    /// </summary>
    public int RedoCount => redo.Count;

    /// <summary>
    /// Gets a value indicating whether an undo operation is available.
    /// </summary>
    public bool CanUndo => undo.Count > 0;

    /// <summary>
    /// Gets a value indicating whether a redo operation is available.
    /// </summary>
    public bool CanRedo => redo.Count > 0;

    /// <summary>
    /// Stores the supplied value as the latest undo point.
    /// </summary>
    public void Capture(T current)
    {
        // Stores a clone so that later edits to the live value cannot change the snapshot.
        undo.AddLast(clone(current));

        // Drops the oldest entries so the undo list never holds more than capacity snapshots.
        while (undo.Count > capacity)
        {
            undo.RemoveFirst();
        }

        // A new edit makes the redo branch invalid.
        redo.Clear();
    }

    /// <summary>
    /// Restores the previous undo snapshot.
    /// </summary>
    public bool TryUndo(T current, out T restored)
    {
        if (undo.Last is null)
        {
            restored = default!;
            return false;
        }

        // The current state is cloned onto redo before restoring, so redo can return to it. The
        // restored snapshot is handed out as it is, not cloned again.
        redo.Push(clone(current));
        restored = undo.Last.Value;
        undo.RemoveLast();
        return true;
    }

    /// <summary>
    /// Reapplies the most recently undone snapshot.
    /// </summary>
    public bool TryRedo(T current, out T restored)
    {
        if (redo.Count == 0)
        {
            restored = default!;
            return false;
        }

        // Redo pushes the current state back onto undo under the same capacity limit as Capture,
        // but it leaves the rest of the redo stack intact.
        undo.AddLast(clone(current));
        while (undo.Count > capacity)
        {
            undo.RemoveFirst();
        }

        restored = redo.Pop();
        return true;
    }

    /// <summary>
    /// Clears all undo and redo state.
    /// </summary>
    public void Clear()
    {
        undo.Clear();
        redo.Clear();
    }

    /// <summary>
    /// Discards the latest undo snapshot when an operation is aborted.
    /// </summary>
    /// <returns><see langword="true"/> when a snapshot was discarded.</returns>
    public bool DiscardLastCapture()
    {
        if (undo.Last is null)
        {
            return false;
        }

        // Only the undo side is removed; redo was already cleared by the Capture that this call
        // reverses.
        undo.RemoveLast();
        return true;
    }
}
