/*
 * A capped lives currency that refills over time and can grant a span of infinite lives.
 * UpdateTime takes elapsed time, ends an expired infinite-lives window and adds lives from
 * accumulated regen progress. While infinite lives are active, total reads as the cap and
 * non-deferred Adjust calls are ignored. Grants and life changes can be deferred and are applied
 * later by ProcessAllDeferred.
 */
using System;
using UnityEngine;

[Serializable]
public class LifeCurrency : Currency, IPersistOverTime
{
	/// <summary>
	/// Zero end ticks means no infinite lives; any other value is the UTC tick count at which they
	/// end.
	/// </summary>
	const long InfiniteLivesEndTicksUnset = 0;

	[SerializeField]
	[SerializedName("REGEN")]
	double _regenProgress = 0.0f;

	[SerializeField]
	[SerializedName("LUPT")]
	private double _lastUpdateTime;

	[SerializeField]
	[SerializedName("INFEND")]
	private long _infiniteLivesEndTicks = InfiniteLivesEndTicksUnset;

	[SerializeField]
	[SerializedName("INFDFTK")]
	private long _deferredInfiniteLivesSpanTicks = 0;

	public LifeCurrency(CurrencyType type, int cap) : base(type, cap)
	{
		_lastUpdateTime = TimeController.currentTimeStamp;
		onHitCap += Capped;
	}

	public double lastUpdateTime
	{
		get { return _lastUpdateTime; }
		set { _lastUpdateTime = value; }
	}

	public DateTime infiniteLivesEndDate =>
		!hasInfiniteLives
		? DateTime.MinValue
		: new DateTime(_infiniteLivesEndTicks);

	public bool hasInfiniteLives => _infiniteLivesEndTicks != InfiniteLivesEndTicksUnset;

	public string regenTimeRemaining
	{
		get
		{
			// Remaining regen time is rounded up: a rate of 300 with progress 120.4 shows 180.
			return TimeController.FormatClockDisplay(Math.Ceiling(Main.instance.economySettings.livesRegenRate - _regenProgress));
		}
	}

	public override int total
	{
		get
		{
			if (hasInfiniteLives)
			{
				return cap;
			}
			return base.total;
		}
	}

	public override void Adjust(int delta, bool isDeferred = false)
	{
		if (hasInfiniteLives && !isDeferred)
		{
			return;
		}
		base.Adjust(delta, isDeferred);
	}

	public override bool ProcessAllDeferred()
	{
		// Because || short-circuits, deferred life changes stay pending when deferred
		// infinite-lives time was applied on this call.
		return ProcessDeferredInfiniteLivesTicks() || ProcessDeferredLives();
    }

	public bool ProcessDeferredInfiniteLivesTicks()
	{
		if (_deferredInfiniteLivesSpanTicks > 0)
		{
			AddInfiniteLivesTicks(_deferredInfiniteLivesSpanTicks);
			_deferredInfiniteLivesSpanTicks = 0;
			return true;
		}
		return false;
	}

	public bool ProcessDeferredLives()
	{
        //	avoid spam -- the few deferred event calls should cover this.
        if (hasInfiniteLives)
		{
			// With infinite lives active, pending life changes are dropped rather than applied,
			// and the call still reports true.
			ClearAllDeferred();
			return true;
		}
		return base.ProcessAllDeferred();
	}

	private void Capped(Currency c, CurrencyEventArgs e)
	{
		_regenProgress = 0;
	}

	/// <summary>
	/// Removes regen progress.
	/// </summary>
	public void GiveInfiniteLives(TimeSpan time, bool deferred = false)
	{
		if (!deferred)
		{
			AddInfiniteLivesTicks(time.Ticks);
		}
		else
		{
			_deferredInfiniteLivesSpanTicks += time.Ticks;
		}
	}

	private void AddInfiniteLivesTicks(long ticks)
	{
		AdjustTo(cap);
		if (_infiniteLivesEndTicks != InfiniteLivesEndTicksUnset)
		{
			// An active window is extended from its current end, not from now: 1 hour left plus 30
			// minutes leaves 1.5 hours.
			_infiniteLivesEndTicks += ticks;
		}
		else
		{
			_infiniteLivesEndTicks = (DateTime.UtcNow.Ticks + ticks);
		}
		_regenProgress = 0;
	}

	public void UpdateTime(double timeDelta)
	{
		if (DateTime.UtcNow > infiniteLivesEndDate && hasInfiniteLives)
		{
			_infiniteLivesEndTicks = InfiniteLivesEndTicksUnset;
		}

		if (isAtCap)
		{
			_regenProgress = 0;
		}
		else
		{
			_regenProgress += timeDelta;
			// At most one life is added per call, and the surplus carries over. With rate 300,
			// progress 250 and delta 100, progress reaches 350, one life is added and 50 remains.
			if (_regenProgress >= Main.instance.economySettings.livesRegenRate)
			{
				_regenProgress -= Main.instance.economySettings.livesRegenRate;
				Adjust(1);
			}
		}
	}

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        // A saved cap that differs from the current economy setting is replaced, but only if Main
        // exists at load time.
        if (Main.instance != null && cap != Main.instance.economySettings.livesCap)
        {
            SetCap(Main.instance.economySettings.livesCap);
        }
    }
}
