/*
 * Breaks the blockers and breakables that sit next to positions queued through AddBreakPoint. The
 * constructor fetches the board's blockers and breakables once and subscribes to their completion.
 * When one completes, it removes itself from its space and from this phase's lists. Run walks
 * every queued break point, adds the Break routine of each adjacent blocker or breakable to the
 * tracker, and runs the tracker; PostProcess empties the queue when the phase completes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class BreakPhase : BoardPhase
{
    private List<Blocker> _blockers;
    private List<Breakable> _breakables;
    private List<BoardMechanic> _chains;
    /// <summary>
    /// Filled between runs, for example by CollectorPhase when a collector completes, and emptied
    /// in PostProcess.
    /// </summary>
    private List<BoardElement> _breakPoints = new List<BoardElement>();
    
    public BreakPhase(Board board) : base(board)
    {
        _blockers = _board.GetAllOfMechanic<Blocker>(MechanicType.Blocker);

        if (_blockers != null)
        {
            for (int i = 0; i < _blockers.Count; i++)
            {
                _blockers[i].onComplete += onBlockerCompleted;
            }
        }

        _breakables = _board.GetAllOfMechanic<Breakable>(MechanicType.Breakable);

        if (_breakables != null)
        {
            for (int i = 0; i < _breakables.Count; i++)
            {
                _breakables[i].onComplete += OnBreakableCompleted;
            }
        }
    }

    private void onBlockerCompleted(BoardMechanic mechanic, EventArgs e)
    {
        mechanic.onComplete -= onBlockerCompleted;
        mechanic.RemoveFromSpace();
        _blockers.Remove(mechanic as Blocker);
    }

    private void OnBreakableCompleted(BoardMechanic mechanic, EventArgs e)
    {
        mechanic.onComplete -= OnBreakableCompleted;
        mechanic.RemoveFromSpace();
        _breakables.Remove(mechanic as Breakable);
    }
    
    public void AddBreakPoint(BoardElement element)
    {
        _breakPoints.Add(element);
    }

    // OVERRIDE
    protected override bool ShouldSkip()
    {
        // Skipping depends only on what is left to break; an empty break-point list does not by
        // itself skip the phase.
        return (_breakables == null || _breakables.Count == 0) 
            && (_blockers == null || _blockers.Count == 0) 
            && (_chains == null || _chains.Count == 0);
    }

    // OVERRIDE
    protected override void Run()
    {
        for (int i = 0; i < _breakPoints.Count; i++)
        {
            BoardElement element = _breakPoints[i];

            if (_breakables != null)
            {
                // The check runs per break point, so a mechanic adjacent to two queued points has
                // its Break routine added twice.
                for (int j = _breakables.Count - 1; j >= 0; j--)
                {
                    if (!_breakables[j].IsAdjacentTo(element)) continue;
                    _routineTracker.Add(_breakables[j].Break());
                }
            }

            if (_blockers != null)
            {
                for (int j = _blockers.Count - 1; j >= 0; j--)
                {
                    if (!_blockers[j].IsAdjacentTo(element)) continue;
                    _routineTracker.Add(_blockers[j].Break());
                }
            }
        }

        _routineTracker.Run();
    }

    // OVERRIDE
    protected override void PostProcess()
    {
        _breakPoints.Clear();
    }
}
