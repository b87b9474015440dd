/*
 * Accumulates reward progress for a world's repeater, scaled by a shared static factor, until it
 * reaches the time required by the world's setting. Only progress and the last update time are
 * saved; the setting must be supplied through Initialize(world) before the time-based members are
 * used.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Tracks the timed reward progress of a <see cref="World"/>'s repeater.
/// </summary>
[Serializable]
public class RepeaterState : IPersistOverTime
{
    public bool isReadyToCollect
    {
        get { return _rewardProgress >= _setting.timeRequired; }
    }

    public float progressPercentage
    {
        // Capped at 1: 90 of 60 required gives 1, and 30 gives 0.5.
        get { return Mathf.Min( (float)_rewardProgress / _setting.timeRequired, 1); }
    }

    public int secondsRemaining
    {
        get { return Mathf.Max( 0, _setting.timeRequired - (int)_rewardProgress ); }
    }

    public double lastUpdateTime
    {
        get { return _lastUpdateTime; }
        set { _lastUpdateTime = value; }
    }

    public World.RepeaterSetting setting
    {
        get { return _setting; }
    }

    public void InitializeProgress()
    {
        _lastUpdateTime = TimeController.currentTimeStamp;
        _rewardProgress = 0;
    }

    public void Initialize( World world )
    {
        _setting = world.repeaterSetting;
    }

    public void Complete()
    {
        _rewardProgress = _setting.timeRequired;
    }

    public void UpdateTime( double timeDelta )
    {
        if ( _rewardProgress < _setting.timeRequired )
        {
            // Progress is added only while below the target, so one large delta can pass it;
            // progressPercentage and secondsRemaining clamp that.
            _rewardProgress += timeDelta * timeScale;
        }
    }

    public RepeaterState()
    {
        InitializeProgress();
    }

    #region RepeaterState Private Variables

    [SerializeField]
    [SerializedName("LUPT")]
    private double _lastUpdateTime;

    [SerializeField]
    [SerializedName("RPROG")]
    private double _rewardProgress;

    private World.RepeaterSetting _setting;

    public static float timeScale = 1.0f;
    #endregion
}
