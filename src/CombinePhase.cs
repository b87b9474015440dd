/*
 * Removes the merging items of a selection supplied through Prep, announcing the merge target
 * first. After removal finishes, it raises onComboModeActivate when the selection is large enough
 * to reach the big-match threshold.
 */
using UnityEngine;

public class ElementEventArgs : System.EventArgs
{
    private BoardElement _element;

    public ElementEventArgs(BoardElement element)
    {
        _element = element;
    }

    public BoardElement element { get { return _element; } }
}

public class CombinePhase : BoardPhase
{
    public EventHandler<BoardPhase, System.EventArgs> onBeforeCombineStart;
    public EventHandler<BoardPhase, ElementEventArgs> onComboModeActivate;

    private BoardSelection _selection;

    public BoardItem lastMergeTarget { get { return _selection.mergeTarget; } }

    public CombinePhase(Board board) : base(board)
    {
    }

    /// <summary>
    /// Must be called before Begin, because both Run and PostProcess read _selection.
    /// </summary>
    public void Prep(BoardSelection selection)
    {
        _selection = selection;
    }

    // OVERRIDE
    protected override void Run()
    {
        if (onBeforeCombineStart != null)
        {
            onBeforeCombineStart(this, new ElementEventArgs(_selection.mergeTarget));
        }

        _routineTracker.Add(_selection.RemoveMergingFromBoard(false));
        _routineTracker.Run();
    }

    // OVERRIDE
    protected override void PostProcess()
    {
        // The threshold is looked up for one below the selection's value; a selection of value 4,
        // for example, uses the threshold for value 3.
        if (_selection.Count >= GameplayConfig.instance.itemScoring.GetBigMatchThresholdForValue(_selection.value - 1)
            && onComboModeActivate != null)
        {
            onComboModeActivate(this, new ElementEventArgs(_selection.mergeTarget));
        }
    }
}
