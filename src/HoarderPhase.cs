/*
 * Looks for a hoarder whose item's selection is large enough to merge, and runs the first one
 * found through a private CombinePhase. Run starts a board coroutine that visits unblocked
 * hoarders in list order. For each, it grows the selection with the hoarder's sub-hoarders and
 * waits for that to finish before checking the size. A merge sets the alternate route and waits
 * for the hoarder to pop; the pop handler resets and removes the hoarder, adds it as a break
 * point, sets a post-completion delay and completes the phase. Without a merge the phase completes
 * at once. The two public queries let other phases check sub-hoarders by board position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HoarderPhase : BoardPhase
{
    private List<Hoarder> _hoarders;
    private Hoarder _hoarderMerging;
    private WaitForSeconds _delay;
    private BreakPhase _breaker;
    private CombinePhase _combiner;

    /*============================================================================================
    PUBLIC
    ============================================================================================*/
    public HoarderPhase(Board board, BreakPhase breaker) : base(board)
    {
        _breaker = breaker;
        _combiner = new CombinePhase(_board);
        // The post-completion delay is one fusion expand plus one retract; for example, 0.3 s plus
        // 0.2 s gives 0.5 s.
        _delay = new WaitForSeconds(ItemMergeSettings.instance.fusionExpandDuration + ItemMergeSettings.instance.fusionRetractDuration);
        // The list is read once here; after that, hoarders are only ever removed from it.
        _hoarders = _board.GetAllOfMechanic<Hoarder>(MechanicType.Hoarder);
    }

    /*============================================================================================
    EVENTS
    ============================================================================================*/
    void OnHoarderPopped(Hoarder hoarder, System.EventArgs e)
    {
        // Unsubscribes so this handler runs once per merge.
        hoarder.onPop -= OnHoarderPopped;

        // Reset the hoarder
        hoarder.ReduceRequirementBy(hoarder.amountRemaining, false);
        hoarder.RemoveFromSpace();
        hoarder.Show(false);
        _hoarders.Remove(hoarder);

        _breaker.AddBreakPoint(hoarder);
        _postCompletionDelay = _delay;

        Complete();
    }

    /*============================================================================================
    PROTECTED
    ============================================================================================*/
    protected override void Run()
    {
        _board.StartCoroutine(ProcessHoarders());
    }
    IEnumerator ProcessHoarders()
    {
        for (int i = 0; i < _hoarders.Count; i++)
        {
            // Ignore blocked hoarders
            Hoarder hoarder = _hoarders[i];
            if (hoarder.IsBlocked()) continue;

            BoardSelection sel = new BoardSelection();
            if (_board.TrySelectItem(hoarder.space.item, sel))
            {
                bool isAdding = true;
                // AddSubHoarders reports completion through the callback, and the WaitUntil holds
                // the coroutine until that happens.
                hoarder.AddSubHoarders(sel, () => { isAdding = false; });
                yield return new WaitUntil(() => !isAdding);

                // The check is strictly greater: with amountRequired 3, a selection of 4 merges
                // and a selection of 3 does not.
                if (sel.Count > hoarder.amountRequired)
                {
                    sel.SetHoarder(hoarder);
                    sel.SetMergeTarget(hoarder.space.item);
                    sel.MaskSelection( hoarder.GetAllHoardedPositions() );

                    _combiner.Prep(sel);
                    _combiner.Begin();

                    _hoarderMerging = hoarder;
                    _hoarderMerging.onPop += OnHoarderPopped;

                    // Only one hoarder merges per run, and completing the phase is left to
                    // OnHoarderPopped.
                    yield break;
                }
            }
        }

        Complete();
    }
    /// <summary>
    /// Clears the previous merge before deciding, and skips the phase when there are no hoarders.
    /// </summary>
    protected override bool ShouldSkip()
    {
        _hoarderMerging = null;
        return _hoarders == null || _hoarders.Count == 0;
    }
    protected override bool ShouldTakeAltRoute()
    {
        return _hoarderMerging != null;
    }

    /*============================================================================================
    PUBLIC
    ============================================================================================*/
    public void CheckForBrokenConnections(BoardPhase sender, BoardRegionArgs e)
    {
        // The parameters match the onItemsFallBegin event, so this method can be subscribed to it;
        // hoarders without sub-hoarders are passed over.
        if (_hoarders == null) return;

        for (int i = 0; i < _hoarders.Count; i++)
        {
            Hoarder hoarder = _hoarders[i];
            if (hoarder.numSubs == 0) continue;

            hoarder.ProcessBrokenConnections(e.positions);
        }
    }
    /// <summary>
    /// Returns true when any hoarder that has sub-hoarders has one at pos.
    /// </summary>
    public bool IsBlockingSelectionAt(BoardPosition pos)
    {
        if (_hoarders == null) return false;

        for (int i = 0; i < _hoarders.Count; i++)
        {
            Hoarder hoarder = _hoarders[i];
            if (hoarder.numSubs == 0) continue;

            Hoarder sub = hoarder.GetSubAt(pos);
            if (sub != null) return true;
        }

        return false;
    }
}
