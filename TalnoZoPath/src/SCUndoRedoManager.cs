using System.Collections.Generic;

namespace TalnoZo.Path;

// Undo history of a scene as deep copies of its shape tree. Each step holds the tree from the other side
// of one change: before it while the step can be undone, after it once undone (so it can be redone).
public class SCUndoRedoManager
{
    private readonly List<SCShape> steps = new();
    private int position;

    // Number of steps, undone or not.
    public int Count() => steps.Count;

    // Number of steps that can still be undone.
    public int GetRemainingUndoCount() => position;

    // Records the tree as it is before a change; the steps that were undone are dropped.
    public void Push(SCShape shapes)
    {
        steps.RemoveRange(position, steps.Count - position);
        steps.Add(new SCShape(shapes));
        position++;
    }

    // Returns the tree before the last change (null when there is none) and keeps current for Redo.
    public SCShape? Undo(SCShape current)
    {
        if (position == 0)
            return null;
        position--;
        return Swap(current);
    }

    // Returns the tree after the last undone change (null when there is none) and keeps current for Undo.
    public SCShape? Redo(SCShape current)
    {
        if (position == steps.Count)
            return null;
        var shapes = Swap(current);
        position++;
        return shapes;
    }

    // Forgets the last step recorded, as if it never was, and returns the tree before it (null when there is none).
    public SCShape? Drop()
    {
        if (position == 0)
            return null;
        var shapes = steps[--position];
        steps.RemoveRange(position, steps.Count - position);
        return shapes;
    }

    public void Clear()
    {
        steps.Clear();
        position = 0;
    }

    private SCShape Swap(SCShape current)
    {
        var shapes = steps[position];
        steps[position] = new SCShape(current);
        return shapes;
    }
}
