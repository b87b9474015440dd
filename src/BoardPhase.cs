/*
 * Each board phase runs one step of a turn and then hands control to a following phase, with the
 * chain set up by ConfigureStateFlow. Begin counts the pass, then either completes at once or
 * calls the subclass's Run. Run ends either by calling Complete directly or by adding routines to
 * the tracker, whose all-completed event calls Complete. Complete runs PostProcess, then a
 * coroutine waits out any delay, raises onComplete and begins the alt route or the next phase.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public abstract class BoardPhase
{
    public event EventHandler<BoardPhase, System.EventArgs> onComplete;

    protected BoardPhase _nextPhase;
    protected BoardPhase _altRoute;

    /// <summary>
    /// Incremented by every Begin and zeroed only by Reset.
    /// </summary>
    protected int _passCounter;

    protected MultiTaskTracker _routineTracker;
    protected Board _board;
    protected WaitForSeconds _postCompletionDelay;

    public int pass { get { return _passCounter; } }

    public BoardPhase(Board board)
    {
        _board = board;
        
        _routineTracker = new MultiTaskTracker(MultiTaskMode.ManualRun, true);
        _routineTracker.onAllCompleted += RoutinesCompleted;
    }

    public void ConfigureStateFlow(BoardPhase nextPhase, BoardPhase altRoute = null)
    {
        _nextPhase = nextPhase;
        _altRoute = altRoute;
    }

    public void Begin()
    {
        _passCounter++;

        if (ShouldSkip())
        {
            Complete();
        }
        else
        {
            Run();
        }
    }

    private void RoutinesCompleted(MultiTaskTracker tracker, System.EventArgs e)
    {
        Complete();
    }

    protected void Complete()
    {
        PostProcess();

        new Task(PostComplete(), true);
    }

    private IEnumerator PostComplete()
    {
        if (_postCompletionDelay != null)
        {
            yield return _postCompletionDelay;
            // Cleared after use, so a delay lasts for one completion; a subclass sets it again
            // each time it wants one.
            _postCompletionDelay = null;
        }
        
        if (onComplete != null)
        {
            onComplete(this, null);
        }

        // The alt route is checked before the next phase, so _altRoute must be set whenever
        // ShouldTakeAltRoute can return true.
        if (ShouldTakeAltRoute())
        {
            _altRoute.Begin();
        }
        else if (_nextPhase != null)
        {
            _nextPhase.Begin();
        }
    }

    public void Reset()
    {
        _passCounter = 0;
    }

    // OVERRIDE
    protected abstract void Run();
    public virtual void Destroy() { }
    protected virtual bool ShouldSkip() { return false; }
    protected virtual void PostProcess() { }
    protected virtual bool ShouldTakeAltRoute() { return false; }
}
