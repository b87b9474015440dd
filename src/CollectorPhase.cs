/*
 * Lets at most one collector gather items on each run. Run scans the collectors from last to
 * first, skipping blocked ones and those for which the board finds no items. The first match
 * receives its items, and the phase completes when that collector raises onItemsCollected; if
 * nothing matches, it completes at once. A collector that meets its requirement upgrades the item
 * on its space, leaves the board, queues itself as a break point and sets a completion delay.
 * After any collection the alt route is taken.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CollectorPhase : BoardPhase
{
    private List<Collector> _collectors;
    private bool _itemsWereCollected;

    private BreakPhase _breaker;
    private WaitForSeconds _delay;

    public CollectorPhase(Board board, BreakPhase breaker) : base(board)
    {
        _breaker = breaker;
        // The delay lasts one fusion expand plus one fusion retract.
        _delay = new WaitForSeconds(ItemMergeSettings.instance.fusionExpandDuration + ItemMergeSettings.instance.fusionRetractDuration);

        _collectors = _board.GetAllOfMechanic<Collector>(MechanicType.Collector);

        if (_collectors != null)
        {
            for (int i = 0; i < _collectors.Count; i++)
            {
                _collectors[i].onComplete += OnCollectorCompleted;
                _collectors[i].onItemsCollected += Completed;
            }
        }
    }

    private void OnCollectorCompleted(BoardMechanic mechanic, EventArgs e)
    {
        mechanic.onComplete -= OnCollectorCompleted;

        _board.StartCoroutine(mechanic.space.item.Upgrade(1, 0, null, 0));
        mechanic.ClearSpaceUnderneath(false);
        mechanic.RemoveFromSpace();
        mechanic.Show(false);

        _collectors.Remove(mechanic as Collector);
        _breaker.AddBreakPoint(mechanic);
        // PostComplete in BoardPhase waits this delay once and then clears it.
        _postCompletionDelay = _delay;
    }

    // OVERRIDE
    protected override void Run()
    {
        for (int i = _collectors.Count - 1; i >= 0; i--)
        {
            Collector collector = _collectors[i];
            if (collector.IsBlocked()) continue;
            
            List<BoardItem> items = _board.SearchForItems(collector.requiredValue, true, collector.amountRemaining);

            // Null means no selectable item of the required value was found.
            if (items == null) continue;

            collector.CollectItems(items);
            _itemsWereCollected = true;
            // Returns without completing; the onItemsCollected handler calls Complete once the
            // collection animation ends.
            return;
        }

        Complete();
    }

    private void Completed(Collector collector, EventArgs e)
    {
        Complete();
    }

    // OVERRIDE
    protected override bool ShouldSkip()
    {
        // Reset here because Begin calls ShouldSkip on every pass before Run, so a skipped pass
        // never takes the alt route.
        _itemsWereCollected = false;
        return _collectors == null || _collectors.Count == 0;
    }

    // OVERRIDE
    protected override bool ShouldTakeAltRoute()
    {
        return _itemsWereCollected;
    }
}
