/*
 * Tracks a group of coroutines and raises onAllCompleted once every one has finished. Each
 * coroutine is wrapped by TrackRoutine, which polls a Task every frame and removes the coroutine
 * from the list when it stops; the last removal calls Complete. In ImmediateRun mode each Add
 * starts tracking at once, while other modes wait for Run to start them all. Misuse such as adding
 * after completion is only logged, and the call still goes ahead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MultiTaskTracker 
{
    private bool _isComplete;
    private bool _isRunning;
    private MultiTaskMode _mode;
    private List<IEnumerator> _coroutines = new List<IEnumerator>();
    private bool _resetOnCompletion;

    public MultiTaskTracker( MultiTaskMode mode, bool resetOnCompletion = false )
    {
        _mode = mode;
        _resetOnCompletion = resetOnCompletion;
    }

    #region events

    public event EventHandler<MultiTaskTracker, EventArgs> onAllCompleted;

    #endregion


    #region accessors

    public bool isComplete
    {
        get{ return _isComplete; }
    }

    public bool isRunning
    {
        get{ return _isRunning; }
    }

    public int Count
    {
        get{ return _coroutines.Count; }
    }

    #endregion


    #region lifecycle methods

    public void Add( IEnumerator coroutine )
    {
        // These checks log and continue, so the coroutine is still added.
        if( _isComplete )
            Debug.LogError( "Unable to Add() to an already completed MultiCoroutine." );

        if( _isRunning && _mode == MultiTaskMode.ManualRun )
            Debug.LogError( "Unable to Add() to an already running MultiCoroutine in MANUAL_RUN mode." );

        _coroutines.Add( coroutine );

        // Here the group can complete whenever all added coroutines have finished, even if more
        // will be added later.
        if( _mode == MultiTaskMode.ImmediateRun )
        {
            _isRunning = true;
            new Task( TrackRoutine( coroutine ) );
        }
    }

    private void Complete()
    {
        _isComplete = true;
        _isRunning = false;
        // The reset runs before the event, so handlers see isComplete as false when
        // resetOnCompletion is set.
        if( _resetOnCompletion )
        {
            Reset();
        }
        
        if( onAllCompleted != null )
            onAllCompleted( this, null );
    }

    public void Reset()
    {
        if( _isRunning && !_isComplete )
            Debug.LogError( "Called Reset() on a MultiCoroutine that is still running." );

        _isComplete = false;
        _isRunning = false;
    }

    public void Run()
    {
        if( _mode == MultiTaskMode.ImmediateRun )
            Debug.LogError( "Called Run() on a MultiCoroutine using IMMEDIATE_RUN mode." );

        if( _isRunning )
            Debug.LogError( "Called Run() on a MultiCoroutine that is already running." );

        if( _isComplete )
            Debug.LogError( "Called Run() on a MultiCoroutine that is already completed." );

        // An empty group completes at once, raising the event synchronously inside Run.
        if( _coroutines.Count == 0 )
        {
            Complete();
            return;
        }

        _isRunning = true;
        for( int i = 0; i < _coroutines.Count; i++ )
        {
            new Task( TrackRoutine( _coroutines[ i ] ) );
        }
    }

    private IEnumerator TrackRoutine( IEnumerator coroutine )
    {
        var task = new Task( coroutine );
        // Polls once per frame until the wrapped task stops running.
        while( task.Running )
            yield return null;

        _coroutines.Remove( coroutine );
        // The !_isComplete guard keeps one group from raising the event twice.
        if( !_isComplete && _coroutines.Count == 0 )
        {
            Complete();
        }
    }

    #endregion
}
