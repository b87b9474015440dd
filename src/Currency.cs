/*
 * Tracks a balance of one currency type with an optional upper cap. Gains and spends are applied
 * at once, or queued as deferred adjustments to be applied later in full or in part. Currency
 * wraps an inner CurrencyAmount that holds the value and cap and does the clamping and
 * affordability checks; Currency subscribes to its events and re-raises each one with itself as
 * sender. Each change travels as a CurrencyAdjustment object, and that same object reaches
 * listeners inside CurrencyEventArgs, so any clamping done while applying it is visible to them.
 * Listeners are attached in the constructor and again after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A signed change to a balance plus an optional source. The delta is mutable because applying it
/// at the cap, or partly consuming a deferred one, rewrites it in place.
/// </summary>
[Serializable]
public class CurrencyAdjustment {
    [SerializedName("DLT"), SerializeField]
    private int _delta;

    [SerializedName("SRC"), SerializeField]
    private SerializableTypedReference _source = new SerializableTypedReference();

    public CurrencyAdjustment(int delta, ICurrencySource source = null) {
        _delta = delta;
        _source.SetValue(source);
    }

    public int delta {
        get {
            return _delta;
        }
    }

    public ICurrencySource source {
        get {
            return _source.GetValue<ICurrencySource>();
        }
    }

    public void SetDelta(int delta) {
        _delta = delta;
    }
}

/// <summary>
/// Carries the adjustment object itself rather than a copy of its delta, so a handler reads the
/// delta as it stands when the handler runs.
/// </summary>
public class CurrencyEventArgs : EventArgs {
    CurrencyAdjustment _adjustment;

    public CurrencyEventArgs(CurrencyAdjustment adjustment) {
        _adjustment = adjustment;
    }

    public CurrencyAdjustment adjustment { get { return _adjustment; } }
}

[Serializable]
public class Currency : ISerializationCallbackReceiver {
    protected CurrencyType _type;
    public CurrencyType type {
        get {
            return _type;
        }
    }

    [SerializedName("AMT"), SerializeField]
    protected CurrencyAmount _amount;
    public virtual int total {
        get {
            return _amount.value;
        }
    }

    /// <summary>
    /// Projects the balance once every queued adjustment is applied: the plain sum of deltas,
    /// clamped only at the cap. Example: value 8, deferred +5 and -2, cap 10 sums to 11 and is
    /// reported as 10.
    /// </summary>
    public virtual int totalIncludingDeferredAdjustments {
        get {
            var sum = _amount.value + _deferredAdjustments.Sum(x => x.delta);
            return _amount.isCapSet ? Mathf.Min(sum, cap) : sum;
        }
    }

    /// <summary>
    /// An uncapped currency, with cap -1, is never at cap.
    /// </summary>
    public bool isAtCap {
        get {
            return _amount.isCapSet && total == _amount.cap;
        }
    }

    public int cap {
        get {
            return _amount.cap;
        }
    }

    // Deferred gains system
    [SerializedName("DEFR"), SerializeField]
    protected List<CurrencyAdjustment> _deferredAdjustments = new List<CurrencyAdjustment>();
    /// <summary>
    /// Counts the queued adjustments, not their summed delta.
    /// </summary>
    public int deferredAdjustments {
        get {
            return _deferredAdjustments.Count;
        }
    }

    /// <summary>
    /// A cap of -1, the default, means no cap; the amount's events are forwarded from here on.
    /// </summary>
    public Currency(CurrencyType type, int cap = -1) {
        _type = type;
        _amount = new CurrencyAmount(cap);

        SetEventListeners(_amount);
    }

    ~Currency() {
        if (_amount != null) {
            RemoveEventListeners(_amount);
        }
    }

    public event EventHandler<Currency, CurrencyEventArgs> onAmountIncrease;
    public event EventHandler<Currency, CurrencyEventArgs> onCantAfford;
    public event EventHandler<Currency, CurrencyEventArgs> onCapChange;
    public event EventHandler<Currency, CurrencyEventArgs> onHitCap;
    public event EventHandler<Currency, CurrencyEventArgs> onSpend;

    /// <summary>
    /// Deferred adjustments are only queued, so no event fires until they are processed; immediate
    /// ones go straight to the amount, which raises the events.
    /// </summary>
    protected void Adjust(CurrencyAdjustment adjustment, bool isDeferred) {
        if (isDeferred) {
            _deferredAdjustments.Add(adjustment);
        } else {
            _amount.Apply(adjustment);
        }
    }

    public virtual void Adjust(int delta, bool isDeferred = false) {
        Adjust(new CurrencyAdjustment(delta), isDeferred);
    }

    /// <summary>
    /// The delta is taken from the applied balance at call time and ignores queued adjustments:
    /// target 50 from 30 gives +20 even if +20 is already pending.
    /// </summary>
    public virtual void AdjustTo(int target, bool isDeferred = false) {
        Adjust(new CurrencyAdjustment(target - _amount.value), isDeferred);
    }

    public void ClearAllDeferred() {
        _deferredAdjustments.Clear();
    }

    /// <summary>
    /// Adds the full cap as a gain and relies on Apply clamping it, so from 30 with cap 100 the
    /// delta becomes 70. A deferred fill is queued as the full cap amount and is clamped only when
    /// processed.
    /// </summary>
    public void Fill(bool isDeferred = false) {
        Adjust(_amount.cap, isDeferred);
    }

    /// <summary>
    /// Applies the queue front to back and then empties it, so an unaffordable spend is dropped
    /// rather than retried. Returns true whenever the queue was non-empty, even if the balance did
    /// not change.
    /// </summary>
    public virtual bool ProcessAllDeferred() {
        for (int i = 0; i < _deferredAdjustments.Count; i++) {
            _amount.Apply(_deferredAdjustments[i]);
        }

        var update = (_deferredAdjustments.Count > 0);
        _deferredAdjustments.Clear();

        return update;
    }

    /// <summary>
    /// Releases up to count units from the front of the queue, splitting the head entry when it is
    /// larger than what remains. Example: queue +4, +10 with count 7 applies +4, leaving 3, then
    /// applies 3 and shrinks the head to +7. Returns true if any entry was applied or split.
    /// </summary>
    public virtual bool ProcessPartialDeferred(int count) {
        int result = 0;
        while (count > 0) {
            if (_deferredAdjustments.Count == 0) {
                count = 0;
            } else if (count < _deferredAdjustments[0].delta) {
                _deferredAdjustments[0].SetDelta(_deferredAdjustments[0].delta - count);
                _amount.Apply(new CurrencyAdjustment(count, _deferredAdjustments[0].source));
                count = 0;
                result++;
            } else if (count >= _deferredAdjustments[0].delta) {
                // Apply may first clamp the entry's delta to the cap, so count is reduced by the
                // amount actually added.
                _amount.Apply(_deferredAdjustments[0]);
                count -= _deferredAdjustments[0].delta;
                _deferredAdjustments.RemoveAt(0);
                result++;
            }
        }

        return result > 0;
    }

    public virtual void SetCap(int newCap) {
        _amount.SetCap(newCap);
    }

    protected void RemoveEventListeners(CurrencyAmount amount) {
        amount.onAmountIncrease -= AmountIncreased;
        amount.onCantAfford -= CouldntAfford;
        amount.onCapChange -= CapChanged;
        amount.onHitCap -= HitCap;
        amount.onSpend -= Spent;
    }

    protected void SetEventListeners(CurrencyAmount amount) {
        amount.onAmountIncrease += AmountIncreased;
        amount.onCantAfford += CouldntAfford;
        amount.onCapChange += CapChanged;
        amount.onHitCap += HitCap;
        amount.onSpend += Spent;
    }

    /// <summary>
    /// These five handlers re-raise the amount's events with the Currency as sender and pass the
    /// same args, so subscribers never see the inner amount.
    /// </summary>
    protected void AmountIncreased(CurrencyAmount amount, CurrencyEventArgs e) {
        if (this.onAmountIncrease != null) {
            this.onAmountIncrease(this, e);
        }
    }

    protected void CouldntAfford(CurrencyAmount amount, CurrencyEventArgs e) {
        if (this.onCantAfford != null) {
            this.onCantAfford(this, e);
        }
    }

    protected void CapChanged(CurrencyAmount amount, CurrencyEventArgs e) {
        if (this.onCapChange != null) {
            this.onCapChange(this, e);
        }
    }

    protected void HitCap(CurrencyAmount amount, CurrencyEventArgs e) {
        if (this.onHitCap != null) {
            this.onHitCap(this, e);
        }
    }

    protected void Spent(CurrencyAmount amount, CurrencyEventArgs e) {
        if (this.onSpend != null) {
            this.onSpend(this, e);
        }
    }


    /// <summary>
    /// Holds the applied balance and cap; _value changes only through Apply and SetCap. A _cap of
    /// -1 means uncapped.
    /// </summary>
    [Serializable]
    protected class CurrencyAmount {
        [SerializedName("VAL"), SerializeField]
        private int _value;
        public int value {
            get {
                return _value;
            }
        }

        [SerializedName("CAP"), SerializeField]
        private int _cap = -1;
        public int cap {
            get {
                return _cap;
            }
        }

        public bool isCapSet {
            get {
                return _cap != -1;
            }
        }

        public CurrencyAmount(int cap) {
            _cap = cap;
        }

        public event EventHandler<CurrencyAmount, CurrencyEventArgs> onAmountIncrease;
        public event EventHandler<CurrencyAmount, CurrencyEventArgs> onCantAfford;
        public event EventHandler<CurrencyAmount, CurrencyEventArgs> onCapChange;
        public event EventHandler<CurrencyAmount, CurrencyEventArgs> onHitCap;
        public event EventHandler<CurrencyAmount, CurrencyEventArgs> onSpend;

        /// <summary>
        /// A zero delta is ignored and raises no event. Gains that would reach the cap are cut to
        /// fit: value 95, cap 100 and +10 becomes +5, then onHitCap fires, then onAmountIncrease. A
        /// spend larger than the balance changes nothing and raises onCantAfford; otherwise the
        /// spend is subtracted and onSpend fires. A spend equal to the balance is allowed and
        /// leaves zero.
        /// </summary>
        public void Apply(CurrencyAdjustment adjustment) {
            if (adjustment.delta == 0) {
                return;
            }

            var args = new CurrencyEventArgs(adjustment);
            if (adjustment.delta > 0) {
                // Landing exactly on the cap also counts as hitting it. A gain at a full balance
                // is cut to zero but still raises both events.
                if (_cap != -1 && _value + adjustment.delta >= _cap) {
                    adjustment.SetDelta(_cap - _value);
                    if (onHitCap != null) {
                        onHitCap(this, args);
                    }
                }

                _value += adjustment.delta;
                if (onAmountIncrease != null) {
                    onAmountIncrease(this, args);
                }
            } else if (-adjustment.delta > _value) {
                if (onCantAfford != null) {
                    onCantAfford(this, args);
                }
            } else {
                _value += adjustment.delta;
                if (onSpend != null) {
                    onSpend(this, args);
                }
            }

        }

        /// <summary>
        /// The onCapChange delta is the new cap minus the old one; for example, 100 to 60 gives
        /// -40.
        /// </summary>
        public void SetCap(int newCap) {
            var args = new CurrencyEventArgs(new CurrencyAdjustment(newCap - _cap));

            _cap = newCap;
            if (onCapChange != null) {
                onCapChange(this, args);
            }

            // Lowering the cap below the balance cuts the balance down to it, reported as a
            // negative delta. A cap of -1 removes the cap and keeps the balance.
            if (_cap != -1 && _value >= _cap) {
                // A balance already exactly at the new cap still raises onHitCap, with a delta of
                // zero.
                var adj = new CurrencyAdjustment(_cap - _value);
                _value = _cap;

                if (onHitCap != null) {
                    onHitCap(this, new CurrencyEventArgs(adj));
                }
            }
        }
    }

    // ISerializationCallbackReciever
    public virtual void OnBeforeSerialize() { }

    /// <summary>
    /// Events are not serialized, so the amount restored by deserialization has no listeners until
    /// they are attached here.
    /// </summary>
    public virtual void OnAfterDeserialize() {
        SetEventListeners(_amount);
    }
}
